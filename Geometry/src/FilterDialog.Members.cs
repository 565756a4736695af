using System.Windows.Media;

namespace Geometry
{
    public partial class FilterDialog
    {
        internal static void AddTransform(TransformCollection transforms, Transform transform, int key1, int key2)
        {
            transforms.Add(transform);
        }
    }
}
