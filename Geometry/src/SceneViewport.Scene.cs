/*
 * Hosts a 3-D model viewer on a Direct3D 9 display. When the host loads, it sets render states, a
 * white material and two directional lights. Each refresh draws the grid, the model, an optional
 * wireframe overlay, the palette and, in Section mode, a cutting plane and its slice outline;
 * unloading or closing the display releases these resources. Mouse and key handlers pass drag,
 * track and move input to the orbit camera held in Model, and a click in Select mode casts a ray
 * to select the nearest visible shape. RecalculateBounds enters Section mode, and UpdateBounds
 * rebuilds the plane at a chosen depth and tags the clipped shapes with that depth.
 */
namespace Geometry
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Media3D;

    public partial class SceneViewport : ColorPickerBase, IViewportHost
    {
        /// <summary>
        /// Set once by HandleDisplayClosed, so that handler releases the scene at most once.
        /// </summary>
        private bool closed;
        /// <summary>
        /// Set through IsActive and cleared by HandleReset and HandleDeactivated; while true,
        /// HandleRefresh draws nothing.
        /// </summary>
        private bool deviceLost;
        /// <summary>
        /// True only from the end of model and palette attachment in InitializeScene until
        /// ReleaseScene; it gates both drawing and release.
        /// </summary>
        private bool initialized = false;
        /// <summary>
        /// Same object that the Target getter returns; assigned only through AttachModel.
        /// </summary>
        private AssimpModel model;
        private SlimDX.Direct3D9.Material material;
        private SlimDX.Direct3D9.Light keyLight;
        private SlimDX.Direct3D9.Light fillLight;
        /// <summary>
        /// These two flags copy the camera's IsTracking and IsDragging; dragging also gates drill
        /// editing in HandleMouseDrag.
        /// </summary>
        private bool tracking;
        private bool dragging;
        /// <summary>
        /// Screen-space point from the previous drag; HandleMouseDrag reads it into cursorPoint
        /// before overwriting it.
        /// </summary>
        private System.Windows.Point lastScreenPoint;
        private System.Windows.Point currentPoint;
        private Point3D cursorPoint;
        private LayoutPanel panel;
        private ItemCollection3 pages;
        private ItemCollection2 items;
        /// <summary>
        /// Chooses behaviour: Select enables picking and drill drags, Section draws the cutting
        /// plane and allows depth changes, and Locked makes drags do nothing.
        /// </summary>
        private ViewerMode mode = ViewerMode.None;
        /// <summary>
        /// Both debug lines are created on the first Select click, and each later click only
        /// overwrites their two points.
        /// </summary>
        private ParticleRenderNode pickRay;
        private ParticleRenderNode axisLine;
        /// <summary>
        /// Recreated after disposal in ReleaseScene, so the field never holds a disposed system.
        /// </summary>
        private ParticleSystem sectionPlane = new ParticleSystem();
        private MeshBody sectionBody;
        private bool showModel = true;
        private bool showWireframe = false;
        /// <summary>
        /// Shapes currently tagged with a section offset; the tags are removed by ClearSelection
        /// and at the start of RecalculateBounds.
        /// </summary>
        private System.Collections.Generic.List<Shape2> clippedShapes = new System.Collections.Generic.List<Shape2>();
        /// <summary>
        /// Multicast delegate built by AddChanged and invoked by RaiseChanged.
        /// </summary>
        private System.EventHandler changed;

        /// <summary>
        /// Stores the value as deviceLost, so passing true suspends all drawing until a reset or
        /// deactivation clears it.
        /// </summary>
        public void IsActive(bool value)
        {
            this.deviceLost = value;
        }

        /// <summary>
        /// The getter returns the attached model, not the base value; the setter's cast throws
        /// InvalidCastException for a non-null value that is not an AssimpModel.
        /// </summary>
        public override LayoutBase Target
        {
            get
            {
                return this.model;
            }
            set
            {
                base.Target = value;
                this.AttachModel((AssimpModel)value);
            }
        }

        /// <summary>
        /// The getter returns the attached panel; the setter's cast throws InvalidCastException for
        /// any non-null value that is not a LayoutPanel.
        /// </summary>
        public override PageManager Palette
        {
            get
            {
                return this.panel;
            }
            set
            {
                base.Palette = value;
                this.AttachPanel((LayoutPanel)value);
            }
        }

        public ViewerMode Mode()
        {
            return this.mode;
        }
        public bool SelectionEnabled()
        {
            return this.showModel;
        }
        /// <summary>
        /// Controls the solid model pass in HandleRefresh; Lock is called only when the value
        /// actually changes.
        /// </summary>
        public void SelectionEnabled(bool value)
        {
            if (this.showModel != value)
            {
                this.showModel = value;
                this.Display.Lock();
            }
        }
        /// <summary>
        /// Controls the wireframe overlay pass; as with SelectionEnabled, nothing happens if the
        /// value is unchanged.
        /// </summary>
        public void IsHighlighted(bool value)
        {
            if (this.showWireframe != value)
            {
                this.showWireframe = value;
                this.Display.Lock();
            }
        }
        /// <summary>
        /// Delegate.Combine accepts a null first argument, so the first handler simply becomes the
        /// delegate; a handler added twice is invoked twice.
        /// </summary>
        public void AddChanged(System.EventHandler handler)
        {
            this.changed = (System.EventHandler)Delegate.Combine(this.changed, handler);
        }

        /// <summary>
        /// The null check covers the case where no handler was ever added.
        /// </summary>
        protected void RaiseChanged()
        {
            if (this.changed != null)
            {
                this.changed(this, System.EventArgs.Empty);
            }
        }
        /// <summary>
        /// Sets fixed-function states that a device reset does not keep, so HandleReset calls this
        /// again. Lighting is switched off here and switched back on by InitializeLights, which
        /// always runs after this method.
        /// </summary>
        private void ApplyRenderStates()
        {
            this.Display.LightingEnabled(false);
            this.Display.CullMode(DisplayMode.CounterClockwise);
            this.Display.AlphaBlendEnabled(true);
            this.Display.NormalizeNormals(true);
            this.Display.SetProjection(ProjectionKind.Anisotropic);
            this.Display.MagFilter(ProjectionKind.Anisotropic);
            this.Display.AlphaTestEnabled(true);
            this.Display.SourceBlend(RenderState2.SourceAlpha);
            this.Display.SetDisplayMode(RenderState2.InverseSourceAlpha);
            this.Display.ShadeMode(ZBufferMode.Gouraud);
        }
        /// <summary>
        /// Order matters. The camera must exist and be set as the viewport before the grid is
        /// built. initialized stays false until the model and palette are attached to the display,
        /// so a refresh during setup draws nothing. The section objects are created last because
        /// they need the model's geometry manager.
        /// </summary>
        private void InitializeScene()
        {
            this.initialized = false;
            this.ApplyRenderStates();
            this.Display.AddClosed(new System.EventHandler(this.HandleDisplayClosed));
            this.Model = new OrbitCamera(this.Display);
            this.Display.SetViewport(this.Model);
            this.Model.Resetting += new System.EventHandler(this.HandleCameraResetting);
            this.ColorHolder = new GridRenderer(this.Display);
            this.ColorHolder.BaseColor = FontFactory.Api.GetColor(StringDecoder.ResolveString2(2082973800), System.Windows.Media.Color.FromRgb(170, 170, 170));
            this.ColorHolder.HighlightColor = FontFactory.Api.GetColor(StringDecoder.Decode(1825513512), System.Windows.Media.Color.FromRgb(200, 200, 200));
            this.ColorHolder.BuildVertices();
            // Material and lights come after the render states because InitializeLights re-enables
            // the lighting that ApplyRenderStates turned off.
            this.InitializeMaterial();
            this.InitializeLights();
            model.Attach(this.Display);
            Palette.LoadTemplate(Display);
            this.initialized = true;
            sectionPlane.Context = model.GetGeometryManager();
            sectionBody = new MeshBody(StringDecoder.DecryptString(65597238), model.GetGeometryManager(), true);
            this.RefreshDisplay(false);
        }
        /// <summary>
        /// A white diffuse and ambient material multiplies light colours by one, so the intensities
        /// set in InitializeLights reach surfaces unscaled.
        /// </summary>
        private void InitializeMaterial()
        {
            this.material = default(SlimDX.Direct3D9.Material);
            this.material.Diffuse = new SlimDX.Color4(1f, 1f, 1f, 1f);
            this.material.Ambient = new SlimDX.Color4(1f, 1f, 1f, 1f);
            this.Display.SetMaterial(this.material);
        }
        /// <summary>
        /// SlimDX Color4 takes alpha first, so the key light at index 0 is 0.75 grey and the fill
        /// light at index 1 is 0.25 grey. The key direction (1,-1,1) is normalized to about
        /// (0.577,-0.577,0.577). The ambient colour is opaque black, so only these two lights add
        /// brightness.
        /// </summary>
        private void InitializeLights()
        {
            this.Display.LightingEnabled(true);
            this.keyLight = default(SlimDX.Direct3D9.Light);
            this.keyLight.Type = SlimDX.Direct3D9.LightType.Directional;
            this.keyLight.Diffuse = new SlimDX.Color4(1f, 0.75f, 0.75f, 0.75f);
            this.keyLight.Direction = SlimDX.Vector3.Normalize(new SlimDX.Vector3(1f, -1f, 1f));
            this.Display.SetLight(0, this.keyLight);
            this.Display.EnableLight(0);
            this.fillLight = default(SlimDX.Direct3D9.Light);
            this.fillLight.Type = SlimDX.Direct3D9.LightType.Directional;
            this.fillLight.Diffuse = new SlimDX.Color4(1f, 0.25f, 0.25f, 0.25f);
            this.fillLight.Direction = new SlimDX.Vector3(-1f, -1f, 1f);
            this.Display.SetLight(1, this.fillLight);
            this.Display.EnableLight(1);
            this.Display.AmbientColor(System.Windows.Media.Color.FromScRgb(1f, 0f, 0f, 0f));
        }
        /// <summary>
        /// Points the key light at index 0 along Origin minus Target; for example, origin (0,0,10)
        /// and target (0,0,0) give direction (0,0,1). The fill light is left unchanged.
        /// </summary>
        private void HandleCameraResetting(object sender, System.EventArgs e)
        {
            Vector3D direction = this.Model.Origin - this.Model.Target;
            direction.Normalize();
            this.keyLight.Direction = new SlimDX.Vector3((float)direction.X, (float)direction.Y, (float)direction.Z);
            this.Display.SetLight(0, this.keyLight);
        }
        /// <summary>
        /// initialized is cleared first, so HandleRefresh stops drawing and a second call does
        /// nothing. sectionPlane is replaced with a fresh instance. sectionBody is only disposed,
        /// because InitializeScene creates a new one.
        /// </summary>
        private void ReleaseScene()
        {
            if (this.initialized)
            {
                this.initialized = false;
                if (this.ColorHolder != null)
                {
                    this.ColorHolder.Dispose();
                    this.ColorHolder = null;
                }
                this.model.ReleaseResources();
                this.Palette.DetachTemplate();
                sectionPlane.Dispose();
                sectionPlane = new ParticleSystem();
                this.sectionBody.Dispose();
                Logger.Write(StringDecoder.DecodeString5(1122166583));
            }
        }
        /// <summary>
        /// sender must be a D3DViewportBase, or the cast throws; the display must be stored before
        /// InitializeScene, which uses it throughout.
        /// </summary>
        public void HandleHostLoaded(object sender, System.EventArgs e)
        {
            this.Display = (D3DViewportBase)sender;
            this.InitializeScene();
            this.Display.Lock();
        }
        public void HandleHostUnloaded(object sender, System.EventArgs e)
        {
            this.ReleaseScene();
        }
        public void HandleDeactivated(object sender, System.EventArgs e)
        {
            if (this.deviceLost)
            {
                this.deviceLost = false;
            }
        }
        /// <summary>
        /// Restores render states, material and both lights after a device reset, and lets drawing
        /// resume by clearing deviceLost; model and section geometry are not rebuilt here.
        /// </summary>
        public void HandleReset(object sender, System.EventArgs e)
        {
            this.deviceLost = false;
            this.ApplyRenderStates();
            this.InitializeMaterial();
            this.InitializeLights();
        }
        /// <summary>
        /// Registered in InitializeScene; the closed flag prevents a repeat release from this path.
        /// </summary>
        private void HandleDisplayClosed(object sender, System.EventArgs e)
        {
            if (!this.closed)
            {
                this.closed = true;
                this.ReleaseScene();
            }
        }
        /// <summary>
        /// Draw order is grid, camera validation, solid model, wireframe overlay, palette, then the
        /// section plane and slice in Section mode. The overlay draws the model a second time and
        /// restores solid fill, so the later draws are not wireframe.
        /// </summary>
        public void HandleRefresh(object sender, System.EventArgs e)
        {
            if (!this.deviceLost && this.initialized)
            {
                if (this.ColorHolder != null)
                {
                    this.ColorHolder.Refresh();
                }
                this.Model.Validate();
                if (this.showModel)
                {
                    this.model.Render();
                }
                if (this.showWireframe)
                {
                    this.Display.FillMode(FillMode2.Wireframe);
                    this.model.Render();
                    this.Display.FillMode(FillMode2.Solid);
                }
                this.Palette.SelectNext();
                if (this.mode == ViewerMode.Section)
                {
                    this.sectionPlane.DrawWithState();
                    this.sectionBody.UpdateLayout();
                }
            }
        }
        /// <summary>
        /// Leaving the control stops both camera drag and camera tracking, so no motion continues
        /// once the pointer returns.
        /// </summary>
        public void HandleMouseLeave(object sender, MouseEventArgs e)
        {
            this.Model.IsDragging = this.dragging = false;
            this.Model.IsTracking = this.tracking = false;
        }
        public void HandleMouseIdle(object sender, MouseEventArgs e)
        {
        }
        /// <summary>
        /// Both flags follow the actual button states, so pressing or releasing one button leaves
        /// the other button's flag correct; this handler and HandleMouseUp share the same logic.
        /// </summary>
        public void HandleMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Model.IsDragging = this.dragging = e.LeftButton == System.Windows.Input.MouseButtonState.Pressed;
            this.Model.IsTracking = this.tracking = e.RightButton == System.Windows.Input.MouseButtonState.Pressed;
        }
        public void HandleMouseUp(object sender, MouseButtonEventArgs e)
        {
            this.Model.IsDragging = this.dragging = e.LeftButton == System.Windows.Input.MouseButtonState.Pressed;
            this.Model.IsTracking = this.tracking = e.RightButton == System.Windows.Input.MouseButtonState.Pressed;
        }
        /// <summary>
        /// Turns camera tracking on, regardless of the current button state; DistanceMath turns it
        /// off again.
        /// </summary>
        public void HandleLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.Model.IsTracking = this.tracking = true;
            this.Display.Lock();
        }
        public void DistanceMath(object sender, MouseButtonEventArgs e)
        {
            this.Model.IsTracking = this.tracking = false;
        }
        /// <summary>
        /// Passes the raw WPF wheel delta, usually plus or minus 120 per notch, to the camera's
        /// Rescale.
        /// </summary>
        public void HandleMouseWheel(object sender, MouseWheelEventArgs e)
        {
            this.Model.Rescale(e.Delta, false);
            this.Display.Lock();
        }
        /// <summary>
        /// Camera dragging starts only in None or Section mode, but the viewer's own dragging flag
        /// is set in every mode and later gates drill edits. Selected shapes are activated, and
        /// StartPoint is stored in camera screen coordinates. In Select mode the click becomes a
        /// ray, and the nearest intersected shape in a visible group becomes the only selection.
        /// </summary>
        public void HandleClickSelect(object sender, MouseButtonEventArgs e)
        {
            if (this.mode == ViewerMode.None || this.mode == ViewerMode.Section)
            {
                this.Model.IsDragging = true;
            }
            this.dragging = true;
            foreach (Shape2 shape in this.model.GetSelection())
            {
                shape.OnActivated();
            }
            Point position = e.GetPosition(sender as System.Windows.Controls.Control);
            var screen = this.Model.ToScreen(position.X, position.Y);
            this.StartPoint = new Point(screen.X, screen.Y);
            this.currentPoint = this.StartPoint;
            if (this.mode == ViewerMode.Select)
            {
                // The click is unprojected and its Z is negated. The ray then runs from that point
                // back along the negated-Z up vector for a length of MaxScale.
                Vector3D unprojected = ((OrbitCamera)this.Model).UnprojectNear((int)position.X, (int)position.Y, this.Model.MinScale);
                Point3D rayEnd = new System.Windows.Media.Media3D.Point3D(unprojected.X, unprojected.Y, -unprojected.Z);
                Vector3D up = ((OrbitCamera)this.Model).UpVector;
                up.Z = -up.Z;
                Point3D rayStart = rayEnd - (double)this.Model.MaxScale * up;
                Vector3D target = PointMath.ToVector(this.Model.Target);
                Vector3D origin = PointMath.ToVector(this.Model.Origin);
                // On OrbitCamera, MinScale is a flag; when it is set, the target and origin get
                // the same Z negation as the ray before the axis line is built from them.
                if (((OrbitCamera)this.Model).MinScale)
                {
                    target.Z = -target.Z;
                    origin.Z = -origin.Z;
                }
                Shape2 nearest = null;
                double nearestDistance = double.MaxValue;
                // Groups that are not visible are skipped, so hidden shapes cannot be picked.
                foreach (ElementGroup group in this.Target.GetItems())
                {
                    if (!group.GetIsVisible())
                    {
                        continue;
                    }
                    foreach (Shape2 shape in group)
                    {
                        double distance = 0d;
                        // The strict less-than keeps the first shape found when two hits are
                        // equally far away.
                        if (shape.Intersects(rayEnd, rayStart, ref distance) && distance < nearestDistance)
                        {
                            nearest = shape;
                            nearestDistance = distance;
                        }
                    }
                }
                // The selection is cleared before the nearest hit is chosen, so a click that hits
                // nothing leaves the selection empty.
                this.Target.ClearSelection();
                if (nearest != null)
                {
                    this.Target.Select(nearest);
                }
                // The ray line and the target-to-origin axis line are magenta and black debug
                // lines. They are created once, and each click then overwrites points 0 and 1 and
                // commits them.
                if (this.pickRay == null)
                {
                    this.pickRay = new ParticleRenderNode(StringDecoder.Decode(1825513560), this.Target.GetGeometryManager());
                    this.pickRay.AddPoint(rayEnd);
                    this.pickRay.AddPoint(rayStart);
                    this.pickRay.Color(System.Windows.Media.Colors.Magenta);
                }
                this.pickRay.Points2()[0] = rayEnd;
                this.pickRay.Points2()[1] = rayStart;
                this.pickRay.Commit();
                if (this.axisLine == null)
                {
                    this.axisLine = new ParticleRenderNode(StringDecoder.ResolveString3(1195819591), this.Target.GetGeometryManager());
                    this.axisLine.AddPoint(PointMath.ToPoint(target));
                    this.axisLine.AddPoint(PointMath.ToPoint(origin));
                    this.axisLine.Color(System.Windows.Media.Colors.Black);
                }
                this.axisLine.Points2()[0] = PointMath.ToPoint(target);
                this.axisLine.Points2()[1] = PointMath.ToPoint(origin);
                this.axisLine.Commit();
            }
            this.Display.Lock();
        }
        /// <summary>
        /// Counterpart of HandleClickSelect: it ends camera dragging in the same modes and
        /// deactivates the shapes, iterating over a copy rather than the live selection.
        /// </summary>
        public void HandleSelectionRefresh(object sender, MouseButtonEventArgs e)
        {
            if ((this.mode == ViewerMode.None) || (this.mode == ViewerMode.Section))
            {
                this.Model.IsDragging = false;
            }
            this.dragging = false;
            var selection = new System.Collections.Generic.List<Shape2>(this.model.GetSelection());
            foreach (Shape2 shape in selection)
            {
                shape.OnDeactivated();
            }
            this.Display.Lock();
        }
        /// <summary>
        /// Does nothing in Locked mode. cursorPoint is taken from the previous lastScreenPoint
        /// before that point is updated. A drill edit needs exactly one selected shape that is a
        /// DrillOperation2, an active drag and Select mode.
        /// </summary>
        public void HandleMouseDrag(object sender, MouseEventArgs e)
        {
            if (this.mode == ViewerMode.Locked)
            {
                return;
            }
            Point position = e.GetPosition(sender as System.Windows.Controls.Control);
            this.Model.MoveTo(position.X, position.Y);
            this.cursorPoint = new System.Windows.Media.Media3D.Point3D(this.lastScreenPoint.X, this.lastScreenPoint.Y, 0);
            if (this.model.GetSelection().Count == 1 && this.dragging && this.mode == ViewerMode.Select)
            {
                if (this.model.GetSelection()[0] is DrillOperation2)
                {
                    DrillOperation2 drill = (DrillOperation2)this.model.GetSelection()[0];
                    Vector3D start = ((OrbitCamera)this.Model).UnprojectNear((int)this.StartPoint.X, (int)this.StartPoint.Y, this.Model.MinScale);
                    Vector3D end = ((OrbitCamera)this.Model).UnprojectNear((int)position.X, (int)position.Y, this.Model.MinScale);
                    // The drill is reset only when the unprojected start and end differ.
                    // StartPoint then holds the raw control position, so each step measures from
                    // the previous one.
                    if (start != end)
                    {
                        drill.Reset(PointMath.ToPoint(end), true);
                        this.StartPoint = position;
                    }
                }
            }
            var screen = this.Model.ToScreen(position.X, position.Y);
            this.lastScreenPoint.X = screen.X;
            this.lastScreenPoint.Y = screen.Y;
            this.Display.Lock();
        }
        /// <summary>
        /// Either Shift key enables the camera while held, and HandleKeyUp disables it on release.
        /// P toggles SetMoving with the inverse of the camera's MinScale flag. L, R, T and B call
        /// camera methods directly.
        /// </summary>
        public void HandleKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LeftShift)
            {
                this.Model.IsEnabled = true;
            }
            if (e.Key == Key.RightShift)
            {
                this.Model.IsEnabled = true;
            }
            if (e.Key == Key.P)
            {
                ((OrbitCamera)Model).SetMoving(!((OrbitCamera)Model).MinScale);
            }
            if (e.Key == Key.L)
            {
                this.Model.OnMouseMove();
            }
            if (e.Key == Key.R)
            {
                this.Model.OnMouseUp();
            }
            if (e.Key == Key.T)
            {
                this.Model.OnLoaded();
            }
            if (e.Key == Key.B)
            {
                this.Model.OnUnloaded();
            }
        }
        public void HandleKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LeftShift)
            {
                this.Model.IsEnabled = false;
            }
            if (e.Key == Key.RightShift)
            {
                this.Model.IsEnabled = false;
            }
            // Moves the camera pointer one unit left or right of the display centre; for example,
            // an 800 by 600 display gives 399,300 or 401,300.
            if (e.Key == Key.Left)
            {
                this.Model.MoveTo(Display.Width() / 2 - 1, Display.Height() / 2);
                this.Display.Lock();
            }
            if (e.Key == Key.Right)
            {
                this.Model.MoveTo(Display.Width() / 2 + 1, Display.Height() / 2);
                this.Display.Lock();
            }
        }
        /// <summary>
        /// The three handlers are removed from the incoming model before being added, so attaching
        /// the same model again does not subscribe them twice. A null value clears items, leaves
        /// model null and subscribes nothing.
        /// </summary>
        private void AttachModel(AssimpModel value)
        {
            if (value != null)
            {
                value.RemoveChanged(new System.EventHandler(this.HandleContentChanged));
                value.RemoveInvalidated(new System.EventHandler(this.HandleInvalidated));
                value.RemoveReloaded(new System.EventHandler(this.HandleReloaded));
            }
            this.model = value;
            if (value == null)
            {
                this.items = null;
                return;
            }
            this.items = value.GetItems();
            value.AddChanged(new System.EventHandler(this.HandleContentChanged));
            value.AddInvalidated(new System.EventHandler(this.HandleInvalidated));
            value.AddReloaded(new System.EventHandler(this.HandleReloaded));
            value.AddStateChanged(new ColorChangedHandler(this.HandleColorChanged));
            // Registers this viewer with the model after all subscriptions are in place.
            value.SetViewer(this);
        }
        private void HandleInvalidated(object sender, System.EventArgs e)
        {
            if (this.Display != null)
            {
                this.Display.Lock();
            }
        }
        /// <summary>
        /// Requests a redraw only when a display exists, then notifies handlers added through
        /// AddChanged.
        /// </summary>
        private void HandleContentChanged(object sender, System.EventArgs e)
        {
            if (this.Display != null)
            {
                this.Display.Lock();
            }
            this.RaiseChanged();
        }
        private void HandleReloaded(object sender, System.EventArgs e)
        {
            this.SyncModel();
        }
        /// <summary>
        /// value must not be null, because it is dereferenced after the conditional block. The
        /// loaded handler is removed before being re-added, so attaching the same panel again does
        /// not subscribe it twice.
        /// </summary>
        private void AttachPanel(LayoutPanel value)
        {
            if (value != null)
            {
                value.RemoveLoaded(new System.EventHandler(this.HandleContentChanged));
                value.AddInvalidated(new System.EventHandler(this.HandleInvalidated));
            }
            this.panel = value;
            this.pages = value.GetPages();
            value.AddLoaded(new System.EventHandler(this.HandleContentChanged));
            value.RemoveInvalidated(new System.EventHandler(this.HandleInvalidated));
            value.AddRefreshed(new ColorChangedHandler(this.HandleColorChanged));
            value.AddMoved(new System.EventHandler(this.HandleMoved));
        }
        /// <summary>
        /// Removes earlier section tags and selects everything if the selection is empty, then
        /// drops shapes of kind Section; index-- keeps the loop from skipping the next item after a
        /// removal. If no shapes remain, neither the mode nor the plane changes.
        /// </summary>
        public void RecalculateBounds()
        {
            if (clippedShapes.Count > 0)
            {
                foreach (Shape2 shape in clippedShapes)
                {
                    shape.Tag(null);
                }
                clippedShapes.Clear();
            }
            if (this.model.GetSelection().Count == 0)
            {
                this.model.SelectAll();
            }
            var shapes = new System.Collections.Generic.List<Shape2>(this.model.GetSelection());
            for (int index = 0; index < shapes.Count; index++)
            {
                if (shapes[index].Layout() == ShapeKind.Section)
                {
                    shapes.RemoveAt(index--);
                }
            }
            if (shapes.Count > 0)
            {
                // The event payload is the top of the bounds, and the plane starts 1% of the
                // height below it. For example, Z 0 and SizeZ 50 give a payload of 50 and a depth
                // of 49.5.
                var bounds = this.model.ComputeBounds(shapes);
                var args = new ColorChangedArgs()
                {
                    SkipTransition = true,
                    Text = Localizer.ResourceLookup.Get(StringDecoder.DecodeString4(877434097)),
                    Payload = bounds.Z + bounds.SizeZ,
                    IsSelected = true,
                    IsRefresh = true,
                    ReplaceValue = false,
                    NotifyParent = true,
                    ForceUpdate = false,
                };
                this.RaiseWithArgs(args);
                this.UpdateBounds(bounds.Z + bounds.SizeZ - bounds.SizeZ * 0.01);
                this.mode = ViewerMode.Section;
            }
        }
        /// <summary>
        /// Bounds here cover the whole selection, including section shapes. The rectangle grows by
        /// a twentieth of its size on each side, so a width of 100 becomes 110. The plane is
        /// disabled while rebuilding and enabled again afterwards.
        /// </summary>
        public void UpdateBounds(double depth)
        {
            this.sectionPlane.IsEnabled = false;
            var bounds = this.model.ComputeBounds(this.model.GetSelection());
            System.Windows.Rect area = new System.Windows.Rect(bounds.X, bounds.Y, bounds.SizeX, bounds.SizeY);
            area.Inflate(bounds.SizeX / 20.0, bounds.SizeY / 20.0);
            this.sectionPlane.Context = this.model.GetGeometryManager();
            this.sectionPlane.StartPoint = new System.Windows.Media.Media3D.Point3D(area.X, area.Y, depth);
            this.sectionPlane.EndPoint = new System.Windows.Media.Media3D.Point3D(area.X + area.Width, area.Y + area.Height, depth);
            this.sectionPlane.ParticleCount = 3;
            this.sectionPlane.BuildGeometry();
            this.sectionPlane.IsEnabled = true;
            this.sectionBody.SetLoaded(false);
            this.sectionBody.Color(System.Windows.Media.Colors.Green);
            this.sectionBody.Points2().Clear();
            // Slices the selection with the horizontal plane through (0,0,depth) with normal
            // (0,0,-1), replacing the previous outline points.
            this.sectionBody.Points2().AddRange(this.model.Slice(this.model.GetSelection(), new Point3D(0, 0, depth), new Point3D(0, 0, -1)));
            this.sectionBody.Opacity();
            this.sectionBody.SetLoaded(true);
            // Adds newly selected shapes without duplicates, then tags every clipped shape,
            // including those from earlier calls, with the current depth; for example, a depth of
            // 49.5 gives the offset (0,0,-49.5).
            foreach (Shape2 shape in this.model.GetSelection())
            {
                if (!clippedShapes.Contains(shape))
                {
                    clippedShapes.Add(shape);
                }
            }
            foreach (Shape2 shape in clippedShapes)
            {
                shape.Tag(new object[]
                {
                    0,
                    new Point3D(0, 0, -depth)
                });
            }
            Display.Lock();
        }
        private void HandleMoved(object sender, System.EventArgs e)
        {
        }
        private void HandleColorChanged(object sender, ColorChangedArgs e)
        {
            this.OnStateChanged(e);
        }
        /// <summary>
        /// Removes the section tags and returns the mode to None; the model's shape selection
        /// itself is left unchanged.
        /// </summary>
        public void ClearSelection()
        {
            foreach (Shape2 shape in clippedShapes)
            {
                shape.Tag(null);
            }
            clippedShapes.Clear();
            this.mode = ViewerMode.None;
            this.RaiseQuietly();
        }
        /// <summary>
        /// Each Apply method selects every shape if the selection is empty, then passes Target to a
        /// different panel builder; an attached panel is required.
        /// </summary>
        public void ApplyMoveOp()
        {
            if (Target.GetSelection().Count == 0)
            {
                Target.SelectAll();
            }
            this.panel.BuildColumn(Target);
        }
        public void ApplyRotateOp()
        {
            if (Target.GetSelection().Count == 0)
            {
                Target.SelectAll();
            }
            this.panel.BuildButtons(Target);
        }
        public void ApplyScaleOp()
        {
            if (Target.GetSelection().Count == 0)
            {
                Target.SelectAll();
            }
            this.panel.BuildRow(Target);
        }
        public void ApplyMirrorOp()
        {
            if (Target.GetSelection().Count == 0)
            {
                Target.SelectAll();
            }
            this.panel.BuildLabel(Target);
        }
        public void ApplyAlignOp()
        {
            if (Target.GetSelection().Count == 0)
            {
                Target.SelectAll();
            }
            this.panel.BuildText(Target);
        }
        public void SetModeSelect()
        {
            this.mode = ViewerMode.Select;
        }
        public void SetModeNone()
        {
            this.mode = ViewerMode.None;
        }
        public void PathResolver()
        {
            this.mode = ViewerMode.Path;
        }
        public void ResetSelection()
        {
            this.ClearSelection();
        }
        /// <summary>
        /// In Section mode, copies the current slice outline into a new mesh body that takes the
        /// active group's colour and is handed to that group; in other modes it does nothing.
        /// </summary>
        public void CommitEdit()
        {
            if (this.mode == ViewerMode.Section)
            {
                MeshBody clone = new MeshBody(StringDecoder.ResolveString3(1195819591), this.model.GetGeometryManager(), true);
                clone.Points2().AddRange(this.sectionBody.Points2());
                clone.Color(model.GetActiveGroup().GetColor());
                clone.Opacity();
                clone.SetLoaded(true);
                clone.Renderer(model.GetActiveGroup());
            }
        }
        /// <summary>
        /// Acts only in Section mode and only when apply is true. The plane's EmitterLength is
        /// passed as the conversion's second argument, and the plane is rebuilt only if the
        /// resulting depth differs from EmitterLength.
        /// </summary>
        public void UpdateCursor(object value, bool apply = false)
        {
            if (this.mode != ViewerMode.Section)
            {
                return;
            }
            if (apply)
            {
                double depth = ValueConverter2.ToDouble(value, this.sectionPlane.EmitterLength);
                if (depth != this.sectionPlane.EmitterLength)
                {
                    this.UpdateBounds(depth);
                }
            }
        }

        /// <summary>
        /// The camera of the 3-D view.
        /// </summary>
        public ViewportBase GetActiveViewport()
        {
            return this.Model;
        }
    }
}
