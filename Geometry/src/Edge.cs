using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;

namespace Geometry
{
    /// <summary>
    /// A straight 2-D segment between two points, and the base of ArcSegment, which overrides the
    /// virtual members for a circular arc. Its fields are startPoint, endPoint, centerPoint, isClockwise,
    /// sweepAngle (in degrees), measuredLength and segmentLength, cachedBounds, tolerance and midPoint,
    /// the middle point. Angles are in degrees, from 0 to
    /// 360, measured counterclockwise from the positive X axis. PathSegment is the same segment
    /// in the copy CircularArc belongs to; the two stay apart because ArcSegment and CircularArc
    /// override the same slots under other names (IsArc/IsCurved, FlipDirection/ReverseDirection,
    /// CutBeforePoint/SplitBeforePoint ...), so one base would leave each of them half overridden.
    /// </summary>
    public class Edge
    {
        /// <summary>Distance below which a point counts as lying on the segment.</summary>
        public const double DefaultTolerance = 0.001;

        protected Point startPoint;
        protected Point endPoint;
        protected Point centerPoint;
        protected bool isClockwise;
        protected double sweepAngle;
        protected double measuredLength;
        protected Rect cachedBounds = Rect.Empty;
        protected double segmentLength;
        protected double tolerance = DefaultTolerance;
        protected Point midPoint;
        private int index = -1;

        public Edge(Point start, Point end)
        {
            startPoint = start;
            endPoint = end;
            MeasureLine();
        }

        public Edge(Point start, Point end, int index)
            : this(start, end)
        {
            this.index = index;
        }

        #region Shape

        public virtual bool IsArc()
        {
            return false;
        }

        public virtual double Radius()
        {
            return 0;
        }

        public virtual bool IsFullCircle()
        {
            return false;
        }

        public virtual bool IsReversed()
        {
            return false;
        }

        /// <summary>Scales the segment's points about the origin by the factor.</summary>
        public void Scale(double factor)
        {
            startPoint = new Point(startPoint.X * factor, startPoint.Y * factor);
            endPoint = new Point(endPoint.X * factor, endPoint.Y * factor);
            centerPoint = new Point(centerPoint.X * factor, centerPoint.Y * factor);
            RecalculateArc();
        }

        public bool IsCircle()
        {
            return IsArc() && IsFullCircle();
        }

        /// <summary>
        /// Recomputes length, middle point and bounds from the end points. ArcSegment does the
        /// same for its arc.
        /// </summary>
        protected virtual void RecalculateArc()
        {
            MeasureLine();
        }

        private void MeasureLine()
        {
            cachedBounds = Rect.Empty;
            centerPoint = new Point((startPoint.X + endPoint.X) / 2, (startPoint.Y + endPoint.Y) / 2);
            midPoint = centerPoint;
            sweepAngle = 0;
            measuredLength = (endPoint - startPoint).Length;
            segmentLength = measuredLength;
        }

        #endregion

        #region Points

        public Point Start()
        {
            return startPoint;
        }

        public Point End()
        {
            return endPoint;
        }

        public Point GetStart()
        {
            return startPoint;
        }

        public Point GetEnd()
        {
            return endPoint;
        }

        public Point StartPoint()
        {
            return startPoint;
        }

        public Point EndPoint()
        {
            return endPoint;
        }

        public Point Center()
        {
            return centerPoint;
        }

        public Point MidPoint()
        {
            return midPoint;
        }

        public Point GetStartPoint()
        {
            return startPoint;
        }

        public Point GetEndPoint()
        {
            return endPoint;
        }

        public void SetStart(Point point)
        {
            startPoint = point;
            RecalculateArc();
        }

        public void SetEnd(Point point)
        {
            endPoint = point;
            RecalculateArc();
        }

        public bool IsStartPoint(Point point)
        {
            return (point - startPoint).Length <= tolerance;
        }

        public bool IsEndPoint(Point point)
        {
            return (point - endPoint).Length <= tolerance;
        }

        internal Point StartVertex()
        {
            return startPoint;
        }

        internal Point EndVertex()
        {
            return endPoint;
        }

        internal Point GetCenter()
        {
            return centerPoint;
        }

        internal Point GetMidPoint()
        {
            return midPoint;
        }

        /// <summary>The sweep of an arc in degrees; 0 for a straight segment.</summary>
        internal double SweepAngle()
        {
            return sweepAngle;
        }

        #endregion

        #region Measures

        public int Index()
        {
            return index;
        }

        public void SetIndex(int value)
        {
            index = value;
        }

        public bool HasIndex()
        {
            return index >= 0;
        }

        public bool IsClockwise()
        {
            return isClockwise;
        }

        public double Length()
        {
            return segmentLength;
        }

        public double GetLength()
        {
            return Length();
        }

        /// <summary>The straight distance between the two end points.</summary>
        public double ChordLength()
        {
            return (endPoint - startPoint).Length;
        }

        /// <summary>
        /// The sweep of an arc in degrees (360 for a full circle), or the direction from start to
        /// end of a straight segment.
        /// </summary>
        public double Angle()
        {
            return IsArc() ? sweepAngle : AngleOf(startPoint, endPoint);
        }

        /// <summary>The direction from start to end turned by the given angle.</summary>
        public double DirectionAngle(double offset)
        {
            double angle = AngleOf(startPoint, endPoint) + offset;
            while (angle >= 360.0)
                angle -= 360.0;
            while (angle < 0.0)
                angle += 360.0;
            return angle;
        }

        /// <summary>The shortest distance from the point to this straight segment.</summary>
        public double DistanceTo(Point point)
        {
            Vector direction = endPoint - startPoint;
            double lengthSquared = direction.LengthSquared;
            if (lengthSquared == 0)
                return (point - startPoint).Length;
            double t = Vector.Multiply(point - startPoint, direction) / lengthSquared;
            if (t < 0)
                t = 0;
            else if (t > 1)
                t = 1;
            return (point - (startPoint + t * direction)).Length;
        }

        public virtual Rect GetBounds()
        {
            if (cachedBounds.IsEmpty)
                cachedBounds = new Rect(startPoint, endPoint);
            return cachedBounds;
        }

        #endregion

        #region Change

        /// <summary>Swaps start and end.</summary>
        public virtual void FlipDirection()
        {
            Point first = startPoint;
            startPoint = endPoint;
            endPoint = first;
            cachedBounds = Rect.Empty;
        }

        public virtual Edge Clone()
        {
            return new Edge(startPoint, endPoint, index);
        }

        public virtual Edge CutBeforePoint(Point point)
        {
            return new Edge(point, endPoint);
        }

        public virtual Edge CutAfterPoint(Point point)
        {
            return new Edge(startPoint, point);
        }

        public virtual Edge RotateAround(double angle, Point center)
        {
            Matrix matrix = new Matrix();
            matrix.RotateAt(angle, center.X, center.Y);
            return TransformBy(matrix);
        }

        public virtual Edge TransformBy(Matrix matrix)
        {
            return new Edge(matrix.Transform(startPoint), matrix.Transform(endPoint), index);
        }

        public virtual Edge[] SplitAtPoint(Point point)
        {
            return new Edge[] { new Edge(startPoint, point), new Edge(point, endPoint) };
        }

        /// <summary>
        /// Splits the segment where the given length, measured along it from its start, ends; on
        /// an arc the start is turned about the centre by that much of the sweep.
        /// </summary>
        public Edge[] SplitByLength(double length)
        {
            if (!IsArc())
                return SplitAtPoint(startPoint + (endPoint - startPoint) * (length / segmentLength));
            double angle = length / Radius() * 180.0 / Math.PI;
            Matrix matrix = new Matrix();
            matrix.RotateAt(IsClockwise() ? -angle : angle, centerPoint.X, centerPoint.Y);
            return SplitAtPoint(matrix.Transform(startPoint));
        }

        #endregion

        #region Tests

        /// <summary>True when the point lies on the segment, within the tolerance.</summary>
        public virtual bool ContainsPoint(Point point)
        {
            return DistanceTo(point) <= tolerance;
        }

        /// <summary>
        /// True when the other straight segment lies on the same line as this one and the two
        /// share a stretch longer than the tolerance. An arc never overlaps a straight segment.
        /// </summary>
        public virtual bool OverlapsSegment(Edge other)
        {
            if (other.IsArc())
                return false;
            if (!LineContains(other.startPoint) || !LineContains(other.endPoint))
                return false;
            Vector direction = endPoint - startPoint;
            double length = direction.Length;
            if (length == 0)
                return false;
            direction /= length;
            double first = Vector.Multiply(other.startPoint - startPoint, direction);
            double second = Vector.Multiply(other.endPoint - startPoint, direction);
            double from = Math.Max(0, Math.Min(first, second));
            double to = Math.Min(length, Math.Max(first, second));
            return to - from > tolerance;
        }

        /// <summary>
        /// The points where this straight segment meets the other segment or arc.
        /// </summary>
        public virtual Point[] IntersectWith(Edge other)
        {
            List<Point> points = new List<Point>();
            if (other.IsArc())
            {
                Vector direction = endPoint - startPoint;
                Vector fromCenter = startPoint - other.centerPoint;
                double radius = other.Radius();
                double a = direction.LengthSquared;
                double b = 2 * Vector.Multiply(fromCenter, direction);
                double c = fromCenter.LengthSquared - radius * radius;
                double discriminant = b * b - 4 * a * c;
                if (a == 0 || discriminant < 0)
                    return points.ToArray();
                double root = Math.Sqrt(discriminant);
                foreach (double t in discriminant == 0 ? new double[] { -b / (2 * a) } : new double[] { (-b - root) / (2 * a), (-b + root) / (2 * a) })
                {
                    Point point = startPoint + t * direction;
                    if (ContainsPoint(point) && other.ContainsPoint(point))
                        points.Add(point);
                }
                return points.ToArray();
            }
            Vector r = endPoint - startPoint;
            Vector s = other.endPoint - other.startPoint;
            double denominator = Vector.CrossProduct(r, s);
            if (denominator == 0)
                return points.ToArray();
            Vector q = other.startPoint - startPoint;
            double u = Vector.CrossProduct(q, r) / denominator;
            double v = Vector.CrossProduct(q, s) / denominator;
            Point crossing = startPoint + v * r;
            if ((v >= 0 && v <= 1 || ContainsPoint(crossing)) && (u >= 0 && u <= 1 || other.ContainsPoint(crossing)))
                points.Add(crossing);
            return points.ToArray();
        }

        private bool LineContains(Point point)
        {
            Vector direction = endPoint - startPoint;
            double length = direction.Length;
            if (length == 0)
                return (point - startPoint).Length <= tolerance;
            return Math.Abs(Vector.CrossProduct(direction, point - startPoint)) / length <= tolerance;
        }

        #endregion

        public override string ToString()
        {
            return startPoint.ToString() + " " + endPoint.ToString();
        }

        protected static double AngleOf(Point from, Point to)
        {
            double angle = Math.Atan2(to.Y - from.Y, to.X - from.X) * 180.0 / Math.PI;
            if (angle < 0)
                angle += 360.0;
            return angle;
        }

        /// <summary>Ends the process at once. The two ints are ignored.</summary>
        internal static void Terminate(int key1, int key2)
        {
            Process.GetCurrentProcess().Kill();
        }

        /// <summary>A left-handed perspective projection. The two trailing ints are ignored.</summary>
        internal static SlimDX.Matrix CreatePerspective(float fieldOfView, float aspect, float near, float far, int key1, int key2)
        {
            return SlimDX.Matrix.PerspectiveFovLH(fieldOfView, aspect, near, far);
        }
    }
}
