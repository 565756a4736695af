namespace Geometry
{
    public partial class MarqueeControl
    {
        internal static string[] FindFiles(string path, string pattern, int key1, int key2)
        {
            return System.IO.Directory.GetFiles(path, pattern);
        }
    }
}
