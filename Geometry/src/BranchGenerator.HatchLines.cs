/*
 * Builds hatch contours from each polygon in vertices. In Slice mode, a clone of the polygon has
 * its segments transformed by step and is clipped to the width and height area. In other modes, a
 * polygon is kept only if some point lies at or below level, and it is then offset by step. Root
 * generators finally split every contour just above level.
 */
using System.Collections.Generic;

namespace Geometry {
    public partial class BranchGenerator : ShapeElement {
        public override List<Polygon2> GenerateHatchLines(double level, double step, double width, double height) {
            List<Polygon2> contours = new List<Polygon2>();
            foreach (Polygon2 polygon in vertices) {
                if (mode == CutModeKind.Slice) {
                    // When step is below the clock's minimum, every polygon is skipped, so no
                    // slice contours are produced.
                    if (step >= Clock.GetMinimumStep()) {
                        Polygon2 shifted = polygon.Clone();
                        shifted.TransformSegments(step);
                        shifted = ClipToArea(shifted, level, step, width, height);
                        contours.Add(shifted);
                    }
                } else {
                    bool reachesLevel = false;
                    foreach (ArcSegment segment in polygon) {
                        if (segment.GetStartPoint().Z <= level) {
                            reachesLevel = true;
                        }
                    }
                    // The loop only checks start points, so the final end point is checked here as
                    // well; a polygon whose last endpoint alone reaches level still qualifies.
                    if (polygon[polygon.Count - 1].GetEndPoint().Z <= level) {
                        reachesLevel = true;
                    }
                    if (reachesLevel) {
                        Polygon2 copy = polygon.Clone();
                        copy.IsClosed2(isVisible);
                        contours.Add(OffsetContour(copy, step));
                    }
                }
            }
            List<Polygon2> result = new List<Polygon2>();
            if (isRoot) {
                foreach (Polygon2 contour in contours) {
                    // The split height sits a tenth of UnitScale above level (level 5 with
                    // UnitScale 1 gives 5.1), and PreviousOffset is scaled by 1.5.
                    result.AddRange(SplitContour(contour, level + CurveGeometry.UnitScale * 0.1, PreviousOffset * 1.5));
                }
            } else {
                // Non-root generators return the contours unsplit.
                result.AddRange(contours);
            }
            return result;
        }
    }
}
