/*
 * Models a circular arc path segment from a start point, end point, center and winding flag,
 * deriving radius, sweep angle, length, a midpoint and an adjusted center in ComputeArc. The
 * constructors, ReverseDirection and Transform all route through ComputeArc. GetBounds caches its
 * rectangle in the inherited bounds field, and ComputeArc resets that field to Rect.Empty. The
 * split methods build new arcs and fall back to straight PathSegment pieces when a piece is too
 * flat or its sweep is out of range. Curved segments are intersected with the circle-circle
 * formula, while non-curved ones are passed to the other segment's own IntersectWith.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
namespace Geometry
{
	public class CircularArc : PathSegment
	{
		/// <summary>
		/// Distance from center to start, set by ComputeArc and used by the length, midpoint,
		/// bounds and intersection code.
		/// </summary>
		private double radius;

		[System.Runtime.CompilerServices.SpecialName]
		public override bool IsCurved()
		{
			return true;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public override double Radius()
		{
			return radius;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public override bool IsFullCircle()
		{
			// Exact comparison: ComputeArc stores the literal 360.0 when start and end lie at the
			// same angle around the center.
			return sweepAngle == 360.0;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public override bool IsDegenerate()
		{
			return false;
		}

		public CircularArc(Point start, Point end, Point center, bool clockwise)
			: base(start, end)
		{
			// ComputeArc reads center and clockwise, so both are assigned before it runs.
			this.center = new Point(center.X, center.Y);
			this.clockwise = clockwise;
			ComputeArc();
		}

		public CircularArc(Point start, Point end, Point center, bool clockwise, int id)
			: base(start, end, id)
		{
			this.center = new Point(center.X, center.Y);
			this.clockwise = clockwise;
			ComputeArc();
		}

		protected override void ComputeArc()
		{
			// Clearing the cache makes the next GetBounds call rebuild the rectangle from the new
			// geometry.
			bounds = Rect.Empty;
			radius = PointMath2.Distance(center, start);
			double startAngle = PointMath2.Angle(center, start);
			double endAngle = PointMath2.Angle(center, end);
			// Equal angles, for example when start equals end, are treated as a full circle.
			if (startAngle == endAngle)
			{
				sweepAngle = 360.0;
			}
			else if (clockwise)
			{
				if (startAngle < endAngle)
				{
					sweepAngle = endAngle - startAngle;
				}
				else
				{
					// Wraps past 0/360: clockwise from 350 to 10 gives 360 - 350 + 10 = 20
					// degrees.
					sweepAngle = 360.0 - startAngle + endAngle;
				}
			}
			else if (startAngle > endAngle)
			{
				sweepAngle = startAngle - endAngle;
			}
			else
			{
				// Counter-clockwise from 10 to 350 gives 10 + (360 - 350) = 20 degrees.
				sweepAngle = startAngle + (360.0 - endAngle);
			}
			if (sweepAngle == 360.0)
			{
				arcLength = 2.0 * radius * 3.1415926535897931;
			}
			else
			{
				arcLength = radius * sweepAngle * 3.1415926535897931 / 180.0;
			}
			// For a partial arc the center is rebuilt on the chord's perpendicular bisector so
			// that it lies exactly radius away from both start and end; when the half chord is
			// longer than the radius the center is left as given.
			if (sweepAngle != 360.0)
			{
				Point chordMiddle = PointMath2.Midpoint(start, end);
				double direction = PointMath2.Angle(chordMiddle, end);
				direction = (clockwise ? (direction + 90.0) : (direction - 90.0));
				double halfChord = PointMath2.Distance(start, chordMiddle);
				if (direction >= 360.0)
				{
					direction -= 360.0;
				}
				if (halfChord <= radius)
				{
					double offset = System.Math.Sqrt(radius * radius - halfChord * halfChord);
					// Sweeps under 180 degrees put the center on the direction side of the chord,
					// and larger sweeps put it on the opposite side.
					if (sweepAngle < 180.0)
					{
						center = PointMath2.PolarPoint(chordMiddle, direction, offset);
					}
					else
					{
						center = PointMath2.PolarPoint(chordMiddle, direction, 0.0 - offset);
					}
				}
			}
			// Angle halfway along the sweep; when start and end angles are equal it stays 0.
			double middleAngle = 0.0;
			if (clockwise)
			{
				if (startAngle < endAngle)
				{
					middleAngle = startAngle + (endAngle - startAngle) / 2.0;
				}
				else if (startAngle > endAngle)
				{
					double span = 360.0 - startAngle + endAngle;
					middleAngle = startAngle + span / 2.0;
					if (middleAngle > 360.0)
					{
						middleAngle -= 360.0;
					}
				}
			}
			else if (startAngle > endAngle)
			{
				middleAngle = endAngle + (startAngle - endAngle) / 2.0;
			}
			else if (startAngle < endAngle)
			{
				// Example: counter-clockwise from 30 to 340 gives span 50 and middle 340 + 25 =
				// 365, which wraps to 5.
				double span = 360.0 - endAngle + startAngle;
				middleAngle = endAngle + span / 2.0;
				if (middleAngle > 360.0)
				{
					middleAngle -= 360.0;
				}
			}
			midPoint = PointMath2.PolarPoint(center, middleAngle, radius);
			length = ComputeLength();
		}

		private double ComputeLength()
		{
			// Same formulas as arcLength in ComputeArc, so length and arcLength agree.
			if (IsFullCircle())
			{
				return 2.0 * radius * 3.1415926535897931;
			}
			return radius * sweepAngle * 3.1415926535897931 / 180.0;
		}

		public override string ToString()
		{
			return start + "\t" + end + "\t" + center;
		}

		public override void ReverseDirection()
		{
			// Flipping the winding after the base call keeps the arc on the same circle, and
			// ComputeArc then rebuilds the sweep, midpoint and cleared bounds.
			base.ReverseDirection();
			clockwise = !clockwise;
			ComputeArc();
		}

		public override PathSegment Clone()
		{
			// The id constructor isn't used here, and the new arc reruns ComputeArc.
			return new CircularArc(start, end, center, clockwise);
		}

		[System.Runtime.CompilerServices.SpecialName]
		public override Rect GetBounds()
		{
			// Cached until ComputeArc resets bounds to Rect.Empty.
			if (!bounds.IsEmpty)
			{
				return bounds;
			}
			// The four axis-extreme points of the circle; the box starts from the endpoints and
			// grows only to the extremes that the arc passes.
			Point top = new Point(center.X, center.Y + Radius());
			Point left = new Point(center.X - Radius(), center.Y);
			Point bottom = new Point(center.X, center.Y - Radius());
			Point right = new Point(center.X + Radius(), center.Y);
			bool containsRight = ContainsPoint(right);
			bool containsTop = ContainsPoint(top);
			bool containsLeft = ContainsPoint(left);
			bool containsBottom = ContainsPoint(bottom);
			double minX = System.Math.Min(start.X, end.X);
			double maxY = System.Math.Max(start.Y, end.Y);
			double maxX = System.Math.Max(start.X, end.X);
			double minY = System.Math.Min(start.Y, end.Y);
			// When the arc passes the top or bottom extreme but not the left one, minX is only
			// widened to the center's X.
			if (containsLeft)
			{
				minX = left.X;
			}
			else if (containsTop || containsBottom)
			{
				minX = System.Math.Min(minX, center.X);
			}
			if (containsBottom)
			{
				minY = bottom.Y;
			}
			else if (containsRight || containsLeft)
			{
				minY = System.Math.Min(minY, center.Y);
			}
			if (containsRight)
			{
				maxX = right.X;
			}
			else if (containsTop || containsBottom)
			{
				maxX = System.Math.Max(maxX, center.X);
			}
			if (containsTop)
			{
				maxY = top.Y;
			}
			else if (containsRight || containsLeft)
			{
				maxY = System.Math.Max(maxY, center.Y);
			}
			// Min and Abs keep the rectangle's width and height non-negative.
			bounds = new Rect(System.Math.Min(minX, maxX), System.Math.Min(minY, maxY), System.Math.Abs(maxX - minX), System.Math.Abs(minY - maxY));
			return bounds;
		}

		public override bool OverlapsWith(PathSegment other)
		{
			return false;
		}

		public override PathSegment SplitBeforePoint(Point point)
		{
			// A full circle has no real end, so the point at center.Y + radius serves as the end
			// of the piece.
			if (sweepAngle == 360.0)
			{
				CircularArc fullPart = new CircularArc(point, new Point(center.X, center.Y + radius), center, clockwise);
				// The arc is kept only if its sweep doesn't grow and its midpoint bulges at least
				// twice the tolerance away from the chord midpoint; otherwise a straight segment
				// is returned.
				if (fullPart.GetSweepAngle() <= sweepAngle && PointMath2.Distance(fullPart.GetMidPoint(), PointMath2.Midpoint(point, fullPart.GetEndPoint())) >= tolerance * 2.0)
				{
					return fullPart;
				}
				return new PathSegment(point, end);
			}
			CircularArc part = new CircularArc(point, end, center, clockwise);
			if (part.GetSweepAngle() <= sweepAngle && PointMath2.Distance(part.GetMidPoint(), PointMath2.Midpoint(point, end)) >= tolerance * 2.0)
			{
				return part;
			}
			return new PathSegment(point, end);
		}

		public override PathSegment SplitAfterPoint(Point point)
		{
			if (sweepAngle == 360.0)
			{
				// Mirrors SplitBeforePoint, with the point at center.Y + radius serving as the
				// start.
				CircularArc fullPart = new CircularArc(new Point(center.X, center.Y + radius), point, center, clockwise);
				if (fullPart.GetSweepAngle() <= sweepAngle && PointMath2.Distance(fullPart.GetMidPoint(), PointMath2.Midpoint(point, fullPart.GetStartPoint())) >= tolerance * 2.0)
				{
					return fullPart;
				}
				return new PathSegment(start, point);
			}
			CircularArc part = new CircularArc(start, point, center, clockwise);
			if (part.GetSweepAngle() <= sweepAngle && PointMath2.Distance(part.GetMidPoint(), PointMath2.Midpoint(point, start)) >= tolerance * 2.0)
			{
				return part;
			}
			return new PathSegment(start, point);
		}

		public override PathSegment RotateAround(double angle, Point pivot)
		{
			// Rotation keeps radius and sweep unchanged, so ComputeArc isn't rerun and midPoint is
			// rotated directly.
			CircularArc arc = (CircularArc)Clone();
			Matrix matrix = default(Matrix);
			matrix.RotateAt(angle, pivot.X, pivot.Y);
			arc.start = matrix.Transform(arc.start);
			arc.end = matrix.Transform(arc.end);
			arc.center = matrix.Transform(arc.center);
			arc.midPoint = matrix.Transform(arc.midPoint);
			return arc;
		}

		public override PathSegment Transform(Matrix matrix)
		{
			CircularArc arc = (CircularArc)Clone();
			arc.start = matrix.Transform(arc.start);
			arc.end = matrix.Transform(arc.end);
			arc.center = matrix.Transform(arc.center);
			// A negative determinant mirrors the plane, which reverses the arc's turning
			// direction.
			if (matrix.Determinant < 0.0)
			{
				arc.clockwise = !arc.clockwise;
			}
			// The radius is re-derived from the transformed center and start.
			arc.ComputeArc();
			return arc;
		}

		public override Point[] IntersectWith(PathSegment other)
		{
			// Non-curved segments handle the curve case themselves.
			if (!other.IsCurved())
			{
				return other.IntersectWith(this);
			}
			double centerDistance = PointMath2.Distance(center, other.GetCenter());
			double radius1 = Radius();
			double radius2 = other.Radius();
			// Circles too far apart do not meet.
			if (centerDistance > radius1 + radius2)
			{
				return new Point[0];
			}
			// One circle lies wholly inside the other.
			if (centerDistance + System.Math.Min(radius1, radius2) < System.Math.Max(radius1, radius2))
			{
				return new Point[0];
			}
			double distance = System.Math.Sqrt((other.GetCenter().X - GetCenter().X) * (other.GetCenter().X - GetCenter().X) + (other.GetCenter().Y - GetCenter().Y) * (other.GetCenter().Y - GetCenter().Y));
			// Concentric circles give no point list.
			if (distance == 0.0)
			{
				return new Point[0];
			}
			// Example: centers (0,0) and (2,0), both radius 2: d = 2, root = sqrt(12*4) = 6.93,
			// base = (1,0), points (1,-1.73) and (1,1.73). Points are computed for the full
			// circles.
			double root = System.Math.Sqrt(((radius1 + radius2) * (radius1 + radius2) - distance * distance) * (distance * distance - (radius2 - radius1) * (radius2 - radius1)));
			double baseX = (other.GetCenter().X + GetCenter().X) / 2.0 + (other.GetCenter().X - GetCenter().X) * (radius1 * radius1 - radius2 * radius2) / (2.0 * distance * distance);
			double baseY = (other.GetCenter().Y + GetCenter().Y) / 2.0 + (other.GetCenter().Y - GetCenter().Y) * (radius1 * radius1 - radius2 * radius2) / (2.0 * distance * distance);
			double x1 = baseX + (other.GetCenter().Y - GetCenter().Y) / (2.0 * distance * distance) * root;
			double x2 = baseX - (other.GetCenter().Y - GetCenter().Y) / (2.0 * distance * distance) * root;
			double y1 = baseY - (other.GetCenter().X - GetCenter().X) / (2.0 * distance * distance) * root;
			double y2 = baseY + (other.GetCenter().X - GetCenter().X) / (2.0 * distance * distance) * root;
			// Tangent circles give root 0 and one point; for example, centers (0,0) and (4,0) with
			// radius 2 give (2,0).
			if (x1 == x2)
			{
				if (y1 == y2)
				{
					return new Point[1]
					{
						new Point(x1, y1)
					};
				}
			}
			return new Point[2]
			{
				new Point(x1, y1),
				new Point(x2, y2)
			};
		}

		public override bool ContainsPoint(Point point)
		{
			// Exact endpoint matches count as contained.
			if (point.Equals(start) || point.Equals(end))
			{
				return true;
			}
			// A full circle returns true without checking the point's distance from center.
			if (sweepAngle == 360.0)
			{
				return true;
			}
			// Only the angle around center is tested, with strict bounds, so the radius is not
			// compared.
			double pointAngle = PointMath2.Angle(center, point);
			double startAngle = PointMath2.Angle(center, start);
			double endAngle = PointMath2.Angle(center, end);
			if (clockwise)
			{
				if (startAngle < endAngle)
				{
					return pointAngle > startAngle && pointAngle < endAngle;
				}
				if (startAngle > endAngle)
				{
					return pointAngle < endAngle || pointAngle > startAngle;
				}
				return false;
			}
			if (startAngle > endAngle)
			{
				return pointAngle < startAngle && pointAngle > endAngle;
			}
			if (startAngle < endAngle)
			{
				return pointAngle < startAngle || pointAngle > endAngle;
			}
			return false;
		}

		public override PathSegment[] SplitInTwo(Point point)
		{
			return new PathSegment[2]
			{
				CreatePart(start, point, center, clockwise),
				CreatePart(point, end, center, clockwise)
			};
		}

		private PathSegment CreatePart(Point start, Point end, Point center, bool clockwise)
		{
			CircularArc arc = new CircularArc(start, end, center, clockwise);
			// Pieces under 1 degree or over 359 degrees become straight segments; splitting at an
			// endpoint gives equal angles, a 360-degree sweep and therefore a straight piece.
			if (arc.GetSweepAngle() < 1.0)
			{
				return new PathSegment(start, end);
			}
			if (arc.GetSweepAngle() > 359.0)
			{
				return new PathSegment(start, end);
			}
			return arc;
		}

		internal static char CharAt(string text, int index, int key1, int key2)
		{
			return text[index];
		}
	}
}
