using System.Windows.Input;

namespace Geometry
{
    public static class FocusHelper
    {
        /// <summary>
        /// Takes the keyboard focus away from whatever holds it.
        /// </summary>
        internal static void Release(double key1, double key2)
        {
            Keyboard.ClearFocus();
        }
    }
}
