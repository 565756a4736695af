/*
 * Defines a drawing entry whose line-applying and stream-reading overrides do nothing. It also has
 * static helpers that subtract one vector from another and return a window's title.
 */
using System.Windows;
using System.Windows.Threading;
using System.IO;
using System.Security;

namespace Geometry
{
    public class ConfigLoader : DrawingEntry
    {
        public override void ApplyLines(string[] lines)
        {
        }

        public override void Read(System.IO.StreamReader reader)
        {
        }

        /// <summary>
        /// Passes the loader to the base drawing entry and sets no other state.
        /// </summary>
        public ConfigLoader(DrawingLoader loader) : base(loader) { }

        internal static SlimDX.Vector3 Subtract(SlimDX.Vector3 left, SlimDX.Vector3 right, int keyA, int keyB)
        {
            return (left - right);
        }

        internal static string GetWindowTitle(Window window, int keyA, int keyB)
        {
            return window.Title;
        }
    }
}
