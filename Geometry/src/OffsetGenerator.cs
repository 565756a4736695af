/*
 * Turns polylines into dashed segment runs and into offset strips given as point lists. Dash
 * builds one straight segment per pair of consecutive points and hands them to DashSegments, which
 * walks the pattern and cuts segments where a dash or gap ends. BuildOffset emits each segment's
 * strip as two triangles and adds wedge triangles at direction changes. The distance and closed
 * fields, set through the two setters, only affect BuildOffset's half width.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public class OffsetGenerator
    {
        /// <summary>
        /// Multiplies BuildOffset's half width, but only while closed is true.
        /// </summary>
        private double distance = 1.0;
        bool closed;

        [System.Runtime.CompilerServices.SpecialName]
        public void SetDistance(double distance)
        {
            this.distance = distance;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetClosed(bool closed)
        {
            this.closed = closed;
        }

        public OffsetGenerator()
        {
            closed = false;
        }

        private SegmentPath ToSegments(List<Point3D> points)
        {
            // Pairs each point with the one before it, so n points give n - 1 segments; an empty
            // or single-point list gives an empty path.
            Point3D current = default(Point3D);
            SegmentPath path = new SegmentPath();
            bool first = true;
            Point3D previous = default(Point3D);
            foreach (Point3D item in points)
            {
                current = item;
                if (first)
                {
                    previous = current;
                    first = false;
                    continue;
                }
                path.Add(new Arc2(previous, current, null));
                previous = current;
            }
            return path;
        }
        private List<Point3D> ToPoints(SegmentPath path)
        {
            // Adds both ends of every segment, so a point shared by consecutive segments appears
            // twice in the result.
            Arc2 segment = default(Arc2);
            List<Point3D> points = new List<Point3D>();
            foreach (Arc2 item in path)
            {
                segment = item;
                points.Add(segment.StartPoint);
                points.Add(segment.EndPoint);
            }
            return points;
        }
        public List<SegmentPath> Dash(List<Point3D> points, double[] pattern, bool startWithDash = true)
        {
            return this.DashSegments(this.ToSegments(points), pattern, startWithDash);
        }
        public List<SegmentPath> DashSegments(SegmentPath path, double[] pattern, bool startWithDash = true)
        {
            // Cuts the path into alternating dash and gap pieces and returns only the dashes.
            // Segments cut at a boundary are replaced in the caller's path by their remainders.
            // For a single segment of length 10 and pattern {3, 2}, the pieces run 0–3 (kept), 3–5
            // (dropped) and 5–8 (kept).
            List<SegmentPath> dashes = new List<SegmentPath>();
            // A pattern with fewer than two entries returns the whole path as one dash.
            if (pattern.Length > 1)
            {
                int patternIndex = 0;
                int segmentIndex = 0;
                bool drawing = startWithDash;
                int emptyEntries = 0;

                while (segmentIndex < path.Count)
                {
                    double dashLength = pattern[patternIndex];
                    if (dashLength <= 0)
                    {
                        // A zero-length entry covers nothing; move to the next entry and switch
                        // between dash and gap, stopping if no entry has any length.
                        if (++emptyEntries >= pattern.Length)
                            break;
                        patternIndex = (patternIndex + 1) % pattern.Length;
                        drawing = !drawing;
                        continue;
                    }
                    emptyEntries = 0;
                    double covered = 0;
                    SegmentPath piece = new SegmentPath();
                    while (covered < dashLength && segmentIndex < path.Count)
                    {
                        // Strict less-than sends a segment that ends exactly at the boundary to
                        // the split branch, so the pattern index still advances.
                        if (covered + path[segmentIndex].Length < dashLength)
                        {
                            covered += path[segmentIndex].Length;
                            piece.Add(path[segmentIndex]);
                            segmentIndex++;
                        }
                        else
                        {
                            SegmentPath split = path[segmentIndex].SplitByLength(dashLength - covered);
                            covered += split[0].Length;
                            piece.Add(split[0]);
                            patternIndex++;
                            if (patternIndex == pattern.Length)
                                patternIndex = 0;
                            // The leftover part stays at the same index and is measured against
                            // the next pattern entry.
                            path[segmentIndex] = split[1];
                            break;
                        }
                    }
                    // Zero-length pieces neither count as a dash nor flip between dash and gap. If
                    // the path runs out partway through an entry, the last piece is still kept
                    // when drawing.
                    if (piece.Length() > 0)
                    {
                        if (drawing)
                            dashes.Add(piece);
                        drawing = !drawing;
                    }
                }

            }
            else dashes.Add(path);


            return dashes;
        }

        public List<Point3D> BuildOffset(SegmentPath path, double width)
        {
            // Builds a triangle list for a strip of the given width around the path, first setting
            // the path to clockwise in place. A width of 1 or less returns the path's segment
            // endpoints unchanged.
            PointList points = new PointList();
            path.SetClockwise(true);
            if (width <= 1)
                return ToPoints(path);
            double halfWidth = width / 2;
            if (closed)
            {
                halfWidth *= distance;
            }
            // Crossings farther than a full width from the previous edge end are ignored, which
            // keeps very sharp turns from adding long spikes.
            double limit = 2 * halfWidth;
            Point3D previousLeftStart = default(Point3D);
            Point3D previousLeftEnd = default(Point3D);
            Point3D previousRightStart = default(Point3D);
            Point3D previousRightEnd = default(Point3D);
            Arc2 previous = null;
            if (path.Count > 1)
            {
                // When the last segment ends where the first starts, the last segment seeds the
                // previous-edge state, so the first segment also gets a joint.
                if (ScriptEditorControl.ArePointsEqual(path[path.Count - 1].EndPoint, path[0].StartPoint, 502, 410))
                {
                    previous = path[path.Count - 1];
                    previousLeftStart = PointMath.Polar(previous.StartPoint, previous.SweepAngle + 90, halfWidth);
                    previousLeftEnd = PointMath.Polar(previous.EndPoint, previous.SweepAngle + 90, halfWidth);
                    previousRightStart = PointMath.Polar(previous.StartPoint, previous.SweepAngle - 90, halfWidth);
                    previousRightEnd = PointMath.Polar(previous.EndPoint, previous.SweepAngle - 90, halfWidth);
                }
            }
            Point3D leftStart = default(Point3D);
            Point3D leftEnd = default(Point3D);
            Point3D rightStart = default(Point3D);
            Point3D rightEnd = default(Point3D);
            Arc2 previousEdge = default(Arc2);
            Arc2 currentEdge = default(Arc2);

            foreach (Arc2 segment in path)
            {
                double angle = segment.SweepAngle;
                // Offsets both ends perpendicular to the segment's sweep angle, half the width to
                // the left (+90) and to the right (-90).
                leftStart = PointMath.Polar(segment.StartPoint, angle + 90, halfWidth);
                leftEnd = PointMath.Polar(segment.EndPoint, angle + 90, halfWidth);
                rightStart = PointMath.Polar(segment.StartPoint, angle - 90, halfWidth);
                rightEnd = PointMath.Polar(segment.EndPoint, angle - 90, halfWidth);
                // Two triangles, (leftStart, leftEnd, rightStart) and (rightStart, rightEnd,
                // leftEnd), together cover the segment's quad.
                points.Add(leftStart);
                points.Add(leftEnd);
                points.Add(rightStart);
                points.Add(rightStart);
                points.Add(rightEnd);
                points.Add(leftEnd);
                // Joints are added only where the direction changes; collinear neighbours already
                // meet edge to edge.
                if (previous != null && previous.SweepAngle != segment.SweepAngle)
                {
                    previousEdge = new Arc2(previousLeftStart, previousLeftEnd, null);
                    currentEdge = new Arc2(leftStart, leftEnd, null);
                    Point3D[] crossings = previousEdge.IntersectWith(currentEdge);
                    if (crossings.Length > 0)
                    {
                        if (PointMath.Distance(previousLeftEnd, crossings[0]) < limit)
                        {
                            // Skipped when the crossing lies on both edges, since the two strips
                            // already overlap there. Otherwise two triangles fan from the
                            // segment's start point to the crossing to fill the gap.
                            if (!previousEdge.ContainsPoint(crossings[0]) || !currentEdge.ContainsPoint(crossings[0]))
                            {
                                points.Add(previousLeftEnd);
                                points.Add(crossings[0]);
                                points.Add(segment.StartPoint);
                                points.Add(leftStart);
                                points.Add(crossings[0]);
                                points.Add(segment.StartPoint);
                            }
                        }
                    }
                    // The right side repeats the same crossing test with the right-hand offset
                    // edges.
                    previousEdge = new Arc2(previousRightStart, previousRightEnd, null);
                    currentEdge = new Arc2(rightStart, rightEnd, null);
                    crossings = previousEdge.IntersectWith(currentEdge);
                    if (crossings.Length > 0)
                    {
                        if (PointMath.Distance(previousRightEnd, crossings[0]) < limit)
                        {
                            if (!previousEdge.ContainsPoint(crossings[0]) || !currentEdge.ContainsPoint(crossings[0]))
                            {
                                points.Add(previousRightEnd);
                                points.Add(crossings[0]);
                                points.Add(segment.StartPoint);
                                points.Add(rightStart);
                                points.Add(crossings[0]);
                                points.Add(segment.StartPoint);
                            }
                        }
                    }
                }
                // The current offsets become the previous ones for the next segment's joint test.
                previousLeftStart = leftStart;
                previousLeftEnd = leftEnd;
                previousRightStart = rightStart;
                previousRightEnd = rightEnd;
                previous = segment;
            }
            return points;
        }

        internal static void SetHeader(TORVITRO.Script.Script script, string header, int key1, int key2)
        {
            // Only header is stored, in the script's Entete field; key1 and key2 are not read.
            script.Entete = header;
        }
    }
}
