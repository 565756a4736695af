using System.Windows.Controls;

namespace Geometry
{
    internal static class PolygonExtensions
    {
        /// <summary>
        /// key1 and key2 are ignored, as in the other moved helpers.
        /// </summary>
        internal static double GetFontSize(System.Windows.Window window, int key1, int key2)
        {
            return window.FontSize;
        }
    }
}
