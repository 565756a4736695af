namespace Geometry
{
    /// <summary>
    /// The position the viewer's focus tracking holds; Reset puts it back when focus leaves the
    /// viewer and its sliders.
    /// </summary>
    public static class FocusTracker
    {
        public static double X;
        public static double Y;

        public static void Reset(double x, double y)
        {
            X = x;
            Y = y;
        }
    }
}
