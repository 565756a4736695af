/*
 * Extension methods over lists of SegmentPath panels: converting them to point lists, copying
 * them, changing their direction, taking their bounds, reading and writing nested panel lists as
 * binary records that start with a count, and triangulating a set of outlines. Triangulate nests
 * outlines by containment into polygons and feeds each polygon's contours to the shared
 * Tesselator.instance, indexing every vertex into one flattened coordinate array. It then expands
 * the returned fans, strips and separate triangles into a list of triangles. The group and layer
 * writers remove empty entries from the caller's lists before writing, and every reader appends to
 * the list it extends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public static class PanelExtensions
    {
        /// <summary>
        /// Converts each path in list order, so result[i] is the outline of paths[i]; an empty
        /// input gives an empty list.
        /// </summary>
        public static List<PointList> ToOutlines(this List<SegmentPath> paths)
        {
            List<PointList> result = new List<PointList>();

            foreach (SegmentPath path in paths)
                result.Add(path.ToPointList());

            return result;
        }

        public static List<PointList> ToBandOutlines(this List<ShapeChain> chains)
        {
            List<PointList> result = new List<PointList>();

            foreach (ShapeChain chain in chains)
                result.Add(chain.ToPointList());

            return result;
        }

        /// <summary>
        /// Reads only the first path's GetClockwise value, and an empty list counts as false.
        /// </summary>
        public static Boolean IsFirstClosed(this List<SegmentPath> paths)
        {
            if (paths.Count > 0)
                return paths[0].GetClockwise();
            else
                return false;
        }

        /// <summary>
        /// Acts only when the first path's GetClockwise value differs from value; it then reverses
        /// the list order in place and calls SetClockwise(value) on every path. A list whose first
        /// path already matches is left unchanged, even if later paths do not match.
        /// </summary>
        public static void SetFlipped(this List<SegmentPath> paths, Boolean value)
        {
            if (paths.Count > 0 && paths.IsFirstClosed() != value)
            {
                paths.Reverse();
                foreach (SegmentPath path in paths)
                    path.SetClockwise(value);
            }
        }

        /// <summary>
        /// Builds a new list holding path.Clone() for each path, in the same order.
        /// </summary>
        public static List<SegmentPath> CopyPanels(this List<SegmentPath> paths)
        {
            List<SegmentPath> result = new List<SegmentPath>();

            foreach (SegmentPath path in paths)
                result.Add(path.Clone());

            return result;
        }

        /// <summary>
        /// Copies one level deeper than CopyPanels, giving a new outer list and a new inner list
        /// per group.
        /// </summary>
        public static List<List<SegmentPath>> CopyPanelGroups(this List<List<SegmentPath>> groups)
        {
            List<List<SegmentPath>> result = new List<List<SegmentPath>>();

            foreach (List<SegmentPath> group in groups)
                result.Add(CopyPanels(group));

            return result;
        }

        /// <summary>
        /// Unlike SetFlipped, this has no guard on the current state: a non-empty list is always
        /// reversed in place, and ReverseSegments(value) is called on every path.
        /// </summary>
        public static void SetClosed(this List<SegmentPath> paths, Boolean value)
        {
            if (paths.Count > 0)
            {
                paths.Reverse();
                foreach (SegmentPath path in paths)
                    path.ReverseSegments(value);
            }
        }

        /// <summary>
        /// Calls SetDepth(value) on every Arc2 segment of every path, so all segments get the same
        /// value.
        /// </summary>
        public static void ScaleAll(this List<SegmentPath> paths, Double value)
        {
            foreach (SegmentPath path in paths)
                foreach (Arc2 segment in path)
                    segment.SetDepth(value);
        }

        /// <summary>
        /// An empty list yields a default Rect3D. Otherwise the bounds start from the first path's
        /// GetTotalArea and each later path's area is merged into them through the ref parameter.
        /// </summary>
        public static Rect3D GetBounds(this List<SegmentPath> paths)
        {
            if (paths.Count <= 0)
                return new Rect3D();

            Rect3D bounds = paths[0].GetTotalArea();

            for (int index = 1; index < paths.Count; index++)
                TrueTypeInterop.UnionInto(ref bounds, paths[index].GetTotalArea(), 135, 204);

            return bounds;
        }

        /// <summary>
        /// Reads a count and then that many paths, appending them after anything already in the
        /// list. This matches the layout WritePanels produces.
        /// </summary>
        public static void ReadPanels(this List<SegmentPath> paths, System.IO.BinaryReader reader)
        {
            Int32 count = SmoothingFilter.ReadInt(reader, 894, 796);
            SegmentPath path;

            for (Int32 index = 0; index < count; index++)
            {
                path = new SegmentPath();
                path.Read(reader);
                paths.Add(path);
            }
        }

        /// <summary>
        /// Writes the count first so ReadPanels knows how many Read calls to make.
        /// </summary>
        public static void WritePanels(this List<SegmentPath> paths, System.IO.BinaryWriter writer)
        {
            ItemListView.WriteValue(writer, paths.Count, 290, 339);

            foreach (SegmentPath path in paths)
                path.Write(writer);
        }

        /// <summary>
        /// Writes the name string before the count-prefixed paths, so a reader has to consume the
        /// name first.
        /// </summary>
        public static void WriteNamedPanels(this System.IO.BinaryWriter writer, String name, List<SegmentPath> paths)
        {
            PageSettings2.WriteString(writer, name, 1023, 947);
            paths.WritePanels(writer);
        }

        /// <summary>
        /// Each group is read as a nested ReadPanels record, mirroring WritePanelGroups.
        /// </summary>
        public static void ReadPanelGroups(this List<List<SegmentPath>> groups, System.IO.BinaryReader reader)
        {
            Int32 count = SmoothingFilter.ReadInt(reader, 321, 291);
            List<SegmentPath> group;

            for (Int32 index = 0; index < count; index++)
            {
                group = new List<SegmentPath>();
                PanelExtensions.ReadPanels(group, reader);
                groups.Add(group);
            }
        }

        /// <summary>
        /// Reads a count of layers, each of which is a full ReadPanelGroups record.
        /// </summary>
        public static void ReadPanelLayers(this List<List<List<SegmentPath>>> layers, System.IO.BinaryReader reader)
        {
            Int32 count = SmoothingFilter.ReadInt(reader, 668, 766);
            List<List<SegmentPath>> layer;

            for (Int32 index = 0; index < count; index++)
            {
                layer = new List<List<SegmentPath>>();
                PanelExtensions.ReadPanelGroups(layer, reader);
                layers.Add(layer);
            }
        }

        /// <summary>
        /// Empty groups are removed from the caller's list itself, not from a copy, so the written
        /// count matches the groups that follow. The index-- keeps adjacent empties from being
        /// skipped: for groups with sizes [2,0,0,3], removing index 1 and stepping back re-checks
        /// the second empty, leaving [2,3] and a count of 2.
        /// </summary>
        public static void WritePanelGroups(this List<List<SegmentPath>> groups, System.IO.BinaryWriter writer)
        {
            for (Int32 index = 0; index < groups.Count; index++)
                if (groups[index].Count == 0)
                    groups.RemoveAt(index--);

            ItemListView.WriteValue(writer, groups.Count, 203, 186);

            foreach (List<SegmentPath> group in groups)
                group.WritePanels(writer);
        }

        /// <summary>
        /// Removes empty layers in place, as WritePanelGroups does for groups. A layer that holds
        /// only empty groups still counts as non-empty here, so its count is written before
        /// WritePanelGroups removes those groups.
        /// </summary>
        public static void WritePanelLayers(this List<List<List<SegmentPath>>> layers, System.IO.BinaryWriter writer)
        {
            for (Int32 index = 0; index < layers.Count; index++)
                if (layers[index].Count == 0)
                    layers.RemoveAt(index--);

            ItemListView.WriteValue(writer, layers.Count, 369, 256);

            foreach (List<List<SegmentPath>> layer in layers)
                layer.WritePanelGroups(writer);
        }

        public static void WriteNamedPanelGroups(this System.IO.BinaryWriter writer, String name, List<List<SegmentPath>> groups)
        {
            PageSettings2.WriteString(writer, name, 477, 401);
            groups.WritePanelGroups(writer);
        }

        /// <summary>
        /// Returns triangles as three-point arrays, and an empty input returns an empty list. Each
        /// path is set with SetClockwise(false) before conversion, so this call changes the
        /// caller's paths.
        /// </summary>
        public static List<Point3D[]> Triangulate(this List<SegmentPath> paths)
        {
            List<Point3D[]> result = new List<Point3D[]>();
            List<Double> combined = new List<Double>();

            if (paths.Count == 0)
                return result;

            List<Int32[]> contourIndexList = new List<Int32[]>();
            List<Int32[]> indexList = new List<Int32[]>();
            List<PointList> outlines = new List<PointList>();

            foreach (SegmentPath path in paths)
            {
                path.SetClockwise(false);
                outlines.Add(path.ToPointList());
            }

            // The total point count sizes the tesselator reservation and the first block of the
            // coords array.
            Int32 totalVertices = 0;

            foreach (PointList outline in outlines)
                totalVertices += outline.Count;

            Tesselator.instance.ReserveVertices(totalVertices);

            // remaining is a working copy, so outlines keeps its order and outlines.IndexOf still
            // gives each contour's position in the flattened vertex layout.
            List<PointList> remaining = new List<PointList>(outlines);

            // Each pass takes remaining[0] as the outer contour, collects the outlines it contains
            // and removes them, and turns that group into one tesselator polygon. The loop ends
            // when every outline belongs to a group.
            while (remaining.Count > 0)
            {
                List<PointList> group = new List<PointList>();
                PointList outer = remaining[0];

                for (Int32 index = 1; index < remaining.Count; index++)
                {
                    if (ClickBinder2.Contains(outer, remaining[index]))
                    {
                        group.Add(remaining[index]);
                        remaining.RemoveAt(index);
                        index--;
                    }
                    else if (ClickBinder2.Contains(remaining[index], outer))
                    {
                        group.Add(outer);
                        remaining.Remove(outer);
                        outer = remaining[index - 1];
                        remaining.Remove(outer);
                        remaining.Insert(0, outer);
                        index = 0;
                    }
                }

                // The outer contour goes first in the group, ahead of the contours it contains.
                group.Insert(0, outer);
                remaining.Remove(outer);

                Int32[] outlineIndexes = new Int32[group.Count];
                Int32 position = 0;

                while (position < group.Count)
                {
                    outlineIndexes[position] = outlines.IndexOf(group[position]);
                    position++;
                }

                Tesselator.instance.StartPolygon();

                for (Int32 contour = 0; contour < group.Count; contour++)
                {
                    Int32 vertexIndex = 0;

                    // The global vertex index is the sum of the point counts of all earlier
                    // outlines plus the point's position, which matches the coords layout built
                    // after the loop. For outlines of 5 and 4 points, point 2 of the second
                    // outline gets index 5+2=7, with coordinates at coords[21..23].
                    for (Int32 k = 0; k < outlineIndexes[contour]; k++)
                        vertexIndex += outlines[k].Count;

                    Tesselator.instance.StartContour();

                    // The last point of each outline is not appended, which leaves one fewer
                    // vertex per contour than its point count.
                    for (Int32 k = 0; k < group[contour].Count - 1; k++)
                    {
                        Point3D point = group[contour][k];

                        // A zero Z only triggers Logger.Trace(); the vertex is still appended.
                        if (ArcShape3.ExtractZ(ref point, 287, 382) == 0d)
                            Logger.Trace();

                        Double[] vertex = new Double[3];
                        vertex[0] = CoordinateReader.ReadPointX(ref point, 877, 778);
                        vertex[1] = MainWindow.ReadPointY(ref point, 347, 373);
                        vertex[2] = ArcShape3.ExtractZ(ref point, 827, 858);
                        Tesselator.instance.AppendVertex(vertex, vertexIndex++);
                    }

                    Tesselator.instance.FinishContour();
                }

                Tesselator.instance.FinishPolygon();
                Tesselator.instance.ReadResults();

                // Coordinates the tesselator reports as combined are gathered across all polygons
                // and placed after the original vertices in coords.
                if (Tesselator.instance.CombinedCoords.Length > 0)
                    combined.AddRange(Tesselator.instance.CombinedCoords);

                Int32[] indices = Tesselator.instance.Indices;
                Int32[] contourIndexes = Tesselator.instance.ContourIndexes;
                contourIndexList.Add(contourIndexes);
                indexList.Add(indices);
            }

            // coords holds three doubles per vertex: every outline point in outline order,
            // followed by the combined coordinates. An index i in the tesselator output refers to
            // coords[3i..3i+2].
            Double[] coords = new Double[combined.Count + totalVertices * 3];
            Int32 coordIndex = 0;

            foreach (PointList outline in outlines)
            {
                foreach (Point3D vertex in outline)
                {
                    Point3D point = vertex;
                    coords[coordIndex++] = CoordinateReader.ReadPointX(ref point, 191, 216);
                    coords[coordIndex++] = MainWindow.ReadPointY(ref point, 218, 244);
                    coords[coordIndex++] = ArcShape3.ExtractZ(ref point, 255, 158);
                }
            }

            for (Int32 index = 0; index < combined.Count; index++)
                coords[coordIndex++] = combined[index];

            for (Int32 polygon = 0; polygon < contourIndexList.Count; polygon++)
            {
                Int32[] contours = contourIndexList[polygon];
                Int32[] indices = indexList[polygon];

                // contours holds pairs of (vertex count, primitive type). A primitive's start in
                // indices is the sum of the counts of the earlier pairs: for pairs (4,0),(6,1),
                // the second primitive reads indices[4..9].
                for (Int32 entry = 0; entry < contours.Length; entry += 2)
                {
                    Int32[] primitive = new Int32[contours[entry]];
                    Int32 offset = 0;

                    for (Int32 k = 0; k < entry; k += 2)
                        offset += contours[k];

                    for (Int32 k = 0; k < primitive.Length; k++)
                        primitive[k] = indices[offset + k];

                    switch (contours[entry + 1])
                    {
                        case 0:
                            {
                                // triangle fan
                                List<Point3D> fan = new List<Point3D>();

                                for (Int32 k = 0; k < primitive.Length; k++)
                                    fan.Add(new Point3D(coords[primitive[k] * 3], coords[primitive[k] * 3 + 1], coords[primitive[k] * 3 + 2]));

                                // A fan of n points yields n-2 triangles sharing fan[0]; 4 points
                                // give (0,1,2) and (0,2,3).
                                if (fan.Count >= 3)
                                {
                                    Point3D center = fan[0];
                                    result.Add(new Point3D[] { center, fan[1], fan[2] });

                                    for (Int32 k = 2; k < fan.Count - 1; k++)
                                        result.Add(new Point3D[] { center, fan[k], fan[k + 1] });
                                }
                                break;
                            }
                        case 1:
                            {
                                // triangle strip
                                List<Point3D> strip = new List<Point3D>();

                                for (Int32 k = 0; k < primitive.Length; k++)
                                    strip.Add(new Point3D(coords[primitive[k] * 3], coords[primitive[k] * 3 + 1], coords[primitive[k] * 3 + 2]));

                                if (strip.Count >= 3)
                                {
                                    result.Add(new Point3D[] { strip[0], strip[1], strip[2] });

                                    // Alternating the vertex order keeps every strip triangle
                                    // wound the same way. For 5 points the triangles are (0,1,2),
                                    // (1,3,2) and (2,3,4).
                                    Boolean swap = true;
                                    for (Int32 k = 1; k < strip.Count - 2; k++)
                                    {
                                        if (swap)
                                            result.Add(new Point3D[] { strip[k], strip[k + 2], strip[k + 1] });
                                        else
                                            result.Add(new Point3D[] { strip[k], strip[k + 1], strip[k + 2] });

                                        swap = !swap;
                                    }
                                }
                                break;
                            }
                        case 2:
                            {
                                // separate triangles
                                for (Int32 k = 0; k < primitive.Length; k += 3)
                                {
                                    Point3D first = new Point3D(coords[primitive[k] * 3], coords[primitive[k] * 3 + 1], coords[primitive[k] * 3 + 2]);
                                    Point3D second = new Point3D(coords[primitive[k + 1] * 3], coords[primitive[k + 1] * 3 + 1], coords[primitive[k + 1] * 3 + 2]);
                                    Point3D third = new Point3D(coords[primitive[k + 2] * 3], coords[primitive[k + 2] * 3 + 1], coords[primitive[k + 2] * 3 + 2]);
                                    result.Add(new Point3D[] { first, second, third });
                                }
                                break;
                            }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Processes paths from the second onward, rotating each so it starts at the segment whose
        /// StartPoint is nearest to the start of the path before it. Because the previous path has
        /// already been rotated, the alignment carries along the chain. Each path after the first
        /// must have at least one segment, since current[0] is read.
        /// </summary>
        public static void OrderPanelsChain(this List<SegmentPath> paths)
        {
            Int32 index = 1;

            while (index < paths.Count)
            {
                SegmentPath previous = paths[index - 1];
                SegmentPath current = paths[index];

                Point3D start = previous[0].StartPoint;
                Int32 nearest = 0;

                Double nearestDistance = PointMath.Distance(start, current[0].StartPoint);
                for (Int32 segment = 1; segment < current.Count; segment++)
                {
                    Double distance = PointMath.Distance(start, current[segment].StartPoint);
                    // The strict comparison keeps the earliest segment when distances tie, and a
                    // nearest index of 0 leaves the path unrotated.
                    if (distance < nearestDistance)
                    {
                        nearest = segment;
                        nearestDistance = distance;
                    }
                }

                if (nearest > 0)
                    current.RotateStart(nearest);
                index++;
            }
        }

        internal static double Atan2OrMin(double first, double second, int key1, int key2)
        {
            // The two int arguments pick the result: Math.Atan2(first, second) when their XOR
            // equals 11, otherwise the smaller of the two values.
            if ((key2 ^ key1) == 11)
                return Math.Atan2(first, second);
            return Math.Min(first, second);
        }

        internal static int GetMinutes(ref TimeSpan span, int key1, int key2)
        {
            // TimeSpan.Minutes is only the minutes component, from -59 to 59, not TotalMinutes; 1
            // h 30 min gives 30.
            return span.Minutes;
        }

        internal static System.Drawing.Image LoadImage(string fileName, int key1, int key2)
        {
            // Image.FromFile throws if the file is missing or is not a supported image format.
            return System.Drawing.Image.FromFile(fileName);
        }

        internal static System.Windows.Media.Typeface GetTypeface(System.Windows.Media.TextFormatting.TextRunProperties properties, int key1, int key2)
        {
            return properties.Typeface;
        }

        internal static void ApplyTransform(SlimDX.Direct3D9.Sprite sprite, SlimDX.Matrix transform, int key1, int key2)
        {
            sprite.Transform = transform;
        }
    }
}
