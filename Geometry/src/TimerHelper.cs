/*
 * Holds one static HighResolutionTimer shared by every Delay call; Delay scales seconds by 1000
 * before spinning, so 2 becomes 2000.
 */
namespace Geometry
{
    public static class TimerHelper
    {
        private static HighResolutionTimer timer = new HighResolutionTimer();

        public static void Delay(int seconds)
        {
            TimerHelper.timer.SpinWait(seconds * 1000);
        }

        public static void Launch()
        {
            Polyline3D.PumpMessages(389, 457);
        }
    }
}
