namespace Geometry
{
    public partial class PaperFrame
    {
        /// <summary>
        /// The brush depends on key1 ^ key2: 51 (the G words) is dark blue, as the G words are in the
        /// other G-code views; 50 (axis letters, arc centres, M words) is red.
        /// </summary>
        internal static System.Windows.Media.SolidColorBrush PickBrush(int key1, int key2)
        {
            if ((key1 ^ key2) == 51)
            {
                return System.Windows.Media.Brushes.DarkBlue;
            }
            return System.Windows.Media.Brushes.Red;
        }
    }
}
