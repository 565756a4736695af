namespace Geometry
{
    public static partial class Vector3Extensions
    {
        internal static System.Windows.Threading.Dispatcher GetDispatcher(System.Windows.Threading.DispatcherObject element, int key1, int key2)
        {
            return element.Dispatcher;
        }

        internal static double GetActualHeight(System.Windows.Controls.RowDefinition row, int key1, int key2)
        {
            return row.ActualHeight;
        }

        internal static bool DirectoryExists(string path, int key1, int key2)
        {
            return System.IO.Directory.Exists(path);
        }

        internal static double ToDouble(PdfSharp.Drawing.XUnit unit, int key1, int key2)
        {
            return unit.Point;
        }
    }
}
