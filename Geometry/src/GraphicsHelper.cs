using PdfSharp.Drawing;

namespace Geometry
{
    internal static class GraphicsHelper
    {
        /// <summary>
        /// Keeps the current transform and clip, so they can be restored after drawing one shape.
        /// key1 and key2 are ignored, as in the other moved helpers.
        /// </summary>
        internal static XGraphicsState SaveGraphicsState(XGraphics graphics, int key1, int key2)
        {
            return graphics.Save();
        }
    }
}
