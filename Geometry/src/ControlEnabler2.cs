using System.Windows.Controls;
using System.Windows.Media;

namespace Geometry
{
    internal static class ControlEnabler2
    {
        /// <summary>
        /// key1 and key2 are ignored, as in the other moved helpers.
        /// </summary>
        internal static void SetChecked(MenuItem item, bool isChecked, int key1, int key2)
        {
            item.IsChecked = isChecked;
        }

        /// <summary>
        /// The brush for numbers in the G-code views.
        /// </summary>
        internal static SolidColorBrush GetBrush(int key1, int key2)
        {
            return Brushes.DarkRed;
        }

        internal static SolidColorBrush GetNumberBrush(int key1, int key2)
        {
            return Brushes.DarkRed;
        }
    }
}
