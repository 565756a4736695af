using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Assimp.ManagedAssimp;

namespace Geometry
{
	internal static class CursorManager
	{
		/// <summary>
		/// Makes a cursor of the element as drawn at its desired size, with the hot spot at
		/// (hotspotX, hotspotY). The picture is stored as PNG inside a one-image .cur file.
		/// </summary>
		internal static Cursor CreateCursor(FrameworkElement element, int hotspotX, int hotspotY)
		{
			element.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
			element.Arrange(new Rect(element.DesiredSize));
			int width = (int)Math.Ceiling(element.DesiredSize.Width);
			int height = (int)Math.Ceiling(element.DesiredSize.Height);
			RenderTargetBitmap bitmap = new RenderTargetBitmap(width, height, 96.0, 96.0, PixelFormats.Pbgra32);
			bitmap.Render(element);
			PngBitmapEncoder encoder = new PngBitmapEncoder();
			encoder.Frames.Add(BitmapFrame.Create(bitmap));
			byte[] png;
			using (MemoryStream pngStream = new MemoryStream())
			{
				encoder.Save(pngStream);
				png = pngStream.ToArray();
			}
			MemoryStream stream = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(stream);
			// File header: reserved, type 2 (cursor), one image.
			writer.Write((short)0);
			writer.Write((short)2);
			writer.Write((short)1);
			// Directory entry: size (0 means 256), no palette, hot spot, data size and offset.
			writer.Write((byte)width);
			writer.Write((byte)height);
			writer.Write((byte)0);
			writer.Write((byte)0);
			writer.Write((short)hotspotX);
			writer.Write((short)hotspotY);
			writer.Write(png.Length);
			writer.Write(22);
			writer.Write(png);
			writer.Flush();
			stream.Position = 0;
			return new Cursor(stream);
		}

		internal static void DisposeCursor(Cursor cursor)
		{
			cursor.Dispose();
		}

		internal static string Format(string format, double offset, Color color, double opacity, int key1, int key2)
		{
			return string.Format(format, offset, color, opacity);
		}

		internal static void RunWorker(BackgroundWorker worker, int key1, int key2)
		{
			worker.RunWorkerAsync();
		}

		internal static bool HasNormals(Mesh mesh, int key1, int key2)
		{
			return mesh.HasNormals();
		}
	}
}
