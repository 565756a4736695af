using System.Threading;

namespace Geometry
{
    /// <summary>
    /// Pauses the calling thread.
    /// </summary>
    public static class UiHelper
    {
        public static void Sleep(int milliseconds)
        {
            Thread.Sleep(milliseconds);
        }
    }
}
