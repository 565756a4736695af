using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;

namespace Geometry
{
    /// <summary>
    /// A straight 2-D segment between two points, and the base of ArcSegment, which overrides the
    /// virtual members for a circular arc. The fields keep the names ArcSegment reaches them by:
    /// ceq start, cer end, ces centre, cet clockwise, ceu sweep in degrees, cev and cfa length,
    /// cez cached bounds, cfb tolerance and midPoint the middle point. Angles are in degrees, from 0 to
    /// 360, measured counterclockwise from the positive X axis. PathSegment is the same segment
    /// in the copy CircularArc belongs to; the two stay apart because ArcSegment and CircularArc
    /// override the same slots under other names (IsArc/IsCurved, FlipDirection/ReverseDirection,
    /// CutBeforePoint/SplitBeforePoint ...), so one base would leave each of them half overridden.
    /// </summary>
    public class Edge
    {
        /// <summary>Distance below which a point counts as lying on the segment.</summary>
        public const double DefaultTolerance = 0.001;

        protected Point ceq;
        protected Point cer;
        protected Point ces;
        protected bool cet;
        protected double ceu;
        protected double cev;
        protected Rect cez = Rect.Empty;
        protected double cfa;
        protected double cfb = DefaultTolerance;
        protected Point midPoint;
        private int index = -1;

        public Edge(Point start, Point end)
        {
            ceq = start;
            cer = end;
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
            ceq = new Point(ceq.X * factor, ceq.Y * factor);
            cer = new Point(cer.X * factor, cer.Y * factor);
            ces = new Point(ces.X * factor, ces.Y * factor);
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
            cez = Rect.Empty;
            ces = new Point((ceq.X + cer.X) / 2, (ceq.Y + cer.Y) / 2);
            midPoint = ces;
            ceu = 0;
            cev = (cer - ceq).Length;
            cfa = cev;
        }

        #endregion

        #region Points

        public Point Start()
        {
            return ceq;
        }

        public Point End()
        {
            return cer;
        }

        public Point GetStart()
        {
            return ceq;
        }

        public Point GetEnd()
        {
            return cer;
        }

        public Point StartPoint()
        {
            return ceq;
        }

        public Point EndPoint()
        {
            return cer;
        }

        public Point Center()
        {
            return ces;
        }

        public Point MidPoint()
        {
            return midPoint;
        }

        public Point GetStartPoint()
        {
            return ceq;
        }

        public Point GetEndPoint()
        {
            return cer;
        }

        public void SetStart(Point point)
        {
            ceq = point;
            RecalculateArc();
        }

        public void SetEnd(Point point)
        {
            cer = point;
            RecalculateArc();
        }

        public bool IsStartPoint(Point point)
        {
            return (point - ceq).Length <= cfb;
        }

        public bool IsEndPoint(Point point)
        {
            return (point - cer).Length <= cfb;
        }

        internal Point StartVertex()
        {
            return ceq;
        }

        internal Point EndVertex()
        {
            return cer;
        }

        internal Point GetCenter()
        {
            return ces;
        }

        internal Point GetMidPoint()
        {
            return midPoint;
        }

        /// <summary>The sweep of an arc in degrees; 0 for a straight segment.</summary>
        internal double SweepAngle()
        {
            return ceu;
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
            return cet;
        }

        public double Length()
        {
            return cfa;
        }

        public double GetLength()
        {
            return Length();
        }

        /// <summary>The straight distance between the two end points.</summary>
        public double ChordLength()
        {
            return (cer - ceq).Length;
        }

        /// <summary>
        /// The sweep of an arc in degrees (360 for a full circle), or the direction from start to
        /// end of a straight segment.
        /// </summary>
        public double Angle()
        {
            return IsArc() ? ceu : AngleOf(ceq, cer);
        }

        /// <summary>The direction from start to end turned by the given angle.</summary>
        public double DirectionAngle(double offset)
        {
            double angle = AngleOf(ceq, cer) + offset;
            while (angle >= 360.0)
                angle -= 360.0;
            while (angle < 0.0)
                angle += 360.0;
            return angle;
        }

        /// <summary>The shortest distance from the point to this straight segment.</summary>
        public double DistanceTo(Point point)
        {
            Vector direction = cer - ceq;
            double lengthSquared = direction.LengthSquared;
            if (lengthSquared == 0)
                return (point - ceq).Length;
            double t = Vector.Multiply(point - ceq, direction) / lengthSquared;
            if (t < 0)
                t = 0;
            else if (t > 1)
                t = 1;
            return (point - (ceq + t * direction)).Length;
        }

        public virtual Rect GetBounds()
        {
            if (cez.IsEmpty)
                cez = new Rect(ceq, cer);
            return cez;
        }

        #endregion

        #region Change

        /// <summary>Swaps start and end.</summary>
        public virtual void FlipDirection()
        {
            Point first = ceq;
            ceq = cer;
            cer = first;
            cez = Rect.Empty;
        }

        public virtual Edge Clone()
        {
            return new Edge(ceq, cer, index);
        }

        public virtual Edge CutBeforePoint(Point point)
        {
            return new Edge(point, cer);
        }

        public virtual Edge CutAfterPoint(Point point)
        {
            return new Edge(ceq, point);
        }

        public virtual Edge RotateAround(double angle, Point center)
        {
            Matrix matrix = new Matrix();
            matrix.RotateAt(angle, center.X, center.Y);
            return TransformBy(matrix);
        }

        public virtual Edge TransformBy(Matrix matrix)
        {
            return new Edge(matrix.Transform(ceq), matrix.Transform(cer), index);
        }

        public virtual Edge[] SplitAtPoint(Point point)
        {
            return new Edge[] { new Edge(ceq, point), new Edge(point, cer) };
        }

        /// <summary>
        /// Splits the segment where the given length, measured along it from its start, ends; on
        /// an arc the start is turned about the centre by that much of the sweep.
        /// </summary>
        public Edge[] SplitByLength(double length)
        {
            if (!IsArc())
                return SplitAtPoint(ceq + (cer - ceq) * (length / cfa));
            double angle = length / Radius() * 180.0 / Math.PI;
            Matrix matrix = new Matrix();
            matrix.RotateAt(IsClockwise() ? -angle : angle, ces.X, ces.Y);
            return SplitAtPoint(matrix.Transform(ceq));
        }

        #endregion

        #region Tests

        /// <summary>True when the point lies on the segment, within the tolerance.</summary>
        public virtual bool ContainsPoint(Point point)
        {
            return DistanceTo(point) <= cfb;
        }

        /// <summary>
        /// True when the other straight segment lies on the same line as this one and the two
        /// share a stretch longer than the tolerance. An arc never overlaps a straight segment.
        /// </summary>
        public virtual bool OverlapsSegment(Edge other)
        {
            if (other.IsArc())
                return false;
            if (!LineContains(other.ceq) || !LineContains(other.cer))
                return false;
            Vector direction = cer - ceq;
            double length = direction.Length;
            if (length == 0)
                return false;
            direction /= length;
            double first = Vector.Multiply(other.ceq - ceq, direction);
            double second = Vector.Multiply(other.cer - ceq, direction);
            double from = Math.Max(0, Math.Min(first, second));
            double to = Math.Min(length, Math.Max(first, second));
            return to - from > cfb;
        }

        /// <summary>
        /// The points where this straight segment meets the other segment or arc.
        /// </summary>
        public virtual Point[] IntersectWith(Edge other)
        {
            List<Point> points = new List<Point>();
            if (other.IsArc())
            {
                Vector direction = cer - ceq;
                Vector fromCenter = ceq - other.ces;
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
                    Point point = ceq + t * direction;
                    if (ContainsPoint(point) && other.ContainsPoint(point))
                        points.Add(point);
                }
                return points.ToArray();
            }
            Vector r = cer - ceq;
            Vector s = other.cer - other.ceq;
            double denominator = Vector.CrossProduct(r, s);
            if (denominator == 0)
                return points.ToArray();
            Vector q = other.ceq - ceq;
            double u = Vector.CrossProduct(q, r) / denominator;
            double v = Vector.CrossProduct(q, s) / denominator;
            Point crossing = ceq + v * r;
            if ((v >= 0 && v <= 1 || ContainsPoint(crossing)) && (u >= 0 && u <= 1 || other.ContainsPoint(crossing)))
                points.Add(crossing);
            return points.ToArray();
        }

        private bool LineContains(Point point)
        {
            Vector direction = cer - ceq;
            double length = direction.Length;
            if (length == 0)
                return (point - ceq).Length <= cfb;
            return Math.Abs(Vector.CrossProduct(direction, point - ceq)) / length <= cfb;
        }

        #endregion

        public override string ToString()
        {
            return ceq.ToString() + " " + cer.ToString();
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
