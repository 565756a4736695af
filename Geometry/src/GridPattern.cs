/*
 * Draws a flat rectangle from one anchor point as a filled quad with an outline. The Width, Height
 * and Anchor setters only store values and set a changed flag. OnAttached and OnResized refill the
 * vertex data when that flag is set, so edits show on the next draw. Invalidate replaces the whole
 * mesh, while UpdateVertices rewrites data in the existing one.
 */
namespace Geometry {
	using System.Windows.Media.Media3D;
	using System.Windows.Media;
	using PririTra.Script;

	public class GridPattern : ViewElement {
		double width;
		double height;
		/// <summary>
		/// Each of the three setters sets this, and refilling the buffer clears it, so drawing only
		/// rebuilds after an edit.
		/// </summary>
		bool changed;

		public double Width {
			set {
				width = value;
				changed = true;
			}
		}
		public double Height {
			set {
				height = value;
				changed = true;
			}
		}
		/// <summary>
		/// Clearing first leaves the new value as points[0], which is the point BuildVertices
		/// reads.
		/// </summary>
		public Point3D Anchor {
			set {
				points.Clear();
				points.Add(value);
				changed = true;
			}
		}
		public GridPattern(VertexBufferManager manager) : base(manager) {
			width = 297;
			height = 210;
			color = DocumentExporter.GetNamedColor(456, 485);
			dirty = true;
			// This must come before Invalidate, because BuildVertices indexes points[0].
			AddPoint(new Point3D());
			Invalidate();
		}
		protected override void Invalidate() {
			owner.RemoveMesh(renderer);
			// The nine slots match the length of the array BuildVertices returns.
			renderer = owner.CreatePointMesh(9, owner.Context.VertexFormat, true);
			owner.SetVertexData<ColoredVertex>(renderer, BuildVertices());
			changed = false;
			base.Invalidate();
		}
		public override void Update() {
			base.Update();
			bounds = Face3D.EmptyRectangle(903, 930);
        }
		protected override void OnRefresh() {
		}
		void UpdateVertices() {
			owner.SetIndexData<ColoredVertex>(renderer, BuildVertices());
			changed = false;
		}
		/// <summary>
		/// Vertices 0–3 are the fill strip, and 4–8 are an outline whose last vertex repeats the
		/// first so the loop closes. With anchor (10,20) and the default 297×210, the outline runs
		/// (10,20), (10,230), (307,230), (307,20) and back to (10,20).
		/// </summary>
		ColoredVertex[] BuildVertices() {
			Color outline = MotionBridge.ResolveColor(467, 420);
			return new ColoredVertex[9]{
				new ColoredVertex(new Point3D(points[0].X,points[0].Y+height,0),color),
				new ColoredVertex(new Point3D(points[0].X,points[0].Y,0),color),
				new ColoredVertex(new Point3D(points[0].X+width,points[0].Y+height,0),color),
				new ColoredVertex(new Point3D(points[0].X+width,points[0].Y,0),color),
				new ColoredVertex(new Point3D(points[0].X,points[0].Y,0),outline),
				new ColoredVertex(new Point3D(points[0].X,points[0].Y+height,0),outline),
				new ColoredVertex(new Point3D(points[0].X+width,points[0].Y+height,0),outline),
				new ColoredVertex(new Point3D(points[0].X+width,points[0].Y,0),outline),
				new ColoredVertex(new Point3D(points[0].X,points[0].Y,0),outline),
			};
		}
		protected override void OnAttached() {
			if (!visible)
				return;

			if (changed)
				UpdateVertices();

			// The first numbers, 0 and 4, match where the fill and outline vertices begin in the
			// array from BuildVertices.
			owner.WriteIndexPair(renderer, owner.Context.TriangleStripType(), 0, 2);
			owner.WriteIndexPair(renderer, owner.Context.GetLineStripType(), 4, 4);
		}
		protected override void OnResized(double dx, double dy) {
			if (!visible)
				return;

			if (changed)
				UpdateVertices();

			var pos = new Point3D();
			pos.X += dx;
			pos.Y += dy;

			// PushMatrix and PopMatrix bracket the transform so the translation and zoom don't
			// carry over to later drawing.
			owner.Context.PushMatrix();

			owner.Context.ResetTransform();
			owner.Context.Translate(pos);
			owner.Context.Translate(owner.Context.View().Offset());

			// A Z scale of 0 flattens the shape onto the view plane.
			owner.Context.Scale(owner.Context.View().GetZoom(), owner.Context.View().GetZoom(), 0);
			owner.Context.ApplyTransform();
			owner.WriteIndexPair(renderer, owner.Context.TriangleStripType(), 0, 2);
			owner.WriteIndexPair(renderer, owner.Context.GetLineStripType(), 4, 4);
			owner.Context.PopMatrix();
		}
	}
}
