/*
 * Models an infinite 2D line as y = Slope * x + Intercept, or as a vertical line whose x position
 * is kept in Intercept, and answers evaluation, intersection, projection, reflection and distance
 * queries on it. Point3D values carry coordinates in and out, and only X and Y take part in the
 * line math. Reflection and projection both build a perpendicular through the point and hand it to
 * IntersectWith. IntersectWith also writes the shared isDegenerate flag, which callers read
 * afterwards through IsDegenerate.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry {
	//Implicit line: y = Slope * x + Intercept
	public class Line2 {
		private Double slope;
		public Double Slope {
			get {
				return this.slope;
			}
			set {
				this.slope = value;
				// A slope of exactly zero makes the line horizontal, and that setter also clears
				// the vertical flag.
				this.IsHorizontal = this.slope == 0;
			}
		}
		private Double intercept;
		public Double Intercept {
			get {
				return this.intercept;
			}
			set {
				this.intercept = value;
			}
		}
		bool isHorizontal;
		public Boolean IsHorizontal {
			get {
				return this.isHorizontal;
			}
			set {
				this.isHorizontal = value;
				if (value) this.isVertical = false;
			}
		}
		bool isVertical;
		public Boolean IsVertical {
			get {
				return this.isVertical;
			}
			set {
				this.isVertical = value;
				if (value) this.isHorizontal = false;
			}
		}
		private Double tolerance; //Tolerance
		bool isDegenerate;
		public Boolean IsDegenerate {
			get {
				return this.isDegenerate;
			}
		}

		/// <summary>
		/// A new instance starts vertical with slope 0, and the tolerance stays 0 until SetLine
		/// runs.
		/// </summary>
		public Line2() {
			this.slope = 0;
			this.isVertical = true;
		}
		public Line2(Point3D start, Point3D end) {
			this.SetLine(start.X, start.Y, end.X, end.Y);
		}
		public Line2(Double x1, Double y1, Double x2, Double y2) {
			this.SetLine(x1, y1, x2, y2);
		}

		/// <summary>
		/// For example, (0,1) to (2,5) gives slope 4/2 = 2 and intercept 1 - 2*0 = 1. Endpoints
		/// whose x values differ by less than 1e-8 make the line vertical at x1.
		/// </summary>
		public void SetLine(Double x1, Double y1, Double x2, Double y2) {
			this.tolerance = 0.00000001;
			Double a = x1 - x2;
			Double b = y1 - y2;
			if (Math.Abs(a) < this.tolerance) {
				this.isVertical = true;
				this.isHorizontal = false;
				this.intercept = x1;
			} else {
				this.slope = b / a;
				this.intercept = y1 - this.slope * x1;
				this.isHorizontal = this.slope == 0;
				this.isVertical = false;
			}
		}
		public Double SolveXForY(Double y) { //ReverseHorizontal
			// A vertical line has a single x, kept in intercept, whatever y is asked for.
			if (this.isVertical) return this.intercept;
			return (y - this.intercept) / this.slope;
		}
		public Double EvaluateY(Double x) { //ReverseVertical
			return this.slope * x + this.intercept;
		}
		public Point3D ReflectPoint(Point3D point) { //Mirror
			return this.ReflectCoordinates(point.X, point.Y);
		}
		public Point3D ReflectCoordinates(Double x, Double y) { //Mirror
			Line2 normal = this.PerpendicularThrough(x, y);
			Point3D foot = this.IntersectWith(normal);
			// The foot of the perpendicular is the midpoint between the point and its mirror
			// image. For y = 0 and point (1,2), the foot is (1,0) and the result is (1,-2).
			return new Point3D(2 * foot.X - x, 2 * foot.Y - y, 0);
		}

		public Point3D IntersectWith(Line2 other) { //IntersectionPoint
			Point3D result = new Point3D();
			// The flag ends true whenever a point was computed. It stays false when the slopes
			// agree within tolerance, and the origin is then returned.
			this.isDegenerate = false;
			if (this.isHorizontal && other.IsVertical) {
				result = new Point3D(0, 0, 0);
				// For a vertical other line SolveXForY returns its x, and for this horizontal line
				// EvaluateY(0) returns its constant y.
				result.X = other.SolveXForY(0);
				result.Y = this.EvaluateY(0);
				this.isDegenerate = true;
			} else if (this.isVertical && other.IsHorizontal) {
				result = new Point3D(0, 0, 0);
				result.X = this.SolveXForY(0);
				result.Y = other.EvaluateY(0);
				this.isDegenerate = true;
			} else if (Math.Abs(this.slope - other.Slope) > this.tolerance) {
				if (this.isVertical) {
					result = new Point3D(0, 0, 0);
					result.X = this.intercept;
					result.Y = other.EvaluateY(this.intercept);
				} else if (other.isVertical) {
					result = new Point3D(0, 0, 0);
					result.X = other.Intercept;
					result.Y = this.EvaluateY(other.Intercept);
				} else {
					result = new Point3D(0, 0, 0);
					// This comes from solving m1*x + k1 = m2*x + k2 for x.
					result.X = (other.Intercept - this.intercept) / (this.slope - other.Slope);
					result.Y = this.slope * result.X + this.intercept;
				}
				this.isDegenerate = true;
			}
			return result;
		}

		public Point3D[] IntersectCircle(Point3D center, Double radius) {
			return this.IntersectCircle(center, radius, 0);
		}
		public Point3D[] IntersectCircle(Point3D center, Double radius, Double tolerance) {
			Point3D[] points;
			Double x1, x2;
			Point3D first, second;
			if (this.isVertical) {
				// NaN from a negative root means the line lies outside the circle. A tangent
				// vertical line yields the same point twice.
				Double offset = Math.Sqrt(radius * radius - (this.intercept - center.X) * (this.intercept - center.X));
				if (Double.IsNaN(offset)) return new Point3D[0];
				first = new Point3D(this.intercept, center.Y + offset, center.Z);
				second = new Point3D(this.intercept, center.Y - offset, center.Z);
			} else {
				// Substituting y = m*x + k into the circle equation gives this quadratic in x. For
				// y = 0 and a unit circle at the origin, a=1, b=0, c=-1, p=4, so x = -1 and 1.
				Double a = 1 + this.slope * this.slope;
				Double b = 2 * (this.slope * (this.intercept - center.Y) - center.X);
				Double c = center.X * center.X + (this.intercept - center.Y) * (this.intercept - center.Y) - radius * radius;
				Double p = b * b - 4 * a * c;
				if (p < 0) {
					// A slightly negative discriminant within the given tolerance is treated as a
					// single touching point.
					if (Math.Abs(p) < tolerance) p = 0; //Tangents
					else return new Point3D[0];
				}
				if (p == 0) {
					x1 = -b / (2 * a);
					// Unlike the two-point results, the tangent point gets Z = 0 rather than
					// center.Z.
					Point3D tangentPoint = new Point3D(x1, this.EvaluateY(x1), 0);
					Point3D[] tangentPoints = new Point3D[1];
					tangentPoints[0] = tangentPoint;
					return tangentPoints;
				}
				//Intersections
				x1 = (-b - Math.Sqrt(p)) / (2 * a);
				x2 = (-b + Math.Sqrt(p)) / (2 * a);
				first = new Point3D(x1, this.EvaluateY(x1), center.Z);
				second = new Point3D(x2, this.EvaluateY(x2), center.Z);
			}
			points = new Point3D[2];
			points[0] = first;
			points[1] = second;
			return points;
		}

		public Point3D ProjectPoint(Point3D point) { //DirectionalIntersectionPoint
			Line2 normal = this.PerpendicularThrough(point);
			return this.IntersectWith(normal);
		}
		public Point3D ProjectPoint(Double x, Double y) { //DirectionalIntersectionPoint
			Line2 normal = this.PerpendicularThrough(x, y);
			return this.IntersectWith(normal);
		}
		public Line2 PerpendicularThrough(Point3D point) { //NormalAtPoint
			return this.PerpendicularThrough(point.X, point.Y);
		}
		public Line2 PerpendicularThrough(Double x, Double y) { //NormalAtPoint
			Line2 perpendicular = new Line2();
			if (this.isVertical) {
				// Setting IsHorizontal clears the vertical flag that every new instance starts
				// with.
				perpendicular.IsHorizontal = true;
				perpendicular.Intercept = y;
				return perpendicular;
			}
			if (this.isHorizontal) {
				perpendicular.IsVertical = true;
				perpendicular.Intercept = x;
				return perpendicular;
			}
			// For slope 2 through (1,1) this gives slope -0.5 and intercept 1.5.
			perpendicular.Slope = -1 / this.slope;
			perpendicular.Intercept = y - perpendicular.Slope * x;
			// This is required because the default constructor leaves the new line marked
			// vertical.
			perpendicular.IsVertical = false;
			perpendicular.isHorizontal = false;
			return perpendicular;
		}
		public Double DistanceTo(Point3D point) { //DistanceFromPoint
			return this.DistanceFromPoint(point.X, point.Y);
		}
		public Double DistanceFromPoint(Double x, Double y) { //DistanceFromPoint
			if (this.isVertical) return Math.Abs(x - this.intercept);
			Double d = Math.Sqrt(1 + this.slope * this.slope);
			// This is the point-line distance |y - m*x - k| / sqrt(1 + m^2). For y = x and (0,1),
			// it gives about 0.707.
			return Math.Abs((y - this.slope * x - this.intercept) / d);
		}

		public static Point3D[] LineCircleIntersection(Point3D start, Point3D end, Point3D center, Double radius) {
			// The circle test runs with zero tolerance, so only an exactly zero discriminant
			// counts as tangent.
			Line2 line = new Line2(start, end);
			return line.IntersectCircle(center, radius);
		}
	}
}
