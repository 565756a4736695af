namespace Geometry
{
    public partial class PolygonShape
    {
        /// <summary>
        /// The left edge (X) for key XOR 32, the height for 33 (its callers pair it with the
        /// width).
        /// </summary>
        internal static double RectValue(ref System.Windows.Rect rect, int key1, int key2)
        {
            if ((key1 ^ key2) == 33)
                return rect.Height;
            return rect.X;
        }

        internal static double ComputeAngleOrMin(double first, double second, int key1, int key2)
        {
            return System.Math.Min(first, second);
        }

        internal static System.Text.Encoding GetUnicodeEncoding(int key1, int key2)
        {
            return System.Text.Encoding.Unicode;
        }

        internal static float GetRedChannel(ref System.Windows.Media.Color color, int key1, int key2)
        {
            return color.ScR;
        }

        internal static Assimp.ManagedAssimp.aiColor4D[] GetVertexColors(Assimp.ManagedAssimp.Mesh mesh, int channel, int key1, int key2)
        {
            return mesh.getColors(channel);
        }
    }
}
