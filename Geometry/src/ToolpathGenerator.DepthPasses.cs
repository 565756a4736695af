/*
 * Builds engraving toolpaths by gathering contours from collection layers, optionally offsetting
 * outlines and holes by Thickness2, and routing them through a RouteGenerator configured from the
 * shape's flags. The resulting routes are stored in Cells. BuildDepthPasses then clones every cell
 * at each cutting depth and adds each clone to the scene as a polyline, recording it in Fragments.
 * invertAxis is set before routing and cleared only after the depth passes are built.
 */
using System.Collections.Generic;
using TORVITRO.Cam;

namespace Geometry
{
    public partial class ToolpathGenerator : Shape3D
    {
        private void BuildEngravingPaths()
        {
            this.invertAxis = true;
            this.cutter.ApplyScale(this.Repeat, 1.0);
            // A zero cutter tolerance shows a message and returns before any contour is gathered,
            // so Cells and Fragments are left as they were.
            if (this.cutter.GetTolerance() == 0.0)
            {
                ArcShape.ShowMessage(StringDecoder.DecodeString2(1906432767), 747, 647);
                return;
            }

            var routeGenerator = new RouteGenerator();
            var contours = new List<Contour>();
            foreach (var item in this.Layers)
            {
                // Only layers whose Transform is COLLECTION contribute contours, and each of them
                // is cast to SurfaceModel.
                if (item.Transform == ElementKind.COLLECTION)
                {
                    contours.AddRange(MeshExtensions.ToAlternateList(((SurfaceModel)item).Points));
                }
            }

            foreach (var contour in contours)
            {
                // OffsetAll is the same call BuildDepthPasses uses for each pass depth, so every
                // source contour starts at depth 0.
                contour.OffsetAll(0.0);
            }

            if (this.Thickness2 != 0.0)
            {
                // Each wrapped group supplies one outline, and its children supply the holes.
                var groups = BoundsMerger.WrapItems(contours);
                var holes = new List<Contour>();
                var outlines = new List<Contour>();
                foreach (var group in groups)
                {
                    outlines.Add(group.GetContour());
                    foreach (var child in group.Children)
                    {
                        holes.Add(child.GetContour());
                    }
                }

                foreach (var outline in outlines)
                {
                    // The sign of Thickness2 picks the operation, and holes always get the
                    // opposite choice to outlines. For example, with Thickness2 = 2, outlines go
                    // through ProcessSegmentReverse(outline, 2) and take Discarded, while holes go
                    // through ProcessSegment(hole, 2) and take Kept. The amount passed is always
                    // the absolute value.
                    if (this.Thickness2 < 0.0)
                    {
                        this.planner.ProcessSegment(outline, -this.Thickness2);
                        // The planner's results are copied right after each call, before the next
                        // contour is processed.
                        routeGenerator.Kept().AddRange(this.planner.Kept());
                    }
                    else
                    {
                        this.planner.ProcessSegmentReverse(outline, this.Thickness2);
                        routeGenerator.Kept().AddRange(this.planner.Discarded());
                    }
                }

                foreach (var hole in holes)
                {
                    if (this.Thickness2 > 0.0)
                    {
                        this.planner.ProcessSegment(hole, this.Thickness2);
                        routeGenerator.Kept().AddRange(this.planner.Kept());
                    }
                    else
                    {
                        this.planner.ProcessSegmentReverse(hole, -this.Thickness2);
                        routeGenerator.Kept().AddRange(this.planner.Discarded());
                    }
                }
            }
            else
            {
                // With Thickness2 at zero, the contours are routed unchanged.
                routeGenerator.Kept().AddRange(contours);
            }

            var isVertical = this.engraveMethod == Engrave3DMethod.Vertical;
            routeGenerator.SetAllowShift(true);
            routeGenerator.SetMirrorLayout(isVertical);
            routeGenerator.SetKeepLanes(this.IsVisible);
            routeGenerator.SetUseSmoothing(this.IsSolid);
            routeGenerator.SetSpreadPercent(this.Weight);
            routeGenerator.SetCompactLayout(this.IsMirrored);
            routeGenerator.SetRouteLoops(this.IsLocked);
            routeGenerator.SetAlignCenter(this.IsInverted);
            routeGenerator.BuildRoutesWithSpacing(0.0, this.cutter.GetTolerance(), this.Pitch);
            this.Cells = new List<Contour>();
            this.Cells.AddRange(routeGenerator.Queued());
            // IsLocked also enables route loops above. Here it adds the pending and discarded
            // routes to Cells as well.
            if (this.IsLocked)
            {
                this.Cells.AddRange(routeGenerator.Pending());
                this.Cells.AddRange(routeGenerator.Discarded());
            }

            this.BuildDepthPasses();
            this.invertAxis = false;
        }

        private void BuildDepthPasses()
        {
            // Previous sections are cleared first, so rebuilding does not add duplicate passes.
            this.ClearSections();
            var top = this.canvas.GetStartDepth();
            var bottom = this.canvas.GetEndDepth();
            var step = this.canvas.GetStepDown();
            // First pass is one step below the top. Example: top 0, bottom -1, step 0.3 gives
            // -0.3, -0.6, -0.9, then a final pass at -1. A step of zero or less skips the stepped
            // passes, so only the final pass is cut.
            var depth = top - step;
            var reachedBottom = false;
            while (step > 0 && depth >= bottom)
            {
                foreach (var contour in this.Cells)
                {
                    var pass = contour.Clone();
                    pass.OffsetAll(depth);
                    this.Fragments.Add(this.scene.AddPolyline(pass.ToPoints(), base.color));
                    // The bottom counts as reached only on exact equality, which repeated
                    // floating-point subtraction may miss. When Cells is empty, the flag stays
                    // false even when the depth matches.
                    if (depth == bottom)
                    {
                        reachedBottom = true;
                    }
                }

                depth -= step;
            }

            // When no stepped pass landed exactly on the bottom, one more pass is cut at the
            // bottom depth.
            if (!reachedBottom && this.Cells != null)
            {
                foreach (var contour in this.Cells)
                {
                    var pass = contour.Clone();
                    pass.OffsetAll(bottom);
                    this.Fragments.Add(this.scene.AddPolyline(pass.ToPoints(), base.color));
                }
            }
        }
    }
}
