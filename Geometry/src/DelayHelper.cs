using System.Threading;

namespace Geometry
{
    /// <summary>
    /// Blocks the calling thread for a number of milliseconds.
    /// </summary>
    public static class DelayHelper
    {
        public static void Wait(int milliseconds)
        {
            Thread.Sleep(milliseconds);
        }

        /// <summary>
        /// Gives up the rest of the thread's time slice.
        /// </summary>
        public static void Wait()
        {
            Thread.Sleep(0);
        }

        public static void Sleep(int milliseconds)
        {
            Thread.Sleep(milliseconds);
        }

        public static void Pause(int milliseconds)
        {
            Thread.Sleep(milliseconds);
        }

        public static void Delay(int milliseconds)
        {
            Thread.Sleep(milliseconds);
        }
    }
}
