namespace Geometry
{
    public partial class PolygonShape
    {
        internal static double RectValue(ref System.Windows.Rect rect, int key1, int key2)
        {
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
