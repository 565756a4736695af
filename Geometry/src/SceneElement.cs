/*
 * Represents a single line segment between Points[0] and Points[1], as a PathNode whose anchor is
 * ShapeKind.Line. Finish rebuilds its two-vertex buffer under Key, OnUpdate draws that buffer with
 * line topology, and GetBounds3D2 derives an axis-aligned box from the two points. The static
 * helpers each wrap one library call behind a key check.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{
	public class SceneElement : PathNode
	{
		public SceneElement(string name, BufferManager manager)
			: base(name, manager, true)
		{
			Anchor = ShapeKind.Line;
		}

		/// <summary>
		/// Releases the buffer held under Key before allocating a new one, so repeated calls don't
		/// keep older buffers. It needs at least two points.
		/// </summary>
		public override bool Finish()
		{
			Style.ReleaseMesh(Key);
			Key = Style.AllocateMesh(2, Style.Device2().GetBufferUsage(), false);
			Style.UploadData(Key, new ColoredVertex[] { new ColoredVertex(Points[0], ActiveColor), new ColoredVertex(Points[1], ActiveColor) });
			return base.Finish();
		}

		/// <summary>
		/// The box corner takes the Min result per axis of the two points. Y and Z sizes are
		/// absolute differences, so point order does not matter for them.
		/// </summary>
		protected override Rect3D GetBounds3D2()
		{
			Point3D first = Points[0];
			Point3D second = Points[1];
			double x = Polyline3D.Min(ScriptPanel2.ReadPointX(ref first, 835, 870), ScriptPanel2.ReadPointX(ref second, 980, 1009), 971, 897);
			double y = Polyline3D.Min(PropertyEditorWindow.ReadPointY(ref first, 33, 17), PropertyEditorWindow.ReadPointY(ref second, 167, 151), 798, 852);
			double z = Polyline3D.Min(PageSummaryComparer.GetZ(ref first, 981, 952), PageSummaryComparer.GetZ(ref second, 651, 742), 521, 579);
			Point3D location = new Point3D(x, y, z);
			// Width passes the X difference through ArcSegment.ApplyTrig instead of Math.Abs.
			double width = ArcSegment.ApplyTrig(ScriptPanel2.ReadPointX(ref first, 481, 452) - ScriptPanel2.ReadPointX(ref second, 489, 460), 146, 198);
			Size3D size = new Size3D(width, Math.Abs(first.Y - second.Y), Math.Abs(first.Z - second.Z));
			return new Rect3D(location, size);
		}

		/// <summary>
		/// Draws whatever Finish last uploaded under Key.
		/// </summary>
		protected override void OnUpdate()
		{
			Style.SetIndexData(Key, Style.Device2().GetLineTopology());
		}

		/// <summary>
		/// Returns only once key1 XOR key2 equals the constant, then reads a single boolean from
		/// the reader.
		/// </summary>
		internal static bool ReadFlag(BinaryReader reader, int key1, int key2)
		{
			while ((key2 ^ key1) != 41)
			{
			}
			return reader.ReadBoolean();
		}

		internal static WebResponse FetchResponse(WebRequest request, int key1, int key2)
		{
			while ((key2 ^ key1) != 30)
			{
			}
			return request.GetResponse();
		}

		internal static void SetOpacity(UIElement element, double opacity, int key1, int key2)
		{
			while ((key2 ^ key1) != 35)
			{
			}
			element.Opacity = opacity;
		}

		internal static DateTime GetLastWriteTime(FileSystemInfo info, int key1, int key2)
		{
			while ((key2 ^ key1) != 24)
			{
			}
			return info.LastWriteTime;
		}

		internal static bool IsPortOpen(SerialPort port, int key1, int key2)
		{
			while ((key2 ^ key1) != 24)
			{
			}
			return port.IsOpen;
		}

		internal static void SetWindowTop(Window window, double top, int key1, int key2)
		{
			while ((key2 ^ key1) != 82)
			{
			}
			window.Top = top;
		}
	}
}
