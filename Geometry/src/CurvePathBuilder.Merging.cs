/*
 * Turns a shape's hatch output into drawable path elements and removes degenerate or repeated
 * ones. Rebuild gets polygons from the shape and hands them to BuildPolylines, which sends each
 * one to BuildElements. BuildElements joins consecutive line segments into polylines, merges arcs
 * that share a center, and emits circles for full sweeps. The resulting nodes are finished and
 * attached to the active child while history recording is switched off. MergeMatching filters a
 * node list by size and by comparing point sets in either direction. ShowPointDialog lets the user
 * confirm a text element at a point and then publishes its properties to the shared property bag.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

#pragma warning disable 1591

namespace Geometry
{
    public partial class CurvePathBuilder : CadObject
    {
        #region Methods (6) 

        // Public Methods (3) 

        public List<PathNode> Rebuild(ShapeElement shape)
        {
            // Render and layout are requested before building. History is disabled so the nodes
            // created below are not recorded, and it is turned back on only after every node has
            // been attached.
            this.RequestRender();
            this.InvalidateLayout();
            History.SetEnabled(false);

            // Results are collected before GenerateHatchLines is called, so the polygons reflect
            // the collected state.
            shape.CollectResults();

            List<Polygon2> polygons = shape.GenerateHatchLines(0, 0, 0, 0);
            List<PathNode> nodes = this.BuildPolylines(polygons);

            foreach (PathNode node in nodes)
            {
                // Each node is finished before it is attached to ActiveChild, and
                // ControlHelpers.Initialize runs once per node.
                node.Finish();
                node.ApplyHostCanvas(this.ActiveChild);
                ControlHelpers.Initialize();
            }

            History.SetEnabled(true);
            // The background load and invalidation run after history is re-enabled. The caller
            // receives the same list that was attached.
            this.StartBackgroundLoad();
            this.Invalidate();
            this.RequestMeasure();
            return nodes;
        }

        public void ShowPointDialog(Point3D point)
        {
            // The text element is built at the point but is attached only after the dialog is
            // confirmed and the check below passes.
            TextElement text =
                new TextElement(StringDecoder.DecodeString3(1596659218), Style, true);
            text.AddPoint2(point);

            DialogWindow dialog = new DialogWindow();
            dialog.SetSource(text);
            dialog.ShowDialog();

            // A dialog that is cancelled or closed (DialogResult false or null) leaves the element
            // unattached and changes nothing.
            if (dialog.DialogResult != true)
            {
                return;
            }

            // When CrossShape.IsDifferent returns false for the element's initialized state, the
            // method also returns without attaching anything.
            if (!CrossShape.IsDifferent(text.IsInitialized(), StringDecoder.DecryptString4(1188681552), 811, 845))
            {
                return;
            }

            this.InvalidateLayout();

            // The element is finished, attached, invalidated and then selected. Its properties are
            // published only after that.
            text.Finish();
            text.ApplyHostCanvas(this.ActiveChild);

            this.Invalidate();
            this.InvalidateGeometry();

            this.SelectItem(text);

            // The element's name, tag, layout bounds, redraw state, visibility and angle are
            // stored in the shared PropertyBag2 instance. The angle is read through a PathNode
            // cast.
            PropertyBag2.Instance.SetValue(
                StringDecoder.DecodeString4(978986539), text.GetName());
            PropertyBag2.Instance.SetValue(
                StringDecoder.DecryptString4(1188681470), text.GetTag());
            PropertyBag2.Instance.SetValue(
                StringDecoder.DecodeString2(417595649), text.GetLayoutBounds());

            PropertyBag2.Instance.SetValue(
                StringDecoder.ResolveCachedString(1265196582), text.IsRedrawPending());
            PropertyBag2.Instance.SetValue(
                StringDecoder.DecodeString(1390533531), text.Visible());
            PropertyBag2.Instance.SetValue(
                StringDecoder.DecryptString(428063011), ((PathNode)text).GetAngle());
        }

        /// <summary>
        /// Builds a new list from the items and does not modify the input. Input order is kept, and
        /// the first of any matching items wins.
        /// </summary>
        public List<PathNode> MergeMatching(List<PathNode> items)
        {
            List<PathNode> result = new List<PathNode>();

            foreach (PathNode node in items)
            {
                bool isDuplicate = false;

                // Degenerate items are dropped first. These are a line whose GetOpacity value is
                // below CurveGeometry.Tolerance, an arc whose Rotation is below it, or a circle
                // whose radius is below it. Nodes of any other kind are never dropped here.
                if (node.GetAnchor() == ElementKind.Line)
                {
                    if (node.GetOpacity() < CurveGeometry.Tolerance)
                    {
                       isDuplicate = true;
                    }
                }
                else if (node.GetAnchor() == ElementKind.Arc)
                {
                    if (((ArcShape) node).Rotation() < CurveGeometry.Tolerance)
                    {
                       isDuplicate = true;
                    }
                }
                else if (node.GetAnchor() == ElementKind.Circle)
                {
                    if (((BallNode) node).GetRadius() < CurveGeometry.Tolerance)
                    {
                        isDuplicate = true;
                    }
                }

                if (isDuplicate)
                {
                    continue;
                }

                // Only kept items with the same number of points are compared. The first item
                // whose points match ends this loop.
                foreach (PathNode existing in result)
                {
                    if (node.GetPointSet().Count != existing.GetPointSet().Count)
                    {
                        continue;
                    }

                    isDuplicate = true;

                    // Forward match: every point must lie within Tolerance of the point at the
                    // same index.
                    for (int index = 0; index < node.GetPointSet().Count; index++)
                    {
                        if (Point3DExtensions.Distance3D(node.GetPointSet()[index], existing.GetPointSet()[index]) > CurveGeometry.Tolerance)
                        {
                            isDuplicate = false;
                            break;
                        }
                    }

                    if (!isDuplicate)
                    {
                        isDuplicate = true;

                        // Reverse match: the same path walked backwards also counts. For example,
                        // (0,0,0),(1,0,0) matches (1,0,0),(0,0,0).
                        for (int index = 0; index < node.GetPointSet().Count; index++)
                        {
                            if (Point3DExtensions.Distance3D(
                                node.GetPointSet()[index],
                                existing.GetPointSet()[existing.GetPointSet().Count - index - 1]) > CurveGeometry.Tolerance)
                            {
                                isDuplicate = false;
                                break;
                            }
                        }
                    }

                    // If neither direction matched, the search moves on to the next kept item.
                    if (!isDuplicate)
                    {
                        continue;
                    }

                    // When two circles have matching points, they are duplicates only if their
                    // radii are exactly equal.
                    if (node.GetAnchor() == ElementKind.Circle && existing.GetAnchor() == ElementKind.Circle)
                    {
                        if (((BallNode) node).GetRadius() != ((BallNode) existing).GetRadius())
                        {
                            isDuplicate = false;
                        }

                        break;
                    }

                    // Two arcs need exactly equal Rotation. With the same Mirrored flag, they stay
                    // distinct when PointsDiffer reports different first points. With opposite
                    // flags, they stay distinct when Point3DEquals reports equal first points.
                    if (node.GetAnchor() == ElementKind.Arc && existing.GetAnchor() == ElementKind.Arc)
                    {
                        ArcShape nodeArc = (ArcShape) node;
                        ArcShape existingArc = (ArcShape) existing;

                        if (nodeArc.Rotation() != existingArc.Rotation())
                        {
                            isDuplicate = false;
                            break;
                        }

                        if (nodeArc.Mirrored() == existingArc.Mirrored())
                        {
                            if (ItemEditorWindow.PointsDiffer(node.GetPointSet()[0], existing.GetPointSet()[0], 186, 206))
                            {
                                isDuplicate = false;
                            }
                        }
                        else if (ChartModel.Point3DEquals(node.GetPointSet()[0], existing.GetPointSet()[0], 471, 447))
                        {
                            isDuplicate = false;
                        }
                    }

                    // Any other pair of kinds whose points match is treated as a duplicate.
                    break;
                }

                if (isDuplicate == false)
                {
                    result.Add(node);
                }
            }

            return result;
        }

        // Private Methods (3) 

        private Polygon2 CollectSegments(List<Polygon2> polygons, Polygon2 target, Polyline3D points, Object tag = null)
        {
            // Wraps the points in a new polygon. The points are appended to target when target is
            // empty or when its last end point meets the new polygon's first start point.
            // Otherwise the new polygon starts a separate entry in polygons.
            Polygon2 polygon = new Polygon2();

            polygon.AppendPoints(points, tag);

            if (target.Count == 0)
            {
                target.AddRange(polygon);
                return target;
            }

            // The squared distance is compared directly against ParallelTolerance.
            if (Point3DExtensions.DistanceSquared(
                target[target.Count - 1].GetEndPoint(),
                polygon[0].GetStartPoint())
                < CurveGeometry.ParallelTolerance)
            {
                target.AddRange(polygon);
                return target;
            }

            // The new polygon is returned so the caller continues appending to it.
            polygons.Add(polygon);
            return polygon;
        }

        private List<PathNode> BuildPolylines(List<Polygon2> polygons)
        {
            List<PathNode> result = new List<PathNode>();

            foreach (Polygon2 polygon in polygons)
            {
                // Each polygon's elements are appended in polygon order. Elements from different
                // polygons are never merged.
                result.AddRange(this.BuildElements(polygon));
            }

            return result;
        }

        private List<PathNode> BuildElements(Polygon2 polygon)
        {
            List<PathNode> result = new List<PathNode>();

            // An empty polygon yields an empty list.
            if (polygon.Count == 0)
            {
                return result;
            }

            // current holds the element under construction. It is added to result only when a
            // different element kind starts, or at the end.
            PathNode current = null;
            SweepShape line;

            foreach (ArcSegment segment in polygon)
            {
                if (segment.IsLine())
                {
                    // A line that follows a polyline extends it by its end point. For example,
                    // lines A→B and B→C give one polyline A,B,C.
                    if (current != null && current.GetAnchor() == ElementKind.Polyline)
                    {
                        current.AddPoint2(segment.GetEndPoint());
                        continue;
                    }

                    if (current != null)
                    {
                        result.Add(current);
                    }

                    // A new polyline starts with the segment's start and end points and takes that
                    // segment's tag.
                    current = new PathShape(
                        StringDecoder.DecodeString4(978986909),
                        Style, true);
                    current.AddPoint2(segment.GetStartPoint());
                    current.SetTag(segment.GetTag());
                    current.AddPoint2(segment.GetEndPoint());
                    continue;
                }

                // Large arcs and arcs sweeping exactly 360 degrees become circles instead of arcs.
                if (segment.IsLargeArc || (segment.IsArc && segment.SweepAngle == 360))
                {
                    if (current != null)
                    {
                        // A polyline holding only two points is replaced by a SweepShape before it
                        // is stored. It takes the tag of the current segment.
                        if (current.GetAnchor() == ElementKind.Polyline
                            && current.GetPointSet().Count == 2)
                        {
                            line = new SweepShape(
                                StringDecoder.DecodeString3(1596659218),
                                Style, true);
                            line.AddPoint2(current.GetPointSet().First());
                            line.AddPoint2(current.GetPointSet().Last());

                            line.SetTag(segment.GetTag());

                            current = line;
                        }

                        result.Add(current);
                    }

                    // The circle is defined by its center and end point, and its radius is
                    // computed from those two points.
                    current = new BallNode(
                        StringDecoder.DecodeText(1401822842),
                        Style, true);
                    current.AddPoint2(segment.GetCenterPoint());
                    current.AddPoint2(segment.GetEndPoint());
                    ((BallNode)current).ComputeRadius();
                    current.SetTag(segment.GetTag());
                    continue;
                }

                // Segments that are neither lines nor arcs are skipped, and current is left
                // untouched.
                if (!segment.IsArc)
                {
                    continue;
                }

                if (current != null)
                {
                    // If the previous element is an arc with the same center, it is not stored.
                    // Instead, the new segment's start moves back to that arc's first point, so
                    // arcs P→Q and Q→R around C become a single arc P→R.
                    if (current.GetAnchor() == ElementKind.Arc
                        && ChartModel.Point3DEquals(((ArcShape)current).Center(), segment.GetCenterPoint(), 486, 398))
                    {
                        segment.SetStartPoint(((ArcShape)current).GetPointSet().First());
                    }
                    else
                    {
                        if (current.GetAnchor() == ElementKind.Polyline
                            && current.GetPointSet().Count == 2)
                        {
                            line = new SweepShape(
                                StringDecoder.DecodeString3(1596659218),
                                Style, true);
                            line.AddPoint2(current.GetPointSet().First());
                            line.AddPoint2(current.GetPointSet().Last());

                            line.SetTag(segment.GetTag());

                            current = line;
                        }

                        result.Add(current);
                    }
                }

                // Arc points are stored as start, center and end. Mirrored follows the segment's
                // Clockwise flag, and the rotation is reset afterwards.
                current = new ArcShape(
                    StringDecoder.DecodeString2(417595552),
                    Style, true);
                current.AddPoint2(segment.GetStartPoint());
                current.AddPoint2(segment.GetCenterPoint());
                current.AddPoint2(segment.GetEndPoint());

                ((ArcShape)current).SetMirrored(segment.Clockwise);
                ((ArcShape)current).ResetRotation();

                current.SetTag(segment.GetTag());
            }

            // The last element is stored here. A two-point polyline is converted to a SweepShape
            // that keeps the polyline's own tag.
            if (current.GetAnchor() == ElementKind.Polyline
                && current.GetPointSet().Count == 2)
            {
                line = new SweepShape(
                    StringDecoder.DecodeText(1401822842),
                    Style,
                    true);
                line.AddPoint2(current.GetPointSet().First());
                line.AddPoint2(current.GetPointSet().Last());

                line.SetTag(current.GetTag());

                current = line;
            }

            result.Add(current);
            return result;
        }

        #endregion Methods 
    }
}
