namespace Geometry
{
    public partial class BufferBase
    {
        public void SetData<T>(T[] data) where T : struct
        {
            this.Write<T>(data);
        }

        /// <summary>
        /// The colour depends on key1 ^ key2, as in the other colour pickers: 106 is green (the Y axis),
        /// and 98 red (the X axis, the highlight and the default shape colour). 99 (one caller, which
        /// discards the result) is not known and gives red as well.
        /// </summary>
        internal static System.Windows.Media.Color ResolveNamedColor(int key1, int key2)
        {
            if ((key1 ^ key2) == 106)
            {
                return System.Windows.Media.Colors.Green;
            }
            return System.Windows.Media.Colors.Red;
        }

        internal static void MultiplyByMatrix(SlimDX.Direct3D9.MatrixStack stack, SlimDX.Matrix matrix, int key1, int key2)
        {
            stack.MultiplyMatrix(matrix);
        }

        internal static float GetHardMarginX(System.Drawing.Printing.PageSettings settings, int key1, int key2)
        {
            return settings.HardMarginX;
        }

        internal static bool IsEmpty(string text, int key1, int key2)
        {
            return string.IsNullOrEmpty(text);
        }

        internal static bool WaitForSignal(System.Threading.WaitHandle handle, int key1, int key2)
        {
            return handle.WaitOne();
        }

        internal static System.Windows.GridLength GetColumnWidth(System.Windows.Controls.ColumnDefinition column, int key1, int key2)
        {
            return column.Width;
        }
    }
}
