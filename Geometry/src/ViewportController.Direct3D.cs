/*
 * This partial class links a Direct3D viewport to an orbiting camera, a grid, two geometry
 * managers and a model that can be swapped out, and routes viewport and input events to them.
 * HandleLoaded must run first: it stores the sender as the viewport and calls Initialize, which
 * builds render states, material, lights, camera, grid and geometry managers. On each rendering
 * event, HandleRendering draws the grid, camera, slots and model unless the drag flag is set.
 * Mouse and key handlers set the camera's dragging, tracking and enabled flags. Device disposal
 * and detaching both go through Release, which tears down what Initialize built.
 */
#pragma warning disable 1591

namespace Geometry
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Media3D;

    public partial class ViewportController : IViewportHost
    {
        /// <summary>
        /// Assigned only in HandleLoaded from the event sender, and null before that, so the Model
        /// setter checks it before calling Lock.
        /// </summary>
        private D3DViewportBase viewport;
        /// <summary>
        /// While true, HandleRendering skips the whole frame; HandleReset and HandleStop clear it,
        /// and the write-only IsDragging property sets it from outside.
        /// </summary>
        private bool isDragging;
        private bool rightButtonDown;
        private bool leftButtonDown;
        /// <summary>
        /// Screen coordinates that tracker.ToScreen returned for the last mouse move.
        /// </summary>
        private Point cursorPosition;
        /// <summary>
        /// Screen coordinates of the last left-button press, converted the same way as
        /// cursorPosition.
        /// </summary>
        private Point pressPosition;
        private GridRenderer grid;
        private ViewportBase tracker;
        /// <summary>
        /// The cursor's screen position placed on the Z = 0 plane, rebuilt on every mouse move.
        /// </summary>
        private Point3D cursorWorld;
        /// <summary>
        /// Both managers come from viewport.CreateState in Initialize; only overlayGeometry
        /// receives the two slots while rendering.
        /// </summary>
        private GeometryManager sceneGeometry;
        private GeometryManager overlayGeometry;
        private ViewBase model;
        private SlimDX.Direct3D9.Material material;
        private SlimDX.Direct3D9.Light keyLight;
        private SlimDX.Direct3D9.Light fillLight;
        /// <summary>
        /// Each frame checks these with IsEmpty, and a slot that is not empty goes to
        /// overlayGeometry with the topology the viewport gives for that slot.
        /// </summary>
        private BufferSlot backgroundSlot;
        private BufferSlot overlaySlot;
        /// <summary>
        /// Set at the end of Initialize and cleared at the start of Release, so a second Release in
        /// a row does nothing.
        /// </summary>
        private bool initialized;
        /// <summary>
        /// Invoked by OnColorChanged after the background color has been updated.
        /// </summary>
        private EventHandler colorChanged;

        public event EventHandler StateChanged;

        public bool IsDragging
        {
            set
            {
                this.isDragging = value;
            }
        }

        public ViewportBase Tracker
        {
            get
            {
                return this.tracker;
            }
        }

        /// <summary>
        /// The grid is null until Initialize runs and again after Release, so calling this before
        /// HandleLoaded throws a NullReferenceException; the same applies to SetStrokeColor.
        /// </summary>
        public void SetFillColor(Color value)
        {
            // OnColorChanged runs after the new color is stored, so the background is worked out
            // from the updated pair.
            this.grid.BaseColor = value;
            this.OnColorChanged(EventArgs.Empty);
        }

        public void SetStrokeColor(Color value)
        {
            this.grid.HighlightColor = value;
            this.OnColorChanged(EventArgs.Empty);
        }

        /// <summary>
        /// The simulation the view shows: the motion simulation (ModelView, an EngineOptions) or a
        /// stock simulation (StrokeRenderer, TerrainRenderer: a ContentGrid, which draws as the
        /// ActiveTool the other version's controller holds).
        /// </summary>
        public ViewBase Model
        {
            get
            {
                return this.model;
            }
            set
            {
                // Assigning the same reference does nothing and raises no event.
                if (this.model != value)
                {
                    if (this.model != null)
                    {
                        // The old model is disposed before the field is replaced. A new
                        // EngineOptions is not attached to the viewport here; Initialize attaches
                        // only a model that is already set when it runs.
                        this.DisposeModel();
                    }
                    this.model = value;
                    // Lock is skipped until HandleLoaded has supplied a viewport.
                    if (this.viewport != null)
                    {
                        this.viewport.Lock();
                    }
                    this.OnStateChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// The model as the motion engine, whose state the settings panel reads; null for a stock
        /// simulation.
        /// </summary>
        public EngineOptions Engine
        {
            get
            {
                return this.model as EngineOptions;
            }
        }

        /// <summary>
        /// The model must be an EngineOptions or an ActiveTool; a model of any other type fails the
        /// ActiveTool cast with an InvalidCastException. RenderModel splits the same two cases,
        /// calling Render on the engine and Flush on the tool.
        /// </summary>
        private void DisposeModel()
        {
            if (this.model is EngineOptions)
            {
                ((EngineOptions)this.model).Dispose();
            }
            else
            {
                ((ActiveTool)this.model).Dispose();
            }
        }

        private void RenderModel()
        {
            if (this.model is EngineOptions)
            {
                ((EngineOptions)this.model).Render();
            }
            else
            {
                ((ActiveTool)this.model).Flush();
            }
        }

        /// <summary>
        /// Only the motion engine animates; a stock simulation is drawn as it is cut.
        /// </summary>
        private bool IsModelAnimating()
        {
            return this.Engine != null && this.Engine.IsAnimating();
        }

        protected void OnColorChanged(EventArgs e)
        {
            // When ColorsEqual finds the base and highlight colors equal (the two integer
            // arguments are passed through as they stand), the background takes the base color.
            // Otherwise it takes the color PickNamedColor returns.
            if (ActionPanel.ColorsEqual(this.grid.BaseColor, this.grid.HighlightColor, 0x26a, 0x23b))
            {
                this.viewport.SetBackgroundColor(this.grid.BaseColor);
            }
            else
            {
                this.viewport.SetBackgroundColor(TerrainRenderer.PickNamedColor(210, 0x80));
            }
            if (this.colorChanged != null)
            {
                this.colorChanged(this, e);
            }
        }

        protected void OnStateChanged(EventArgs e)
        {
            if (this.StateChanged != null)
            {
                this.StateChanged(this, e);
            }
        }

        public ViewportController()
        {
            // Stays null until Initialize creates the grid, so color setters and Release depend on
            // that call.
            this.grid = null;
        }

        /// <summary>
        /// Initialize, HandleReset and HandleStop all call this, so after a device reset the
        /// states, material and both lights are rebuilt from scratch. Cull mode None draws both
        /// faces of each triangle, and NormalizeNormals keeps lighting correct under scaled
        /// transforms.
        /// </summary>
        private void ApplyRenderStates()
        {
            this.viewport.LightingEnabled(true);
            this.viewport.DepthEnabled(true);
            this.viewport.CullMode(DisplayMode.None);
            this.viewport.AlphaBlendEnabled(true);
            this.viewport.NormalizeNormals(true);
            this.viewport.SetProjection(LightSlot.SourceAlpha);
            this.viewport.MagFilter(LightSlot.SourceAlpha);
            this.viewport.AlphaTestEnabled(true);
            this.viewport.SourceBlend(RenderState2.SourceAlpha);
            this.viewport.SetDisplayMode(RenderState2.InverseSourceAlpha);
            this.viewport.ShadeMode(ZBufferMode.Gouraud);
            this.InitializeMaterial();
            this.InitializeLights();
        }

        private void Initialize()
        {
            // Render states come first, because the camera, grid and geometry managers are created
            // on a device that is already configured.
            this.ApplyRenderStates();
            // Hooking DeviceDisposing makes Release run when the device goes away, as well as on
            // HandleDetached.
            this.viewport.DeviceDisposing += new EventHandler(this.HandleDeviceDisposing);
            this.tracker = new OrbitCamera(this.viewport);
            this.viewport.SetCamera(this.tracker);
            // Each camera reset re-aims the key light through UpdateLightDirection.
            this.tracker.Resetting += new EventHandler(this.UpdateLightDirection);
            this.grid = new GridRenderer(this.viewport);
            // Grid colors are read from settings, with the literal gray values as fallbacks. If a
            // stored color matches the value from MapColor, the default is put back and written to
            // settings.
            this.grid.BaseColor = SettingsStore.BindingHelper.GetColor(StringDecoder.DecodeString5(1122166062), DrawingImporter.MakeColor(170, 170, 170, 371, 263));
            this.grid.HighlightColor = SettingsStore.BindingHelper.GetColor(StringDecoder.DecodeString3(1419166811), DrawingImporter.MakeColor(200, 200, 200, 158, 234));
            if (ActionPanel.ColorsEqual(this.grid.BaseColor, ValueChangedEventArgs.MapColor(885, 791), 0x1f2, 0x1a3))
            {
                this.grid.BaseColor = DrawingImporter.MakeColor(170, 170, 170, 848, 804);
                SettingsStore.BindingHelper.SetValue(StringDecoder.DecodeString5(1122166062), this.grid.BaseColor);
            }
            if (ActionPanel.ColorsEqual(this.grid.HighlightColor, ValueChangedEventArgs.MapColor(206, 172), 0x26, 0x77))
            {
                this.grid.HighlightColor = DrawingImporter.MakeColor(200, 200, 200, 222, 170);
                SettingsStore.BindingHelper.SetValue(StringDecoder.Decode(1825514057), this.grid.HighlightColor);
            }
            // Vertices are built only after both grid colors have been settled.
            this.grid.BuildVertices();
            this.sceneGeometry = this.viewport.CreateState();
            this.overlayGeometry = this.viewport.CreateState();
            // Only a motion engine that is already set as the model is attached; a stock model is
            // not attached here.
            if (this.Engine != null)
            {
                this.Engine.Attach(this.viewport);
            }
            // The flag is set before RefreshLighting, so a failure inside lighting still leaves
            // Release able to clean up.
            this.initialized = true;
            this.RefreshLighting();
            Logger.Write(StringDecoder.DecodeString4(877434212));
        }

        private void InitializeMaterial()
        {
            // Full white ambient and diffuse reflectance, so lit color comes from the lights
            // alone.
            this.material = new SlimDX.Direct3D9.Material();
            this.material.Ambient = new SlimDX.Color4(1f, 1f, 1f, 1f);
            this.material.Diffuse = new SlimDX.Color4(1f, 1f, 1f, 1f);
            this.viewport.SetMaterial(this.material);
        }

        private void InitializeLights()
        {
            this.viewport.LightingEnabled(true);
            // Light 0 is a full-white key light that UpdateLightDirection later turns to face
            // along the camera axis. Normalize((0, -1, 1)) gives (0, -0.707, 0.707) until then.
            this.keyLight = new SlimDX.Direct3D9.Light();
            this.keyLight.Type = SlimDX.Direct3D9.LightType.Directional;
            this.keyLight.Diffuse = new SlimDX.Color4(1f, 1f, 1f, 1f);
            this.keyLight.Direction = SlimDX.Vector3.Normalize(new SlimDX.Vector3(0f, -1f, 1f));
            this.viewport.SetLight(0, this.keyLight);
            this.viewport.EnableLight(0);
            // Light 1 is a fill light at a quarter of full intensity. SlimDX Color4 takes alpha
            // first, so this is alpha 1 with red, green and blue at 0.25, and its direction stays
            // fixed.
            this.fillLight = new SlimDX.Direct3D9.Light();
            this.fillLight.Type = SlimDX.Direct3D9.LightType.Directional;
            this.fillLight.Diffuse = new SlimDX.Color4(1f, 0.25f, 0.25f, 0.25f);
            this.fillLight.Direction = SlimDX.Vector3.Normalize(new SlimDX.Vector3(0f, -1f, 1f));
            this.viewport.SetLight(1, this.fillLight);
            this.viewport.EnableLight(1);
            // Black ambient light, so faces the two lights do not reach stay dark.
            this.viewport.AmbientColor(Color.FromScRgb(1f, 0f, 0f, 0f));
        }

        private void UpdateLightDirection(object sender, EventArgs e)
        {
            // The vector points from the target toward the camera origin; for example, origin (0,
            // 0, 10) and target (0, 0, 0) give (0, 0, 1). The origin and target must differ,
            // because a zero vector normalizes to NaN components.
            Vector3D direction = this.tracker.Origin - this.tracker.Target;
            direction.Normalize();
            this.keyLight.Direction = new SlimDX.Vector3((float) direction.X, (float) direction.Y, (float) direction.Z);
            // The light must be set on the device again, because changing the local struct alone
            // does not reach the viewport.
            this.viewport.SetLight(0, this.keyLight);
        }

        public void RefreshLighting()
        {
            // The handler ignores its arguments, so nulls are passed.
            this.UpdateLightDirection(null, null);
        }

        private void Release()
        {
            if (this.initialized)
            {
                this.initialized = false;
                // The grid is disposed only if it exists, but is set to null in every case. The
                // geometry managers are nulled only inside their own checks.
                if (this.grid != null)
                {
                    this.grid.Dispose();
                }
                this.grid = null;
                if (this.sceneGeometry != null)
                {
                    this.sceneGeometry.Dispose();
                    this.sceneGeometry = null;
                }
                if (this.overlayGeometry != null)
                {
                    this.overlayGeometry.Dispose();
                    this.overlayGeometry = null;
                }
                if (this.model != null)
                {
                    this.DisposeModel();
                }
                Logger.Write("Overlays::Dispose");
            }
        }

        public void HandleLoaded(object sender, EventArgs e)
        {
            // The sender must be a D3DViewportBase, or the cast throws. It is stored before
            // Initialize because every step there uses it.
            this.viewport = (D3DViewportBase) sender;
            this.Initialize();
            this.viewport.Lock();
        }

        private void HandleDeviceDisposing(object sender, EventArgs e)
        {
            this.Release();
        }

        public void HandleDetached(object sender, EventArgs e)
        {
            this.Release();
        }

        public void HandleReset(object sender, EventArgs e)
        {
            // Clearing the drag flag lets HandleRendering draw again. States and lighting are
            // reapplied because a reset or stop can leave the device without them; HandleStop does
            // the same work.
            this.isDragging = false;
            this.ApplyRenderStates();
            this.RefreshLighting();
        }

        public void HandleStop(object sender, EventArgs e)
        {
            this.isDragging = false;
            this.ApplyRenderStates();
            this.RefreshLighting();
        }

        /// <summary>
        /// Nothing is drawn while dragging. Draw order is grid, camera, background slot with the
        /// first picture bound to texture stage 0, model, then overlay slot, so overlays land on
        /// top of the model.
        /// </summary>
        public void HandleRendering(object sender, EventArgs e)
        {
            if (!this.isDragging)
            {
                if (this.grid != null)
                {
                    this.grid.Refresh();
                }
                // The camera is validated before anything is drawn, so the whole frame uses the
                // current view.
                this.tracker.Validate();
                this.viewport.Sprite2()[0].Draw(0);
                if (!this.backgroundSlot.IsEmpty())
                {
                    this.overlayGeometry.SetTopology(this.backgroundSlot, this.viewport.BackgroundTopology());
                }
                this.viewport.Sprite2()[0].DrawWithoutTexture(0);
                if (this.model != null)
                {
                    // The model is drawn after the background slot and before the overlay slot.
                    this.RenderModel();
                }
                if (!this.overlaySlot.IsEmpty())
                {
                    this.overlayGeometry.SetTopology(this.overlaySlot, this.viewport.OverlayTopology());
                }
            }
        }

        public void HandleMouseLeave(object sender, MouseEventArgs e)
        {
            // Each chained assignment sets the local flag and the camera flag together. Leaving
            // the control clears both buttons, so a release outside it cannot leave the camera
            // dragging or tracking.
            this.tracker.IsDragging = this.leftButtonDown = false;
            this.tracker.IsTracking = this.rightButtonDown = false;
        }

        public void HandleMouseEnter(object sender, MouseEventArgs e)
        {
        }

        public void HandleMouseButtonChanged(object sender, MouseButtonEventArgs e)
        {
            // The pressed or released state is read from the event's own button states rather than
            // flipped, which resyncs the flags after any missed event. HandleMouseUp does the
            // same.
            this.tracker.IsDragging = this.leftButtonDown = e.LeftButton == MouseButtonState.Pressed;
            this.tracker.IsTracking = this.rightButtonDown = e.RightButton == MouseButtonState.Pressed;
        }

        public void HandleMouseUp(object sender, MouseButtonEventArgs e)
        {
            this.tracker.IsDragging = this.leftButtonDown = e.LeftButton == MouseButtonState.Pressed;
            this.tracker.IsTracking = this.rightButtonDown = e.RightButton == MouseButtonState.Pressed;
        }

        public void HandleRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Unlike the left-button and wheel paths, this calls Lock without checking the model
            // or animation.
            this.tracker.IsTracking = this.rightButtonDown = true;
            this.viewport.Lock();
        }

        public void HandleRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.tracker.IsTracking = this.rightButtonDown = false;
        }

        public void HandleMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Delta is passed straight to the camera; a standard wheel notch reports 120.
            this.tracker.Rescale(e.Delta, false);
            // Lock runs only for a model that is present and not animating; with an animating
            // engine it is skipped.
            if ((this.model != null) && !this.IsModelAnimating())
            {
                this.viewport.Lock();
            }
        }

        public void HandleLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.tracker.IsDragging = this.leftButtonDown = true;
            // The position is taken relative to the sending control and converted to screen
            // coordinates for pressPosition.
            Point point = e.GetPosition(sender as Control);
            SlimDX.Vector2 screen = this.tracker.ToScreen(point.X, point.Y);
            this.pressPosition = new Point(screen.X, screen.Y);
            if ((this.model != null) && !this.IsModelAnimating())
            {
                this.viewport.Lock();
            }
        }

        public void HandleLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.tracker.IsDragging = this.leftButtonDown = false;
            if ((this.model != null) && !this.IsModelAnimating())
            {
                this.viewport.Lock();
            }
        }

        public void HandleMouseMove(object sender, MouseEventArgs e)
        {
            Point point = e.GetPosition(sender as Control);
            // The camera gets raw control coordinates, while cursorPosition and cursorWorld store
            // the converted screen values.
            this.tracker.MoveTo(point.X, point.Y);
            SlimDX.Vector2 screen = this.tracker.ToScreen(point.X, point.Y);
            this.cursorPosition.X = screen.X;
            this.cursorPosition.Y = screen.Y;
            this.cursorWorld = new Point3D(this.cursorPosition.X, this.cursorPosition.Y, 0.0);
            if ((this.model != null) && !this.IsModelAnimating())
            {
                this.viewport.Lock();
            }
        }

        public void HandleKeyDown(object sender, KeyEventArgs e)
        {
            // Either Shift key enables the camera while it is held. In HandleKeyUp, releasing
            // either one disables it, even if the other is still down.
            if (e.Key == Key.LeftShift)
            {
                this.tracker.IsEnabled = true;
            }
            if (e.Key == Key.RightShift)
            {
                this.tracker.IsEnabled = true;
            }
        }

        public void HandleKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LeftShift)
            {
                this.tracker.IsEnabled = false;
            }
            if (e.Key == Key.RightShift)
            {
                this.tracker.IsEnabled = false;
            }
        }

        public void ApplyModelState()
        {
            // Camera bounds come only from the motion engine; a stock model leaves the camera
            // unchanged.
            if (this.Engine != null)
            {
                this.tracker.ApplyBounds(this.Engine.GetBounds());
            }
        }

        internal static void AttachPreviewMouseDown(System.Windows.UIElement element, System.Windows.Input.MouseButtonEventHandler handler, int c, int d)
        {
            // PreviewMouseDown tunnels from the root toward the target element, so the handler
            // sees presses before child elements handle them.
            element.PreviewMouseDown += handler;
        }

        internal static System.Windows.Media.Media3D.Matrix3D GetIdentityMatrix(int a, int b)
        {
            // Returns the identity matrix whatever arguments are passed.
            return System.Windows.Media.Media3D.Matrix3D.Identity;
        }
    }
}
