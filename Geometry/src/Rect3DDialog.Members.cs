namespace Geometry
{
    /// <summary>
    /// A helper the obfuscator moved into this class; the two trailing ints are ignored.
    /// </summary>
    public partial class Rect3DDialog
    {
        internal static object CreateInstanceOf(System.Type type, int key1, int key2)
        {
            return System.Activator.CreateInstance(type);
        }
    }
}
