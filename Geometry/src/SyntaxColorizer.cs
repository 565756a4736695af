/*
 * Colors each line of an AvalonEdit document by scanning its text one character at a time and
 * painting runs with fixed brushes. ColorizeLine first checks a few decoded prefixes that either
 * paint the whole line or paint its first three characters, and then returns. Otherwise it walks
 * the line, using ListOfChars to classify letters and SkipNumber to find where a letter's numeric
 * argument ends. Every paint goes through the private ChangeLinePart overload. That overload
 * converts line-relative offsets to document offsets, chooses bold from the brush, and records in
 * prevS where unpainted text begins, so the rest of the line gets currentBrush.
 */
using System;
using System.Windows;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Rendering;

namespace Geometry
{
    public partial class SyntaxColorizer : ICSharpCode.AvalonEdit.Rendering.DocumentColorizingTransformer
    {
        /// <summary>
        /// Each colorizer instance creates these brushes once, and their identity matters:
        /// ChangeLinePart compares brush references to decide whether a run is bold.
        /// </summary>
        SolidColorBrush bListStatnar = SettingsPage.GetStatusBrush(987, 988);
        SolidColorBrush bBeginStart = ControlEnabler2.GetBrush(385, 421);
        SolidColorBrush bG = ShapeExtensions.PickBrush(1016, 934);
        SolidColorBrush bF = ShapeExtensions.PickBrush(921, 967);
        SolidColorBrush bDraw = BezierPath.GetDarkBlueBrush(809, 805);

        SolidColorBrush brHighlightWord = ShapeExtensions.PickBrush(811, 885);
        SolidColorBrush highlighWord = Brushes.Fuchsia;
        SolidColorBrush aGYangka = Brushes.Black;
        SolidColorBrush aGCyrylic = Brushes.DarkViolet;
        SolidColorBrush backgroundNoPrint = Brushes.LightGray;

        public SyntaxColorizer()
        {
        }

        /// <summary>
        /// Line-relative index just past the last painted run. It is reset to 0 for each line and
        /// read at the end to paint the remaining tail.
        /// </summary>
        int prevS;
        ICSharpCode.AvalonEdit.Document.DocumentLine currentDL;
        /// <summary>
        /// Document offset where the current line starts. ChangeLinePart adds it to every
        /// line-relative offset, so it must be set before any painting.
        /// </summary>
        int currTextOffset;
        int trtPos = -1;
        protected override void ColorizeLine(ICSharpCode.AvalonEdit.Document.DocumentLine dl)
        {
            this.currentDL = dl;
            this.currTextOffset = dl.Offset;
            string txt = this.CurrentContext.Document.GetText(dl);

            // Start of a pending run that is still waiting to be painted with currentBrush, or -1
            // if there is none. ChangeLinePart always returns -1, so this stays set only after the
            // N/G/M branch.
            int statni = -1;
            Brush currentBrush = ColorPickerDialog.GetDefaultBrush(211, 231);
            prevS = 0;

            if (txt.StartsWith(StringDecoder.DecodeString4(1467999046)) || txt.StartsWith(StringDecoder.DecryptString(1890623717)))
            {
                // The end index is inclusive, so txt.Length - 1 covers the whole line.
                this.ChangeLinePart(0, txt.Length - 1, bListStatnar);
                return;
            }

            if (txt.StartsWith(StringDecoder.DecodeString4(1467999045))
                || txt.StartsWith(StringDecoder.DecryptString(1890623771))
                || txt.StartsWith(StringDecoder.DecodeString3(1540053165))
                || txt.StartsWith(StringDecoder.Decrypt(957506476))
                || txt.StartsWith(StringDecoder.ResolveString(1017064914))
                || txt.StartsWith(StringDecoder.DecodeString5(1434660860)))
            {
                this.ChangeLinePart(0, 2, bDraw);
                return;
            }

            int p = 0;
            while (p < txt.Length)
            {
                char ch = txt[p];
                // Paints from the opening bracket through the next closer of the same kind;
                // nesting is not tracked, and an unclosed bracket runs to the end of the line. The
                // p++ at the bottom of the loop then steps past the closer. currentBrush stays
                // bListStatnar for any trailing text.
                if (ch == '(' || ch == '{')
                {
                    char closing = ch == '(' ? ')' : '}';
                    if (statni > -1)
                    {
                        statni = this.ChangeLinePart(statni, p - 1, currentBrush);
                    }
                    statni = p;
                    currentBrush = bListStatnar;
                    while (p < txt.Length && txt[p] != closing)
                    {
                        p++;
                    }
                    statni = this.ChangeLinePart(statni, p, currentBrush);
                }
                else if (ListOfChars(ch, 'N', 'n', 'G', 'g', 'M', 'm'))
                {
                    if (statni > -1)
                    {
                        statni = this.ChangeLinePart(statni, p - 1, currentBrush);
                    }
                    // The letter opens a run that is painted only when the next recognised token
                    // or the end of the line flushes it, so the letter and any unclassified text
                    // after it share its brush.
                    statni = p;
                    if (ch == 'N' || ch == 'n')
                    {
                        currentBrush = aGYangka;
                    }
                    else if (ch == 'G' || ch == 'g')
                    {
                        currentBrush = bDraw;
                    }
                    else
                    {
                        currentBrush = brHighlightWord;
                    }
                }
                else if (ListOfChars(ch, 'X', 'Y', 'Z', 'A', 'B', 'C', 'x', 'y', 'z', 'a', 'b', 'c'))
                {
                    if (statni > -1)
                    {
                        statni = this.ChangeLinePart(statni, p - 1, currentBrush);
                    }
                    // For "X-1.5 Y2": 'X' at 0 gets bG, SkipNumber with signs consumes "-1.5 " up
                    // to 6, and offsets 1..5 get bBeginStart.
                    this.ChangeLinePart(p, p, bG);
                    statni = p = p + 1;
                    p = SkipNumber(txt, p, true);
                    statni = this.ChangeLinePart(statni, p - 1, bBeginStart);
                    // This step back offsets the p++ at the loop bottom, so the character that
                    // stopped SkipNumber is examined next.
                    p--;
                }
                else if (ListOfChars(ch, 'I', 'J', 'K', 'i', 'j', 'k'))
                {
                    if (statni > -1)
                    {
                        statni = this.ChangeLinePart(statni, p - 1, currentBrush);
                    }
                    // Same layout as the X/Y/Z branch, but the letter gets bF; both letter brushes
                    // are drawn bold.
                    this.ChangeLinePart(p, p, bF);
                    statni = p = p + 1;
                    p = SkipNumber(txt, p, true);
                    statni = this.ChangeLinePart(statni, p - 1, bBeginStart);
                    p--;
                }
                else if (ListOfChars(ch, 'F', 'f', 'S', 's'))
                {
                    if (statni > -1)
                    {
                        statni = this.ChangeLinePart(statni, p - 1, currentBrush);
                    }
                    // The letter and its unsigned number are painted as a single run, so the
                    // letter takes the same brush as its digits.
                    statni = p++;
                    p = SkipNumber(txt, p, false);
                    statni = this.ChangeLinePart(statni, p - 1, highlighWord);
                    p--;
                }
                else if (ListOfChars(ch, 'P', 'R', 'Q', 'L', 'T', 'H', 'p', 'r', 'q', 'l', 't', 'h'))
                {
                    if (statni > -1)
                    {
                        statni = this.ChangeLinePart(statni, p - 1, currentBrush);
                    }
                    statni = p++;
                    p = SkipNumber(txt, p, false);
                    statni = this.ChangeLinePart(statni, p - 1, aGCyrylic);
                    p--;
                }
                else if (ch == ')')
                {
                    if (statni > -1)
                    {
                        statni = this.ChangeLinePart(statni, p - 1, currentBrush);
                    }
                }
                p++;
            }

            // Paints whatever follows the last painted run with the most recent currentBrush.
            if (prevS < txt.Length)
            {
                this.ChangeLinePart(prevS, txt.Length - 1, currentBrush);
            }
        }

        /// <summary>
        /// Returns the first index that is not a digit, space or dot (or '+'/'-' when signs is
        /// set), or txt.Length if the text runs out. Because spaces are accepted, "F100 S" scanned
        /// from 1 stops at 5.
        /// </summary>
        private int SkipNumber(string txt, int p, bool signs)
        {
            while (p < txt.Length)
            {
                char ch = txt[p];
                bool accepted = (ch >= '0' && ch <= '9') || ch == ' ' || ch == '.' || (signs && (ch == '+' || ch == '-'));
                if (!accepted)
                {
                    break;
                }
                p++;
            }
            return p;
        }

        private bool ListOfChars(char fn, params char[] splstat)
        {
            for (int i = 0; i < splstat.Length; i++)
            {
                char ch = splstat[i];
                if (fn == ch)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Takes line-relative offsets with an inclusive end and converts them to document offsets
        /// with an exclusive end. For example, with currTextOffset 50, (1, 5) becomes 51..56.
        /// </summary>
        private int ChangeLinePart(int startOffset, int endOffset, Brush brush, bool bold = false)
        {
            // Bold is chosen by brush reference; the caller's bold argument can only add bold,
            // never remove it.
            bold |= brush == bDraw || brush == brHighlightWord || brush == bF || brush == bG || brush == highlighWord;
            try
            {
                int startOffset2 = this.currTextOffset + startOffset;
                int endOffset2 = this.currTextOffset + endOffset + 1;
                this.ChangeLinePart(startOffset2, endOffset2, (VisualLineElement element) =>
                {
                    Typeface typeface = element.TextRunProperties.Typeface;
                    // The style is forced to Normal while the font family and stretch are kept
                    // from the existing run.
                    element.TextRunProperties.SetTypeface(new Typeface(typeface.FontFamily, System.Windows.FontStyles.Normal, bold ? FontWeights.Bold : FontWeights.Normal, typeface.Stretch));
                    element.TextRunProperties.SetForegroundBrush(brush);
                });

            }
            catch
            {
            }

            // prevS advances even when the base call throws, because the catch block is empty.
            prevS = endOffset + 1;
            // Always returns -1, so every caller's statni is cleared after a paint.
            return -1;
        }


    }
}
