using System.Net;
using System.Windows.Media;

namespace Geometry
{
    internal static class BrushFactory2
    {
        /// <summary>
        /// key1 and key2 are ignored, as in the other moved helpers.
        /// </summary>
        internal static void SetBypassProxyOnLocal(WebProxy proxy, bool bypassOnLocal, int key1, int key2)
        {
            proxy.BypassProxyOnLocal = bypassOnLocal;
        }

        /// <summary>
        /// The brush of plain text.
        /// </summary>
        internal static Brush GetTextBrush(int key1, int key2)
        {
            return Brushes.Black;
        }
    }
}
