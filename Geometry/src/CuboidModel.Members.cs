namespace Geometry
{
    public partial class CuboidModel
    {
        internal static string Concat(string first, string second, int key1, int key2)
        {
            return first + second;
        }
    }
}
