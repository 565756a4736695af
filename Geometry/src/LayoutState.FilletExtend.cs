namespace Geometry
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows;
	using System.Windows.Media;
	using System.Windows.Media.Media3D;

	public partial class LayoutState : LayoutBase
	{
		/// <summary>
		/// Tries to make a fillet between the first two selected objects
		/// </summary>
		/// <param name="radius">The radius of the fillet</param>
		/// <returns>The list of objects replacing the fillet source objects.</returns>
		public List<Shape2> BuildRoute(double radius)
		{
			if (this.selection.Count < 2)
				return new List<Shape2>();
			return this.ComputeRoute(this.selection[0], this.selection[1], radius);
		}

		/// <summary>
		/// Tries to make a fillet between the two given objects.
		/// </summary>
		/// <param name="first">The first object</param>
		/// <param name="second">The second object</param>
		/// <param name="radius">The radius of the fillet</param>
		/// <returns>The list of objects replacing the fillet source objects.</returns>
		public List<Shape2> ComputeRoute(Shape2 first, Shape2 second, double radius)
		{
			this.BeginEdit();
			// When the pair is already linked, the shape whose sibling is the other one becomes
			// the leading segment, so the cut corner sits at its end point.
			Shape2 leading = first.Sibling() == second ? first : second;
			Shape2 trailing = leading == first ? second : first;
			// Unlinked shapes are ordered by which end points coincide; if both MaxPoints meet,
			// the second shape is reversed first so its end can match the first one's start.
			if (first.Sibling() != second && first.Parent() != second)
			{
				if (ScriptEditorControl.ArePointsEqual(first.MaxPoint(), second.MaxPoint(), 334, 290) == true)
				{
					second.SwapNeighbours();
				}
				if (ScriptEditorControl.ArePointsEqual(first.MaxPoint(), second.MinPoint(), 423, 459) == true)
				{
					leading = first;
					trailing = second;
				}
				if (ScriptEditorControl.ArePointsEqual(first.MinPoint(), second.MaxPoint(), 364, 256) == true)
				{
					leading = second;
					trailing = first;
				}
			}

			// The corner is where the leading shape ends, and the trailing shape's far end gives
			// the direction of the second leg.
			Point3D start = leading.Points2().StartPoint();
			Point3D corner = leading.Points2().EndPoint();
			Point3D end = trailing.Points2().EndPoint();
			// Breaking the sibling/parent link before the chamfer is inserted keeps the two
			// segments from remaining joined directly.
			leading.Sibling(null);
			trailing.Parent(null);
			List<Shape2> result = new List<Shape2>();
			result.Add(leading);
			// Only a pair of lines gets a chamfer; for other kinds the links are still broken and
			// the two shapes are returned unchanged.
			if (first.Layout() == ShapeKind.line && second.Layout() == ShapeKind.line)
			{
				// Each cut point lies radius units from the corner along its leg; with the corner
				// at (0,0), start at (10,0) and radius 2, cutStart is (2,0).
				Point3D cutStart = PointMath.Polar(corner, PointMath.Angle(corner, start), radius);
				Point3D cutEnd = PointMath.Polar(corner, PointMath.Angle(corner, end), radius);
				// The leading shape loses its end point and the trailing shape loses its start
				// point, so both stop at the chamfer.
				leading.ApplyPointOffset(1, cutStart);
				trailing.ApplyPointOffset(0, cutEnd);
				AngledLine chamfer = new AngledLine(StringDecoder.Decode(1825513560), this.activeLayer, true);
				chamfer.AddPoint(cutStart);
				chamfer.AddPoint(cutEnd);
				chamfer.Commit();
				chamfer.Renderer(leading.Renderer());
				chamfer.GetPrev(leading);
				chamfer.GetPrev(trailing);
				result.Add(chamfer);
			}
			result.Add(trailing);
			this.Invalidate();
			this.EndEdit();

			return result;
		}

		/// <summary>
		/// Moves the points of the second selected object to the given distance from a reference line
		/// through the first point of the first selected object.
		/// </summary>
		/// <param name="distance">The distance from the reference line.</param>
		/// <param name="vertical">Whether the reference line is vertical instead of horizontal</param>
		public void AdjustBends(double distance, bool vertical)
		{
			// An angle of 0 gives a horizontal guide and 90 a vertical one; the length of 10 only
			// fixes the guide's direction.
			double angle = vertical == false ? 0 : 90;
			Shape2 reference = this.selection[0];
			Shape2 target = this.selection[1];
			this.BeginEdit();
			Line2 guide = null;
			if (target is Connector2 || target is ArcShape2)
			{
				guide = new Line2(reference.Points2()[0], PointMath.Polar(reference.Points2()[0], angle, 10));
				Line2 normal = guide.PerpendicularThrough(target.Points2()[0]);
				// The foot of the perpendicular is the closest guide point, and the new point is
				// placed distance units from it on the target's side.
				Point3D foot = guide.Intersect(normal);
				target.ApplyPointOffset(0, PointMath.Polar(foot, PointMath.Angle(foot, target.Points2()[0]), distance));
			}
			else if (target is RoundHandle)
			{
				// The radius is saved before the point moves and written back afterwards, so the
				// handle keeps its size.
				double radius = (target as RoundHandle).Radius;
				guide = new Line2(reference.Points2()[0], PointMath.Polar(reference.Points2()[0], angle, 10));
				Line2 normal = guide.PerpendicularThrough(target.Points2()[0]);
				Point3D foot = guide.Intersect(normal);
				target.ApplyPointOffset(0, PointMath.Polar(foot, PointMath.Angle(foot, target.Points2()[0]), distance));
				(target as RoundHandle).Radius = radius;
			}
			else if (target is CompositeShape)
			{
				// Composite shapes are placed by their bounding-box center rather than by each
				// point.
				Rect bounds = target.ComputeBounds2();
				Point3D center = new Point3D(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2, 0);
				guide = new Line2(reference.Points2()[0], PointMath.Polar(reference.Points2()[0], angle, 10));
				Line2 normal = guide.PerpendicularThrough(center);
				Point3D foot = guide.Intersect(normal);
				target.ApplyPointOffset(target.SegmentCount() - 1, PointMath.Polar(foot, PointMath.Angle(foot, center), distance));
			}
			else
			{
				guide = new Line2(reference.Points2()[0], PointMath.Polar(reference.Points2()[0], angle, 10));
				// Every point is projected on its own, so all of them end up on a single line
				// parallel to the guide.
				for (int i = 0; i < target.Points2().Count; i++)
				{
					Line2 normal = guide.PerpendicularThrough(target.Points2()[i]);
					Point3D foot = guide.Intersect(normal);
					target.ApplyPointOffset(i, PointMath.Polar(foot, PointMath.Angle(foot, target.Points2()[i]), distance));
				}
			}
			this.UpdateNode(target);
			this.EndEdit();
		}

		/// <summary>
		/// Extends an object up to its nearest intersection with another object of the drawing
		/// </summary>
		/// <param name="shape">The object to be extended</param>
		/// <param name="location">The location choosing the end of the object to be extended</param>
		/// <param name="inPlace">True if the object itself is changed instead of an extended copy being returned</param>
		/// <returns>The extended copy, or null</returns>
		public Shape2 InsertPoint(Shape2 shape, Point3D location, bool inPlace = false)
		{
			if (shape == null || shape.IsHovered() == false)
				return null;
			this.BeginEdit();
			List<Point3D> intersections = null;
			int index = 0;
			// The end nearer to the location is extended; on a tie the first point is used.
			if (PointMath.Distance(location, shape.MinPoint()) > PointMath.Distance(location, shape.MaxPoint()))
			{
				index = shape.Points2().Count - 1;
			}
			Point3D nearest = default(Point3D);
			Point3D endPoint = shape.Points2()[index];
			Shape2 target = null;
			foreach (ElementGroup group in this.layers)
			{
				foreach (Shape2 candidate in group)
				{
					// The excluded kinds test the extended shape, not the candidate, so for those
					// kinds every candidate is skipped and null is returned.
					if (shape == candidate || shape.Layout() == ShapeKind.manifoldPolygon || shape.Layout() == ShapeKind.spline || shape.Layout() == ShapeKind.solid ||
						shape.Layout() == ShapeKind.background || shape.Layout() == ShapeKind.ellipse || shape.Layout() == ShapeKind.bezier || shape.Layout() == ShapeKind.text)
					{
						continue;
					}
					intersections = shape.GetSnapPointsFor(candidate, index);
					foreach (Point3D point in intersections)
					{
						// A hit counts only if it lies on the candidate but beyond the current
						// shape, and the one closest to the chosen end wins.
						if (shape.Contains(point) == false && candidate.Contains(point) == true &&
							(target == null || PointMath.Distance(point, endPoint) < PointMath.Distance(nearest, endPoint)))
						{
							nearest = point;
							target = candidate;
						}
					}
				}
			}
			if (target != null)
			{
				if (inPlace)
				{
					this.DetachNode(shape);
					Point3D pivot = default(Point3D);
					// An arc's pivot is read before the end moves and restored at point 1, because
					// moving the end could shift it.
					if (shape.Layout() == ShapeKind.arc)
					{
						pivot = ((ArcShape3)shape).Pivot;
					}
					shape.ApplyPointOffset(index, nearest);
					if (shape.Layout() == ShapeKind.arc)
					{
						shape.ApplyPointOffset(1, pivot);
					}
					this.UpdateNode(shape);
				}
				else
				{
					// The copy is changed and returned, while the original shape stays in the
					// drawing unchanged.
					Shape2 copy = (Shape2)shape.Clone();
					this.DetachNode(copy);
					Point3D copyPivot = default(Point3D);
					if (copy.Layout() == ShapeKind.arc)
					{
						copyPivot = ((ArcShape3)copy).Pivot;
					}
					copy.ApplyPointOffset(index, nearest);
					if (copy.Layout() == ShapeKind.arc)
					{
						copy.ApplyPointOffset(1, copyPivot);
					}
					this.EndEdit();
					return copy;
				}
			}
			this.EndEdit();
			return null;
		}
	}
}
