/*
 * Turns outline paths into tool-offset contours for a tool of a given diameter and orders the
 * outlines they produce. ComputeClusters groups the paths into outlines with their holes, lifts
 * any deeper nesting into separate groups and offsets each outline outward and each hole inward by
 * the tool radius. It merges the hole results into the outer rows, closes every outline and
 * reports each group through RaiseChanged. SortSegments orders outlines left to right and splits
 * pairs that SameAs matches through Intersect. BeginProcessing runs OffsetSegments on a background
 * worker and fills the shared contours list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Windows;
using IOPath = System.IO.Path;

namespace Geometry {
    public partial class OutlineClipper {

        public List<Polygon2> ComputeClusters(List<Polygon2> paths, double toolDiameter, bool keepIslands)
        {
            this.CancelRequested = false;
            // Offsets use the radius, so a 6.0 diameter moves each edge by 3.0.
            double d = toolDiameter / 2;
            List<Polygon2> rslt = new List<Polygon2>();
            this.horizontalSegments = new List<Polygon2>();
            this.rightOutline = new List<Polygon2>();
            List<OutlineNode> groups = WrapGroups(paths);
            // Without islands, a group's grandchildren are dropped here, so the loop below finds
            // nothing to lift and only one level of holes is processed.
            if(!keepIslands)
            {
            foreach(OutlineNode group in groups)
            {
            foreach(OutlineNode child in group.Children)
            child.Children.Clear();
}
}
            // With islands kept, outlines nested inside holes become top-level groups of their
            // own, and their own holes are processed in their pass.
            List<OutlineNode> nested = new List<OutlineNode>();
            foreach(OutlineNode group in groups)
            {
            foreach(OutlineNode child in group.Children)
            {
            if(child.Children.Count > 0)
            {
            nested.AddRange(child.Children);
            child.Children.Clear();
}
}
}
            if(nested.Count > 0)
            groups.AddRange(nested);
            foreach(OutlineNode item in groups)
            {
if(this.CancelRequested)
break;
List<Polygon2> collected = new List<Polygon2>();
List<Outline2> outer = new List<Outline2>();
List<Outline2> inner = new List<Outline2>();
this.leftSlicer = new MeshSlicer();
                // The outer boundary is offset to the left by the radius and the hole boundaries
                // to the right, so outline and holes are offset in opposite directions.
                List<Polygon2> leftOffset = this.leftSlicer.OffsetLeft(item.ToSegmentList(), d);
                outer.AddRange(MeshExtensions.ToRows(leftOffset));
if(outer.Count > 0)
{
foreach(OutlineNode child in item.Children)
{
this.endCap = new MeshSlicer();
                List<Polygon2> rightOffset = this.endCap.OffsetRight(child.ToSegmentList(), d);
                inner.AddRange(MeshExtensions.ToRows(rightOffset));
                // Cancelling here returns only the groups that are already finished.
                if(this.CancelRequested)
                return rslt;
}
if(inner.Count > 1)
       inner = SortSegments(inner);
if(inner.Count > 0)
{
// The hole offsets are merged into the outer rows, which then carry the combined result.
outer = MergeEdges(outer, inner);
inner.Clear();
}
}
int t = 0;
// Any outer row that contains one of the group's holes is removed; the t-- before t++ keeps the
// index on the element that moved into the gap.
while(t < outer.Count)
{
MeshSlicer slicer = new MeshSlicer();
Polygon2 path1 = outer[t].ToSegmentList();
foreach(OutlineNode child in item.Children)
{
if(slicer.ContainsContour(path1, child.ToSegmentList()))
{
outer.RemoveAt(t--);
break;
}
}
t++;
}
foreach(Outline2 outline in outer)
{
// An outline whose last end point differs from its first start point gets one closing segment, so
// every collected path is closed.
if(outline.Count > 0 && outline.Last.Value.GetEndPoint() != outline.First.Value.GetStartPoint())
outline.AddLast(new ArcSegment(outline.Last.Value.GetEndPoint(), outline.First.Value.GetStartPoint(), null));
collected.Add(outline.ToSegmentList());
rightOutline.Add(outline.ToSegmentList().Clone());
}
foreach(Outline2 outline in inner)
{
if(outline.Count > 0 && outline.Last.Value.GetEndPoint() != outline.First.Value.GetStartPoint())
outline.AddLast(new ArcSegment(outline.Last.Value.GetEndPoint(), outline.First.Value.GetStartPoint(), null));
collected.Add(outline.ToSegmentList());
horizontalSegments.Add(outline.ToSegmentList().Clone());
}
// Listeners get each group's paths as soon as that group is done, before the whole run ends.
this.RaiseChanged(collected);
if(collected.Count > 0)
rslt.AddRange(MeshExtensions.ProjectItems(collected));
}
            return rslt;
}

        public void BeginProcessing(List<Polygon2> paths, double toolDiameter, double offset, bool flag)
        {
            this.isDisabled = false;
            // isDisabled stays false while the worker runs and becomes true only when HandleDoWork
            // finishes, so it can be polled to detect completion.
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += this.HandleDoWork;
            worker.RunWorkerAsync(new object[] { paths, toolDiameter, offset, flag});
        }
        private void HandleDoWork(object sender, DoWorkEventArgs e)
        {
            // The array indices must match the order packed in BeginProcessing: paths, diameter,
            // offset, flag.
            object[] objA = (object[])e.Argument;
            this.contours.Clear();
            this.contours.AddRange(this.OffsetSegments((List<Polygon2>)objA[0], (double)objA[1], (double)objA[2], (double)objA[2], (bool)objA[3], true, false));

            this.isDisabled = true;
        }

        public static List<Polygon2> CollectSegments(List<Polygon2> paths)
        {
            // A single path is returned as the same list instance, without conversion or sorting.
            if(paths.Count == 1)
            return paths;
            List<Outline2> chains = new List<Outline2>();
            foreach(Polygon2 path in paths)
            {
            if(path.Count > 0)
            chains.Add(path.ToChain());
}
            chains = SortSegments(chains);
            List<Polygon2> rslt = new List<Polygon2>();
            foreach(Outline2 item in chains)
            {
            if(item.Count > 0)
            rslt.Add(item.ToSegmentList());
}
            return rslt;
}

        public static List<Outline2> SortSegments(List<Outline2> segments)
        {
            // The input is copied, so the caller's list keeps its order.
            List<Outline2> pending = new List<Outline2>(segments);

            List<Outline2> rslt = new List<Outline2>();

            if (pending.Count > 0)
            {
                // The first path will always go into the (empty) result matrix
                List<Outline2> resultMatrix = new List<Outline2>();
                resultMatrix.Add(pending[0]);

                // Every further path is inserted in front of the first path that starts further right
                for (int subPathPos = 1; subPathPos < pending.Count; subPathPos++)
                {
                    Outline2 current = pending[subPathPos];

                    // Flag that means "append this path at the end of the matrix"
                    bool append = true;

                    // Strict less-than puts equal X values after the existing ones: inserting
                    // outlines with X 5, 2 and 5 in that order gives 2, 5, then the second 5.
                    for (int i = 0; i < resultMatrix.Count; i++)
                    {
                        if (current.Bounds.X < resultMatrix[i].Bounds.X)
                        {
                            // Insert the path here
                            resultMatrix.Insert(i, current);

                            // Reset Flag
                            append = false;
                            break;
                        }
                    }

                    // Flag set: no path positioned further right was found
                    if (append)
                        resultMatrix.Add(current);
                }

                for (int i = 0; i < resultMatrix.Count - 1; i++)
                {
                    int next = i + 1;

                    for (int j = next; j < resultMatrix.Count; j++)
                    {
                        if (resultMatrix[i].SameAs(resultMatrix[j]))
                        {
                            // When Intersect yields parts, the first part replaces outline i, the
                            // rest go to the end unsorted, outline j is removed and j-- rechecks
                            // the shifted slot.
                            List<Outline2> parts = Intersect(resultMatrix[i], resultMatrix[j]);
                            if (parts != null && parts.Count > 0)
                            {
                                resultMatrix[i] = parts[0];

                                for (int k = 1; k < parts.Count; k++)
                                {
                                    resultMatrix.Add(parts[k]);
                                }

                                resultMatrix.RemoveAt(j--);
                            }
                            ControlHelpers.Initialize();
                        }
                    ControlHelpers.Initialize();
                    }
                }


                // Append the result matrix at the end of the result
                rslt.AddRange(resultMatrix);
            }

            return rslt;
        }

        #region Optimise Clip Path

        public static List<Outline2> Intersect(Outline2 first, Outline2 second)
        {
            // Both inputs are changed in place to clockwise before clipping, and callers see that
            // change.
            first.IsClockwise = true;
            second.IsClockwise = true;

            return ClipPolygons(first, second);
        }

        #endregion

}

}
