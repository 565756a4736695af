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
        /// What the post-processor menu opens: the folder the scripts are loaded from, as the other
        /// versions' windows open their script folder from that menu.
        /// </summary>
        public string GetHelpUrl()
        {
            return GetDirectoryPath();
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
