/*
 * Measures and places text for GDI+ drawing. PositionLabel measures text with MeasureTextSize,
 * aligns it inside a rectangle with GetAlignedPosition, and shortens the caller's string by
 * reference until it fits. MeasureTextHeight uses the same measuring pattern, one character range
 * in a 5120-pixel square layout, to get a font's line height from a single letter. The two
 * key-block builders throw on every call, and the other methods pass straight through to WPF
 * message boxes and file dialogs, the AvalonEdit highlighting loader and an Assimp node transform.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Geometry
{
    public static class UiHelpers
    {
        // The licence store's DES key and IV are not in the source and none is made here, so
        // encrypting or reading a protected store fails and no licence is proven by it.
        internal static byte[] BuildKeyBlockA()
        {
            throw new System.Security.Cryptography.CryptographicException("No licence key material in this build.");
        }

        internal static byte[] BuildKeyBlockB()
        {
            throw new System.Security.Cryptography.CryptographicException("No licence key material in this build.");
        }

        public static Single MeasureTextHeight(Graphics graphics, Font font)
        {
            String sample = "W";
            var ranges = new CharacterRange[] { new CharacterRange(0, sample.Length) };

            // The layout is 0,0,5120,5120, large enough that a single letter is not wrapped or
            // clipped.
            var layout = new RectangleF(new Rectangle(0, 0, 5120, 5120).X, new Rectangle(0, 0, 5120, 5120).Y, new Rectangle(0, 0, 5120, 5120).Width, 5120);
            var format = new StringFormat(StringFormat.GenericDefault);

            format.SetMeasurableCharacterRanges(ranges);

            Region[] regions = graphics.MeasureCharacterRanges(sample, font, layout, format);
            RectangleF bounds = regions[0].GetBounds(graphics);

            // This is the height of the measured box around "W", so it depends on the font alone
            // and not on any text being drawn.
            return bounds.Height;
        }

        public static Point GetAlignedPosition(HorizontalAlignment alignment, Rectangle bounds, SizeF size)
        {
            // All three branches center vertically. With bounds 10,20,100,30 and size 40,12, Left
            // gives 13,29 (a 3-pixel margin), Right gives 70,29 and Center gives 40,29, with
            // fractions truncated toward zero.
            if (alignment == HorizontalAlignment.Left)
            {
                return new Point(bounds.Left + 3, (Int32)(bounds.Top + (bounds.Height - size.Height) / 2f));
            }
            if (alignment == HorizontalAlignment.Right)
            {
                return new Point(bounds.Right - (Int32)size.Width, (Int32)(bounds.Top + (bounds.Height - size.Height) / 2f));
            }
            if (alignment == HorizontalAlignment.Center)
            {
                return new Point((Int32)(bounds.Left + (bounds.Width - size.Width) / 2f), (Int32)(bounds.Top + (bounds.Height - size.Height) / 2f));
            }
            // Reached only by a HorizontalAlignment value outside its three named members, such as
            // one cast from an integer.
            return Point.Empty;
        }

        public static Point PositionLabel(HorizontalAlignment alignment, Rectangle bounds, Graphics graphics, Font font, ref String text)
        {
            var shown = text;
            var size = MeasureTextSize(graphics, font, text);
            var position = GetAlignedPosition(alignment, bounds, size);
            // Matches the 3-pixel margin that the Left branch adds, so right-aligned text also
            // sits 3 pixels inside the bounds.
            if (alignment == HorizontalAlignment.Right) position.X -= 3;

            // The text fits when it starts no more than one pixel left of bounds and its right
            // edge plus 2 pixels stays within the width of bounds.
            if (position.X + 1 >= bounds.Left && size.Width + position.X + 2f - bounds.Left <= bounds.Width)
            {
                return position;
            }
            if (shown.Length <= 1)
            {
                return position;
            }
            // Text of 2 to 4 characters is cut to its first character, but the returned position
            // is still the one computed for the full text.
            if (shown.Length <= 4)
            {
                text = text[0] + "";
                return position;
            }

            // Each pass drops one more trailing character and adds no ellipsis. The loop stops at
            // the first length that fits or at 4 characters, so an 11-character string tries
            // lengths 10, 9 and so on, down to 4 at most.
            Int32 removed = 1;
            while (true)
            {
                shown = text.Substring(0, text.Length - removed++) + "";
                size = MeasureTextSize(graphics, font, shown);
                position = GetAlignedPosition(alignment, bounds, size);
                if (alignment == HorizontalAlignment.Right) position.X -= 3;

                if (position.X + 1 >= bounds.Left && size.Width + position.X + 2f - bounds.Left <= bounds.Width)
                {
                    break;
                }
                if (shown.Length <= 4)
                {
                    break;
                }
            }

            text = shown;
            return position;
        }

        public static SizeF MeasureTextSize(Graphics graphics, Font font, String text)
        {
            // Text that fails IsStringValue measures as SizeF.Empty without using the Graphics at
            // all.
            if (!ConversionHelpers.IsStringValue(text)) { return SizeF.Empty; }

            var ranges = new CharacterRange[] { new CharacterRange(0, text.Length) };

            var layout = new RectangleF(new Rectangle(0, 0, 5120, 5120).X, new Rectangle(0, 0, 5120, 5120).Y, new Rectangle(0, 0, 5120, 5120).Width, 5120);
            var format = new StringFormat(StringFormat.GenericDefault);
            format.SetMeasurableCharacterRanges(ranges);

            // One range over the whole text yields one region, and its bounds supply both the
            // width and the height.
            Region[] regions = graphics.MeasureCharacterRanges(text, font, layout, format);

            RectangleF widthBounds = regions[0].GetBounds(graphics);

            Single width = widthBounds.Width;

            RectangleF heightBounds = regions[0].GetBounds(graphics);

            return new SizeF(width, heightBounds.Height);
        }

        internal static Assimp.ManagedAssimp.aiMatrix4x4 GetNodeTransform(Assimp.ManagedAssimp.Node node, Int32 key, Int32 check)
        {
            return node.getTransformRowMajor();
        }

        internal static System.Windows.MessageBoxResult ShowMessage(String message, String caption, System.Windows.MessageBoxButton buttons, System.Windows.MessageBoxImage icon, Int32 key, Int32 check)
        {
            // Blocks until the user closes the box, then returns the button that was chosen.
            return System.Windows.MessageBox.Show(message, caption, buttons, icon);
        }

        internal static void SetFileName(Microsoft.Win32.FileDialog dialog, String fileName, Int32 key, Int32 check)
        {
            dialog.FileName = fileName;
        }

        internal static ICSharpCode.AvalonEdit.Highlighting.IHighlightingDefinition LoadHighlighting(ICSharpCode.AvalonEdit.Highlighting.Xshd.XshdSyntaxDefinition definition, ICSharpCode.AvalonEdit.Highlighting.IHighlightingDefinitionReferenceResolver resolver, Int32 key, Int32 check)
        {
            // The resolver lets the loader find other highlighting definitions that this one
            // references.
            return ICSharpCode.AvalonEdit.Highlighting.Xshd.HighlightingLoader.Load(definition, resolver);
        }
    }
}
