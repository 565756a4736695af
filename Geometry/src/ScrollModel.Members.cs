namespace Geometry
{
    public partial class ScrollModel
    {
        internal static void SetOrientation(PdfSharp.Pdf.PdfPage page, PdfSharp.PageOrientation orientation, int key1, int key2)
        {
            page.Orientation = orientation;
        }

        // The split view's names for the scroll position and the visible range.
        public int GetFirstLine()
        {
            return this.GetScrollPosition();
        }

        public void SetFirstLine(int value)
        {
            this.SetScrollPosition(value);
        }

        public int GetLastLine()
        {
            return this.GetVisibleEnd();
        }

        /// <summary>
        /// The view turns redraw off around a change and on again after it; turning it on draws the
        /// view once with the change applied.
        /// </summary>
        public void SetRedrawEnabled(bool value)
        {
            if (value)
            {
                this.InvalidateVisual();
            }
        }
    }
}
