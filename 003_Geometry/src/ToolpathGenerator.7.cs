using System.Collections.Generic;
using TORVITRO.Cam;

namespace Geometry
{
    public partial class ToolpathGenerator : Shape3D
    {
        private void BuildEngravingPaths()
        {
            this.aje = true;
            this.aiz.ApplyScale(this.ajw, 1.0);
            if (this.aiz.GetTolerance() == 0.0)
            {
                ArcShape.ShowMessage(StringDecoder.DecodeString2(1906432767), 747, 647);
                return;
            }

            var routeGenerator = new RouteGenerator();
            var contours = new List<Contour>();
            foreach (var item in this.aij)
            {
                if (item.Transform == ElementKind.COLLECTION)
                {
                    contours.AddRange(MeshExtensions.ToAlternateList(((SurfaceModel)item).Points));
                }
            }

            foreach (var contour in contours)
            {
                // Puts every contour at depth 0, the base each pass later offsets from.
                contour.OffsetAll(0.0);
            }

            // Same sign, opposite handling: a positive value runs outlines through
            // ProcessSegmentReverse and keeps Discarded, but runs holes through ProcessSegment and
            // keeps Kept. Negative swaps this. The distance passed is always positive.
            if (this.Ⴜ != 0.0)
            {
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
                    if (this.Ⴜ < 0.0)
                    {
                        this.ajz.ProcessSegment(outline, -this.Ⴜ);
                        routeGenerator.Kept().AddRange(this.ajz.Kept());
                    }
                    else
                    {
                        this.ajz.ProcessSegmentReverse(outline, this.Ⴜ);
                        routeGenerator.Kept().AddRange(this.ajz.Discarded());
                    }
                }

                foreach (var hole in holes)
                {
                    if (this.Ⴜ > 0.0)
                    {
                        this.ajz.ProcessSegment(hole, this.Ⴜ);
                        routeGenerator.Kept().AddRange(this.ajz.Kept());
                    }
                    else
                    {
                        this.ajz.ProcessSegmentReverse(hole, -this.Ⴜ);
                        routeGenerator.Kept().AddRange(this.ajz.Discarded());
                    }
                }
            }
            else
            {
                routeGenerator.Kept().AddRange(contours);
            }

            var isVertical = this.aip == Engrave3DMethod.Vertical;
            routeGenerator.SetAllowShift(true);
            routeGenerator.SetMirrorLayout(isVertical);
            routeGenerator.SetKeepLanes(this.ajr);
            routeGenerator.SetUseSmoothing(this.ajs);
            routeGenerator.SetSpreadPercent(this.ajt);
            routeGenerator.SetCompactLayout(this.ajb);
            routeGenerator.SetRouteLoops(this.ႤႤ);
            routeGenerator.SetAlignCenter(this.aiy);
            routeGenerator.BuildRoutesWithSpacing(0.0, this.aiz.GetTolerance(), this.aiu);
            this.aio = new List<Contour>();
            this.aio.AddRange(routeGenerator.Queued());
            // With route loops on, pending and discarded routes are cut too, not only queued ones.
            if (this.ႤႤ)
            {
                this.aio.AddRange(routeGenerator.Pending());
                this.aio.AddRange(routeGenerator.Discarded());
            }

            this.BuildDepthPasses();
            this.aje = false;
        }

        private void BuildDepthPasses()
        {
            // Clears earlier passes so a rebuild does not stack duplicates.
            this.ClearItems();
            var top = this.canvas.GetStartDepth();
            var bottom = this.canvas.GetEndDepth();
            var step = this.canvas.GetStepDown();
            // First pass is one step below the top. Example: top 0, bottom -1, step 0.3 gives
            // -0.3, -0.6, -0.9, then a final pass at -1. Step must be above zero or the loop never
            // ends.
            var depth = top - step;
            var reachedBottom = false;
            while (depth >= bottom)
            {
                foreach (var contour in this.aio)
                {
                    var pass = contour.Clone();
                    pass.OffsetAll(depth);
                    this.aju.Add(this.scene.AddPolyline(pass.ToPoints(), this.drawLayer));
                    if (depth == bottom)
                    {
                        reachedBottom = true;
                    }
                }

                depth -= step;
            }

            // Adds the bottom pass when the stepping skipped it. With step 0.5 the loop hits -1
            // exactly, so no extra pass is added.
            if (!reachedBottom && this.aio != null)
            {
                foreach (var contour in this.aio)
                {
                    var pass = contour.Clone();
                    pass.OffsetAll(bottom);
                    this.aju.Add(this.scene.AddPolyline(pass.ToPoints(), this.drawLayer));
                }
            }
        }
    }
}
