using System.Windows;
using System.Windows.Input;

namespace Geometry
{
    public static class MousePositionHelper
    {
        internal static Point GetPosition(MouseEventArgs e, IInputElement relativeTo, int key1, int key2)
        {
            return e.GetPosition(relativeTo);
        }

        internal static Point GetMousePosition(MouseEventArgs e, IInputElement relativeTo, int key1, int key2)
        {
            return e.GetPosition(relativeTo);
        }
    }
}
