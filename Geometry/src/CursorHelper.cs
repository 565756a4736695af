using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Geometry
{
    /// <summary>
    /// Builds mouse cursors from drawn elements.
    /// </summary>
    public static class CursorHelper
    {
        /// <summary>
        /// Renders the element at its laid-out size into a cursor whose hot spot lies at
        /// (hotX, hotY). An element that was never laid out (a resource drawn only for the
        /// cursor, as ViewerControl's are) is measured and arranged on its own first.
        /// </summary>
        internal static Cursor FromElement(FrameworkElement element, int hotX, int hotY)
        {
            if (element.ActualWidth <= 0 && element.DesiredSize.Width <= 0)
            {
                element.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                element.Arrange(new Rect(element.DesiredSize));
            }
            int width = (int)Math.Ceiling(element.ActualWidth > 0 ? element.ActualWidth : element.DesiredSize.Width);
            int height = (int)Math.Ceiling(element.ActualHeight > 0 ? element.ActualHeight : element.DesiredSize.Height);
            RenderTargetBitmap bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(element);
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            byte[] image;
            using (MemoryStream png = new MemoryStream())
            {
                encoder.Save(png);
                image = png.ToArray();
            }
            // A .cur file with one entry whose image is the PNG.
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write((short)0);
            writer.Write((short)2);
            writer.Write((short)1);
            writer.Write((byte)(width >= 256 ? 0 : width));
            writer.Write((byte)(height >= 256 ? 0 : height));
            writer.Write((byte)0);
            writer.Write((byte)0);
            writer.Write((short)hotX);
            writer.Write((short)hotY);
            writer.Write(image.Length);
            writer.Write(22);
            writer.Write(image);
            writer.Flush();
            stream.Position = 0;
            return new Cursor(stream);
        }

        internal static void Release(Cursor cursor)
        {
            cursor.Dispose();
        }
    }
}
