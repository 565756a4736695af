/*
 * Paints small fixed-size GDI+ glyphs at a point the caller gives: a gray square that gains a
 * check mark when its value converts to true, black-outlined filled boxes marked with three dots
 * or a downward stepped triangle, and a colored box inset into a bounds rectangle. Each method
 * draws straight onto the Graphics it is passed and keeps nothing between calls.
 */
using System;
using System.Drawing;

namespace Geometry
{
    public static class ShapeDrawer
    {
        /// <summary>
        /// Public and writable, so a change made by any caller is seen by every later reader.
        /// </summary>
        public static Int32 Spacing = 15;

        public static void DrawConnector(Graphics graphics, Point point, Object value)
        {
            // Shifts the square 2 pixels right of point; with a 1-pixel pen a 13 by 13 outline
            // covers 14 by 14 pixels.
            Int32 left = point.X + 2;

            graphics.DrawRectangle(Pens.Gray, left, point.Y, 13, 13);

            // The mark needs both checks to pass; for a string, Convert.ToBoolean accepts only
            // "True" or "False" in any letter case and throws FormatException on other text.
            if (!ConversionHelpers.IsStringValue(value))
            {
                return;
            }
            if (!Convert.ToBoolean(value))
            {
                return;
            }

            // The twelve x,y pairs make one polyline that steps down-right three times one pixel
            // apart, then up-right three times, giving a check mark three pixels thick.
            graphics.DrawLines(ShapeBuilder.PickPen(50, 17), ConversionHelpers.ToPoints(new Int32[]
            {
                left + 4, point.Y + 5,
                left + 6, point.Y + 7,
                left + 4, point.Y + 6,
                left + 6, point.Y + 8,
                left + 4, point.Y + 7,
                left + 6, point.Y + 9,
                left + 7, point.Y + 6,
                left + 10, point.Y + 3,
                left + 7, point.Y + 7,
                left + 10, point.Y + 4,
                left + 7, point.Y + 8,
                left + 10, point.Y + 5
            }));
        }

        public static void DrawArrowHead(Graphics graphics, Point point)
        {
            graphics.FillRectangle(TickerControl.GetControlBrush(633, 628), point.X, point.Y, 15, 14);
            graphics.DrawRectangle(Pens.Black, point.X, point.Y, 15, 14);

            // The six 2-pixel-tall lines come in pairs, drawing three 2 by 2 dots 4 pixels apart
            // on rows 8 and 9 of the box.
            graphics.DrawLine(Pens.Black, point.X + 3, point.Y + 8, point.X + 3, point.Y + 9);
            graphics.DrawLine(Pens.Black, point.X + 4, point.Y + 8, point.X + 4, point.Y + 9);
            graphics.DrawLine(Pens.Black, point.X + 7, point.Y + 8, point.X + 7, point.Y + 9);
            graphics.DrawLine(Pens.Black, point.X + 8, point.Y + 8, point.X + 8, point.Y + 9);
            graphics.DrawLine(Pens.Black, point.X + 11, point.Y + 8, point.X + 11, point.Y + 9);
            graphics.DrawLine(Pens.Black, point.X + 12, point.Y + 8, point.X + 12, point.Y + 9);
        }

        public static void DrawBranch(Graphics graphics, Point point)
        {
            graphics.FillRectangle(TickerControl.GetControlBrush(453, 456), point.X, point.Y, 15, 14);
            graphics.DrawRectangle(Pens.Black, point.X, point.Y, 15, 14);

            // Each row is one pixel shorter on both sides, giving widths of 8, 6, 4 and 2 pixels,
            // so together they form a downward triangle centered between x+7 and x+8.
            graphics.DrawLine(Pens.Black, point.X + 4, point.Y + 6, point.X + 11, point.Y + 6);
            graphics.DrawLine(Pens.Black, point.X + 5, point.Y + 7, point.X + 10, point.Y + 7);
            graphics.DrawLine(Pens.Black, point.X + 6, point.Y + 8, point.X + 9, point.Y + 8);
            graphics.DrawLine(Pens.Black, point.X + 7, point.Y + 9, point.X + 8, point.Y + 9);
        }

        public static void DrawHighlightBox(Graphics graphics, Rectangle bounds, Color color)
        {
            var brush = new SolidBrush(color);

            // The box sits 5 pixels right of the left edge of bounds at a fixed 15 by 14 size,
            // whatever the width or height of bounds.
            graphics.FillRectangle(brush, bounds.Left + 5, bounds.Y, 15, 14);
            graphics.DrawRectangle(Pens.Black, bounds.X + 5, bounds.Y, 15, 14);

            brush.Dispose();
        }
    }
}
