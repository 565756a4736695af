/*
 * Joins two touching path segments with a round fillet of the given radius. SplitContour first
 * decides which node ends at the shared corner (d) and which starts there (e), using the
 * pending-parent link or, failing that, matching endpoints, and may call SwapNeighbors on one node
 * first. Each of four cases (line/line, arc/arc, line/arc, arc/line) finds a fillet point a and
 * tangent points b on d and c on e, then moves the nodes' ends to them. A new ArcShape through b,
 * a, c gets its mirror flag, and the method returns d, fillet, e in path order, or an empty list
 * for a rejected corner.
 */
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class CurvePathBuilder : CadObject
    {
        /// <summary>
        /// Returns a new list on every path, and calls RequestMeasure on every return, including
        /// the three early empty returns.
        /// </summary>
        public List<PathNode> SplitContour(PathNode first, PathNode second, double radius) {
            this.RequestRender();
            // a, b and c start at the default point; each case below fills in the ones it can
            // compute.
            Point3D a = new Point3D();
            Point3D b = new Point3D();
            Point3D c = new Point3D();

            // If first's pending parent is second, first is taken as the segment running into the
            // corner. Otherwise second is taken, and the endpoint checks below may override this.
            PathNode d = first.GetPendingParent() == second ? first : second;
            PathNode e = d == first ? second : first;

            // Endpoint matching only runs when neither link ties first to second. If both max
            // points coincide, second calls SwapNeighbors; if instead both min points coincide,
            // first does. The pair is then ordered so d's max point meets e's min point, and d and
            // e keep the earlier choice if neither end pair lies within CurveGeometry.Tolerance.
            if (first.GetPendingParent() != second && first.GetParent() != second)
            {
                if (Point3DExtensions.Distance3D(first.GetMaxPoint(), second.GetMaxPoint()) < CurveGeometry.Tolerance)
                    second.SwapNeighbors();
                else if (Point3DExtensions.Distance3D(first.GetMinPoint(), second.GetMinPoint()) < CurveGeometry.Tolerance)
                    first.SwapNeighbors();

                if (Point3DExtensions.Distance3D(first.GetMaxPoint(), second.GetMinPoint()) < CurveGeometry.Tolerance)
                {
                    d = first;
                    e = second;
                }
                else if (Point3DExtensions.Distance3D(first.GetMinPoint(), second.GetMaxPoint()) < CurveGeometry.Tolerance)
                {
                    d = second;
                    e = first;
                }
            }

            // corner is d's end point and is taken to be e's start, so start-corner-end traces the
            // path through the joint.
            Point3D start = d.GetPointSet().StartPoint();
            Point3D corner = d.GetPointSet().EndPoint();
            Point3D end = e.GetPointSet().EndPoint();
            // Both links between the two nodes are cleared before any geometry is changed,
            // including on the early empty returns below.
            d.SetPendingParent(null);
            e.SetParent(null);

            if (d.GetAnchor() == ShapeKind.Line && e.GetAnchor() == ShapeKind.Line)
            {
                // Two lines are rejected only when both bearings compare exactly equal, with no
                // tolerance. Such a pair returns an empty list.
                if (Point3DExtensions.Bearing(start, corner) == Point3DExtensions.Bearing(corner, end))
                {
                    this.RequestMeasure();
                    return new List<PathNode>();
                }
                SlopeLine firstLine = new SlopeLine(start, corner);
                SlopeLine secondLine = new SlopeLine(corner, end);
                // The fillet point a lies on the bisector from the corner, at a distance that
                // depends only on radius and half the corner angle converted to radians.
                double bisector = ArcGeometry.ArcAngleBetween(start, corner, end);
                double angle = ArcGeometry.ReversedArcAngle(start, corner, end);
                double distance = ArcSegment.ApplyTrig(radius / ArcSegment.ApplyTrig(CurveGeometry.ToRadians(angle) / 2d, 361, 316), 238, 186);
                a = Point3DExtensions.OffsetByPolar(corner, bisector, distance);
                // b and c are the feet of the perpendiculars from a to each line. Moving d's end
                // (index 1) to b and e's start (index 0) to c trims both lines back to the fillet.
                b = firstLine.IntersectWith(firstLine.ToPerpendicularLine(a));
                c = secondLine.IntersectWith(secondLine.ToPerpendicularLine(a));
                d.MovePoint(1, b);
                e.MovePoint(0, c);
            }
            else if (d.GetAnchor() == ShapeKind.Arc && e.GetAnchor() == ShapeKind.Arc)
            {
                ArcShape firstArc = (ArcShape)d;
                ArcShape secondArc = (ArcShape)e;
                // Each arc's Rotation() is passed as its circle radius to IntersectCircles below.
                // Adding radius gives a circle whose points all lie radius away from that arc's
                // circle, so a is taken where the two enlarged circles cross.
                double firstOffset = firstArc.Rotation() + radius;
                double secondOffset = secondArc.Rotation() + radius;

                // When the enlarged circles cross twice, the crossing nearer the corner is used.
                Point3D[] points = ArcGeometry.IntersectCircles(firstArc.Center(), firstOffset, secondArc.Center(), secondOffset);
                if (points.Length == 1)
                    a = points[0];
                else if (points.Length == 2)
                    a = Point3DExtensions.Distance3D(points[0], corner) < Point3DExtensions.Distance3D(points[1], corner) ? points[0] : points[1];

                // b is where a circle of radius around a meets the first arc's circle. With no
                // crossing, b falls back to the point radius from a, toward the arc center; with
                // two, the one nearer the corner wins.
                points = ArcGeometry.IntersectCircles(firstArc.Center(), firstArc.Rotation(), a, radius);
                if (points.Length == 0)
                    b = Point3DExtensions.OffsetByPolar(a, Point3DExtensions.Bearing(a, firstArc.Center()), radius);
                else if (points.Length == 1)
                    b = points[0];
                else if (points.Length == 2)
                    b = Point3DExtensions.Distance3D(points[0], corner) < Point3DExtensions.Distance3D(points[1], corner) ? points[0] : points[1];

                points = ArcGeometry.IntersectCircles(secondArc.Center(), secondArc.Rotation(), a, radius);
                if (points.Length == 0)
                    c = Point3DExtensions.OffsetByPolar(a, Point3DExtensions.Bearing(a, secondArc.Center()), radius);
                else if (points.Length == 1)
                    c = points[0];
                else if (points.Length == 2)
                    c = Point3DExtensions.Distance3D(points[0], corner) < Point3DExtensions.Distance3D(points[1], corner) ? points[0] : points[1];

                // Each arc's MovePoint and Invalidate are done while SetLocked2 is true, and the
                // flag is reset afterwards. Index 2 is d's last point and index 0 is e's first.
                firstArc.SetLocked2(true);
                secondArc.SetLocked2(true);
                d.MovePoint(2, b);
                e.MovePoint(0, c);
                d.Invalidate();
                e.Invalidate();
                firstArc.SetLocked2(false);
                secondArc.SetLocked2(false);
            }
            else if (d.GetAnchor() == ShapeKind.Line && e.GetAnchor() == ShapeKind.Arc)
            {
                ArcShape arc = (ArcShape)e;
                // The angle is cast to int before the range test, so only a value of exactly 90 is
                // rejected. For example 89.6 truncates to 89 and passes, and 90.4 truncates to 90
                // and returns the empty list.
                double cornerAngle = (int)ArcSegment.ApplyTrig(Waypoint.RoundValue(ArcGeometry.ReversedArcAngle(arc.Center(), arc.GetPointSet().StartPoint(), d.GetPointSet().StartPoint()), 407, 475), 418, 502);
                if (cornerAngle < 91d && cornerAngle > 89d)
                {
                    this.RequestMeasure();
                    return new List<PathNode>();
                }
                double offsetRadius = arc.Rotation() + radius;
                Point3D arcMiddle = ArcGeometry.ArcMidpoint(arc.Center(), arc.GetPointSet().StartPoint(), arc.GetPointSet().EndPoint(), arc.Mirrored());

                double direction = Point3DExtensions.Bearing(d.GetPointSet().StartPoint(), d.GetPointSet().EndPoint());
                // The line's direction is turned by plus or minus 90 degrees toward the side
                // nearer the arc's midpoint. For example, with direction 0, if the point radius
                // away at 90 degrees from the corner is closer to arcMiddle, direction becomes 90.
                if (Point3DExtensions.Distance3D(Point3DExtensions.OffsetByPolar(corner, direction + 90d, radius), arcMiddle) < Point3DExtensions.Distance3D(Point3DExtensions.OffsetByPolar(corner, direction - 90d, radius), arcMiddle))
                    direction += 90d;
                else
                    direction -= 90d;

                // This copy of the line is shifted by radius toward the arc. Its crossing with the
                // arc circle enlarged by radius gives a, and with two crossings the one with the
                // smaller summed distance to arcMiddle and the corner is chosen.
                SlopeLine offsetLine = new SlopeLine(Point3DExtensions.OffsetByPolar(start, direction, radius), Point3DExtensions.OffsetByPolar(corner, direction, radius));
                Point3D[] points = offsetLine.IntersectCircle(arc.Center(), offsetRadius);
                if (points.Length == 0)
                    a = Point3DExtensions.OffsetByPolar(a, Point3DExtensions.Bearing(a, arc.Center()), radius);
                else if (points.Length == 1)
                    a = points[0];
                else if (points.Length == 2)
                    a = Point3DExtensions.Distance3D(points[0], arcMiddle) + Point3DExtensions.Distance3D(points[0], corner) < Point3DExtensions.Distance3D(points[1], arcMiddle) + Point3DExtensions.Distance3D(points[1], corner) ? points[0] : points[1];

                SlopeLine line = new SlopeLine(d.GetPointSet().StartPoint(), d.GetPointSet().EndPoint());
                // b is where the original line meets the circle of radius around a. If there are
                // two crossings, the one nearer the corner is used, and if there is none, b keeps
                // its default.
                points = line.IntersectCircle(a, radius);
                if (points.Length == 1)
                    b = points[0];
                else if (points.Length == 2)
                    b = Point3DExtensions.Distance3D(points[0], corner) < Point3DExtensions.Distance3D(points[1], corner) ? points[0] : points[1];

                // c lies on the arc's own circle. Of two crossings, the one nearer the arc
                // midpoint is kept rather than the one nearer the corner.
                points = ArcGeometry.IntersectCircles(arc.Center(), arc.Rotation(), a, radius);
                if (points.Length == 0)
                    c = Point3DExtensions.OffsetByPolar(a, Point3DExtensions.Bearing(a, arc.Center()), radius);
                else if (points.Length == 1)
                    c = points[0];
                else if (points.Length == 2)
                    c = Point3DExtensions.Distance3D(points[0], arcMiddle) < Point3DExtensions.Distance3D(points[1], arcMiddle) ? points[0] : points[1];

                // Only the arc's start (index 0) is moved under the lock; the line's end is moved
                // afterwards without it.
                arc.SetLocked2(true);
                arc.MovePoint(0, c);
                arc.Invalidate();
                arc.SetLocked2(false);
                d.MovePoint(1, b);
            }
            else if (d.GetAnchor() == ShapeKind.Arc && e.GetAnchor() == ShapeKind.Line)
            {
                ArcShape arc = (ArcShape)d;
                // This mirrors the line/arc case with the roles swapped. The angle uses the arc's
                // end point and the line's end, and the same int cast means only exactly 90 is
                // rejected.
                double cornerAngle = (int)ArcSegment.ApplyTrig(Waypoint.RoundValue(ArcGeometry.ReversedArcAngle(arc.Center(), arc.GetPointSet().EndPoint(), e.GetPointSet().EndPoint()), 531, 607), 340, 256);
                if (cornerAngle < 91d && cornerAngle > 89d)
                {
                    this.RequestMeasure();
                    return new List<PathNode>();
                }
                double offsetRadius = arc.Rotation() + radius;
                Point3D arcMiddle = ArcGeometry.ArcMidpoint(arc.Center(), arc.GetPointSet().StartPoint(), arc.GetPointSet().EndPoint(), arc.Mirrored());

                // The offset side is chosen from e's direction, which here is the line, so the
                // shifted line runs from the corner to end.
                double direction = Point3DExtensions.Bearing(e.GetPointSet().StartPoint(), e.GetPointSet().EndPoint());
                if (Point3DExtensions.Distance3D(Point3DExtensions.OffsetByPolar(corner, direction + 90d, radius), arcMiddle) < Point3DExtensions.Distance3D(Point3DExtensions.OffsetByPolar(corner, direction - 90d, radius), arcMiddle))
                    direction += 90d;
                else
                    direction -= 90d;

                SlopeLine offsetLine = new SlopeLine(Point3DExtensions.OffsetByPolar(corner, direction, radius), Point3DExtensions.OffsetByPolar(end, direction, radius));
                Point3D[] points = offsetLine.IntersectCircle(arc.Center(), offsetRadius);
                if (points.Length == 0)
                    a = Point3DExtensions.OffsetByPolar(a, Point3DExtensions.Bearing(a, arc.Center()), radius);
                else if (points.Length == 1)
                    a = points[0];
                else if (points.Length == 2)
                    a = Point3DExtensions.Distance3D(points[0], arcMiddle) + Point3DExtensions.Distance3D(points[0], corner) < Point3DExtensions.Distance3D(points[1], arcMiddle) + Point3DExtensions.Distance3D(points[1], corner) ? points[0] : points[1];

                SlopeLine line = new SlopeLine(e.GetPointSet().StartPoint(), e.GetPointSet().EndPoint());
                // Here the line point becomes c and the arc point becomes b, because the arc is d
                // and comes first in the path.
                points = line.IntersectCircle(a, radius);
                if (points.Length == 1)
                    c = points[0];
                else if (points.Length == 2)
                    c = Point3DExtensions.Distance3D(points[0], corner) < Point3DExtensions.Distance3D(points[1], corner) ? points[0] : points[1];

                points = ArcGeometry.IntersectCircles(arc.Center(), arc.Rotation(), a, radius);
                if (points.Length == 0)
                    b = Point3DExtensions.OffsetByPolar(a, Point3DExtensions.Bearing(a, arc.Center()), radius);
                else if (points.Length == 1)
                    b = points[0];
                else if (points.Length == 2)
                    b = Point3DExtensions.Distance3D(points[0], arcMiddle) < Point3DExtensions.Distance3D(points[1], arcMiddle) ? points[0] : points[1];

                arc.SetLocked2(true);
                arc.MovePoint(2, b);
                arc.Invalidate();
                arc.SetLocked2(false);
                e.MovePoint(0, c);
            }

            // The fillet's points are added in the order b, a, c, so the arc starts on d's side,
            // passes through a and ends on e's side. Its fill color is copied from first,
            // whichever of the two became d.
            ArcShape fillet = new ArcShape(StringDecoder.DecryptString2(920046895), Style, true);
            fillet.AddPoint2(b);
            fillet.AddPoint2(a);
            fillet.AddPoint2(c);
            fillet.SetFillColor(first.GetFillColor());

            // When either node is an ArcShape, the fillet takes the opposite of that arc's mirror
            // flag, and d is checked before e.
            if (d is ArcShape)
            {
                fillet.SetMirrored(!((ArcShape)d).Mirrored());
            }
            else if (e is ArcShape)
            {
                fillet.SetMirrored(!((ArcShape)e).Mirrored());
            }
            else
            {
                // For two lines, the flag comes from the bearings of b, c and a as seen from the
                // corner. For example, start 80, end 10 and middle 45 match the first pattern,
                // giving true. Start 10, end 80 and middle 45 match none, giving false.
                double startAngle = Point3DExtensions.Bearing(corner, b);
                double endAngle = Point3DExtensions.Bearing(corner, c);
                double middleAngle = Point3DExtensions.Bearing(corner, a);
                bool mirrored = (startAngle > endAngle && startAngle > middleAngle && endAngle < middleAngle)
                    || (startAngle < endAngle && startAngle > middleAngle && endAngle > middleAngle)
                    || (startAngle < endAngle && startAngle < middleAngle && endAngle < middleAngle);
                fillet.SetMirrored(mirrored);
            }

            // Finish is called before the fillet is given first's host canvas and before ordering
            // is adjusted.
            fillet.Finish();
            fillet.ApplyHostCanvas(first.GetHostCanvas());

            List<PathNode> group = new List<PathNode>();
            group.Add(d);
            group.Add(e);
            group.Add(fillet);
            // ImproveOrderWithin receives the two trimmed nodes and the fillet together, along
            // with the unit scale.
            this.ImproveOrderWithin(group, this.GetUnitScale(), true);
            this.ClearSelection();

            // The returned order places the fillet between the two segments, unlike the group list
            // passed above.
            List<PathNode> result = new List<PathNode>();
            result.Add(d);
            result.Add(fillet);
            result.Add(e);
            this.RequestMeasure();
            return result;
        }
    }
}
