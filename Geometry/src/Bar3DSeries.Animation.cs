/*
 * Keeps a bar series' segment geometry, tool settings and colors in step with its data, and finds
 * the lowest Z of its contours. UpdateCenterOffset derives a center offset from the clip settings'
 * tolerance and alignment, then pushes origin and sizes to every segment. StopAnimation repeats
 * that layout and recolors segments and hatch lines while holding a lock on the series, rebuilds
 * surfaces when dirty, and invalidates the view after the lock is released. StartAnimation
 * recolors without taking the lock, and UpdateToolState refreshes clipSettings from the operation
 * keyed by the canvas.
 */
using System.Collections.Generic;
using System.Windows.Media.Media3D;
using System.Windows.Media;
using System.Xml.Serialization;

namespace Geometry
{
    public partial class Bar3DSeries : Shape3D
    {
        private void UpdateCenterOffset()
        {
            // Without contours the method ends here, so layoutChanged stays as it was and no
            // segment is touched.
            if (contours == null)
                return;

            layoutChanged = true;
            angle = height;
            if (clipSettings != null)
            {
                // With a tolerance of 2.0, Left gives -1.0, Right gives 1.0 and Center gives 0.0;
                // with null clipSettings or any other alignment, centerOffset keeps its previous
                // value.
                switch (alignment)
                {
                    case Alignment2.Left:
                        centerOffset = -clipSettings.GetTolerance() / 2.0;
                        break;
                    case Alignment2.Right:
                        centerOffset = clipSettings.GetTolerance() / 2.0;
                        break;
                    case Alignment2.Center:
                        centerOffset = 0.0;
                        break;
                }
            }

            // Every segment receives the same origin components and the same sizes, taken from
            // scale, lineWidth and height.
            foreach (GridMesher segment in segments)
            {
                segment.OriginX(CurvePath.ExtractX(ref origin, 105, 12));
                segment.OriginY(ImageLibrary.GetY(ref origin, 40, 127));
                segment.OriginZ(PrintSettings.GetPointZ(ref origin, 1010, 961));
                segment.SizeX(scale);
                segment.SizeY(lineWidth);
                segment.SizeZ(height);
            }
        }

        public override void UpdateToolState()
        {
            if (canvas == null)
                return;

            CamOperation operation = ItemCollection2.Instance.FindOperation(canvas.GetOperationKey());
            // A reference comparison: when the found operation is already the current one,
            // opacity, boundsChanged and enabled are left alone.
            if (clipSettings == operation)
                return;

            clipSettings = (MillCutter)operation;
            double quarterTolerance = clipSettings.GetTolerance() * 0.25;
            // Flags a bounds change only when the quarter tolerance differs from the stored value;
            // for a tolerance of 2.0, quarterTolerance is 0.5.
            boundsChanged = !(quarterTolerance == opacity);
            opacity = quarterTolerance;

            // Only these two shape and enabled combinations clear enabled; nothing here sets it
            // back to true.
            if (clipSettings.GetExtraSize() == CutterShape.Flat && clipSettings.GetEnabled())
            {
                enabled = false;
            }
            else if (clipSettings.GetExtraSize() == CutterShape.Ball && !clipSettings.GetEnabled())
            {
                enabled = false;
            }
        }

        protected override void StopAnimation()
        {
            // While busy, the whole refresh is skipped, including the view invalidation.
            if (isBusy)
                return;

            Bar3DSeries lockTarget = null;
            bool lockTaken = false;
            try
            {
                // lockTarget is assigned as part of this call, so the finally block releases the
                // same object, and only when lockTaken shows the lock was entered.
                DrawingGroup.EnterLock(lockTarget = this, ref lockTaken, 646, 695);
                // isCancelled stays true for the whole refresh and is reset only when the block
                // completes normally.
                isCancelled = true;
                UpdateCenterOffset();
                if (contours != null && contours.Count > 0)
                {
                    color = contours[0].Color;
                }

                foreach (GridMesher segment in segments)
                {
                    // Segments whose fill already matches displayColor are not rewritten.
                    if (ColorPickerControl2.ColorsDiffer(segment.FillColor(), displayColor, 450, 423))
                    {
                        segment.FillColor(displayColor);
                    }
                }

                if (isDirty)
                {
                    RebuildSurfaces();
                }

                foreach (ResourceHandle hatchLine in hatchLines)
                {
                    scene.FillColor(hatchLine, displayColor);
                }
                isCancelled = false;
            }
            finally
            {
                if (lockTaken)
                {
                    FileInfoHelper.ExitLock(lockTarget, 101, 76);
                }
            }
            // Invalidation happens after the lock is released.
            scene.GetView().Invalidate();
        }

        protected override void StartAnimation()
        {
            if (contours != null && contours.Count > 0)
            {
                color = contours[0].Color;
            }

            foreach (GridMesher segment in segments)
            {
                if (ColorPickerControl2.ColorsDiffer(segment.FillColor(), displayColor, 761, 668))
                {
                    segment.FillColor(displayColor);
                }
            }

            foreach (ResourceHandle hatchLine in hatchLines)
            {
                scene.FillColor(hatchLine, displayColor);
            }
            // Colors are applied before the base start logic runs.
            base.StartAnimation();
        }

        private void ResetLayout()
        {
            UpdateCenterOffset();
            scene.GetView().Invalidate();
        }

        private void ComputeBounds()
        {
            // Starting at double.MaxValue means ratio stays there when there are no segments or no
            // edges.
            ratio = double.MaxValue;
            if (segments.Count > 0)
            {
                foreach (List<List<Contour>> group in segments[0].SegmentGroups())
                {
                    foreach (List<Contour> chain in group)
                    {
                        foreach (Contour contour in chain)
                        {
                            // Each edge's start point is checked, and the end of each contour's
                            // last edge is checked below; for start Z values 3 and 1 and a final
                            // end Z of 0.5, ratio becomes 0.5.
                            foreach (ArcEdge edge in contour)
                            {
                                Point3D start = edge.StartPoint();
                                if (PrintSettings.GetPointZ(ref start, 410, 425) < ratio)
                                {
                                    Point3D lowestStart = edge.StartPoint();
                                    ratio = PrintSettings.GetPointZ(ref lowestStart, 399, 444);
                                }
                            }

                            // Empty contours have no last edge, so they are skipped.
                            if (contour.Count > 0)
                            {
                                Point3D end = contour[contour.Count - 1].EndPoint();
                                if (PrintSettings.GetPointZ(ref end, 951, 900) < ratio)
                                {
                                    Point3D lowestEnd = contour[contour.Count - 1].EndPoint();
                                    ratio = PrintSettings.GetPointZ(ref lowestEnd, 269, 318);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
