/*
 * Keeps a list of toolpath meshes and finds or creates a mesh for a layer and color.
 * HasCountChanged compares the number of unshared meshes with the value stored by the last
 * SaveCount, which starts at zero.
 */
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using PdfSharp.Drawing;

namespace Geometry
{
	public class StrokeCollection : List<ToolpathMesh>
	{
		private int savedCount;

		internal static void DrawSegment(XGraphics graphics, XPen pen, XPoint start, XPoint end, int keyA, int keyB)
		{
			graphics.DrawLine(pen, start, end);
		}

		private int CountUnshared()
		{
			int count = 0;
			foreach (ToolpathMesh mesh in this)
			{
				if (!mesh.IsShared())
				{
					count++;
				}
			}
			return count;
		}

		public bool HasCountChanged()
		{
			// Only meshes that are not shared are counted here, matching what SaveCount stores.
			return this.savedCount != this.CountUnshared();
		}

		public void SaveCount()
		{
			this.savedCount = this.CountUnshared();
		}

		/// <summary>
		/// Returns the first mesh on the layer with exactly this color. Otherwise it copies the
		/// first mesh on that layer with the new color and appends the copy, or returns null if no
		/// mesh uses the layer.
		/// </summary>
		public ToolpathMesh GetOrAddStroke(int layer, Color color)
		{
			ToolpathMesh template = null;
			foreach (ToolpathMesh mesh in this)
			{
				if (mesh.LayerIndex() != layer)
				{
					continue;
				}
				if (template == null)
				{
					template = mesh;
				}
				if (mesh.Color() == color)
				{
					return mesh;
				}
			}
			if (template == null)
			{
				return null;
			}
			ToolpathMesh stroke = new ToolpathMesh(template, color);
			Add(stroke);
			return stroke;
		}
	}
}
