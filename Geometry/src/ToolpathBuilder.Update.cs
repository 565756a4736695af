/*
 * Keeps a toolpath element's cut batches, placement box and tool-derived values in step, and
 * regenerates its paths and layer display when they change. BuildSegment and OnBoundsChanged
 * change the input and mark the element dirty. UpdateBounds re-applies offsets and colours under a
 * lock on the instance, while raising isLocked. ProcessEdges waits for isLocked to clear, takes
 * the same lock and picks a path builder from the mode, the tool style and the engrave method.
 * OnRemoved re-reads the stroke's current tool before RefreshState sets speeds, so Depth3 and
 * IsClosed2 follow the active cutter.
 */
namespace Geometry
{
    using TORVITRO;
    using TORVITRO.Cam;
    using System;
    using System.Collections.Generic;
    using System.Windows.Media.Media3D;

    public partial class ToolpathBuilder : SketchElement
    {
        /// <summary>
        /// Adds each batch that Contains does not already find in Cuts2, so passing the same batch
        /// twice keeps one entry; a null list throws when it is enumerated. Bounds are then
        /// recomputed with the origin update allowed, and the element is flagged dirty for the next
        /// rebuild.
        /// </summary>
        public void BuildSegment(List<RenderBatch> batches)
        {
            if (this.Cuts2 == null)
            {
                this.Cuts2 = new List<RenderBatch>();
            }
            using (List<RenderBatch>.Enumerator enumerator = batches.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    RenderBatch item = enumerator.Current;
                    if (!this.Cuts2.Contains(item))
                    {
                        this.Cuts2.Add(item);
                    }
                }
            }
            this.ComputeBounds(true);
            this.isDirty = true;
        }

        public override void OnBoundsChanged(Rect3D rect)
        {
            // Each value is copied only when the matching rect entry is positive, so a rect with
            // zero or negative entries leaves the current origin and sizes as they are.
            if (BoundsMath.SelectRectComponent(ref rect, 321, 377) > 0.0)
            {
                ElementGroup.SetPointX(ref this.origin, SmoothingFilter.ReadRectX(ref rect, 520, 565), 577, 632);
            }
            if (BoundsMath.SelectRectComponent(ref rect, 885, 844) > 0.0)
            {
                StateTracker.SetY(ref this.origin, BoundsMath.SelectRectComponent(ref rect, 906, 957), 843, 793);
            }
            if (StateChangedEventArgs.GetDepth(ref rect, 217, 203) > 0.0)
            {
                ItemListView.SetDepth(ref this.origin, MeshBuilder.GetDepth(ref rect, 322, 308), 869, 853);
            }
            if (BoundsMath.SelectRectComponent(ref rect, 768, 824) > 0.0)
            {
                this.Width = rect.SizeX;
            }
            if (rect.SizeY > 0.0)
            {
                this.Height = rect.SizeY;
            }
            if (rect.SizeZ > 0.0)
            {
                this.Pitch = rect.SizeZ;
            }
            // Both flags are raised before Rebuild so that the rebuild and later update passes see
            // that the placement changed.
            this.boundsChanged = true;
            this.isDirty = true;
            this.Rebuild();
        }

        protected override void OnInitialize()
        {
            this.offsetter.Refresh();
        }

        protected override void RefreshState()
        {
            this.OnRemoved();
            base.RefreshState();
            // Speed is reset unless a load is in progress and a speed is already stored; a loaded
            // value of zero is still replaced.
            if (!this.IsLoading || this.Speed == 0.0)
            {
                // The fallback is 0.1 for millimetre documents and 0.004 otherwise, and it applies
                // when the setting returns none.
                if (this.Stroke.GetDrillDocument().GetLengthUnit() == GraphicsUnit.Millimeter)
                {
                    this.Speed = FontFactory.Api.GetDoubleSetting(StringDecoder.DecodeString3(1419167435), 0.1);
                }
                else
                {
                    this.Speed = FontFactory.Api.GetDoubleSetting(StringDecoder.DecodeString2(673209396), 0.004);
                }
                this.Corner = AlignMode.None;
            }
        }

        public override void UpdateLinks()
        {
            // In the ႨႷ mode, link updates run the full path regeneration before the display
            // refresh; other modes only refresh.
            if (this.mode == EngraveMode.ႨႷ)
            {
                this.ProcessEdges();
            }
            this.UpdateBounds();
        }

        protected override void ProcessEdges()
        {
            // A pending Offsets value takes a short path: it is dropped, boundsChanged is reset
            // and the display is updated, without timing, locking or any builder.
            if (this.Offsets != null)
            {
                this.Offsets = null;
                this.boundsChanged = false;
                if (this.mode == EngraveMode.ႨႷ)
                {
                    this.EmitStepPasses();
                }
                this.UpdateBounds();
                return;
            }
            Logger.WriteLog(new object[] { SyntaxColorizer.JoinThree(StringDecoder.ResolveString2(2082973764), this.Label, StringDecoder.DecodeString5(1122166753), 206, 210) });
            DateTime now = RectangleShape.CurrentTime(344, 259);
            this.Stroke.GetWorkspace().ShowTaskLabel(this.Label);
            // UpdateBounds holds isLocked true for the whole of its locked section, so this loop
            // repeats until that pass has finished.
            while (this.isLocked)
            {
                Initializer.Ⴈ();
            }
            this.offsetter.ClearAll();
            if (this.Stroke != null)
            {
                this.Stroke.GetWorkspace().AnimateRefresh();
            }
            // Locks on the same object as UpdateBounds, so offsets and layers are not rebuilt
            // while a display update is running.
            lock (this)
            {
                this.ComputeOffsets();
                if (this.IsDirty)
                {
                    if (this.mode == EngraveMode.ႨႷ)
                    {
                        this.BuildPaths2();
                    }
                    else if (this.Cuts2.Count > 0 && this.currentTool != null)
                    {
                        // With cuts and a tool but no layers yet, only the layers are built on
                        // this pass; path building waits for a pass that finds layers.
                        if (this.Layers2.Count == 0)
                        {
                            this.RebuildLayers();
                        }
                        else if (this.currentTool.get_Style() == MillType.Ball || this.currentTool.get_Style() == default(MillType) || this.currentTool.get_Style() == MillType.Triangle || this.currentTool.get_Style() == MillType.Rounded)
                        {
                            // The two engrave-method tests are separate ifs, so a method that
                            // matches neither value builds no paths in this branch.
                            if (this.engraveMethod == Engrave3DMethod.Horizontal)
                            {
                                this.BuildPaths();
                            }
                            if (this.engraveMethod == default(Engrave3DMethod))
                            {
                                this.GeneratePaths();
                            }
                        }
                        else
                        {
                            if (this.engraveMethod == Engrave3DMethod.Horizontal)
                            {
                                this.BuildContours();
                            }
                            if (this.engraveMethod == default(Engrave3DMethod))
                            {
                                this.BuildPaths3();
                            }
                        }
                    }
                    // Runs whenever IsDirty is set, even when no builder ran above.
                    this.ComputeMinDistance();
                }
            }
            // The duration is logged as hours, minutes, seconds and milliseconds, measured from
            // the timestamp taken before the wait loop.
            TimeSpan span = TimeMath.Elapsed(RectangleShape.CurrentTime(668, 711), now, 401, 425);
            Logger.WriteLog(new object[] { string.Concat(new object[] { StringDecoder.ResolveString3(1195819719), Document3.GetTimeSpanHours(ref span, 915, 935), StringDecoder.DecryptString(65597192), PanelExtensions.GetMinutes(ref span, 318, 345), StringDecoder.ResolveString3(1195819718), span.Seconds, StringDecoder.DecryptString(65597192), span.Milliseconds }) });
            this.Stroke.GetWorkspace().FinishTask();
        }

        private void ComputeBounds(bool updateOrigin)
        {
            // With no cuts the stored bounds, origin and sizes keep their old values and Rebuild
            // is skipped.
            if ((this.Cuts2 != null) && (this.Cuts2.Count > 0))
            {
                this.bounds = this.Cuts2[0].ComputeBounds();
                for (int i = 1; i < this.Cuts2.Count; i++)
                {
                    // The first batch's bounds seed the total, and each further batch's bounds are
                    // merged in.
                    TrueTypeInterop.UnionInto(ref this.bounds, this.Cuts2[i].ComputeBounds(), 776, 835);
                }
                // While loading, the stored origin and sizes are kept rather than taken from the
                // cut geometry.
                if (updateOrigin && !this.IsLoading)
                {
                    this.origin = new Point3D(SmoothingFilter.ReadRectX(ref this.bounds, 996, 985), BoundsMath.SelectRectComponent(ref this.bounds, 857, 878), MeshBuilder.GetDepth(ref this.bounds, 231, 145));
                    this.Width = BoundsMath.SelectRectComponent(ref this.bounds, 858, 866);
                    this.Height = this.bounds.SizeY;
                    this.Pitch = this.bounds.SizeZ;
                }
                this.Rebuild();
            }
        }

        private void ComputeOffsets()
        {
            if (this.Cuts2 != null)
            {
                // Sets IsDirty whenever cuts exist, so a ProcessEdges pass that has cuts always
                // reaches its builder selection.
                this.IsDirty = true;
                double z = this.Pitch;
                this.Scale2 = z;
                if (this.currentTool != null)
                {
                    // Offsets are half the tool diameter, signed by side: a 6 mm tool gives 3
                    // outside, -3 inside and 0 on the line. Other alignments leave Tolerance and
                    // Feed unchanged.
                    switch (this.Alignment)
                    {
                        case Alignment.ToolOutside:
                            this.Tolerance = this.currentTool.Diameter / 2.0;
                            this.Feed = this.currentTool.Diameter / 2.0;
                            break;

                        case Alignment.ToolInside:
                            this.Tolerance = -this.currentTool.Diameter / 2.0;
                            this.Feed = -this.currentTool.Diameter / 2.0;
                            break;

                        case Alignment.ToolOnLine:
                            this.Tolerance = 0.0;
                            this.Feed = 0.0;
                            break;
                    }
                }
                using (List<VoxelGrid>.Enumerator enumerator = this.Layers2.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        VoxelGrid grid = enumerator.Current;
                        grid.SetOriginX(CoordinateReader.GetXCoordinate(ref this.origin, 821, 850));
                        grid.SetOriginY(MainWindow.ReadPointY(ref this.origin, 657, 703));
                        grid.SetOriginZ(ArcShape3.ExtractZ(ref this.origin, 24, 121));
                        grid.SetSizeX(this.Width);
                        grid.SetSizeY(this.Height);
                        grid.SetSizeZ(this.Pitch);
                        grid.SetDrawOutline(true);
                        // The outline stays on unless any shape in Layers has layout ႤႭ; the
                        // search stops at the first such shape.
                        using (List<Shape2>.Enumerator enumerator2 = this.Layers.GetEnumerator())
                        {
                            while (enumerator2.MoveNext())
                            {
                                if (enumerator2.Current.Layout() == ShapeKind.ႤႭ)
                                {
                                    grid.SetDrawOutline(false);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        public override void OnRemoved()
        {
            if (this.Stroke == null)
            {
                return;
            }
            CamOperation tool = ToolLibrary.Instance.FindByName(this.Stroke.CurrentToolName());
            // Returns early when the stroke's tool is unchanged, so repeated calls keep Depth3 and
            // boundsChanged as they are.
            if (this.currentTool == tool)
            {
                return;
            }
            // The looked-up operation is cast to MillTool, so a lookup that returns another
            // operation type fails at this cast; a missing tool leaves the values unchanged.
            this.currentTool = (MillTool) tool;
            if (this.currentTool == null)
            {
                return;
            }
            // Depth3 becomes a quarter of the diameter, for example 1.5 for a 6 mm tool, and
            // boundsChanged records whether that value moved.
            double z = this.currentTool.Diameter * 0.25;
            this.boundsChanged = z != this.Depth3;
            this.Depth3 = z;
            // IsClosed2 is only ever cleared here: for round corners when Thickness is set, and
            // for chamfered corners when it is not. Other cases leave it as it was.
            if (this.currentTool.Corner == JoinStyle.Round)
            {
                if (((CamOperation)this.currentTool).Thickness)
                {
                    this.IsClosed2 = false;
                }
            }
            else if (this.currentTool.Corner == JoinStyle.Chamfered && !((CamOperation)this.currentTool).Thickness)
            {
                this.IsClosed2 = false;
            }
        }

        protected override void UpdateBounds()
        {
            // While isBusy is set the whole update is skipped, including the redraw request.
            if (this.isBusy)
            {
                return;
            }
            lock (this)
            {
                this.isLocked = true;
                this.ComputeOffsets();
                if ((this.Cuts2 != null) && (this.Cuts2.Count > 0))
                {
                    // Tint follows the colour of the first cut batch only.
                    this.Tint = this.Cuts2[0].Color();
                }
                using (List<VoxelGrid>.Enumerator enumerator = this.Layers2.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        VoxelGrid grid = enumerator.Current;
                        // Grids whose base colour already matches LastColor are not written to.
                        if (Validator.IsDifferentColor(grid.GetBaseColor(), this.LastColor, 283, 260))
                        {
                            grid.SetBaseColor(this.LastColor);
                        }
                    }
                }
                if (this.isDirty)
                {
                    this.RebuildLayers();
                }
                using (List<BufferSlot>.Enumerator enumerator2 = this.Annotations.GetEnumerator())
                {
                    while (enumerator2.MoveNext())
                    {
                        this.Material.SetSlotColor(enumerator2.Current, this.LastColor);
                    }
                }
                // Clearing isLocked lets a ProcessEdges call waiting in its loop continue to its
                // own lock.
                this.isLocked = false;
            }
            // The redraw is requested after the lock is released.
            this.Material.GetViewport().RequestRedraw();
        }
    }
}
