using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;

namespace Geometry
{
    /// <summary>
    /// A straight 2-D segment between two points, and the base of CircularArc, which overrides the
    /// virtual members for a circular arc. Angles are in degrees, from 0 to 360, measured
    /// counterclockwise from the positive X axis. Edge is the same segment in the copy of the
    /// path code that ArcSegment belongs to.
    /// </summary>
    public class PathSegment
    {
        /// <summary>Distance below which a point counts as lying on the segment.</summary>
        public const double DefaultTolerance = 0.001;

        protected Point start;
        protected Point end;
        protected Point center;
        protected bool clockwise;
        protected double sweepAngle;
        protected double arcLength;
        protected Rect bounds = Rect.Empty;
        protected double length;
        protected double tolerance = DefaultTolerance;
        protected Point midPoint;
        private int index = -1;

        public PathSegment(Point start, Point end)
        {
            this.start = start;
            this.end = end;
            MeasureLine();
        }

        public PathSegment(Point start, Point end, int index)
            : this(start, end)
        {
            this.index = index;
        }

        #region Shape

        public virtual bool IsCurved()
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

        public bool IsArc()
        {
            return IsCurved();
        }

        /// <summary>True for a segment whose length is within the tolerance.</summary>
        public virtual bool IsDegenerate()
        {
            return length <= tolerance;
        }

        /// <summary>
        /// True when the point lies on the segment's continuation: on the line through a straight
        /// segment, or on the circle of an arc.
        /// </summary>
        public bool ExtendsTo(Point point)
        {
            if (IsCurved())
                return Math.Abs((point - center).Length - Radius()) <= tolerance;
            return LineContains(point);
        }

        /// <summary>
        /// How far the middle of an arc lies from the middle of its chord; 0 for a straight
        /// segment.
        /// </summary>
        public double ChordHeight()
        {
            return (midPoint - new Point((start.X + end.X) / 2, (start.Y + end.Y) / 2)).Length;
        }

        internal Point StartPosition()
        {
            return start;
        }

        internal Point EndPosition()
        {
            return end;
        }

        /// <summary>Scales the segment's points about the origin by the factor.</summary>
        public void Scale(double factor)
        {
            start = new Point(start.X * factor, start.Y * factor);
            end = new Point(end.X * factor, end.Y * factor);
            center = new Point(center.X * factor, center.Y * factor);
            ComputeArc();
        }

        public bool IsCircle()
        {
            return IsCurved() && IsFullCircle();
        }

        /// <summary>
        /// Recomputes length, middle point and bounds from the end points. CircularArc does the
        /// same for its arc.
        /// </summary>
        protected virtual void ComputeArc()
        {
            MeasureLine();
        }

        private void MeasureLine()
        {
            bounds = Rect.Empty;
            center = new Point((start.X + end.X) / 2, (start.Y + end.Y) / 2);
            midPoint = center;
            sweepAngle = 0;
            arcLength = (end - start).Length;
            length = arcLength;
        }

        #endregion

        #region Points

        public Point Start()
        {
            return start;
        }

        public Point End()
        {
            return end;
        }

        public Point GetStart()
        {
            return start;
        }

        public Point GetEnd()
        {
            return end;
        }

        public Point StartPoint()
        {
            return start;
        }

        public Point EndPoint()
        {
            return end;
        }

        public Point Center()
        {
            return center;
        }

        public Point Middle()
        {
            return midPoint;
        }

        public void SetStart(Point point)
        {
            start = point;
            ComputeArc();
        }

        public void SetEnd(Point point)
        {
            end = point;
            ComputeArc();
        }

        public bool IsStartPoint(Point point)
        {
            return (point - start).Length <= tolerance;
        }

        public bool IsEndPoint(Point point)
        {
            return (point - end).Length <= tolerance;
        }

        public Point GetStartPoint()
        {
            return start;
        }

        public Point GetEndPoint()
        {
            return end;
        }

        public Point GetCenter()
        {
            return center;
        }

        public Point GetMidPoint()
        {
            return midPoint;
        }

        /// <summary>The sweep of an arc in degrees; 0 for a straight segment.</summary>
        public double GetSweepAngle()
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
            return clockwise;
        }

        public double Length()
        {
            return length;
        }

        /// <summary>The straight distance between the two end points.</summary>
        public double ChordLength()
        {
            return (end - start).Length;
        }

        /// <summary>
        /// The sweep of an arc in degrees (360 for a full circle), or the direction from start to
        /// end of a straight segment.
        /// </summary>
        public double Angle()
        {
            return IsCurved() ? sweepAngle : AngleOf(start, end);
        }

        /// <summary>The direction from start to end turned by the given angle.</summary>
        public double DirectionAngle(double offset)
        {
            double angle = AngleOf(start, end) + offset;
            while (angle >= 360.0)
                angle -= 360.0;
            while (angle < 0.0)
                angle += 360.0;
            return angle;
        }

        /// <summary>The shortest distance from the point to this straight segment.</summary>
        public double DistanceTo(Point point)
        {
            Vector direction = end - start;
            double lengthSquared = direction.LengthSquared;
            if (lengthSquared == 0)
                return (point - start).Length;
            double t = Vector.Multiply(point - start, direction) / lengthSquared;
            if (t < 0)
                t = 0;
            else if (t > 1)
                t = 1;
            return (point - (start + t * direction)).Length;
        }

        public virtual Rect GetBounds()
        {
            if (bounds.IsEmpty)
                bounds = new Rect(start, end);
            return bounds;
        }

        #endregion

        #region Change

        /// <summary>Swaps start and end.</summary>
        public virtual void ReverseDirection()
        {
            Point first = start;
            start = end;
            end = first;
            bounds = Rect.Empty;
        }

        public virtual PathSegment Clone()
        {
            return new PathSegment(start, end, index);
        }

        public virtual PathSegment SplitBeforePoint(Point point)
        {
            return new PathSegment(point, end);
        }

        public virtual PathSegment SplitAfterPoint(Point point)
        {
            return new PathSegment(start, point);
        }

        public virtual PathSegment RotateAround(double angle, Point center)
        {
            Matrix matrix = new Matrix();
            matrix.RotateAt(angle, center.X, center.Y);
            return Transform(matrix);
        }

        public virtual PathSegment Transform(Matrix matrix)
        {
            return new PathSegment(matrix.Transform(start), matrix.Transform(end), index);
        }

        public virtual PathSegment[] SplitInTwo(Point point)
        {
            return new PathSegment[] { new PathSegment(start, point), new PathSegment(point, end) };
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
        public virtual bool OverlapsWith(PathSegment other)
        {
            if (other.IsCurved())
                return false;
            if (!LineContains(other.start) || !LineContains(other.end))
                return false;
            Vector direction = end - start;
            double length = direction.Length;
            if (length == 0)
                return false;
            direction /= length;
            double first = Vector.Multiply(other.start - start, direction);
            double second = Vector.Multiply(other.end - start, direction);
            double from = Math.Max(0, Math.Min(first, second));
            double to = Math.Min(length, Math.Max(first, second));
            return to - from > tolerance;
        }

        /// <summary>
        /// The points where this straight segment meets the other segment or arc.
        /// </summary>
        public virtual Point[] IntersectWith(PathSegment other)
        {
            List<Point> points = new List<Point>();
            if (other.IsCurved())
            {
                Vector direction = end - start;
                Vector fromCenter = start - other.center;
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
                    Point point = start + t * direction;
                    if (ContainsPoint(point) && other.ContainsPoint(point))
                        points.Add(point);
                }
                return points.ToArray();
            }
            Vector r = end - start;
            Vector s = other.end - other.start;
            double denominator = Vector.CrossProduct(r, s);
            if (denominator == 0)
                return points.ToArray();
            Vector q = other.start - start;
            double u = Vector.CrossProduct(q, r) / denominator;
            double v = Vector.CrossProduct(q, s) / denominator;
            Point crossing = start + v * r;
            if ((v >= 0 && v <= 1 || ContainsPoint(crossing)) && (u >= 0 && u <= 1 || other.ContainsPoint(crossing)))
                points.Add(crossing);
            return points.ToArray();
        }

        private bool LineContains(Point point)
        {
            Vector direction = end - start;
            double length = direction.Length;
            if (length == 0)
                return (point - start).Length <= tolerance;
            return Math.Abs(Vector.CrossProduct(direction, point - start)) / length <= tolerance;
        }

        #endregion

        public override string ToString()
        {
            return start.ToString() + " " + end.ToString();
        }

        protected static double AngleOf(Point from, Point to)
        {
            double angle = Math.Atan2(to.Y - from.Y, to.X - from.X) * 180.0 / Math.PI;
            if (angle < 0)
                angle += 360.0;
            return angle;
        }
    }
}
