/*
 * Builds a mesh of grid lines spaced by Scale across the current view. Invalidate reads the view
 * corners, sizes the area and rebuilds the line mesh. Update clears the built flag and rebuilds
 * only when the origin X is finite. OnAttached draws only after a build, and rebuilds first if
 * Scale was set.
 */
namespace Geometry {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows.Media.Media3D;
	using System.Windows.Media;
	using PririTra.Script;
	public partial class ZigzagPattern : ViewElement {
		double width;
		double height;
		double scale;
		bool scaleChanged;
		/// <summary>
		/// Invalidate sets this at its end and Update clears it; OnAttached draws nothing while it
		/// is false.
		/// </summary>
		bool built;
		public double Scale {
			get {
				return scale;
			}
			set {
				scale = value;
				scaleChanged = true;
			}
		}
		public ZigzagPattern(Point3D origin, double width, double height, double scale, VertexBufferManager manager) : base(manager) {
			this.width = width;
			this.height = height;
			color = System.Windows.Media.Color.FromRgb(220, 220, 220);
			this.scale = scale;
			dirty = true;
			AddPoint(origin);
			Invalidate();
		}
		protected override void Invalidate() {
			base.Invalidate();
			owner.RemoveMesh(renderer);
			Point3D a = owner.Context.View().GetFirstCorner();
			Point3D b = owner.Context.View().GetSecondCorner();

			// The origin takes the first corner's X and the second corner's Y. Width and height
			// are absolute spans, so the order of the corners doesn't matter.
			points[0] = new Point3D(a.X, b.Y, 0);
			width = Math.Abs(a.X - b.X);
			height = Math.Abs(a.Y - b.Y);
			// A NaN or infinite span falls back to the context defaults.
			if (double.IsNaN(width) || double.IsInfinity(width))
				width = owner.Context.DefaultWidth();

			if (double.IsNaN(height) || double.IsInfinity(height))
				height = owner.Context.DefaultHeight();

			if (!renderer.IsEmpty()) {
				owner.RemoveMesh(renderer);
				renderer.Release();
			}

			// Scale must be positive because BuildLines steps by it, and a step of zero or less
			// would never end its loops. If any check fails, the old mesh is dropped and no new
			// one is created.
			if (renderer.IsEmpty() && width > 0 && height > 0 && scale > 0) {
				double size = scale;
				ColoredVertex[] vertices = BuildLines(size);
				renderer = owner.CreatePointMesh(vertices.Length, owner.Context.VertexFormat, true);
				owner.SetVertexData<ColoredVertex>(renderer, vertices);
			}

			built = true;
		}
		ColoredVertex[] BuildLines(double step) {
			Point3D a = owner.Context.View().GetFirstCorner();
			Point3D b = owner.Context.View().GetSecondCorner();

			List<ColoredVertex> vertices = new List<ColoredVertex>();

			// Vertical lines.
			double pos = step * 2;
			// Steps down from step*2 while pos stays right of the origin, adding one line per
			// step. With step 10 and origin X −25, the lines fall at 10, 0, −10, −20 and −30.
			while (pos > points[0].X) {
				pos -= step;
				vertices.Add(new ColoredVertex(new Point3D(pos, a.Y, 0), color));
				vertices.Add(new ColoredVertex(new Point3D(pos, b.Y, 0), color));
			}

			pos = 0;
			// Steps up from 0 until the right edge is passed. With step 10 and an edge at 25, the
			// lines fall at 10, 20 and 30.
			while (pos < points[0].X + width) {
				pos += step;
				vertices.Add(new ColoredVertex(new Point3D(pos, a.Y, 0), color));
				vertices.Add(new ColoredVertex(new Point3D(pos, b.Y, 0), color));
			}

			// Horizontal lines.
			pos = step;
			// Horizontal lines follow the same pattern, but this downward run starts at step
			// instead of step*2.
			while (pos > points[0].Y) {
				pos -= step;
				vertices.Add(new ColoredVertex(new Point3D(a.X, pos, 0), color));
				vertices.Add(new ColoredVertex(new Point3D(b.X, pos, 0), color));
			}

			pos = 0;
			while (pos < points[0].Y + height) {
				pos += step;
				vertices.Add(new ColoredVertex(new Point3D(a.X, pos, 0), color));
				vertices.Add(new ColoredVertex(new Point3D(b.X, pos, 0), color));
			}

			return vertices.ToArray();
		}
		public override void Update() {
			base.Update();
			bounds = Face3D.EmptyRectangle(921, 956);
			built = false;
			// A NaN or infinite origin X skips the rebuild, so built stays false and nothing
			// draws.
			if (points.Count > 0 && !double.IsInfinity(points[0].X) && !double.IsNaN(points[0].X))
				Invalidate();
		}
		protected override void OnRefresh() {
		}
		protected override void OnAttached() {
			if (!visible)
				return;

			if (!built)
				return;

			if (scaleChanged)
				Invalidate();

			// In a line list each consecutive vertex pair is one segment, which matches the two
			// vertices BuildLines adds per line.
			owner.SetIndexRange(renderer, owner.Context.LineListType());
		}
	}
}
