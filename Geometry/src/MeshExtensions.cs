/*
 * Extension helpers for lists of Polygon2, Outline2 and Contour: they convert them to point
 * outlines, reorder or clone whole lists, combine 3D bounds, read and write count-prefixed binary
 * streams, repeatedly split pieces with SplitByChain or Subdivide, and triangulate. Each binary
 * level is an Int32 count followed by its items, and DistanceMath and PointComparer mirror the
 * layout that WriteNestedItems and WriteNestedGroups produce. BuildTriangles and Triangulate both
 * reduce their input to Polyline3D outlines for TriangulateOutlines, which drives the shared
 * Tesselator.Instance one nesting group at a time and rebuilds triangles from its output. Several
 * methods change the caller's list or its items in place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Media3D;
namespace Geometry
{
    public static partial class MeshExtensions
    {
        #region Conversions
        /// <summary>
        /// Maps each polygon to its ToPoints outline, keeping the input order; an empty list gives
        /// an empty result.
        /// </summary>
        public static List<Polyline3D> ConvertToKeys(this List<Polygon2> polygons)
        {
            List<Polyline3D> result = new List<Polyline3D>();
            foreach (Polygon2 polygon in polygons)
            {
                result.Add(polygon.ToPoints());
            }
            return result;
        }

        /// <summary>
        /// Same mapping for outlines through GetPoints, one result per outline in input order.
        /// </summary>
        public static List<Polyline3D> ConvertRowsToKeys(this List<Outline2> outlines)
        {
            var result = new List<Polyline3D>();
            foreach (Outline2 outline in outlines)
            {
                result.Add(outline.GetPoints());
            }
            return result;
        }
        #endregion
        #region Polygon lists

        /// <summary>
        /// An empty list counts as false; otherwise only the first polygon's HasSingleSegment
        /// decides the answer.
        /// </summary>
        public static bool IsFirstItemSet(this List<Polygon2> polygons) {return polygons.Count <= 0 ? false : polygons[0].HasSingleSegment();}
        /// <summary>
        /// The list order is reversed only when the first polygon's HasSingleSegment result differs
        /// from flag, and that check runs before IsClosed2(flag) is applied to every polygon.
        /// </summary>
        public static void ApplyFlagToAll(this List<Polygon2> polygons, bool flag) {if (polygons.Count > 0 && IsFirstItemSet(polygons) != flag) {polygons.Reverse();} foreach (Polygon2 polygon in polygons) {polygon.IsClosed2(flag);}}
        /// <summary>
        /// Builds a new list holding Clone() of each polygon, so the input list itself is left
        /// untouched.
        /// </summary>
        public static List<Polygon2> ProjectItems(this List<Polygon2> polygons) {var result = new List<Polygon2>(); foreach (Polygon2 polygon in polygons) {result.Add(polygon.Clone());} return result;}
        /// <summary>
        /// Clones a two-level list group by group through ProjectItems, keeping the group order.
        /// </summary>
        public static List<List<Polygon2>> ProjectNestedItems(this List<List<Polygon2>> groups) {var result = new List<List<Polygon2>>(); foreach (List<Polygon2> group in groups) {result.Add(group.ProjectItems());} return result;}
        /// <summary>
        /// Unlike ApplyFlagToAll, this reverses the list order whenever it is non-empty, then calls
        /// ReverseSegments(flag) on each polygon.
        /// </summary>
        public static void ReverseAndApplyFlag(this List<Polygon2> polygons, bool flag) {if (polygons.Count > 0) {polygons.Reverse();} foreach (Polygon2 polygon in polygons) {polygon.ReverseSegments(flag);}}
        /// <summary>
        /// Calls SetElevation(value) on every ArcSegment of every polygon, modifying the polygons
        /// in place.
        /// </summary>
        public static void ApplyValueToAll(this List<Polygon2> polygons, double value) { foreach (Polygon2 polygon in polygons) { foreach (ArcSegment segment in polygon) {segment.SetElevation(value);}}}
        /// <summary>
        /// Starts from the first polygon's box instead of new Rect3D() because that default box
        /// sits at the origin with zero size, and a union with it would pull the origin into the
        /// bounds. An empty list returns that default box.
        /// </summary>
        public static Rect3D ComputeBounds(this List<Polygon2> polygons) {if (polygons.Count <= 0) {return new Rect3D();} var bounds = polygons[0].ComputeBounds3D(); for (var index = 1; index < polygons.Count; index++) {bounds.Union(polygons[index].ComputeBounds3D());} return bounds;}
        /// <summary>
        /// Same bounds union for contours, again seeded with the first contour's box so the origin
        /// is not included.
        /// </summary>
        public static Rect3D ComputeBounds(this List<Contour> contours) {if (contours.Count <= 0) {return new Rect3D();} var bounds = contours[0].ComputeBounds3D(); for (var index = 1; index < contours.Count; index++) {bounds.Union(contours[index].ComputeBounds3D());} return bounds;}

        #endregion
        #region File operations 
        /// <summary>
        /// Reads an Int32 count and then that many polygons, appending them to the existing list
        /// rather than replacing its contents.
        /// </summary>
        public static void ReadItems(this List<Polygon2> polygons, BinaryReader reader) {int count = reader.ReadInt32(); for (var index = 0; index < count; index++) {var polygon = new Polygon2();polygon.ReadSegments(reader);polygons.Add(polygon);}}
        /// <summary>
        /// Writes an Int32 count followed by each polygon's segments, the layout ReadItems expects.
        /// </summary>
        public static void WriteItems(this List<Polygon2> polygons, BinaryWriter writer) {writer.Write(polygons.Count);foreach (Polygon2 polygon in polygons) {polygon.WriteSegments(writer);}}
        /// <summary>
        /// BinaryWriter.Write(string) stores the name with a length prefix ahead of the
        /// count-prefixed polygon list.
        /// </summary>
        public static void WriteNamedItems(this BinaryWriter writer, string name,List<Polygon2> polygons) {writer.Write(name);polygons.WriteItems(writer);}
        /// <summary>
        /// Reads a two-level list: an Int32 group count, then one ReadItems block per group,
        /// appended to groups.
        /// </summary>
        public static void DistanceMath(this List<List<Polygon2>> groups, BinaryReader reader){var count = reader.ReadInt32();for(var index = 0; index < count; index++){var group = new List<Polygon2>();group.ReadItems(reader); groups.Add(group);}}
        /// <summary>
        /// Reads a three-level list: an Int32 layer count, then one DistanceMath block per layer.
        /// </summary>
        public static void PointComparer(this List<List<List<Polygon2>>> layers,BinaryReader reader) {var count = reader.ReadInt32();for (var index = 0; index < count; index++) {var layer = new List<List<Polygon2>>();layer.DistanceMath(reader);layers.Add(layer);}}
        /// <summary>
        /// Empty groups are removed from the caller's list before the count is written, and index--
        /// rechecks the slot that shifts down after each removal. For groups of sizes [2, 0, 0, 3],
        /// the list becomes [2, 3] and the written count is 2.
        /// </summary>
        public static void WriteNestedItems(this List<List<Polygon2>> groups, BinaryWriter writer) {for (var index = 0; index < groups.Count; index++) {if (groups[index].Count == 0) {groups.RemoveAt(index--);}}writer.Write(groups.Count);foreach (List<Polygon2> group in groups) {group.WriteItems(writer);}}
        /// <summary>
        /// Removes empty layers the same way before writing the count. A layer holding only empty
        /// groups is still counted here, and WriteNestedItems then writes 0 groups for it.
        /// </summary>
        public static void WriteNestedGroups(this List<List<List<Polygon2>>> layers, BinaryWriter writer) {for (var index = 0; index < layers.Count; index++) {if (layers[index].Count == 0) {layers.RemoveAt(index--);}}writer.Write(layers.Count);foreach (List<List<Polygon2>> layer in layers) {layer.WriteNestedItems(writer);}}
        /// <summary>
        /// Writes the length-prefixed name followed by the two-level block.
        /// </summary>
        public static void WriteNamedNestedItems(this BinaryWriter writer, string name, List<List<Polygon2>> groups) {writer.Write(name);groups.WriteNestedItems(writer);}
        #endregion
        #region Triangulation


        /// <summary>
        /// Calls IsClosed2(false) on every input polygon before taking its points, so the caller's
        /// polygons are changed.
        /// </summary>
        public static List<Point3D[]> BuildTriangles(this List<Polygon2> polygons)
        {
            if (polygons.Count == 0) {return new List<Point3D[]>();}
            var outlines = new List<Polyline3D>();
            foreach (Polygon2 polygon in polygons) {polygon.IsClosed2(false);outlines.Add(polygon.ToPoints());}
            return TriangulateOutlines(outlines);
        }

        /// <summary>
        /// The same for contours (edges are ArcEdge): every contour is turned counterclockwise
        /// (EnsureOrientation(false)) before its points are taken, so the input list is changed.
        /// </summary>
        public static List<Point3D[]> Triangulate(List<Contour> contours)
        {
            if (contours.Count == 0) {return new List<Point3D[]>();}
            var outlines = new List<Polyline3D>();
            foreach (Contour contour in contours) {contour.EnsureOrientation(false);outlines.Add(new Polyline3D(contour.ToPoints()));}
            return TriangulateOutlines(outlines);
        }

        /// <summary>
        /// Turns closed outlines into triangles, and a triangle's points can also come from
        /// coordinates the tesselator creates (CombinedCoords). Vertex numbers fed to the
        /// tesselator are positions in one flat array of every outline's points in list order.
        /// Those points are laid out in coords after all groups are tessellated, and the extra
        /// coordinates are appended after them.
        /// </summary>
        private static List<Point3D[]> TriangulateOutlines(List<Polyline3D> outlines)
        {
            var triangles = new List<Point3D[]>();
            var extraCoords = new List<double>();
            var primitiveLists = new List<int[]>();
            var indexLists = new List<int[]>();
            int vertexCount = 0;
            foreach (Polyline3D outline in outlines) {vertexCount += outline.Count;}
            // Reserves room for the points of every outline, including the last point of each
            // outline, which is never passed as a vertex.
            Tesselator.Instance.ReserveVertices(vertexCount);
            // Outlines are taken from a working copy so that outlines keeps the original order
            // that vertex offsets depend on.
            var pending = new List<Polyline3D>(outlines);
            while (pending.Count > 0)
            {
                var group = new List<Polyline3D>();
                var outer = pending[0];
                // Gathers every pending outline that the current outer one fully contains. When a
                // pending outline contains the outer one instead, it becomes the new outer and the
                // old outer joins the group.
                for (var index = 1; index < pending.Count; index++)
                {
                    if (PointListExtensions.ContainsAll(outer, pending[index]))
                    {
                        group.Add(pending[index]);pending.RemoveAt(index);index--;
                    }
                    else if (PointListExtensions.ContainsAll(pending[index], outer))
                    {
                        // Removing the old outer from slot 0 shifts the container down one place,
                        // so pending[--index] is the container. It is moved to slot 0, and index =
                        // 0 makes the scan restart at slot 1 after the loop increment.
                        group.Add(outer);pending.Remove(outer);outer = pending[--index];pending.Remove(outer);
                        pending.Insert(0, outer);index = 0;
                    }
                }
                // The enclosing outline goes first in the group and is submitted before the
                // outlines it contains.
                group.Insert(0, outer);
                pending.Remove(outer);
                var groupIndices = new int[group.Count];
                // IndexOf recovers each outline's position in the original list so its vertex
                // numbers line up with coords.
                for (var index = 0; index < group.Count; index++) {groupIndices[index] = outlines.IndexOf(group[index]);}
                Tesselator.Instance.StartPolygon();
                for (var contour = 0; contour < group.Count; contour++)
                {
                    var offset = 0;
                    // The offset is the total point count of every earlier outline. For outlines
                    // of 5, 4 and 6 points, the third starts at 9.
                    for (var previous = 0; previous < groupIndices[contour]; previous++) {offset += outlines[previous].Count;}
                    Tesselator.Instance.StartContour();
                    // Stops one short of the end, so the last point of each outline is never
                    // submitted, while its slot in coords still counts in the offsets.
                    for (var vertex = 0; vertex < group[contour].Count - 1; vertex++)
                    {
                        Point3D point = group[contour][vertex];
                        if (point.Z == 0d) {FileLogger.Flush();}
                        Tesselator.Instance.AddVertexCoords(new double[]{point.X, point.Y, point.Z}, offset++);
                    }
                    Tesselator.Instance.FinishContour();
                }
                Tesselator.Instance.FinishPolygon();
                Tesselator.Instance.Tessellate();
                // Extra coordinates from every group are collected in order and later placed after
                // the outline points.
                if (Tesselator.Instance.CombinedCoords.Length > 0) {extraCoords.AddRange(Tesselator.Instance.CombinedCoords);}
                int[] indices = Tesselator.Instance.Indices;
                int[] indexes = Tesselator.Instance.Indexes;
                // Indexes holds (vertex count, primitive type) pairs, and Indices holds the vertex
                // numbers for those primitives back to back.
                primitiveLists.Add(indexes);
                indexLists.Add(indices);
            }
            // Three doubles per outline point, followed by the extra coordinates.
            var coords = new double[extraCoords.Count + vertexCount * 3];
            var position = 0;
            foreach (Polyline3D outline in outlines)
            {
                foreach (Point3D point in outline) {coords[position++] = point.X;coords[position++] = point.Y;coords[position++] = point.Z;}
            }
            for (var index = 0; index < extraCoords.Count; index++) {coords[position++] = extraCoords[index];}
            for (var groupIndex = 0; groupIndex < primitiveLists.Count; groupIndex++)
            {
                int[] primitives = primitiveLists[groupIndex];
                int[] indices = indexLists[groupIndex];
                for (var primitive = 0; primitive < primitives.Length; primitive += 2)
                {
                    var vertexIndices = new int[primitives[primitive]];
                    var start = 0;
                    // A primitive's first vertex number is the sum of the counts of the pairs
                    // before it. For pairs (4,0),(5,1),(3,2), the third primitive starts at 9.
                    for (var previous = 0; previous < primitive; previous += 2) {start += primitives[previous];}
                    for (var index = 0; index < vertexIndices.Length; index++) {vertexIndices[index] = indices[start + index];}
                    switch (primitives[primitive + 1])
                    {
                        // Type 0 is a fan: every triangle shares the first vertex. Five vertices
                        // give (0,1,2), (0,2,3) and (0,3,4).
                        case 0:
                        {
                            var fan = new List<Point3D>();
                            for (var index = 0; index < vertexIndices.Length; index++) {fan.Add(new Point3D(coords[vertexIndices[index] * 3], coords[vertexIndices[index] * 3 + 1], coords[vertexIndices[index] * 3 + 2]));}
                            // Fans and strips with fewer than three vertices produce no triangle.
                            if (fan.Count < 3) {break;}
                            Point3D hub = fan[0];
                            triangles.Add(new Point3D[]{hub, fan[1], fan[2]});
                            for (var index = 2; index < fan.Count - 1; index++) {triangles.Add(new Point3D[]{hub, fan[index], fan[index + 1]});}
                            break;
                        }
                        // Type 1 is a strip: each new vertex forms a triangle with the two before
                        // it. The order is swapped on alternate triangles so they all keep the
                        // same winding. Five vertices give (0,1,2), (1,3,2) and (2,3,4).
                        case 1:
                        {
                            var strip = new List<Point3D>();
                            for (var index = 0; index < vertexIndices.Length; index++) {strip.Add(new Point3D(coords[vertexIndices[index] * 3], coords[vertexIndices[index] * 3 + 1], coords[vertexIndices[index] * 3 + 2]));}
                            if (strip.Count < 3) {break;}
                            triangles.Add(new Point3D[]{strip[0], strip[1], strip[2]});
                            var flip = true;
                            for (var index = 1; index < strip.Count - 2; index++)
                            {
                                if (flip) {triangles.Add(new Point3D[]{strip[index], strip[index + 2], strip[index + 1]});}
                                else {triangles.Add(new Point3D[]{strip[index], strip[index + 1], strip[index + 2]});}
                                flip = !flip;
                            }
                            break;
                        }
                        // Type 2 lists independent triangles, three vertex numbers each. Any other
                        // type is skipped without producing triangles.
                        case 2:
                        {
                            for (var index = 0; index < vertexIndices.Length; index += 3)
                            {
                                var first = new Point3D(coords[vertexIndices[index] * 3], coords[vertexIndices[index] * 3 + 1], coords[vertexIndices[index] * 3 + 2]);
                                var second = new Point3D(coords[vertexIndices[index + 1] * 3], coords[vertexIndices[index + 1] * 3 + 1], coords[vertexIndices[index + 1] * 3 + 2]);
                                var third = new Point3D(coords[vertexIndices[index + 2] * 3], coords[vertexIndices[index + 2] * 3 + 1], coords[vertexIndices[index + 2] * 3 + 2]);
                                triangles.Add(new Point3D[]{first, second, third});
                            }
                            break;
                        }
                    }
                }
            }
            return triangles;
        }




        /// <summary>
        /// For each polygon after the first, it finds the segment whose start point lies nearest,
        /// by squared distance, to the start of the previous polygon's first segment. That index is
        /// passed to Rotate. The previous polygon may itself have been rotated one step earlier, so
        /// the alignment chains down the list. On ties the earliest segment wins, and lists of zero
        /// or one polygon are left unchanged.
        /// </summary>
        public static void MergeNearestPoints(this List<Polygon2> polygons) {
            int index = 1;
            while (index < polygons.Count) {
                Polygon2 previous = polygons[index - 1];
                Polygon2 current = polygons[index];
                Point3D start = previous[0].GetStartPoint();
                int nearest = 0;
                double nearestDistance = Point3DExtensions.DistanceSquared(start, current[0].GetStartPoint());
                for (var segment = 1; segment < current.Count; segment++) {double distance = Point3DExtensions.DistanceSquared(start, current[segment].GetStartPoint());if (distance < nearestDistance) {nearest = segment;nearestDistance = distance;}}
                if (nearest > 0) {
                    current.Rotate(nearest);}index++;}}
        /// <summary>
        /// Tries SplitByChain on every pair. When a pair yields parts, both inputs are dropped and
        /// the parts are set aside, the higher index being removed first so the lower one still
        /// points at the right item.
        /// </summary>
        public static List<Polygon2> MergeConnected(this List<Polygon2> polygons)
        {
            var result = new List<Polygon2>();
            var remaining = new List<Polygon2>(polygons);
            var split = new List<Polygon2>();
            // ResetCache runs on every input polygon before any splitting.
            foreach (Polygon2 polygon in polygons) { polygon.ResetCache();}
            for (int first = 0; first < remaining.Count - 1; first++)
            {
                for (int second = first + 1; second < remaining.Count; second++)
                {
                    var parts = remaining[first].SplitByChain(remaining[second]);
                    if (parts.Count > 0)
                    {
                        remaining.RemoveAt(second);
                        remaining.RemoveAt(first);
                        split.AddRange(parts);
                    }
                }
            }
            // Set-aside parts are mixed back in and the pairwise pass repeats until a pass yields
            // no parts. The loop also ends once remaining is empty, and any pending parts are then
            // returned without another pass.
            while (split.Count > 0 && remaining.Count > 0)
            {
                remaining.AddRange(split);
                split.Clear();
                for (int first = 0; first < remaining.Count - 1; first++)
                {
                    for (int second = first + 1; second < remaining.Count; second++)
                    {
                        var parts = remaining[first].SplitByChain(remaining[second]);
                        if (parts.Count > 0)
                        {
                            remaining.RemoveAt(second);
                            remaining.RemoveAt(first);
                            split.AddRange(parts);
                        }
                    }
                }
            }
            // The result lists parts still set aside first, followed by the polygons that no pass
            // split.
            result.AddRange(split);result.AddRange(remaining);
            return result;
        }
        /// <summary>
        /// Same repeated pairwise splitting for outlines, using Subdivide and starting from a
        /// ResetGeometry call on every input.
        /// </summary>
        public static List<Outline2> MergeConnectedRows(this List<Outline2> outlines)
        {
            var result = new List<Outline2>();
            var remaining = new List<Outline2>(outlines);
            var split = new List<Outline2>();
            foreach (Outline2 outline in outlines){outline.ResetGeometry();}
            for (int first = 0; first < remaining.Count - 1; first++) {
                for (int second = first + 1; second < remaining.Count; second++) {
                    var parts = remaining[first].Subdivide(remaining[second]);
                    if (parts.Count > 0) {
                        remaining.RemoveAt(second);
                        remaining.RemoveAt(first);
                        split.AddRange(parts);
                    }
                }
            }
            // The loop repeats while the last pass produced parts and unsplit outlines remain, as
            // in MergeConnected.
            while (split.Count > 0 && remaining.Count > 0) {
                remaining.AddRange(split);
                split.Clear();
                for (int first = 0; first < remaining.Count - 1; first++) {
                    for (int second = first + 1; second < remaining.Count; second++) {
                        var parts = remaining[first].Subdivide(remaining[second]);
                        if (parts.Count > 0) {
                            remaining.RemoveAt(second);
                            remaining.RemoveAt(first);
                            split.AddRange(parts);
                        }
                    }
                }
            }
            result.AddRange(split);result.AddRange(remaining);
            return result;
        }
        /// <summary>
        /// A polygon whose SplitIntoPolygons call gives parts is replaced by those parts, and
        /// otherwise it is kept as it is.
        /// </summary>
        public static List<Polygon2> SplitByCriteria(this List<Polygon2> polygons,ItemFilter filter) {var result = new List<Polygon2>();foreach (var polygon in polygons) {var parts = polygon.SplitIntoPolygons(filter);if (parts.Count > 0) {result.AddRange(parts);continue;}result.Add(polygon);}return result;}
        /// <summary>
        /// One ToChain result per polygon, in input order.
        /// </summary>
        public static List<Outline2> ToRows(this List<Polygon2> polygons) {var result = new List<Outline2>();foreach (var polygon in polygons) {result.Add(polygon.ToChain());}return result;}
        /// <summary>
        /// One ToSegmentList result per outline, in input order.
        /// </summary>
        public static List<Polygon2> ToItems(this List<Outline2> outlines) {var result = new List<Polygon2>();foreach (var outline in outlines) {result.Add(outline.ToSegmentList());}return result;}
        /// <summary>
        /// When both factors are 0 the same list instance is returned with nothing copied.
        /// Otherwise every polygon is cloned and ResizeSegments(x, y) is applied to the clone, even
        /// when only one factor is 0.
        /// </summary>
        public static List<Polygon2> ScaleAll(this List<Polygon2> polygons, double x, double y) {if (x == 0.0 && y == 0.0) {return polygons;}var result = new List<Polygon2>();foreach (Polygon2 polygon in polygons) {var copy = polygon.Clone();copy.ResizeSegments(x, y);result.Add(copy);}return result;}
        #endregion
    }
}
