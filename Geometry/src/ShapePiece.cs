/*
 * Draws a single point marker as a small outline shape chosen by CycleKind, with axis arms through
 * its center. Vertex buffers are cached per color in six static palettes, one per kind, so every
 * piece of the same kind and color shares one buffer. Invalidate recomputes the bounds and creates
 * a buffer only when the current palette has none for this color. OnAttached finds that buffer,
 * rebuilds it if the stored zoom differs from the view's zoom, then draws it under a transform
 * built from the piece's position and the view's offset and zoom.
 */
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
	public class ShapePiece : ViewElement
	{
		/// <summary>
		/// Half-width of the outline in world units; BuildVertices sets it on each call from the
		/// current zoom.
		/// </summary>
		private double size;

		private CycleKind kind;

		/// <summary>
		/// Points at one of the static palettes below, picked by kind; it is shared, never owned by
		/// this piece.
		/// </summary>
		private ColorPalette buffers;

		/// <summary>
		/// One static palette per kind, each keyed by color and holding a mesh handle and the zoom
		/// it was built for.
		/// </summary>
		private static ColorPalette squareBuffers = new ColorPalette();

		private static ColorPalette bowtieBuffers = new ColorPalette();

		private static ColorPalette lowerLeftBuffers = new ColorPalette();

		private static ColorPalette upperRightBuffers = new ColorPalette();

		private static ColorPalette hexagonBuffers = new ColorPalette();

		private static ColorPalette crossBuffers = new ColorPalette();

		public static int StrokeWidth() => 5;

		/// <summary>
		/// The piece stores its position as the first point, so this and every later points.First()
		/// read the same value.
		/// </summary>
		public Point3D Center() => points.First();

		public void SetOrientation(CycleKind value)
		{
			// Setting the kind it already has does nothing, so it does not call Invalidate again.
			if (kind != value)
			{
				kind = value;
				switch (kind)
				{
					case CycleKind.Square:
						buffers = squareBuffers;
						break;
					case CycleKind.Bowtie:
						buffers = bowtieBuffers;
						break;
					case CycleKind.LowerLeft:
						buffers = lowerLeftBuffers;
						break;
					case CycleKind.UpperRight:
						buffers = upperRightBuffers;
						break;
					case CycleKind.Hexagon:
						buffers = hexagonBuffers;
						break;
					case CycleKind.Cross:
						buffers = crossBuffers;
						break;
				}
				// Switching to the new kind's palette before this call means Invalidate looks up
				// and, if needed, builds this color's buffer for that kind.
				Invalidate();
			}
		}

		/// <summary>
		/// Empties all six palettes; the next Invalidate or OnAttached of any piece finds no entry
		/// for its color and builds a new buffer.
		/// </summary>
		public static void ResetHandlers()
		{
			squareBuffers.Clear();
			bowtieBuffers.Clear();
			lowerLeftBuffers.Clear();
			upperRightBuffers.Clear();
			hexagonBuffers.Clear();
			crossBuffers.Clear();
		}

		public ShapePiece(Point3D position, Color color, VertexBufferManager owner)
			: base(owner)
		{
			// The palette must be set before Invalidate below, because Invalidate reads it.
			buffers = ShapePiece.squareBuffers;
			this.color = color;
			AddPoint(position);
			Invalidate();
		}

		protected override void Invalidate()
		{
			base.Invalidate();
			Point3D point = points.First();
			// Extent is fixed in screen pixels and turned into world units, e.g. StrokeWidth 5 at
			// zoom 2 gives (5 + 2) / 2 = 3.5.
			double halfExtent = (StrokeWidth() + 2.0) / (double)owner.Context.View().GetZoom();
			// Adds one unit of padding on each side, so with halfExtent 3.5 the box runs from X -
			// 4.5 and is 9 wide.
			bounds = new Rect(point.X - halfExtent - 1.0, point.Y - halfExtent - 1.0, 2.0 * halfExtent + 2.0, 2.0 * halfExtent + 2.0);
			// A buffer is built only for a color this palette lacks; other pieces with the same
			// kind and color reuse the first one.
			if (!buffers.ContainsColor(color))
			{
				ColoredVertex[] vertices = BuildVertices();
				ResourceHandle handle = owner.CreatePointMesh(vertices.Length, owner.Context.VertexFormat, true);
				owner.SetVertexData(handle, vertices);
				buffers.AddEntry(color, owner.Context.View().GetZoom(), handle);
			}
		}

		public override void Update()
		{
			base.Update();
			Point3D point = points.First();
			double halfExtent = (StrokeWidth() + 2.0) / (double)owner.Context.View().GetZoom();
			// Unlike Invalidate, this box has no padding, e.g. halfExtent 3.5 gives a box 7 wide
			// starting at X - 3.5.
			bounds = new Rect(point.X - halfExtent, point.Y - halfExtent, 2.0 * halfExtent, 2.0 * halfExtent);
		}

		protected override void OnRefresh()
		{
		}

		/// <summary>
		/// Brings an existing cached buffer up to the current zoom and records that zoom, so the
		/// check in OnAttached passes until the zoom changes again.
		/// </summary>
		private void RefreshBuffer()
		{
			int index = buffers.IndexOfColor(color);
			ResourceHandle handle = buffers.GetItem(index);
			buffers.SetValue(index, owner.Context.View().GetZoom());
			owner.SetIndexData(handle, BuildVertices());
		}

		private ColoredVertex[] BuildVertices()
		{
			// Size shrinks as zoom grows so the drawn shape keeps a fixed screen size, e.g. 5 / 2
			// = 2.5 at zoom 2.
			size = StrokeWidth() / (double)owner.Context.View().GetZoom();
			ColoredVertex[] result = null;
			switch (kind)
			{
				case CycleKind.Square:
					// The first eight vertices give the square's four edges as consecutive pairs,
					// each corner repeated to end one edge and start the next; the last four are
					// the ends of vertical and horizontal arms at twice size.
					result = new ColoredVertex[12]
					{
						new ColoredVertex(new Point3D(0.0 - size, size, 0.0), color),
						new ColoredVertex(new Point3D(0.0 - size, 0.0 - size, 0.0), color),
						new ColoredVertex(new Point3D(0.0 - size, 0.0 - size, 0.0), color),
						new ColoredVertex(new Point3D(size, 0.0 - size, 0.0), color),
						new ColoredVertex(new Point3D(size, 0.0 - size, 0.0), color),
						new ColoredVertex(new Point3D(size, size, 0.0), color),
						new ColoredVertex(new Point3D(size, size, 0.0), color),
						new ColoredVertex(new Point3D(0.0 - size, size, 0.0), color),
						new ColoredVertex(new Point3D(0.0, size * 2.0, 0.0), color),
						new ColoredVertex(new Point3D(0.0, (0.0 - size) * 2.0, 0.0), color),
						new ColoredVertex(new Point3D(size * 2.0, 0.0, 0.0), color),
						new ColoredVertex(new Point3D((0.0 - size) * 2.0, 0.0, 0.0), color)
					};
					break;
				case CycleKind.Bowtie:
					// Same pairing, but the edges run top, diagonal, bottom, diagonal, so the
					// outline crosses itself at the center.
					result = new ColoredVertex[12]
					{
						new ColoredVertex(new Point3D(0.0 - size, size, 0.0), color),
						new ColoredVertex(new Point3D(size, size, 0.0), color),
						new ColoredVertex(new Point3D(size, size, 0.0), color),
						new ColoredVertex(new Point3D(0.0 - size, 0.0 - size, 0.0), color),
						new ColoredVertex(new Point3D(0.0 - size, 0.0 - size, 0.0), color),
						new ColoredVertex(new Point3D(size, 0.0 - size, 0.0), color),
						new ColoredVertex(new Point3D(size, 0.0 - size, 0.0), color),
						new ColoredVertex(new Point3D(0.0 - size, size, 0.0), color),
						new ColoredVertex(new Point3D(0.0, size * 2.0, 0.0), color),
						new ColoredVertex(new Point3D(0.0, (0.0 - size) * 2.0, 0.0), color),
						new ColoredVertex(new Point3D(size * 2.0, 0.0, 0.0), color),
						new ColoredVertex(new Point3D((0.0 - size) * 2.0, 0.0, 0.0), color)
					};
					break;
				case CycleKind.LowerLeft:
					// A square of side size placed between -2·size and -size on both axes, off the
					// center, with the same arms.
					result = new ColoredVertex[12]
					{
						new ColoredVertex(new Point3D((0.0 - size) * 2.0, 0.0 - size, 0.0), color),
						new ColoredVertex(new Point3D(0.0 - size, 0.0 - size, 0.0), color),
						new ColoredVertex(new Point3D(0.0 - size, 0.0 - size, 0.0), color),
						new ColoredVertex(new Point3D(0.0 - size, (0.0 - size) * 2.0, 0.0), color),
						new ColoredVertex(new Point3D(0.0 - size, (0.0 - size) * 2.0, 0.0), color),
						new ColoredVertex(new Point3D((0.0 - size) * 2.0, (0.0 - size) * 2.0, 0.0), color),
						new ColoredVertex(new Point3D((0.0 - size) * 2.0, (0.0 - size) * 2.0, 0.0), color),
						new ColoredVertex(new Point3D((0.0 - size) * 2.0, 0.0 - size, 0.0), color),
						new ColoredVertex(new Point3D(0.0, size * 2.0, 0.0), color),
						new ColoredVertex(new Point3D(0.0, (0.0 - size) * 2.0, 0.0), color),
						new ColoredVertex(new Point3D(size * 2.0, 0.0, 0.0), color),
						new ColoredVertex(new Point3D((0.0 - size) * 2.0, 0.0, 0.0), color)
					};
					break;
				case CycleKind.UpperRight:
					// Mirror of the lower-left square, placed between size and 2·size on both
					// axes.
					result = new ColoredVertex[12]
					{
						new ColoredVertex(new Point3D(size * 2.0, size * 2.0, 0.0), color),
						new ColoredVertex(new Point3D(size * 2.0, size, 0.0), color),
						new ColoredVertex(new Point3D(size * 2.0, size, 0.0), color),
						new ColoredVertex(new Point3D(size, size, 0.0), color),
						new ColoredVertex(new Point3D(size, size, 0.0), color),
						new ColoredVertex(new Point3D(size, size * 2.0, 0.0), color),
						new ColoredVertex(new Point3D(size, size * 2.0, 0.0), color),
						new ColoredVertex(new Point3D(size * 2.0, size * 2.0, 0.0), color),
						new ColoredVertex(new Point3D(0.0, size * 2.0, 0.0), color),
						new ColoredVertex(new Point3D(0.0, (0.0 - size) * 2.0, 0.0), color),
						new ColoredVertex(new Point3D(size * 2.0, 0.0, 0.0), color),
						new ColoredVertex(new Point3D((0.0 - size) * 2.0, 0.0, 0.0), color)
					};
					break;
				case CycleKind.Hexagon:
					// Six hexagon edges with corners at (±size/2, ±size) and (±size, 0), paired as
					// in the square, followed by the arms.
					result = new ColoredVertex[18]
					{
						new ColoredVertex(new Point3D((0.0 - size) / 2.0, size, 0.0), color),
						new ColoredVertex(new Point3D(0.0 - size, 0.0, 0.0), color),
						new ColoredVertex(new Point3D(0.0 - size, 0.0, 0.0), color),
						new ColoredVertex(new Point3D((0.0 - size) / 2.0, 0.0 - size, 0.0), color),
						new ColoredVertex(new Point3D((0.0 - size) / 2.0, 0.0 - size, 0.0), color),
						new ColoredVertex(new Point3D(size / 2.0, 0.0 - size, 0.0), color),
						new ColoredVertex(new Point3D(size / 2.0, 0.0 - size, 0.0), color),
						new ColoredVertex(new Point3D(size, 0.0, 0.0), color),
						new ColoredVertex(new Point3D(size, 0.0, 0.0), color),
						new ColoredVertex(new Point3D(size / 2.0, size, 0.0), color),
						new ColoredVertex(new Point3D(size / 2.0, size, 0.0), color),
						new ColoredVertex(new Point3D((0.0 - size) / 2.0, size, 0.0), color),
						new ColoredVertex(new Point3D((0.0 - size) / 2.0, size, 0.0), color),
						new ColoredVertex(new Point3D((0.0 - size) / 2.0, size, 0.0), color),
						new ColoredVertex(new Point3D(0.0, size * 2.0, 0.0), color),
						new ColoredVertex(new Point3D(0.0, (0.0 - size) * 2.0, 0.0), color),
						new ColoredVertex(new Point3D(size * 2.0, 0.0, 0.0), color),
						new ColoredVertex(new Point3D((0.0 - size) * 2.0, 0.0, 0.0), color)
					};
					break;
				case CycleKind.Cross:
					// Only the two arms, longer at three times size, e.g. ±7.5 at size 2.5.
					result = new ColoredVertex[4]
					{
						new ColoredVertex(new Point3D(0.0, size * 3.0, 0.0), color),
						new ColoredVertex(new Point3D(0.0, (0.0 - size) * 3.0, 0.0), color),
						new ColoredVertex(new Point3D(size * 3.0, 0.0, 0.0), color),
						new ColoredVertex(new Point3D((0.0 - size) * 3.0, 0.0, 0.0), color)
					};
					break;
			}
			return result;
		}

		protected override void OnAttached()
		{
			int bufferIndex = buffers.IndexOfColor(color);
			// With no buffer for this color yet, Invalidate creates one and the method returns
			// without drawing this time.
			if (bufferIndex == -1)
			{
				Invalidate();
				return;
			}
			// Exact comparison of the stored zoom, so any zoom change rebuilds the shared buffer
			// before drawing.
			if (buffers.GetValue(bufferIndex) != owner.Context.View().GetZoom())
			{
				RefreshBuffer();
			}
			ResourceHandle handle = buffers.GetItem(bufferIndex);
			Point3D position = points.First();
			// Push and the matching pop keep this piece's transform from leaking into later
			// drawing.
			owner.Context.PushMatrix();
			owner.Context.LoadIdentity();
			owner.Context.Translate(position);
			owner.Context.Translate(owner.Context.View().Offset());
			// Scaling by zoom cancels the division in BuildVertices, and the zero z factor
			// flattens the shape to the view plane.
			owner.Context.Scale(owner.Context.View().GetZoom(), owner.Context.View().GetZoom(), 0.0);
			owner.Context.ApplyMatrix();
			owner.SetIndexRange(handle, owner.Context.PrimitiveType());
			owner.Context.PopMatrix();
		}
	}
}
