// The serial connection of version A (SerialConnection) keeps the same setting as its command
// mode: stored as int, set from the same three choices and handed to SerialPortCom.SetCncCommand.
// Its names for the three values stand beside the line-ending names.
global using CommandMode = Geometry.LineEnding;

namespace Geometry
{
	/// <summary>
	/// Line ending sent after each line on the serial port.
	/// </summary>
	public enum LineEnding
	{
		CrLf,
		Lf,
		Cr,
		None = CrLf,
		XOnXOff = Lf,
		RequestToSend = Cr
	}
}
