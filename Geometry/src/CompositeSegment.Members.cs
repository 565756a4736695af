namespace Geometry
{
    public partial class CompositeSegment
    {
        internal static System.Text.Encoding GetEncoding(int key1, int key2)
        {
            return System.Text.Encoding.Default;
        }
    }
}
