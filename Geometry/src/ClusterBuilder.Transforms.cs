/*
 * Transforms lists of drawing items in place: reflecting, rotating, moving and placing them, plus
 * cloning them and splitting two selected contours. Every method except SplitByRatio runs inside a
 * BeginUpdate/EndUpdate pair and then calls Reset2 on every entry of finishedContours. All but
 * CopyTransformed also call RefreshBounds before EndUpdate. ApplyPointTransform, RotateAround and
 * MoveBy pump pending events through Diagnostics2.ProcessEvents whenever more than 250 ms pass
 * during their loops; PlaceAt does so only in its item loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class ClusterBuilder : ModelBase
    {
        public List<DrawingItem> CopyTransformed(List<DrawingItem> items)
        {
            DrawingItem copy;

            BeginUpdate();
            // Iterating a snapshot keeps the foreach valid even if the caller's list changes
            // during the loop.
            List<DrawingItem> source = new List<DrawingItem>(items);
            List<DrawingItem> copies = new List<DrawingItem>();
            foreach (DrawingItem item in source)
            {
                copy = (DrawingItem)item.Clone();
                // Each clone is detached from its anchor and parent, finished, and assigned to the
                // active layer; the copies are returned rather than replacing the originals.
                copy.Anchor = null;
                copy.Parent = null;
                copy.Finish();
                copy.Layer = GetActiveLayer();

                copies.Add(copy);
            }

            // Finished contours are reset after the copies are made, in the same way as the other
            // transforms.
            foreach (DrawingItem contour in finishedContours)
                contour.Reset2();

            EndUpdate();
            return copies;
        }

        public void ApplyPointTransform(List<DrawingItem> items, Point3D start, Point3D end)
        {
            int i;
            int lastTick = Environment.TickCount;
            BeginUpdate();
            List<DrawingItem> source = new List<DrawingItem>(items);
            Line2 mirror = new Line2(start, end);
            foreach (DrawingItem item in source)
            {
                for (i = 0; i < item.Points.Count; i++)
                    item.Points[i] = mirror.ReflectPoint(item.Points[i]);
                item.Reset2();
                // The int subtraction still gives elapsed milliseconds if TickCount wraps; for
                // example, lastTick 1000 and now 1300 gives 300, which exceeds 250, so events are
                // pumped and the timer restarts.
                if (Environment.TickCount - lastTick > 250)
                {
                    Diagnostics2.ProcessEvents();
                    lastTick = Environment.TickCount;
                }
            }
            foreach (DrawingItem contour in finishedContours)
            {
                contour.Reset2();
                if (Environment.TickCount - lastTick > 250)
                {
                    Diagnostics2.ProcessEvents();
                    lastTick = Environment.TickCount;
                }
            }

            RefreshBounds();
            EndUpdate();
        }

        public void RotateAround(List<DrawingItem> items, Point3D center, double angle)
        {
            int lastTick = Environment.TickCount;
            BeginUpdate();
            List<DrawingItem> source = new List<DrawingItem>(items);
            Matrix3D transform = ViewportController.GetIdentityMatrix(384, 432);
            // WPF's Quaternion(axis, angle) takes the angle in degrees around the Z axis, so angle
            // 90 gives a quarter turn; the center is passed to RotateMatrix along with the matrix.
            LabelShape.RotateMatrix(ref transform, new Quaternion(new Vector3D(0, 0, 1), angle), center, 786, 795);
            foreach (DrawingItem item in source)
            {
                item.ApplyTransform(transform);
                if (Environment.TickCount - lastTick > 250)
                {
                    Diagnostics2.ProcessEvents();
                    lastTick = Environment.TickCount;
                }
            }

            foreach (DrawingItem contour in finishedContours)
            {
                contour.Reset2();
                if (Environment.TickCount - lastTick > 250)
                {
                    Diagnostics2.ProcessEvents();
                    lastTick = System.Environment.TickCount;
                }
            }

            RefreshBounds();
            EndUpdate();
        }

        public void MoveBy(List<DrawingItem> items, double x, double y)
        {
            int lastTick = Environment.TickCount;
            BeginUpdate();
            List<DrawingItem> source = new List<DrawingItem>(items);
            Matrix3D transform = ViewportController.GetIdentityMatrix(255, 207);
            // The matrix comes from PathTrace.ScaleMatrix with the vector (x, y, 0), and that one
            // matrix is applied to every item.
            PathTrace.ScaleMatrix(ref transform, new Vector3D(x, y, 0), 767, 730);
            foreach (DrawingItem item in source)
            {
                item.ApplyTransform(transform);
                if (Environment.TickCount - lastTick > 250)
                {
                    Diagnostics2.ProcessEvents();
                    lastTick = Environment.TickCount;
                }
            }
            foreach (DrawingItem contour in finishedContours)
            {
                contour.Reset2();
                if (Environment.TickCount - lastTick > 250)
                {
                    Diagnostics2.ProcessEvents();
                    lastTick = System.Environment.TickCount;
                }
            }

            RefreshBounds();
            EndUpdate();
        }

        public void PlaceAt(List<DrawingItem> items, double x, double y)
        {
            int lastTick = Environment.TickCount;

            BeginUpdate();
            List<DrawingItem> source = new List<DrawingItem>(items);
            foreach (DrawingItem item in source)
            {
                // Each item is given the same target point with z set to 0.
                item.Translate3(new Point3D(x, y, 0), true);
                if (Environment.TickCount - lastTick > 250)
                {
                    Diagnostics2.ProcessEvents();
                    lastTick = Environment.TickCount;
                }
            }

            // This contour loop calls Reset2 without pumping events.
            foreach (DrawingItem contour in finishedContours)
            {
                contour.Reset2();
            }

            RefreshBounds();
            EndUpdate();
        }

        public List<DrawingItem> SplitByRatio(double ratio)
        {
            // With fewer than two selected items the result is an empty list; otherwise only the
            // first two selected items are used.
            if (selectedItems.Count < 2)
                return new List<DrawingItem>();

            return this.SliceContour(selectedItems[0], selectedItems[1], ratio);
        }
    }
}
