/*
 * Shows the current value as read-only, single-line text inside the border given to SetContainer.
 * The text is rebuilt from the base class FormatValue each time SetValue stores a different value.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Geometry
{
    public class TrackTextEditor : ValueEditorBase
    {
        private string textValue;
        private TextBlock textBlock;

        public TrackTextEditor(TrackView trackView) : base(trackView)
        {
            textBlock = new TextBlock();
            textBlock.VerticalAlignment = VerticalAlignment.Center;
            textBlock.Margin = new Thickness(2, 0, 0, 0);
            textBlock.TextWrapping = TextWrapping.NoWrap;
            // Text too long for the cell is cut at a character boundary and ends in an ellipsis
            // instead of wrapping.
            textBlock.TextTrimming = TextTrimming.CharacterEllipsis;
        }

        public override void SetContainer(Border border)
        {
            base.SetContainer(border);
            border.Child = textBlock;
        }

        protected override void RefreshDisplay()
        {
            textValue = FormatValue();
            textBlock.Text = textValue;
        }
   
        public override void ApplyFontFamily(FontFamily fontFamily)
        {
            base.ApplyFontFamily(fontFamily);
            textBlock.FontFamily = fontFamily;
            textBlock.InvalidateVisual();
        }
    }
}
