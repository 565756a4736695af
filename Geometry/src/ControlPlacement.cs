using System;
using System.Windows.Controls;

namespace Geometry
{
    internal static class ControlPlacement
    {
        /// <summary>
        /// key1 and key2 are ignored, as in the other moved helpers.
        /// </summary>
        internal static DateTime GetNow(int key1, int key2)
        {
            return DateTime.Now;
        }

        internal static void ApplyFontSize(Control control, double size, int key1, int key2)
        {
            control.FontSize = size;
        }
    }
}
