/*
 * Applies typed numeric input and mode commands to the canvas's editing state. UpdateGeometry and
 * UpdateSegments take a value and either store it in the property that matches CurrentViewMode, or
 * pass it to whichever drawing helper ArmTrigger currently refers to. When that helper reports
 * IsDone, both methods query its segments into the active group, keep the last one as
 * SecondaryNode, reset the helper and call RequestClear. HandleStateChange runs the pending
 * operation for the current mode through DataSource or ActiveTool, then either shows the resulting
 * points in WireframeLayer or falls back to another action. The Begin and Switch methods each
 * clear the tool's selection before setting CurrentViewMode and calling RequestEdit, so a mode
 * change does not carry the old selection into the new mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class SelectionCanvas : StyledTextControl, IEditable
    {
        private void OnSourceChanged2(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Passes the same EditRequestArgs instance straight on, so OnActionRequested sees exactly
        /// what the raiser sent.
        /// </summary>
        private void OnRequestRaised(object sender, EditRequestArgs e)
        {
            this.OnActionRequested(e);
        }

        /// <summary>
        /// Works in two stages. First, CurrentViewMode picks which canvas property the value
        /// updates. Then, if a helper is armed, the value drives that helper, and most helpers act
        /// only when commit is true. A mode with no case here leaves every property unchanged but
        /// still reaches the ArmTrigger stage.
        /// </summary>
        public void UpdateGeometry(object value, bool commit = false)
        {
            switch (this.CurrentViewMode)
            {
                case ViewState.Width:
                    double strokeWidth = ValueConverter2.ToDouble(value, this.StrokeWidth);
                    // Only positive results are stored. For example, 1.5 becomes the new
                    // StrokeWidth, while 0 or -2 leaves the old width in place. The opacity,
                    // padding, margin and offset cases below use the same rule.
                    if (strokeWidth > 0.0)
                    {
                        this.StrokeWidth = strokeWidth;
                    }
                    break;
                case ViewState.Opacity:
                    double opacity = ValueConverter2.ToDouble(value, this.Opacity);
                    if (opacity > 0.0)
                    {
                        this.Opacity = opacity;
                    }
                    break;
                // Both padding modes write the single Padding property, so inner and outer input
                // cannot hold different values.
                case ViewState.InnerPadding:
                case ViewState.OuterPadding:
                    double padding = ValueConverter2.ToDouble(value, this.Padding);
                    if (padding > 0.0)
                    {
                        this.Padding = padding;
                    }
                    break;
                case ViewState.Margin:
                    double margin = ValueConverter2.ToDouble(value, this.Margin);
                    if (margin > 0.0)
                    {
                        this.Margin = margin;
                    }
                    break;
                case ViewState.Offset:
                    double offset = ValueConverter2.ToDouble(value, this.Offset);
                    if (offset > 0.0)
                    {
                        this.Offset = offset;
                    }
                    break;
                case ViewState.Spacing:
                    // Unlike the cases above, there is no positivity check here, so zero or a
                    // negative column spacing is accepted as given.
                    this.ColumnSpacing = ValueConverter2.ToDouble(value, this.ColumnSpacing);
                    break;
                case ViewState.Angle:
                    // Angle input has effect only on commit. Live, uncommitted values fall through
                    // this case untouched.
                    if (commit)
                    {
                        // The stored angle is 360 minus the normalized input. For example, a
                        // normalized 90 gives 270, and a normalized -30 gives 390, which the loop
                        // then reduces to 30. The loop only pulls values down from above 360.
                        this.Zoom.Angle = 360.0 - DrillToolpath2.NormalizeValue(ValueConverter2.ToDouble(value, 0.0), 45, 48);
                        while (this.Zoom.Angle > 360.0)
                        {
                            this.Zoom.Angle = this.Zoom.Angle - 360.0;
                        }
                        // When the selection is ready, the new angle is committed to clones of the
                        // selected shapes, and those clones are then re-layered.
                        if (this.Selection.IsReady)
                        {
                            Diagnostics2.BeginTrace();
                            Diagnostics2.BeginTiming();
                            List<DrawingItem> list = this.Selection.CloneShapes();
                            foreach (DrawingItem item in list)
                            {
                                // A clone whose Tag is a ShapeGroup2 goes back to that group. Any
                                // other clone goes to the tool's current active group.
                                if (item.Tag is ShapeGroup2)
                                {
                                    item.Layer = (ShapeGroup2)item.Tag;
                                }
                                else
                                {
                                    item.Layer = this.ActiveTool.GetActiveGroup();
                                }
                            }
                            // The selection is detached before the tool's selection is cleared.
                            // Both steps sit inside the timing and trace pairs, which close in
                            // reverse order of opening.
                            this.Selection.Attach(null);
                            this.ActiveTool.ClearSelection();
                            Diagnostics2.EndTiming();
                            Diagnostics2.EndTrace();
                            // IsSnapped decides between ClearState and ReportSecondFault. Both
                            // flags are then reset in every case, so the next commit starts from
                            // false.
                            if (this.IsSnapped)
                            {
                                this.ClearState();
                            }
                            else
                            {
                                this.ReportSecondFault();
                            }
                            this.IsSnapped = false;
                            this.IsLocked = false;
                        }
                    }
                    break;
            }
            // With no armed helper, only the property update above applies.
            if (this.ArmTrigger == null)
            {
                return;
            }
            if (this.ArmTrigger == this.TickerLabel && commit)
            {
                // For the ticker helper, the committed value is a distance. A new point is placed
                // that far from the first point, in the direction of CameraTarget.
                double distance = DrillToolpath2.NormalizeValue(ValueConverter2.ToDouble(value, 0.0), 1004, 1009);
                Point3D target = VectorMath.PointAlong(this.ArmTrigger.Points[0], VectorMath.DirectionTo(this.ArmTrigger.Points[0], this.CameraTarget), distance);
                this.ArmTrigger.AddPoint(target, this.RootNode);
            }
            if (this.ArmTrigger == this.Annotations && commit)
            {
                double length = DrillToolpath2.NormalizeValue(ValueConverter2.ToDouble(value, 0.0), 131, 158);
                // The spline state is saved and forced to Fixed while the segment length is set to
                // half the value (an input of 10 gives 5). The points are then cut back to the
                // first one and re-added. The saved state is restored only after AddPoint, so the
                // rebuild happens under Fixed.
                SplineKind state = this.Annotations.GetState();
                this.Annotations.SetState(SplineKind.Fixed);
                this.Annotations.SetSegmentLength(length / 2.0);
                Point3D first = this.ArmTrigger.Points[0];
                this.ArmTrigger.Points.Clear();
                this.ArmTrigger.AddPoint(first, this.RootNode);
                this.Annotations.SetState(state);
            }
            if (this.ArmTrigger == this.Gauge && commit)
            {
                double radius = DrillToolpath2.NormalizeValue(ValueConverter2.ToDouble(value, 0.0), 919, 906);
                // The same save, force and restore pattern applies here. Point 1 is copied before
                // the radius changes, then removed and added back through AddPoint, so it is
                // processed again with the new radius. The gauge is assumed to hold at least two
                // points.
                HatchStyle gaugeState = this.Gauge.State;
                this.Gauge.State = HatchStyle.Fixed;
                Point3D second = this.Gauge.Points[1];
                this.Gauge.Radius = radius;
                this.Gauge.Points.RemoveAt(1);
                this.ArmTrigger.AddPoint(second, this.RootNode);
                this.Gauge.State = gaugeState;
            }
            // There is no commit check here, so every value moves the binder's X origin live. The
            // matching Y origin and the completion flag are set in UpdateSegments.
            if (this.ArmTrigger == this.BinderField)
            {
                this.BinderField.SetOriginX(DrillToolpath2.NormalizeValue(ValueConverter2.ToDouble(value, 0.0), 356, 377));
            }
            // The helper keeps collecting input until it reports IsDone.
            if (!this.ArmTrigger.IsDone)
            {
                return;
            }
            this.ActiveTool.Prepare();
            // Enumerable.Last throws on an empty list, so this path expects QuerySegments to
            // return at least one segment.
            List<DrawingItem> segments = this.ArmTrigger.QuerySegments(this.ActiveTool.GetActiveGroup());
            this.SecondaryNode = segments.Last<DrawingItem>();
            // An aborted helper with other than one point restarts from its last point. The
            // viewport origin moves to that point's extracted X and Y, and the point is added back
            // unchanged. Any other finished helper is simply reset.
            if (this.ArmTrigger != null && this.ArmTrigger.IsAborted && this.ArmTrigger.Points.Count != 1)
            {
                Point3D last = this.ArmTrigger.Points.LastPoint();
                this.ArmTrigger.Reset();
                this.ViewportOrigin = new Point(CurvePath.ExtractX(ref last, 201, 172), ImageLibrary.GetY(ref last, 726, 641));
                this.ArmTrigger.AddPoint(new Point3D(last.X, last.Y, last.Z), this.RootNode);
            }
            else if (this.ArmTrigger != null)
            {
                this.ArmTrigger.Reset();
            }
            // Called after every finished helper, whichever branch ran above.
            this.RequestClear();
        }

        /// <summary>
        /// Second-axis counterpart of UpdateGeometry. In Offset mode the value sets RowSpacing
        /// (positive values only), and in Spacing mode it sets Tolerance with no range check. The
        /// finishing block matches UpdateGeometry's.
        /// </summary>
        public void UpdateSegments(object value, bool commit = false)
        {
            if (this.CurrentViewMode == ViewState.Offset)
            {
                double rowSpacing = ValueConverter2.ToDouble(value, this.RowSpacing);
                if (rowSpacing > 0.0)
                {
                    this.RowSpacing = rowSpacing;
                }
            }
            else if (this.CurrentViewMode == ViewState.Spacing)
            {
                this.Tolerance = ValueConverter2.ToDouble(value, this.Tolerance);
            }
            if (this.ArmTrigger == null)
            {
                return;
            }
            if (this.ArmTrigger == this.BinderField)
            {
                // The binder's Y origin follows every value. On commit the helper is marked done,
                // so the finishing block below runs in this same call. This is the only place in
                // these methods that sets IsDone.
                this.BinderField.SetOriginY(DrillToolpath2.NormalizeValue(ValueConverter2.ToDouble(value, 0.0), 563, 558));
                if (commit)
                {
                    this.ArmTrigger.IsDone = true;
                }
            }
            if (!this.ArmTrigger.IsDone)
            {
                return;
            }
            this.ActiveTool.Prepare();
            List<DrawingItem> list = this.ArmTrigger.QuerySegments(this.ActiveTool.GetActiveGroup());
            this.SecondaryNode = list.Last<DrawingItem>();
            if (this.ArmTrigger != null && this.ArmTrigger.IsAborted && this.ArmTrigger.Points.Count != 1)
            {
                Point3D last = this.ArmTrigger.Points.LastPoint();
                this.ArmTrigger.Reset();
                this.ViewportOrigin = new Point(CurvePath.ExtractX(ref last, 866, 775), ImageLibrary.GetY(ref last, 308, 355));
                // Unlike the similar step in UpdateGeometry, the re-added point's X and Y also
                // pass through ExtractX and GetY. Only Z is copied directly.
                this.ArmTrigger.AddPoint(new Point3D(CurvePath.ExtractX(ref last, 76, 41), ImageLibrary.GetY(ref last, 725, 642), last.Z), this.RootNode);
            }
            else if (this.ArmTrigger != null)
            {
                this.ArmTrigger.Reset();
            }
            this.RequestClear();
        }

        /// <summary>
        /// Uses DataSource.GetIsDirty as the collect step that returns the pending points.
        /// </summary>
        public void HandleStateChange()
        {
            this.HandleStateChange(() => this.DataSource.GetIsDirty());
        }

        /// <summary>
        /// The A key (HandleStateChange) and the M key (ExecutePipeline) run the same modes; they
        /// differ only in how the pending operation is committed, which collect does.
        /// </summary>
        private void HandleStateChange(Func<List<Point3D>> collect)
        {
            // list stays null in Select mode, where the result of collect is discarded.
            List<Point3D> list = null;
            // This outer scope encloses the whole switch and is closed after it. Each case opens
            // an inner scope and closes it before any UI update, so the scopes always nest, even
            // when no case matches.
            Diagnostics2.BeginScope();
            switch (this.CurrentViewMode)
            {
                // Select rebuilds the data source from the tool, calls collect only for its side
                // effect, and then re-enters Select mode, which also clears the tool's selection.
                case ViewState.Select:
                    Diagnostics2.BeginScope();
                    this.DataSource.RebuildFrom(this.ActiveTool);
                    collect();
                    Diagnostics2.EndScope();
                    this.SwitchToSelectMode();
                    break;
                // This case and the four after it follow one pattern. A DataSource operation is
                // applied, then collect is called. A non-empty list is shown in WireframeLayer
                // with a localized label. A null or empty result restarts the same mode through
                // its Begin method. For example, three points are drawn, while zero points call
                // BeginInsertion again.
                case ViewState.Insertion:
                    Diagnostics2.BeginScope();
                    this.DataSource.ApplyDrilling(this.ActiveTool);
                    list = collect();
                    Diagnostics2.EndScope();
                    if (list != null && list.Count > 0)
                    {
                        this.WireframeLayer.UpdatePoints(list, true);
                        this.RequestLabel(Localizer.Creator.Localize(StringDecoder.DecodeString6(224053879)));
                    }
                    else
                    {
                        this.BeginInsertion();
                    }
                    break;
                case ViewState.Rotation:
                    Diagnostics2.BeginScope();
                    this.DataSource.ApplyAndEnable(this.ActiveTool);
                    list = collect();
                    Diagnostics2.EndScope();
                    if (list != null && list.Count > 0)
                    {
                        this.WireframeLayer.UpdatePoints(list, true);
                        this.RequestLabel(Localizer.Creator.Localize(StringDecoder.DecodeString(540081733)));
                    }
                    else
                    {
                        this.BeginRotation();
                    }
                    break;
                case ViewState.Scaling:
                    Diagnostics2.BeginScope();
                    this.DataSource.ApplyAndDisable(this.ActiveTool);
                    list = collect();
                    Diagnostics2.EndScope();
                    if (list != null && list.Count > 0)
                    {
                        this.WireframeLayer.UpdatePoints(list, true);
                        this.RequestLabel(Localizer.Creator.Localize(StringDecoder.DecodeString4(1467999110)));
                    }
                    else
                    {
                        this.BeginScaling();
                    }
                    break;
                case ViewState.Translation:
                    Diagnostics2.BeginScope();
                    this.DataSource.ApplyMilling(this.ActiveTool);
                    list = collect();
                    Diagnostics2.EndScope();
                    if (list != null && list.Count > 0)
                    {
                        this.WireframeLayer.UpdatePoints(list, true);
                        this.RequestLabel(Localizer.Creator.Localize(StringDecoder.DecodeString5(1434660805)));
                    }
                    else
                    {
                        this.BeginTranslation();
                    }
                    break;
                case ViewState.Extrusion:
                    Diagnostics2.BeginScope();
                    this.DataSource.ApplyPeck(this.ActiveTool);
                    list = collect();
                    Diagnostics2.EndScope();
                    if (list != null && list.Count > 0)
                    {
                        this.WireframeLayer.UpdatePoints(list, true);
                        this.RequestLabel(Localizer.Creator.Localize(StringDecoder.DecodeString2(1906432797)));
                    }
                    else
                    {
                        this.BeginExtrusion();
                    }
                    break;
                case ViewState.Deletion:
                    Diagnostics2.BeginScope();
                    this.DataSource.ApplyPart(this.ActiveTool);
                    list = collect();
                    Diagnostics2.EndScope();
                    if (list != null && list.Count > 0)
                    {
                        this.WireframeLayer.UpdatePoints(list, true);
                        this.RequestLabel(Localizer.Creator.Localize(StringDecoder.DecryptString2(687115422)));
                    }
                    else
                    {
                        this.BeginDeletion();
                    }
                    break;
                // Load, Save and Export take their points from the tool's dialog and
                // BuildPointList, so collect is never consulted here. An empty or null result
                // shows an error instead of restarting the mode.
                case ViewState.Load:
                    Diagnostics2.BeginScope();
                    this.ActiveTool.OpenPrimaryDialog();
                    list = this.ActiveTool.BuildPointList();
                    Diagnostics2.EndScope();
                    if (list != null && list.Count > 0)
                    {
                        this.WireframeLayer.UpdatePoints(list, true);
                        this.RequestLabel(Localizer.Creator.Localize(StringDecoder.DecryptString2(687115422)));
                    }
                    else
                    {
                        this.ShowLoadError();
                    }
                    break;
                case ViewState.Save:
                    Diagnostics2.BeginScope();
                    this.ActiveTool.OpenSecondaryDialog();
                    list = this.ActiveTool.BuildPointList();
                    Diagnostics2.EndScope();
                    if (list != null && list.Count > 0)
                    {
                        this.WireframeLayer.UpdatePoints(list, true);
                        this.RequestLabel(Localizer.Creator.Localize(StringDecoder.DecodeString6(224053879)));
                    }
                    else
                    {
                        this.ShowSaveError();
                    }
                    break;
                case ViewState.Export:
                    Diagnostics2.BeginScope();
                    this.ActiveTool.OpenTertiaryDialog();
                    list = this.ActiveTool.BuildPointList();
                    Diagnostics2.EndScope();
                    if (list != null && list.Count > 0)
                    {
                        this.WireframeLayer.UpdatePoints(list, true);
                        this.RequestLabel(Localizer.Creator.Localize(StringDecoder.Decrypt(957506545)));
                    }
                    else
                    {
                        this.ShowExportError();
                    }
                    break;
            }
            Diagnostics2.EndScope();
        }

        /// <summary>
        /// Select and the Begin methods pass the flags (false, false, true, true). SwitchToIdleMode
        /// and BeginEditing pass all four as false.
        /// </summary>
        public void SwitchToSelectMode()
        {
            this.ActiveTool.ClearSelection();
            this.CurrentViewMode = ViewState.Select;
            this.RequestEdit(StringDecoder.Decrypt(957506544), false, false, true, true);
        }

        public void SwitchToIdleMode()
        {
            this.ActiveTool.ClearSelection();
            this.CurrentViewMode = ViewState.Idle;
            this.RequestEdit(StringDecoder.DecryptString2(687115409), false, false, false, false);
        }

        public void BeginRotation()
        {
            this.ActiveTool.ClearSelection();
            this.CurrentViewMode = ViewState.Rotation;
            this.RequestEdit(StringDecoder.ResolveString(1017064744), false, false, true, true);
        }

        public void BeginScaling()
        {
            this.ActiveTool.ClearSelection();
            this.CurrentViewMode = ViewState.Scaling;
            this.RequestEdit(StringDecoder.DecryptString(1890623838), false, false, true, true);
        }

        public void BeginTranslation()
        {
            this.ActiveTool.ClearSelection();
            this.CurrentViewMode = ViewState.Translation;
            this.RequestEdit(StringDecoder.DecodeString2(1906432770), false, false, true, true);
        }

        public void BeginExtrusion()
        {
            this.ActiveTool.ClearSelection();
            this.CurrentViewMode = ViewState.Extrusion;
            this.RequestEdit(StringDecoder.DecodeString5(1434660804), false, false, true, true);
        }

        public void BeginEditing()
        {
            this.ActiveTool.ClearSelection();
            this.CurrentViewMode = ViewState.Editing;
            this.RequestEdit(StringDecoder.DecodeString5(1434660806), false, false, false, false);
        }

        public void BeginInsertion()
        {
            this.ActiveTool.ClearSelection();
            this.CurrentViewMode = ViewState.Insertion;
            this.RequestEdit(StringDecoder.DecodeString(540081731), false, false, true, true);
        }

        public void BeginDeletion()
        {
            this.ActiveTool.ClearSelection();
            this.CurrentViewMode = ViewState.Deletion;
            this.RequestEdit(StringDecoder.DecodeString6(224053878), false, false, true, true);
        }

        /// <summary>
        /// Changes only the mode. It neither clears the selection nor calls RequestEdit, unlike the
        /// other mode setters.
        /// </summary>
        public void MarkComplete()
        {
            this.CurrentViewMode = ViewState.Complete;
        }

        /// <summary>
        /// Acts only when exactly one item is selected and its Transform is Chain. That item is
        /// cast to ChainSegment and detached from its parent, and then ClearState runs. Any other
        /// selection is left alone.
        /// </summary>
        public void CommitSelection()
        {
            if (this.ActiveTool.GetSelectedDrawingItems().Count == 1)
            {
                if (this.ActiveTool.GetSelectedDrawingItems()[0].Transform == ElementKind.Chain)
                {
                    (this.ActiveTool.GetSelectedDrawingItems()[0] as ChainSegment).SetParent(null);
                    this.ClearState();
                }
            }
        }

        /// <summary>
        /// Thin wrapper that hands control to the tool's root-group rebuild.
        /// </summary>
        public void ResetSelector()
        {
            this.ActiveTool.BuildRootGroup();
        }

        /// <summary>
        /// The result of GetMergedChains is discarded, so this is called only for its effect on the
        /// tool.
        /// </summary>
        public void FinishSelector()
        {
            this.ActiveTool.GetMergedChains();
        }

        /// <summary>
        /// PauseUpdates and ResumeUpdates only toggle IsFocused. Whatever honours that flag lives
        /// outside these methods.
        /// </summary>
        public void PauseUpdates()
        {
            this.IsFocused = false;
        }

        public void ResumeUpdates()
        {
            this.IsFocused = true;
        }
    }
}
