/*
 * Chains path nodes end to end so that each node's end point meets the next node's start point,
 * and splits them into connected groups. Cluster gathers the nodes of every layer and hands them
 * to either ImproveOrder, which links matching neighbours through SetParent and SetPendingParent,
 * or ImproveOrderWithin, which snaps nearby end points together without linking. Both grow one
 * chain at a time from the first unused node, extending it at the tail and at the head and
 * restarting the scan after every join. SplitIntoGroups and GroupConnected walk paths from nodes
 * of chosen shape kinds, and CloneAndRelink makes unlinked copies of nodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Geometry
{
    public partial class CurvePathBuilder : CadObject
    {

		public void Cluster(double tolerance)
		{
			// Union drops nodes already gathered from an earlier layer, so a node shared by two
			// layers is ordered once.
			LinkedList<PathNode> all = new LinkedList<PathNode>();

			foreach (Layer3 layer in Parts)
				all = new LinkedList<PathNode>(all.Union(layer));

			// A positive tolerance selects snapping within that distance; zero or a negative value
			// selects the point-equality linking pass.
			if(tolerance>0)
			{
				ImproveOrderWithin(all.ToList(), tolerance);
			}
			else
			{
				ImproveOrder(all.ToList());
			}
		}

        public void ImproveOrder(List<PathNode> nodes, bool quiet = false)
        {
            PathNode current;
            PathNode head;

            int index;
            List<PathNode> remaining;

            // With fewer than two nodes nothing can be joined, so the layout is not invalidated
            // either.
            if (nodes.Count < 2)
                return;

            if (!quiet)
                InvalidateLayout();

            // Existing links are cleared first so the chains built below are not mixed with older
            // ones.
            PrepareNodes(nodes);


            // Only hit-testable nodes take part; the others keep no new links.
            remaining = new List<PathNode>();
            foreach(PathNode node in nodes)
			{
                if(node.IsHitTestable())
                    remaining.Add(node);
            }

			// Each pass starts a new chain from the first unused node, so every node ends up in
			// exactly one chain, possibly alone.
			while (remaining.Count>0)
            {
                current = remaining[0];
                head = current;
                remaining.RemoveAt(0);

                if (!quiet)
                    InvalidateMessage(remaining.Count.ToString());

                for(index=0;index< remaining.Count;index++)
                {
                    // A node whose end touches the chain's end is flipped, so the start-point test
                    // on the next line can then match it.
                    if (ChartModel.Point3DEquals(remaining[index].GetMaxPoint(), current.GetMaxPoint(), 387, 491))
                        remaining[index].SwapNeighbors();

                    // Joins at the tail: current becomes the pending parent side and the matched
                    // node records current as its parent before it becomes the new tail.
                    if (ChartModel.Point3DEquals(remaining[index].GetMinPoint(), current.GetMaxPoint(), 949, 989))
                    {
                        current.SetPendingParent(remaining[index]);
                        remaining[index].SetParent(current);
                        current = remaining[index];
                        remaining.RemoveAt(index);
                        // Setting -1 makes the loop increment restart the scan at 0, because a new
                        // tail may match nodes already passed; it also skips the head checks below
                        // for this step.
                        index = -1;
                    }

                    if (index >= 0)
                    {
                        if (ChartModel.Point3DEquals(remaining[index].GetMinPoint(), head.GetMinPoint(), 1016, 912))
                            remaining[index].SwapNeighbors();

                        // Joins at the head the other way round, so the matched node becomes the
                        // new head.
                        if (ChartModel.Point3DEquals(remaining[index].GetMaxPoint(), head.GetMinPoint(), 234, 130))
                        {
                            head.SetParent(remaining[index]);
                            remaining[index].SetPendingParent(head);
                            head = remaining[index];
                            remaining.RemoveAt(index);
                            index = -1;
                        }
                    }
               }

                // After no more nodes join, a chain whose tail meets its head is closed into a
                // loop.
                if (ChartModel.Point3DEquals(head.GetMinPoint(), current.GetMaxPoint(), 338, 314))
                {
                    head.SetParent(current);
                    current.SetPendingParent(head);
                }

                if (ChartModel.Point3DEquals(head.GetMaxPoint(), current.GetMinPoint(), 317, 341))
                {
                    head.SetPendingParent(current);
                    current.SetParent(head);
                }
            }

            if (!quiet)
                Invalidate();
        }


        /// <summary>
        /// Does the same chaining as ImproveOrder but compares by 3D distance and moves points
        /// instead of setting links; existing links are not cleared first. For example, with
        /// tolerance 0.01, a tail end at (1,0,0) and a start at (1.005,0,0) are 0.005 apart, so the
        /// tail's last point is moved to (1.005,0,0).
        /// </summary>
        public void ImproveOrderWithin(List<PathNode> nodes, double tolerance, bool quiet = false)
        {
            PathNode current;
            PathNode head;
			int index;
            List<PathNode> remaining;

            if (nodes.Count < 2)
                return;

            if (!quiet)
                InvalidateLayout();

			remaining = new List<PathNode>();
            foreach(PathNode node in nodes)
            {
                if(node.IsHitTestable())
                    remaining.Add(node);
            }

            while(remaining.Count>0)
            {
                current = remaining[0];
                head = current;
                remaining.RemoveAt(0);

                if (!quiet)
                    InvalidateMessage(remaining.Count.ToString());

                for (index = 0; index < remaining.Count; index++)
                {
                    if(Point3DExtensions.Distance3D(remaining[index].GetMaxPoint(), current.GetMaxPoint()) <= tolerance)
                        remaining[index].SwapNeighbors();

                    if (Point3DExtensions.Distance3D(remaining[index].GetMinPoint(), current.GetMaxPoint()) <= tolerance)
                    {
                        // An arc keeps its own geometry, so the following node's first point is
                        // moved onto the arc's last point; any other shape has its last point
                        // moved instead.
                        if (current is ArcShape)
                            remaining[index].MovePoint(0, current.GetPointSet().LastPoint());
                        else
                            current.MovePoint(current.GetPointSet().Count-1, remaining[index].GetMinPoint());
                        
                        current = remaining[index];
                        remaining.RemoveAt(index);
						// The continue with index -1 restarts the scan from 0 and bypasses the
						// head checks for this step.
						index = -1;
                        continue;
                    }
                    if (index >= 0)
                    {
                        if (Point3DExtensions.Distance3D(remaining[index].GetMinPoint(), head.GetMinPoint()) <= tolerance)
                            remaining[index].SwapNeighbors();

                        if (Point3DExtensions.Distance3D(remaining[index].GetMaxPoint(), head.GetMinPoint()) <= tolerance)
                        {
                            // The same arc rule at the head: the arc is left unchanged and the
                            // head's first point is moved to it.
                            if (remaining[index] is ArcShape)
                                head.MovePoint(0, remaining[index].GetPointSet().LastPoint());
                            else
                                remaining[index].MovePoint(remaining[index].GetPointSet().Count-1, head.GetMinPoint());

                            head = remaining[index];
                            remaining.RemoveAt(index);
                            index = -1;
                        }
                    }
               }

                // Closes a nearly closed chain by moving the tail's last point onto the head's
                // start.
                if (Point3DExtensions.Distance3D(head.GetMinPoint(), current.GetMaxPoint()) <= tolerance)
                    current.MovePoint(current.GetPointSet().Count-1, head.GetMinPoint());

                if (Point3DExtensions.Distance3D(head.GetMaxPoint(), current.GetMinPoint()) <= tolerance)
                    head.MovePoint(head.GetPointSet().Count-1, current.GetMinPoint());
            }

            if (!quiet)
                Invalidate();
        }

        /// <summary>
        /// Starting from each node of the six listed kinds, orders a path through all nodes of
        /// Parts and selects the combined sequence.
        /// </summary>
        public void SplitIntoGroups(List<PathNode> nodes)
        {
            List<PathNode> candidates = new List<PathNode>();
            foreach (PathNode node in nodes)
            {
                if (node.GetAnchor() == ShapeKind.Point
                    || node.GetAnchor() == ShapeKind.Marker
                    || node.GetAnchor() == ShapeKind.Text
                    || node.GetAnchor() == ShapeKind.Group
                    || node.GetAnchor() == ShapeKind.Dimension
                    || node.GetAnchor() == ShapeKind.Image)
                    candidates.Add(node);
            }

			List<PathNode> allNodes = PathNode.FlattenNodes(Parts);
			List<PathNode> ordered = new List<PathNode>();
			List<PathNode> path;
			// Nodes already reached by an earlier path are removed, so each path starts only from
			// a candidate not yet covered.
			while (candidates.Count > 0)
			{
				path = PathNode.OrderPath(candidates[0], allNodes, false);
				candidates.RemoveAt(0);
				foreach (PathNode member in path)
				{
					candidates.Remove(member);
				}

				ordered.AddRange(path);
			}
			SelectRange(ordered);
        }

        /// <summary>
        /// Like SplitIntoGroups, but with two more kinds, Hatch and Block, and with paths searched
        /// only within the given nodes; each path is returned as its own group, and an input with
        /// no matching kind gives an empty list.
        /// </summary>
        public List<List<PathNode>> GroupConnected(List<PathNode> nodes)
        {
            List<PathNode> candidates = new List<PathNode>();
            foreach (PathNode node in nodes)
            {
                if (node.GetAnchor() == ShapeKind.Point
                    || node.GetAnchor() == ShapeKind.Hatch
                    || node.GetAnchor() == ShapeKind.Marker
                    || node.GetAnchor() == ShapeKind.Text
                    || node.GetAnchor() == ShapeKind.Block
                    || node.GetAnchor() == ShapeKind.Group
                    || node.GetAnchor() == ShapeKind.Dimension
                    || node.GetAnchor() == ShapeKind.Image)
                    candidates.Add(node);
            }
            List<PathNode> allNodes = new List<PathNode>(nodes);
            List<PathNode> path = new List<PathNode>();
            List<List<PathNode>> groups = new List<List<PathNode>>();
            if (candidates.Count > 0)
            {
                do
                {
                    path = PathNode.OrderPath(candidates[0], allNodes, false);
                    candidates.RemoveAt(0);
					foreach (PathNode member in path)
						candidates.Remove(member);

					groups.Add(path);
                } while (candidates.Count > 0);
            }
            return groups;
        }
		
		
        /// <summary>
        /// Returns a copy of each given node with both links cleared, finished and attached to
        /// ActiveChild, then invalidates the active nodes and requests a measure pass.
        /// </summary>
        public List<PathNode> CloneAndRelink(List<PathNode> nodes)
        {
            RequestRender();
			
			// Iterating a separate list keeps the loop independent of later changes to the
			// caller's list.
			var sources = new List<PathNode>(nodes);
            var copies = new List<PathNode>();

            foreach (PathNode node in sources)
            {
                PathNode copy = (PathNode)node.Clone();
				copy.SetPendingParent(null);
				copy.SetParent(null);
                copy.Finish();
                copy.ApplyHostCanvas(ActiveChild);
                copies.Add(copy);
            }
	
            foreach (PathNode node in activeNodes)
                node.Invalidate();

            RequestMeasure();
            return copies;
        }

        /// <summary>
        /// Called by ImproveOrder before chaining, so links from an earlier ordering are removed.
        /// </summary>
        private void PrepareNodes(List<PathNode> nodes)
        {
            UnlinkNodes(nodes);
        }
    }
}
