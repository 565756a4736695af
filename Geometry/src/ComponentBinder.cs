using System.IO.Ports;
using System.Windows;

namespace Geometry
{
    /// <summary>
    /// Helpers moved here by the obfuscator: serial port names, closing a port, and visibility
    /// handlers. The two trailing ints of each call are ignored.
    /// </summary>
    public static class ComponentBinder
    {
        internal static string[] GetPortNames(int key1, int key2)
        {
            return SerialPort.GetPortNames();
        }

        internal static void ClosePort(SerialPort port, int key1, int key2)
        {
            port.Close();
        }

        internal static void AttachVisibilityHandler(UIElement element, DependencyPropertyChangedEventHandler handler, int key1, int key2)
        {
            element.IsVisibleChanged += handler;
        }

        internal static void AddVisibleChangedHandler(UIElement element, DependencyPropertyChangedEventHandler handler, int key1, int key2)
        {
            element.IsVisibleChanged += handler;
        }
    }
}
