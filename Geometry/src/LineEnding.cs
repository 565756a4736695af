// The serial connection of version A (SerialConnection) keeps a handshake as its command mode:
// stored as int, set from the three choices None/XOnXOff/RequestToSend and handed to
// SerialPortCom.SetCncCommand, which sets it as the port's handshake.
global using CommandMode = System.IO.Ports.Handshake;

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
