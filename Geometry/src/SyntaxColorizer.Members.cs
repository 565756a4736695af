namespace Geometry
{
    /// <summary>
    /// String and dialog helpers the obfuscator moved into this class; the two trailing ints of
    /// each call are ignored.
    /// </summary>
    public partial class SyntaxColorizer
    {
        internal static string ConcatStrings(string first, string second, int key1, int key2)
        {
            return string.Concat(first, second);
        }

        internal static string JoinThree(string first, string second, string third, int key1, int key2)
        {
            return string.Concat(first, second, third);
        }

        internal static string JoinFour(string first, string second, string third, string fourth, int key1, int key2)
        {
            return string.Concat(first, second, third, fourth);
        }

        internal static void SetFileName(Microsoft.Win32.FileDialog dialog, string fileName, int key1, int key2)
        {
            dialog.FileName = fileName;
        }
    }
}
