/*
 * Pumps pending WPF dispatcher work synchronously by entering a nested frame that a queued
 * low-priority callback closes again.
 */
using System;
using System.Windows.Threading;

namespace TORVITRO.Motion
{
    /// <summary>
    /// Helper class to simplify the usage of DoEvents()
    /// </summary>
    public static class Timer
    {
        /// <summary>
        /// Processes WPF messages.
        /// </summary>
        public static void DoEvents()
        {
           DispatcherFrame frame = new DispatcherFrame();
            // Background priority makes the exit callback run only after queued higher-priority
            // work has been processed.
            var op = Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, exitFrameCallback, frame);
            try
            {
                Dispatcher.PushFrame(frame);
            }
            catch { }
            // If the frame was left without the callback running, aborting it stops it from later
            // acting on a stale frame.
            if (op.Status != DispatcherOperationStatus.Completed)
            {
                op.Abort();
            }
        }

        private static DispatcherOperationCallback exitFrameCallback = new DispatcherOperationCallback(ExitFrame);

        private static Object ExitFrame(Object state)
        {
            DispatcherFrame frame = state as DispatcherFrame;
            frame.Continue = false;
            return null;
        }
    }

}
