/*
 * Keeps a path shape's bounds, tool-derived settings and generated paths in step with its
 * document, and draws the result tiled over the document's column and row grid. Bounds come either
 * from SetBodies through ComputeBounds or directly from SetBounds, and both end in a redraw.
 * RefreshAll starts the rebuild in WriteDiagnostics, which waits out busy work, lays out passes
 * from the current tool and builds paths by fill and engrave mode under a lock on the instance.
 * ApplyDefaults runs UpdateState first, so tool-derived thickness and visibility are set before
 * defaults load. UpdateGeometry draws only after LayoutPasses has marked the shape prepared.
 */
namespace Geometry
{
    using TORVITRO;
    using TORVITRO.Cam;
    using System;
    using System.Collections.Generic;
    using System.Windows.Media.Media3D;

    public partial class PathBuilder2 : ShapeElement
    {
        public override void UpdateGeometry()
        {
            if ((this.isShown && this.isPrepared) && (this.document != null))
            {
                // The matrix stack's enabled state is saved here and restored after the loops, so
                // tiling leaves the caller's setting unchanged.
                bool flag = this.renderer.GetMatrixStack().IsEnabled();
                this.renderer.GetMatrixStack().SetEnabled(false);
                double d = 0.0;
                double y = 0.0;
                // Each copy is offset by column and row spacing; with 3 columns, 2 rows and
                // spacings 10 and 5, copies land at (0,0), (0,5), (10,0), (10,5), (20,0) and
                // (20,5).
                for (int i = 0; i < this.document.GetColumnCount(); i++)
                {
                    y = 0.0;
                    for (int j = 0; j < this.document.GetRowCount(); j++)
                    {
                        // Push and Pop around each copy keep one translation from adding to the
                        // next.
                        this.renderer.GetMatrixStack().Push();
                        this.renderer.GetMatrixStack().Translate(d, y, 0.0);
                        this.renderer.GetMatrixStack().Apply();
                        foreach (SceneModel layer in this.Layers)
                        {
                            layer.RefreshRenderState();
                        }
                        foreach (BufferSlice slice in this.Commands)
                        {
                            this.renderer.DrawBuffer(slice, this.renderer.GetMatrixStack().Top());
                        }
                        this.renderer.GetMatrixStack().Pop();
                        y += this.document.GetRowSpacing();
                        // With both spacings zero, this break and the one after the column step
                        // end drawing after the single copy at the origin.
                        if ((d == 0.0) && (y == 0.0))
                        {
                            break;
                        }
                    }
                    d += this.document.GetColumnSpacing();
                    if ((d == 0.0) && (y == 0.0))
                    {
                        break;
                    }
                }
                this.renderer.GetMatrixStack().SetEnabled(flag);
            }
        }

        /// <summary>
        /// Only items not already present are added, so repeated calls do not duplicate nodes; the
        /// list is created on first use.
        /// </summary>
        public void SetBodies(List<Layer2> items)
        {
            if (this.Nodes == null)
            {
                this.Nodes = new List<Layer2>();
            }
            foreach (Layer2 item in items)
            {
                if (!this.Nodes.Contains(item))
                {
                    this.Nodes.Add(item);
                }
            }
            // Passing true lets ComputeBounds reset origin and extents from the nodes, unless the
            // shape is new.
            this.ComputeBounds(true);
            this.IsClosed2 = true;
        }

        /// <summary>
        /// An axis with zero or negative size keeps its previous origin and extent; X size maps to
        /// OffsetX, Y size to OffsetY and Z size to Width.
        /// </summary>
        public override void SetBounds(Rect3D rect)
        {
            if (rect.SizeX > 0.0)
            {
                this.origin.X = rect.X;
            }
            if (rect.SizeY > 0.0)
            {
                this.origin.Y = rect.Y;
            }
            if (rect.SizeZ > 0.0)
            {
                this.origin.Z = rect.Z;
            }
            if (rect.SizeX > 0.0)
            {
                this.OffsetX = rect.SizeX;
            }
            if (rect.SizeY > 0.0)
            {
                this.OffsetY = rect.SizeY;
            }
            if (rect.SizeZ > 0.0)
            {
                this.Width = rect.SizeZ;
            }
            this.isLocked = true;
            this.IsClosed2 = true;
            this.ResetAndRedraw();
        }

        protected override void ResetPlotter()
        {
            this.offsetBuilder.Refresh();
        }

        /// <summary>
        /// UpdateState runs before the base defaults so the current tool and thickness are in place
        /// when they apply.
        /// </summary>
        protected override void ApplyDefaults()
        {
            this.UpdateState();
            base.ApplyDefaults();
            // A new shape that already has a non-zero tolerance keeps it; otherwise tolerance
            // reloads from the property bag for the document's unit, falling back to 0.1 in
            // millimetres and 0.004 in other units.
            if (!this.isNew || (this.tolerance == 0.0))
            {
                if (this.document.GetSettings().GetUnit() == GraphicsUnit.Millimeter)
                {
                    this.tolerance = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecryptString(428062746), 0.1);
                }
                else
                {
                    this.tolerance = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecodeText(1401822947), 0.004);
                }
                this.Quality = Mode.Standard;
            }
        }

        protected override void RefreshAll()
        {
            this.WriteDiagnostics();
            this.RenderSegments();
        }

        /// <summary>
        /// Two paths: when Ids is set it is cleared and paths are re-rendered without a full
        /// rebuild; otherwise the shape is laid out and rebuilt, with start and elapsed time
        /// written to the log.
        /// </summary>
        protected override void WriteDiagnostics()
        {
            if (this.Ids != null)
            {
                this.Ids = null;
                this.isLocked = false;
                if (this.fillMode == CutModeKind.Offset)
                {
                    this.AddLayerToolpaths();
                }
                this.RenderSegments();
            }
            else
            {
                object[] objArray = new object[] { string.Concat(StringDecoder.ResolveCachedString(1265196828), this.label, StringDecoder.DecodeString(1390533200)) };
                FileLogger.Write(objArray);
                DateTime now = DateTime.Now;
                this.document.GetProgress().Begin(this.label);
                // Dispatcher events are pumped until the busy flag clears, so the rebuild does not
                // start over work still running.
                while (this.IsBusy)
                {
                    DispatcherPump.DoEvents();
                }
                this.offsetBuilder.Reset();
                if (this.document != null)
                {
                    this.document.GetProgress().Reset();
                    this.Probe = (MillTool)this.document.GetTool();
                }
                // Layout and path building run under a lock on the instance, keeping the node,
                // layer and pass state steady while they run.
                lock (this)
                {
                    this.LayoutPasses();
                    // isPrepared is set by LayoutPasses just above when Nodes exists.
                    if (this.isPrepared)
                    {
                        if (this.fillMode == CutModeKind.Offset)
                        {
                            this.BuildOffsetContours();
                        }
                        else if ((this.Nodes.Count > 0) && (this.Probe != null))
                        {
                            // Without layers the groups are rebuilt instead; with layers,
                            // Horizontal builds paths and the default enum value builds the
                            // layout.
                            if (this.Layers.Count == 0)
                            {
                                this.RebuildGroups();
                            }
                            else
                            {
                                if (this.engraveMethod == Engrave3DMethod.Horizontal)
                                {
                                    this.BuildPaths();
                                }
                                if (this.engraveMethod == default(Engrave3DMethod))
                                {
                                    this.BuildLayout();
                                }
                            }
                        }
                        this.ComputeMinDistance();
                    }
                }
                TimeSpan ts = DateTime.Now - now;
                // The elapsed time is logged as its hour, minute, second and millisecond
                // components.
                objArray = new object[] { string.Concat(new object[] { StringDecoder.DecryptString(428062741), ts.Hours, StringDecoder.DecodeString4(978986773), ts.Minutes, StringDecoder.DecryptString(428062903), ts.Seconds, StringDecoder.DecodeString4(978986773), ts.Milliseconds }) };
                FileLogger.Write(objArray);
                this.document.GetProgress().End();
            }
        }

        /// <summary>
        /// Bounds are the union of every node's bounds, starting from the first; two nodes spanning
        /// X 0 to 15, Y -1 to 5 and Z 0 to 4 give origin (0,-1,0), OffsetX 15, OffsetY 6 and Width
        /// 4.
        /// </summary>
        private void ComputeBounds(bool resetOrigin)
        {
            if ((this.Nodes != null) && (this.Nodes.Count > 0))
            {
                this.bounds = this.Nodes[0].GetBounds();
                for (int i = 1; i < this.Nodes.Count; i++)
                {
                    this.bounds.Union(this.Nodes[i].GetBounds());
                }
                if (resetOrigin && !this.isNew)
                {
                    this.origin = new Point3D(this.bounds.X, this.bounds.Y, this.bounds.Z);
                    this.OffsetX = this.bounds.SizeX;
                    this.OffsetY = this.bounds.SizeY;
                    this.Width = this.bounds.SizeZ;
                }
                // Empty or missing nodes leave bounds untouched and skip the redraw.
                this.ResetAndRedraw();
            }
        }

        private void LayoutPasses()
        {
            if (this.Nodes != null)
            {
                this.isPrepared = true;
                this.Spacing = this.Width;
                // Center puts no offset on Scale and Step, Inside puts minus half the tool's safe
                // height and Outside plus half; a safe height of 6 gives -3 or 3. Other profiles
                // leave both values as they were.
                if (this.Probe != null)
                {
                    switch (this.Profile)
                    {
                        case AnchorMode.Center:
                            this.Scale = 0.0;
                            this.Step = 0.0;
                            break;

                        case AnchorMode.Inside:
                            this.Scale = -this.Probe.GetSafeHeight() / 2.0;
                            this.Step = -this.Probe.GetSafeHeight() / 2.0;
                            break;

                        case AnchorMode.Outside:
                            this.Scale = this.Probe.GetSafeHeight() / 2.0;
                            this.Step = this.Probe.GetSafeHeight() / 2.0;
                            break;
                    }
                }
                // Each layer copies the shape's origin and extents, and is hidden if any path
                // segment has an Image anchor.
                foreach (SceneModel layer in this.Layers)
                {
                    layer.OriginX = this.origin.X;
                    layer.OriginY = this.origin.Y;
                    layer.OriginZ = this.origin.Z;
                    layer.Width = this.OffsetX;
                    layer.Height = this.OffsetY;
                    layer.Depth = this.Width;
                    layer.Visible = true;
                    foreach (PathNode node in this.pathSegments)
                    {
                        if (node.GetAnchor() == ShapeKind.Image)
                        {
                            layer.Visible = false;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Work happens only when the document's tool differs from the stored one; a null tool is
        /// stored and the method returns with thickness unchanged.
        /// </summary>
        public override void UpdateState()
        {
            if (this.document != null)
            {
                ToolOperation tool = this.document.GetTool();
                if (this.Probe != tool)
                {
                    this.Probe = (MillTool)tool;
                    if (this.Probe == null)
                    {
                        return;
                    }
                    // Thickness is a quarter of the safe height, so 8 gives 2, and isLocked
                    // records whether that value changed.
                    double num = this.Probe.GetSafeHeight() * 0.25;
                    this.isLocked = num != this.Thickness;
                    this.Thickness = num;
                    // Visibility is only ever cleared here, for a Primary tool that is enabled or
                    // a Secondary tool that is disabled; it is never set back to true.
                    if (((this.Probe.GetIsActive() == LayoutKind.Primary) && this.Probe.GetEnabled()) || ((this.Probe.GetIsActive() == LayoutKind.Secondary) && !this.Probe.GetEnabled()))
                    {
                        this.IsVisible = false;
                    }
                }
            }
        }
    }
}
