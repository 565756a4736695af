using System;
using System.Drawing;

namespace Geometry
{
    internal static class GraphicsSetup
    {
        /// <summary>
        /// Keeps the bitmap behind the measuring graphics alive until this point. key1 and key2
        /// are ignored.
        /// </summary>
        internal static void Apply(Bitmap bitmap, int key1, int key2)
        {
            GC.KeepAlive(bitmap);
        }
    }
}
