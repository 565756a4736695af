/*
 * Decides whether a line or arc segment crosses, or lies too close to, another segment held in the
 * shared edgeLookup. HasAdjacentFeature looks up candidates by the segment's own bounds and
 * reports a real crossing between two lines. ScanForConflicts looks up candidates by bounds first
 * passed through StringDecoder.ႣႳ. It then tests endpoint proximity against maxX, plus probes that
 * depend on whether each segment is a line or an arc. Both methods read the shared fields
 * edgeLookup, extent, radius and maxX, and return true at the first hit.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry {
    public partial class MeshSlicer {

        /// <summary>
        /// Returns true only when this segment and some other line from the lookup share an
        /// intersection point that lies within both of their ranges.
        /// </summary>
        private bool HasAdjacentFeature(ArcSegment segment) {
            // Arcs skip the lookup entirely and fall through to false.
            if (segment.IsLine()) {
                foreach (var other in edgeLookup.Query(segment.GetBounds())) {
                    if (!other.IsLine())
                        continue;
                    // Candidates carrying the same ordinal as this segment are never tested
                    // against it.
                    if (other.GetOrdinal() == segment.GetOrdinal())
                        continue;
                    // An intersection point only counts if IsPointInArcRange accepts it for both
                    // segments.
                    foreach (var point in segment.IntersectWith(other))
                        if (segment.IsPointInArcRange(point) && other.IsPointInArcRange(point))
                            return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true when any candidate near this segment has an endpoint within maxX squared
        /// distance, or when a probe point meets the other segment's geometry closer than the
        /// threshold used in that branch.
        /// </summary>
        private bool ScanForConflicts(ArcSegment segment) {
            // Clearance is 95% of extent, so an extent of 20 gives 20 - 1 = 19. It is compared
            // directly against squared distances below.
            double clearance = extent - extent * 0.05;
            Rect bounds = segment.GetBounds();
            // Bounds is passed by reference, so the query on the next line uses whatever this call
            // leaves in bounds.
            StringDecoder.ႣႳ(ref bounds, radius, radius, 506, 446);
            List<ArcSegment> nearby = edgeLookup.Query(bounds);

            // An empty candidate list reaches the final return false.
            foreach (var other in nearby) {
                // The four start/end pairings are checked first for every candidate type. With
                // maxX of 0.25, points closer than 0.5 apart trigger a hit.
                if (Point3DExtensions.DistanceSquared(segment.GetStartPoint(), other.GetStartPoint()) < maxX) return true;
                if (Point3DExtensions.DistanceSquared(segment.GetEndPoint(), other.GetStartPoint()) < maxX) return true;
                if (Point3DExtensions.DistanceSquared(segment.GetStartPoint(), other.GetEndPoint()) < maxX) return true;
                if (Point3DExtensions.DistanceSquared(segment.GetEndPoint(), other.GetEndPoint()) < maxX) return true;
                // When both are lines but parallel, only the endpoint checks above apply, because
                // this condition already matched and the later else-if branches are skipped.
                if (segment.IsLine() && other.IsLine()) {
                    if (!AreParallel(segment, other)) {
                        bool hit = false;
                        // Each of this segment's start, end and midpoint is tested against the
                        // other line. The hit flag is set through ref, and the result is compared
                        // with clearance rather than maxX.
                        var intersection = CurveGeometry.IntersectLineSegments(other.GetStartPoint(), other.GetEndPoint(), segment.GetStartPoint(), ref hit);
                        if (hit && (Point3DExtensions.DistanceSquared(intersection, segment.GetStartPoint()) < clearance)) return true;
                        intersection = CurveGeometry.IntersectLineSegments(other.GetStartPoint(), other.GetEndPoint(), segment.GetEndPoint(), ref hit);
                        if (hit && (Point3DExtensions.DistanceSquared(intersection, segment.GetEndPoint()) < clearance)) return true;
                        intersection = CurveGeometry.IntersectLineSegments(other.GetStartPoint(), other.GetEndPoint(), segment.GetMidpoint(), ref hit);
                        if (hit && (Point3DExtensions.DistanceSquared(intersection, segment.GetMidpoint()) < clearance)) return true;

                        // The same three probes run in reverse, with the other segment's points
                        // tested against this line, so the check does not depend on which segment
                        // is passed in.
                        intersection = CurveGeometry.IntersectLineSegments(segment.GetStartPoint(), segment.GetEndPoint(), other.GetStartPoint(), ref hit);
                        if (hit && (Point3DExtensions.DistanceSquared(intersection, other.GetStartPoint()) < clearance)) return true;
                        intersection = CurveGeometry.IntersectLineSegments(segment.GetStartPoint(), segment.GetEndPoint(), other.GetEndPoint(), ref hit);
                        if (hit && (Point3DExtensions.DistanceSquared(intersection, other.GetEndPoint()) < clearance)) return true;
                        intersection = CurveGeometry.IntersectLineSegments(segment.GetStartPoint(), segment.GetEndPoint(), other.GetMidpoint(), ref hit);
                        if (hit && (Point3DExtensions.DistanceSquared(intersection, other.GetMidpoint()) < clearance)) return true;
                    }
                }
                else if (segment.IsArc && other.IsLine()) {
                    // For an arc against a line, each of the line's start, end and midpoint is
                    // paired with the arc's circle. Results outside the arc's range are dropped,
                    // and the rest are compared with maxX.
                    var points = CurveGeometry.SegmentCircleIntersections(other.GetStartPoint(), segment.GetCenterPoint(), segment.GetCenterPoint(), segment.Radius);
                    foreach (var point in points) {
                        if (!segment.IsPointInArcRange(point)) continue;
                        if (Point3DExtensions.DistanceSquared(other.GetStartPoint(), point) < maxX) return true;
                    }

                    points = CurveGeometry.SegmentCircleIntersections(other.GetEndPoint(), segment.GetCenterPoint(), segment.GetCenterPoint(), segment.Radius);
                    foreach (var point in points) {
                        if (!segment.IsPointInArcRange(point)) continue;
                        if (Point3DExtensions.DistanceSquared(other.GetEndPoint(), point) < maxX) return true;
                    }

                    points = CurveGeometry.SegmentCircleIntersections(other.GetMidpoint(), segment.GetCenterPoint(), segment.GetCenterPoint(), segment.Radius);
                    foreach (var point in points) {
                        if (!segment.IsPointInArcRange(point)) continue;
                        if (Point3DExtensions.DistanceSquared(other.GetMidpoint(), point) < maxX) return true;
                    }
                }
                else if (segment.IsLine() && other.IsArc) {
                    // This mirrors the branch above with the roles swapped: this segment's three
                    // points are tested against the other arc's circle and range.
                    var points = CurveGeometry.SegmentCircleIntersections(segment.GetStartPoint(), other.GetCenterPoint(), other.GetCenterPoint(), other.Radius);
                    foreach (var point in points) {
                        if (!other.IsPointInArcRange(point)) continue;
                        if (Point3DExtensions.DistanceSquared(segment.GetStartPoint(), point) < maxX) return true;
                    }

                    points = CurveGeometry.SegmentCircleIntersections(segment.GetEndPoint(), other.GetCenterPoint(), other.GetCenterPoint(), other.Radius);
                    foreach (var point in points) {
                        if (!other.IsPointInArcRange(point)) continue;
                        if (Point3DExtensions.DistanceSquared(segment.GetEndPoint(), point) < maxX) return true;
                    }

                    points = CurveGeometry.SegmentCircleIntersections(segment.GetMidpoint(), other.GetCenterPoint(), other.GetCenterPoint(), other.Radius);
                    foreach (var point in points) {
                        if (!other.IsPointInArcRange(point)) continue;
                        if (Point3DExtensions.DistanceSquared(segment.GetMidpoint(), point) < maxX) return true;
                    }
                }
                else if (segment.IsArc && other.IsArc) {
                    // For two arcs, this segment's start, midpoint and end are first tested
                    // against the other arc's circle. Only points inside the other arc's range are
                    // kept.
                    var points = CurveGeometry.SegmentCircleIntersections(segment.GetStartPoint(), segment.GetCenterPoint(), other.GetCenterPoint(), other.Radius);
                    foreach (var point in points) {
                        if (!other.IsPointInArcRange(point)) continue;
                        if (Point3DExtensions.DistanceSquared(segment.GetStartPoint(), point) < maxX) return true;
                    }

                    points = CurveGeometry.SegmentCircleIntersections(segment.GetMidpoint(), segment.GetCenterPoint(), other.GetCenterPoint(), other.Radius);
                    foreach (var point in points) {
                        if (!other.IsPointInArcRange(point)) continue;
                        if (Point3DExtensions.DistanceSquared(segment.GetMidpoint(), point) < maxX) return true;
                    }

                    points = CurveGeometry.SegmentCircleIntersections(segment.GetEndPoint(), segment.GetCenterPoint(), other.GetCenterPoint(), other.Radius);
                    foreach (var point in points) {
                        if (!other.IsPointInArcRange(point)) continue;
                        if (Point3DExtensions.DistanceSquared(segment.GetEndPoint(), point) < maxX) return true;
                    }

                    // The second half tests the other arc's start, midpoint and end against this
                    // arc's circle, filtered by this arc's range.
                    points = CurveGeometry.SegmentCircleIntersections(other.GetStartPoint(), other.GetCenterPoint(), segment.GetCenterPoint(), segment.Radius);
                    foreach (var point in points) {
                        if (!segment.IsPointInArcRange(point)) continue;
                        if (Point3DExtensions.DistanceSquared(other.GetStartPoint(), point) < maxX) return true;
                    }

                    points = CurveGeometry.SegmentCircleIntersections(other.GetMidpoint(), other.GetCenterPoint(), segment.GetCenterPoint(), segment.Radius);
                    foreach (var point in points) {
                        if (!segment.IsPointInArcRange(point)) continue;
                        if (Point3DExtensions.DistanceSquared(other.GetMidpoint(), point) < maxX) return true;
                    }

                    points = CurveGeometry.SegmentCircleIntersections(other.GetEndPoint(), other.GetCenterPoint(), segment.GetCenterPoint(), segment.Radius);
                    foreach (var point in points) {
                        if (!segment.IsPointInArcRange(point)) continue;
                        if (Point3DExtensions.DistanceSquared(other.GetEndPoint(), point) < maxX) return true;
                    }
                }
            }
            // Reached only when no candidate triggered any of the checks above.
            return false;
        }
    }
}
