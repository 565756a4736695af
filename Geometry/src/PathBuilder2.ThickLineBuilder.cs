/*
 * Strokes line segments with a given thickness and turns them into closed outlines. Each
 * BuildFigures call appends to the shared Figures list. A zero thickness adds a bare segment,
 * coinciding endpoints add a circle with an optional marker, and other input adds a capsule with
 * two round caps joined by offset sides. MergeEdges and TakeFigures both call Reset first, so a
 * subclass can reshape the accumulated figures before they are handed out.
 */
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
	public partial class PathBuilder2
	{
		public virtual bool HasThickness()
		{
			return true;
		}

		public virtual bool IsEmpty()
		{
			return true;
		}
		
		protected List<Outline> Figures;
		protected Outline StartEdges;
		protected Outline EndEdges;
		protected bool IsPending;

		public PathBuilder2()
		{
			StartEdges = new Outline();
			EndEdges = new Outline();
			Figures = new List<Outline>();
		}
		
		public virtual List<Outline> BuildFigures(double x1, double y1, double x2, double y2)
		{
			return new List<Outline>();
		}

		/// <summary>
		/// Joins the start edges and then the end edges into one outline, and empties both lists.
		/// When IsPending is set, the edges are combined into contours: a single contour is
		/// returned as a chain, several yield the longest by total length, and none falls back to
		/// the raw join.
		/// </summary>
		public virtual Outline MergeEdges()
		{
			this.Reset();

			Outline merged = new Outline();

			for (var node = StartEdges.First; node != null; node = node.Next)
				merged.AddLast(node.Value);

			for (var node = EndEdges.First; node != null; node = node.Next)
				merged.AddLast(node.Value);

			StartEdges.Clear();
			EndEdges.Clear();

			if (!IsPending)
			{
				return merged;
			}


			// The flag is cleared before combining, so later calls return the raw join until it is
			// set again.
			IsPending = false;

			var contours = merged.ToContour().Combine(EdgeMode.ႤႾႥ);

			if (contours.Count == 1)
			{
				return contours[0].ToChain();
			}

			if (contours.Count == 0)
			{
				return merged;
			}

			var longest = contours[0];
			var longestLength = longest.TotalLength();

			for (var index = 1; index < contours.Count; index++)
			{
				var length = contours[index].TotalLength();

				// A strict comparison keeps the earliest on ties: lengths 5, 8, 8 select index 1.
				if (length <= longestLength)
				{
					continue;
				}

				longestLength = length;
				longest = contours[index];
			}

			return longest.ToChain();
		}

		/// <summary>
		/// Reset runs first, then the figures are copied into a new list and Figures is emptied.
		/// Clearing Figures therefore leaves the returned list intact, and the next build starts
		/// from nothing.
		/// </summary>
		public List<Outline> TakeFigures()
		{
			this.Reset();

			List<Outline> result = new List<Outline>();

			if (Figures != null)
			{
				result.AddRange(Figures);

				Figures.Clear();
			}

			return result;
		}

		protected virtual void Reset()
		{

		}
	}

	public class ThickLineBuilder : PathBuilder2
	{

		Point3D lastPoint;

		public ThickLineBuilder()
		{

		}

		public double Thickness;

		public double Width, Height;

		public override bool HasThickness() { return Thickness > 0; }
		public override bool IsEmpty() { return Figures.Count == 0; }

		public override List<Outline> BuildFigures(double x1, double y1, double x2, double y2)
		{

			// With no thickness, the segment is kept as a single straight edge of zero width.
			if (Thickness == 0)
			{
				Outline line = new Outline();
				Figures.Add(line);

				ArcEdge edge = new ArcEdge(new Point3D(x1, y1, 0), new Point3D(x2, y2, 0));
				line.AddLast(edge);

				return Figures;
			}

			if (x1 == x2 && y1 == y2)
			{
				Outline dot = new Outline();
				Figures.Add(dot);

				// A full circle of radius Thickness/2 centred on the point, starting and ending at
				// its rightmost point.
				ArcEdge circle = new ArcEdge(new Point3D(x1 + Thickness / 2, y1, 0), new Point3D(x1, y1, 0), new Point3D(x2 + Thickness / 2, y2, 0), true);

				dot.AddLast(circle);

				// A marker is added only for a positive Width. When Height is also positive, it is
				// a centred rectangle, so point (10,10) with Width 4 and Height 2 gives corners
				// (8,9) to (12,11). Otherwise it is a circle of radius Width/2.
				if (Width > 0)
				{
					if (Height > 0)
					{
						Outline rectangle = new Outline();

						Figures.Add(rectangle);

						Point3D bottomLeft = new Point3D(x1 - Width / 2, y1 - Height / 2, 0);
						Point3D bottomRight = new Point3D(x1 + Width / 2, y1 - Height / 2, 0);
						Point3D topRight = new Point3D(x1 + Width / 2, y1 + Height / 2, 0);
						Point3D topLeft = new Point3D(x1 - Width / 2, y1 + Height / 2, 0);

						rectangle.AddLast(new ArcEdge(bottomLeft, bottomRight));
						rectangle.AddLast(new ArcEdge(bottomRight, topRight));
						rectangle.AddLast(new ArcEdge(topRight, topLeft));
						rectangle.AddLast(new ArcEdge(topLeft, bottomLeft));
					}
					else
					{
						Outline marker = new Outline();
						Figures.Add(marker);

						marker.AddLast(new ArcEdge(new Point3D(x1 + Width / 2, y1, 0), new Point3D(x1, y1, 0), new Point3D(x1 + Width / 2, y1, 0), true));
					}
				}
			}
			else
			{
				Point3D start = new Point3D(x1, y1, 0);
				Point3D end = new Point3D(x2, y2, 0);

				var angle = VectorMath.BearingTo(start, end);

				// The four corners lie Thickness/2 to either side of the segment, perpendicular to
				// its bearing.
				var startLeft = VectorMath.OffsetByAngle(start, angle + 90, Thickness / 2);
				var startRight = VectorMath.OffsetByAngle(start, angle - 90, Thickness / 2);
				var endLeft = VectorMath.OffsetByAngle(end, angle + 90, Thickness / 2);
				var endRight = VectorMath.OffsetByAngle(end, angle - 90, Thickness / 2);

				var capsule = new Outline();

                //Далее рисуем линии смещения
                capsule.AddLast(new ArcEdge(startRight, start, startLeft, false));
                capsule.AddLast(new ArcEdge(startLeft, endLeft));
                // The end cap swings around the end point, and the last edge returns to
                // startRight, so the four edges close one loop.
                capsule.AddLast(new ArcEdge(endLeft, end, endRight, false));
                capsule.AddLast(new ArcEdge(endRight, startRight));

                Figures.Add(capsule);
			}

			this.lastPoint = new Point3D(x2, y2, 0);

			return Figures;
		}

		/// <summary>
		/// Converts each non-empty figure to a contour, clips the contours, merges the polygons,
		/// and replaces Figures with the resulting chains.
		/// </summary>
		protected override void Reset()
		{
			
			List<Contour> contours = new List<Contour>();

			foreach (var figure in Figures)
			{
				if (figure.Count > 0)
					contours.Add(figure.ToContour());
			}
			
			contours = MeshExtensions.ClipToPlane(contours, EdgeMode.ႤႾႤ);
			
			contours = MeshExtensions.MergePolygons(contours);

			Figures.Clear();

			foreach (var contour in contours)
			{
				Figures.Add(contour.ToChain());
			}
		}

		/// <summary>
		/// Start and end edges are ignored here: the result is the first figure after Reset, or an
		/// empty outline when none remain.
		/// </summary>
		public override Outline MergeEdges()
		{
			this.Reset();

			if (Figures.Count > 0)
				return Figures[0];
			return new Outline();
		}
		
	}

}
