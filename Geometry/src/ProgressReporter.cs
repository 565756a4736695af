using System;
using System.Windows.Threading;

namespace Geometry
{
    /// <summary>
    /// Keeps the window responsive during a long import: DoEvents lets the dispatcher run what is
    /// queued, Step counts one imported item and does the same.
    /// </summary>
    public static class ProgressReporter
    {
        private static int steps;

        public static int Steps
        {
            get { return steps; }
        }

        public static void DoEvents()
        {
            Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Background, new Action(delegate { }));
        }

        public static void Step()
        {
            steps++;
            DoEvents();
        }
    }
}
