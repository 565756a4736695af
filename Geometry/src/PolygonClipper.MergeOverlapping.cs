/*
 * Merges shapes that lie close to or on top of one another. MergeBlocks turns each non-empty
 * SegmentPath into a ShapeChain, passes the chains to MergeRuns, and turns the non-empty results
 * back into vertex lists. MergeRuns first orders the chains by values read from their bounds. It
 * then combines each pair that IsSameAs matches, removes closed arcs that share their centre and
 * radius with a curved arc, and finishes with RemoveEmptyRings.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Linq;

namespace Geometry
{
    public partial class PolygonClipper
    {
        /// <summary>
        /// 近傍図形と繋いでみる関数
        /// </summary>
        public static List<SegmentPath> MergeBlocks(List<SegmentPath> paths)
        {
            // With exactly one path, the same list instance is returned unchanged, so an empty
            // path in it is not filtered out. An empty list still goes through the merge and gives
            // back an empty list.
            if (paths.Count == 1)
            {
                return paths;
            }

            List<ShapeChain> chains = new List<ShapeChain>();
            foreach (SegmentPath i in paths)
            {
                if (i.Count > 0)
                {
                    chains.Add(i.ToLinkedPath());
                }
            }
            chains = MergeRuns(chains);
            List<SegmentPath> result = new List<SegmentPath>();
            foreach (ShapeChain i in chains)
            {
                if (i.Count > 0)
                {
                    result.Add(i.ToVertexList());
                }
            }
            return result;
        }

        public static List<ShapeChain> MergeRuns(List<ShapeChain> chains)
        {
            // Working on a copy leaves the caller's list untouched while chains are inserted and
            // removed.
            List<ShapeChain> source = new List<ShapeChain>(chains);
            List<ShapeChain> merged = new List<ShapeChain>();
            // A single chain is passed on as it is; an empty list gives an empty result.
            if (source.Count > 0)
            {
                List<ShapeChain> sorted;
                sorted = new List<ShapeChain>();
                sorted.Add(source[0]);
                // This is an insertion sort. Each chain goes in front of the first sorted chain
                // for which the value read from its own bounds is below the value read from that
                // chain's bounds. If no sorted chain passes that test, the chain is appended at
                // the end.
                for (int index = 1; index < source.Count; index++)
                {
                    ShapeChain chain = source[index];
                    bool append = true;
                    int a = 0;
                    while (a < sorted.Count)
                    {
                        Rect chainBounds = chain.Bounds;
                        Rect otherBounds = sorted[a].Bounds;
                        if (FolderNode.ReadRectEdge(ref chainBounds, 461, 399) < FolderNode.ReadRectEdge(ref otherBounds, 1011, 945))
                        {
                            sorted.Insert(a, chain);
                            append = false;
                            break;
                        }
                        a++;
                    }
                    if (append)
                    {
                        sorted.Add(chain);
                    }
                }

                int j = 0;
                while (j < sorted.Count - 1)
                {
                    int k = j + 1;
                    while (k < sorted.Count)
                    {
                        // Combine's first result replaces chain j, so later comparisons use the
                        // merged shape. Any extra results are appended and are visited when the
                        // outer loop reaches them.
                        if (sorted[j].IsSameAs(sorted[k]))
                        {
                            List<ShapeChain> l = Combine(sorted[j], sorted[k]);
                            if (l != null)
                            {
                                if (l.Count > 0)
                                {
                                    sorted[j] = l[0];
                                    for (int m = 1; m < l.Count; m++)
                                    {
                                        sorted.Add(l[m]);
                                    }

                                    // The post-decrement makes up for the k++ that follows, so the
                                    // chain that slid into slot k is still checked.
                                    sorted.RemoveAt(k--);
                                }
                            }
                        }

                        k++;
                    }

                    j++;
                }

                merged.AddRange(sorted);
            }
            List<Arc2> closedArcs, curvedArcs, matched;
            closedArcs = new List<Arc2>();
            curvedArcs = new List<Arc2>();
            matched = new List<Arc2>();
            // Only arcs in the merged chains are examined, and an arc that is neither closed nor
            // curved is ignored.
            foreach (ShapeChain j in merged)
                foreach (Arc2 k in j)
                {
                    if (k.IsClosed)
                        closedArcs.Add(k);
                    else if (k.IsCurved)
                        curvedArcs.Add(k);
                }
            // A closed arc matches when some curved arc has a centre that ArePointsEqual accepts
            // and exactly the same radius. The j-- re-checks the slot that the next arc shifts
            // into.
            for (int j = 0; j < closedArcs.Count; j++)
            {
                Arc2 closed = closedArcs[j];
                foreach (Arc2 curved in curvedArcs)
                {
                    if (ScriptEditorControl.ArePointsEqual(closed.CenterPoint, curved.CenterPoint, 768, 876) && closed.Radius == curved.Radius)
                    {
                        matched.Add(closed);
                        closedArcs.RemoveAt(j--);
                        break;
                    }
                }
            }
            // Each matched arc is removed only where it first occurs, in the first chain that
            // holds it, and the search stops there.
            while (matched.Count > 0)
            {
                Arc2 target = matched[0];
                matched.RemoveAt(0);
                bool removed = false;
                foreach (ShapeChain k in merged)
                {
                    for (LinkedListNode<Arc2> l = k.First; l != null; l = l.Next)
                    {
                        if (l.Value == target)
                        {
                            removed = true;
                            k.Remove(l);
                            l = null;
                            break;
                        }
                    }
                    if (removed)
                        break;
                }
            }
            // This runs last so that chains emptied by the arc removal are also handled.
            RemoveEmptyRings(merged);
            return merged;
        }
    }
}
