/*
 * Keeps a branch shape tied to a set of source path nodes and the segments they feed it,
 * rebuilding contours when those sources change. LoadSources resets the canvas subscriptions, adds
 * each node and its input segments, then hooks change events and picks Guided mode if any node has
 * inputs, or Free mode if none do. Canvas events drop nodes, rebuild the segment list from the
 * nodes that remain, and remove the shape from its container once none are left. WriteDiagnostics
 * runs the timed rebuild under a lock, and UpdateGeometry draws the finished contours once per
 * grid cell of the host.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using PririTra.Script;
using TORVITRO;


namespace Geometry
{
    public partial class BranchGenerator : ShapeElement
    {
        /// <summary>
        /// Subscriptions are cleared first so that canvases hooked by an earlier load are not
        /// subscribed twice. The mode is decided only after every node has been added, so one node
        /// with inputs makes the whole shape Guided.
        /// </summary>
        public override void LoadSources(List<PathNode> elements)
        {
            ResetHandles();
            isUpdating = false;
            foreach (PathNode element in elements)
            {
                AddElement(element);
                if (element.GetInputs().Count > 0) isUpdating = true;
            }
            RefreshElements();
            if (isUpdating)
                mode = CutModeKind.Guided;
            else
                mode = CutModeKind.Free;

            this.IsLoaded = true;
        }
        public void AddElement(PathNode element)
        {
            // A node already in Slices is skipped, so its inputs are not merged again and
            // isUpdating stays as it was.
            if (this.Slices.Contains(element)) return;
            this.Slices.Add(element);
            AddSegments(element.GetInputs());
            if (element.GetInputs().Count > 0) isUpdating = true;
        }
        private void RefreshElements()
        {
            foreach (PathNode element in this.Slices)
            {
                WatchElement(element);
            }
        }
        private void ResetHandles()
        {
            // Each of the three handlers must be removed from every tracked canvas before the list
            // is cleared, because WatchElement only subscribes canvases it does not find in
            // frames.
            foreach (Layer3 frame in frames)
            {
                frame.Removed -= new ChangeHandler2(OnElementsChanged);
                frame.Replaced -= new ChangeHandler2(OnElementReplaced);
                frame.Changed -= new ChangeHandler2(OnElementRemoved);
            }

            frames.Clear();
        }
        private void WatchElement(PathNode element)
        {
            // This subscription is made for every node, while the canvas below is hooked only
            // once, even when several nodes share it.
            element.SubscribeChanged(new EventHandler(OnRebuildRequested));

            Layer3 frame = element.GetHostCanvas();
            // A node with no host canvas is still watched for its own changes, but no canvas
            // events reach this shape for it.
            if (frame == null || frames.Contains(frame))
                return;

            frames.Add(frame);
            frame.Removed += new ChangeHandler2(OnElementsChanged);
            frame.Replaced += new ChangeHandler2(OnElementReplaced);
            frame.Changed += new ChangeHandler2(OnElementRemoved);
        }
        private void OnElementsChanged(object sender, ShapeEventArgs e)
        {
            if (!this.Slices.Contains(e.GetShape())) return;

            e.GetShape().UnsubscribeChanged(new EventHandler(OnRebuildRequested));
            this.Slices.Remove(e.GetShape());

            // Segments are rebuilt from the nodes that remain rather than removed one by one,
            // because two nodes can share a segment.
            segments.Clear();

            foreach (PathNode slice in this.Slices)
                AddSegments(slice.GetInputs());

            // Once the last node is gone the shape removes itself from its container, and its
            // contours are still rebuilt afterwards.
            if (this.Slices.Count == 0)
                base.GetContainer().Remove(this);
            BuildContours2();
        }
        private void OnElementReplaced(object sender, ShapeEventArgs e)
        {
            if (e.GetShape() == null) return;
            if (e.GetShape() != null)
            {
                // A replacement only marks the shape as modified when the node belongs to it, and
                // triggers no rebuild here.
                if (this.Slices.Contains(e.GetShape()))
                {
                    IsModified = true;
                }
                return;
            }
        }
        private void OnElementRemoved(object sender, ShapeEventArgs e)
        {
            if (e.GetShapes() == null) return;

            bool removed = false;

            foreach (PathNode shape in e.GetShapes())
            {
                if (this.Slices.Contains(shape))
                {
                    this.Slices.Remove(shape);
                    removed = true;
                }
            }

            // Several nodes can go in one event, but segments are rebuilt and contours redrawn
            // only once, and only if at least one of them belonged here.
            if (removed)
            {
                segments.Clear();
                foreach (PathNode slice in this.Slices)
                    AddSegments(slice.GetInputs());

                if (this.Slices.Count == 0)
                    base.GetContainer().Remove(this);
                BuildContours2();
            }
        }
        private void OnRebuildRequested(object sender, EventArgs e)
        {
            BuildContours2();
        }
        public override void UpdateGeometry()
        {
            bool autoRefresh = false;
            if (IsInitialized && IsDisplayed && Host != null)
            {
                // Auto-refresh is turned off for the drawing loop and its previous value is put
                // back at the end.
                autoRefresh = Renderer.GetMatrixStack().GetAutoRefresh();
                Renderer.GetMatrixStack().SetAutoRefresh(false);
                double offsetX = 0, offsetY = 0;
                for (int column = 0; column < Host.GetColumnCount(); column++)
                {
                    offsetY = 0;
                    for (int row = 0; row < Host.GetRowCount(); row++)
                    {
                        Renderer.GetMatrixStack().Push();
                        Renderer.GetMatrixStack().Translate(offsetX, offsetY, 0.0);
                        Renderer.GetMatrixStack().Apply();
                        foreach (SceneModel panel in Panels)
                        {
                            panel.RefreshRenderState();
                        }
                        foreach (BufferSlice contour in Contours)
                        {
                            Renderer.DrawSlice(contour, Renderer.GetMatrixStack().GetTop());
                        }
                        Renderer.GetMatrixStack().Pop();

                        offsetY += Host.GetRowSpacing();
                        // With zero row and column spacing the offsets stay at 0 after the first
                        // cell, so both loops stop and the contours are drawn once instead of once
                        // per cell.
                        if (offsetX == 0 && offsetY == 0) break;
                    }
                    offsetX += Host.GetColumnSpacing();
                    if (offsetX == 0 && offsetY == 0) break;
                }
                Renderer.GetMatrixStack().SetAutoRefresh(autoRefresh);
            }
        }
        public void AddSegments(List<Layer2> items)
        {
            if (segments == null)
                segments = new List<Layer2>();

            foreach (Layer2 segment in items)
            {
                if (!segments.Contains(segment))
                    segments.Add(segment);
            }
            // Bounds are recomputed after every merge, even when every item was already present.
            ComputeBounds(true);
            NeedsRefresh = true;
        }
        public override void SetBounds(System.Windows.Media.Media3D.Rect3D bounds)
        {
            // An axis whose size is zero or negative leaves both its origin coordinate and its
            // stored dimension unchanged.
            if (bounds.SizeX > 0)
                SpinningShape.SetX(ref origin, ChartPanel.SelectAxis(ref bounds, 633, 581), 729, 728);
            if (bounds.SizeY > 0)
                Layer.SetPointY(ref origin, ChartPanel.SelectAxis(ref bounds, 252, 193), 865, 883);
            if (bounds.SizeZ > 0)
                PendingSplit.SetZ(ref origin, ChartPanel.SelectAxis(ref bounds, 525, 563), 537, 626);

            if (bounds.SizeX > 0)
                BoundsWidth = bounds.SizeX;
            if (bounds.SizeY > 0)
                BoundsHeight = bounds.SizeY;
            if (bounds.SizeZ > 0)
                BoundsDepth = bounds.SizeZ;

            OffsetChanged = true;

            NeedsRefresh = true;
            this.RefreshPanels();
        }

        protected override void ResetPlotter()
        {
            primaryLabel.Refresh();
        }
        protected override void ApplyDefaults()
        {
            UpdateState();
            // The pitch default is applied when the shape was not restored or has a zero pitch:
            // 0.1 in millimetre units, otherwise 0.004, unless the property bag holds a value.
            if (!IsRestored || this.Pitch == 0)
            {
                if (Host.GetSettings().GetUnit() == TORVITRO.GraphicsUnit.Millimeter)
                    this.Pitch = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecodeText(1401822735), 0.1);
                else
                    this.Pitch = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecodeString(1390533182), 0.004);
                this.anchor = Mode.Standard;
            }
            base.ApplyDefaults();
        }
        protected override void RefreshAll()
        {
            WriteDiagnostics();
            RenderSegments();
        }
        protected override void WriteDiagnostics()
        {
            DateTime start;
            TimeSpan elapsed;

            // A pending handleIds set takes a short path: it is cleared, the offset flag is reset,
            // Free mode relaxes, and the segments are redrawn without a full rebuild.
            if (handleIds != null)
            {
                handleIds = null;
                OffsetChanged = false;

                if (this.mode == CutModeKind.Free)
                    Relax();
                RenderSegments();
                return;
            }

            FileLogger.Write(new object[] { StringDecoder.DecryptString4(1188681526) + this.Caption + StringDecoder.DecodeText(1401822843) });

            if (this.Source == null)
                this.Source = (MillTool)this.Host.GetActiveTool();

            start = DateTime.Now;
            this.Host.GetProgress().Start(this.Caption);

            // Events are pumped until any running rebuild finishes, so the rebuild below does not
            // overlap it.
            while (this.IsRebuilding)
                DispatcherPump.DoEvents();

            primaryLabel.Reset();
            age.Reset();
            if (this.Host != null)
            {
                this.Host.GetProgress().Reset();
                this.Source = (MillTool)this.Host.GetActiveTool();
            }

            // In Free mode the shape is simulated. Otherwise contours are built only when there
            // are segments and a tool, using BuildContours2 when no panels exist yet.
            lock (this)
            {
                this.ArrangePanels();
                if (this.IsDisplayed)
                {
                    if (this.mode == CutModeKind.Free)
                        Simulate();
                    else if (this.segments.Count > 0 && this.Source != null)
                    {
                        if (this.Panels.Count == 0)
                            BuildContours2();
                        else
                            BuildContours();
                    }
                    ComputeMinimumDistance();
                }
            }

            elapsed = DateTime.Now - start;
            // The elapsed time is logged as hours, minutes, seconds and milliseconds, taken from
            // the start time recorded before progress began.
            FileLogger.Write(new object[] { StringDecoder.DecryptString2(920046932) + elapsed.Hours + StringDecoder.DecryptString4(1188681514) + elapsed.Minutes + StringDecoder.DecryptString2(920046913) + elapsed.Seconds + StringDecoder.DecryptString4(1188681514) + elapsed.Milliseconds });

            this.Host.GetProgress().Finish();
        }
    }
}
