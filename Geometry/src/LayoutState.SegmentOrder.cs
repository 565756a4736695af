/*
 * Orders, snaps, groups, clones and mirrors lists of Shape2 segments for a LayoutState.
 * SortSegments and SortWithinTolerance share one greedy walk: take the first remaining segment,
 * grow a chain at both ends by scanning the rest for matching endpoints, then test whether the two
 * chain ends meet. SortSegments records matches with Sibling and Parent, while SortWithinTolerance
 * moves endpoints onto each other instead. MergeConnected and SplitIntoChains seed
 * Shape2.SplitPath with the first unclaimed shape and drop every returned shape from the seeds.
 * CloneSegments and ApplyTransform run between BeginUpdate and EndUpdate and invalidate
 * PendingItems before ending the update.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class LayoutState : LayoutBase
    {
        #region BPoints methods

        public void SortSegments(List<Shape2> segments, bool silent = false)
        {
            // With fewer than two segments there is nothing to pair, and returning here, before
            // StartProgress, keeps progress start and end balanced.
            if (segments.Count < 2) return;

            if (!silent) StartProgress();
            // DetachAll gets the whole list, including hovered segments that the walk below then
            // leaves out.
            DetachAll(segments);

            List<Shape2> remList = new List<Shape2>();
            // remList is a working copy; the caller's list is never shrunk.
            foreach (Shape2 b in segments)
                if (!b.IsHovered()) remList.Add(b);

            int copyCount;
            Shape2 actElem, nextElem;

            while (remList.Count > 0)
            {
                // actElem tracks the chain's tail and nextElem its head; both start at the seed.
                actElem = remList[0]; nextElem = actElem;
                remList.RemoveAt(0);
                if (!silent) this.ReportProgress(remList.Count.ToString());

                //FIND CONNECTION (getnähert)
                copyCount = 0;
                while (copyCount < remList.Count)
                {
                    // SwapNeighbours runs on a candidate whose MaxPoint meets the tail, before the
                    // MinPoint test on that same candidate.
                    if (ScriptEditorControl.ArePointsEqual(remList[copyCount].MaxPoint(), actElem.MaxPoint(), 1021, 913))
                        remList[copyCount].SwapNeighbours();
                    if (ScriptEditorControl.ArePointsEqual(remList[copyCount].MinPoint(), actElem.MaxPoint(), 854, 826))
                    {
                        actElem.Sibling(remList[copyCount]);
                        remList[copyCount].Parent(actElem);
                        actElem = remList[copyCount];
                        remList.RemoveAt(copyCount);
                        // Setting -1 lets the increment restart the scan at index 0, because the
                        // tail has moved; with remList [C, B] and seed A, B joins at index 1, then
                        // C is checked again against B.
                        copyCount = -1;
                    }
                    // A consumed candidate has been removed, so remList[copyCount] would now name
                    // a different shape; the head test is skipped.
                    if (copyCount >= 0)
                    {
                        if (ScriptEditorControl.ArePointsEqual(remList[copyCount].MinPoint(), nextElem.MinPoint(), 613, 521))
                            remList[copyCount].SwapNeighbours();
                        if (ScriptEditorControl.ArePointsEqual(remList[copyCount].MaxPoint(), nextElem.MinPoint(), 194, 174))
                        {
                            nextElem.Parent(remList[copyCount]);
                            remList[copyCount].Sibling(nextElem);
                            nextElem = remList[copyCount];
                            remList.RemoveAt(copyCount);
                            copyCount = -1;
                        }
                    }
                    copyCount++;
                }

                //FIND Connection ende am start
                if (ScriptEditorControl.ArePointsEqual(nextElem.MinPoint(), actElem.MaxPoint(), 431, 451))
                {
                    // The closing test links the tail back to the head when the chain forms a
                    // loop.
                    nextElem.Parent(actElem);
                    actElem.Sibling(nextElem);
                }
                if (ScriptEditorControl.ArePointsEqual(nextElem.MaxPoint(), actElem.MinPoint(), 835, 815))
                {
                    nextElem.Sibling(actElem);
                    actElem.Parent(nextElem);
                }
            }

            if (!silent) this.EndProgress();
        }
        /// <summary>
        /// Same walk as SortSegments, but a match is any distance up to and including tolerance, so
        /// 0 demands coincident points; matches move points instead of linking, and nothing is
        /// detached first.
        /// </summary>
        public void SortWithinTolerance(List<Shape2> segments, double tolerance, bool silent = false)
        {
            if (segments.Count < 2) return;

            if (!silent) StartProgress();

            List<Shape2> remList = new List<Shape2>();
            foreach (Shape2 b in segments)
                if (!b.IsHovered()) remList.Add(b);

            int copyCount;
            Shape2 actElem, nextElem;

            while (remList.Count > 0)
            {
                actElem = remList[0]; nextElem = actElem;
                remList.RemoveAt(0);
                if (!silent) this.ReportProgress(remList.Count.ToString());

                //FIND CONNECTION (getnähert)
                copyCount = 0;
                while (copyCount < remList.Count)
                {
                    if (PointMath.Distance(remList[copyCount].MaxPoint(), actElem.MaxPoint()) <= tolerance)
                        remList[copyCount].SwapNeighbours();
                    if (PointMath.Distance(remList[copyCount].MinPoint(), actElem.MaxPoint()) <= tolerance)
                    {
                        // When the tail is an ArcShape3 the candidate's first point moves onto the
                        // arc's last point, so the arc keeps its geometry; otherwise the tail's
                        // last point moves to the candidate.
                        if (actElem is ArcShape3)
                            remList[copyCount].ApplyPointOffset(0, actElem.Points2().GetLast());
                        else
                            actElem.ApplyPointOffset(actElem.Points2().Count - 1, remList[copyCount].MinPoint());
                        actElem = remList[copyCount];
                        remList.RemoveAt(copyCount);
                        copyCount = -1;
                    }
                    if (copyCount >= 0)
                    {
                        if (PointMath.Distance(remList[copyCount].MinPoint(), nextElem.MinPoint()) <= tolerance)
                            remList[copyCount].SwapNeighbours();
                        if (PointMath.Distance(remList[copyCount].MaxPoint(), nextElem.MinPoint()) <= tolerance)
                        {
                            // Mirror of the tail rule: an arc candidate is left unchanged and the
                            // head's first point moves to it.
                            if (remList[copyCount] is ArcShape3)
                                nextElem.ApplyPointOffset(0, remList[copyCount].Points2().GetLast());
                            else
                                remList[copyCount].ApplyPointOffset(remList[copyCount].Points2().Count - 1, nextElem.MinPoint());
                            nextElem = remList[copyCount];
                            remList.RemoveAt(copyCount);
                            copyCount = -1;
                        }
                    }
                    copyCount++;
                }

                //FIND Connection ende am start
                if (PointMath.Distance(nextElem.MinPoint(), actElem.MaxPoint()) <= tolerance)
                    actElem.ApplyPointOffset(actElem.Points2().Count - 1, nextElem.MinPoint());
                // The closing checks snap last points only, without the ArcShape3 exception used
                // inside the scan.
                if (PointMath.Distance(nextElem.MaxPoint(), actElem.MinPoint()) <= tolerance)
                    nextElem.ApplyPointOffset(nextElem.Points2().Count - 1, actElem.MinPoint());
            }

            if (!silent) this.EndProgress();
        }

        /// <summary>
        /// Gathers the connected paths of the listed drawable kinds and passes them, concatenated,
        /// to SetItems.
        /// </summary>
        public void MergeConnected(List<Shape2> segments)
        {
            List<Shape2> remList = new List<Shape2>();
            foreach(Shape2 b in segments)
            {
                // Rectangle and Polygon shapes are not seeds here, unlike in SplitIntoChains.
                if (b.Layout() == ShapeKind.Line ||
                    b.Layout() == ShapeKind.Spline ||
                    b.Layout() == ShapeKind.Arc ||
                    b.Layout() == ShapeKind.Ellipse ||
                    b.Layout() == ShapeKind.Circle ||
                    b.Layout() == ShapeKind.Polyline)
                    remList.Add(b);
            }

            // Paths are searched among all shapes from Groups(), flattened, not just among the
            // given segments.
            List<Shape2> tmpList = Shape2.Flatten(Groups());
            List<Shape2> actList = new List<Shape2>(), nextList;
            while (remList.Count > 0)
            {
                nextList = Shape2.SplitPath(remList[0], tmpList, false);
                // Every shape SplitPath returned is removed from the seeds, so each path is
                // started once.
                remList.RemoveAt(0);
                foreach (Shape2 bRem in nextList)
                    remList.Remove(bRem);

                actList.AddRange(nextList);
            }

            this.SetItems(actList);
        }

        /// <summary>
        /// Returns one list per connected path, searching only within the given segments.
        /// </summary>
        public List<List<Shape2>> SplitIntoChains(List<Shape2> segments)
        {
            List<Shape2> remList = new List<Shape2>();
            foreach (Shape2 shape in segments)
            {
                if (shape.Layout() == ShapeKind.Line ||
                    shape.Layout() == ShapeKind.Rectangle ||
                    shape.Layout() == ShapeKind.Spline ||
                    shape.Layout() == ShapeKind.Arc ||
                    shape.Layout() == ShapeKind.Polygon ||
                    shape.Layout() == ShapeKind.Ellipse ||
                    shape.Layout() == ShapeKind.Circle ||
                    shape.Layout() == ShapeKind.Polyline)
                    remList.Add(shape);
            }

            // tmpList is a copy so SplitPath works on its own list rather than the caller's.
            List<Shape2> tmpList = new List<Shape2>(segments), actList;
            List<List<Shape2>> resList = new List<List<Shape2>>();
            while (remList.Count > 0)
            {
                actList = Shape2.SplitPath(remList[0], tmpList, false);
                remList.RemoveAt(0);
                foreach (Shape2 shape in actList)
                    remList.Remove(shape);

                resList.Add(actList);
            }

            return resList;
        }


        /// <summary>
        /// Returns clones of the segments, each cleared of Sibling and Parent and set to render in
        /// the active group; empty input gives an empty list.
        /// </summary>
        public List<Shape2> CloneSegments(List<Shape2> segments)
        {
            BeginUpdate();

            List<Shape2> tmpList = new List<Shape2>(segments);
            List<Shape2> resList = new List<Shape2>();

            foreach (Shape2 shape in tmpList)
            {
                Shape2 tmpShape = (Shape2)shape.Clone();
                {
                    // Clearing both links keeps clones from pointing at the originals' neighbours.
                    tmpShape.Sibling(null);
                    tmpShape.Parent(null);
                    tmpShape.Commit();
                }

                tmpShape.Renderer(GetActiveGroup());
                resList.Add(tmpShape);
            }

            // PendingItems are invalidated before EndUpdate closes the batch.
            foreach (Shape2 shape in PendingItems)
                shape.Invalidate();

            EndUpdate();
            return resList;
        }

        /// <summary>
        /// Mirrors every point of each segment across the line through lineStart and lineEnd, in
        /// place.
        /// </summary>
        public void ApplyTransform(List<Shape2> segments, Point3D lineStart, Point3D lineEnd)
        {
            BeginUpdate();

            List<Shape2> tmpList = new List<Shape2>(segments);
            Line2 mirrorLine = new Line2(lineStart, lineEnd);

            foreach (Shape2 shape in tmpList)
            {
                for (int i = 0; i < shape.Points2().Count; i++)
                    shape.Points2()[i] = mirrorLine.Reflect(shape.Points2()[i]);
                shape.Invalidate();
            }

            foreach (Shape2 pending in PendingItems)
                pending.Invalidate();

            // RaiseChanged fires before EndUpdate, while the update is still open.
            RaiseChanged();
            EndUpdate();
        }
        #endregion
    }
}
