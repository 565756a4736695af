/*
 * Turns a list of drawing items into chained figures (contours of edges) and turns contours back
 * into drawing items. BuildFigures and BuildFiguresLegacy walk the items in order and break each
 * one into edges. They feed each edge to AppendSegment or AppendItem, which either extend the
 * figure being chained or start a new one and return it as the new current figure.
 * ConvertToContours goes the other way, using ConvertFigure to group each figure's edges into
 * polylines, lines, arcs and circles.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class ClusterBuilder : ModelBase
    {
        /// <summary>
        /// Chaining depends on item order: an edge joins a figure only if it starts where the
        /// figure's last edge ends. Each figure left behind is never revisited, so a later edge
        /// that meets an earlier figure starts a new one instead.
        /// </summary>
        public List<Contour> BuildFigures(List<DrawingItem> items)
        {
            List<Contour> figures = new List<Contour>();            //all chained figures
            Contour current = new Contour();                        //figure currently being chained
            // The first figure is registered up front and may stay empty; empty figures are
            // removed at the end.
            figures.Add(current);

            for (int i = 0; i < items.Count; i++)
            {
                DrawingItem item = items[i];
                switch (item.Transform)
                {
                    case ElementKind.Line:
                        current = AppendSegment(figures, current, new ArcEdge(item.MinCorner, item.MaxCorner, item.Layer));
                        break;
                    case ElementKind.Arc:
                        current = AppendSegment(figures, current, new ArcEdge(item.Points[0], item.Points[1], item.Points[2], ((ArcItem)item).Mirrored, item.Layer));
                        break;
                    case ElementKind.Circle:
                        CircleShape circle = (CircleShape)item;
                        // A circle becomes one edge that starts and ends at the same point, the
                        // center plus the radius along X. For center (0,0,0) and radius 5, that
                        // point is (5,0,0).
                        Point3D center = circle.GetCenter();
                        double radius = circle.GetRadius();
                        current = AppendSegment(figures, current, new ArcEdge(center.X + radius, center.Y, center.Z, center.X, center.Y, center.Z, center.X + radius, center.Y, center.Z, true, item.Layer));
                        break;
                    // These kinds are not mapped to single edges; each stroke returned by
                    // GetStrokes is turned into edges by AppendItem.
                    case ElementKind.Text:
                    case ElementKind.Spline:
                    case ElementKind.Ellipse:
                        foreach (PointList stroke in item.GetStrokes())
                        {
                            current = AppendItem(figures, current, stroke, null);
                        }
                        break;
                    case ElementKind.Polyline:
                        // Each pair of neighbouring points gives one straight edge, so n points
                        // give n-1 edges. A closed polyline gets one extra edge from the last
                        // point back to the first.
                        for (int h = 0; h < item.Points.Count - 1; h++)
                        {
                            current = AppendSegment(figures, current, new ArcEdge(item.Points[h], item.Points[h + 1], item.Layer));
                        }
                        if (((PolylineItem)item).GetIsClosed())
                        {
                            current = AppendSegment(figures, current, new ArcEdge(item.Points[item.Points.Count - 1], item.Points[0], item.Layer));
                        }
                        break;
                    case ElementKind.Composite:
                        // Composite items are split into groups, and the resulting figures are
                        // added as they are, without chaining. The current figure is not changed,
                        // so the next item can still continue the figure that was open before the
                        // composite.
                        List<List<DrawingItem>> groups = SplitIntoGroups(((ItemGroup)item).NeedsRedraw);
                        figures.AddRange(ToPolylines(groups));
                        break;
                }
            }

            //remove empty figures
            for (int j = 0; j < figures.Count; j++)
            {
                if (figures[j].Count == 0)
                {
                    // Stepping j back after RemoveAt makes the loop check the element that moved
                    // into the freed slot. For [empty, empty, A], removing index 0 sets j to -1,
                    // and the next pass checks the second empty figure at index 0.
                    figures.RemoveAt(j--);
                }
            }
            return figures;
        }

        /// <summary>
        /// Builds figures the same way as BuildFigures, with the same chaining and the same
        /// handling of each element kind.
        /// </summary>
        private List<Contour> BuildFiguresLegacy(List<DrawingItem> items)
        {
            List<Contour> result = new List<Contour>();
            Contour chain = new Contour();
            result.Add(chain);

            for (int i = 0; i < items.Count; i++)
            {
                DrawingItem element = items[i];
                switch (element.Transform)
                {
                    case ElementKind.Line:
                        chain = AppendSegment(result, chain, new ArcEdge(element.MinCorner, element.MaxCorner, element.Layer));
                        break;
                    case ElementKind.Arc:
                        chain = AppendSegment(result, chain, new ArcEdge(element.Points[0], element.Points[1], element.Points[2], ((ArcItem)element).Mirrored, element.Layer));
                        break;
                    case ElementKind.Circle:
                        CircleShape circleShape = (CircleShape)element;
                        Point3D middle = circleShape.GetCenter();
                        double circleRadius = circleShape.GetRadius();
                        chain = AppendSegment(result, chain, new ArcEdge(middle.X + circleRadius, middle.Y, middle.Z, middle.X, middle.Y, middle.Z, middle.X + circleRadius, middle.Y, middle.Z, true, element.Layer));
                        break;
                    case ElementKind.Text:
                    case ElementKind.Spline:
                    case ElementKind.Ellipse:
                        foreach (PointList points in element.GetStrokes())
                        {
                            chain = AppendItem(result, chain, points, null);
                        }
                        break;
                    case ElementKind.Polyline:
                        int last = element.Points.Count - 1;
                        for (int k = 0; k < last; k++)
                        {
                            chain = AppendSegment(result, chain, new ArcEdge(element.Points[k], element.Points[k + 1], element.Layer));
                        }
                        if (((PolylineItem)element).GetIsClosed())
                        {
                            chain = AppendSegment(result, chain, new ArcEdge(element.Points[last], element.Points[0], element.Layer));
                        }
                        break;
                    case ElementKind.Composite:
                        List<List<DrawingItem>> parts = SplitIntoGroups(((ItemGroup)element).NeedsRedraw);
                        result.AddRange(ToPolylines(parts));
                        break;
                }
            }

            // The index advances only when nothing was removed, so consecutive empty figures are
            // all dropped.
            int index = 0;
            while (index < result.Count)
            {
                if (result[index].Count == 0)
                {
                    result.RemoveAt(index);
                }
                else
                {
                    index++;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the figure that the next edge should try to continue. The edge joins the current
        /// figure when that figure is empty or its last edge's end point equals the edge's start
        /// point under ==. Otherwise a new one-edge figure is added to the list.
        /// </summary>
        private Contour AppendSegment(List<Contour> figures, Contour current, ArcEdge edge)
        {
            if (current.Count == 0 || current[current.Count - 1].EndPoint() == edge.StartPoint())
            {
                current.Add(edge);                                  //edge continues the current figure
                return current;
            }

            Contour next = new Contour();                           //start a new figure
            next.Add(edge);
            figures.Add(next);
            return next;
        }

        /// <summary>
        /// Converts a whole point list into edges first. The batch then joins the current figure
        /// only if its first edge continues the figure's last edge; otherwise the batch becomes its
        /// own figure and the new current one.
        /// </summary>
        private Contour AppendItem(List<Contour> figures, Contour current, PointList points, object tag = null)
        {
            Contour contour = new Contour();
            contour.AddSegments(points, tag);

            if (current.Count == 0 || current[current.Count - 1].EndPoint() == contour[0].StartPoint())
            {
                current.AddRange(contour);
                return current;
            }

            figures.Add(contour);
            return contour;
        }

        /// <summary>
        /// Flattens the items of all figures into one list, in figure order.
        /// </summary>
        private List<DrawingItem> ConvertToContours(List<Contour> contours)
        {
            List<DrawingItem> items = new List<DrawingItem>();
            foreach (Contour contour in contours)
            {
                items.AddRange(ConvertFigure(contour));
            }
            return items;
        }

        /// <summary>
        /// Walks the edges in order and keeps one pending shape. Consecutive straight edges grow a
        /// single polyline. The pending shape is added to the result only when an edge of another
        /// kind starts a new shape, and the last one is added after the loop. An empty contour
        /// gives an empty list.
        /// </summary>
        private List<DrawingItem> ConvertFigure(Contour contour)
        {
            List<DrawingItem> items = new List<DrawingItem>();
            if (contour.Count == 0)
            {
                return items;
            }

            DrawingItem shape = null;
            foreach (ArcEdge edge in contour)
            {
                if (edge.IsLine())
                {
                    // A new polyline starts with the edge's start point. Later straight edges add
                    // only their end point, because each one starts where the previous one ended.
                    if (shape == null || shape.Transform != ElementKind.Polyline)
                    {
                        if (shape != null)
                        {
                            items.Add(shape);
                        }
                        shape = new PolylineItem(StringDecoder.Decrypt(957506102), document, true);
                        shape.AddPoint(edge.StartPoint());
                        shape.Tag = edge.Tag();
                    }
                    shape.AddPoint(edge.EndPoint());
                }
                else if (edge.IsLargeArc || (edge.IsArc && edge.SweepAngle == 360d))
                {
                    if (shape != null)
                    {
                        // A pending polyline with exactly two points is a single segment, so it is
                        // emitted as a line item instead.
                        if (shape.Transform == ElementKind.Polyline && shape.Points.Count == 2)
                        {
                            LineItem line = new LineItem(StringDecoder.DecryptString(1890623625), document, true);
                            line.AddPoint(shape.Points.First());
                            line.AddPoint(shape.Points.Last());
                            line.Tag = edge.Tag();
                            shape = line;
                        }
                        items.Add(shape);
                    }
                    shape = new CircleShape(StringDecoder.DecodeString3(1540053451), document, true);
                    shape.AddPoint(edge.Center());
                    shape.AddPoint(edge.EndPoint());
                    ((CircleShape)shape).UpdateRadius();
                    shape.Tag = edge.Tag();
                }
                else if (edge.IsArc)
                {
                    if (shape != null)
                    {
                        // Two consecutive arcs around the same center merge into one. The pending
                        // arc is dropped, and this edge's start is moved back to that arc's first
                        // point. For arcs P1→P2 and P2→P3 around C, a single arc P1→C→P3 results.
                        // This also changes the edge inside the contour.
                        if (shape.Transform == ElementKind.Arc && ((ArcItem)shape).Center == edge.Center())
                        {
                            //merge with the previous arc around the same center
                            edge.StartPoint(((ArcItem)shape).Points.First());
                        }
                        else
                        {
                            if (shape.Transform == ElementKind.Polyline && shape.Points.Count == 2)
                            {
                                LineItem line = new LineItem(StringDecoder.DecryptString(1890623625), document, true);
                                line.AddPoint(shape.Points.First());
                                line.AddPoint(shape.Points.Last());
                                line.Tag = edge.Tag();
                                shape = line;
                            }
                            items.Add(shape);
                        }
                    }
                    ArcItem arc = new ArcItem(StringDecoder.DecryptString2(687115555), document, true);
                    arc.AddPoint(edge.StartPoint());
                    arc.AddPoint(edge.Center());
                    arc.AddPoint(edge.EndPoint());
                    // Direction is kept through the Mirrored flag, and the angle is recomputed
                    // once all three points are set.
                    arc.Mirrored = edge.IsClockwise;
                    arc.UpdateAngle();
                    arc.Tag = edge.Tag();
                    shape = arc;
                }
            }

            // After the loop the pending shape is still unsaved, so it gets the same two-point
            // polyline to line conversion and is then added.
            if (shape.Transform == ElementKind.Polyline && shape.Points.Count == 2)
            {
                LineItem line = new LineItem(StringDecoder.DecodeString3(1540053451), document, true);
                line.AddPoint(shape.Points.First());
                line.AddPoint(shape.Points.Last());
                line.Tag = shape.Tag;
                shape = line;
            }
            items.Add(shape);
            return items;
        }
    }
}
