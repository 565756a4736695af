namespace Geometry
{
    public partial class PropertyGridControl
    {
        internal static bool ObjectsEqual(object first, object second, int key1, int key2)
        {
            return object.Equals(first, second);
        }
    }
}
