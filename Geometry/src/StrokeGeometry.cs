/*
 * Cuts a path into dashes and turns a path into a thick stroke outline. A list of points becomes a
 * Polygon2 of segments joining neighbouring points, the dash pattern cuts that polygon into the
 * pieces to draw, and each piece can then be widened into a list of triangle points. The scale and
 * the flag set through SetScale and SetFlipped are used only when the outline is built, so set
 * them before calling CreateStrokeOutline.
 */
namespace Geometry
{
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Windows.Media.Media3D;

    public partial class StrokeGeometry
    {
        /// <summary>
        /// Multiplies the half width of the stroke in CreateStrokeOutline, but only while
        /// scaleWidth is true; the constructor sets it to 1.0.
        /// </summary>
        private double scale;
        /// <summary>
        /// Decides whether CreateStrokeOutline applies scale to the half width; false leaves the
        /// width as passed in.
        /// </summary>
        private bool scaleWidth;

        [SpecialName]
        public void SetScale(double scale)
        {
            this.scale = scale;
        }

        /// <summary>
        /// Stores the flag in scaleWidth, so passing true makes the outline width follow the scale
        /// set by SetScale.
        /// </summary>
        [SpecialName]
        public void SetFlipped(bool flipped)
        {
            this.scaleWidth = flipped;
        }

        /// <summary>
        /// With these defaults the width passed to CreateStrokeOutline is used as given.
        /// </summary>
        public StrokeGeometry()
        {
            this.scale = 1.0;
            this.scaleWidth = false;
        }

        /// <summary>
        /// Builds one segment from each point to the point after it, so n points give n - 1
        /// segments, and an empty or one-point list gives an empty polygon.
        /// </summary>
        private Polygon2 ToPolygon(List<Point3D> points)
        {
            Point3D current;
            Point3D previous = new Point3D();
            Polygon2 polygon = new Polygon2();
            bool isFirst = true;
            using (List<Point3D>.Enumerator enumerator = points.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    current = enumerator.Current;
                    if (isFirst)
                    {
                        isFirst = false;
                    }
                    else
                    {
                        polygon.Add(new ArcSegment(previous, current, null));
                    }
                    previous = current;
                }
            }
            return polygon;
        }

        /// <summary>
        /// Adds the start and end of each segment in order, so a shared corner appears twice; three
        /// connected segments give six points.
        /// </summary>
        private List<Point3D> ToPointList(Polygon2 polygon)
        {
            ArcSegment current;
            List<Point3D> list = new List<Point3D>();
            using (List<ArcSegment>.Enumerator enumerator = polygon.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    current = enumerator.Current;
                    list.Add(current.GetStartPoint());
                    list.Add(current.GetEndPoint());
                }
            }
            return list;
        }

        /// <summary>
        /// Joins the points into segments first, then dashes them; the new polygon is changed by
        /// the split, not the caller's list.
        /// </summary>
        public List<Polygon2> ApplyDashPattern(List<Point3D> points, double[] pattern, bool drawFirst = true)
        {
            return this.SplitByDashPattern(this.ToPolygon(points), pattern, drawFirst);
        }

        /// <summary>
        /// Walks the segments while taking lengths from the pattern in turn, with dashes and gaps
        /// alternating and drawFirst choosing whether the first length is drawn. Example with
        /// pattern {5, 3} and segments 4 and 6 long: the first dash takes the whole 4 plus 1 split
        /// off the second segment, the gap takes the next 3, and the last 2 form a final dash, so
        /// two dashes are returned.
        /// </summary>
        public List<Polygon2> SplitByDashPattern(Polygon2 polygon, double[] pattern, bool drawFirst = true)
        {
            List<Polygon2> list = new List<Polygon2>();
            // A pattern with fewer than two entries has no gap, so the whole polygon comes back as
            // a single item.
            if (pattern.Length > 1)
            {
                int patternIndex = 0;
                int segmentIndex = 0;
                bool draw = drawFirst;
                // Counts zero-length entries met in a row; it is cleared as soon as an entry with
                // length is found.
                int emptyEntries = 0;
                while (segmentIndex < polygon.Count)
                {
                    double dashLength = pattern[patternIndex];
                    if (dashLength <= 0.0)
                    {
                        // A zero-length entry covers nothing; move to the next entry and switch
                        // between dash and gap, stopping if no entry has any length.
                        if (++emptyEntries >= pattern.Length)
                        {
                            break;
                        }
                        patternIndex = (patternIndex + 1) % pattern.Length;
                        draw = !draw;
                        continue;
                    }
                    emptyEntries = 0;
                    double length = 0.0;
                    Polygon2 dash = new Polygon2();
                    // Adds whole segments while they fit below the dash length; a segment that
                    // would reach or pass it goes to the split branch.
                    while ((length < dashLength) && (segmentIndex < polygon.Count))
                    {
                        if ((length + polygon[segmentIndex].GetLength()) < dashLength)
                        {
                            length += polygon[segmentIndex].GetLength();
                            dash.Add(polygon[segmentIndex]);
                            segmentIndex++;
                        }
                        else
                        {
                            // Splits the segment at the length still needed, so parts[0] finishes
                            // this dash and the pattern moves to its next entry.
                            Polygon2 parts = polygon[segmentIndex].SplitByLength(dashLength - length);
                            length += parts[0].GetLength();
                            dash.Add(parts[0]);
                            patternIndex++;
                            if (patternIndex == pattern.Length)
                            {
                                patternIndex = 0;
                            }
                            // The rest of the segment takes its place in the caller's polygon, so
                            // the next dash or gap begins there; the polygon passed in is changed.
                            polygon[segmentIndex] = parts[1];
                            break;
                        }
                    }
                    // A piece with no length neither counts as a dash nor flips draw, so dashes
                    // and gaps keep alternating.
                    if (dash.ComputeLength() > 0.0)
                    {
                        if (draw)
                        {
                            list.Add(dash);
                        }
                        draw = !draw;
                    }
                }
            }
            else
            {
                list.Add(polygon);
            }
            return list;
        }

        /// <summary>
        /// Returns triangles as groups of three points: two per segment to cover a band of the
        /// given width around it, and up to two more on each side where the direction changes,
        /// filling the gap at the corner.
        /// </summary>
        public List<Point3D> CreateStrokeOutline(Polygon2 polygon, double width)
        {
            ArcSegment previous;
            ArcSegment current;
            ArcSegment first;
            ArcSegment second;
            Point3D[] points;
            Polyline3D outline = new Polyline3D();
            polygon.IsClosed2(true);
            // Thin strokes are not widened; the segment endpoints come back as start and end
            // pairs.
            if (width <= 1.0)
            {
                return this.ToPointList(polygon);
            }
            double halfWidth = width / 2.0;
            if (this.scaleWidth)
            {
                halfWidth *= this.scale;
            }
            // A corner intersection farther than the full stroke width from the previous edge is
            // ignored, so sharp turns get no long spikes.
            double maxJoinDistance = 2.0 * halfWidth;
            Point3D leftStart = new Point3D();
            Point3D leftEnd = new Point3D();
            Point3D rightStart = new Point3D();
            Point3D rightEnd = new Point3D();
            previous = null;
            if (polygon.Count > 1)
            {
                // When the last segment ends where the first starts, the last segment acts as
                // previous, so the first corner also gets a join.
                if (ChartModel.Point3DEquals(polygon[polygon.Count - 1].GetEndPoint(), polygon[0].GetStartPoint(), 449, 425))
                {
                    previous = polygon[polygon.Count - 1];
                    leftStart = Point3DExtensions.OffsetByPolar(previous.GetStartPoint(), previous.SweepAngle + 90.0, halfWidth);
                    leftEnd = Point3DExtensions.OffsetByPolar(previous.GetEndPoint(), previous.SweepAngle + 90.0, halfWidth);
                    rightStart = Point3DExtensions.OffsetByPolar(previous.GetStartPoint(), previous.SweepAngle - 90.0, halfWidth);
                    rightEnd = Point3DExtensions.OffsetByPolar(previous.GetEndPoint(), previous.SweepAngle - 90.0, halfWidth);
                }
            }
            using (List<ArcSegment>.Enumerator enumerator = polygon.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    current = enumerator.Current;
                    double angle = current.SweepAngle;
                    Point3D left1 = Point3DExtensions.OffsetByPolar(current.GetStartPoint(), angle + 90.0, halfWidth);
                    Point3D left2 = Point3DExtensions.OffsetByPolar(current.GetEndPoint(), angle + 90.0, halfWidth);
                    Point3D right1 = Point3DExtensions.OffsetByPolar(current.GetStartPoint(), angle - 90.0, halfWidth);
                    Point3D right2 = Point3DExtensions.OffsetByPolar(current.GetEndPoint(), angle - 90.0, halfWidth);
                    // The four offset points form a rectangle around the segment, sent as two
                    // triangles: left1, left2, right1 and right1, right2, left2.
                    outline.Add(left1);
                    outline.Add(left2);
                    outline.Add(right1);
                    outline.Add(right1);
                    outline.Add(right2);
                    outline.Add(left2);
                    // Segments with the same sweep angle share offset edges, so no gap needs
                    // filling.
                    if ((previous != null) && (previous.SweepAngle != current.SweepAngle))
                    {
                        first = new ArcSegment(leftStart, leftEnd, null);
                        second = new ArcSegment(left1, left2, null);
                        points = first.IntersectWith(second);
                        if (points.Length > 0)
                        {
                            // Fills the outer gap only when the intersection lies within reach and
                            // not on both offset edges; if it lies on both, the edges already
                            // cross and leave no gap.
                            if ((Point3DExtensions.Distance3D(leftEnd, points[0]) < maxJoinDistance) && !(first.ContainsPoint(points[0]) && second.ContainsPoint(points[0])))
                            {
                                outline.Add(leftEnd);
                                outline.Add(points[0]);
                                outline.Add(current.GetStartPoint());
                                outline.Add(left1);
                                outline.Add(points[0]);
                                outline.Add(current.GetStartPoint());
                            }
                        }
                        // Repeats the same corner test with the right-hand offset edges.
                        first = new ArcSegment(rightStart, rightEnd, null);
                        second = new ArcSegment(right1, right2, null);
                        points = first.IntersectWith(second);
                        if (points.Length > 0)
                        {
                            if ((Point3DExtensions.Distance3D(rightEnd, points[0]) < maxJoinDistance) && !(first.ContainsPoint(points[0]) && second.ContainsPoint(points[0])))
                            {
                                outline.Add(rightEnd);
                                outline.Add(points[0]);
                                outline.Add(current.GetStartPoint());
                                outline.Add(right1);
                                outline.Add(points[0]);
                                outline.Add(current.GetStartPoint());
                            }
                        }
                    }
                    // Keeps this segment's offset edges for the corner test with the next segment.
                    leftStart = left1;
                    leftEnd = left2;
                    rightStart = right1;
                    rightEnd = right2;
                    previous = current;
                }
            }
            return outline;
        }
    }
}
