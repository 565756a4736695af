/*
 * Builds a toolpath from the contour slices: each is projected to polygons and flattened to height
 * zero, optionally offset by OffsetX, then handed to primaryLabel, which is polled until it stops.
 * Transform orders the generator's RightOutline and stores it in vertices. Relax then reads
 * vertices and adds one slice per depth pass to Contours, so Transform must run before Relax.
 * IsSuspended is set at the start of Simulate and cleared at its end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace Geometry
{
    public partial class BranchGenerator : ShapeElement
    {
        #region Functions
        /// <summary>
        /// Responsible for generating the toolpath.
        /// </summary>
        private void Simulate()
        {
            List<Polygon2> paths;
            List<SceneNode> groups;
            List<Polygon2> holes, outlines;

            IsSuspended = true;
            Source.ApplyOffset(Source.GetSafeHeight(), 1d);

            // The safe height is read after ApplyOffset; if it is zero, a message is shown and
            // nothing is generated.
            if (Source.GetSafeHeight() == 0d)
            {
                MultiSelectTreeView.ShowMessage(StringDecoder.DecodeString2(417595611), 207, 203);
                return;
            }

            //First we generate the toolpath for the source item.
            paths = new List<Polygon2>();
            // Only slices whose anchor is Contour contribute paths; every other kind is skipped.
            foreach (PathNode node in this.Slices)
            {
                if (node.GetAnchor() == ShapeKind.Contour)
                {
                    paths.AddRange(MeshExtensions.ProjectItems(((ContourSet)node).GetViewBounds()));
                }
            }

            //And set them to start at 0.
            foreach (Polygon2 path in paths)
            {
                // These flat paths act as templates; Relax later calls the same method with each
                // pass depth on copies of them.
                path.TransformSegments(0d);
            }

            // With a zero OffsetX the offset stage is skipped and the flat paths go straight to
            // the generator.
            if (this.OffsetX != 0d)
            {
                MeshExtensions.ApplyFlagToAll(paths, isVisible);
                // Each top-level group's polygon is taken as an outline and its direct children as
                // holes; the loop below does not visit deeper descendants.
                groups = PolygonClipper.WrapGroups(paths);
                holes = new List<Polygon2>();
                outlines = new List<Polygon2>();

                //Now we extract the outline and the holes of each shape.
                foreach (SceneNode group in groups)
                {
                    outlines.Add(group.ToPolygon());

                    foreach (SceneNode child in group.Children)
                    {
                        holes.Add(child.ToPolygon());
                    }
                }

                // From here on, paths collects only offset results.
                paths.Clear();

                //The outlines are offset to the outside of the shape.
                foreach (Polygon2 outline in outlines)
                {
                    // The sign of OffsetX picks the side and its magnitude the distance: with
                    // OffsetX = -2 the outline gets a left outline at 2, and with OffsetX = 2 it
                    // gets a right outline at 2.
                    if (this.OffsetX < 0d)
                    {
                        age.AppendLeftOutline(outline, -this.OffsetX);
                        paths.AddRange(age.LeftOutline);
                    }
                    else
                    {
                        age.AppendRightOutline(outline, this.OffsetX);
                        paths.AddRange(age.RightOutline);
                    }
                }

                //The holes are offset the other way.
                foreach (Polygon2 hole in holes)
                {
                    // Holes take the opposite side, so with OffsetX = 2 each hole gets a left
                    // outline at 2.
                    if (this.OffsetX > 0d)
                    {
                        age.AppendLeftOutline(hole, this.OffsetX);
                        paths.AddRange(age.LeftOutline);
                    }
                    else
                    {
                        age.AppendRightOutline(hole, -this.OffsetX);
                        paths.AddRange(age.RightOutline);
                    }
                }
            }

            MeshExtensions.ApplyFlagToAll(paths, isVisible);
            primaryLabel.BeginProcessing(paths, ArcSegment.ApplyTrig(this.OffsetX, 482, 438), PreviousOffset, true);

            //Let the generator run
            while (primaryLabel.IsEnabled)
            {
                // Runs on every poll until primaryLabel clears IsEnabled; Refresh is called only
                // while a refresh is requested.
                ControlHelpers.Initialize();
                if (ShapeElement.RefreshRequested)
                {
                    primaryLabel.Refresh();
                }
            }

            // Only the generator's RightOutline is kept, and Relax depends on vertices being set
            // here.
            vertices = Transform(primaryLabel.RightOutline);
            this.Relax();

            IsSuspended = false;
        }

        /// <summary>
        /// Creates a contour for every depth pass, from the start depth down to the final depth.
        /// </summary>
        private void Relax()
        {
            double startDepth, finalDepth, depthStep, depth;
            bool reachedFinalDepth;
            Polygon2 pass;

            this.ResetSegments();
            startDepth = Clock.GetStartDepth();
            finalDepth = Clock.GetFinalDepth();
            depthStep = Clock.GetDepthStep();
            // The first pass is one step below the start. For example, start 0, step 1 and final
            // -2.5 give passes at -1 and -2, and the extra pass below adds -2.5.
            depth = startDepth - depthStep;

            reachedFinalDepth = false;
            if (vertices == null)
            {
                return;
            }

            // A zero or negative step, or a first pass already below the final depth, skips the
            // loop, leaving only the final-depth pass.
            while (depthStep > 0d && depth >= finalDepth)
            {
                foreach (Polygon2 vertex in vertices)
                {
                    // Cloning keeps vertices at their original height so they can be reused for
                    // every depth.
                    pass = vertex.Clone();
                    pass.TransformSegments(depth);
                    Contours.Add(ConstraintFactory.CreateSlice(pass.ToPoints(), Material));

                    if (depth == finalDepth)
                    {
                        reachedFinalDepth = true;
                    }
                }

                depth -= depthStep;
            }

            //The last pass must always be at the final depth.
            if (!reachedFinalDepth)
            {
                foreach (Polygon2 vertex in vertices)
                {
                    pass = vertex.Clone();
                    pass.TransformSegments(finalDepth);
                    Contours.Add(ConstraintFactory.CreateSlice(pass.ToPoints(), Material));
                }
            }
        }

        /// <summary>
        /// Orders the toolpath and sets the cutting direction of each path.
        /// </summary>
        /// <returns>Returns the ordered toolpath.</returns>
        private List<Polygon2> Transform(List<Polygon2> paths)
        {
            List<Polygon2> result = new List<Polygon2>();
            Boolean reverse;
            List<SceneNode> groups;

            // With no layout kind, the paths are only ordered; direction, point merging and
            // IsClosed2 are left untouched.
            if (Source.GetIsActive() == LayoutKind.None)
            {
                result = this.OrderPaths(paths);
            }
            else
            {
                reverse = false;

                groups = PolygonClipper.WrapGroups(paths);
                if (Source.GetIsActive() == LayoutKind.Conventional)
                {
                    // Conventional reverses when isVisible is true and Climb when it is false; any
                    // other kind starts unreversed.
                    reverse = isVisible;
                }
                else if (Source.GetIsActive() == LayoutKind.Climb)
                {
                    reverse = !isVisible;
                }

                // A counterclockwise spindle flips the choice. For example, Climb with isVisible
                // false gives true, which then flips to false.
                if (!Clock.IsSpindleClockwise())
                {
                    reverse = !reverse;
                }

                result = PolygonClipper.FlattenWrappers(groups, true);

                if (reverse)
                {
                    // List.Reverse swaps the order of the paths in the list, not the points inside
                    // each path.
                    result.Reverse();
                }

                MeshExtensions.MergeNearestPoints(result);
                foreach (Polygon2 path in result)
                {
                    // Each ordered path gets isVisible passed to IsClosed2 after nearby points are
                    // merged.
                    path.IsClosed2(isVisible);
                }
            }

            return result;
        }
        #endregion
    }
}
