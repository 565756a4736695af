/*
 * Models a straight line in the XY plane as a slope and an intercept, with two flags for the
 * vertical and horizontal cases, and answers intersection, projection, reflection and distance
 * queries on it. The constructors and SetFromCoordinates fill the fields from two points. The
 * query methods branch on the flags before they use the slope. Reflection and projection build a
 * perpendicular with PerpendicularThrough and then call IntersectWith, which records in
 * HasIntersection whether that call found a crossing.
 */
using System;
using System.Windows.Media.Media3D;

namespace Geometry {
	public class SlopeLine {
		double slope;
		/// <summary>
		/// When isDefined is true, intercept holds the x of the vertical line rather than its
		/// crossing with the y axis.
		/// </summary>
		double intercept;
		bool isFlat;
		/// <summary>
		/// True for a vertical line; the IsDefined and IsFlat setters keep this flag and isFlat
		/// from both being true.
		/// </summary>
		bool isDefined;
		/// <summary>
		/// Set to 1E-08 only by SetFromCoordinates, so a line from the default constructor compares
		/// slopes in IntersectWith with zero tolerance.
		/// </summary>
		double tolerance;
		bool hasIntersection;
		public double Slope {
			get {
				return this.slope;
			}
			set {
				this.slope = value;
				this.IsFlat = this.slope == 0;
			}
		}
		public double Intercept {
			get {
				return this.intercept;
			}
			set {
				this.intercept = value;
			}
		}
		public bool IsFlat {
			get {
				return isFlat;
			}
			set {
				isFlat = value;
				if (value) {
					this.isDefined = false;
				}
			}
		}
		public bool IsDefined {
			get {
				return isDefined;
			}
			set {
				isDefined = value;
				if (value) {
					this.isFlat = false;
				}
			}
		}

		public bool HasIntersection {
			get {
				return hasIntersection;
			}
		}
		/// <summary>
		/// Starts as a vertical line at x = 0, because isDefined is true and intercept defaults to
		/// 0.
		/// </summary>
		public SlopeLine() {
			this.slope = 0;
			this.isDefined = true;
		}
		public SlopeLine(Point3D start, Point3D end) {
			this.SetFromCoordinates(start.X, start.Y, end.X, end.Y);
		}
		public SlopeLine(double x1, double y1, double x2, double y2) {
			this.SetFromCoordinates(x1, y1, x2, y2);
		}
		public void SetFromCoordinates(double x1, double y1, double x2, double y2) {
			double dx;
			double dy;
			this.tolerance = 1E-08;
			dx = x1 - x2;
			dy = y1 - y2;
			// Nearly equal x values make a vertical line through x1, and slope keeps its earlier
			// value.
			if (Math.Abs(dx) < this.tolerance) {
				this.isDefined = true;
				this.isFlat = false;
				this.intercept = x1;
				return;
			}
			// Example: (0,1) and (2,5) give dx = -2 and dy = -4, so slope 2 and intercept 1.
			this.slope = dy / dx;
			this.intercept = y1 - this.slope * x1;
			this.isFlat = this.slope == 0;
			this.isDefined = false;
		}
		public double SolveX(double y) { //x=(y-b)/m
			if (this.isDefined) {
				return this.intercept;
			} else {
				return (y - this.intercept) / this.slope;
			}
		}
		public double EvaluateY(double x) { //y=mx+b
			return this.slope * x + this.intercept;
		}
		public Point3D ReflectPoint(Point3D point) {
			return this.ReflectAcross(point.X, point.Y);
		}
		public Point3D ReflectAcross(double x, double y) {
			SlopeLine perpendicular = this.PerpendicularThrough(x, y);
			Point3D foot = this.IntersectWith(perpendicular);
			// Mirrors the point through the foot of the perpendicular: for y = x and (2,0) the
			// foot is (1,1), so the result is (0,2).
			return new Point3D(2 * foot.X - x, 2 * foot.Y - y, 0);
		}
		/// <summary>
		/// Returns the origin with HasIntersection false when no branch matches, such as two sloped
		/// lines whose slopes are within tolerance.
		/// </summary>
		public Point3D IntersectWith(SlopeLine line) {
			Point3D point = new Point3D();
			this.hasIntersection = false;
			// A horizontal line meeting a vertical one crosses at (vertical x, horizontal y);
			// SolveX and EvaluateY return those intercepts here whatever argument they get.
			if (this.isFlat && line.IsDefined) {
				point.X = line.SolveX(0);
				point.Y = this.EvaluateY(0);
				this.hasIntersection = true;
				return point;
			}
			if (this.isDefined && line.IsFlat) {
				point.X = this.SolveX(0);
				point.Y = line.EvaluateY(0);
				this.hasIntersection = true;
				return point;
			}
			if (Math.Abs(this.slope - line.Slope) > this.tolerance) {
				if (this.isDefined) {
					point.X = this.intercept;
					point.Y = line.EvaluateY(this.intercept);
				} else if (line.isDefined) {
					point.X = line.Intercept;
					point.Y = this.EvaluateY(line.Intercept);
				} else {
					// Solving m1 x + b1 = m2 x + b2: y = 2x + 1 and y = -x + 4 meet at x = 3 / 3 =
					// 1, y = 3.
					point.X = (line.Intercept - this.intercept) / (this.slope - line.Slope);
					point.Y = this.slope * point.X + this.intercept;
				}
				this.hasIntersection = true;
			}
			return point;
		}
		public Point3D[] IntersectCircle(Point3D center, double radius) {
			return this.IntersectCircleCore(center, radius, 0);
		}
		/// <summary>
		/// The tolerance lets a slightly negative discriminant of a sloped line count as a tangent,
		/// but IntersectCircle passes 0, so there only an exact tangent gives one point. Vertical
		/// and horizontal tangents return two equal points.
		/// </summary>
		public Point3D[] IntersectCircleCore(Point3D center, double radius, double tolerance) {
			double x1, x2, discriminant, root, a, b, c;
			Point3D first, second;
			Point3D[] points;
			if (this.isDefined) {
				discriminant = radius * radius - (this.intercept - center.X) * (this.intercept - center.X);
				if (discriminant < 0) {
					return new Point3D[] { };
				}
				root = Math.Sqrt(discriminant);
				first = new Point3D(this.intercept, center.Y + root, center.Z);
				second = new Point3D(this.intercept, center.Y - root, center.Z);
			} else if (this.isFlat) {
				discriminant = radius * radius - (this.intercept - center.Y) * (this.intercept - center.Y);
				if (discriminant < 0) {
					return new Point3D[] { };
				}
				root = Math.Sqrt(discriminant);
				first = new Point3D(center.X + root, this.intercept, center.Z);
				second = new Point3D(center.X - root, this.intercept, center.Z);
			} else {
				// Substituting y = mx + b into the circle gives (1+m²)x² + 2(m(b-cy) - cx)x + cx²
				// + (b-cy)² - r² = 0; for y = x and the unit circle at the origin, a = 2, b = 0
				// and c = -1, so x = ±0.7071.
				a = 1 + this.slope * this.slope;
				b = 2 * (this.slope * (this.intercept - center.Y) - center.X);
				c = center.X * center.X + (this.intercept - center.Y) * (this.intercept - center.Y) - radius * radius;
				discriminant = b * b - 4 * a * c;
				if (discriminant < 0) {
					if (Math.Abs(discriminant) < tolerance) {
						discriminant = 0;
					} else {
						return new Point3D[] { };
					}
				}
				if (discriminant == 0) {
					// The single tangent point gets Z 0, while two-point results take center.Z.
					x1 = -b / (2 * a);
					var single = new Point3D[1];
					single[0] = new Point3D(x1, this.EvaluateY(x1), 0);
					return single;
				}
				x1 = (-b - Math.Sqrt(discriminant)) / (2 * a);
				x2 = (-b + Math.Sqrt(discriminant)) / (2 * a);
				first = new Point3D(x1, this.EvaluateY(x1), center.Z);
				second = new Point3D(x2, this.EvaluateY(x2), center.Z);
			}
			points = new Point3D[2];
			points[0] = first;
			points[1] = second;
			return points;
		}

		public Point3D ProjectPoint(Point3D point) {
			return this.IntersectWith(this.ToPerpendicularLine(point));
		}
		public Point3D ProjectCoordinates(double x, double y) {
			return this.IntersectWith(this.PerpendicularThrough(x, y));
		}
		public SlopeLine ToPerpendicularLine(Point3D point) {
			return this.PerpendicularThrough(point.X, point.Y);
		}
		public SlopeLine PerpendicularThrough(double x, double y) {
			SlopeLine line = new SlopeLine();
			if (this.isDefined) {
				line.IsFlat = true;
				line.Intercept = y;
				return line;
			}
			if (this.isFlat) {
				line.IsDefined = true;
				line.Intercept = x;
				return line;
			}
			// Uses the negative reciprocal slope; setting Slope first leaves IsFlat false because
			// -1/m is nonzero, and then IsDefined is cleared.
			line.Slope = -1 / this.slope;
			line.Intercept = y - line.Slope * x;
			line.IsDefined = false;
			line.isFlat = false;
			return line;
		}
		public double DistanceTo(Point3D point) {
			return this.DistanceToCoordinates(point.X, point.Y);
		}
		public double DistanceToCoordinates(double x, double y) {
			double root;
			if (this.isDefined) {
				return Math.Abs(x - this.intercept);
			}
			root = Math.Sqrt(1 + this.slope * this.slope);
			// Gives |y - mx - b| / sqrt(1 + m²); for y = x and (2,0) that is 2/√2 ≈ 1.414. A
			// horizontal line needs no branch, since slope 0 reduces this to |y - b|.
			return Math.Abs((y - this.slope * x - this.intercept) / root);
		}

		public static Point3D[] IntersectLineWithCircle(Point3D start, Point3D end, Point3D center, double radius) {
			var line = new SlopeLine(start, end);
			return line.IntersectCircle(center, radius);
		}

		/// <summary>
		/// The result depends only on angle, which Math.Cos takes in radians.
		/// </summary>
		internal static double Cosine(double angle, int key1, int key2)
		{
			return System.Math.Cos(angle);
		}
	}
}
