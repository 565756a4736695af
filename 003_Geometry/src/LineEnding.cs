namespace Geometry
{
	/// <summary>
	/// Line ending sent after each line on the serial port.
	/// </summary>
	public enum LineEnding
	{
		CrLf,
		Lf,
		Cr
	}
}
