using System;
using Microsoft.Scripting;

namespace Geometry
{
	/////////////////////////////////////////////////////////////////////////
	// CommandEventArgs

	/// <summary>
	/// EventArg class that is used to package up an entered command.
	/// </summary>
	public class CommandEventArgs : EventArgs
	{
		public bool IsAccepted; /*if false, no new prompt is written after the command*/
        public string Command; /*text of the entered command*/
        public string Terminator; /*text written to the console after the command*/
        public bool IsHandled;
        public SyntaxErrorException Error; /*error description  of syntax error if occurs*/

		/// <summary>
		/// A CommandEventArgs constructor.
		/// </summary>
		public CommandEventArgs()
		{
			// Defaults to true, so execute writes a new prompt unless a handler clears it.
			IsAccepted = true;
            Command = "nocommand";
            // A handler must set this to "quit" or "unavailable" to stop execute from appending it
            // to the console text; otherwise this default is written after every command.
            Terminator = "result";
		}

		internal static System.Version GetDriverVersion(SlimDX.Direct3D9.AdapterDetails details, int key1, int key2)
		{
			return details.DriverVersion;
		}

		internal static int GetProcessId(System.Diagnostics.Process process, int key1, int key2)
		{
			return process.Id;
		}
	};
}
