/*
 * Keeps a parametric element in step with a set of source shapes and the ElementGroup each shape's
 * Renderer() returns, and drives regeneration of its output. AttachNodes subscribes to every shape
 * and registers each distinct group once, hooking its modified, moved and resized notifications,
 * while HookShapes detaches those and empties the group list. When shapes leave, baseEdges is
 * rebuilt from the remaining shapes through CollectExtents, which recomputes bounds, and the
 * element takes itself off its stroke once no shapes remain. ProcessEdges waits for isEnabled to
 * clear, then under a lock pushes origin and sizes into each grid and chooses Generate or
 * BuildRoutes by cutter style.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

#endregion

namespace Geometry
{
    public partial class ColorSchemeUpdater : SketchElement
    {
        /// <summary>
        /// Runs AttachNode for each shape; a group shared by several shapes is still registered
        /// once, because AttachNode checks layers first.
        /// </summary>
        private void AttachNodes()
        {
            foreach (Shape2 node in this.segments2)
            {
                this.AttachNode(node);
            }
        }

        /// <summary>
        /// Removing with a fresh delegate works because delegates compare equal by target and
        /// method; clearing layers afterward lets a later AttachNodes register each group again
        /// from scratch.
        /// </summary>
        private void HookShapes()
        {
            foreach (ElementGroup current in this.layers)
            {
                current.RemoveModifiedHandler(new ChangeHandler(this.OnShapeRemoved));
                current.RemoveMovedHandler(new ChangeHandler(this.OnShapeUpdated));
                current.RemoveResizedHandler(new ChangeHandler(this.OnShapesReset));
            }
            layers.Clear();
        }

        private void AttachNode(Shape2 node)
        {
            ElementGroup group;
            // Every shape's change events lead to Rebuild through OnNodeChanged.
            node.AddChanged(new System.EventHandler(this.OnNodeChanged));
            if (node == null || node.Renderer() == null)
            {
                return;
            }
            // Skipping a group already in layers keeps its handlers attached once, so one group
            // event runs each handler a single time.
            if (this.layers.Contains(node.Renderer()))
            {
                return;
            }
            group = node.Renderer();
            this.layers.Add(group);
            group.AddModifiedHandler(new ChangeHandler(this.OnShapeRemoved));
            group.AddMovedHandler(new ChangeHandler(this.OnShapeUpdated));
            group.AddResizedHandler(new ChangeHandler(this.OnShapesReset));
        }

        /// <summary>
        /// Reacts to a group's modified notification only when the target is one of this element's
        /// shapes: it unsubscribes, drops the shape and rebuilds baseEdges from the shapes left.
        /// Example: with shapes A and B, removing A leaves baseEdges holding only B's edges.
        /// </summary>
        private void OnShapeRemoved(object sender, EntityEventArgs e)
        {
            if (!this.segments2.Contains(e.Target()))
            {
                return;
            }
            e.Target().RemoveChanged(new System.EventHandler(this.OnNodeChanged));
            this.segments2.Remove(e.Target());
            // CollectExtents only adds, so without this clear the removed shape's edges would stay
            // and keep widening the bounds.
            this.baseEdges.Clear();
            foreach (Shape2 current in this.segments2)
            {
                this.CollectExtents(current.GetEdges());
            }
            // With no shapes left the element removes itself from its stroke, and Rebuild still
            // runs afterward.
            if (this.segments2.Count == 0)
            {
                base.Stroke2().Remove(this);
            }
            this.Rebuild();
        }

        /// <summary>
        /// A move of one of this element's shapes takes the element off its stroke; a null target
        /// or a foreign shape is ignored, and no rebuild happens here.
        /// </summary>
        private void OnShapeUpdated(object sender, EntityEventArgs e)
        {
            if (e.Target() != null)
            {
                if (!this.segments2.Contains(e.Target()))
                {
                    return;
                }
                base.Stroke2().Remove(this);
            }
        }

        /// <summary>
        /// Batch form: drops every listed entity found in segments2, and only when at least one was
        /// dropped rebuilds baseEdges, leaves the stroke if empty and calls Rebuild. A batch with
        /// none of this element's shapes changes nothing.
        /// </summary>
        private void OnShapesReset(object sender, EntityEventArgs e)
        {
            if (e.Entities() != null)
            {
                bool removedAny = false;
                foreach (Shape2 current in e.Entities())
                {
                    if (this.segments2.Contains(current))
                    {
                        this.segments2.Remove(current);
                        removedAny = true;
                    }
                }
                if (!removedAny)
                {
                    return;
                }
                this.baseEdges.Clear();
                foreach (Shape2 current2 in this.segments2)
                {
                    this.CollectExtents(current2.GetEdges());
                }
                if (this.segments2.Count == 0)
                {
                    base.Stroke2().Remove(this);
                }
                this.Rebuild();
            }
        }

        private void OnNodeChanged(object sender, System.EventArgs e)
        {
            this.Rebuild();
        }

        /// <summary>
        /// When visible and dirty, stacks the grids along Z, placing each at the running total of
        /// the sizes before it; grids of size 2 and 3 get offsets 0 and 2.
        /// </summary>
        public override void OnEditBegin()
        {
            if (base.IsVisible && base.IsDirty)
            {
                double gridZ = 0.0;
                foreach (VoxelGrid current in this.segments)
                {
                    current.UpdateView(0.0, 0.0, gridZ);
                    gridZ += current.GetSizeZ();
                }
            }
        }

        /// <summary>
        /// Merges edges into baseEdges, creating it on first use and skipping batches already
        /// present, then recomputes bounds with origin update; an empty list still triggers the
        /// recompute and sets dirty.
        /// </summary>
        public void CollectExtents(List<RenderBatch> edges)
        {
            if (this.baseEdges == null)
            {
                this.baseEdges = new List<RenderBatch>();
            }
            foreach (RenderBatch current in edges)
            {
                if (!this.baseEdges.Contains(current))
                {
                    this.baseEdges.Add(current);
                }
            }
            this.RecomputeBounds(true);
            this.dirty = true;
        }

        /// <summary>
        /// Copies only strictly positive components; zero or negative ones keep the current value.
        /// Example: rect X=0, Y=5 leaves origin.X and sets origin.Y to 5.
        /// </summary>
        public override void OnBoundsChanged(Rect3D rect)
        {
            if (rect.X > 0.0)
            {
                this.origin.X = rect.X;
            }
            if (rect.Y > 0.0)
            {
                this.origin.Y = rect.Y;
            }
            if (rect.Z > 0.0)
            {
                this.origin.Z = rect.Z;
            }
            if (rect.SizeX > 0.0)
            {
                this.radius = rect.SizeX;
            }
            if (rect.SizeY > 0.0)
            {
                this.lift = rect.SizeY;
            }
            if (rect.SizeZ > 0.0)
            {
                this.sizeZ = rect.SizeZ;
            }
            this.isDirty = true;
            this.dirty = true;
            this.Reset2();
        }

        protected override void RefreshState()
        {
            // Refreshes the cutter from the stroke's tool name before the angle is chosen.
            this.OnRemoved();
            // Outside loading, or when angle is still zero, the angle is read with a default of
            // 0.1 in millimeter units and 0.004 otherwise; a nonzero angle loaded from storage is
            // kept.
            if (!this.IsLoading || this.angle == 0.0)
            {
                if (base.Stroke.GetSettings().GetUnit() == TORVITRO.GraphicsUnit.Millimeter)
                {
                    this.angle = FontFactory.Api.ReadDouble(StringDecoder.DecodeString(1266591297), 0.1);
                }
                else
                {
                    this.angle = FontFactory.Api.ReadDouble(StringDecoder.Decode(1825513666), 0.004);
                }
                this.drawMode = AlignMode.Center;
            }
            base.RefreshState();
        }

        public override void UpdateLinks()
        {
            this.UpdateBounds();
        }

        protected override void ProcessEdges()
        {
            // A pending frameTicks short-circuits generation: it is cleared, isDirty reset and
            // bounds updated instead.
            if (this.frameTicks != null)
            {
                this.frameTicks = null;
                this.isDirty = false;
                this.UpdateBounds();
                return;
            }
            Logger.Log(new object[]
            {
                StringDecoder.DecryptString(65597279) + base.Label + StringDecoder.DecodeString2(673209541)
            });
            DateTime value = DateTime.Now;
            base.Stroke.GetProgress().SetStatus(base.Label);
            // The loop exits only once isEnabled turns false; pumping messages keeps the thread
            // responsive meanwhile.
            while (this.isEnabled)
            {
                Initializer.ProcessMessages();
            }
            if (base.Stroke != null)
            {
                base.Stroke.GetProgress().BeginWait();
            }
            // Locking this keeps grid updates and generation from interleaving with other code
            // that locks the same instance.
            lock (this)
            {
                this.UpdateSegments();
                if (base.IsDirty)
                {
                    // Generation needs the dirty state, at least one edge batch and a cutter;
                    // otherwise only the grid update happens.
                    if (this.baseEdges != null && this.baseEdges.Count > 0)
                    {
                        if (this.cutter != null)
                        {
                            // Ball cutters and the style enum's default value use Generate; every
                            // other style uses BuildRoutes.
                            if (this.cutter.get_Style() == TORVITRO.Cam.MillType.Ball || this.cutter.get_Style() == default(TORVITRO.Cam.MillType))
                            {
                                this.Generate();
                            }
                            else
                            {
                                this.BuildRoutes();
                            }
                        }
                    }
                }
            }
            // The elapsed time since the start is logged as hours, minutes, seconds and
            // milliseconds.
            TimeSpan timeSpan = DateTime.Now - value;
            Logger.Log(new object[]
            {
                string.Concat(new object[]
                {
                    StringDecoder.ResolveString2(2082973762),
                    timeSpan.Hours,
                    StringDecoder.DecodeString4(877434108),
                    timeSpan.Minutes,
                    StringDecoder.ResolveString2(2082973761),
                    timeSpan.Seconds,
                    StringDecoder.DecodeString4(877434108),
                    timeSpan.Milliseconds
                })
            });
            base.Stroke.GetProgress().EndWait();
        }

        /// <summary>
        /// Unions the bounds of every edge batch starting from the first; a null or empty baseEdges
        /// leaves bounds untouched and skips Reset2.
        /// </summary>
        private void RecomputeBounds(bool updateOrigin)
        {
            if (this.baseEdges != null)
            {
                if (this.baseEdges.Count > 0)
                {
                    this.bounds = this.baseEdges[0].ComputeBounds();
                    for (int i = 1; i < this.baseEdges.Count; i++)
                    {
                        this.bounds.Union(this.baseEdges[i].ComputeBounds());
                    }
                    if (updateOrigin)
                    {
                        // While loading, stored origin and sizes are kept. halfExtent is half the
                        // smaller of the X and Y sizes: 40 by 30 gives 15.
                        if (!base.IsLoading)
                        {
                            this.origin = new Point3D(this.bounds.X, this.bounds.Y, this.bounds.Z);
                            this.radius = this.bounds.SizeX;
                            this.lift = this.bounds.SizeY;
                            this.sizeZ = this.bounds.SizeZ;
                            this.halfExtent = Math.Min(this.radius, this.lift) / 2.0;
                            this.baseZ = this.bounds.Z;
                        }
                    }
                    this.Reset2();
                }
            }
        }

        private void UpdateSegments()
        {
            // Does nothing until baseEdges exists; otherwise marks the element dirty and gives
            // every grid the same origin and sizes.
            if (this.baseEdges != null)
            {
                base.IsDirty = true;
                foreach (VoxelGrid current in this.segments)
                {
                    current.SetOriginX(this.origin.X);
                    current.SetOriginY(this.origin.Y);
                    current.SetOriginZ(this.origin.Z);
                    current.SetSizeX(this.radius);
                    current.SetSizeY(this.lift);
                    current.SetSizeZ(this.sizeZ);
                    this.lastSizeZ = this.sizeZ;
                    if (this.cutter != null)
                    {
                        // The gap is half the cutter diameter, signed by side: diameter 6 gives -3
                        // inside, 3 outside, 0 on center; any other fillMode keeps the previous
                        // gap.
                        switch (this.fillMode)
                        {
                            case Alignment.Inside:
                                this.gap = -this.cutter.Diameter / 2.0;
                                break;
                            case Alignment.Outside:
                                this.gap = this.cutter.Diameter / 2.0;
                                break;
                            case Alignment.Center:
                                this.gap = 0.0;
                                break;
                        }
                    }
                    current.SetDrawOutline(true);
                }
            }
        }

        /// <summary>
        /// Acts only when the looked-up tool differs from the current cutter; a failed lookup
        /// leaves cutter null and stops before any further change.
        /// </summary>
        public override void OnRemoved()
        {
            if (base.Stroke != null)
            {
                CamOperation operation = ToolLibrary.Instance.FindByName(base.Stroke.GetToolName());
                if (this.cutter != operation)
                {
                    this.cutter = (MillTool)operation;
                    if (this.cutter == null)
                    {
                        return;
                    }
                    double quarterDiameter = this.cutter.Diameter * 0.25;
                    // depthScale is a quarter of the diameter, and isDirty is set only when it
                    // changed: diameter 8 gives 2, so isDirty is false if depthScale already was
                    // 2.
                    this.isDirty = (quarterDiameter != this.depthScale);
                    this.depthScale = quarterDiameter;
                    // flipped is cleared for round corners with Thickness set or chamfer corners
                    // without it; every other combination keeps its value.
                    if (this.cutter.Corner == JoinStyle.Round)
                    {
                        if (((CamOperation)this.cutter).Thickness)
                        {
                            this.flipped = false;
                        }
                    }
                    else
                    {
                        if (this.cutter.Corner == JoinStyle.Chamfer)
                        {
                            if (!((CamOperation)this.cutter).Thickness)
                            {
                                this.flipped = false;
                            }
                        }
                    }
                }
            }
        }
    }
}
