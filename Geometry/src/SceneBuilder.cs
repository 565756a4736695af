/*
 * Builds and draws a flat rectangle spanned by startPoint and endPoint, with an optional grid of
 * inner lines, through a BufferManager. Setters store state, and BuildMesh turns it into two
 * buffers: planeSlice holds eight vertices with +Z and -Z normals, and gridSlice holds line
 * vertices. UploadBuffers draws both while temporarily changing the device's cull and lighting
 * state. ReleaseBuffers frees both slices and clears isBuilt, so SetDevice and Dispose release
 * before anything else. The static helpers at the end wrap one property access each behind a key
 * check.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using PdfSharp.Drawing;

namespace Geometry
{
	public class SceneBuilder : IDisposable
	{
		/// <summary>
		/// Owns planeSlice and gridSlice, so it must not change while they are allocated without
		/// first calling ReleaseBuffers.
		/// </summary>
		private BufferManager device;

		private BufferSlice planeSlice;

		private BufferSlice gridSlice;

		private Color color;

		private Point3D startPoint;

		private Point3D endPoint;

		private int segmentCount;

		private bool isBuilt;

		private bool isVisible;

		private double elevation;

		public BufferManager GetDevice()
		{
			return device;
		}

		/// <summary>
		/// Frees the buffers on the old device before switching to the new one. A non-null device
		/// rebuilds at once, while null leaves nothing built.
		/// </summary>
		public void SetDevice(BufferManager value)
		{
			if (device != value)
			{
				ReleaseBuffers();
				device = value;
				if (device != null)
				{
					BuildMesh();
				}
			}
		}

		/// <summary>
		/// Rebuilds only when a mesh already exists, so a count set before the first build is
		/// picked up later by BuildMesh.
		/// </summary>
		public void SetSegmentCount(int count)
		{
			segmentCount = count;
			if (!isBuilt)
			{
				return;
			}
			BuildMesh();
		}

		/// <summary>
		/// Neither point setter rebuilds, so new corners appear only after the next BuildMesh call.
		/// </summary>
		public void SetStartPoint(Point3D point)
		{
			startPoint = point;
		}

		public void SetEndPoint(Point3D point)
		{
			endPoint = point;
		}

		public void SetVisible(bool visible)
		{
			isVisible = visible;
		}

		/// <summary>
		/// Returns elevation, which BuildMesh sets from GetZ of startPoint. It is zero until the
		/// first build.
		/// </summary>
		public double GetLength()
		{
			return elevation;
		}

		/// <summary>
		/// Defaults to ten grid segments per direction and starts visible.
		/// </summary>
		public SceneBuilder()
		{
			segmentCount = 10;
			color = Marker.ResolveColor(835, 960);
			isVisible = true;
		}

		public void Dispose()
		{
			ReleaseBuffers();
		}

		private void ReleaseBuffers()
		{
			isBuilt = false;
			if (device != null)
			{
				device.ReleaseMesh(planeSlice);
				device.ReleaseMesh(gridSlice);
			}
		}

		/// <summary>
		/// Dereferences device without a check, so a device must be set first. It releases the
		/// previous buffers before allocating new ones.
		/// </summary>
		public void BuildMesh()
		{
			ReleaseBuffers();
			elevation = PageSummaryComparer.GetZ(ref startPoint, 980, 953);
			Point3D point = new Point3D(ScriptPanel2.ReadPointX(ref startPoint, 971, 1006), PropertyEditorWindow.ReadPointY(ref endPoint, 33, 17), PageSummaryComparer.GetZ(ref startPoint, 167, 202));
			Point3D point2 = new Point3D(ScriptPanel2.ReadPointX(ref endPoint, 798, 827), PropertyEditorWindow.ReadPointY(ref startPoint, 981, 997), PageSummaryComparer.GetZ(ref startPoint, 651, 742));
			// Faces 0–3 and 4–7 list the same four corners with normals +Z and -Z, each set in a
			// different winding order.
			Face2[] faces = new Face2[8];
			Color faceColor = PageSummaryComparer.MakeColor(32, ColorBrushList.GetColorChannel(ref color, 521, 585), SurfaceModel.GetGreen(ref color, 481, 480), ColorBrushList.GetColorChannel(ref color, 489, 424), 146, 189);
			faces[0] = new Face2(startPoint, new Point3D(0.0, 0.0, 1.0), faceColor);
			faces[1] = new Face2(point2, new Point3D(0.0, 0.0, 1.0), faceColor);
			faces[2] = new Face2(point, new Point3D(0.0, 0.0, 1.0), faceColor);
			faces[3] = new Face2(endPoint, new Point3D(0.0, 0.0, 1.0), faceColor);
			faces[4] = new Face2(startPoint, new Point3D(0.0, 0.0, -1.0), faceColor);
			faces[5] = new Face2(point, new Point3D(0.0, 0.0, -1.0), faceColor);
			faces[6] = new Face2(point2, new Point3D(0.0, 0.0, -1.0), faceColor);
			faces[7] = new Face2(endPoint, new Point3D(0.0, 0.0, -1.0), faceColor);
			planeSlice = device.AllocateSharedMesh(faces.Length, device.Device2().GetBufferUsage(), false);
			device.UploadData(planeSlice, faces);
			if (segmentCount > 0)
			{
				// Eight vertices cover the four border edges, plus two per inner line in each
				// direction. With the default of 10 segments, that gives 8 + 40 = 48.
				ColoredVertex[] lines = new ColoredVertex[8 + segmentCount * 4];
				int index = 0;
				lines[index++] = new ColoredVertex(startPoint, color);
				lines[index++] = new ColoredVertex(point, color);
				lines[index++] = new ColoredVertex(point, color);
				lines[index++] = new ColoredVertex(endPoint, color);
				lines[index++] = new ColoredVertex(endPoint, color);
				lines[index++] = new ColoredVertex(point2, color);
				lines[index++] = new ColoredVertex(point2, color);
				lines[index++] = new ColoredVertex(startPoint, color);
				// Divides by segmentCount + 1 so the lines fall strictly inside the edges. A span
				// of 11 with 10 segments gives a step of 1 and lines at offsets 1 through 10.
				double stepX = (ScriptPanel2.ReadPointX(ref endPoint, 426, 399) - ScriptPanel2.ReadPointX(ref startPoint, 255, 218)) / (segmentCount + 1);
				for (int i = 0; i < segmentCount; i++)
				{
					lines[index++] = new ColoredVertex(new Point3D(ScriptPanel2.ReadPointX(ref startPoint, 445, 408) + (i + 1) * stepX, PropertyEditorWindow.ReadPointY(ref startPoint, 74, 122), PageSummaryComparer.GetZ(ref startPoint, 623, 514)), color);
					lines[index++] = new ColoredVertex(new Point3D(ScriptPanel2.ReadPointX(ref startPoint, 202, 239) + (i + 1) * stepX, PropertyEditorWindow.ReadPointY(ref endPoint, 1023, 975), PageSummaryComparer.GetZ(ref startPoint, 699, 726)), color);
				}
				double stepY = (PropertyEditorWindow.ReadPointY(ref endPoint, 561, 513) - PropertyEditorWindow.ReadPointY(ref startPoint, 238, 222)) / (segmentCount + 1);
				for (int k = 0; k < segmentCount; k++)
				{
					lines[index++] = new ColoredVertex(new Point3D(ScriptPanel2.ReadPointX(ref startPoint, 625, 596), PropertyEditorWindow.ReadPointY(ref startPoint, 233, 217) + (k + 1) * stepY, startPoint.Z), color);
					lines[index++] = new ColoredVertex(new Point3D(endPoint.X, startPoint.Y + (k + 1) * stepY, startPoint.Z), color);
				}
				// Skipped when segmentCount is zero or less, so gridSlice then keeps whatever it
				// held before.
				gridSlice = device.AllocateMesh(lines.Length, device.Device2().GetBufferUsage(), false);
				device.UploadData(gridSlice, lines);
			}
			isBuilt = true;
		}

		/// <summary>
		/// Draws only when both visible and built.
		/// </summary>
		public void UploadBuffers()
		{
			if (isVisible)
			{
				if (isBuilt)
				{
					// Saves the cull mode so it can be restored after the plane draws.
					// PolygonFrontAndBack applies to both two-vertex ranges starting at 0 and 4.
					CullMode cullMode = device.Device2().GetCullMode();
					device.Device2().SetCullMode(CullMode.PolygonFrontAndBack);
					device.SetVertexRange(planeSlice, device.Device2().GetTriangleTopology(), 0, 2);
					device.SetVertexRange(planeSlice, device.Device2().GetTriangleTopology(), 4, 2);
					device.Device2().SetCullMode(cullMode);
					if (segmentCount > 0)
					{
						// Lighting is off only while the grid lines draw, then restored, so the
						// lines keep their vertex color.
						bool lighting = GetDevice().Device2().GetLightingEnabled();
						GetDevice().Device2().SetLightingEnabled(false);
						device.SetIndexData(gridSlice, device.Device2().GetLineTopology());
						GetDevice().Device2().SetLightingEnabled(lighting);
					}
				}
			}
		}

		/// <summary>
		/// Each helper spins until key1 XOR key2 equals its constant, so mismatched keys never
		/// return. After that check it performs one property access.
		/// </summary>
		internal static void SetFormLocation(System.Windows.Forms.Form form, System.Drawing.Point location, int key1, int key2)
		{
			while ((key2 ^ key1) != 21)
			{
			}
			form.Location = location;
		}

		internal static void SetWindowStyle(Window window, WindowStyle style, int key1, int key2)
		{
			while ((key2 ^ key1) != 85)
			{
			}
			window.WindowStyle = style;
		}

		internal static XSize GetPageSize(XGraphics graphics, int key1, int key2)
		{
			while ((key2 ^ key1) != 44)
			{
			}
			return graphics.PageSize;
		}
	}
}
