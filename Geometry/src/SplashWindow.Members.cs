namespace Geometry
{
    /// <summary>
    /// Helpers the obfuscator moved into this class; the two trailing ints of each call are
    /// ignored.
    /// </summary>
    public partial class SplashWindow
    {
        internal static long ReadLong(System.IO.BinaryReader reader, int key1, int key2)
        {
            return reader.ReadInt64();
        }

        internal static object GetElement(System.Array array, int index, int key1, int key2)
        {
            return array.GetValue(index);
        }
    }
}
