namespace Geometry
{
    public partial class MeasureRecord
    {
        internal static void SwapKeyHandler(System.Windows.UIElement element, System.Windows.Input.KeyEventHandler handler, int key1, int key2)
        {
            element.KeyDown += handler;
        }

        /// <summary>
        /// Picks a matrix component by key1 ^ key2: 76 gives M44, 75 gives M21 (the text-scaling check
        /// walks the identity layout: M44 is 1, M21 is 0).
        /// </summary>
        internal static double PickMatrixValue(ref System.Windows.Media.Media3D.Matrix3D matrix, int key1, int key2)
        {
            if ((key1 ^ key2) == 75)
            {
                return matrix.M21;
            }
            return matrix.M44;
        }
    }
}
