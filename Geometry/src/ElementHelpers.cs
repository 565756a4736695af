using System.Windows;

namespace Geometry
{
    public static class ElementHelpers
    {
        /// <summary>
        /// key1 and key2 are ignored, as in the other moved helpers.
        /// </summary>
        internal static void SetEnabled(UIElement element, bool enabled, int key1, int key2)
        {
            element.IsEnabled = enabled;
        }
    }
}
