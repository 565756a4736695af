/*
 * Draws a point marker as a small outline shape centred on the element's first point, with the
 * outline chosen by a ShapeState. Vertex data is cached in six static PaletteStore objects, one
 * per state. Each store is keyed by color, and each entry holds the zoom it was built at plus an
 * uploaded BufferSlice, so markers with the same state and color share one buffer. The constructor
 * and SetState pick the store, and RaiseChanged uploads vertices on first use. OnBoundsChanged
 * rebuilds them when the zoom has changed, then draws through a translate-and-scale transform,
 * while ResetBuffers empties every store so the next draw uploads again.
 */
using System;

namespace Geometry
{
	public class GeometricShape : ChartElement
	{
		/// <summary>
		/// Base half-extent. BuildVertices divides it by zoom, and RaiseChanged and Refresh add 2
		/// before dividing.
		/// </summary>
		public static int Sides()
		{
			return 5;
		}

		public global::System.Windows.Media.Media3D.Point3D Origin()
		{
			// Relies on the constructor having added a point before anything reads it.
			return points.GetFirst();
		}

		public void SetState(ShapeState value)
		{
			// Equal values return early, so setting the current state again neither swaps the
			// store nor raises a change.
			if (this.state != value)
			{
				this.state = value;
				// Each state has its own store, so a slice sized for one state's vertex count is
				// only reused for that same state. Values not listed keep the current store.
				switch (this.state)
				{
				default:
					break;
				case ShapeState.Square:
					this.palette = global::Geometry.GeometricShape.squarePalette;
					break;
				case ShapeState.Hourglass:
					this.palette = global::Geometry.GeometricShape.hourglassPalette;
					break;
				case ShapeState.LowerLeft:
					this.palette = global::Geometry.GeometricShape.lowerLeftPalette;
					break;
				case ShapeState.UpperRight:
					this.palette = global::Geometry.GeometricShape.upperRightPalette;
					break;
				case ShapeState.Hexagon:
					this.palette = global::Geometry.GeometricShape.hexagonPalette;
					break;
				case ShapeState.Cross:
					this.palette = global::Geometry.GeometricShape.crossPalette;
					break;
				}
				// Raised after the store switch, so RaiseChanged checks the new state's store and
				// uploads this color's vertices if they are absent.
				this.RaiseChanged();
			}
		}

		/// <summary>
		/// Only removes entries from the stores. Afterwards OnBoundsChanged finds index -1 for
		/// every color and calls RaiseChanged, which uploads fresh vertices.
		/// </summary>
		public static void ResetBuffers()
		{
			GeometricShape.squarePalette.Clear();
			GeometricShape.hourglassPalette.Clear();
			GeometricShape.lowerLeftPalette.Clear();
			GeometricShape.upperRightPalette.Clear();
			GeometricShape.hexagonPalette.Clear();
			GeometricShape.crossPalette.Clear();
		}

		/// <summary>
		/// Runs once before the type is first used, so the stores exist before any instance or
		/// ResetBuffers touches them.
		/// </summary>
		static GeometricShape()
		{
			GeometricShape.squarePalette = new global::Geometry.PaletteStore();
			GeometricShape.hourglassPalette = new global::Geometry.PaletteStore();
			GeometricShape.lowerLeftPalette = new global::Geometry.PaletteStore();
			GeometricShape.upperRightPalette = new global::Geometry.PaletteStore();
			GeometricShape.hexagonPalette = new global::Geometry.PaletteStore();
			GeometricShape.crossPalette = new global::Geometry.PaletteStore();
		}

		public GeometricShape(global::System.Windows.Media.Media3D.Point3D point, global::System.Windows.Media.Color shapeColor, BufferManager manager) : base(manager)
		{
			// The point is added and the store is set before RaiseChanged runs, because
			// RaiseChanged reads the first point and calls Contains on the store.
			this.palette = global::Geometry.GeometricShape.squarePalette;
			this.color = shapeColor;
			this.AddPoint(point);
			this.RaiseChanged();
		}

		protected override void RaiseChanged()
		{
			base.RaiseChanged();
			global::System.Windows.Media.Media3D.Point3D position = points.GetFirst();
			// The half-extent is (5 + 2) / zoom. At zoom 1, num = 7, so this rectangle is 16 by
			// 16, one unit wider on each side than the one Refresh computes.
			double num = (Sides() + 2) / context.Device2().Camera.Zoom();
			this.bounds = new global::System.Windows.Rect(ScriptPanel2.ReadPointX(ref position, 445, 408) - num - 1.0, PropertyEditorWindow.ReadPointY(ref position, 446, 398) - num - 1.0, 2.0 * num + 2.0, 2.0 * num + 2.0);
			// Only the first marker of a given state and color builds and uploads vertices. Later
			// markers find the color already stored and share its slice.
			if (!this.palette.Contains(this.color))
			{
				global::Geometry.ColoredVertex[] array = this.BuildVertices();
				// The slice is sized to this state's vertex count. UpdateVertices later rewrites
				// it in place with an array from the same state, so the count still fits.
				global::Geometry.BufferSlice buffer_ptr = context.AllocateMesh(array.Length, context.Device2().VertexFormat(), true);
				context.UploadData<global::Geometry.ColoredVertex>(buffer_ptr, array);
				// Stores the current zoom with the slice so OnBoundsChanged can tell when the
				// vertices need rebuilding.
				this.palette.Add(this.color, context.Device2().Camera.Zoom(), buffer_ptr);
			}
		}

		public override void Refresh()
		{
			base.Refresh();
			global::System.Windows.Media.Media3D.Point3D position = points.GetFirst();
			double num = (Sides() + 2) / context.Device2().Camera.Zoom();
			// Same centre and half-extent as RaiseChanged but without the extra unit, giving a 14
			// by 14 rectangle at zoom 1.
			this.bounds = new global::System.Windows.Rect(ScriptPanel2.ReadPointX(ref position, 616, 589) - num, PropertyEditorWindow.ReadPointY(ref position, 873, 857) - num, 2.0 * num, 2.0 * num);
		}

		protected override void OnInvalidated()
		{
		}

		private void UpdateVertices()
		{
			// Expects the color to be present. OnBoundsChanged only calls this after IndexOf has
			// returned something other than -1.
			int num = this.palette.IndexOf(this.color);
			global::Geometry.BufferSlice buffer_ptr = this.palette.GetItem(num);
			// The stored zoom is updated before uploading, so other markers sharing this entry see
			// a matching zoom and skip the rebuild on their next draw.
			this.palette.SetValue(num, context.Device2().Camera.Zoom());
			// Rewrites the existing shared slice in place rather than allocating a new one.
			context.UploadIndexData<global::Geometry.ColoredVertex>(buffer_ptr, this.BuildVertices());
		}

		private global::Geometry.ColoredVertex[] BuildVertices()
		{
			// Sets size = 5 / zoom as a side effect. OnBoundsChanged scales by zoom again, so the
			// on-screen extent stays the same as zoom changes: at zoom 1 the square's corners sit
			// at ±5 and its axis points at ±10.
			this.size = Sides() / context.Device2().Camera.Zoom();
			global::Geometry.ColoredVertex[] result;
			// Apart from Cross, each array starts with a run of corner points, mostly listed twice
			// in a row so consecutive pairs share endpoints. Each of those arrays then ends with
			// four points at twice size on the positive and negative X and Y axes.
			switch (this.state)
			{
			case ShapeState.Hexagon:
				// Corners sit at ±size and ±size/2 on X and at ±size or 0 on Y, so the outline
				// spans 2·size each way before scaling. The array holds 18 entries in total.
				result = new global::Geometry.ColoredVertex[]
				{
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(-this.size / 2.0, this.size, 0.0), this.color),
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(-this.size, 0.0, 0.0), this.color),
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(-this.size, 0.0, 0.0), this.color),
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(-this.size / 2.0, -this.size, 0.0), this.color),
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(-this.size / 2.0, -this.size, 0.0), this.color),
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(this.size / 2.0, -this.size, 0.0), this.color),
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(this.size / 2.0, -this.size, 0.0), this.color),
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(this.size, 0.0, 0.0), this.color),
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(this.size, 0.0, 0.0), this.color),
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(this.size / 2.0, this.size, 0.0), this.color),
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(this.size / 2.0, this.size, 0.0), this.color),
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(-this.size / 2.0, this.size, 0.0), this.color),
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(-this.size / 2.0, this.size, 0.0), this.color),
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(-this.size / 2.0, this.size, 0.0), this.color),
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(0.0, this.size * 2.0, 0.0), this.color),
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(0.0, -this.size * 2.0, 0.0), this.color),
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(this.size * 2.0, 0.0, 0.0), this.color),
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(-this.size * 2.0, 0.0, 0.0), this.color)
				};
				break;
			case ShapeState.Hourglass:
				// Uses the same four corners as Square, but in pair order they run top edge,
				// diagonal, bottom edge, diagonal.
				result = new global::Geometry.ColoredVertex[]
				{
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(-this.size, this.size, 0.0), this.color),
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(this.size, this.size, 0.0), this.color),
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(this.size, this.size, 0.0), this.color),
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(-this.size, -this.size, 0.0), this.color),
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(-this.size, -this.size, 0.0), this.color),
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(this.size, -this.size, 0.0), this.color),
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(this.size, -this.size, 0.0), this.color),
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(-this.size, this.size, 0.0), this.color),
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(0.0, this.size * 2.0, 0.0), this.color),
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(0.0, -this.size * 2.0, 0.0), this.color),
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(this.size * 2.0, 0.0, 0.0), this.color),
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(-this.size * 2.0, 0.0, 0.0), this.color)
				};
				break;
			case ShapeState.Square:
				// Four corners at ±size, with each corner repeated so the pairs run left, bottom,
				// right and top.
				result = new global::Geometry.ColoredVertex[]
				{
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(-this.size, this.size, 0.0), this.color),
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(-this.size, -this.size, 0.0), this.color),
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(-this.size, -this.size, 0.0), this.color),
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(this.size, -this.size, 0.0), this.color),
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(this.size, -this.size, 0.0), this.color),
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(this.size, this.size, 0.0), this.color),
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(this.size, this.size, 0.0), this.color),
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(-this.size, this.size, 0.0), this.color),
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(0.0, this.size * 2.0, 0.0), this.color),
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(0.0, -this.size * 2.0, 0.0), this.color),
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(this.size * 2.0, 0.0, 0.0), this.color),
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(-this.size * 2.0, 0.0, 0.0), this.color)
				};
				break;
			case ShapeState.LowerLeft:
				// A small box from -2·size to -size on both axes, set in the lower-left quadrant
				// away from the centre. At zoom 1 that is -10 to -5.
				result = new global::Geometry.ColoredVertex[]
				{
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(-this.size * 2.0, -this.size, 0.0), this.color),
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(-this.size, -this.size, 0.0), this.color),
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(-this.size, -this.size, 0.0), this.color),
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(-this.size, -this.size * 2.0, 0.0), this.color),
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(-this.size, -this.size * 2.0, 0.0), this.color),
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(-this.size * 2.0, -this.size * 2.0, 0.0), this.color),
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(-this.size * 2.0, -this.size * 2.0, 0.0), this.color),
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(-this.size * 2.0, -this.size, 0.0), this.color),
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(0.0, this.size * 2.0, 0.0), this.color),
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(0.0, -this.size * 2.0, 0.0), this.color),
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(this.size * 2.0, 0.0, 0.0), this.color),
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(-this.size * 2.0, 0.0, 0.0), this.color)
				};
				break;
			case ShapeState.UpperRight:
				// Mirrors LowerLeft into the upper-right quadrant, from size to 2·size on both
				// axes.
				result = new global::Geometry.ColoredVertex[]
				{
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(this.size * 2.0, this.size * 2.0, 0.0), this.color),
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(this.size * 2.0, this.size, 0.0), this.color),
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(this.size * 2.0, this.size, 0.0), this.color),
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(this.size, this.size, 0.0), this.color),
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(this.size, this.size, 0.0), this.color),
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(this.size, this.size * 2.0, 0.0), this.color),
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(this.size, this.size * 2.0, 0.0), this.color),
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(this.size * 2.0, this.size * 2.0, 0.0), this.color),
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(0.0, this.size * 2.0, 0.0), this.color),
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(0.0, -this.size * 2.0, 0.0), this.color),
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(this.size * 2.0, 0.0, 0.0), this.color),
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(-this.size * 2.0, 0.0, 0.0), this.color)
				};
				break;
			case ShapeState.Cross:
				// Only four points, on the axes at three times size. At zoom 1 they sit 15 units
				// out, further than the other shapes' axis points at 10.
				result = new global::Geometry.ColoredVertex[]
				{
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(0.0, this.size * 3.0, 0.0), this.color),
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(0.0, -this.size * 3.0, 0.0), this.color),
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(this.size * 3.0, 0.0, 0.0), this.color),
					new global::Geometry.ColoredVertex(new global::System.Windows.Media.Media3D.Point3D(-this.size * 3.0, 0.0, 0.0), this.color)
				};
				break;
			default:
				result = null;
				break;
			}
			return result;
		}

		protected override void OnBoundsChanged()
		{
			int num = this.palette.IndexOf(this.color);
			// A missing entry, for example after ResetBuffers, triggers an upload and skips
			// drawing for this call.
			if (num == -1)
			{
				this.RaiseChanged();
				return;
			}
			// Vertices are rebuilt only when the current zoom differs from the one stored with the
			// shared entry.
			if (this.palette.GetValue(num) != context.Device2().Camera.Zoom())
			{
				this.UpdateVertices();
			}
			global::Geometry.BufferSlice buffer_ptr = this.palette.GetItem(num);
			global::System.Windows.Media.Media3D.Point3D position = points.GetFirst();
			// PushMatrix and PopMatrix bracket the transform, so the matrix in place before this
			// draw is back in place afterwards.
			context.Device2().PushMatrix();
			context.Device2().LoadIdentity();
			// The shared vertices are built around the origin, so they are moved to this element's
			// point and then offset by the camera centre.
			context.Device2().Translate(position);
			context.Device2().Translate(context.Device2().Camera.Center());
			// Scaling by zoom undoes the division in BuildVertices. The Z scale of 0 flattens
			// every vertex onto the plane.
			context.Device2().Scale(context.Device2().Camera.Zoom(), context.Device2().Camera.Zoom(), 0.0);
			context.Device2().ApplyTransform();
			context.SetIndexData(buffer_ptr, context.Device2().DrawMode());
			context.Device2().PopMatrix();
		}

		/// <summary>
		/// The chosen outline, read by BuildVertices and compared against in SetState.
		/// </summary>
		private ShapeState state;

		/// <summary>
		/// Half-extent in vertex units, rewritten by BuildVertices on every build.
		/// </summary>
		private double size;

		/// <summary>
		/// Shared by every instance in the square state. It is keyed by color, and each entry holds
		/// a zoom and a BufferSlice.
		/// </summary>
		private static global::Geometry.PaletteStore squarePalette;

		private static global::Geometry.PaletteStore hourglassPalette;

		private static global::Geometry.PaletteStore lowerLeftPalette;

		private static global::Geometry.PaletteStore upperRightPalette;

		private static global::Geometry.PaletteStore hexagonPalette;

		private static global::Geometry.PaletteStore crossPalette;

		/// <summary>
		/// Refers to one of the six static stores, shared with other instances. The constructor and
		/// SetState switch which one.
		/// </summary>
		private global::Geometry.PaletteStore palette;
	}
}
