/*
 * Rounds the corner where two joined drawing items meet: both are trimmed back and a tangent arc
 * of the given radius is inserted between them. SliceContour first settles which item comes before
 * the corner, flipping one if their ends face the wrong way. It then branches on whether each item
 * is a line or an arc to find the fillet center and the two tangent points, and moves the items'
 * ends onto those points. The new arc and the two trimmed items are clustered together and
 * returned in path order, or an empty list comes back when the corner is left as it was.
 */
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class ClusterBuilder : ModelBase
    {
        /// <summary>
        /// Returns prev, fillet and next on success. It returns an empty list, with links and any
        /// flip restored, when two lines are collinear or when the truncated line-arc turn equals
        /// 90. EndOperation runs once on either path.
        /// </summary>
        public List<DrawingItem> SliceContour(DrawingItem first, DrawingItem second, double radius)
        {
            this.GetSelectionList();
            // center and the two tangent points are set by whichever branch matches the kinds of
            // prev and next, and the fillet is built from them afterwards.
            Point3D center = default(Point3D), prevTangent = default(Point3D), nextTangent = default(Point3D);

            // Default order comes from the links: if first's Anchor is second, first comes before
            // the corner; otherwise second is taken as prev.
            DrawingItem prev = first.Anchor == second ? first : second;
            DrawingItem next = prev == first ? second : first;

            DrawingItem flipped = null;
            // When neither link joins the pair, the ends are matched by position instead.
            // Coincident MaxCorners or MinCorners mean both items run toward, or away from, the
            // same point, so one is flipped to make them head-to-tail. flipped records it so
            // LeaveUnchanged can flip it back.
            if (first.Anchor != second && first.Parent != second)
            {
                if (VectorMath.DistanceBetween(first.MaxCorner, second.MaxCorner) < Tolerances.Epsilon)
                {
                    second.Flip();
                    flipped = second;
                }
                else if (VectorMath.DistanceBetween(first.MinCorner, second.MinCorner) < Tolerances.Epsilon)
                {
                    first.Flip();
                    flipped = first;
                }

                // Whichever item's MaxCorner meets the other's MinCorner becomes prev; if neither
                // pair matches, the link-based choice above stands.
                if (VectorMath.DistanceBetween(first.MaxCorner, second.MinCorner) < Tolerances.Epsilon)
                {
                    prev = first;
                    next = second;
                }
                else if (VectorMath.DistanceBetween(first.MinCorner, second.MaxCorner) < Tolerances.Epsilon)
                {
                    prev = second;
                    next = first;
                }
            }

            // The corner used by every branch below is prev's first vertex; start is prev's other
            // end and end is next's first vertex.
            Point3D start = prev.Points.LastVertex();
            Point3D corner = prev.Points.FirstVertex();
            Point3D end = next.Points.FirstVertex();
            // Both links are cleared here; the early exits below go through LeaveUnchanged, which
            // restores them and undoes any flip.
            var prevAnchor = prev.Anchor;
            var nextParent = next.Parent;
            prev.Anchor = null;
            next.Parent = null;
            List<DrawingItem> LeaveUnchanged()
            {
                prev.Anchor = prevAnchor;
                next.Parent = nextParent;
                if (flipped != null) flipped.Flip();
                this.EndOperation();
                return new List<DrawingItem>();
            }

            // Line-line: the center lies on the corner's bisector, at the distance that puts it
            // radius away from both lines.
            if (prev.Transform == ElementKind.Line && next.Transform == ElementKind.Line)
            {
                // Direction angles equal within Tolerances.Epsilon mean the lines are collinear,
                // so no corner is filleted.
                if (System.Math.Abs(VectorMath.BearingTo(start, corner) - VectorMath.BearingTo(corner, end)) < Tolerances.Epsilon)
                {
                    return LeaveUnchanged();
                }
                Line2 prevLine = new Line2(start, corner);
                Line2 nextLine = new Line2(corner, end);
                double midAngle = GeometryUtils.ArcMidAngle(start, corner, end);
                double angleDelta = GeometryUtils.ArcAngleDelta(start, corner, end);
                // The distance from the corner is radius over the sine of half of angleDelta, so a
                // sharper corner pushes the center farther out; a 60 delta with radius 2 gives 2 /
                // sin 30 = 4.
                double centerDistance = DrillToolpath2.GetAbsolute(radius / Sine.EvaluateRadians(Tolerances.DegreesToRadians(angleDelta) / 2d, 130, 227), 921, 900);
                center = VectorMath.OffsetByAngle(corner, midAngle, centerDistance);
                // Each tangent point is the foot of the perpendicular from the center onto its
                // line, where the fillet touches that line.
                prevTangent = prevLine.IntersectWith(prevLine.PerpendicularThrough(center));
                nextTangent = nextLine.IntersectWith(nextLine.PerpendicularThrough(center));
                // Moving prev's point 1 and next's point 0 onto the tangent points trims both
                // lines back from the corner.
                prev.MovePoint(1, prevTangent);
                next.MovePoint(0, nextTangent);
            }
            else if (prev.Transform == ElementKind.Arc && next.Transform == ElementKind.Arc)
            {
                ArcItem prevArc = (ArcItem)prev;
                ArcItem nextArc = (ArcItem)next;
                // Angle serves here as each arc's radius. Growing it by the fillet radius gives
                // the circle of points that lie radius away from that arc, so where the two grown
                // circles cross lies a center radius from both arcs. Of two crossings, the one
                // nearer the corner is kept.
                double prevOffset = prevArc.Angle + radius;
                double nextOffset = nextArc.Angle + radius;
                Point3D[] hits = GeometryUtils.CircleCircleIntersection(prevArc.Center, prevOffset, nextArc.Center, nextOffset);
                if (hits.Length == 1)
                    center = hits[0];
                else if (hits.Length == 2)
                    center = VectorMath.DistanceBetween(hits[0], corner) < VectorMath.DistanceBetween(hits[1], corner) ? hits[0] : hits[1];

                // The fillet touches prevArc where the two circles meet. With no crossing, the
                // tangent is placed radius from the center along the bearing toward the arc
                // center, the fillet circle's nearest point to it.
                hits = GeometryUtils.CircleCircleIntersection(prevArc.Center, prevArc.Angle, center, radius);
                if (hits.Length == 0)
                    prevTangent = VectorMath.OffsetByAngle(center, VectorMath.BearingTo(center, prevArc.Center), radius);
                else if (hits.Length == 1)
                    prevTangent = hits[0];
                else if (hits.Length == 2)
                    prevTangent = VectorMath.DistanceBetween(hits[0], corner) < VectorMath.DistanceBetween(hits[1], corner) ? hits[0] : hits[1];

                hits = GeometryUtils.CircleCircleIntersection(nextArc.Center, nextArc.Angle, center, radius);
                if (hits.Length == 0)
                    nextTangent = VectorMath.OffsetByAngle(center, VectorMath.BearingTo(center, nextArc.Center), radius);
                else if (hits.Length == 1)
                    nextTangent = hits[0];
                else if (hits.Length == 2)
                    nextTangent = VectorMath.DistanceBetween(hits[0], corner) < VectorMath.DistanceBetween(hits[1], corner) ? hits[0] : hits[1];

                // Both arcs stay Locked only while their ends move and Reset2 runs, and are
                // unlocked before the fillet is built.
                prevArc.Locked = true;
                nextArc.Locked = true;
                prev.MovePoint(2, prevTangent);
                next.MovePoint(0, nextTangent);
                prev.Reset2();
                next.Reset2();
                prevArc.Locked = false;
                nextArc.Locked = false;
            }
            else if (prev.Transform == ElementKind.Line && next.Transform == ElementKind.Arc)
            {
                ArcItem arc = (ArcItem)next;
                // The value is cast to int before the test, so only a truncated 90 skips the
                // fillet: 90.6 becomes 90 and the pair is left unchanged, while 91.2 becomes 91
                // and is filleted.
                double turn = (int)DrillToolpath2.GetAbsolute(DrawingEntry.Transform(GeometryUtils.ArcAngleDelta(arc.Center, arc.Points.LastVertex(), prev.Points.LastVertex()), 50, 12), 98, 127);
                if (turn < 91d && turn > 89d)
                {
                    return LeaveUnchanged();
                }
                // The center must be radius from the line and radius from the arc. It is sought
                // where a copy of the line, shifted radius toward the arc, meets a circle of Angle
                // plus radius around the arc center.
                double offsetRadius = arc.Angle + radius;
                Point3D arcMid = GeometryUtils.ArcMidpoint(arc.Center, arc.Points.LastVertex(), arc.Points.FirstVertex(), arc.Mirrored);
                double offsetAngle = VectorMath.BearingTo(prev.Points.LastVertex(), prev.Points.FirstVertex());
                // The side is picked by stepping radius from the corner both ways perpendicular to
                // the line. Whichever step lands nearer the arc's midpoint sets the normal to the
                // bearing plus or minus 90.
                if (VectorMath.DistanceBetween(VectorMath.OffsetByAngle(corner, offsetAngle + 90d, radius), arcMid) < VectorMath.DistanceBetween(VectorMath.OffsetByAngle(corner, offsetAngle - 90d, radius), arcMid))
                    offsetAngle += 90d;
                else
                    offsetAngle -= 90d;

                Line2 offsetLine = new Line2(VectorMath.OffsetByAngle(start, offsetAngle, radius), VectorMath.OffsetByAngle(corner, offsetAngle, radius));
                Point3D[] hits = offsetLine.IntersectCircle(arc.Center, offsetRadius);
                // With no hit, center is taken as the point on the offset line nearest the arc
                // center.
                if (hits.Length == 0)
                    center = offsetLine.IntersectWith(offsetLine.PerpendicularThrough(arc.Center));
                else if (hits.Length == 1)
                    center = hits[0];
                else if (hits.Length == 2)
                    center = VectorMath.DistanceBetween(hits[0], arcMid) + VectorMath.DistanceBetween(hits[0], corner) < VectorMath.DistanceBetween(hits[1], arcMid) + VectorMath.DistanceBetween(hits[1], corner) ? hits[0] : hits[1];

                Line2 prevLine = new Line2(prev.Points.LastVertex(), prev.Points.FirstVertex());
                // The line's tangent point is where the fillet circle meets the full line through
                // prev's vertices, keeping the crossing nearer the corner.
                hits = prevLine.IntersectCircle(center, radius);
                if (hits.Length == 1)
                    prevTangent = hits[0];
                else if (hits.Length == 2)
                    prevTangent = VectorMath.DistanceBetween(hits[0], corner) < VectorMath.DistanceBetween(hits[1], corner) ? hits[0] : hits[1];

                // On the arc side, ties are broken by nearness to the arc midpoint rather than to
                // the corner.
                hits = GeometryUtils.CircleCircleIntersection(arc.Center, arc.Angle, center, radius);
                if (hits.Length == 0)
                    nextTangent = VectorMath.OffsetByAngle(center, VectorMath.BearingTo(center, arc.Center), radius);
                else if (hits.Length == 1)
                    nextTangent = hits[0];
                else if (hits.Length == 2)
                    nextTangent = VectorMath.DistanceBetween(hits[0], arcMid) < VectorMath.DistanceBetween(hits[1], arcMid) ? hits[0] : hits[1];

                // Only the arc is rebuilt through Reset2, after its point 0 moves to the tangent
                // point; the line just has its point 1 moved.
                arc.Locked = true;
                arc.MovePoint(0, nextTangent);
                arc.Reset2();
                arc.Locked = false;
                prev.MovePoint(1, prevTangent);
            }
            else if (prev.Transform == ElementKind.Arc && next.Transform == ElementKind.Line)
            {
                ArcItem arc = (ArcItem)prev;
                // The same as the branch above, with the arc before the corner. The truncated-90
                // test repeats, the offset line runs along next from corner to end, and the arc's
                // point 2 moves instead of point 0.
                double turn = (int)DrillToolpath2.GetAbsolute(DrawingEntry.Transform(GeometryUtils.ArcAngleDelta(arc.Center, arc.Points.FirstVertex(), next.Points.FirstVertex()), 339, 365), 117, 104);
                if (turn < 91d && turn > 89d)
                {
                    return LeaveUnchanged();
                }
                double offsetRadius = arc.Angle + radius;
                Point3D arcMid = GeometryUtils.ArcMidpoint(arc.Center, arc.Points.LastVertex(), arc.Points.FirstVertex(), arc.Mirrored);
                double offsetAngle = VectorMath.BearingTo(next.Points.LastVertex(), next.Points.FirstVertex());
                if (VectorMath.DistanceBetween(VectorMath.OffsetByAngle(corner, offsetAngle + 90d, radius), arcMid) < VectorMath.DistanceBetween(VectorMath.OffsetByAngle(corner, offsetAngle - 90d, radius), arcMid))
                    offsetAngle += 90d;
                else
                    offsetAngle -= 90d;

                Line2 offsetLine = new Line2(VectorMath.OffsetByAngle(corner, offsetAngle, radius), VectorMath.OffsetByAngle(end, offsetAngle, radius));
                Point3D[] hits = offsetLine.IntersectCircle(arc.Center, offsetRadius);
                if (hits.Length == 0)
                    center = offsetLine.IntersectWith(offsetLine.PerpendicularThrough(arc.Center));
                else if (hits.Length == 1)
                    center = hits[0];
                else if (hits.Length == 2)
                    center = VectorMath.DistanceBetween(hits[0], arcMid) + VectorMath.DistanceBetween(hits[0], corner) < VectorMath.DistanceBetween(hits[1], arcMid) + VectorMath.DistanceBetween(hits[1], corner) ? hits[0] : hits[1];

                Line2 nextLine = new Line2(next.Points.LastVertex(), next.Points.FirstVertex());
                hits = nextLine.IntersectCircle(center, radius);
                if (hits.Length == 1)
                    nextTangent = hits[0];
                else if (hits.Length == 2)
                    nextTangent = VectorMath.DistanceBetween(hits[0], corner) < VectorMath.DistanceBetween(hits[1], corner) ? hits[0] : hits[1];

                hits = GeometryUtils.CircleCircleIntersection(arc.Center, arc.Angle, center, radius);
                if (hits.Length == 0)
                    prevTangent = VectorMath.OffsetByAngle(center, VectorMath.BearingTo(center, arc.Center), radius);
                else if (hits.Length == 1)
                    prevTangent = hits[0];
                else if (hits.Length == 2)
                    prevTangent = VectorMath.DistanceBetween(hits[0], arcMid) < VectorMath.DistanceBetween(hits[1], arcMid) ? hits[0] : hits[1];

                arc.Locked = true;
                arc.MovePoint(2, prevTangent);
                arc.Reset2();
                arc.Locked = false;
                next.MovePoint(0, nextTangent);
            }

            // The fillet is a new arc given three points in order: the tangent on prev, the
            // center, then the tangent on next. It takes first's color and layer.
            ArcItem fillet = new ArcItem(StringDecoder.DecryptString(1890623625), vertexBuffers, true);
            fillet.AddPoint(prevTangent);
            fillet.AddPoint(center);
            fillet.AddPoint(nextTangent);
            fillet.Color = first.Color;
            // Beside an arc, the fillet turns the opposite way to that arc's Mirrored flag. prev
            // is checked first, so in the arc-arc case prev decides.
            if (prev is ArcItem)
            {
                fillet.Mirrored = !(prev as ArcItem).Mirrored;
            }
            else if (next is ArcItem)
            {
                fillet.Mirrored = !(next as ArcItem).Mirrored;
            }
            else
            {
                // Between two lines, the turning direction is read from how the bearings from the
                // corner to each tangent point and to the center are ordered.
                double angleToPrev = VectorMath.BearingTo(corner, prevTangent);
                double angleToNext = VectorMath.BearingTo(corner, nextTangent);
                double angleToCenter = VectorMath.BearingTo(corner, center);
                if ((angleToPrev > angleToNext && angleToPrev > angleToCenter && angleToNext < angleToCenter)
                    || (angleToPrev < angleToNext && angleToPrev > angleToCenter && angleToNext > angleToCenter)
                    || (angleToPrev > angleToNext && angleToPrev > angleToCenter && angleToNext < angleToCenter)
                    || (angleToPrev < angleToNext && angleToPrev < angleToCenter && angleToNext < angleToCenter))
                    fillet.Mirrored = true;
                else
                    fillet.Mirrored = false;
            }

            fillet.Finish();
            fillet.Layer = first.Layer;
            List<DrawingItem> toCluster = new List<DrawingItem>();
            toCluster.Add(prev);
            toCluster.Add(next);
            toCluster.Add(fillet);
            // The two trimmed items and the fillet are clustered together at the current scale
            // before the selection is cleared.
            this.ClusterByThreshold(toCluster, this.GetScale(), true);
            this.DeselectAll();
            // Path order, prev then fillet then next, lets callers walk the rounded corner from
            // start to end.
            List<DrawingItem> result = new List<DrawingItem>();
            result.Add(prev);
            result.Add(fillet);
            result.Add(next);
            this.EndOperation();
            return result;
        }
    }
}
