using System.Windows.Input;
using System.Windows.Media.Media3D;

namespace Geometry
{
    /// <summary>
    /// Helpers moved here by the obfuscator. The two trailing ints of each call are ignored.
    /// </summary>
    public static class CylinderSurface
    {
        /// <summary>The second diagonal element (M22) of the matrix.</summary>
        internal static double ReadMatrixValue(ref Matrix3D matrix, int key1, int key2)
        {
            return matrix.M22;
        }

        internal static System.Windows.Forms.DialogResult ShowDialogResult(System.Windows.Forms.PrintDialog dialog, int key1, int key2)
        {
            return dialog.ShowDialog();
        }

        internal static Cursor GetCursor(System.Windows.FrameworkElement element, int key1, int key2)
        {
            return element.Cursor;
        }
    }
}
