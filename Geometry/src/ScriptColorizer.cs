/*
 * Colors G-code style script text line by line in an AvalonEdit editor. ColorizeLine first checks
 * the whole line against two sets of affixes, then walks its characters, picking a brush by the
 * letter that starts each token. Each colored span is handed to ColorizeRange, which converts line
 * columns to document offsets, applies the brush through a StyleApplier and records where coloring
 * stopped. The fields nextColumn and lineOffset are per-line state that ColorizeLine resets before
 * the scan and ColorizeRange reads and updates.
 */
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Rendering;
using System;
using System.Windows;
using System.Windows.Media;

namespace Geometry
{
    public class ScriptColorizer : DocumentColorizingTransformer
    {
        private SolidColorBrush commentBrush;
        private SolidColorBrush numberBrush;
        private SolidColorBrush axisBrush;
        private SolidColorBrush arcCenterBrush;
        private SolidColorBrush gCodeBrush;
        private SolidColorBrush mCodeBrush;
        private SolidColorBrush feedSpeedBrush;
        private SolidColorBrush parameterBrush;
        private SolidColorBrush lightGrayBrush;
        private SolidColorBrush lineNumberBrush;
        /// <summary>
        /// One past the last column given a color on the current line; the tail fill at the end of
        /// ColorizeLine starts here.
        /// </summary>
        private int nextColumn;
        private DocumentLine currentLine;
        /// <summary>
        /// Document offset of the current line's first character, added to every column in
        /// ColorizeRange.
        /// </summary>
        private int lineOffset;
        private int lastIndex;

        public ScriptColorizer()
        {
            this.commentBrush = ValueChangedArgs.GetStatusBrush(966, 1008);
            this.numberBrush = ColorBrushList.CreateBrush(583, 639);
            this.axisBrush = PaperFrame.PickBrush(400, 418);
            this.arcCenterBrush = PaperFrame.PickBrush(376, 330);
            this.gCodeBrush = PaperFrame.PickBrush(911, 956);
            this.mCodeBrush = PaperFrame.PickBrush(909, 959);
            this.feedSpeedBrush = Brushes.Fuchsia;
            this.lineNumberBrush = Brushes.Black;
            this.parameterBrush = Brushes.DarkViolet;
            this.lightGrayBrush = Brushes.LightGray;
            this.lastIndex = -1;
        }

        /// <summary>
        /// Called once per visual line. startPos holds the start column of a pending run for N, G
        /// or M words, or -1 when nothing is pending. Because ColorizeRange always returns -1, the
        /// pattern startPos = ColorizeRange(...) both colors the run and clears it.
        /// </summary>
        protected override void ColorizeLine(DocumentLine line)
        {
            this.currentLine = line;
            this.lineOffset = line.Offset;
            string lineText = base.CurrentContext.Document.GetText(line);
            int startPos = -1;
            Brush normalTextBrush = ColorPopup.GetStateBrush(827, 855);
            this.nextColumn = 0;

            // When either affix check succeeds, the whole line gets the comment brush and no token
            // scan happens.
            if (ShapeFileImporter.MatchesAffix(lineText, StringDecoder.DecodeString4(978986728), 433, 395)
                || ShapeFileImporter.MatchesAffix(lineText, StringDecoder.DecryptString3(871140343), 449, 507))
            {
                this.ColorizeRange(0, lineText.Length - 1, this.commentBrush);
                return;
            }

            // Any of these six checks colors only columns 0 to 2 with the G-code brush and skips
            // the rest of the line. On a line shorter than three characters, any exception from
            // ChangeLinePart is swallowed in ColorizeRange.
            if (ShapeFileImporter.MatchesAffix(lineText, StringDecoder.DecodeString4(978986735), 714, 752)
                || ShapeFileImporter.MatchesAffix(lineText, StringDecoder.DecryptString3(871139863), 80, 106)
                || ShapeFileImporter.MatchesAffix(lineText, StringDecoder.DecryptString4(1188681265), 718, 756)
                || ShapeFileImporter.MatchesAffix(lineText, StringDecoder.DecodeString(1390533594), 561, 523)
                || ShapeFileImporter.MatchesAffix(lineText, StringDecoder.DecodeString2(417595841), 39, 29)
                || ShapeFileImporter.MatchesAffix(lineText, StringDecoder.DecryptString(428063213), 756, 718))
            {
                this.ColorizeRange(0, 2, this.gCodeBrush);
                return;
            }

            int index = 0;
            while (index < lineText.Length)
            {
                char ch = lineText[index];

                // A parenthesized comment runs up to and including the closing ')', or to the end
                // of the line if there is none. normalTextBrush stays the comment brush
                // afterwards, so the final tail fill uses it unless a later N, G or M letter
                // replaces it.
                if (ch == '(')
                {
                    if (startPos > -1)
                    {
                        startPos = this.ColorizeRange(startPos, index - 1, normalTextBrush);
                    }

                    startPos = index;
                    normalTextBrush = this.commentBrush;
                    while (index < lineText.Length && lineText[index] != ')')
                    {
                        index++;
                    }

                    startPos = this.ColorizeRange(startPos, Math.Min(index, lineText.Length - 1), normalTextBrush);
                }
                else if (ch == '{')
                {
                    if (startPos > -1)
                    {
                        startPos = this.ColorizeRange(startPos, index - 1, normalTextBrush);
                    }

                    startPos = index;
                    normalTextBrush = this.commentBrush;
                    while (index < lineText.Length && lineText[index] != '}')
                    {
                        index++;
                    }

                    startPos = this.ColorizeRange(startPos, Math.Min(index, lineText.Length - 1), normalTextBrush);
                }
                else if (ch == 'N' || ch == 'n')
                {
                    if (startPos > -1)
                    {
                        startPos = this.ColorizeRange(startPos, index - 1, normalTextBrush);
                    }

                    startPos = index;
                    normalTextBrush = this.lineNumberBrush;
                }
                else if (ch == 'G' || ch == 'g')
                {
                    if (startPos > -1)
                    {
                        startPos = this.ColorizeRange(startPos, index - 1, normalTextBrush);
                    }

                    startPos = index;
                    normalTextBrush = this.gCodeBrush;
                }
                else if (ch == 'M' || ch == 'm')
                {
                    if (startPos > -1)
                    {
                        startPos = this.ColorizeRange(startPos, index - 1, normalTextBrush);
                    }

                    startPos = index;
                    normalTextBrush = this.mCodeBrush;
                }
                else if (this.IsAnyOf(ch, 'X', 'Y', 'Z', 'A', 'B', 'C', 'x', 'y', 'z', 'a', 'b', 'c'))
                {
                    if (startPos > -1)
                    {
                        startPos = this.ColorizeRange(startPos, index - 1, normalTextBrush);
                    }

                    this.ColorizeRange(index, index, this.axisBrush);
                    startPos = ++index;
                    while (index < lineText.Length
                        && ((lineText[index] >= '0' && lineText[index] <= '9')
                            || lineText[index] == ' '
                            || lineText[index] == '.'
                            || lineText[index] == '+'
                            || lineText[index] == '-'))
                    {
                        index++;
                    }

                    startPos = this.ColorizeRange(startPos, index - 1, this.numberBrush);
                    // Steps back one position because the index++ at the bottom of the loop
                    // advances again. For "X10.5Y2" the scan stops on 'Y' at 5, goes back to 4,
                    // and the next pass looks at 'Y'.
                    index--;
                }
                else if (this.IsAnyOf(ch, 'I', 'J', 'K', 'i', 'j', 'k'))
                {
                    if (startPos > -1)
                    {
                        startPos = this.ColorizeRange(startPos, index - 1, normalTextBrush);
                    }

                    this.ColorizeRange(index, index, this.arcCenterBrush);
                    startPos = ++index;
                    while (index < lineText.Length
                        && ((lineText[index] >= '0' && lineText[index] <= '9')
                            || lineText[index] == ' '
                            || lineText[index] == '.'
                            || lineText[index] == '+'
                            || lineText[index] == '-'))
                    {
                        index++;
                    }

                    startPos = this.ColorizeRange(startPos, index - 1, this.numberBrush);
                    index--;
                }
                else if (this.IsAnyOf(ch, 'F', 'f', 'S', 's'))
                {
                    if (startPos > -1)
                    {
                        startPos = this.ColorizeRange(startPos, index - 1, normalTextBrush);
                    }

                    startPos = index++;
                    while (index < lineText.Length
                        && ((lineText[index] >= '0' && lineText[index] <= '9')
                            || lineText[index] == ' '
                            || lineText[index] == '.'))
                    {
                        index++;
                    }

                    startPos = this.ColorizeRange(startPos, index - 1, this.feedSpeedBrush);
                    index--;
                }
                else if (this.IsAnyOf(ch, 'P', 'R', 'Q', 'L', 'T', 'H', 'p', 'r', 'q', 'l', 't', 'h'))
                {
                    if (startPos > -1)
                    {
                        startPos = this.ColorizeRange(startPos, index - 1, normalTextBrush);
                    }

                    startPos = index++;
                    while (index < lineText.Length
                        && ((lineText[index] >= '0' && lineText[index] <= '9')
                            || lineText[index] == ' '
                            || lineText[index] == '.'))
                    {
                        index++;
                    }

                    startPos = this.ColorizeRange(startPos, index - 1, this.parameterBrush);
                    index--;
                }
                else if (ch == ')')
                {
                    if (startPos > -1)
                    {
                        startPos = this.ColorizeRange(startPos, index - 1, normalTextBrush);
                    }
                }

                index++;
            }

            // Colors everything after the last colored column with the current normalTextBrush.
            // This also closes a pending N, G or M run that reaches the end of the line.
            if (this.nextColumn < lineText.Length)
            {
                this.ColorizeRange(this.nextColumn, lineText.Length - 1, normalTextBrush);
            }
        }

        /// <summary>
        /// Returns true when value equals any candidate; the comparison is case-sensitive, so
        /// callers list both cases.
        /// </summary>
        private bool IsAnyOf(char value, params char[] candidates)
        {
            foreach (char candidate in candidates)
            {
                if (value == candidate)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Columns are inclusive and relative to the current line. Bold is forced whenever the
        /// brush is the same instance as the G-code, M-code, axis, arc-center or feed/speed brush.
        /// </summary>
        private int ColorizeRange(
          int startColumn,
          int endColumn,
          Brush brush,
          bool bold = false)
        {
            ScriptColorizer.StyleApplier styleApplier = new ScriptColorizer.StyleApplier();
            styleApplier.foregroundBrush = brush;
            styleApplier.bold = bold;
            styleApplier.bold |= styleApplier.foregroundBrush == this.gCodeBrush || styleApplier.foregroundBrush == this.mCodeBrush || (styleApplier.foregroundBrush == this.arcCenterBrush || styleApplier.foregroundBrush == this.axisBrush) || styleApplier.foregroundBrush == this.feedSpeedBrush;

            try
            {
                int startOffset = this.lineOffset + startColumn;
                // Adds one because ChangeLinePart takes an exclusive end offset.
                int endOffset = this.lineOffset + endColumn + 1;
                Action<VisualLineElement> elementOperation = new Action<VisualLineElement>(styleApplier.ApplyStyle);

                // Any exception from ChangeLinePart is swallowed, so an out-of-range span is
                // simply left uncolored, while nextColumn still advances past it.
                base.ChangeLinePart(startOffset, endOffset, elementOperation);
            }
            catch
            {
            }
            this.nextColumn = endColumn + 1;
            return -1;
        }

        /// <summary>
        /// Returns a rotation of a radians about X when c XOR b is 54 and about Z when it is 55.
        /// The loop only exits through these two cases.
        /// </summary>
        internal static SlimDX.Matrix CreateRotationMatrix(float a, int b, int c)
        {
            while (true)
            {
                switch (c ^ b)
                {
                    case 54:
                        return SlimDX.Matrix.RotationX(a);
                    case 55:
                        return SlimDX.Matrix.RotationZ(a);
                }
            }
        }

        /// <summary>
        /// Holds the brush and weight chosen for one span so they can be applied to every visual
        /// element ChangeLinePart passes in.
        /// </summary>
        private sealed class StyleApplier
        {
            public Brush foregroundBrush;
            public bool bold;

            /// <summary>
            /// Keeps the element's font family and stretch, replaces its style and weight, and then
            /// sets the foreground brush.
            /// </summary>
            public void ApplyStyle(VisualLineElement element)
            {
                Typeface typeface = element.TextRunProperties.Typeface;
                element.TextRunProperties.SetTypeface(new Typeface(typeface.FontFamily, PririTra.Script.Circle.GetNormalFontStyle(730, 749), this.bold ? FontWeights.Bold : FontWeights.Normal, typeface.Stretch));
                element.TextRunProperties.SetForegroundBrush(this.foregroundBrush);
            }
        }
    }
}
