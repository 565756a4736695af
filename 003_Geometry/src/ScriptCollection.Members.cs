namespace Geometry
{
    /// <summary>
    /// A helper the obfuscator moved into this class; the two trailing ints are ignored.
    /// </summary>
    public partial class ScriptCollection
    {
        internal static bool DirectoryExists(string path, int key1, int key2)
        {
            return System.IO.Directory.Exists(path);
        }

        /// <summary>
        /// The name the main window calls LoadScripts by after a script was saved.
        /// </summary>
        public void Reload()
        {
            LoadScripts();
        }
    }
}
