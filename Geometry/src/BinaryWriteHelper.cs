using System.Windows;

namespace Geometry
{
    internal static class BinaryWriteHelper
    {
        /// <summary>
        /// key1 and key2 are ignored, as in the other moved helpers.
        /// </summary>
        internal static double GetHeight(FrameworkElement element, int key1, int key2)
        {
            return element.Height;
        }
    }
}
