namespace Geometry
{
    public static partial class VectorGeometry
    {
        /// <summary>
        /// A helper the obfuscator moved into this class; the two trailing ints are ignored.
        /// </summary>
        internal static string SkipChars(string text, int count, int key1, int key2)
        {
            return text.Substring(count);
        }
    }
}
