/*
 * Converts segment paths into drawable shapes and filters the results. AppendPath grows the
 * current run of connected segments or starts a new run. FlattenContours passes each contour
 * through ConvertContour, which merges straight runs into polylines, turns full circles into
 * circle shapes and curved segments into arcs, and finally splits short polylines into single
 * lines. FilterCurves removes tiny shapes and repeated shapes from such a list. BuildOutline
 * slices a sketch element and maps each segment to an annotation, a polygon or a line, then sorts
 * the list.
 */
using System;
using System.Collections.Generic;

namespace Geometry
{
    public partial class LayoutState : LayoutBase
    {
        /// <summary>
        /// Builds a path from the given points and either joins it onto current or registers it in
        /// paths, returning whichever path later calls should extend.
        /// </summary>
        private SegmentPath AppendPath(List<SegmentPath> paths, SegmentPath current, PointList points, Object tag = null)
        {
            SegmentPath added = new SegmentPath();
            added.AddPoints(points, tag);
            // An empty current takes the new segments directly and is not added to paths here, so
            // the caller must already hold it.
            if (current.Count == 0)
            {
                current.AddRange(added);
                return current;
            }
            // Joining is allowed only when the last end point of current matches the first start
            // point of the new segments.
            if (ScriptEditorControl.ArePointsEqual(current[current.Count - 1].EndPoint, added[0].StartPoint, 947, 991))
            {
                current.AddRange(added);
                return current;
            }
            else
            {
                // If current ends at (5,0) and the new path starts at (6,0), the new path goes
                // into paths and becomes the returned current, so the next call chains onto it.
                paths.Add(added);
                return added;
            }
        }
        /// <summary>
        /// Concatenates the shapes of each contour in input order. Shapes from different contours
        /// are never merged with one another.
        /// </summary>
        private List<Shape2> FlattenContours(List<SegmentPath> contours)
        {
            List<Shape2> shapes = new List<Shape2>();
            SegmentPath contour;
            foreach (SegmentPath item in contours)
            {
                contour = item;
                shapes.AddRange(ConvertContour(contour));
            }
            return shapes;
        }
        /// <summary>
        /// Walks the segments while holding one open shape in current, and adds it to shapes only
        /// when a segment of another kind or an incompatible arc arrives.
        /// </summary>
        private List<Shape2> ConvertContour(SegmentPath contour)
        {
            List<Shape2> shapes = new List<Shape2>();
            // An empty contour returns early, because the final flush below reads current.
            if (contour.Count == 0) return shapes;
            Shape2 current = null;
            foreach (Arc2 segment in contour)
            {
                if (segment.IsStraight)
                {
                    // A straight segment that follows a polyline adds only its end point, because
                    // its start is taken to be the polyline's last point.
                    if (current != null && current.Layout() == ShapeKind.Polyline)
                    {
                        current.AddPoint(segment.EndPoint);
                        continue;
                    }
                    if (current != null) shapes.Add(current);
                    // Any other open shape is flushed first, and a new polyline is started from
                    // both ends of the segment.
                    current = new PolylineShape(StringDecoder.DecodeString4((877434034)), geometryManager, true);
                    current.AddPoint(segment.StartPoint);
                    current.Tag(segment.Tag);
                    current.AddPoint(segment.EndPoint);
                    continue;
                }
                // A closed segment, or a curve sweeping a full 360 degrees, becomes a circle shape
                // built from its center and one point on the rim.
                if (segment.IsClosed || (segment.IsCurved && segment.SweepAngle == 360d))
                {
                    if (current != null)
                    {
                        // A polyline that holds only two points is stored as a single line.
                        if (current.Layout() == ShapeKind.Polyline && current.Points2().Count == 2)
                        {
                            AngledLine line = new AngledLine(StringDecoder.DecodeString2((673209530)), geometryManager, true);
                            line.AddPoint(current.Points2().First());
                            line.AddPoint(current.Points2().Last());
                            line.Tag(segment.Tag);
                            current = line;
                        }
                        shapes.Add(current);
                    }
                    current = new RoundHandle(StringDecoder.ResolveString((1296867048)), geometryManager, true);
                    current.AddPoint(segment.CenterPoint);
                    current.AddPoint(segment.EndPoint);
                    ((RoundHandle)current).UpdateRadius();
                    current.Tag(segment.Tag);
                    continue;
                }
                // Segments that are neither straight, closed nor curved are ignored.
                if (!segment.IsCurved) continue;
                if (current != null)
                {
                    // When the previous arc shares this segment's center, the segment's start is
                    // moved back to that arc's start and the old arc is not added. Arcs A→B and
                    // B→D about one center therefore become a single arc A→D.
                    if (current.Layout() == ShapeKind.Arc && ScriptEditorControl.ArePointsEqual(((ArcShape3)current).Pivot, segment.CenterPoint, 361, 261))
                    {
                        segment.StartPoint = current.Points2().First();
                    }
                    else
                    {
                        if (current.Layout() == ShapeKind.Polyline && current.Points2().Count == 2)
                        {
                            AngledLine line = new AngledLine(StringDecoder.DecodeString2((673209530)), geometryManager, true);
                            line.AddPoint(current.Points2().First());
                            line.AddPoint(current.Points2().Last());
                            line.Tag(segment.Tag);
                            current = line;
                        }
                        shapes.Add(current);
                    }
                }
                // The arc stores its start, center and end in that order. IsFlipped records the
                // clockwise direction before the radius is computed.
                current = new ArcShape3(StringDecoder.DecodeString3((1419167300)), geometryManager, true);
                current.AddPoint(segment.StartPoint);
                current.AddPoint(segment.CenterPoint);
                current.AddPoint(segment.EndPoint);
                ((ArcShape3)current).IsFlipped = segment.IsClockwise;
                ((ArcShape3)current).UpdateRadius(); current.Tag(segment.Tag);
            }
            // Flushes the last open shape, turning a two-point polyline into a line as the loop
            // does.
            if (current.Layout() == ShapeKind.Polyline && current.Points2().Count == 2)
            {
                AngledLine line = new AngledLine(StringDecoder.ResolveString((1296867048)), geometryManager, true);
                line.AddPoint(current.Points2().First());
                line.AddPoint(current.Points2().Last());
                line.Tag(current.Tag());
                current = line;
            }
            shapes.Add(current);
            // A second pass splits polylines with fewer than 10 points into single lines.
            // Polylines with 10 or more points are kept whole.
            List<Shape2> result = new List<Shape2>();
            foreach (Shape2 shape in shapes)
            {
                // A closed polyline with 4 points yields 3 lines here, plus one closing line if
                // its ends are apart.
                if (shape.Layout() == ShapeKind.Polyline && shape.Points2().Count < 10)
                {
                    AngledLine line;
                    for (Int32 i = 0; i < shape.Points2().Count - 1; i++)
                    {
                        line = new AngledLine(StringDecoder.Decode((1825513560)), geometryManager, true);
                        line.AddPoint(shape.Points2()[i]);
                        line.AddPoint(shape.Points2()[i + 1]);
                        result.Add(line);
                        line.Tag(shape.Tag());
                    }
                    if (!((PolylineShape)shape).IsClosed()) continue;
                    // A closed polyline gets an extra closing line from last to first point, but
                    // only if the gap exceeds CurveMath.PointEpsilon, so an already coincident end does not
                    // yield a zero-length line.
                    if (PointMath.Distance(shape.Points2().First(), shape.Points2().Last()) > CurveMath.PointEpsilon)
                    {
                        line = new AngledLine(StringDecoder.DecodeString2((673209530)), geometryManager, true);
                        line.AddPoint(shape.Points2().Last());
                        line.AddPoint(shape.Points2().First());
                        result.Add(line);
                        line.Tag(shape.Tag());
                    }
                    continue;
                }
                result.Add(shape);
            }
            return result;
        }
        /// <summary>
        /// Drops degenerate shapes below the CurveMath.PointEpsilon tolerance and shapes duplicating one
        /// already kept. Points are compared in the same and in reversed order, so a line drawn
        /// backwards still counts as a duplicate.
        /// </summary>
        public List<Shape2> FilterCurves(List<Shape2> shapes)
        {
            // skip is reset for each shape and decides whether the shape is appended to result.
            Boolean skip;
            List<Shape2> result = new List<Shape2>();
            foreach (Shape2 item in shapes)
            {
                Shape2 shape = item;
                skip = false;
                // The size check applies only to lines, arcs and circles. Other shapes go straight
                // to the duplicate check.
                if (shape.Layout() == ShapeKind.Line)
                {
                    if (shape.Rotation() < CurveMath.PointEpsilon) skip = true;
                }
                else if (shape.Layout() == ShapeKind.Arc)
                {
                    if (((ArcShape3)shape).Radius < CurveMath.PointEpsilon) skip = true;
                }
                else if (shape.Layout() == ShapeKind.Circle)
                {
                    if (((RoundHandle)shape).Radius < CurveMath.PointEpsilon) skip = true;
                }
                if (skip) continue;
                // Each candidate is compared only with shapes already kept, so the first of any
                // set of repeats survives.
                foreach (Shape2 other in result)
                {
                    // Shapes with different point counts cannot match.
                    if (shape.Points2().Count != other.Points2().Count) continue;
                    skip = true;
                    for (Int32 i = 0; i < shape.Points2().Count; i++)
                    {
                        // Points are first compared in the same order, within
                        // CurveMath.PointEpsilon.
                        if (PointMath.Distance(shape.Points2()[i], other.Points2()[i]) > CurveMath.PointEpsilon) { skip = false; break; }
                    }
                    if (!skip)
                    {
                        skip = true;
                        // If the same-order comparison fails, the points are compared in reversed
                        // order.
                        for (Int32 i = 0; i < shape.Points2().Count; i++)
                        {
                            if (PointMath.Distance(shape.Points2()[i], other.Points2()[other.Points2().Count - i - 1]) > CurveMath.PointEpsilon) { skip = false; break; }
                        }
                    }
                    if (!skip) continue;
                    // A point match alone does not drop a circle or an arc. A different radius, or
                    // the start-point test for arcs, can still keep the shape.
                    if (shape.Layout() == ShapeKind.Circle && other.Layout() == ShapeKind.Circle)
                    {
                        if (((RoundHandle)shape).Radius != ((RoundHandle)other).Radius) skip = false;
                    }
                    else if (shape.Layout() == ShapeKind.Arc && other.Layout() == ShapeKind.Arc)
                    {
                        if (((ArcShape3)shape).Radius != ((ArcShape3)other).Radius)
                        {
                            skip = false;
                        }
                        else if (((ArcShape3)shape).IsFlipped == ((ArcShape3)other).IsFlipped)
                        {
                            if (ScriptEditorControl.ArePointsEqual(shape.Points2()[0], other.Points2()[0], 528, 637)) skip = false;
                        }
                        else if (ScriptEditorControl.ArePointsEqual(shape.Points2()[0], other.Points2()[0], 712, 676))
                        {
                            skip = false;
                        }
                    }
                    // The first kept shape with a matching point count settles the decision, and
                    // later kept shapes are not checked.
                    break;
                }
                if (!skip) result.Add(shape);
            }
            return result;
        }
        /// <summary>
        /// Produces a flat, sorted list of shapes tracing the outline of the element's sliced
        /// segments.
        /// </summary>
        public List<Shape2> BuildOutline(SketchElement element)
        {
            List<Shape2> outline = new List<Shape2>();
            // Slice is called with all four arguments set to zero, and its paths are walked
            // segment by segment.
            List<SegmentPath> paths = element.Slice(0d, 0d, 0d, 0d);
            foreach (SegmentPath path in paths)
            {
                foreach (Arc2 segment in path)
                {
                    // Closed segments are tested first, so they become annotations at their center
                    // and radius even if they also count as curved.
                    if (segment.IsClosed)
                    {
                        outline.Add(AddAnnotationAt(segment.CenterPoint, segment.Radius));
                        continue;
                    }
                    if (segment.IsCurved)
                    {
                        // Curved segments pass their ends, center and direction to AddPolygon. All
                        // remaining segments become lines between their ends.
                        outline.Add(AddPolygon(segment.StartPoint, segment.EndPoint, segment.CenterPoint, segment.IsClockwise));
                        continue;
                    }
                    outline.Add(AddLineBetween(segment.StartPoint, segment.EndPoint));
                }
            }
            // The outline is sorted in place before it is returned.
            SortSegments(outline, false);
            return outline;
        }
    }
}
