/*
 * Shows the edited value as read-only, single-line text. The constructor builds a TextBlock that
 * does not wrap and ends in an ellipsis when cut off. AttachToBorder places the block in the given
 * border. UpdateDisplay formats the value through the base FormatValue and pushes the string to
 * the block. ApplyFontFamily passes a new font on to the block and redraws it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Highlighting;

namespace Geometry
{
    public class TextValueEditor : ValueEditor
    {
        private string text;
        private TextBlock textBlock;

        public TextValueEditor(PageStrip owner)
            : base(owner)
        {
            this.textBlock = new TextBlock();
            ObjectConverter.SetVerticalAlignment(this.textBlock, VerticalAlignment.Center, 271, 356);
            PathRenderer.SetMargin(this.textBlock, new Thickness(2d, 0d, 0d, 0d), 952, 1019);
            this.textBlock.TextWrapping = TextWrapping.NoWrap;
            // The ellipsis applies because wrapping is off; with wrapping, long text would take
            // extra lines instead of being cut.
            this.textBlock.TextTrimming = TextTrimming.CharacterEllipsis;
        }

        public override void AttachToBorder(Border target)
        {
            // The base call runs first so the border is recorded, which DetachFromBorder later
            // needs to remove the block.
            base.AttachToBorder(target);
            PackageHeader.SetDecoratorChild(target, this.textBlock, 261, 271);
        }

        protected override void UpdateDisplay()
        {
            // The formatted string is kept in the text field as well as being shown.
            this.text = this.FormatValue();
            SweepShape.SetTextValue(this.textBlock, this.text, 248, 215);
        }

        public override void ApplyFontFamily(FontFamily fontFamily)
        {
            base.ApplyFontFamily(fontFamily);
            PageReader.SetFontFamily(this.textBlock, fontFamily, 801, 832);
            // Requests a fresh render so the new font is visible right away.
            this.textBlock.InvalidateVisual();
        }

        internal static void SetSyntaxHighlighting(TextEditor editor, IHighlightingDefinition definition, int key1, int key2)
        {
            editor.SyntaxHighlighting = definition;
        }

        internal static void SetFontWeight(Control control, FontWeight fontWeight, int key1, int key2)
        {
            control.FontWeight = fontWeight;
        }
    }
}
