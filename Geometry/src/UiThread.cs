using System.Threading;

namespace Geometry
{
    public static class UiThread
    {
        /// <summary>
        /// Blocks the calling thread for a number of milliseconds.
        /// </summary>
        public static void Wait(int milliseconds)
        {
            Thread.Sleep(milliseconds);
        }
    }
}
