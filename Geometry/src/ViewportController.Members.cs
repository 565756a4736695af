namespace Geometry
{
    public partial class ViewportController
    {
        internal static int StringLength(string text, int key1, int key2)
        {
            return text.Length;
        }

        internal static bool FileExists(string path, int key1, int key2)
        {
            return System.IO.File.Exists(path);
        }

        internal static int GetLength(string text, int key1, int key2)
        {
            return text.Length;
        }

        internal static bool PathExists(string path, int key1, int key2)
        {
            return System.IO.File.Exists(path);
        }

        internal static int CountOf(System.Collections.ICollection list, int key1, int key2)
        {
            return list.Count;
        }

        internal static bool DoesFileExist(string path, int key1, int key2)
        {
            return System.IO.File.Exists(path);
        }

        internal static int GetTextLength(string text, int key1, int key2)
        {
            return text.Length;
        }

        /// <summary>
        /// While the host is resized nothing is drawn; the device reset that follows the resize
        /// clears the flag again (HandleReset).
        /// </summary>
        public void SetResizing(bool value)
        {
            this.IsDragging = value;
        }

        /// <summary>
        /// The camera the controller moves over the model (an OrbitCamera once the viewport has
        /// started); the main window reads it under both names.
        /// </summary>
        public ViewportBase GetViewport()
        {
            return this.tracker;
        }

        public ViewportBase GetView()
        {
            return this.tracker;
        }
    }
}
