/*
 * Partition finds closed outlines in a set of paths. It groups them with WrapAll into a tree of
 * nodes. Then, for each node, it builds outer segments with a fresh PolygonClipper at half the
 * tolerance, merges in consolidated segments built from the node's children, and drops chains that
 * CanJoin or ShouldMerge reports. The rest become vertex lists, which also go into altCurves.
 * PartitionAsync runs CollectOutline on a BackgroundWorker, fills groups and then sets
 * isCompleted. BuildGroups and Consolidate sort chains by a bounds edge and clip each pair that
 * IsSameAs reports, through PairEdges. Each Partition call resets the fields isClosed,
 * horizontalGroups and altCurves.
 */
using System.Collections.Generic;
using System.Windows;
using System.ComponentModel;

namespace Geometry
{
    public partial class PolygonClipper
    {
        /// <summary>
        /// Take geometry and find closed outlines inside.
        /// </summary>
        public List<SegmentPath> Partition(List<SegmentPath> paths, double tolerance, bool keepNested)
        {
            // The loops below check isClosed: at the top of a node it ends the loop, and after a
            // child it makes the method return the outlines gathered so far.
            isClosed = false;
            // Half the tolerance (for example 0.5 gives 0.25) is the distance passed to both
            // rebuilds and to CanJoin.
            double r = tolerance / 2f;
            List<SegmentPath> outlines_found = new List<SegmentPath>();
            horizontalGroups = new List<SegmentPath>();
            altCurves = new List<SegmentPath>();
            //Work out real line connections first.
            List<SceneNode> actual_chains_of_lines = WrapAll(paths);
            // Without keepNested the grandchildren are discarded, so the lifting step below finds
            // nothing to move.
            if (!keepNested)
            {
                foreach (SceneNode rc in actual_chains_of_lines)
                {
                    foreach (SceneNode rc2 in rc.Children)
                    {
                        rc2.Children.Clear();
                    }
                }
            }
            // Grandchildren are detached and appended as top-level nodes, so each gets its own
            // pass in the loop below, after all the original nodes.
            List<SceneNode> swap = new List<SceneNode>();
            foreach (SceneNode rc in actual_chains_of_lines)
            {
                foreach (SceneNode rc2 in rc.Children)
                {
                    if (rc2.Children.Count > 0)
                    {
                        swap.AddRange(rc2.Children);
                        rc2.Children.Clear();
                    }
                }
            }
            if (swap.Count > 0)
            {
                actual_chains_of_lines.AddRange(swap);
            }
            foreach (SceneNode rc in actual_chains_of_lines)
            {
                if (isClosed)
                {
                    break;
                }
                List<SegmentPath> outlines_in_this_chain = new List<SegmentPath>();
                List<ShapeChain> r22 = new List<ShapeChain>();
                List<ShapeChain> closed_geometry = new List<ShapeChain>();
                // A new clipper for each node keeps segment state from one node out of the next;
                // firstChild keeps only the latest.
                firstChild = new PolygonClipper();
                firstChild.RebuildFromSegment(rc, r);
                r22.AddRange(firstChild.GetPendingSegments());
                // Inner geometry is built and merged only when the outer rebuild produced
                // segments.
                if (r22.Count > 0)
                {
                    // The foreach casts each child to ShapeChain, so a child of another type
                    // throws InvalidCastException.
                    foreach (ShapeChain R in rc.Children)
                    {
                        nextStroke = new PolygonClipper();
                        nextStroke.RebuildAltFromSegment(R, r);
                        closed_geometry.AddRange(nextStroke.GetOtherSegments());
                        // Returning here drops the partial results of the current node.
                        if (isClosed)
                        {
                            return outlines_found;
                        }
                    }
                    // A single chain has nothing to pair with, so Consolidate runs only for two or
                    // more.
                    if (closed_geometry.Count > 1)
                    {
                        closed_geometry = Consolidate(closed_geometry);
                    }
                    if (closed_geometry.Count > 0)
                    {
                        r22 = MergeContours(r22, closed_geometry);//combine external with internal.
                        closed_geometry.Clear();
                    }
                }
                // The x-- after RemoveAt re-examines the same index. For example, removing at 2 of
                // 5 sets x to 1, the loop raises it back to 2, and that slot now holds the chain
                // that was at 3.
                for (int x = 0; x < r22.Count; x++)
                {
                    if (this.CanJoin(r22[x], rc, r))
                    {
                        r22.RemoveAt(x--);
                        continue;
                    }
                    // The break is needed because after a removal r22[x] is a different chain, and
                    // the outer loop must test it afresh.
                    foreach (ShapeChain rc2 in rc.Children)
                    {
                        if (this.ShouldMerge(r22[x], rc2))
                        {
                            r22.RemoveAt(x--);
                            break;
                        }
                    }
                }
                // create polys found.
                foreach (ShapeChain linesginl in r22)
                {
                    // Empty chains skip this step but are still converted and added.
                    if (linesginl.Count > 0)
                    {
                        // When ArePointsEqual holds for the last end point and the first start
                        // point, an Arc2 joining them is appended with a null third argument.
                        if (ScriptEditorControl.ArePointsEqual(linesginl.Last.Value.EndPoint, linesginl.First.Value.StartPoint, 181, 216))
                        {
                            linesginl.AddLast(new Arc2(linesginl.Last.Value.EndPoint, linesginl.First.Value.StartPoint, null));
                        }
                    }
                    outlines_in_this_chain.Add(linesginl.ToVertexList());
                    // altCurves gets a clone of a second, separate conversion, not the object
                    // stored in outlines_in_this_chain.
                    altCurves.Add(linesginl.ToVertexList().Clone());
                }
                // OnCurvesChanged is raised for every node processed, even when no outline was
                // found.
                this.OnCurvesChanged(outlines_in_this_chain);
                if (outlines_in_this_chain.Count > 0)
                {
                    // The result of CopyPanels is added, not the local list itself.
                    outlines_found.AddRange(PanelExtensions.CopyPanels(outlines_in_this_chain));
                }
            }
            return outlines_found;
        }

        /// <summary>
        /// Move geometry list into a worker thread and allow decluterring to work the background.
        /// </summary>
        public void PartitionAsync(List<SegmentPath> paths, double tolerance, double distance, bool option)
        {
            // isCompleted becomes true only at the end of OnDoWork, so it stays false while the
            // work runs.
            isCompleted = false;
            BackgroundWorker backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += new DoWorkEventHandler(this.OnDoWork);
            // The arguments are packed in the order paths, tolerance, distance, option, which
            // OnDoWork reads back by index.
            backgroundWorker.RunWorkerAsync(new object[]
            {
                paths,
                tolerance,
                distance,
                option
            });
        }

        /// <summary>
        /// Background work thread starts here.
        /// </summary>
        private void OnDoWork(object sender, DoWorkEventArgs e)
        {
            // Each cast must match the packing order, or it throws InvalidCastException.
            object[] param = (object[])e.Argument;
            // groups is cleared and refilled on the worker thread.
            this.groups.Clear();
            this.groups.AddRange(this.CollectOutline((List<SegmentPath>)param[0], (double)param[1], (double)param[2], (double)param[2], (bool)param[3], true, false));
            // done.
            this.isCompleted = true;
        }

        /// <summary>
        /// A single path is returned as the same list instance, with no consolidation. Other
        /// counts, including zero, go through Consolidate, and empty paths are skipped both before
        /// and after it.
        /// </summary>
        public static List<SegmentPath> BuildGroups(List<SegmentPath> paths)
        {
            // if more than one outline, then combine...
            if (paths.Count == 1)
            {
                return paths;
            }
            List<ShapeChain> list = new List<ShapeChain>();
            foreach (SegmentPath kg in paths)
            {
                if (kg.Count > 0)
                {
                    list.Add(kg.ToLinkedPath());
                }
            }
            list = Consolidate(list);
            List<SegmentPath> consolidatedPaths = new List<SegmentPath>();
            foreach (ShapeChain sm in list)
            {
                if (sm.Count > 0)
                {
                    consolidatedPaths.Add(sm.ToVertexList());
                }
            }
            return consolidatedPaths;
        }

        /// <summary>
        /// This sorts chains by an edge of their bounds using insertion into sortedChains. It then clips
        /// together each pair of chains that IsSameAs reports, working on a copy of the input list.
        /// </summary>
        public static List<ShapeChain> Consolidate(List<ShapeChain> chains)
        {
            // Copying the list keeps the caller's list order intact, but the chains are shared,
            // and PairEdges sets flags on them.
            List<ShapeChain> list = new List<ShapeChain>(chains);
            List<ShapeChain> result = new List<ShapeChain>();
            // With zero or one chain, an unchanged copy is returned.
            if (list.Count > 1)
            {
                List<ShapeChain> sortedChains = new List<ShapeChain>();
                sortedChains.Add(list[0]);
                // This is an insertion sort. For read values 5, 2, 7: [5], then 2 goes before 5
                // giving [2,5], then 7 is appended giving [2,5,7]. Because the test is a strict <,
                // ties land after earlier entries.
                for (int i = 1; i < list.Count; i++)
                {
                    ShapeChain rd = list[i];
                    bool appendToEnd = true;
                    for (int sortedIndex = 0; sortedIndex < sortedChains.Count; sortedIndex++)
                    {
                        Rect bounds = rd.Bounds;
                        double edge = FolderNode.ReadRectEdge(ref bounds, 120, 58);
                        Rect otherBounds = sortedChains[sortedIndex].Bounds;
                        if (edge < FolderNode.ReadRectEdge(ref otherBounds, 223, 157))
                        {
                            // Inserting at the first position with a larger edge value keeps sortedChains
                            // in ascending order of that edge.
                            sortedChains.Insert(sortedIndex, rd);
                            appendToEnd = false;
                            break;
                        }
                    }
                    if (appendToEnd)
                    {
                        sortedChains.Add(rd);
                    }
                }
                list = new List<ShapeChain>(sortedChains);
                // When a pair matches, list[j] takes the first clipped chain, any extra chains are
                // appended (the loops re-read list.Count, so they are compared later), and chain k
                // is removed with k-- so the next chain is tested at that index.
                for (int j = 0; j < list.Count - 1; j++)
                {
                    for (int k = j + 1; k < list.Count; k++)
                    {
                        if (list[j].IsSameAs(list[k]))
                        {
                            List<ShapeChain> pairedChains = PairEdges(list[j], list[k]);
                            // A null or empty clip result leaves both chains in place.
                            if (pairedChains != null && pairedChains.Count > 0)
                            {
                                list[j] = pairedChains[0];
                                for (int x = 1; x < pairedChains.Count; x++)
                                {
                                    list.Add(pairedChains[x]);
                                }
                                list.RemoveAt(k--);
                            }
                            BoundsMath.Ⴈ();
                        }
                        BoundsMath.Ⴈ();
                    }
                }
                result.AddRange(list);
            }
            else
            {
                result.AddRange(list);
            }
            return result;
        }

        public static List<ShapeChain> PairEdges(ShapeChain first, ShapeChain second)
        {
            // Both chains are flagged as reversed before clipping, and the flags stay set on the
            // caller's objects afterwards.
            first.IsReversed = true;
            second.IsReversed = true;
            return ClipPolygons(first, second);
        }
    }
}
