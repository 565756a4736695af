global using BoundsMath = Geometry.Initializer;
global using ThreadHelper = Geometry.Initializer;
global using ViewRefresher = Geometry.Initializer;

using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using System.Windows.Threading;

namespace Geometry
{
    /// <summary>
    /// Lets queued window messages run during long loops (BoundsMath, ThreadHelper and
    /// ViewRefresher are this class under other names): each no-argument call processes what the
    /// dispatcher of the calling thread has waiting, so progress shows, busy workers finish and a
    /// cancel click gets through. The int forms sleep for that many milliseconds.
    /// </summary>
    public static class Initializer
    {
        public static void DoEvents()
        {
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(EndFrame), frame);
            Dispatcher.PushFrame(frame);
        }

        private static object EndFrame(object frame)
        {
            ((DispatcherFrame)frame).Continue = false;
            return null;
        }

        public static void ProcessEvents() { DoEvents(); }

        public static void ProcessMessages() { DoEvents(); }

        public static void ProcessPendingEvents() { DoEvents(); }

        public static void Pump() { DoEvents(); }

        public static void PumpEvents() { DoEvents(); }

        public static void Poll() { DoEvents(); }

        public static void Refresh() { DoEvents(); }

        public static void Update() { DoEvents(); }

        public static void Tick() { DoEvents(); }

        public static void WaitStep() { DoEvents(); }

        public static void Wait() { DoEvents(); }

        public static void Pause() { DoEvents(); }

        public static void Idle() { DoEvents(); }

        public static void Yield() { DoEvents(); }

        public static void Ensure() { DoEvents(); }

        public static void Prepare() { DoEvents(); }

        public static void Run() { DoEvents(); }

        public static void Reset() { DoEvents(); }

        public static void CheckCancel() { DoEvents(); }

        public static void CheckAbort() { DoEvents(); }

        public static void Ⴈ() { DoEvents(); }

        public static void ProcessQueuedEvents() { DoEvents(); }

        /// <summary>
        /// The value is shown by the device classes that override OnProgress; here the window
        /// only gets the chance to redraw.
        /// </summary>
        public static void ReportProgress(int value) { DoEvents(); }

        public static void Sleep(int milliseconds) { Thread.Sleep(milliseconds); }

        public static void Delay(int milliseconds) { Thread.Sleep(milliseconds); }

        public static void Pause(int milliseconds) { Thread.Sleep(milliseconds); }

        public static void SleepMilliseconds(int milliseconds) { Thread.Sleep(milliseconds); }

        /// <summary>
        /// A short busy wait of the given number of iterations, not milliseconds.
        /// </summary>
        public static void Wait(int iterations) { Thread.SpinWait(iterations); }


        /// <summary>
        /// One component of the box, chosen by the key pair as the callers pass it: key1 XOR key2
        /// of 55 gives Y, 57 gives SizeY and any other (56) SizeX.
        /// </summary>
        internal static double SelectRectComponent(ref Rect3D rect, int key1, int key2)
        {
            switch (key1 ^ key2)
            {
                case 55:
                    return rect.Y;
                case 57:
                    return rect.SizeY;
                default:
                    return rect.SizeX;
            }
        }

        internal static double ReadComponent(ref Rect3D rect, int key1, int key2)
        {
            return SelectRectComponent(ref rect, key1, key2);
        }

        internal static double GetWidth(ref Rect3D rect, int key1, int key2)
        {
            return SelectRectComponent(ref rect, key1, key2);
        }

        /// <summary>
        /// key1 and key2 are ignored.
        /// </summary>
        internal static ResourceDictionary GetResources(FrameworkElement element, int key1, int key2)
        {
            return element.Resources;
        }
    }
}
