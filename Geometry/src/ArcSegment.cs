using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{
    /// <summary>
    /// A 3-D line, arc or circle of a Polygon2 or Outline2. It is the segment ArcEdge describes,
    /// under the names the Polygon2 code calls it by (GetStartPoint(), Clockwise, SplitAtPoint
    /// into a Polygon2 ...), plus the ordinal and the Previous/Next links that code keeps on each
    /// segment. The 2-D arc of the Edge code is EdgeArc (EdgeArc.cs).
    /// </summary>
    public class ArcSegment : ArcEdge
    {
        private object tag;
        private int ordinal;

        /// <summary>The segment before this one, where the caller links them.</summary>
        public ArcSegment Previous { get; set; }

        /// <summary>The segment after this one, where the caller links them.</summary>
        public ArcSegment Next { get; set; }

        public ArcSegment()
        {
        }

        /// <summary>A straight segment.</summary>
        public ArcSegment(Point3D start, Point3D end, object tag = null)
            : base(start, end, tag)
        {
            this.tag = tag;
        }

        /// <summary>A straight segment given by coordinates.</summary>
        public ArcSegment(double startX, double startY, double startZ, double endX, double endY, double endZ, object tag)
            : this(new Point3D(startX, startY, startZ), new Point3D(endX, endY, endZ), tag)
        {
        }

        /// <summary>An arc, or a circle where start and end meet.</summary>
        public ArcSegment(Point3D start, Point3D center, Point3D end, bool clockwise, object tag = null)
            : base(start, center, end, clockwise, tag)
        {
            this.tag = tag;
        }

        /// <summary>An arc given by coordinates.</summary>
        public ArcSegment(double startX, double startY, double startZ, double centerX, double centerY, double centerZ, double endX, double endY, double endZ, bool clockwise, object tag = null)
            : base(startX, startY, startZ, centerX, centerY, centerZ, endX, endY, endZ, clockwise, tag)
        {
            this.tag = tag;
        }

        /// <summary>Takes over the geometry of a segment the ArcEdge code made.</summary>
        private ArcSegment(ArcEdge edge, object tag)
            : base(edge.StartPoint(), edge.EndPoint(), tag)
        {
            AssignCenter(edge.Center());
            IsArc = edge.IsArc;
            IsLargeArc = edge.IsLargeArc;
            IsClockwise = edge.IsClockwise;
            Radius = edge.Radius;
            SweepAngle = edge.SweepAngle;
            this.tag = tag;
        }

        public new object Tag
        {
            get { return tag; }
        }

        public object GetTag()
        {
            return tag;
        }

        public void SetTag(object value)
        {
            tag = value;
        }

        public int GetOrdinal()
        {
            return ordinal;
        }

        public void SetOrdinal(int value)
        {
            ordinal = value;
        }

        public bool Clockwise
        {
            get { return IsClockwise; }
            set { IsClockwise = value; }
        }

        public Point3D GetStartPoint()
        {
            return StartPoint();
        }

        public Point3D GetEndPoint()
        {
            return EndPoint();
        }

        public Point3D GetCenterPoint()
        {
            return Center();
        }

        /// <summary>The first point of the segment.</summary>
        internal Point3D GetFirstPoint()
        {
            return StartPoint();
        }

        /// <summary>Moves the start point; an arc's centre is fitted again.</summary>
        public void SetStartPoint(Point3D point)
        {
            StartPoint(point);
        }

        /// <summary>Moves the end point; an arc's centre is fitted again.</summary>
        public void SetEndPoint(Point3D point)
        {
            EndPoint(point);
        }

        /// <summary>Stores the start point as it is.</summary>
        public void InitStartPoint(Point3D point)
        {
            AssignStart(point);
        }

        /// <summary>Stores the end point as it is.</summary>
        public void InitEndPoint(Point3D point)
        {
            AssignEnd(point);
        }

        /// <summary>Stores the centre as it is.</summary>
        public void InitCenterPoint(Point3D point)
        {
            AssignCenter(point);
        }

        public new bool IsLine()
        {
            return !IsArc;
        }

        public double GetLength()
        {
            return Length();
        }

        /// <summary>The length with the rise in Z (ArcLength).</summary>
        public double GetAngularExtent()
        {
            return ArcLength();
        }

        public Point3D GetMidpoint()
        {
            return Bounds2();
        }

        public Rect GetBounds()
        {
            return Bounds();
        }

        public Rect GetBoundingBox()
        {
            return Bounds();
        }

        public bool IsPointInArcRange(Point3D point)
        {
            return ContainsPoint(point);
        }

        public bool IsPointInQuadrant(Point3D point)
        {
            return ContainsPoint(point);
        }

        public bool IsInsideSweep(Point3D point)
        {
            return IsWithinSweep(point);
        }

        /// <summary>True where the point lies ahead of the start in the segment's direction.</summary>
        public bool IsOnSideOf(Point3D point)
        {
            return IsAlongDirection(point);
        }

        public bool IsNearStartPoint(Point3D point)
        {
            return VectorMath.Distance(point, StartPoint()) < Tolerances.Epsilon;
        }

        public bool IsNearEndPoint(Point3D point)
        {
            return IsEndpoint(point);
        }

        /// <summary>True when the two segments differ (see ArcEdge.IsEqualTo).</summary>
        public bool MatchesSegment(ArcSegment other)
        {
            return IsEqualTo(other);
        }

        public bool ConnectsTo(ArcSegment other)
        {
            return MatchesEndpoints(other);
        }

        public bool OverlapsWith(ArcSegment other)
        {
            return IsContinuousWith(other);
        }

        public bool IsAdjacentTo(ArcSegment other)
        {
            return Intersects(other);
        }

        /// <summary>True when the two segments share a stretch (see ArcEdge.Intersects).</summary>
        public bool Overlaps(ArcSegment other)
        {
            return Intersects(other);
        }

        public Point3D[] IntersectWith(ArcSegment other)
        {
            return GetIntersections(other);
        }

        public new ArcSegment Clone()
        {
            return new ArcSegment(base.Clone(), null);
        }

        /// <summary>Splits at the point, moved onto the segment first.</summary>
        public new Polygon2 SplitAtPoint(Point3D point)
        {
            return ToPolygon(SplitByLine(point), tag);
        }

        /// <summary>Splits at the point as it is; the pieces carry no tag.</summary>
        public Polygon2 SplitOnPoint(Point3D point)
        {
            return ToPolygon(base.SplitAtPoint(point), null);
        }

        /// <summary>Splits the given length from the start.</summary>
        public Polygon2 SplitByLength(double length)
        {
            return ToPolygon(DivideByLength(length), tag);
        }

        public new Polyline3D ToPolyline()
        {
            return new Polyline3D(base.ToPolyline());
        }

        public void Read(BinaryReader reader)
        {
            ReadFrom(reader);
        }

        public void Write(BinaryWriter writer)
        {
            WriteTo(writer);
        }

        private static Polygon2 ToPolygon(Contour parts, object partTag)
        {
            Polygon2 polygon = new Polygon2();
            foreach (ArcEdge part in parts)
            {
                polygon.Add(part as ArcSegment ?? new ArcSegment(part, partTag));
            }
            return polygon;
        }

        internal static bool StringsEqual(string first, string second, int key1, int key2)
        {
            return string.Equals(first, second);
        }

        internal static bool StringContains(string text, string value, int key1, int key2)
        {
            return text.Contains(value);
        }

        /// <summary>The key pair selects the function: sine when key1 XOR key2 is 85, absolute value otherwise.</summary>
        internal static double ApplyTrig(double value, int key1, int key2)
        {
            if ((key2 ^ key1) == 85)
            {
                return Math.Sin(value);
            }
            return Math.Abs(value);
        }

        internal static double ApplyTrig(double value)
        {
            return Math.Abs(value);
        }

        internal static string JoinParts(object first, object second, object third, int key1, int key2)
        {
            return string.Concat(first, second, third);
        }
    }
}
