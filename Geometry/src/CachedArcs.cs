/*
 * Draws a small triangular marker at the first of two points, turned to aim along the line toward
 * the second point, and keeps one vertex buffer per marker color that all instances share. Three
 * static lists hold a buffer, its color and the zoom it was built for at the same index, so a
 * color's position in bufferColors is the key into the other two. Invalidate computes bounds and
 * angle, and fills the cache when it meets a new color. OnAttached looks up the cached buffer,
 * rebuilds it if the camera zoom has changed, and draws it under a temporary transform.
 */
using PririTra.Script;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
namespace Geometry
{
	public class CachedArcs : ViewElement
	{
		private double angle;
		private double halfSize;
		/// <summary>
		/// Parallel to bufferColors and bufferZooms: entry i of each list describes the same cached
		/// buffer, so every add or clear must touch all three lists.
		/// </summary>
		private static List<ResourceHandle> buffers;
		private static List<System.Windows.Media.Color> bufferColors;
		private static List<double> bufferZooms;
		public static int MarkerSize()
		{
			return 4;
		}
		public static void ClearCache()
		{
			// Clearing all three lists together keeps their indexes aligned; after this, the next
			// Invalidate or OnAttached for a color builds a new buffer.
			CachedArcs.bufferColors.Clear();
			CachedArcs.buffers.Clear();
			CachedArcs.bufferZooms.Clear();
		}
		public static void ResetCache()
		{
			CachedArcs.ClearCache();
		}
		public CachedArcs(VertexBufferManager manager) : base(manager)
		{
		}
		public CachedArcs(System.Windows.Media.Media3D.Point3D start, System.Windows.Media.Media3D.Point3D end, System.Windows.Media.Color markerColor, VertexBufferManager manager) : base(manager)
		{
			this.color = markerColor;
			this.AddPoint(start);
			this.AddPoint(end);
			this.Invalidate();
		}
		protected override void Invalidate()
		{
			base.Invalidate();
			System.Windows.Media.Media3D.Point3D position = this.points.First();
			// Half-width of the bounds is two units more than the marker size, divided by zoom; at
			// zoom 2 it is (4 + 2) / 2 = 3, and the extra 1-unit margin on each side gives an 8 by
			// 8 rect.
			double extent = (CachedArcs.MarkerSize() + 2) / this.owner.Context.Camera().GetZoom();
			this.bounds = new System.Windows.Rect(CurvePath.ExtractX(ref position, 713, 684) - extent - 1.0, ImageLibrary.GetY(ref position, 1019, 940) - extent - 1.0, 2.0 * extent + 2.0, 2.0 * extent + 2.0);
			// The direction from the first point to the last is negated and converted to degrees;
			// OnAttached uses it as the rotation about z.
			this.angle = Tolerances.ToDegrees(-VectorMath.AngleOf(this.points.First(), this.points.Last()));
			// Only the first marker of each color builds a buffer; later markers of that color
			// reuse it, whatever zoom they were created at.
			if (!CachedArcs.bufferColors.Contains(this.color))
			{
				ResourceHandle buffer = this.owner.CreatePointMesh(3, this.owner.Context.VertexFormat, true);
				this.owner.SetVertexData<ColoredVertex>(buffer, this.BuildVertices());
				CachedArcs.buffers.Add(buffer);
				CachedArcs.bufferColors.Add(this.color);
				CachedArcs.bufferZooms.Add(this.owner.Context.Camera().GetZoom());
			}
		}
		public override void Update()
		{
			base.Update();
		}
		protected override void OnRefresh()
		{
		}
		private void UpdateCachedBuffer()
		{
			int index = CachedArcs.bufferColors.IndexOf(this.color);
			ResourceHandle buffer = CachedArcs.buffers[index];
			// Rewrites the buffer that every marker of this color shares and records the new zoom,
			// so other markers of that color skip the rebuild until the zoom changes again.
			CachedArcs.bufferZooms[index] = this.owner.Context.Camera().GetZoom();
			this.owner.SetIndexData<ColoredVertex>(buffer, this.BuildVertices());
		}
		private ColoredVertex[] BuildVertices()
		{
			// Vertices sit at ±MarkerSize / zoom, and OnAttached scales by zoom, so the triangle
			// spans 4 units after the transform at any zoom; its tip is on +x, which the rotation
			// aims.
			this.halfSize = CachedArcs.MarkerSize() / this.owner.Context.Camera().GetZoom();
			return new ColoredVertex[]
			{
				new ColoredVertex(new System.Windows.Media.Media3D.Point3D(-this.halfSize, this.halfSize, 0.0), this.color),
				new ColoredVertex(new System.Windows.Media.Media3D.Point3D(this.halfSize, 0.0, 0.0), this.color),
				new ColoredVertex(new System.Windows.Media.Media3D.Point3D(-this.halfSize, -this.halfSize, 0.0), this.color)
			};
		}
		protected override void OnAttached()
		{
			int index = CachedArcs.bufferColors.IndexOf(this.color);
			// There is no buffer for this color, for example after ClearCache, so one is built now
			// and nothing is drawn on this pass.
			if (index == -1)
			{
				this.Invalidate();
				return;
			}
			if (CachedArcs.bufferZooms[index] != this.owner.Context.Camera().GetZoom())
			{
				this.UpdateCachedBuffer();
			}
			ResourceHandle buffer = CachedArcs.buffers[index];
			System.Windows.Media.Media3D.Point3D position = this.points.First();
			this.owner.Context.PushMatrix();
			this.owner.Context.LoadIdentity();
			this.owner.Context.Rotate(0.0, 0.0, 1.0, this.angle);
			this.owner.Context.Translate(position);
			this.owner.Context.Translate(this.owner.Context.Camera().Offset());
			this.owner.Context.Scale(this.owner.Context.Camera().GetZoom(), this.owner.Context.Camera().GetZoom(), 0.0);
			this.owner.Context.ApplyTransform();
			this.owner.SetIndexRange(buffer, this.owner.Context.TriangleStrip);
			this.owner.Context.PopMatrix();
		}
		static CachedArcs()
		{
			CachedArcs.buffers = new List<ResourceHandle>();
			CachedArcs.bufferColors = new List<System.Windows.Media.Color>();
			CachedArcs.bufferZooms = new List<double>();
		}
	}
}
