/*
 * Models an infinite 2D line as y = Slope·x + Intercept, or, when vertical, as x = Intercept,
 * using only the X and Y of Point3D values. SetThrough (also used by the two-point constructors)
 * fills the slope, intercept and the horizontal/vertical flags that every query branches on.
 * Reflection and projection build a perpendicular with PerpendicularThroughXY and pass it to
 * Intersect to find the foot point. Intersect also records in a shared field whether it found a
 * point, which NoIntersection then reports.
 */
using System;
using System.Linq;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class Line2
    {
        private double slope;
        public double Slope
        {
            get
            {
                return this.slope;
            }
            set
            {
                // Assigning a slope of exactly 0 marks the line horizontal, which through
                // IsHorizontal also clears the vertical flag.
                this.slope = value;
                IsHorizontal = (this.slope == 0.0);
            }
        }

        /// <summary>
        /// For a vertical line this holds the constant x instead of the y-axis crossing.
        /// </summary>
        private double intercept;
        public double Intercept
        {
            get
            {
                return this.intercept;
            }
            set
            {
                this.intercept = value;
            }
        }

        private bool isHorizontal = false;
        public bool IsHorizontal
        {
            get
            {
                return isHorizontal;
            }
            set
            {
                // Setting either flag to true clears the other, so a line is never both; setting
                // it to false leaves the other flag unchanged.
                isHorizontal = value;
                if (value)
                    isVertical = false;
            }
        }

        private bool isVertical = false;
        public bool IsVertical
        {
            get
            {
                return isVertical;
            }
            set
            {
                isVertical = value;
                if (value)
                    isHorizontal = false;
            }
        }

        /// <summary>
        /// Assigned only in SetThrough, so a line built by the parameterless constructor compares
        /// slopes in Intersect against 0.
        /// </summary>
        private double tolerance;
        private bool intersectionFound = false;
        /// <summary>
        /// Returns the flag left by the most recent Intersect call on this instance, which is true
        /// when that call computed a point.
        /// </summary>
        public bool NoIntersection
        {
            get
            {
                return intersectionFound;
            }
        }

        public Line2()
        {
            this.slope = 0.0;
            // Starts as a vertical line with slope 0; PerpendicularThroughXY relies on this and
            // overrides the flags it needs.
            isVertical = true;
        }

        public Line2(Point3D start, Point3D end)
        {
            SetThrough(start.X, start.Y, end.X, end.Y);
        }

        public Line2(double x1, double y1, double x2, double y2)
        {
            SetThrough(x1, y1, x2, y2);
        }

        public void SetThrough(double x1, double y1, double x2, double y2)
        {
            double dx;
            double dy;

            this.tolerance = 10E-9;

            dx = x1 - x2;
            // Points whose x differ by less than the tolerance count as a vertical line, and the
            // shared x is kept in intercept.
            if (Math.Abs(dx) < this.tolerance)
            {
                isVertical = true;
                isHorizontal = false;
                this.intercept = x1;
            }
            else
            {
                dy = y1 - y2;

                // Example: (1,2) and (3,6) give dx = -2, dy = -4, so slope 2 and intercept 2 - 2·1
                // = 0.
                this.slope = dy / dx;
                this.intercept = (y1 - this.slope * x1);

                isHorizontal = (this.slope == 0.0);
                isVertical = false;
            }
        }

        public double GetX(double y)
        {
            if (isVertical)
                return this.intercept;
            else
                return (y - this.intercept) / this.slope;
        }
        public double GetY(double x)
        {
            return this.slope * x + this.intercept;
        }
        public Point3D Reflect(Point3D point)
        {
            return ReflectXY(point.X, point.Y);
        }
        public Point3D ReflectXY(double x, double y)
        {
            Line2 perpendicular;
            Point3D foot;
            perpendicular = PerpendicularThroughXY(x, y);
            foot = this.Intersect(perpendicular);
            // Mirrors the point across its foot on this line. For y = x and (2,0), the foot is
            // (1,1), so the result is (0,2). Z is always 0.
            return new Point3D(2 * foot.X - x, 2 * foot.Y - y, 0);
        }
        public Point3D Intersect(Line2 other)
        {
            Point3D point = new Point3D();

            intersectionFound = false;

            // The horizontal/vertical pairs are handled first because a vertical line's slope
            // field does not describe its direction.
            if (this.IsHorizontal && other.IsVertical)
            {
                point.X = other.GetX(0);
                point.Y = this.GetY(0);
                intersectionFound = true;
            }
            else if (isVertical && other.IsHorizontal)
            {
                point.X = this.GetX(0);
                point.Y = other.GetY(0);
                intersectionFound = true;
            }
            else if (Math.Abs(this.slope - other.Slope) > this.tolerance)
            {
                if (isVertical)
                {
                    point.X = this.intercept;
                    point.Y = other.GetY(this.intercept);
                    intersectionFound = true;
                }
                else if (other.isVertical)
                {
                    point.X = other.Intercept;
                    point.Y = this.GetY(other.Intercept);
                    intersectionFound = true;
                }
                else
                {
                    // Solves m1·x + b1 = m2·x + b2. For y = 2x and y = -x + 3, x = 3/3 = 1 and y =
                    // 2.
                    point.X = (other.Intercept - this.intercept) / (this.slope - other.Slope);
                    point.Y = this.slope * point.X + this.intercept;
                    intersectionFound = true;
                }
            }

            return point;
        }

        public Point3D[] IntersectCircle(Point3D center, double radius)
        {
            return IntersectCircleWithTolerance(center, radius, 0);
        }
        public Point3D[] IntersectCircleWithTolerance(Point3D center, double radius, double epsilon)
        {
            double x2 = 0;
            double x1 = 0;
            double offset, qa, qb, qc, discriminant;
            Point3D first = new Point3D();
            Point3D second = new Point3D();

            if (isVertical)
            {
                // For a vertical line, a negative value under the root yields NaN, meaning no
                // crossing. A tangent gives offset 0 and two equal points.
                offset = Math.Sqrt(radius * radius - (this.intercept - center.X) * (this.intercept - center.X));

                if (!double.IsNaN(offset))
                {
                    first = new Point3D(this.intercept, center.Y + offset, center.Z);
                    second = new Point3D(this.intercept, center.Y - offset, center.Z);
                }
                else
                {
                    return new Point3D[0];
                }
            }
            else
            {
                // Substituting y = m·x + b into (x-cx)² + (y-cy)² = r² gives this quadratic in x.
                // Because qa ≥ 1, x1 is never greater than x2.
                qa = 1 + this.slope * this.slope;
                qb = 2 * (this.slope * (this.intercept - center.Y) - center.X);
                qc = center.X * center.X + (this.intercept - center.Y) * (this.intercept - center.Y) - radius * radius;

                discriminant = qb * qb - 4 * qa * qc;
                if (discriminant < 0)
                {
                    // A slightly negative discriminant within epsilon is treated as a tangent.
                    // With epsilon 0, as passed by IntersectCircle, any negative value returns an
                    // empty array.
                    if (Math.Abs(discriminant) < epsilon)
                        discriminant = 0;
                    else
                        return new Point3D[0];
                }

                if (discriminant == 0)
                {
                    // The tangent point gets Z 0, while the two-point results take center.Z.
                    x2 = -qb / (2 * qa);

                    Point3D point = new Point3D(x2, GetY(x2), 0);
                    Point3D[] single = new Point3D[1];
                    single[0] = point;
                    return single;
                }
                else
                {
                    // Example: y = 0 and the unit circle at the origin give qa = 1, qb = 0, qc =
                    // -1 and discriminant 4, so x = -1 and 1.
                    x1 = ((-qb - Math.Sqrt(discriminant)) / (2 * qa));
                    x2 = ((-qb + Math.Sqrt(discriminant)) / (2 * qa));

                    first = new Point3D(x1, GetY(x1), center.Z);
                    second = new Point3D(x2, GetY(x2), center.Z);
                }
            }

            Point3D[] result = new Point3D[2];

            result[0] = first;
            result[1] = second;

            return result;
        }

        public Point3D ProjectPoint(Point3D point)
        {
                // The foot of the perpendicular through the point is the closest point on this
                // line. NoIntersection is updated as a side effect.
                return Intersect(PerpendicularThrough(point));
        }
        public Point3D ProjectXY(double x, double y)
        {
                return Intersect(PerpendicularThroughXY(x, y));
        }

        public Line2 PerpendicularThrough(Point3D point)
        {
            return PerpendicularThroughXY(point.X, point.Y);
        }
        public Line2 PerpendicularThroughXY(double x, double y)
        {
            Line2 perpendicular = new Line2();
            if (isVertical)
            {
                perpendicular.IsHorizontal = true;
                perpendicular.Intercept = y;
            }
            else if (isHorizontal)
            {
                perpendicular.IsVertical = true;
                perpendicular.Intercept = x;
            }
            else
            {
                // A nonzero slope only ever sets IsHorizontal to false, which does not clear the
                // vertical flag inherited from the constructor, so the flag is cleared explicitly.
                perpendicular.Slope = -1 / this.slope;
                perpendicular.Intercept = y - perpendicular.Slope * x;
                perpendicular.IsVertical = false;
                perpendicular.isHorizontal = false;
            }
            return perpendicular;
        }

        public static Point3D[] IntersectLineCircle(Point3D start, Point3D end, Point3D center, double radius)
        {
            // Builds the line through start and end. If their x values match within tolerance, the
            // vertical branch of the circle test is used.
            Line2 line = new Line2(start, end);
            return line.IntersectCircle(center, radius);
        }
    }
}
