using System.Windows;

namespace Geometry
{
    /// <summary>
    /// The helpers built code calls on RectDialog, copied from OptionsDialog.xaml.cs; the rest of the class stays out of the build (not-built.txt).
    /// </summary>
    public partial class RectDialog
    {
        /// <summary>The key pair selects the value: ActualWidth when key1 XOR key2 is 48, ActualHeight otherwise.</summary>
        internal static double GetElementDimension(FrameworkElement element, int key1, int key2)
        {
            if ((key2 ^ key1) == 48)
            {
                return element.ActualWidth;
            }
            return element.ActualHeight;
        }
    }
}
