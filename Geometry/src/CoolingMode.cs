namespace Geometry
{
	/// <summary>
	/// Working plane of the G-code output (G17, G18, G19).
	/// </summary>
	public enum CoolingMode
	{
		XY,
		XZ,
		YZ
	}
}
