namespace Geometry
{
    public partial class MeshBuilder
    {
        internal static bool StringEquals(string first, string second, int key1, int key2)
        {
            return first == second;
        }

        internal static double AbsoluteValue(double value, int key1, int key2)
        {
            return System.Math.Abs(value);
        }

        internal static double GetDepth(ref System.Windows.Media.Media3D.Rect3D rect, int key1, int key2)
        {
            return rect.Z;
        }

        internal static bool DatesDiffer(System.DateTime first, System.DateTime second, int key1, int key2)
        {
            return first != second;
        }
    }
}
