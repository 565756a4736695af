namespace Geometry
{
    public partial class PathBuilder
    {
        internal static string Concat(string first, string second, string third, string fourth, int key1, int key2)
        {
            return first + second + third + fourth;
        }

        internal static string JoinFour(string first, string second, string third, string fourth, int key1, int key2)
        {
            return Concat(first, second, third, fourth, key1, key2);
        }

        internal static void SetBorderBrush(System.Windows.Controls.Border border, System.Windows.Media.Brush brush, int key1, int key2)
        {
            border.BorderBrush = brush;
        }

        internal static void SetWidth(System.Windows.FrameworkElement element, double width, int key1, int key2)
        {
            element.Width = width;
        }

        internal static void SetElementWidth(System.Windows.FrameworkElement element, double width, int key1, int key2)
        {
            element.Width = width;
        }

        internal static void CopyFile(string source, string destination, int key1, int key2)
        {
            System.IO.File.Copy(source, destination);
        }
    }
}
