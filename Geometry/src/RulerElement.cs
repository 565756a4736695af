/*
 * Draws a column of line numbers in 13-point Consolas, one per text line from the top, and
 * right-aligns them. The constructor measures a sample glyph once to fix the digit step and line
 * height. OnRender counts from firstNumber + 1 up to the smaller of lastNumber and lineCount.
 */
using System.Windows;
using System.Windows.Media;

namespace Geometry
{
    public class RulerElement : FrameworkElement
    {
        int firstNumber;
        int lastNumber;
        int lineCount;
        double moveStep;
        double HeaderHeight;
        int digitCount;

        public int GetFirstNumber()
        {
            return firstNumber;
        }
        public void SetFirstNumber(int value)
        {
            firstNumber = value;
        }
        public int GetLastNumber()
        {
            return lastNumber;
        }
        public void SetLastNumber(int value)
        {
            lastNumber = value;
        }
        public RulerElement()
        {
            firstNumber = 0;
            lastNumber = 0;
            lineCount = 0;
            digitCount = 0;
            Width = 0;

            var formatt = new FormattedText("W", System.Threading.Thread.CurrentThread.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Consolas"), 13, new SolidColorBrush(Color.FromArgb(255, 180, 180, 180)));

            // The padding step per missing digit comes from the width of "W" in the font and size
            // used for drawing.
            moveStep = formatt.WidthIncludingTrailingWhitespace / 36;

            // The height of one text line is the vertical advance between numbers.
            HeaderHeight = formatt.Height;
        }

        protected override void OnRender(DrawingContext ioContext)
        {
            var pt = new Point(0, 0);
            for (int i = firstNumber + 1; i <= lastNumber && i <= lineCount; i++)
            {
                var txt = i.ToString();
                var formatted = new FormattedText(txt, System.Threading.Thread.CurrentThread.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Consolas"), 13, new SolidColorBrush(Color.FromArgb(255, 180, 180, 180)));

                // With digitCount 3, "7" starts at 2 * moveStep + 4 and "123" starts at 4.
                pt.X = (digitCount - txt.Length) * moveStep + 4;
                ioContext.DrawText(formatted, pt);
                pt.Y += HeaderHeight;
            }
        }
    }
}
