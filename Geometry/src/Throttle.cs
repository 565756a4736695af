global using WaitHelper = Geometry.Throttle;

using System.Threading;

namespace Geometry
{
	/// <summary>
	/// Pauses the calling thread. Callers pause for a moment after they have posted a status
	/// message, so that the message can show before the heavy work begins.
	/// </summary>
	internal static class Throttle
	{
		internal static void Wait(int milliseconds)
		{
			Thread.Sleep(milliseconds);
		}

		internal static void Sleep(int milliseconds)
		{
			Thread.Sleep(milliseconds);
		}
	}
}
