/*
 * Offsets a contour by a signed distance and collects the resulting contours, putting
 * ProcessSegment output in the kept list and ProcessSegmentReverse output in the discarded list.
 * Both first go through TryAddSegment, which clones and simplifies the input, stores the offset
 * and clears both lists; a zero offset stops there, with the input itself placed in both lists and
 * as a chain in Pending and Queued. Otherwise an offset path is built with its sign chosen by the
 * clone's winding, then has intersections resolved, is split and merged, and is converted back to
 * contours. SimplifySegment and SimplifyNodes drop edges shorter than a tolerance scaled by the
 * stored offset while keeping neighbouring edges joined.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Geometry
{
    public partial class BoundsMerger
    {

        //---------------------------------------------------------------------------

        private double radius;
        /// <summary>
        /// Clone of the latest input, so simplification never edits the caller's contour.
        /// </summary>
        private Contour current;
        /// <summary>
        /// Winding of the clone; it picks the sign of the offset passed to BuildPath.
        /// </summary>
        private bool flipWinding;
        /// <summary>
        /// Filled by ProcessSegment, returned by Kept, and cleared by TryAddSegment on every new
        /// input.
        /// </summary>
        private List<Contour> horizontalSegments;
        private List<Contour> discarded;
        /// <summary>
        /// These stay null until a process call assigns them, which is why ClearAll checks them for
        /// null.
        /// </summary>
        private List<Outline> pendingNodes;
        private List<Outline> queuedNodes;
        private List<Contour> segments;
        /// <summary>
        /// Set by Flush and cleared again by ClearAll.
        /// </summary>
        protected bool BypassChecks;
        private bool disabled;
        /// <summary>
        /// Flush recurses into this merger and into next.
        /// </summary>
        private BoundsMerger leftSplitter;
        private BoundsMerger next;
        private List<Contour> extras;

        public static double Scale;
        public static double ScaleFactor;

        public event TrackChangedHandler Changed;

        //---------------------------------------------------------------------------

        protected void OnSegmentsChanged(List<Contour> items)
        {
            if (Changed != null)
                Changed(this, new ContourListEventArgs(items));
        }

        protected void OnSegmentAdded(Contour segment)
        {
            // Wraps the single contour in a list so listeners get the same event arguments as for
            // a batch.
            List<Contour> items = new List<Contour>();
            items.Add(segment);
            if (Changed != null)
                Changed(this, new ContourListEventArgs(items));
        }

        //---------------------------------------------------------------------------

        public List<Contour> Kept()
        {
            return horizontalSegments;
        }

        public List<Contour> Discarded()
        {
            return discarded;
        }

        public List<Outline> Pending
        {
            get { return pendingNodes; }
        }

        public List<Outline> Queued
        {
            get { return queuedNodes; }
        }

        public bool IsEnabled()
        {
            return !disabled;
        }

        public List<Contour> Extras()
        {
            return extras;
        }

        //---------------------------------------------------------------------------

        public BoundsMerger()
        {
            horizontalSegments = new List<Contour>();
            discarded = new List<Contour>();
            segments = new List<Contour>();
            extras = new List<Contour>();
        }

        /// <summary>
        /// Runs the OnReset hook on this merger, then repeats the whole Flush down leftSplitter and
        /// next.
        /// </summary>
        public void Flush()
        {
            BypassChecks = true;
            OnReset();
            if (leftSplitter != null)
                leftSplitter.Flush();
            if (next != null)
                next.Flush();
        }

        protected virtual void OnReset()
        {
        }

        /// <summary>
        /// Clears the outputs and chain lists, but leaves segments and the stored current contour
        /// as they are.
        /// </summary>
        public void ClearAll()
        {
            BypassChecks = false;
            if (pendingNodes != null)
                pendingNodes.Clear();
            if (queuedNodes != null)
                queuedNodes.Clear();
            if (horizontalSegments != null)
                horizontalSegments.Clear();
            if (discarded != null)
                discarded.Clear();
            if (extras != null)
                extras.Clear();
        }

        //---------------------------------------------------------------------------

        public void ProcessSegment(Contour segment, double offset)
        {
            segment.EnsureOrientation(false);
            if (!TryAddSegment(segment, offset))
                return;

            Outline path = null;
            // With offset 2, a clockwise clone builds with +2 and any other with -2; the reverse
            // method uses the opposite signs.
            if (flipWinding)
                path = BuildPath(offset, true);
            else
                path = BuildPath(-offset, true);

            pendingNodes = new List<Outline>();
            pendingNodes.Add(path);
            // An empty path leaves the kept list empty and Pending holding just that empty path.
            if (path.Count == 0)
                return;

            ResolveIntersections(path, true, offset);
            // The split pieces replace the single-path list set above.
            pendingNodes = SplitPath(path);
            MergeAll(pendingNodes, true);

            foreach (Outline node in pendingNodes)
                horizontalSegments.Add(node.ToContour());
        }

        public void ProcessSegmentReverse(Contour segment, double offset)
        {
            segment.EnsureOrientation(false);
            if (!TryAddSegment(segment, offset))
                return;

            Outline path = null;
            if (flipWinding)
                path = BuildPath(-offset, false);
            else
                path = BuildPath(offset, false);

            // Unlike ProcessSegment, no empty-path check happens before this step.
            ResolveIntersections(path, false, offset);
            queuedNodes = SplitPath(path);
            MergeAll(queuedNodes, false);

            foreach (Outline node in queuedNodes)
                discarded.Add(node.ToContour());
        }

        private bool TryAddSegment(Contour segment, double offset)
        {
            current = segment.Clone();
            radius = offset;
            SimplifySegment(current);
            flipWinding = current.IsClockwise();

            horizontalSegments.Clear();
            discarded.Clear();

            // Only an exact zero takes this path; tiny nonzero offsets still build a path.
            if (offset == 0.0)
            {
                discarded.Add(segment);
                horizontalSegments.Add(segment);
                pendingNodes = new List<Outline>();
                pendingNodes.Add(segment.ToChain());
                queuedNodes = new List<Outline>();
                queuedNodes.Add(segment.ToChain());
                return false;
            }
            return true;
        }

        public void ProcessNode(Outline node, double offset)
        {
            ProcessSegment(node.ToContour(), offset);
        }

        public void ProcessNodeReverse(Outline node, double offset)
        {
            ProcessSegmentReverse(node.ToContour(), offset);
        }

        //---------------------------------------------------------------------------

        protected void SimplifySegment(Contour segment)
        {
            if (segment.Count < 2)
                return;

            // Scales with the offset: radius 3 gives 0.03, while a very small radius falls back to
            // Tolerances.Epsilon.
            double tolerance = Math.Max(Tolerances.Epsilon, 0.01 * radius);

            // Stops before the last edge because each step may write to segment[i + 1].
            for (int i = 0; i < segment.Count - 1; i++)
            {
                ArcEdge edge = segment[i];
                if (edge.IsLine() && edge.Length() < tolerance)
                {
                    // Moving the next edge's start back to the removed edge's start keeps the
                    // chain connected; i-- makes the loop look at the same index again.
                    segment[i + 1].StartPoint(edge.StartPoint());
                    segment.RemoveAt(i--);
                }
                else if (edge.IsArc && edge.SweepAngle > 359.0)
                {
                    // An arc sweeping almost a full turn is rebuilt from its start and end points
                    // with a null third argument, and i-- checks the rebuilt edge again.
                    segment[i] = new ArcEdge(edge.StartPoint(), edge.EndPoint(), null);
                    i--;
                }
            }

            if (segment.Count > 1)
            {
                // The last edge is merged into the first edge's start, treating the contour as
                // closed.
                ArcEdge last = segment[segment.Count - 1];
                if (last.IsLine() && last.Length() < tolerance)
                {
                    segment[0].StartPoint(last.StartPoint());
                    segment.RemoveAt(segment.Count - 1);
                }
                else if (last.IsArc && last.SweepAngle > 359.0)
                {
                    segment[segment.Count - 1] = new ArcEdge(last.StartPoint(), last.EndPoint(), null);
                }
            }

            // Removes any zero-length edge still left at the end.
            if (segment.Count > 0 && segment[segment.Count - 1].Length() == 0.0)
                segment.RemoveAt(segment.Count - 1);
        }

        protected void SimplifyNodes(Outline path)
        {
            if (path.Count < 2)
                return;

            // Looser than SimplifySegment: radius 2 gives 0.1 here against 0.02 there.
            double tolerance = Math.Max(Tolerances.Epsilon, 0.05 * radius);

            LinkedListNode<ArcEdge> node = path.First;
            while (node != null && path.Count > 0)
            {
                ArcEdge edge = node.Value;
                // A large arc is only replaced when it is the sole edge; otherwise it is removed
                // and the walk resumes at the next edge, wrapping to the first.
                if (edge.IsLargeArc)
                {
                    if (path.Count == 1)
                    {
                        ArcEdge replacement = new PrioritizedPlacement(edge.StartPoint(), edge.EndPoint());
                        node.Value = replacement;
                    }
                    else
                    {
                        LinkedListNode<ArcEdge> following = node.Next;
                        if (following == null)
                            following = path.First;
                        path.Remove(node);
                        node = following;
                    }
                }
                else
                {
                    // An arc is treated as a straight edge when the Bounds2 point lies within 5%
                    // of its length from the chord midpoint and the arc is shorter than
                    // Tolerances.LengthTolerance.
                    if (edge.IsArc
                        && VectorMath.Distance(edge.Bounds2(), VectorMath.Midpoint(edge.StartPoint(), edge.EndPoint())) < edge.Length() * 0.05
                        && edge.Length() < Tolerances.LengthTolerance)
                    {
                        edge = new ArcEdge(edge.StartPoint(), edge.EndPoint(), null);
                        node.Value = edge;
                    }

                    if (edge.Length() < tolerance)
                    {
                        // Short edges merge forward into the next edge, wrapping to the first,
                        // when that edge is a line or an arc sharing the same centre.
                        LinkedListNode<ArcEdge> following = node.Next;
                        if (following == null)
                            following = path.First;

                        if (following != null && following.Value.IsLine())
                        {
                            following.Value.StartPoint(edge.StartPoint());
                            path.Remove(node);
                            node = following;
                        }
                        else if (node.Value.IsArc && following.Value.IsArc
                            && VectorMath.Distance(node.Value.Center(), following.Value.Center()) < Tolerances.Epsilon)
                        {
                            following.Value.StartPoint(edge.StartPoint());
                            path.Remove(node);
                            node = following;
                        }
                        // After a merge this also steps past the neighbour that absorbed the short
                        // edge.
                        node = node.Next;
                    }
                    else
                    {
                        node = node.Next;
                    }
                }

                // Forces the previous edge to end where the current one starts, so any edits above
                // leave no gap.
                if (node != null && node.Previous != null && node.Previous.Value.EndPoint() != node.Value.StartPoint())
                    node.Previous.Value.EndPoint(node.Value.StartPoint());
            }

            // Closes the loop by ending the last edge at the first edge's start.
            if (path.Count > 1)
                path.Last.Value.EndPoint(path.First.Value.StartPoint());
        }

    }
}
