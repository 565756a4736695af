namespace Geometry
{
    public partial class RotatableMeshNode
    {
        internal static double ParseDouble(string value, int key1, int key2)
        {
            return double.Parse(value);
        }
    }
}
