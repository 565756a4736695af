using System.Threading;

namespace Geometry
{
    public static class ThreadPause
    {
        public static void Sleep(int milliseconds)
        {
            Thread.Sleep(milliseconds);
        }
    }
}
