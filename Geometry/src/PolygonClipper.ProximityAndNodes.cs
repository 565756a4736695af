/*
 * Decides whether two segment chains come within a tolerance of each other by sweeping a
 * coordinate x across both, checking only segments whose bounds span the current position, so the
 * result depends on the order the chains enumerate in. Around this sit a sorted copy of a chain,
 * conversion of segment paths to scene nodes (with merging) and back, and ClipRegion, which
 * forwards to CollectOutline.
 */
using System.Collections.Generic;
using System.Windows;

namespace Geometry
{
    public partial class PolygonClipper
    {
        /// <summary>
        /// Проверить, соприкасаются ли две цепочки сегментов.
        /// </summary>
        /// <returns>true - хотя бы одна пара рядом.</returns>
        private bool TestOverlap(ShapeChain first, ShapeChain second, double tolerance)
        {
            // eps is 90% of tolerance (tolerance 0.5 gives 0.45), so the connection test is
            // stricter than the window offset used for the second chain.
            double eps = tolerance - tolerance * 0.1;
            Rect rec1 = first.Bounds;
            Rect rec2 = second.Bounds;
            double x = Interpolator.MaxOf(FolderNode.ReadRectEdge(ref rec1, 486, 420), FolderNode.ReadRectEdge(ref rec2, 808, 874), 693, 699);
            bool t = true;
            SegmentPath k1 = new SegmentPath(), k2 = new SegmentPath();
            // Each pass tests one sweep position x; the loop ends with false when neither chain
            // has a segment past x or when isClosed is set.
            while (t && !isClosed)
            {
                k1.Clear();
                k2.Clear();
                foreach (Arc2 lh1 in first)
                {
                    Rect rec = lh1.Bounds;
                    if (FolderNode.ReadRectEdge(ref rec, 1018, 952) <= x && RenderBatch.GetRightEdge(ref rec, 288, 367) >= x)
                        k1.Add(lh1);
                }
                foreach (Arc2 lh2 in second)
                {
                    Rect rec = lh2.Bounds;
                    // The second chain's candidates are picked at x - tolerance rather than x, so
                    // its window is shifted by tolerance against the first chain's.
                    if (FolderNode.ReadRectEdge(ref rec, 756, 694) <= x - tolerance && RenderBatch.GetRightEdge(ref rec, 682, 741) >= x - tolerance)
                        k2.Add(lh2);
                }
                foreach (Arc2 s1 in k1)
                {
                    foreach (Arc2 s2 in k2)
                    {
                        // Every candidate of the first chain is paired with every candidate of the
                        // second, and the first pair connected within eps returns true.
                        if (s1.IsConnectedTo(s2, eps))
                            return true;
                    }
                }

                double f = 0;
                t = false;
                // Only the first segment past x in enumeration order is taken from each chain, and
                // the smaller value wins, so the next x depends on chain order.
                foreach (Arc2 s1 in first)
                {
                    Rect rec = s1.Bounds;
                    if (FolderNode.ReadRectEdge(ref rec, 157, 223) > x)
                    {
                        f = FolderNode.ReadRectEdge(ref rec, 205, 143);
                        t = true;
                        break;
                    }
                }
                foreach (Arc2 s2 in second)
                {
                    Rect rec = s2.Bounds;
                    if (FolderNode.ReadRectEdge(ref rec, 402, 464) > x)
                    {
                        // If the first chain found nothing, t is false and this value is taken
                        // outright.
                        if (!t || rec.X < f) f = rec.X;
                        t = true;
                        break;
                    }
                }
                x = f;
            }
            return false;
        }

        /// <summary>
        /// Отсортированная копия цепочки сегментов.
        /// </summary>
        private ShapeChain SortedCopy(ShapeChain chain)
        {
            // The segments are sorted with RectComparer and relinked into the chain that is
            // returned.
            SegmentPath sorted = chain.ToVertexList();
            sorted.Sort(new RectComparer());
            ShapeChain stp = sorted.ToLinkedPath();
            return (stp);
        }

        /// <summary>
        /// Создать узлы из полилиний и объединить перекрывающиеся.
        /// </summary>
        /// <param name="paths">коллекция полилиний.</param>
        /// <returns>коллекция новых узлов.</returns>
        public static List<SceneNode> WrapAll(List<SegmentPath> paths)
        {
            List<SceneNode> r = new List<SceneNode>();
            // One node per input path, in input order; empty input gives an empty list.
            foreach (SegmentPath p in paths)
                r.Add(new SceneNode(p.ToLinkedPath()));
            // Merging acts on r in place, so the result holds whatever nodes remain afterwards.
            NodeExtensions.MergeOverlappingNodes(r);
            return r;
        }

        /// <summary>
        /// Полилинии из узлов.
        /// </summary>
        /// <param name="nodes">Коллекция узлов.</param>
        /// <returns>Соответствующая узлам коллекция полилиний.</returns>
        public static List<SegmentPath> UnwrapAll(List<SceneNode> nodes, bool closed = true)
        {
            List<SegmentPath> r = new List<SegmentPath>();
            foreach (SceneNode node in nodes)
                r.AddRange(node.CollectPaths(closed));
            return r;
        }

        /// <summary>
        /// Полилинии из узлов.
        /// </summary>
        /// <param name="nodes">Коллекция узлов.</param>
        /// <returns>Соответствующая узлам коллекция полилиний.</returns>
        public static List<SegmentPath> UnwrapFlagged(List<SceneNode> nodes, bool first, bool second = true)
        {
            List<SegmentPath> r = new List<SegmentPath>();
            foreach (SceneNode node in nodes)
                r.AddRange(node.CollectMirrored(first, second));
            return r;
        }

        /// <summary>
        /// Forwards to CollectOutline with its last two flags set to true.
        /// </summary>
        public List<SegmentPath> ClipRegion(List<SegmentPath> paths, double first, double second, double third, bool flag)
        {
            return CollectOutline(paths, first, second, third, flag, true, true);
        }
    }
}
