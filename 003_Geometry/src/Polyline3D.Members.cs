namespace Geometry
{
  public partial class Polyline3D
    {
        internal static double Min(double first, double second, int key1, int key2)
        {
            return System.Math.Min(first, second);
        }

        internal static void PumpMessages(int key1, int key2)
        {
            System.Windows.Forms.Application.DoEvents();
        }
    }
}
