namespace Geometry
{
    /// <summary>
    /// Whether the running load is still going and whether it was asked to stop.
    /// </summary>
    public static class ProgressState
    {
        private static bool cancelled;
        private static bool running;

        public static void SetCancelled(bool value)
        {
            cancelled = value;
        }

        public static bool IsCancelled()
        {
            return cancelled;
        }

        public static void SetRunning(bool value)
        {
            running = value;
        }
    }
}
