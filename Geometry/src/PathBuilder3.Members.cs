namespace Geometry
{
    public partial class PathBuilder3
    {
        internal static System.Text.Encoding ResolveEncoding(string name, int key1, int key2)
        {
            return System.Text.Encoding.GetEncoding(name);
        }
    }
}
