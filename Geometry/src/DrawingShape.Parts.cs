/*
 * Manages a drawing shape built from a set of Shape2 sections. ApplyHandles and AddPart collect
 * the sections and merge their edge batches into Outline2 through BuildSegments, and they choose
 * Relief mode when any section has edges, Contour mode otherwise. Each section and its renderer
 * group are subscribed for change events, and the group handlers drop affected sections, rebuild
 * Outline2 from the rest and ask the stroke to delete the shape once none remain. UpdateExtents
 * derives Bounds3, origin and size from the outline batches, while OnBoundsChanged applies bounds
 * supplied from outside. ProcessEdges either consumes pending frameTimestamps cheaply or clears
 * the outputs and regenerates them under a lock, logging the elapsed time.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Media.Animation;
using TORVITRO;
using TORVITRO.Cam;

namespace Geometry
{
    public partial class DrawingShape : SketchElement
    {
        #region Public Methods

        /// <summary>
        /// Forgets every tracked renderer group first, so handlers are rebuilt only for sections
        /// held after this call; isSuspended starts false and any part with edges sets it, choosing
        /// Relief over Contour.
        /// </summary>
        public override void ApplyHandles(List<Shape2> parts)
        {
            this.DetachGroupHandlers();
            isSuspended = false;
            foreach (Shape2 part in parts)
            {
                this.AddPart(part);
                // Checked here as well because AddPart returns early for a section it already
                // holds, which would otherwise leave the flag false for that section.
                if (part.GetEdges().Count > 0)
                {
                    isSuspended = true;
                }
            }
            this.AttachPartHandlers();
            if (isSuspended)
            {
                currentMode = EngraveMode.Relief;
            }
            else
            {
                currentMode = EngraveMode.Contour;
            }
            IsSelected = true;
        }

        /// <summary>
        /// Duplicate sections are ignored; a new one has its edge batches merged into Outline2,
        /// which also recomputes extents. Handlers are not attached here; ApplyHandles attaches
        /// them afterwards.
        /// </summary>
        public void AddPart(Shape2 part)
        {
            if (this.Sections.Contains(part))
            {
                return;
            }
            this.Sections.Add(part);
            this.BuildSegments(part.GetEdges());
            if (part.GetEdges().Count > 0)
            {
                isSuspended = true;
            }
        }

        #endregion

        /// <summary>
        /// Runs over every held section, not only the ones just added; AttachHandlers skips groups
        /// it already tracks and keeps a single OnPartChanged subscription per part.
        /// </summary>
        private void AttachPartHandlers()
        {
            foreach (Shape2 part in this.Sections)
            {
                this.AttachHandlers(part);
            }
        }

        private void DetachGroupHandlers()
        {
            foreach (ElementGroup group in lights)
            {
                group.RemoveModifiedHandler(new ChangeHandler(OnGroupModified));
                group.RemoveMovedHandler(new ChangeHandler(OnGroupMoved));
                group.RemoveResizedHandler(new ChangeHandler(OnGroupResized));
            }
            lights.Clear();
        }

        /// <summary>
        /// A renderer group already in lights is skipped, so a group shared by several sections is
        /// subscribed once; lights is the list DetachGroupHandlers later unsubscribes and empties.
        /// </summary>
        private void AttachHandlers(Shape2 part)
        {
            part.RemoveChanged(new EventHandler(OnPartChanged));
            part.AddChanged(new EventHandler(OnPartChanged));
            if (part == null)
            {
                return;
            }
            if (part.Renderer() == null)
            {
                return;
            }
            if (lights.Contains(part.Renderer()))
            {
                return;
            }
            ElementGroup group = part.Renderer();
            lights.Add(group);
            group.AddModifiedHandler(new ChangeHandler(OnGroupModified));
            group.AddMovedHandler(new ChangeHandler(OnGroupMoved));
            group.AddResizedHandler(new ChangeHandler(OnGroupResized));
        }

        /// <summary>
        /// Acts only when the target is one of this shape's sections. Outline2 is rebuilt from
        /// scratch from the remaining sections because BuildSegments only appends and would
        /// otherwise keep the removed section's batches.
        /// </summary>
        private void OnGroupModified(object sender, EntityEventArgs e)
        {
            if (!this.Sections.Contains(e.Target()))
            {
                return;
            }
            e.Target().RemoveChanged(new EventHandler(OnPartChanged));
            this.Sections.Remove(e.Target());
            Outline2.Clear();
            foreach (Shape2 part in this.Sections)
            {
                this.BuildSegments(part.GetEdges());
            }
            // Once the last section is gone, the shape hands itself to DeleteElement on its stroke.
            if (this.Sections.Count == 0)
            {
                base.Stroke2().DeleteElement(this);
            }
            this.UpdateGeometry();
        }

        /// <summary>
        /// Moving any held section deletes the whole shape from its stroke instead of rebuilding;
        /// Sections and subscriptions are left untouched here.
        /// </summary>
        private void OnGroupMoved(object sender, EntityEventArgs e)
        {
            if (e.Target() == null)
            {
                return;
            }
            if (!this.Sections.Contains(e.Target()))
            {
                return;
            }
            base.Stroke2().DeleteElement(this);
        }

        /// <summary>
        /// Batch form of OnGroupModified, with a rebuild only if at least one listed entity
        /// belonged to this shape. Example: with sections A and B, an event listing A and C removes
        /// A, rebuilds from B alone and keeps the shape.
        /// </summary>
        private void OnGroupResized(object sender, EntityEventArgs e)
        {
            if (e.Entities() == null)
            {
                return;
            }
            bool removed = false;
            foreach (Shape2 part in e.Entities())
            {
                if (this.Sections.Contains(part))
                {
                    part.RemoveChanged(new EventHandler(OnPartChanged));
                    this.Sections.Remove(part);
                    removed = true;
                }
            }
            if (removed)
            {
                Outline2.Clear();
                foreach (Shape2 remaining in this.Sections)
                {
                    this.BuildSegments(remaining.GetEdges());
                }
                if (this.Sections.Count == 0)
                {
                    base.Stroke2().DeleteElement(this);
                }
                this.UpdateGeometry();
            }
        }

        private void OnPartChanged(object sender, EventArgs e)
        {
            this.UpdateGeometry();
        }

        /// <summary>
        /// Only for a visible, dirty shape. Each VoxelGrid layer is placed at the running sum of
        /// earlier GetSizeZ values, so sizes 2 and 3 give Z offsets 0 and 2. Lighting is off while
        /// every segment slot is set to line-strip topology, then restored to its previous state.
        /// </summary>
        public override void OnEditBegin()
        {
            if (IsVisible)
            {
                if (IsDirty)
                {
                    double offset = 0.0;
                    foreach (VoxelGrid grid in Layers)
                    {
                        grid.UpdateView(0.0, 0.0, offset);
                        offset += grid.GetSizeZ();
                    }
                    bool enabled = Material.GetViewport().GetLighting();
                    Material.GetViewport().SetLighting(false);
                    foreach (BufferSlot slot in Segments)
                    {
                        Material.SetSlotTopology(slot, Material.GetViewport().LineStripPrimitiveType());
                    }
                    Material.GetViewport().SetLighting(enabled);
                }
            }
        }

        /// <summary>
        /// Creates Outline2 on first use and appends only batches it does not already hold. Even
        /// with an empty input, extents are recomputed and the shape is marked changed; passing
        /// true lets UpdateExtents move origin and size unless loading.
        /// </summary>
        public void BuildSegments(List<RenderBatch> batches)
        {
            if (Outline2 == null)
            {
                Outline2 = new List<RenderBatch>();
            }
            foreach (RenderBatch batch in batches)
            {
                if (!Outline2.Contains(batch))
                {
                    Outline2.Add(batch);
                }
            }
            this.UpdateExtents(true);
            HasChanged = true;
        }

        /// <summary>
        /// Each incoming component is applied only when positive, so zero or negative values keep
        /// the current origin or size. SizeZ goes to OffsetY. The flags are set and Rebuild2 runs
        /// no matter how many components were taken.
        /// </summary>
        public override void OnBoundsChanged(Rect3D bounds)
        {
            if (BoundsMath.SelectRectComponent(ref bounds, 324, 380) > 0.0)
            {
                ElementGroup.SetPointX(ref origin, SmoothingFilter.ReadRectX(ref bounds, 775, 826), 895, 838);
            }
            if (BoundsMath.SelectRectComponent(ref bounds, 72, 113) > 0.0)
            {
                StateTracker.SetY(ref origin, BoundsMath.SelectRectComponent(ref bounds, 281, 302), 547, 625);
            }
            if (StateChangedEventArgs.GetDepth(ref bounds, 552, 570) > 0.0)
            {
                ItemListView.SetDepth(ref origin, MeshBuilder.GetDepth(ref bounds, 967, 945), 514, 562);
            }
            if (BoundsMath.SelectRectComponent(ref bounds, 492, 468) > 0.0)
            {
                Width = bounds.SizeX;
            }
            if (bounds.SizeY > 0.0)
            {
                Height = bounds.SizeY;
            }
            if (bounds.SizeZ > 0.0)
            {
                OffsetY = bounds.SizeZ;
            }
            hasScaleChanged = true;
            HasChanged = true;
            Rebuild2();
        }

        protected override void OnInitialize()
        {
            Outer.Refresh();
        }

        /// <summary>
        /// Settings are reread when not loading, or during loading while lightIntensity is still
        /// zero. The fallback is 0.1 for millimetre documents and 0.004 otherwise, and anchor is
        /// reset to Center only in that same case.
        /// </summary>
        protected override void RefreshState()
        {
            OnRemoved();
            if (!IsLoading || lightIntensity == 0.0)
            {
                if (Stroke.GetDrillDocument().GetLengthUnit() == GraphicsUnit.Millimeter)
                {
                    lightIntensity = FontFactory.Api.GetDoubleSetting(StringDecoder.DecodeString2(673209546), 0.1);
                }
                else
                {
                    lightIntensity = FontFactory.Api.GetDoubleSetting(StringDecoder.DecodeString5(1122166548), 0.004);
                }
                anchor = AlignMode.Center;
            }
            base.RefreshState();
        }

        /// <summary>
        /// Edge processing runs only in Contour mode, while bounds are updated in both modes.
        /// </summary>
        public override void UpdateLinks()
        {
            if (currentMode == EngraveMode.Contour)
            {
                ProcessEdges();
            }
            UpdateBounds();
        }

        /// <summary>
        /// When frameTimestamps is set, the call only consumes it: it clears it and the scale flag,
        /// rebuilds segments in Contour mode, updates bounds and skips the full regeneration below.
        /// </summary>
        protected override void ProcessEdges()
        {
            if (frameTimestamps != null)
            {
                frameTimestamps = null;
                hasScaleChanged = false;
                if (currentMode == EngraveMode.Contour)
                {
                    BuildSegments();
                }
                UpdateBounds();
                return;
            }
            Logger.WriteLog(new object[]
            {
                SyntaxColorizer.JoinThree(StringDecoder.DecryptString(65597279), Label, StringDecoder.DecodeString2(673209541), 132, 152)
            });
            DateTime start = RectangleShape.CurrentTime(116, 47);
            Stroke.GetWorkspace().ShowTaskLabel(Label);
            // Blocks here until isLocked becomes false, before any output is cleared.
            while (isLocked)
            {
                Initializer.Ⴈ();
            }
            Outer.ClearAll();
            Inner.ClearAll();
            if (Stroke != null)
            {
                Stroke.GetWorkspace().AnimateRefresh();
            }
            // ComputeOffset runs on every pass, but rebuilding and ComputeMinDistance run only
            // when IsDirty. In Relief mode nothing is generated unless Outline2 has batches and
            // Options is set, and with no layers the code falls back to UpdateGeometry.
            lock (this)
            {
                ComputeOffset();
                if (IsDirty)
                {
                    if (currentMode == EngraveMode.Contour)
                    {
                        Rebuild();
                    }
                    else
                    {
                        if (Outline2 != null && Outline2.Count > 0)
                        {
                            if (Options != null)
                            {
                                if (Layers.Count == 0)
                                {
                                    UpdateGeometry();
                                }
                                else
                                {
                                    // Only Ball and Triangle (conical) tools take the toolpath branch; every
                                    // other MillType falls through to GenerateContours.
                                    if (Options.get_Style() == MillType.Ball || Options.get_Style() == MillType.Triangle)
                                    {
                                        GenerateToolpaths();
                                    }
                                    else
                                    {
                                        GenerateContours();
                                    }
                                }
                            }
                        }
                    }
                    ComputeMinDistance();
                }
            }
            // The time from start to now is logged as hours, minutes, seconds and milliseconds,
            // and then the task shown by ShowTaskLabel is finished.
            TimeSpan elapsed = TimeMath.Elapsed(RectangleShape.CurrentTime(152, 195), start, 201, 241);
            Logger.WriteLog(new object[]
            {
                string.Concat(new object[]
                {
                    StringDecoder.Decode(1825513520),
                    Document3.GetTimeSpanHours(ref elapsed, 620, 600),
                    StringDecoder.DecodeString5(1122166645),
                    PanelExtensions.GetMinutes(ref elapsed, 987, 956),
                    StringDecoder.Decode(1825513679),
                    elapsed.Seconds,
                    StringDecoder.DecodeString5(1122166645),
                    elapsed.Milliseconds
                })
            });
            Stroke.GetWorkspace().FinishTask();
        }

        /// <summary>
        /// Returns at once when Outline2 is null or empty, which also skips Rebuild2. Otherwise
        /// Bounds3 starts from the first batch's bounds and each later batch is merged in through
        /// UnionInto. With resetOrigin and not loading, origin becomes the minimum corner, Width,
        /// Height and OffsetY take the sizes, and Thickness takes the Z minimum.
        /// </summary>
        private void UpdateExtents(bool resetOrigin)
        {
            if (Outline2 == null || Outline2.Count <= 0)
            {
                return;
            }
            Bounds3 = Outline2[0].ComputeBounds();
            for (int index = 1; index < Outline2.Count; index++)
            {
                TrueTypeInterop.UnionInto(ref Bounds3, Outline2[index].ComputeBounds(), 811, 864);
            }
            if (resetOrigin && !IsLoading)
            {
                origin = new Point3D(Bounds3.X, Bounds3.Y, Bounds3.Z);
                Width = Bounds3.SizeX;
                Height = Bounds3.SizeY;
                OffsetY = Bounds3.SizeZ;
                Thickness = Bounds3.Z;
            }
            Rebuild2();
        }
    }
}
