/*
 * Sorts path nodes into chains. Each method takes start nodes off the front of a pending copy in
 * order and builds a chain from each one. It may reverse a chain, and it keeps every chain that is
 * not empty as one group. BuildGroups chains either against every node in the host canvas owner's
 * layers or only against the caller's list. BuildGroupsStrict either passes the work to SplitPaths
 * or chains with non-strict ordering. Neither method changes the caller's list, because both work
 * on copies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;

namespace Geometry
{
    public partial class PathNode : IDisposable, ICloneable, BaseRecordSource
    {
        /// <summary>
        /// The strict flag is passed on to OrderPath or TraceNodes. The result holds one list per
        /// chain, in the order their start nodes appear in nodes.
        /// </summary>
        public static List<List<PathNode>> BuildGroups(List<PathNode> nodes, bool searchAll, bool strict = true)
        {
            List<List<PathNode>> groups = new List<List<PathNode>>();

            List<PathNode> pending;
            List<PathNode> candidates;
            PathNode current;
            List<PathNode> chain;
            bool isNew;

            if (searchAll)
            {
                // This branch reads nodes[0], so nodes must hold at least one node here. A node
                // with no host canvas gives an empty result rather than a search.
                if (nodes[0].GetHostCanvas() == null)
                {
                    return groups;
                }

                var layers = nodes[0].GetHostCanvas().Owner.GetLayers();

                pending = new List<PathNode>(nodes);
                // Chains are built against every node in the owner's layers, not just the given
                // nodes. So a chain can pull in nodes the caller never passed.
                candidates = FlattenNodes(layers);

                while (pending.Count > 0)
                {
                    current = pending[0];
                    pending.RemoveAt(0);

                    // Only candidates, never pending, is handed to OrderPath, so chained nodes
                    // stay in pending. The check skips a start node when any node already grouped
                    // has the same Depth. For example, if a chain took nodes at Depth 3 and 5, a
                    // later pending node at Depth 5 adds no group.
                    isNew = true;
                    foreach (List<PathNode> group in groups)
                    {
                        foreach (PathNode node in group)
                        {
                            if (node.Depth == current.Depth)
                            {
                                isNew = false;
                            }
                        }
                    }

                    if (!isNew)
                    {
                        continue;
                    }

                    chain = OrderPath(current, candidates, strict);
                    if (chain.Count > 1)
                    {
                        // If the first node's min point matches the second node's max point, the
                        // chain runs backwards, so it is reversed to put its direction in line
                        // with the next link.
                        if (ChartModel.Point3DEquals(chain[0].GetMinPoint(), chain[1].GetMaxPoint(), 1012, 924))
                        {
                            chain.Reverse();
                        }
                    }

                    if (chain.Count > 0)
                    {
                        groups.Add(chain);
                    }
                }

                return groups;
            }

            pending = new List<PathNode>(nodes);

            while (pending.Count > 0)
            {
                current = pending[0];
                pending.RemoveAt(0);

                // Here the search is limited to the nodes still pending after the current one is
                // removed. No check for nodes already grouped is made in this branch.
                chain = TraceNodes(current, pending, strict);

                if (chain.Count > 1)
                {
                    if (ChartModel.Point3DEquals(chain[0].GetMinPoint(), chain[1].GetMaxPoint(), 800, 840))
                    {
                        chain.Reverse();
                    }
                }

                if (chain.Count > 0)
                {
                    groups.Add(chain);
                }
            }

            return groups;
        }

        public static List<List<PathNode>> BuildGroupsStrict(List<PathNode> nodes, bool searchAll, bool split)
        {
            // When split is set, the whole job goes to SplitPaths, and the chaining below is
            // skipped.
            if (split)
            {
                return SplitPaths(nodes, searchAll);
            }
            List<List<PathNode>> groups = new List<List<PathNode>>();

            List<PathNode> pending;
            List<PathNode> candidates;
            PathNode current;
            List<PathNode> chain;
            bool isNew;

            if (searchAll)
            {
                pending = new List<PathNode>(nodes);
                // Candidates is its own copy of the input, so OrderPath searches the full set no
                // matter how far pending has shrunk.
                candidates = new List<PathNode>(nodes);

                while (pending.Count > 0)
                {
                    current = pending[0];
                    pending.RemoveAt(0);

                    isNew = true;
                    foreach (List<PathNode> group in groups)
                    {
                        foreach (PathNode node in group)
                        {
                            // Unlike BuildGroups, this test matches by reference, so a node is
                            // skipped only if that same object is already in a group.
                            if (node == current)
                            {
                                isNew = false;
                            }
                        }
                    }

                    if (!isNew)
                    {
                        continue;
                    }

                    chain = OrderPath(current, candidates, false);
                    if (chain.Count > 1)
                    {
                        if (ChartModel.Point3DEquals(chain[0].GetMinPoint(), chain[1].GetMaxPoint(), 928, 968))
                        {
                            chain.Reverse();
                        }
                    }

                    if (chain.Count > 0)
                    {
                        groups.Add(chain);
                    }
                }

                return groups;
            }

            pending = new List<PathNode>(nodes);

            while (pending.Count > 0)
            {
                current = pending[0];
                pending.RemoveAt(0);

                // Ordering uses only the nodes after current in input order, always with strict
                // set to false.
                chain = OrderPath(current, pending, false);

                if (chain.Count > 1)
                {
                    if (ChartModel.Point3DEquals(chain[0].GetMinPoint(), chain[1].GetMaxPoint(), 94, 54))
                    {
                        chain.Reverse();
                    }
                }

                if (chain.Count > 0)
                {
                    groups.Add(chain);
                }
            }

            return groups;
        }
    }
}
