/*
 * Turns surface outlines into stacked hatch polylines for this series. RunAnimation collects
 * outlines from surface children and can offset boundaries and holes by centerOffset. It then
 * hands them to a background contour builder and waits for it to finish. The builder's discarded
 * output is ordered and oriented by ApplyClipping and stored in contourPoints. BuildHatchLines
 * then reads contourPoints to draw one polyline per contour at each height. RebuildSurfaces
 * separately loads contours into the first GridMesher in segments, and FlattenPath densifies a
 * closed point path.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class Bar3DSeries : Shape3D
    {
        /// <summary>
        /// This returns a closed path: between any two neighbours farther apart than tolerance,
        /// intermediate points from Tolerances.DivideLine are inserted. Points is expected to be non-empty,
        /// since points[0] is read unconditionally.
        /// </summary>
        private List<Point3D> FlattenPath(List<Point3D> points, double tolerance)
        {
            List<Point3D> result;

            result = new List<Point3D>();
            // The first point is added before the loop, so each pass only appends the current
            // point plus any points inserted before it. Example: with points A, B, C, where only A
            // to B exceeds tolerance, the result is A, the points inserted between A and B, B, C,
            // and then the closing step.
            result.Add(points[0]);

            Point3D previous;
            int index;
            previous = points[0];
            index = 1;
            while (index < points.Count)
            {
                Point3D current = points[index];
                if (VectorMath.DistanceBetween(previous, current) <= tolerance)
                {
                    previous = current;
                    result.Add(previous);
                    index += 1;
                    continue;
                }
                double[] start;
                start = new double[3] { CurvePath.ExtractX(ref previous, 715, 686), ImageLibrary.GetY(ref previous, 97, 54), PrintSettings.GetPointZ(ref previous, 356, 343) };
                double[] end;
                end = new double[3] { CurvePath.ExtractX(ref current, 24, 125), ImageLibrary.GetY(ref current, 759, 672), PrintSettings.GetPointZ(ref current, 514, 561) };
                foreach (double[] coordinates in Tolerances.DivideLine(start, end, tolerance))
                {
                    result.Add(new Point3D(coordinates[0], coordinates[1], coordinates[2]));
                }
                result.Add(current);
                previous = current;
                index += 1;
            }
            // The closing edge is handled like the inner edges, but from the last point back to
            // points[0], so that the gap is filled in too.
            previous = points[points.Count - 1];
            Point3D first = points[0];
            if (VectorMath.DistanceBetween(previous, first) <= tolerance)
            {
                result.Add(previous);
                return result;
            }
            double[] closingStart;
            closingStart = new double[3] { CurvePath.ExtractX(ref previous, 443, 478), ImageLibrary.GetY(ref previous, 700, 747), PrintSettings.GetPointZ(ref previous, 6, 53) };
            double[] closingEnd;
            closingEnd = new double[3] { CurvePath.ExtractX(ref first, 759, 658), ImageLibrary.GetY(ref first, 373, 290), PrintSettings.GetPointZ(ref first, 928, 915) };
            foreach (double[] coordinates in Tolerances.DivideLine(closingStart, closingEnd, tolerance))
            {
                result.Add(new Point3D(coordinates[0], coordinates[1], coordinates[2]));
            }
            result.Add(first);
            return result;
        }

        private void RunAnimation()
        {
            // isBusy stays true until the end of the method, including while the loop below waits
            // on the contour builder.
            isBusy = true;
            clipSettings.ApplyScale(clipSettings.GetTolerance(), 1);
            if (clipSettings.GetTolerance() == 0)
            {
                ArcShape.ShowMessage(StringDecoder.DecodeString2(1906432767), 939, 967);
                return;
            }
            List<Contour> outlines;
            outlines = new List<Contour>();
            // Only children whose Transform is ElementKind.Surface contribute outlines; all others
            // are ignored.
            foreach (DrawingItem item in children)
            {
                if (item.Transform == ElementKind.Surface)
                {
                    outlines.AddRange(MeshExtensions.ToAlternateList(((SurfaceModel)item).Points));
                }
            }
            foreach (Contour outline in outlines)
            {
                // OffsetAll(0) places every outline at level 0; BuildHatchLines later uses the
                // same call to move copies to each height.
                outline.OffsetAll(0);
            }
            List<ShapeGroup3> groups;
            if (Math.Abs(centerOffset)!=0)
            {
                MeshExtensions.ReverseAndSetFlag(outlines, enabled);
                // Grouping nests contours inside their enclosing ones. Only top-level groups and
                // their direct Children are read below, so deeper levels are not collected.
                groups = BoundsMerger.WrapItems(outlines);
                List<Contour> holes = new List<Contour>();
                List<Contour> boundaries = new List<Contour>();
                foreach (ShapeGroup3 group in groups)
                {
                    boundaries.Add(group.AsContour());
                    foreach (ShapeGroup3 child in group.Children)
                    {
                        holes.Add(child.AsContour());
                    }
                }
                // The original outlines are cleared here because the boundaries and holes taken
                // from the groups replace them.
                outlines.Clear();
                foreach (Contour boundary in boundaries)
                {
                    // The sign of centerOffset decides which side gets ProcessSegment and its Kept
                    // result. When it is negative, boundaries use ProcessSegment and holes use
                    // ProcessSegmentReverse; when it is positive, the roles swap. Both calls
                    // always receive a positive distance.
                    if (centerOffset < 0)
                    {
                        fillBuilder.ProcessSegment(boundary, -centerOffset);
                        outlines.AddRange(fillBuilder.Kept());
                    }
                    else
                    {
                        fillBuilder.ProcessSegmentReverse(boundary, centerOffset);
                        outlines.AddRange(fillBuilder.Discarded());
                    }
                }
                foreach (Contour hole in holes)
                {
                    if (centerOffset > 0)
                    {
                        fillBuilder.ProcessSegment(hole, centerOffset);
                        outlines.AddRange(fillBuilder.Kept());
                    }
                    else
                    {
                        fillBuilder.ProcessSegmentReverse(hole, -centerOffset);
                        outlines.AddRange(fillBuilder.Discarded());
                    }
                }
            }
            MeshExtensions.ReverseAndSetFlag(outlines, enabled);
            // The build starts in the background. The loop below is what makes this method wait
            // for its result.
            contourBuilder.RunAsync(outlines, DrillToolpath2.GetAbsolute(centerOffset, 864, 893), opacity, true);
            // This blocks the calling thread until the background contour builder stops.
            // Diagnostics2.PumpMessages runs on every pass, and Shape3D.IsSuspended triggers a Flush of pending work.
            while (contourBuilder.IsEnabled())
            {
                Diagnostics2.PumpMessages();
                if (Shape3D.IsSuspended)
                {
                    contourBuilder.Flush();
                }
            }
            // Only the builder's Discarded set is used as the final contours. It is ordered by
            // ApplyClipping and saved in contourPoints for BuildHatchLines.
            contourPoints = ApplyClipping(contourBuilder.Discarded());
            this.BuildHatchLines();
            isBusy = false;
        }

        private void BuildHatchLines()
        {
            // Earlier sections are cleared first, so a rebuild does not stack new polylines on top
            // of old ones.
            this.ClearSections();
            double top = canvas.GetTopHeight();
            double bottom = canvas.GetBottomHeight();
            double step = canvas.GetStepOver();
            // The first level is one step below top, so no polyline is drawn at top itself.
            double level = top - step;
            bool reachedBottom = false;
            if (contourPoints == null)
            {
                return;
            }
            // If step is zero or negative, this loop is skipped and only the bottom pass below
            // runs. If contourPoints is empty, nothing is drawn at all.
            while (step > 0 && level >= bottom)
            {
                foreach (Contour contour in contourPoints)
                {
                    Contour copy = contour.Clone();
                    copy.OffsetAll(level);
                    hatchLines.Add(scene.AddPolyline(copy.ToPoints(), base.color));
                    // Example: with top 10, step 3 and bottom 4, levels 7 and 4 are drawn. Because
                    // 4 equals bottom, reachedBottom is set and no extra pass is added. With
                    // bottom 5, levels 7 is drawn, 4 falls below 5 and ends the loop, and the pass
                    // below adds level 5.
                    if (level == bottom)
                    {
                        reachedBottom = true;
                    }
                }
                level -= step;
            }
            if (reachedBottom)
            {
                return;
            }
            // This final pass makes sure the bottom height always gets a set of polylines when the
            // stepping did not land on it exactly.
            foreach (Contour contour in contourPoints)
            {
                Contour copy = contour.Clone();
                copy.OffsetAll(bottom);
                hatchLines.Add(scene.AddPolyline(copy.ToPoints(), base.color));
            }
        }

        private List<Contour> ApplyClipping(List<Contour> source)
        {
            List<Contour> result;
            // With no milling direction set, the grouping, ordering and orientation steps are bypassed.
            if ((CornerKind)clipSettings.Corner == CornerKind.Default)
            {
                result = this.SortByNearestStart(source);
                return result;
            }
            // The reverse flag starts from the cut direction relative to enabled. It is then
            // inverted again when canvas.GetAutoRetract is false, so the two conditions combine as an
            // exclusive-or.
            bool reversed = false;
            // For a Corner value other than Climb or Conventional, reversed stays false before the
            // auto-retract check. Example: Climb with enabled true gives true, and when
            // GetAutoRetract is false it flips back to false.
            List<ShapeGroup3> groups = BoundsMerger.WrapItems(source);
            if ((CornerKind)clipSettings.Corner == CornerKind.Climb)
            {
                reversed = enabled;
            }
            if ((CornerKind)clipSettings.Corner == CornerKind.Conventional)
            {
                reversed = !enabled;
            }
            if (!canvas.GetAutoRetract())
            {
                reversed = !reversed;
            }
            // The reversal applies to the order of the whole unwrapped list. The orientation of
            // each contour is set afterwards by EnsureOrientation.
            result = BoundsMerger.UnwrapItems(groups, true);
            if (reversed)
            {
                result.Reverse();
            }
            MeshExtensions.SimplifyOutline(result);
            foreach (Contour contour in result)
            {
                contour.EnsureOrientation(enabled);
            }
            return result;
        }

        private void RebuildSurfaces()
        {
            // Without contours there is nothing to mesh, so the progress display and the segment
            // resets below are skipped.
            if (contours == null)
            {
                return;
            }
            canvas.GetProjectDocument().StartProgress(PathBuilder.JoinFour(StringDecoder.Decrypt(957506117), name, StringDecoder.DecodeString4(1467998796), Localizer.Creator.LocalizeText(StringDecoder.DecodeString4(1467998795)), 771, 861));
            isDirty = false;
            // Every existing segment is cleared, but only the first one is reconfigured and
            // refilled below.
            foreach (GridMesher segment in segments)
            {
                segment.ClearPatches();
                segment.Solids().Clear();
                segment.Tolerance(originZ);
            }
            // When angle is zero it is replaced from bounds and written back to the field, so
            // later calls reuse that value.
            if (angle == 0)
            {
                angle = Win32Api.Gdi.Ⴃ(ref bounds, 422, 458);
            }
            // r falls back through angle, then height, then a value taken from the document's 3D
            // bounding box, then 10. Example: if all three are zero, SizeZ receives 10.
            double r;
            r = angle;
            if (r == 0)
            {
                r = height;
            }
            if (r == 0)
            {
                Rect3D extent = canvas.GetProjectDocument().GetDocument().GetBoundingBox3D();
                r = Win32Api.Gdi.Ⴃ(ref extent, 869, 777);
            }
            if (r == 0)
            {
                r = 10;
            }
            GridMesher mesher = null;
            // The first segment is reused when one exists; otherwise a new GridMesher is created
            // and added, so segments always holds the mesher that gets configured.
            if (segments.Count == 0)
            {
                mesher = new GridMesher();
                segments.Add(mesher);
            }
            else
            {
                mesher = segments[0];
            }
            mesher.Tessellator(scene);
            mesher.FillColor(base.color);
            mesher.EdgeColor(canvas.GetPathColor());
            mesher.OriginX(CurvePath.ExtractX(ref origin, 330, 303));
            mesher.OriginY(ImageLibrary.GetY(ref origin, 596, 515));
            mesher.OriginZ(PrintSettings.GetPointZ(ref origin, 388, 439));
            mesher.SizeX(scale);
            mesher.SizeY(lineWidth);
            mesher.SizeZ(r);
            mesher.Solids().AddRange(contours);

            // Every edge of each solid has SetIsSplit(false) applied before Rebuild(true) runs.
            foreach (FaceGroup face in mesher.Solids())
            {
                foreach (Edge2 edge in face)
                {
                    edge.SetIsSplit(false);
                }
            }
            mesher.Rebuild(true);
            canvas.GetProjectDocument().EndProgress();
        }
    }
}
