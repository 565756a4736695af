using System.Windows;
using System.Windows.Input;

namespace Geometry
{
    /// <summary>
    /// The helper built code calls on ListEditorWindow, copied from ListEditorWindow.xaml.cs, the copy that stays out of the build (not-built.txt); the built copy, ShaderEditor.xaml.cs, lacks it.
    /// </summary>
    public partial class ListEditorWindow
    {
        internal static IInputElement GetFocusedElement(int unused1, int unused2)
        {
            return Keyboard.FocusedElement;
        }
    }
}
