namespace Geometry
{
    /// <summary>
    /// The helpers built code calls on ItemPickerView, copied from ItemPickerView.cs; the rest of the class stays out of the build (not-built.txt).
    /// </summary>
    public partial class ItemPickerView
    {
        internal static int MaxOf(int first, int second, int key1, int key2)
        {
            return System.Math.Max(first, second);
        }
    }
}
