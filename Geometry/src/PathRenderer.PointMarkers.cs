/*
 * Draws a circle outline in one fixed color around each point in a list of 3D points. The circle's
 * vertices are held in one buffer slot that is created and released through the manager. Redraw
 * rebuilds that slot whenever the camera zoom differs from the zoom it was built for. It then
 * draws the slot as a line strip once per point, each under its own pushed transform. Nothing is
 * drawn until SetPoints or IsActive turns drawing on.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
	public class PathRenderer : IDisposable
	{
		public bool IsActive
		{
			set
			{
				this.isActive = value;
			}
		}

		public PathRenderer(GeometryManager manager)
		{
			this.points = new List<Point3D>();
			this.manager = manager;
			this.scale = 1.0;
			this.color = PlotSeries.PickColor(393, 415);
			this.RebuildSegment();
		}

		public void Dispose()
		{
			// RebuildSegment calls this before creating a new slot. From the constructor it runs
			// before any slot exists, so ReleaseSegment receives the field's default value.
			this.manager.ReleaseSegment(this.segment);
		}

		public void SetPoints(List<Point3D> points, bool active = false)
		{
			this.points = points;
			this.isActive = active;
		}

		public void Redraw()
		{
			if (this.isActive)
			{
				// This is an exact double comparison. BuildVertices stores the zoom it used, so
				// the buffer is rebuilt only after the zoom changes.
				if (this.scale != this.manager.Device().CurrentCamera().GetZoomLevel())
				{
					this.RebuildSegment();
				}
				foreach (Point3D point in this.points)
				{
					this.manager.Device().PushCurrentTransform();
					this.manager.Device().ResetToIdentity();
					this.manager.Device().TranslateBy(point);
					this.manager.Device().TranslateBy(this.manager.Device().CurrentCamera().GetViewOrigin());
					// The zero z-scale flattens the marker. Scaling by the build zoom cancels the
					// division in BuildVertices: at zoom 2 the radius is 5, scaled back to 10.
					this.manager.Device().ApplyLocalScale(this.scale, this.scale, 0.0);
					this.manager.Device().ApplyWorldTransform();
					this.manager.SetTopology(this.segment, this.manager.Device().LineStripPrimitiveType());
					this.manager.Device().RestoreTransform();
				}
			}
		}

		private void RebuildSegment()
		{
			this.Dispose();
			ColoredVertex[] vertices = this.BuildVertices();
			this.segment = this.manager.CreateVertexSegment(vertices.Length, this.manager.Device().WriteOnlyUsage(), false);
			this.manager.UploadData<ColoredVertex>(this.segment, vertices);
		}

		private ColoredVertex[] BuildVertices()
		{
			this.scale = this.manager.Device().CurrentCamera().GetZoomLevel();
			double radius = 10.0 / this.scale;
			List<double[]> outline = CurveMath.CircleToPoints(0.0, 0.0, radius, 0.5);
			ColoredVertex[] vertices = new ColoredVertex[outline.Count];
			for (int i = 0; i < outline.Count; i++)
			{
				vertices[i] = new ColoredVertex(new Point3D(outline[i][0], outline[i][1], 0.0), this.color);
			}
			return vertices;
		}

		private List<Point3D> points;

		private GeometryManager manager;

		private BufferSlot segment;

		private double scale;

		private Color color;

		private bool isActive;

		/// <summary>
		/// The trailing int parameters of these helpers are unused. Each helper forwards to a
		/// single call.
		/// </summary>
		internal static void ApplyRotation(PdfSharp.Drawing.XGraphics a,double b,int c,int d)
		{
			a.RotateTransform(b);
		}

		internal static short ConvertByteToShort(byte a,int c,int d)
		{
			return System.Convert.ToInt16(a);
		}

		internal static void SetMargin(System.Windows.FrameworkElement a,System.Windows.Thickness b,int c,int d)
		{
			a.Margin=b;
		}

		internal static void WriteText(System.IO.TextWriter a,string b,int c,int d)
		{
			a.Write(b);
			return;
		}
	}
}
