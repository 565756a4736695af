/*
 * Orders polygon shapes by the value their CheckBounds method returns, and groups static helpers
 * that each pass one call through to WPF, SlimDX Direct3D 9, binary writer, thread or process
 * APIs. None of the helpers keeps state of its own.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using SlimDX;
using SlimDX.Direct3D9;

namespace Geometry
{
	public class ItemComparer : IComparer<PolygonShape>
	{
		/// <summary>
		/// CheckBounds may run twice per shape, so it must give the same value on each call for the
		/// order to hold. For example, 2 against 5 gives -1, and 5 against 5 gives 0.
		/// </summary>
		public int Compare(PolygonShape first, PolygonShape second)
		{
			if (first.CheckBounds() < second.CheckBounds())
			{
				return -1;
			}
			if (first.CheckBounds() > second.CheckBounds())
			{
				return 1;
			}
			return 0;
		}

		internal static void Pause(int milliseconds, int key1, int key2)
		{
			System.Threading.Thread.Sleep(milliseconds);
		}

		internal static object GetHeader(HeaderedContentControl control, int key1, int key2)
		{
			return control.Header;
		}

		internal static void CloseWriter(BinaryWriter writer, int key1, int key2)
		{
			writer.Close();
		}

		internal static Process StartProcess(string fileName, int key1, int key2)
		{
			return Process.Start(fileName);
		}

		/// <summary>
		/// Because Rect is a struct, passing it by ref reads Top from the caller's value without
		/// copying it.
		/// </summary>
		internal static double GetRectTop(ref Rect rect, int key1, int key2)
		{
			return rect.Top;
		}

		internal static void SetVisibility(UIElement element, Visibility visibility, int key1, int key2)
		{
			element.Visibility = visibility;
		}

		internal static void SetAntialias(Line line, bool antialias, int key1, int key2)
		{
			line.Antialias = antialias;
		}

		internal static void SetIndices(Device device, IndexBuffer indices, int key1, int key2)
		{
			device.Indices = indices;
		}

		internal static Matrix GetTransformMatrix(Device device, TransformState state, int key1, int key2)
		{
			return device.GetTransform(state);
		}
	}
}
