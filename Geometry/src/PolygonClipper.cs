/*
 * Offsets a contour by a distance and keeps each result both as chains and as vertex lists.
 * RebuildFromCurve and BuildAltSegments first pass the input through ApplyCurve, which clones and
 * simplifies it and stores the distance and winding that later steps read. They then offset, trim
 * intersections, split into rings, merge, and convert each ring to a vertex list. The two builders
 * use opposite offset signs for the same winding and fill separate lists, read back through the
 * getters. Refresh walks a tree of clippers through child and sibling links.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Geometry
{
    public partial class PolygonClipper
    {
        /// <summary>
        /// Distance from the latest ApplyCurve; SimplifyCurve and SimplifySegment also scale their
        /// length thresholds from it.
        /// </summary>
        private double offsetDistance;
        /// <summary>
        /// Simplified clone of the input, so the caller's curve is not edited by SimplifyCurve.
        /// </summary>
        private SegmentPath lastCurve;
        /// <summary>
        /// Winding of the simplified clone; the builders use it to choose the sign of the offset.
        /// </summary>
        private bool lastIsClosed;
        /// <summary>
        /// Filled by RebuildFromCurve and returned as the main curves; ApplyCurve clears it on
        /// every build.
        /// </summary>
        private List<SegmentPath> horizontalGroups;
        private List<SegmentPath> altCurves;
        private List<ShapeChain> pendingSegments;
        private List<ShapeChain> otherSegments;
        private List<SegmentPath> groups;

        public List<SegmentPath> GetMainCurves() { return this.horizontalGroups; }
        public List<SegmentPath> GetAltCurves() { return this.altCurves; }
        public List<ShapeChain> GetPendingSegments() { return this.pendingSegments; }
        public List<ShapeChain> GetOtherSegments() { return this.otherSegments; }

        protected bool isClosed;

        private bool isCompleted;
        public bool IsUnlocked() { return !this.isCompleted; }

        /// <summary>
        /// Child and sibling links that Refresh follows depth-first, children before siblings.
        /// </summary>
        private PolygonClipper firstChild;
        private PolygonClipper nextStroke;

        private List<SegmentPath> selectedCurves;
        public List<SegmentPath> GetSelectedCurves() { return this.selectedCurves; }

        private BuildHandler changeHandler;

        public static double DefaultWeight;
        public static double DefaultSpacing;

        public PolygonClipper()
        {
            this.horizontalGroups = new List<SegmentPath>();
            this.altCurves = new List<SegmentPath>();
            this.groups = new List<SegmentPath>();
        }

        /// <summary>
        /// Adds the handler without a lock: Delegate.Combine builds a new list, and CompareExchange
        /// stores it only if the field still holds the list that was read; if another thread
        /// changed it meanwhile, the loop retries with the new value.
        /// </summary>
        public void AddChangeHandler(BuildHandler handler)
        {
            BuildHandler current = this.changeHandler;
            BuildHandler previous;

            do
            {
                previous = current;
                BuildHandler combined = (BuildHandler)Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange(ref this.changeHandler, combined, previous);
            }
            while (!object.ReferenceEquals(current, previous));
        }

        /// <summary>
        /// Same compare-exchange retry as AddChangeHandler, using Delegate.Remove.
        /// </summary>
        public void RemoveChangeHandler(BuildHandler handler)
        {
            BuildHandler current = this.changeHandler;
            BuildHandler previous;

            do
            {
                previous = current;
                BuildHandler reduced = (BuildHandler)Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange(ref this.changeHandler, reduced, previous);
            }
            while (!object.ReferenceEquals(current, previous));
        }

        protected void OnCurvesChanged(List<SegmentPath> curves)
        {
            if (this.changeHandler != null)
            {
                this.changeHandler(this, new ItemListEventArgs(curves));
            }
        }

        /// <summary>
        /// Wraps the single curve in a new list so handlers receive the same ItemListEventArgs
        /// shape as for OnCurvesChanged.
        /// </summary>
        protected void OnCurveAdded(SegmentPath curve)
        {
            List<SegmentPath> curves = new List<SegmentPath>();
            curves.Add(curve);

            if (this.changeHandler != null)
            {
                this.changeHandler(this, new ItemListEventArgs(curves));
            }
        }

        /// <summary>
        /// Marks this node closed and runs OnRefresh before recursing, so a node's own hook always
        /// runs before those of its children and later siblings.
        /// </summary>
        public void Refresh()
        {
            this.isClosed = true;
            this.OnRefresh();
            if (this.firstChild != null)
            {
                this.firstChild.Refresh();
            }
            if (this.nextStroke != null)
            {
                this.nextStroke.Refresh();
            }
        }

        protected virtual void OnRefresh()
        {
        }

        /// <summary>Clears all computed curves and segments</summary>
        public void ClearAll()
        {
            // Lists may still be null if no build has run, hence the checks; the groups list is
            // not touched here.
            this.isClosed = false;

            if (this.pendingSegments != null) this.pendingSegments.Clear();
            if (this.otherSegments != null) this.otherSegments.Clear();
            if (this.horizontalGroups != null) this.horizontalGroups.Clear();
            if (this.altCurves != null) this.altCurves.Clear();
            if (selectedCurves != null) selectedCurves.Clear();
        }

        /// <summary>
        /// Sets the input's winding to counter-clockwise, then builds the main result. When the
        /// simplified winding is not clockwise the offset uses -distance, otherwise +distance.
        /// </summary>
        public void RebuildFromCurve(SegmentPath curve, double distance)
        {
            curve.SetClockwise(false);

            // A zero distance is handled entirely inside ApplyCurve, which returns false after
            // storing the input unchanged.
            if (!this.ApplyCurve(curve, distance)) return;

            if (!this.lastIsClosed)
            {
                ShapeChain chain = this.BuildOffsetPath(-distance, true);

                pendingSegments = new List<ShapeChain>();
                pendingSegments.Add(chain);

                // An empty offset leaves pendingSegments holding the single empty chain and
                // horizontalGroups empty.
                if (chain.Count == 0) return;

                // Intersections are trimmed before SplitRing, which replaces pendingSegments with
                // the split rings.
                this.TrimIntersections(chain, true, distance);
                pendingSegments = this.SplitRing(chain);
            }
            else
            {
                ShapeChain chain = this.BuildOffsetPath(distance, true);

                pendingSegments = new List<ShapeChain>();
                pendingSegments.Add(chain);

                if (chain.Count == 0) return;

                this.TrimIntersections(chain, true, distance);
                pendingSegments = this.SplitRing(chain);
            }

            this.MergeSegments(pendingSegments, true);

            foreach (ShapeChain segment in pendingSegments)
            {
                horizontalGroups.Add(segment.ToVertexList());
            }
        }

        /// <summary>
        /// Mirror of RebuildFromCurve with the offset sign reversed for each winding, writing to
        /// otherSegments and altCurves instead; unlike that method it has no early return on an
        /// empty offset chain.
        /// </summary>
        public void BuildAltSegments(SegmentPath curve, double distance)
        {
            curve.SetClockwise(false);

            if (!this.ApplyCurve(curve, distance)) return;

            ShapeChain chain = null;

            if (!this.lastIsClosed)
            {
                chain = this.BuildOffsetPath(distance, false);
            }
            else
            {
                chain = this.BuildOffsetPath(-distance, false);
            }

            this.TrimIntersections(chain, false, distance);
            otherSegments = this.SplitRing(chain);
            this.MergeSegments(otherSegments, false);

            foreach (ShapeChain segment in otherSegments)
            {
                altCurves.Add(segment.ToVertexList());
            }
        }

        /// <returns>true if the curve has to be offset</returns>
        private bool ApplyCurve(SegmentPath curve, double distance)
        {
            // distance is stored before SimplifyCurve runs because its minimum length is derived
            // from offsetDistance.
            lastCurve = curve.Clone();
            offsetDistance = distance;

            this.SimplifyCurve(lastCurve);
            lastIsClosed = lastCurve.GetClockwise();

            horizontalGroups.Clear();
            altCurves.Clear();

            // With a zero distance the original curve, not the clone, is stored in both result
            // lists, and each chain list receives its own converted copy.
            if (distance != 0) return true;

            altCurves.Add(curve);
            horizontalGroups.Add(curve);

            pendingSegments = new List<ShapeChain>();
            pendingSegments.Add(curve.ToLinkedPath());

            otherSegments = new List<ShapeChain>();
            otherSegments.Add(curve.ToLinkedPath());

            return false;
        }

        public void RebuildFromSegment(ShapeChain chain, double distance)
        {
            this.RebuildFromCurve(chain.ToVertexList(), distance);
        }

        public void RebuildAltFromSegment(ShapeChain chain, double distance)
        {
            this.BuildAltSegments(chain.ToVertexList(), distance);
        }

        /// <summary>Simpifies the passed contour</summary>
        protected void SimplifyCurve(SegmentPath path)
        {
            Arc2 arc;
            Arc2 last;
            double minDistance;

            if (path.Count < 2) return;

            // Straight pieces shorter than the larger of the epsilon and 1% of the offset are
            // merged; for an offset of 10 that is 0.1 unless the epsilon is larger.
            minDistance = Interpolator.Max(CurveMath.Epsilon, offsetDistance * 0.01, 479, 465);

            for (int i = 0; i < path.Count - 1; i++)
            {
                arc = path[i]; //current node

                // A short straight piece is dropped by moving the next piece's start back to its
                // start, and i-- makes the piece that slid into index i get checked next.
                if (arc.IsStraight && arc.Length < minDistance)
                {
                    path[i + 1].StartPoint = arc.StartPoint;
                    path.RemoveAt(i--); //removes the current node
                }
                else if (arc.IsCurved && arc.SweepAngle > 359)
                {
                    // A nearly full arc is replaced by a straight piece between its ends; i--
                    // rechecks it, so it can then be dropped as short.
                    path[i] = new Arc2(arc.StartPoint, arc.EndPoint, null);

                    i--;
                }
            }

            // The loop stops before the last piece, so it is handled here; a short last piece is
            // folded into the first piece's start, treating the path as a closed ring.
            if (path.Count > 1)
            {
                last = path[path.Count - 1];

                if (last.IsStraight && last.Length < minDistance)
                {
                    path[0].StartPoint = last.StartPoint;
                    path.RemoveAt(path.Count - 1); //removes the last node
                }
                else if (last.IsCurved && last.SweepAngle > 359)
                {
                    path[path.Count - 1] = new Arc2(last.StartPoint, last.EndPoint, null);
                }
            }

            // A zero-length piece at the end is removed.
            if (path.Count > 0 && path[path.Count - 1].Length == 0)
            {
                path.RemoveAt(path.Count - 1);
            }
        }

        protected void SimplifySegment(ShapeChain chain)
        {
            Arc2 arc;
            LinkedListNode<Arc2> next;
            LinkedListNode<Arc2> current;
            double minDistance;

            if (chain.Count < 2) return;

            // Threshold is the larger of the epsilon and 5% of the offset, five times the
            // SimplifyCurve ratio.
            minDistance = Interpolator.Max(CurveMath.Epsilon, offsetDistance * 0.05, 424, 422);

            current = chain.First;

            while (current != null && chain.Count > 0)
            {
                arc = current.Value;

                // A closed arc becomes a Segment3D when it is the only node; otherwise it is
                // removed and the walk moves to the next node, wrapping to the first.
                if (arc.IsClosed)
                {
                    if (chain.Count == 1)
                    {
                        current.Value = new Segment3D(arc.StartPoint, arc.EndPoint);
                    }
                    else //delete node
                    {
                        next = current.Next;
                        if (next == null) next = chain.First;

                        chain.Remove(current);
                        current = next;
                    }
                }
                else
                {
                    // A curved arc whose midpoint lies within 5% of its length from the chord
                    // midpoint, and which is shorter than MinArcLength, is straightened; for
                    // length 1 a gap of 0.03 qualifies.
                    if (arc.IsCurved
                        && PointMath.Distance(arc.ArcMidpoint, PointMath.Midpoint(arc.StartPoint, arc.EndPoint)) < arc.Length * 0.05
                        && arc.Length < CurveMath.MinArcLength)
                    {
                        arc = new Arc2(arc.StartPoint, arc.EndPoint, null);
                        current.Value = arc;
                    }

                    if (arc.Length < minDistance) //delete node
                    {
                        next = current.Next;
                        if (next == null) next = chain.First;

                        // A short piece is merged only into a straight successor or a curved one
                        // with the same center within epsilon; the successor takes its start
                        // point.
                        if (next.Value.IsStraight
                            || (arc.IsCurved && next.Value.IsCurved
                                && PointMath.Distance(arc.CenterPoint, next.Value.CenterPoint) < CurveMath.Epsilon))
                        {
                            next.Value.StartPoint = arc.StartPoint;
                            chain.Remove(current);
                            current = next;
                        }

                        // After a merge this advances past the successor that absorbed the short
                        // piece.
                        current = current.Next;
                    }
                    else
                    {
                        current = current.Next;
                    }
                }

                // Points that ArePointsEqual accepts are snapped so the previous end equals the
                // current start exactly.
                if (current != null && current.Previous != null
                    && ScriptEditorControl.ArePointsEqual(current.Previous.Value.EndPoint, current.Value.StartPoint, 551, 586))
                {
                    current.Previous.Value.EndPoint = current.Value.StartPoint;
                }
            }

            // Closes the ring by setting the last end to the first start.
            if (chain.Count > 1)
            {
                chain.Last.Value.EndPoint = chain.First.Value.StartPoint;
            }
        }
    }
}
