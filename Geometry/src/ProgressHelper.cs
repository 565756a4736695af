using System.Threading;

namespace Geometry
{
	internal static class ProgressHelper
	{
		/// <summary>
		/// Called right after a progress message is shown and again before it is hidden. Like
		/// Throttle.Wait after a status message, it holds the calling thread for the given number
		/// of milliseconds so that the message can show.
		/// </summary>
		internal static void SetProgress(int milliseconds)
		{
			Thread.Sleep(milliseconds);
		}
	}
}
