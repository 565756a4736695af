/*
 * Repositions, copies and re-forms lists of Shape2 objects on a layout, either moving existing
 * shapes by an offset or adding cloned shapes in mirrored, rotated or grid patterns, and
 * rebuilding outlines through PolygonClipper. Each method brackets its work in a pair of calls,
 * BeginMove/EndMove for moves and BeginUndoStep/EndUndoStep for edits, and unless quiet is set it
 * also suspends and resumes redraw around the work. The moving methods yield with
 * BoundsMath.DoEvents after each shape and report progress as a percentage of the shapeCount
 * field. The copying and outline methods pass their new shapes to SortWithinTolerance with the
 * unit scale from GetUnitScale.
 */
namespace Geometry
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Media.Media3D;

    public partial class LayoutState : LayoutBase
    {
        /// <summary>
        /// Moves every shape in every group by offset inside one move bracket, with the view
        /// disabled so it takes no input until the loop ends. Progress is count/shapeCount*100
        /// truncated, so the 50th shape of 200 gives 25; count only advances when progress is
        /// reported, and a zero shapeCount skips reporting.
        /// </summary>
        public void ArrangeAll(Point3D offset, bool quiet = false) {
            this.BeginMove();
            if (!quiet) {
                this.SuspendRedraw();
            }
            this.RefreshSelection();
            var count = 0;
            view.SetEnabled(false);
            foreach (var group in groups) {
                foreach (var shape in group) {
                    shape.Reset(offset, true);
                    BoundsMath.DoEvents();
                    if (!quiet && shapeCount > 0) {
                        this.SetStatus((int)(count++ / (double)shapeCount * 100) + StringDecoder.Decode(1825513983), false);
                    }
                }
            }
            // PendingItems are invalidated only after all shapes have moved, before the view is
            // re-enabled and the move bracket closes.
            foreach (var item in PendingItems) {
                item.Invalidate();
            }
            view.SetEnabled(true);
            this.EndMove();
            if (!quiet) {
                this.ResumeRedraw();
            }
            this.RaiseMoved();
        }

        /// <summary>
        /// Same sequence as ArrangeAll for one caller-supplied list, but without disabling the
        /// view; progress is still measured against shapeCount, not shapes.Count.
        /// </summary>
        public void ArrangeLevel(List<Shape2> shapes, Point3D offset, bool quiet = false) {
            this.BeginMove();
            if (!quiet) {
                this.SuspendRedraw();
            }
            this.RefreshSelection();
            var count = 0;
            foreach (var shape in shapes) {
                shape.Reset(offset, true);
                BoundsMath.DoEvents();
                if (!quiet && shapeCount > 0) {
                    this.SetStatus((int)(count++ / (double)shapeCount * 100) + StringDecoder.DecodeString5(1122166334), false);
                }
            }
            foreach (var item in PendingItems) {
                item.Invalidate();
            }
            this.EndMove();
            if (!quiet) {
                this.ResumeRedraw();
            }
            this.RaiseMoved();
        }

        public void ArrangeRoot(bool quiet = false) {
            this.ArrangeBounded(this.shapes, quiet);
        }

        /// <summary>
        /// An empty list returns before an undo step is opened, so nothing needs closing. In quiet
        /// mode the selection is not refreshed either.
        /// </summary>
        public void ArrangeBounded(List<Shape2> shapes, bool quiet = false) {
            if (shapes.Count == 0) {
                return;
            }
            this.BeginUndoStep();
            if (!quiet) {
                this.SuspendRedraw();
                this.RefreshSelection();
            }
            // The union of all shape bounds is the smallest box holding every shape.
            var bounds = shapes[0].ComputeBounds2();
            for (var i = 1; i < shapes.Count; i++) {
                bounds.Union(shapes[i].ComputeBounds2());
            }
            // Vertical line through the centre of the combined box, running from y 0 to the box
            // height; bounds at X 10 with Width 40 put it at x 30.
            var axis = new Line2(bounds.X + bounds.Width / 2, 0, bounds.X + bounds.Width / 2, bounds.Height);
            foreach (var shape in shapes) {
                shape.Duplicate(axis, true);
                shape.Invalidate();
            }
            if (!quiet) {
                this.ResumeRedraw();
            }
            this.EndUndoStep();
        }

        public void ArrangeRootAlternate(bool quiet = false) {
            this.ArrangeAlternate(this.shapes, quiet);
        }

        /// <summary>
        /// Same as ArrangeBounded, except that the line passed to Duplicate is horizontal.
        /// </summary>
        public void ArrangeAlternate(List<Shape2> shapes, bool quiet = false) {
            if (shapes.Count == 0) {
                return;
            }
            this.BeginUndoStep();
            if (!quiet) {
                this.SuspendRedraw();
                this.RefreshSelection();
            }
            var bounds = shapes[0].ComputeBounds2();
            for (var i = 1; i < shapes.Count; i++) {
                bounds.Union(shapes[i].ComputeBounds2());
            }
            // Horizontal line through the box centre, running from x 0 to the box width; bounds at
            // Y 5 with Height 10 put it at y 10.
            var axis = new Line2(0, bounds.Y + bounds.Height / 2, bounds.Width, bounds.Y + bounds.Height / 2);
            foreach (var shape in shapes) {
                shape.Duplicate(axis, true);
                shape.Invalidate();
            }
            if (!quiet) {
                this.ResumeRedraw();
            }
            this.EndUndoStep();
        }

        /// <summary>
        /// Adds count-1 rotated copies of shapes around center about the z axis, one angle step
        /// apart; count 6 gives 60 degree steps. Each pass clones the previous pass's copies, so
        /// the rotations accumulate. A count of 1 or less makes no copies.
        /// </summary>
        public void ArrangeRadially(List<Shape2> shapes, Point3D center, int count) {
            this.BeginUndoStep();
            double angle = 360d / count;
            // source is the caller's own list, not a copy, so after the loop that list holds only
            // the last ring of copies.
            List<Shape2> source = shapes;
            List<Shape2> copies = new List<Shape2>();
            Matrix3D rotation = Matrix3D.Identity;
            Quaternion quaternion = new Quaternion(new Vector3D(0, 0, 1), angle);
            rotation.RotateAt(quaternion, center);
            for (var step = 0; step < count - 1; step++) {
                copies.Clear();
                foreach (var original in source) {
                    var copy = (Shape2)original.CloneWithOptions(false);
                    copy.ApplyTransform(rotation);
                    copies.Add(copy);
                    // Copies take over the original's renderer and its colour, since the clone is
                    // made with CloneWithOptions(false).
                    copy.Renderer(original.Renderer());
                    copy.Color(original.Renderer().GetColor());
                    copy.Invalidate();
                }
                this.SortWithinTolerance(copies, this.GetUnitScale(), true);
                source.Clear();
                source.AddRange(copies);
            }
            this.EndUndoStep();
        }

        /// <summary>
        /// Fills a rows by columns grid with copies of the whole set, cell size being the combined
        /// bounds plus spacing; the original set stays in cell (0,0), so rows*columns-1 copy sets
        /// are made. Redraw is suspended here whatever the caller wants.
        /// </summary>
        public void ArrangeGrid(List<Shape2> shapes, int columns, double spacingX, int rows, double spacingY) {
            if (shapes.Count == 0) {
                return;
            }
            this.BeginUndoStep();
            var bounds = shapes[0].ComputeBounds2();
            for (var i = 1; i < shapes.Count; i++) {
                bounds.Union(shapes[i].ComputeBounds2());
            }
            var copies = new List<Shape2>();
            this.PrepareCopies();
            this.SuspendRedraw();
            var index = 0;
            for (var row = 0; row < rows; row++) {
                for (var column = 0; column < columns; column++) {
                    if (column == 0 && row == 0) {
                        continue;
                    }
                    var number = index++;
                    // Each cell gets its own group, named by a running index that starts at 0 for
                    // the first copied cell.
                    this.AddGroup(number.ToString());
                    // Width 20 with spacingX 5 puts column 2 at x 50; rows step the same way in y.
                    var offset = new Point3D((bounds.Width + spacingX) * column, (bounds.Height + spacingY) * row, 0);
                    foreach (var original in shapes) {
                        var copy = (Shape2)original.CloneWithOptions(false);
                        copy.Reset(offset, true);
                        copy.Renderer(original.Renderer());
                        copy.Color(original.Renderer().GetColor());
                        copy.Invalidate();
                        copies.Add(copy);
                    }
                }
            }
            this.SortWithinTolerance(copies, this.GetUnitScale(), true);
            this.RefreshSelection();
            this.ResumeRedraw();
            this.EndUndoStep();
        }

        public void Initialize() {
        }

        /// <summary>
        /// Works on a copy of the input list, splits it into chains, turns them into polygons,
        /// groups them through PolygonClipper.BuildGroups and flattens the contours back into
        /// shapes. Only then are the source chains removed and the new shapes given the current
        /// group's colour and renderer.
        /// </summary>
        public override List<Shape2> LayoutLayers(List<Shape2> shapes) {
            this.BeginUndoStep();
            var input = new List<Shape2>(shapes);
            var chains = this.SplitIntoChains(input);
            var polygons = this.CollectPolygons(chains);
            polygons = PolygonClipper.BuildGroups(polygons);
            var result = this.FlattenContours(polygons);
            this.PrepareRemoval();
            foreach (var chain in chains) {
                this.RemoveShapes(chain);
            }
            foreach (var shape in result) {
                shape.Color(this.CurrentGroup().GetColor());
                shape.Commit();
                shape.Renderer(this.CurrentGroup());
            }
            this.SortWithinTolerance(result, this.GetUnitScale(), true);
            this.EndUndoStep();
            return result;
        }

        /// <summary>
        /// The first polygon is united with the rest. With no polygon an empty list comes back.
        /// </summary>
        public override List<Shape2> LayoutTwoPass(List<Shape2> shapes) {
            this.BeginUndoStep();
            var input = new List<Shape2>(shapes);
            var chains = this.SplitIntoChains(input);
            var polygons = this.CollectPolygons(chains);
            // The undo step opened above must still be closed on this early return.
            if (polygons.Count == 0) {
                this.EndUndoStep();
                return new List<Shape2>();
            }
            // The first polygon goes into its own list so that UnionShapes receives it apart from
            // the remaining polygons.
            var first = new List<SegmentPath>();
            first.Add(polygons[0]);
            polygons.RemoveAt(0);
            polygons = PolygonClipper.UnionShapes(first, polygons);
            var result = this.FlattenContours(polygons);
            this.PrepareRemoval();
            foreach (var chain in chains) {
                this.RemoveShapes(chain);
            }
            foreach (var shape in result) {
                shape.Color(this.CurrentGroup().GetColor());
                shape.Commit();
                shape.Renderer(this.CurrentGroup());
            }
            this.SortWithinTolerance(result, this.GetUnitScale(), true);
            this.EndUndoStep();
            return result;
        }
    }
}
