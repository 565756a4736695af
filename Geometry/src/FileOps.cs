using System.IO;

namespace Geometry
{
    internal static class FileOps
    {
        /// <summary>
        /// key1 and key2 are ignored, as in the other moved helpers.
        /// </summary>
        internal static void Delete(string path, int key1, int key2)
        {
            File.Delete(path);
        }
    }
}
