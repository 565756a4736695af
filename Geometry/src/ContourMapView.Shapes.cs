/*
 * Keeps a contour view in step with the shapes it is built from, and rebuilds its layout and
 * machining geometry. Each segment in Layers is hooked so that its change event triggers a layout
 * rebuild, and each distinct renderer group is stored in layers with handlers for modified, moved
 * and resized events. When shapes leave Layers, Shapes is refilled from the remaining segments'
 * edges and the bounds are recomputed, and the view removes itself from its stroke once no layers
 * remain. ProcessEdges pushes the stored origin and sizes into every grid under a lock, then
 * either generates a toolpath or draws contour lines depending on the cutter, which OnRemoved
 * resolves from the tool library.
 */
using TORVITRO;
using TORVITRO.Cam;
using SD = System.Diagnostics;
using System;
using System.Collections.Generic;
using D2 = System.Drawing;
using D3 = System.Windows.Media.Media3D;
using IS = System.Windows.Input;
using MW = System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry {
    public partial class ContourMapView : SketchElement {
        /// <summary>
        /// Registers every entry of Layers through AddSegment, so each one gets the refresh hook
        /// and its renderer group is tracked.
        /// </summary>
        private void AddAllSegments() {
            using (var enumerator = this.Layers.GetEnumerator())
                while (enumerator.MoveNext()) {
                    var segment = enumerator.Current;
                    this.AddSegment(segment);
                }
        }

        /// <summary>
        /// Undoes the handler registrations AddSegment made on each tracked group, then empties
        /// layers so that a later AddSegment call can register those groups again instead of being
        /// skipped by its Contains check.
        /// </summary>
        private void DetachLayers() {
            foreach (var group in layers) {
                group.RemoveModifiedHandler(this.HandleSegmentRemoved);
                group.RemoveMovedHandler(this.HandleSegmentChanged);
                group.RemoveResizedHandler(this.HandleItemsChanged);
            }

            layers.Clear();
        }

        /// <summary>
        /// Every segment gets a refresh hook, but its renderer group is added to layers only once;
        /// segments sharing a group therefore do not register the group's three handlers twice.
        /// </summary>
        private void AddSegment(Shape2 segment) {
            ElementGroup group = null;
            segment.AddChanged(this.HandleRefresh);
            if (segment != null) {
                if (segment.Renderer() != null) {
                    if (!layers.Contains(segment.Renderer())) {
                        group = segment.Renderer();
                        layers.Add(group);
                        group.AddModifiedHandler(this.HandleSegmentRemoved);
                        group.AddMovedHandler(this.HandleSegmentChanged);
                        group.AddResizedHandler(this.HandleItemsChanged);
                    }
                }
            }
        }

        private void HandleSegmentRemoved(object sender, EntityEventArgs e) {
            if (!this.Layers.Contains(e.Target())) {
                return;
            }

            // Unhooking before removal stops the removed shape from triggering further rebuilds.
            e.Target().RemoveChanged(this.HandleRefresh);

            this.Layers.Remove(e.Target());
            // Shapes is cleared and rebuilt from the remaining segments, because SetBoundedItems
            // can only add edges and skip duplicates, never subtract them.
            this.Shapes.Clear();
            foreach (Shape2 segment in this.Layers) {
                this.SetBoundedItems(segment.GetEdges());
            }

            // With no layers left, the view removes itself from its stroke; the layout is still
            // rebuilt afterwards.
            if (this.Layers.Count == 0) {
                base.Stroke2().RemoveElement(this);
            }

            this.RebuildLayout();
        }

        /// <summary>
        /// A move of any shape in Layers removes the whole view from its stroke rather than
        /// rebuilding it.
        /// </summary>
        private void HandleSegmentChanged(object sender, EntityEventArgs e) {
            if (e.Target() != null) {
                if (this.Layers.Contains(e.Target())) {
                    base.Stroke2().RemoveElement(this);
                }
            }
        }

        /// <summary>
        /// Handles a batch of entities: every listed entity found in Layers is removed, and Shapes,
        /// bounds and layout are rebuilt once for the whole batch. For example, with three entities
        /// of which one is in Layers, there is one removal and one rebuild; with none, nothing
        /// changes.
        /// </summary>
        private void HandleItemsChanged(object sender, EntityEventArgs e) {
            if (e.Entities() != null) {
                var removed = false;
                foreach (var entity in e.Entities()) {
                    if (this.Layers.Contains(entity)) {
                        this.Layers.Remove(entity);
                        removed = true;
                    }
                }

                if (removed) {
                    this.Shapes.Clear();

                    foreach (var segment in this.Layers) {
                        this.SetBoundedItems(segment.GetEdges());
                    }

                    if (this.Layers.Count == 0) {
                        base.Stroke2().RemoveElement(this);
                    }

                    this.RebuildLayout();
                }
            }
        }

        private void HandleRefresh(object sender, EventArgs e) {
            this.RebuildLayout();
        }

        /// <summary>
        /// Only when visible and dirty, the grids are stacked along Z: each grid's view sits at the
        /// running z, which then grows by that grid's Z size. Sizes 2 and 3 put the grids at z 0
        /// and z 2.
        /// </summary>
        public override void OnEditBegin() {
            if (IsVisible == true && IsDirty == true) {
                var z = 0.0;
                foreach (var grid in Strokes) {
                    grid.UpdateView(0, 0, z);
                    z += grid.GetSizeZ();
                }
            }
        }

        /// <summary>
        /// Creates Shapes on first use and adds only items not already present, iterating a ToArray
        /// copy of the input. The bounds are then recomputed with the origin updated, and IsDirty3
        /// is set.
        /// </summary>
        public void SetBoundedItems(List<RenderBatch> items) {
            if (this.Shapes == null) {
                this.Shapes = new List<RenderBatch>();
            }

            foreach (var item in items.ToArray()) {
                if (this.Shapes.Contains(item)) continue;
                this.Shapes.Add(item);
            }

            this.RecalculateBounds(true);
            this.IsDirty3 = true;
        }

        /// <summary>
        /// Each axis takes its origin and size from rect only when that axis has a positive size; a
        /// zero or negative size keeps the previous values. X, Y and Z sizes go to Offset,
        /// MarginLeft and MarginTop, the same mapping RecalculateBounds and ApplyLayoutSettings
        /// use.
        /// </summary>
        public override void OnBoundsChanged(Rect3D rect) {
            if (rect.SizeX > 0) {
                this.origin.X = rect.X;
            }

            if (rect.SizeY > 0) {
                this.origin.Y = rect.Y;
            }

            if (rect.SizeZ > 0) {
                this.origin.Z = rect.Z;
            }

            if (rect.SizeX > 0) {
                this.Offset = rect.SizeX;
            }

            if (rect.SizeY > 0) {
                this.MarginLeft = rect.SizeY;
            }

            if (rect.SizeZ > 0) {
                this.MarginTop = rect.SizeZ;
            }

            this.isDirty = true;
            this.IsDirty3 = true;
            this.Restart();
        }

        /// <summary>
        /// OnRemoved runs first so that the cutter and width are current. When not loading, or when
        /// opacity is zero, Opacity is read from a setting chosen by unit, with 0.1 passed for
        /// millimetres and 0.004 otherwise, and alignment is reset to centre.
        /// </summary>
        protected override void RefreshState() {
            this.OnRemoved();
            if (this.IsLoading == false || this.Opacity == 0) {
                if (this.Stroke.GetSettings().GetUnits() == TORVITRO.GraphicsUnit.Millimeter) {
                    this.Opacity = FontFactory.Api.GetDouble(StringDecoder.DecodeString(1266591297), 0.1);
                }
                else {
                    this.Opacity = FontFactory.Api.GetDouble(StringDecoder.Decode(1825513666), 0.004);
                }

                this.Alignment = AlignMode.Center;
            }

            base.RefreshState();
        }

        public override void UpdateLinks() {
            this.UpdateBounds();
        }

        /// <summary>
        /// A pending Timestamps value is consumed here: it is cleared, isDirty is reset and only
        /// the bounds are updated, so this call skips generation entirely.
        /// </summary>
        protected override void ProcessEdges() {
            if (this.Timestamps != null) {
                this.Timestamps = null;
                this.isDirty = false;
                this.UpdateBounds();
                return;
            }

            var message = new object[] {string.Concat(StringDecoder.DecryptString(65597279), this.Label, StringDecoder.DecodeString2(673209541))};
            Logger.Log(message);

            // Records the start time; the elapsed hours, minutes, seconds and milliseconds are
            // logged once generation finishes.
            var start = DateTime.Now;
            this.Stroke.GetStatusBar().BeginTask(this.Label);
            if (this.isBusy == true) {
                Initializer.Prepare();
            }

            if (this.Stroke != null) {
                this.Stroke.GetStatusBar().ShowProgress();
            }

            // Applying the layout and generating run while holding this instance's monitor.
            lock (this) {
                this.ApplyLayoutSettings();
                // ApplyLayoutSettings sets IsDirty whenever Shapes exists, so generation depends
                // on there being shapes and a resolved cutter.
                if (this.IsDirty == true && this.Shapes.Count > 0 && this.cutter != null) {
                    // Ball cutters and the default style produce a toolpath; every other style
                    // produces contour lines.
                    if (this.cutter.get_Style() == MillType.Ball || this.cutter.get_Style() == default(MillType)) {
                        this.GenerateToolpath();
                    }
                    else {
                        this.DrawContourLines();
                    }
                }
            }

            TimeSpan elapsed = DateTime.Now - start;
            Logger.Log(new object[] {string.Concat(new object[] {StringDecoder.ResolveString2(2082973762), elapsed.Hours, StringDecoder.DecodeString4(877434108), elapsed.Minutes, StringDecoder.ResolveString2(2082973761), elapsed.Seconds, StringDecoder.DecodeString4(877434108), elapsed.Milliseconds})});
            this.Stroke.GetStatusBar().EndTask();
        }

        /// <summary>
        /// Bounds are the union of every shape's bounds. When updateOrigin is set and the view is
        /// not loading, the minimum corner becomes the origin, the sizes are stored, halfExtent
        /// becomes half the smaller XY size and Thickness becomes the bottom Z. For example, a
        /// 40×10×5 box at the origin gives halfExtent 5 and Thickness 0. If Shapes is null or
        /// empty, nothing happens and Restart is not called.
        /// </summary>
        private void RecalculateBounds(bool updateOrigin) {
            if (this.Shapes != null) {
                if (this.Shapes.Count > 0) {
                    this.bounds = this.Shapes[0].ComputeBounds();
                    for (var i = 1; i < this.Shapes.Count; i++) {
                        this.bounds.Union(this.Shapes[i].ComputeBounds());
                    }

                    if (updateOrigin == true && this.IsLoading == false) {
                        this.origin = new Point3D(this.bounds.X, this.bounds.Y, this.bounds.Z);
                        this.Offset = this.bounds.SizeX;
                        this.MarginLeft = this.bounds.SizeY;
                        this.MarginTop = this.bounds.SizeZ;
                        this.halfExtent = Math.Min(this.Offset, this.MarginLeft) / 2;
                        this.Thickness = this.bounds.Z;
                    }

                    this.Restart();
                }
            }
        }

        /// <summary>
        /// Copies the origin and sizes into every grid, and Scale4 mirrors the Z size. With a
        /// cutter present, Height offsets by the cutter radius according to Kind2: 0 for centre,
        /// -D/2 inside, +D/2 outside, so a diameter of 6 gives -3 or 3. Any other Kind2 value
        /// leaves Height unchanged.
        /// </summary>
        private void ApplyLayoutSettings() {
            if (this.Shapes != null) {
                this.IsDirty = true;
                foreach (var grid in this.Strokes) {
                    grid.SetOriginX(this.origin.X);
                    grid.SetOriginY(this.origin.Y);
                    grid.SetOriginZ(this.origin.Z);
                    grid.SetSizeX(this.Offset);
                    grid.SetSizeY(this.MarginLeft);
                    grid.SetSizeZ(this.MarginTop);
                    this.Scale4 = this.MarginTop;
                    if (this.cutter != null) {
                        switch (this.Kind2) {
                            case global::Geometry.Alignment.Center: {
                                this.Height = 0;
                                break;
                            }

                            case global::Geometry.Alignment.Inside: {
                                this.Height = -this.cutter.Diameter / 2;
                                break;
                            }

                            case global::Geometry.Alignment.Outside: {
                                this.Height = this.cutter.Diameter / 2;
                                break;
                            }
                        }
                    }

                    grid.SetDrawOutline(true);
                }
            }
        }

        /// <summary>
        /// Resolves the cutter from the tool named by the stroke. If no tool is found, the method
        /// returns before changing the width or visibility.
        /// </summary>
        public override void OnRemoved() {
            if (this.Stroke != null) {
                var tool = (MillTool) ToolLibrary.Instance.FindByName(this.Stroke.GetToolName());
                if ((this.cutter != tool)) {
                    this.cutter = tool;
                }

                if (this.cutter == null) {
                    return;
                }

                // Width is a quarter of the diameter, and isDirty is set only when it changes; a
                // diameter of 8 gives width 2.
                var width = this.cutter.Diameter * 0.25;
                this.isDirty = width != this.Width;
                this.Width = width;
                // For round corners, the view is hidden when Thickness is true; for chamfer corners,
                // when it is false.
                if (this.cutter.Corner == JoinStyle.Round) {
                    if (((CamOperation) this.cutter).Thickness == true) {
                        this.IsVisible3 = false;
                    }
                }
                else {
                    if (this.cutter.Corner == JoinStyle.Chamfer) {
                        if (((CamOperation) this.cutter).Thickness == false) {
                            this.IsVisible3 = false;
                        }
                    }
                }
            }
        }
    }
}
