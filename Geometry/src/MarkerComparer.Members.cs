namespace Geometry
{
    /// <summary>
    /// Helpers the obfuscator moved into this class; the two trailing ints of each call are
    /// ignored.
    /// </summary>
    internal sealed partial class MarkerComparer
    {
        internal static double GetCoordinate(ref System.Windows.Point point, int key1, int key2)
        {
            return point.Y;
        }

        internal static int MinOf(int first, int second, int key1, int key2)
        {
            return System.Math.Min(first, second);
        }
    }
}
