/*
 * Nests a flat list of shapes into a tree by containment, then repeats the nesting inside each
 * shape's children. Vertex2 records a point on an Arc2. A detached vertex owns a list of
 * neighbours, and each attached vertex created from it adds itself to that list and copies its
 * arc. VertexComparer orders these vertices along their shared arc. The remaining static helpers
 * each pass one call through to the SlimDX device, the PdfSharp page or the script.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public static class NodeExtensions
    {
        /// <summary>
        /// This function turns a list of shapes into a hierarchy of shapes. 
        /// Each shape contained entirelly inside another is moved to the bellow
        /// the container.
        /// </summary>
        public static void MergeOverlappingNodes(this List<SceneNode> span)
        {
            // Nothing to nest in an empty list; a single shape still has its children nested
            // below.
            if (span.Count == 0) return;
            // After a removal the indices shift, so the loops below adjust x and y to keep
            // scanning without skipping entries.
            for (int x = 0; x < span.Count - 1; x++)
            {
                for (int y = x + 1; y < span.Count; y++)
                {
                    if (span[x].ContainsShape(span[y]))
                    {
                        span[x].Children.Add(span[y]);
                        // Decrementing y makes the next pass revisit the index the removed shape
                        // vacated.
                        span.RemoveAt(y--);
                    }
                    else if (span[y].ContainsShape(span[x]))
                    {
                        span[y].Children.Add(span[x]);
                        span.RemoveAt(x);
                        // Setting x to -1 restarts the outer scan at 0 on the next increment. For
                        // example, with [A, B] where B holds A, A is removed, x becomes 0, and the
                        // loop ends because 0 < 0 is false.
                        x = -1;
                        break;
                    }
                }
            }
            //Call this recursively
            foreach (var node in span) MergeOverlappingNodes(node.Children);
        }

        internal static SlimDX.Result ClearDevice(SlimDX.Direct3D9.Device device, SlimDX.Direct3D9.ClearFlags flags, SlimDX.Color4 color, float depth, int stencil, int key1, int key2)
        {
            return device.Clear(flags, color, depth, stencil);
        }
    }

    public class Vertex2
    {
        public bool IsAttached;
        public Arc2 Node;
        public Point3D Position;
        public List<Vertex2> Neighbors;

        public Vertex2 Parent;
        public NodeKind Link;
        public LinkedListNode<Vertex2> ListNode;

        public bool IsMarked;

        /// <summary>
        /// Takes its arc from the detached vertex held by p and adds itself to that vertex's
        /// Neighbors, so a sort keeps all the neighbours on one arc.
        /// </summary>
        public Vertex2(LinkedListNode<Vertex2> p, Point3D pos)
        {
            ListNode = p;
            Node = p.Value.Node;
            Position = pos;
            IsAttached = true;
            ListNode.Value.Neighbors.Add(this);
        }

        public Vertex2(Arc2 n)
        {
            Node = n;
            Neighbors = new List<Vertex2>();
            IsAttached = false;
        }

        public void SortNeighbors()
        {
            Neighbors.Sort(new VertexComparer());

        }

        public override string ToString()
        {
            return String.Format("[{0} {1} {2} {3}]", IsAttached, Link, Node, Position);
        }

        internal static void SetPageHeight(PdfSharp.Pdf.PdfPage page, PdfSharp.Drawing.XUnit height, int key1, int key2)
        {
            page.Height = height;
        }
    }

    public class VertexComparer : IComparer<Vertex2>
    {
        public int Compare(Vertex2 x, Vertex2 y)
        {
            Arc2 xn = x.Node;

            // Only x's arc is read, so both vertices must lie on the same arc.
            if (xn.IsStraight)
            {
                // order by distance from the start of the segment
                if (PointMath.Distance(xn.StartPoint, x.Position) < PointMath.Distance(xn.StartPoint, y.Position))
                    return -1;
                if (PointMath.Distance(xn.StartPoint, x.Position) > PointMath.Distance(xn.StartPoint, y.Position)) 
                    return 1;
                return 0;
            }
            if (xn.IsCurved)
            {
                // Builds an arc from the start point to each position, so the sweep angle measures
                // how far along the curve each position lies.
                var snA = new Arc2(xn.StartPoint, xn.CenterPoint, x.Position, xn.IsClockwise, null);
                var snB = new Arc2(xn.StartPoint, xn.CenterPoint, y.Position, xn.IsClockwise, null);

                if (snA.SweepAngle < snB.SweepAngle) return -1;
                if (snA.SweepAngle > snB.SweepAngle) return 1;
            }
            // Arcs that are neither straight nor curved, and equal sweeps, compare as equal.
            return 0;
        }

        internal static bool IsScriptProcessed(TORVITRO.Script.Script script, int key1, int key2)
        {
            return script.Processed;
        }
    }

}
