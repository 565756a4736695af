/*
 * Draws a crosshair of two long lines through one point at the origin, and each instance owns its
 * own vertex buffer. Invalidate creates the buffer once. OnAttached rebuilds the vertices whenever
 * the camera zoom differs from the zoom they were built for, then draws them as a line list, moved
 * to the point plus the camera offset and scaled by zoom.
 */
using PririTra.Script;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
namespace Geometry
{
	public partial class CrossMarker : ViewElement
	{
		/// <summary>
		/// Zoom the current vertices were built for; it starts at 1.0, so the first build in
		/// Invalidate uses zoom 1 whatever the camera says.
		/// </summary>
		private double zoom;
		public CrossMarker(VertexBufferManager manager) : base(manager)
		{
			this.zoom = 1.0;
			this.color = MotionBridge.ResolveColor(56, 79);
			this.dirty = true;
			this.points.Clear();
			this.AddPoint(new System.Windows.Media.Media3D.Point3D(0.0, 0.0, 0.0));
			this.Invalidate();
		}
		protected override void Invalidate()
		{
			base.Invalidate();
			// The buffer is only created and filled while the handle is empty; later zoom changes
			// go through RebuildVertices instead.
			if (this.renderer.IsEmpty())
			{
				this.renderer = this.owner.CreatePointMesh(4, this.owner.Context.VertexFormat, true);
				// After OnAttached scales by zoom, the division cancels and the lines reach 10000
				// viewport widths from the center; for example, width 800 at zoom 2 gives
				// 4,000,000, which is drawn as 8,000,000.
				double halfWidth = this.owner.Context.GetWidth() * 10000 / this.zoom;
				double halfHeight = this.owner.Context.GetHeight() * 10000 / this.zoom;
				this.owner.SetVertexData<ColoredVertex>(this.renderer, new ColoredVertex[]
				{
					new ColoredVertex(new System.Windows.Media.Media3D.Point3D(-halfWidth, 0.0, 0.0), this.color),
					new ColoredVertex(new System.Windows.Media.Media3D.Point3D(halfWidth, 0.0, 0.0), this.color),
					new ColoredVertex(new System.Windows.Media.Media3D.Point3D(0.0, halfHeight, 0.0), this.color),
					new ColoredVertex(new System.Windows.Media.Media3D.Point3D(0.0, -halfHeight, 0.0), this.color)
				});
			}
		}
		public override void Update()
		{
			base.Update();
			// Every Update sets bounds from Face3D.EmptyRectangle rather than from the lines.
			this.bounds = Face3D.EmptyRectangle(707, 742);
		}
		protected override void OnRefresh()
		{
		}
		private void RebuildVertices()
		{
			this.zoom = this.owner.Context.Camera().Zoom;
			double halfWidth = this.owner.Context.GetWidth() * 10000 / this.zoom;
			double halfHeight = this.owner.Context.GetHeight() * 10000 / this.zoom;
			this.owner.SetIndexData<ColoredVertex>(this.renderer, new ColoredVertex[]
			{
				new ColoredVertex(new System.Windows.Media.Media3D.Point3D(-halfWidth, 0.0, 0.0), this.color),
				new ColoredVertex(new System.Windows.Media.Media3D.Point3D(halfWidth, 0.0, 0.0), this.color),
				new ColoredVertex(new System.Windows.Media.Media3D.Point3D(0.0, halfHeight, 0.0), this.color),
				new ColoredVertex(new System.Windows.Media.Media3D.Point3D(0.0, -halfHeight, 0.0), this.color)
			});
		}
		protected override void OnAttached()
		{
			// A hidden cross neither rebuilds nor draws, so its vertices can lag behind the zoom
			// until it is next drawn while visible.
			if (this.visible)
			{
				if (this.zoom != this.owner.Context.Camera().Zoom)
				{
					this.RebuildVertices();
				}
				System.Windows.Media.Media3D.Point3D position = this.points.First();
				this.owner.Context.PushMatrix();
				this.owner.Context.LoadIdentity();
				this.owner.Context.Translate(position);
				this.owner.Context.Translate(this.owner.Context.Camera().Offset());
				this.owner.Context.Scale(this.zoom, this.zoom, 0.0);
				this.owner.Context.ApplyTransform();
				this.owner.SetIndexRange(this.renderer, this.owner.Context.GetLineListType());
				this.owner.Context.PopMatrix();
			}
		}
		internal static DateTime GetNow(int a, int b)
		{
			while ((b ^ a) != 68)
			{
			}
			return DateTime.Now;
		}
		internal static void SetWindowStyle(System.Windows.Window window, System.Windows.WindowStyle style, int c, int d)
		{
			while ((d ^ c) != 42)
			{
			}
			window.WindowStyle = style;
		}
		internal static void CloseWindow(System.Windows.Window window, int b, int c)
		{
			while ((c ^ b) != 43)
			{
			}
			window.Close();
		}
	}
}
