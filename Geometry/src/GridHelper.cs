using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Geometry
{
    internal static class GridHelper
    {
        /// <summary>
        /// key1 and key2 are ignored, as in the other moved helpers.
        /// </summary>
        internal static double GetImageWidth(ImageSource image, int key1, int key2)
        {
            return image.Width;
        }

        internal static void SetRowHeight(RowDefinition row, GridLength height, int key1, int key2)
        {
            row.Height = height;
        }

        internal static void SetHeight(RowDefinition row, GridLength height, int key1, int key2)
        {
            row.Height = height;
        }
    }
}
