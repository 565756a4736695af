using System.Windows.Threading;

namespace Geometry
{
    /// <summary>
    /// Tells the allocator's waiting loops to stop: once the dispatcher has begun shutting down,
    /// no pumped event can clear what they wait for.
    /// </summary>
    public static class RunGuard
    {
        public static bool IsCancelled()
        {
            return Dispatcher.CurrentDispatcher.HasShutdownStarted;
        }
    }
}
