namespace Geometry
{
    public static partial class ShapeExtensions
    {
        /// <summary>
        /// The brush depends on key1 ^ key2: 95 (feed words) is fuchsia, as feed words are in the script
        /// colorizer; 94 (axis letters, arc centres, M words, highlighted words) is red.
        /// </summary>
        internal static System.Windows.Media.SolidColorBrush PickBrush(int key1, int key2)
        {
            if ((key1 ^ key2) == 95)
            {
                return System.Windows.Media.Brushes.Fuchsia;
            }
            return System.Windows.Media.Brushes.Red;
        }
    }
}
