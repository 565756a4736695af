using System.Windows;
using System.Windows.Input;

namespace Geometry
{
    /// <summary>
    /// The helpers built code calls on ListEditorWindow, copied from ListEditorWindow.xaml.cs; the rest of the class stays out of the build (not-built.txt).
    /// </summary>
    public partial class ListEditorWindow
    {
        internal static IInputElement GetFocusedElement(int unused1, int unused2)
        {
            return Keyboard.FocusedElement;
        }
    }
}
