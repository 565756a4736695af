/*
 * Tests whether a point lies inside a shape made of straight and arc edges, and reads and writes
 * edge lists and groups of edge lists through BinaryReader and BinaryWriter. ContainsPoint first
 * checks each edge's round part against its pivot and weight, then falls back to an even-odd
 * crossing count over the edges' start points. Each read method follows its write counterpart: a
 * count, then that many items, with an edge stored as a flag and two points, plus a pivot and a
 * flipped flag when the edge is closed. The remaining internal helpers each wrap one framework
 * call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using AvalonDock;

namespace Geometry
{
    public static partial class PathExtensions
    {
        /// <summary>
        /// The edges are treated as one outline joined end to start. The list needs at least one
        /// edge, because the crossing test indexes edges[0] and the last edge, which throws on an
        /// empty list. The list is changed during the call and restored before the final return.
        /// </summary>
        public static bool ContainsPoint(this List<CurveSegment> edges, Point point)
        {
            foreach (CurveSegment edge in edges)
            {
                // An empty edge counts as a full disc: any point within the weight's distance of
                // the pivot is inside.
                if (edge.GetIsEmpty() && PointExtensions.Distance(edge.GetPivot(), point) <= edge.GetWeight())
                {
                    return true;
                }
                // A closed edge counts only if the point lies within that disc and its angle from
                // the pivot falls inside the edge's angular span, as compared below.
                if (edge.GetIsClosed() && PointExtensions.Distance(edge.GetPivot(), point) <= edge.GetWeight())
                {
                    double pointAngle = PointExtensions.AngleTo(edge.GetPivot(), point);
                    double startAngle = PointExtensions.AngleTo(edge.GetPivot(), edge.GetStartPoint());
                    double endAngle = PointExtensions.AngleTo(edge.GetPivot(), edge.GetEndPoint());
                    // Flipped spans run from startAngle up to endAngle. When startAngle is larger
                    // the span wraps, so the point must be below endAngle or above startAngle. The
                    // comparisons are strict, so boundary angles are excluded.
                    if (edge.GetIsFlipped())
                    {
                        if (startAngle < endAngle && pointAngle > startAngle && pointAngle < endAngle)
                        {
                            return true;
                        }
                        if (startAngle > endAngle && (pointAngle < endAngle || pointAngle > startAngle))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        // Unflipped spans are the reverse, running from endAngle up to startAngle,
                        // and they wrap when startAngle is the smaller angle.
                        if (startAngle > endAngle && startAngle > pointAngle && endAngle < pointAngle)
                        {
                            return true;
                        }
                        if (startAngle < endAngle && (pointAngle < startAngle || pointAngle > endAngle))
                        {
                            return true;
                        }
                    }
                }
            }

            // Even-odd ray casting: each polygon side that straddles point.Y and crosses the
            // horizontal line to the right of the point toggles inside.
            bool inside = false;
            // A temporary segment from the last edge's end to the first edge's start closes the
            // outline, so its start point becomes the final vertex. The segment is removed again
            // before returning.
            edges.Add(new CurveSegment(edges[edges.Count - 1].GetEndPoint(), edges[0].GetStartPoint()));
            int j = edges.Count - 1;
            // j trails i by one and starts at the last vertex, so each pair covers one polygon
            // side, including the wrap from last to first.
            for (int i = 0; i < edges.Count; j = i++)
            {
                Point current = edges[i].GetStartPoint();
                Point previous = edges[j].GetStartPoint();
                // The straddle check guarantees that previous.Y and current.Y differ, so the
                // division never divides by zero. Example: take starts (0,0),(2,0),(2,2),(0,2)
                // with a last end of (0,0), and point (1,1). The side from (2,0) to (2,2) crosses
                // at x = 2, and 1 < 2 toggles inside. The side from (0,2) to (0,0) crosses at x =
                // 0, and 1 < 0 fails, so the result is true.
                if ((current.Y > point.Y) != (previous.Y > point.Y)
                    && point.X < (previous.X - current.X) * (point.Y - current.Y) / (previous.Y - current.Y) + current.X)
                {
                    inside = !inside;
                }
            }
            edges.RemoveAt(edges.Count - 1);
            return inside;
        }

        /// <summary>
        /// The leading flag chooses the edge type: when it is set, three points and a second flag
        /// build an ArcSpan, otherwise two points build a plain CurveSegment. C# evaluates
        /// arguments left to right, so the ReadPoint calls consume the stream in the order they
        /// appear, which is the order WriteEdge writes its points.
        /// </summary>
        public static CurveSegment ReadEdge(this BinaryReader reader)
        {
            if (SceneElement.ReadFlag(reader, 713, 736))
            {
                return new ArcSpan(BinaryExtensions.ReadPoint(reader), BinaryExtensions.ReadPoint(reader), BinaryExtensions.ReadPoint(reader), SceneElement.ReadFlag(reader, 579, 618));
            }
            return new CurveSegment(BinaryExtensions.ReadPoint(reader), BinaryExtensions.ReadPoint(reader));
        }

        public static List<CurveSegment> ReadEdges(this BinaryReader reader)
        {
            List<CurveSegment> list = new List<CurveSegment>();
            // The count is read first, then exactly that many edges. A count of zero or less
            // yields an empty list.
            int edgeCount = MainWindow2.ReadInt(reader, 398, 420);
            for (int i = 0; i < edgeCount; i++)
            {
                list.Add(reader.ReadEdge());
            }
            return list;
        }

        public static List<List<CurveSegment>> ReadEdgeGroups(this BinaryReader reader)
        {
            List<List<CurveSegment>> list = new List<List<CurveSegment>>();
            // Each group is a full count-prefixed edge list, read by ReadEdges.
            int groupCount = MainWindow2.ReadInt(reader, 437, 415);
            for (int i = 0; i < groupCount; i++)
            {
                list.Add(reader.ReadEdges());
            }
            return list;
        }

        public static void WriteNamedEdgeGroups(this BinaryWriter writer, string name, List<List<CurveSegment>> groups)
        {
            // The name is written first, so a reader must consume it before calling
            // ReadEdgeGroups.
            ResourceDisposer.WriteName(writer, name, 162, 151);
            writer.WriteEdgeGroups(groups);
        }

        public static void WriteEdgeGroups(this BinaryWriter writer, List<List<CurveSegment>> groups)
        {
            IntWriter.WriteInt(writer, groups.Count, 922, 928);
            foreach (List<CurveSegment> edges in groups)
            {
                writer.WriteEdges(edges);
            }
        }

        public static void WriteEdges(this BinaryWriter writer, List<CurveSegment> edges)
        {
            IntWriter.WriteInt(writer, edges.Count, 782, 820);
            foreach (CurveSegment edge in edges)
            {
                writer.WriteEdge(edge);
            }
        }

        /// <summary>
        /// The pivot and the flipped bool follow the two points only for closed edges, so a closed
        /// edge's record is longer than a straight edge's.
        /// </summary>
        public static void WriteEdge(this BinaryWriter writer, CurveSegment edge)
        {
            MeasureInputWindow.WriteFlag(writer, edge.GetIsClosed(), 234, 161);
            BinaryExtensions.WritePoint(writer, edge.GetStartPoint());
            BinaryExtensions.WritePoint(writer, edge.GetEndPoint());
            if (edge.GetIsClosed())
            {
                BinaryExtensions.WritePoint(writer, edge.GetPivot());
                writer.Write(edge.GetIsFlipped());
            }
        }

        /// <summary>
        /// Returns the control's immediate WinForms parent, which is null for a control that has no
        /// parent.
        /// </summary>
        internal static System.Windows.Forms.Control GetParentControl(System.Windows.Forms.Control control, int key1, int key2)
        {
            return control.Parent;
        }

        /// <summary>
        /// Math.Atan2 takes y before x and returns radians between -π and π; for example, y = 1 and
        /// x = 0 gives π/2.
        /// </summary>
        internal static double ComputeAngle(double y, double x, int key1, int key2)
        {
            return Math.Atan2(y, x);
        }

        internal static ScrollEventType GetScrollEventType(ScrollEventArgs args, int key1, int key2)
        {
            return args.ScrollEventType;
        }

        internal static void SetPanelOrientation(ResizingPanel panel, Orientation orientation, int key1, int key2)
        {
            panel.Orientation = orientation;
        }

        /// <summary>The weight every tree node gets before the current one is made bold.</summary>
        internal static System.Windows.FontWeight ResolveFontWeight(int key1, int key2)
        {
            return System.Windows.FontWeights.Normal;
        }
    }
}
