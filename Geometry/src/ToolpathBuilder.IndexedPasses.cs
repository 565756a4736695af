/*
 * Builds one engraving pass at a time for an indexed toolpath. GetCount sets how many indices
 * callers walk, and SplitIndexed turns each index into zero or more paths. A shared IsDirty2 flag,
 * toggled on the last index when width is zero, reverses both the walk order and the segment
 * direction on the next sweep.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Geometry
{
    public partial class ToolpathBuilder : SketchElement
    {
        public override int GetCount()
        {
            // Counts every path in the first layer's point groups; for example, two groups of
            // three paths give 6.
            int count = 0;
            if (Layers2.Count > 0)
            {
                foreach (List<List<SegmentPath>> group in Layers2[0].GetPointGroups())
                {
                    foreach (List<SegmentPath> paths in group)
                    {
                        foreach (SegmentPath path in paths)
                        {
                            count++;
                        }
                    }
                }
            }
            // Direct mode ignores the layer count and uses one pass per path point.
            if (mode == EngraveMode.Direct)
            {
                count = PathPoints.Count;
            }
            return count;
        }
        public override bool IsCurved()
        {
            return true;
        }
        public override List<SegmentPath> SplitIndexed(int index, double offset, double depth, double width, double height)
        {
            // When dirty and unfilled, the index reads from the end: with 5 paths, index 0 picks
            // entry 4.
            SegmentPath source = PathPoints[!IsFilled2 && IsDirty2 ? PathPoints.Count - index - 1 : index];
            SegmentPath path = null;
            if (mode == EngraveMode.Direct)
            {
                // Paths shallower than the stroke depth yield null here, and no path is returned
                // for them.
                if (depth >= Stroke.GetDepth())
                {
                    path = source.Clone();
                    path.ScaleSegments(depth);
                    path = this.Trim(path, offset, depth, width, height);
                }
            }
            else
                path = this.SnapNodes(source.Clone(), depth);
            // Both reversals act on the clone, so the stored source path keeps its direction.
            if (path != null && IsDirty2 && !IsFilled2)
                path.ReverseSegments(true);
            if (path != null && IsFilled2 && !IsClosed2)
                path.ReverseSegments(true);
            if (path != null && path.Count > 1)
            {
                if (ScriptEditorControl.ArePointsEqual(path[0].GetStartPoint(), path[path.Count - 1].GetEndPoint(), 559, 579))
                    path.SetClockwise(!IsClosed2);
            }
            // The toggle comes after every use of IsDirty2 in this call, so it only affects the
            // next sweep.
            if (index == PathPoints.Count - 1)
            {
                if (width == 0)
                    IsDirty2 = !IsDirty2;
            }
            if (path == null)
                return new List<SegmentPath>();
            // Selected elements return an outline instead, with the offset widened by a tenth of a
            // unit.
            if (this.IsSelected2)
                return this.Outline(path, offset + CurveMath.Unit * 0.1, Depth3 * 1.5);
            List<SegmentPath> MyData = new List<SegmentPath>();
            MyData.Add(path);
            return MyData;
        }
        public override List<SegmentPath> Slice(double x, double y, double width, double height)
        {
            List<SegmentPath> MyData = new List<SegmentPath>();
            return MyData;
        }
    }
}
