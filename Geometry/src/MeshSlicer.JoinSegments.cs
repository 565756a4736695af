/*
 * Joins one segment to the next when building a polygon, appending only to the caller's result. If
 * the first segment's end already meets the second's start within tolerance, a copy of the first
 * is added. Otherwise, by line/arc pairing, the first is either trimmed at an intersection with
 * the second, or kept whole and followed by a straight or arc bridge (the arc is around center).
 * The second segment is never added, and result is never cleared. The contour field supplies the
 * winding choice and the overlap checks for arc bridges.
 */
using System;
using System.Windows.Media.Media3D;
namespace Geometry {
    public partial class MeshSlicer {
        /// <summary>
        /// Each branch adds one or two segments and returns, so a call adds at most the first
        /// segment plus one bridge.
        /// </summary>
        void BuildSegments(ArcSegment first, ArcSegment second, Point3D center, double angleTolerance, bool keepDirection, Polygon2 result) {
            // Touching ends need no trimming or bridge, so a clone of the first segment is kept
            // unchanged.
            if (this.IsWithinTolerance(first.GetEndPoint(), second.GetStartPoint()))
            {
                result.Add(first.Clone());
                return;
            }
            else if (first.IsLine() && second.IsLine())
            {
                // Parallel lines give no usable intersection, so the first line is kept whole and
                // no bridge is added.
                if (this.AreParallel(first, second))
                {
                    result.Add(new ArcSegment(first.GetStartPoint(), first.GetEndPoint()));
                    return;
                }
                Point3D[] intersections = first.IntersectWith(second);
                // The band 179.5 to 180.5 below is checked on ApplyTrig of the difference between
                // the two sweep angles.
                double angleDifference = ArcSegment.ApplyTrig(first.SweepAngle - second.SweepAngle);
                if (angleDifference > 179.5 && angleDifference < 180.5)
                {
                    // In that band the first line stays whole and a straight bridge is added, even
                    // if an intersection exists.
                    result.Add(new ArcSegment(first.GetStartPoint(), first.GetEndPoint()));
                    result.Add(new ArcSegment(first.GetEndPoint(), second.GetStartPoint()));
                    return;
                }
                else if (intersections.Length > 0)
                {
                    Point3D crossing = intersections[0];
                    // Range checks tell whether the crossing lies on the finite pieces or only on
                    // their extensions.
                    bool onFirst = first.IsPointInArcRange(crossing), onSecond = second.IsPointInArcRange(crossing);
                    if (onFirst && onSecond)
                    {
                        // When the crossing lies on both lines, the first is cut back to it and
                        // the crossing becomes the shared corner.
                        result.Add(new ArcSegment(first.GetStartPoint(), crossing));
                        return;
                    }
                    else if (onFirst || onSecond)
                    {
                        // When the crossing is on only one of the lines, trimming would leave a
                        // gap or overshoot, so the line is kept and a straight bridge is added.
                        result.Add(new ArcSegment(first.GetStartPoint(), first.GetEndPoint()));
                        result.Add(new ArcSegment(first.GetEndPoint(), second.GetStartPoint()));
                        return;
                    }
                    else if (first.IsOnSideOf(crossing))
                    {
                        // The extension case is handled only when IsOnSideOf accepts the crossing
                        // for the first line.
                        double angle = Point3DExtensions.AngleAtVertex(crossing, first.GetEndPoint(), second.GetStartPoint());
                        // The arc bridge needs a small angle between the two ends as seen from the
                        // crossing, and both ends at nearly the same squared distance from center.
                        // Otherwise the first line is extended to the crossing.
                        if (ArcSegment.ApplyTrig(angle) < angleTolerance
                            && ArcSegment.ApplyTrig(Point3DExtensions.DistanceSquared(center, first.GetEndPoint()) - Point3DExtensions.DistanceSquared(center, second.GetStartPoint())) < CurveGeometry.Tolerance)
                        {
                            result.Add(new ArcSegment(first.GetStartPoint(), first.GetEndPoint()));
                            // With keepDirection true, the clockwise flag equals
                            // contour.HasSingleSegment(); with false, it is inverted. For example,
                            // a single-segment contour gives true, then false.
                            result.Add(new ArcSegment(first.GetEndPoint(), center, second.GetStartPoint(), keepDirection ? contour.HasSingleSegment() : !contour.HasSingleSegment()));
                            return;
                        }
                        result.Add(new ArcSegment(first.GetStartPoint(), crossing));
                        return;
                    }
                    else
                    {
                        // The crossing is not accepted by IsOnSideOf, so the line stays whole and
                        // a straight bridge closes the gap.
                        result.Add(new ArcSegment(first.GetStartPoint(), first.GetEndPoint()));
                        result.Add(new ArcSegment(first.GetEndPoint(), second.GetStartPoint()));
                        return;
                    }
                }
                else
                {
                    // Non-parallel lines with no intersection keep the first line and add no
                    // bridge.
                    result.Add(new ArcSegment(first.GetStartPoint(), first.GetEndPoint()));
                    return;
                }
            }
            else if (first.IsLine() && second.IsArc)
            {
                Point3D[] intersections = first.IntersectWith(second);
                if (intersections.Length > 0)
                {
                    Point3D crossing = intersections[0];
                    // With two hits, the crossing nearer the first segment's end is used. For
                    // example, with the end at (0,0,0) and hits at (5,0,0) and (1,0,0), the
                    // distances are 5 and 1, so (1,0,0) is used.
                    if (intersections.Length > 1)
                    {
                        if (Point3DExtensions.Distance3D(crossing, first.GetEndPoint()) > Point3DExtensions.Distance3D(intersections[1], first.GetEndPoint()))
                        {
                            crossing = intersections[1];
                        }
                    }
                    bool onFirst = first.IsPointInArcRange(crossing), onSecond = second.IsPointInArcRange(crossing);
                    if (onFirst && onSecond)
                    {
                        result.Add(new ArcSegment(first.GetStartPoint(), crossing));
                        return;
                    }
                    else if (onSecond && !onFirst && first.IsOnSideOf(crossing))
                    {
                        // The crossing is on the arc, and IsOnSideOf accepts it for the line, so
                        // the line is extended or cut to it.
                        result.Add(new ArcSegment(first.GetStartPoint(), crossing));
                        return;
                    }
                    else if (onFirst || onSecond)
                    {
                        result.Add(new ArcSegment(first.GetStartPoint(), first.GetEndPoint()));
                        result.Add(new ArcSegment(first.GetEndPoint(), second.GetStartPoint()));
                        return;
                    }
                    else
                    {
                        result.Add(new ArcSegment(first.GetStartPoint(), first.GetEndPoint()));
                        // Neither piece holds the crossing, so an arc around center bridges the
                        // gap. Its winding comes from keepDirection and the contour as in the
                        // line–line case.
                        ArcSegment join = new ArcSegment(first.GetEndPoint(), center, second.GetStartPoint(), keepDirection ? contour.HasSingleSegment() : !contour.HasSingleSegment());
                        // If the bridge overlaps the contour segment at either ordinal, its
                        // direction is flipped to take the other way around center.
                        if (join.Overlaps(contour[first.GetOrdinal()]) || join.Overlaps(contour[second.GetOrdinal()]))
                            join.Clockwise = !join.Clockwise;
                        // A bridge that is still a large arc is dropped, leaving the gap open
                        // rather than adding a sweep over half a circle.
                        if (!join.IsLargeArc)
                            result.Add(join);
                        return;
                    }
                }
                else
                {
                    // Without any intersection, the same arc bridge is tried as when the crossing
                    // misses both pieces.
                    result.Add(new ArcSegment(first.GetStartPoint(), first.GetEndPoint()));
                    ArcSegment join = new ArcSegment(first.GetEndPoint(), center, second.GetStartPoint(), keepDirection ? contour.HasSingleSegment() : !contour.HasSingleSegment());
                    if (join.Overlaps(contour[first.GetOrdinal()]) || join.Overlaps(contour[second.GetOrdinal()]))
                        join.Clockwise = !join.Clockwise;
                    if (!join.IsLargeArc)
                        result.Add(join);
                    return;
                }
            }
            else if (first.IsArc && second.IsLine())
            {
                Point3D[] intersections = first.IntersectWith(second);
                if (intersections.Length > 0)
                {
                    Point3D crossing = intersections[0];
                    if (intersections.Length > 1)
                    {
                        if (Point3DExtensions.Distance3D(crossing, first.GetEndPoint()) > Point3DExtensions.Distance3D(intersections[1], first.GetEndPoint()))
                        {
                            crossing = intersections[1];
                        }
                    }
                    bool onFirst = first.IsPointInArcRange(crossing), onSecond = second.IsPointInArcRange(crossing);
                    if (onFirst && onSecond)
                    {
                        // The arc is trimmed to the crossing while keeping its own center and
                        // direction.
                        result.Add(new ArcSegment(first.GetStartPoint(), first.GetCenterPoint(), crossing, first.Clockwise));
                        return;
                    }
                    else if (onFirst)
                    {
                        // The crossing is on the arc but off the line. If IsOnSideOf accepts it
                        // for the line, the whole arc is kept with a straight bridge; otherwise
                        // the arc is trimmed to the crossing.
                        if (second.IsOnSideOf(crossing))
                        {
                            result.Add(new ArcSegment(first.GetStartPoint(), first.GetCenterPoint(), first.GetEndPoint(), first.Clockwise));
                            result.Add(new ArcSegment(first.GetEndPoint(), second.GetStartPoint()));
                            return;
                        }
                        result.Add(new ArcSegment(first.GetStartPoint(), first.GetCenterPoint(), crossing, first.Clockwise));
                        return;
                    }
                    else if (onSecond)
                    {
                        // A crossing only on the line keeps the arc whole and bridges straight to
                        // the line's start.
                        result.Add(new ArcSegment(first.GetStartPoint(), first.GetCenterPoint(), first.GetEndPoint(), first.Clockwise));
                        result.Add(new ArcSegment(first.GetEndPoint(), second.GetStartPoint()));
                        return;
                    }
                    else
                    {
                        // A crossing off both pieces is bridged with an arc around center, with
                        // the same overlap flip and large-arc drop as the line–arc case.
                        result.Add(new ArcSegment(first.GetStartPoint(), first.GetCenterPoint(), first.GetEndPoint(), first.Clockwise));
                        ArcSegment join = new ArcSegment(first.GetEndPoint(), center, second.GetStartPoint(), keepDirection ? contour.HasSingleSegment() : !contour.HasSingleSegment());
                        if (join.Overlaps(contour[first.GetOrdinal()]) || join.Overlaps(contour[second.GetOrdinal()]))
                            join.Clockwise = !join.Clockwise;
                        if (!join.IsLargeArc)
                            result.Add(join);
                        return;
                    }
                }
                else
                {
                    // With no intersection, the arc–line pair also gets the arc bridge.
                    result.Add(new ArcSegment(first.GetStartPoint(), first.GetCenterPoint(), first.GetEndPoint(), first.Clockwise));
                    ArcSegment join = new ArcSegment(first.GetEndPoint(), center, second.GetStartPoint(), keepDirection ? contour.HasSingleSegment() : !contour.HasSingleSegment());
                    if (join.Overlaps(contour[first.GetOrdinal()]) || join.Overlaps(contour[second.GetOrdinal()]))
                        join.Clockwise = !join.Clockwise;
                    if (!join.IsLargeArc)
                        result.Add(join);
                    return;
                }
            }
            else
            {
                // Both segments are arcs here, so the crossing search and nearest-hit choice match
                // the mixed cases.
                Point3D[] intersections = first.IntersectWith(second);
                if (intersections.Length > 0)
                {
                    Point3D crossing = intersections[0];
                    if (intersections.Length > 1)
                    {
                        if (Point3DExtensions.Distance3D(crossing, first.GetEndPoint()) > Point3DExtensions.Distance3D(intersections[1], first.GetEndPoint()))
                        {
                            crossing = intersections[1];
                        }
                    }
                    bool onFirst = first.IsPointInArcRange(crossing), onSecond = second.IsPointInArcRange(crossing);
                    if (onFirst && onSecond)
                    {
                        // The trimmed first arc is added only if it is not a large arc, so a cut
                        // that would leave it sweeping the long way adds nothing.
                        ArcSegment trimmed = new ArcSegment(first.GetStartPoint(), first.GetCenterPoint(), crossing, first.Clockwise);
                        if (!trimmed.IsLargeArc)
                            result.Add(trimmed);
                        return;
                    }
                    else if (onFirst || onSecond)
                    {
                        result.Add(new ArcSegment(first.GetStartPoint(), first.GetCenterPoint(), first.GetEndPoint(), first.Clockwise));
                        // For two arcs, the bridge winds opposite to the first arc, and
                        // keepDirection and the contour are not used.
                        ArcSegment join = new ArcSegment(first.GetEndPoint(), center, second.GetStartPoint(), !first.Clockwise);
                        if (!join.IsLargeArc)
                            result.Add(join);
                        return;
                    }
                    else if (first.IsInsideSweep(crossing) && second.IsInsideSweep(crossing))
                    {
                        // The crossing lies on neither arc piece but inside both sweeps, so the
                        // first arc is still trimmed to it.
                        ArcSegment trimmed = new ArcSegment(first.GetStartPoint(), first.GetCenterPoint(), crossing, first.Clockwise);
                        if (!trimmed.IsLargeArc)
                            result.Add(trimmed);
                        return;
                    }
                    else
                    {
                        // Otherwise the first arc is kept as is and a straight segment closes the
                        // gap to the second arc's start.
                        result.Add(first.Clone());
                        result.Add(new ArcSegment(first.GetEndPoint(), second.GetStartPoint()));
                        return;
                    }
                }
                else
                {
                    // Two arcs with no intersection get the opposite-wound bridge around center,
                    // dropped if it would be a large arc.
                    result.Add(new ArcSegment(first.GetStartPoint(), first.GetCenterPoint(), first.GetEndPoint(), first.Clockwise));
                    ArcSegment join = new ArcSegment(first.GetEndPoint(), center, second.GetStartPoint(), !first.Clockwise);
                    if (!join.IsLargeArc)
                        result.Add(join);
                }
            }
        }
    }
}
