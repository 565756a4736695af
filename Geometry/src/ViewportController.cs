/*
 * Drives a Direct3D 9 viewport through a SceneRenderer: it reacts to device lifecycle events, sets
 * render states, a white material and two directional lights, draws the attached scene, grid and
 * optional section geometry each frame, and turns mouse and key input into camera changes, ray
 * picking and dragging. The renderer arrives as the sender of OnDeviceCreated, so Initialize and
 * every drawing or input handler depend on that call having come first. SetScene and SetDocument
 * subscribe to the attached objects' events so that their changes trigger redraws. The mode field
 * selects behaviour: Move enables picking and dragging, and Section builds a horizontal cutting
 * plane and contours from the selection.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using SlimDX.Direct3D9;
using SlimDX;
using Light = SlimDX.Direct3D9.Light;
using Material = SlimDX.Direct3D9.Material;
namespace Geometry
{
    /// <summary>
    /// Drawing is gated by three flags: initialized (set during Initialize, cleared by Release),
    /// deviceLost, and closed. The constructor starts in mode None, with scene drawing on and
    /// material drawing off.
    /// </summary>
    public class ViewportController : BaseTool, CipherBase
    {
        /// <summary>
        /// Only records the flag; OnRenderFrame skips all drawing while it is true, until
        /// OnDeviceRestored or OnViewReset clears it.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public void SetDeviceLost(bool value)
        {
            this.deviceLost = value;
        }

		/// <summary>
		/// Returns the PanelBuilder stored by AttachScene rather than a value kept by the base
		/// class.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public override CadObject Scene() {
			return this.scene;
		}

		/// <summary>
		/// The value is cast to PanelBuilder after the base setter has run, so any other CadObject
		/// throws InvalidCastException once the base state has already changed.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public override void SetScene(CadObject value) {
			base.SetScene(value);
			this.AttachScene((PanelBuilder)value);
		}

		/// <summary>
		/// Returns the ElementBuilder stored by AttachDocument.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public override Workbook Document() {
			return this.elementBuilder;
		}

		/// <summary>
		/// Same rule as SetScene: the value must be an ElementBuilder, and the base setter runs
		/// before the cast.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public override void SetDocument(Workbook value) {
			base.SetDocument(value);
			this.AttachDocument((ElementBuilder)value);
		}

		[System.Runtime.CompilerServices.SpecialName]
		public ViewMode GetMode() {
			return this.mode;
		}

		/// <summary>
		/// Reports drawScene, the flag OnRenderFrame checks before drawing the scene.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public bool IsDirty() {
			return this.drawScene;
		}

		/// <summary>
		/// Returns early when the value is unchanged, so repeated calls queue no extra frame. It
		/// needs the renderer, which is set in OnDeviceCreated.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public void SetDirty(bool value) {
			if (this.drawScene == value) {
				return;
			}
			this.drawScene = value;
			this.renderer.RenderFrame();
		}

		/// <summary>
		/// When true, OnRenderFrame draws the scene a second time with the material colour source
		/// set to Current.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public void SetDrawMaterial(bool value) {
			if (this.drawMaterial == value) {
				return;
			}
			this.drawMaterial = value;
			this.renderer.RenderFrame();
		}

        public event EventHandler ChangedEvent;

        /// <summary>
        /// Raised from OnSceneChanged; the null check skips raising the event when no handlers are
        /// attached.
        /// </summary>
        protected void OnChanged()
        {
            if (ChangedEvent != null)
            {
                ChangedEvent(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Lets OnRendererShutdown run Release at most once.
        /// </summary>
        bool closed;
        bool deviceLost;

        /// <summary>
        /// The sender must be the SceneRenderer; it becomes the renderer used by every other
        /// handler, and a first frame is rendered right after setup.
        /// </summary>
        public void OnDeviceCreated(object sender, EventArgs e)
        {
            renderer = (SceneRenderer)sender;
            Initialize();
            renderer.RenderFrame();
        }

        /// <summary>
        /// Called from Initialize and OnViewReset. In both, ApplyLights runs afterwards and turns
        /// ZEnable back on, so the depth test ends up enabled.
        /// </summary>
        void ApplyRenderStates()
        {
            renderer.ZEnable = false;

            renderer.CullMode = CullMode.None;
            renderer.Lighting = true;
            renderer.Fog = true;

            renderer.Blend = ShadeMode2.Bilinear;
            renderer.SecondBlend = ShadeMode2.Bilinear;
            renderer.Specular = true;

            renderer.FillMode = CullMode2.ColorArg1;

            renderer.ShadeMode = CullMode2.ColorArg2;
            renderer.Projection = SamplerStage.Add;
        }

        bool initialized;
        /// <summary>
        /// initialized stays false while setup runs, so OnRenderFrame draws nothing half-built. The
        /// camera must exist before renderer.Camera is set. The scene and grid attach to the
        /// renderer before initialized becomes true. The section plane and contour set are prepared
        /// afterwards, and SetActive(false) is called last.
        /// </summary>
        void Initialize()
        {
            initialized = false;
            ApplyRenderStates();
            // The renderer's Initialized event is routed to OnRendererShutdown, which calls
            // Release once.
            renderer.Initialized += new EventHandler(OnRendererShutdown);
            camera = new CameraController2(renderer);
            renderer.Camera = camera;
            // Each camera size change re-aims the main light through OnCameraSizeChanged.
            camera.AddSizeChanged(new EventHandler(OnCameraSizeChanged));

            colorBar = new ColorBarRenderer(renderer);
            // Both ends of the colour bar come from the property bag and fall back to greys of 170
            // and 200 per channel when no stored value is found.
            colorBar.StartColor = PropertyBag2.Instance.GetColorOrDefault(StringDecoder.DecodeText(1401822781), Color.FromRgb(170, 170, 170));
            colorBar.EndColor = PropertyBag2.Instance.GetColorOrDefault(StringDecoder.DecryptString3(871140332), Color.FromRgb(200, 200, 200));

            // Rebuild runs after both colours are set, so the bar uses the final pair.
            colorBar.Rebuild();

            ApplyMaterial();
            ApplyLights();
            scene.LoadScene(renderer);
            grid.Attach(renderer);
            initialized = true;
            sectionPlane.SetDevice(scene.Style);
            sectionContours = new ContourSet(StringDecoder.DecryptString(428062858), scene.Style, true);
            SetActive(false);
        }

        Material material;

        /// <summary>
        /// White ambient and diffuse leave the colour of lit surfaces to the two lights.
        /// </summary>
        void ApplyMaterial()
        {
            material = new Material();
            material.Ambient = new Color4(1, 1, 1, 1);
            material.Diffuse = new Color4(1, 1, 1, 1);
            renderer.SetMaterial(material);
        }

        Light mainLight;
        Light fillLight;
        /// <summary>
        /// Two directional lights fill slots 0 and 1. SlimDX Color4 takes alpha first, so the main
        /// light is 0.75 grey and the fill light is 0.25 grey, and together they sum to 1.0.
        /// Normalizing (1, -1, 1) gives about 0.577 per component.
        /// </summary>
        void ApplyLights()
        {
            renderer.ZEnable = true;

            mainLight = new Light();
            mainLight.Type = LightType.Directional;
            mainLight.Diffuse = new Color4(1, 0.75f, 0.75f, 0.75f);
            mainLight.Direction = Vector3.Normalize(new Vector3(1, -1, 1));
            renderer.SetLight(0, mainLight);
            renderer.SetLightEnabled(0);

            fillLight = new Light();
            fillLight.Type = LightType.Directional;
            fillLight.Diffuse = new Color4(1, 0.25f, 0.25f, 0.25f);
            fillLight.Direction = new Vector3(-1, -1, 1);
            renderer.SetLight(1, fillLight);
            renderer.SetLightEnabled(1);

            // FromScRgb also takes alpha first, so this is opaque black.
            renderer.Color = System.Windows.Media.Color.FromScRgb(1, 0, 0, 0);
        }

        void OnCameraSizeChanged(object sender, EventArgs e)
        {
            // For example, an origin of (0,0,10) and a center of (0,0,0) give (0,0,1) after
            // normalizing.
            Vector3D direction;
            direction = camera.Origin - camera.Center;
            direction.Normalize();
            // The main light is turned to shine from the camera's center toward its origin, each
            // time the camera size changes.
            mainLight.Direction = new Vector3((float)direction.X, (float)direction.Y, (float)direction.Z);
            // Light is a struct, so changing mainLight has no effect until it is passed to slot 0
            // again.
            renderer.SetLight(0, mainLight);
        }

        /// <summary>
        /// Device resources are released as soon as the device is lost, and are not rebuilt by
        /// OnDeviceRestored.
        /// </summary>
        public void OnDeviceLost(object sender, EventArgs e)
        {
            Release();
        }

        void Release()
        {
            // The guard makes a second call do nothing, for example a device loss followed by
            // shutdown. Clearing initialized first also stops OnRenderFrame from drawing released
            // objects.
            if (initialized == false) return;
            initialized = false;
            if (colorBar != null)
            {
                colorBar.Dispose();
                colorBar = null;
            }
            scene.Detach();
            grid.Release();
            sectionPlane.Dispose();
            sectionContours.Dispose();
            FileLogger.Acknowledge(StringDecoder.ResolveCachedString(1265197004));
        }

        /// <summary>
        /// Only clears the flag; nothing released by Release is recreated here.
        /// </summary>
        public void OnDeviceRestored(object sender, EventArgs e)
        {
            deviceLost = false;
        }

        /// <summary>
        /// A Direct3D 9 device reset drops render states, material and lights, so all three are
        /// applied again.
        /// </summary>
        public void OnViewReset(object sender, EventArgs e)
        {
            deviceLost = false;
            ApplyRenderStates();
            ApplyMaterial();
            ApplyLights();
        }

        /// <summary>
        /// Draw order is colour bar update, camera reset, scene, optional material pass, grid, and
        /// then section geometry last so it lies over the rest. No frame is drawn while the device
        /// is lost or before Initialize completes.
        /// </summary>
        public void OnRenderFrame(object sender, EventArgs e)
        {
            if (deviceLost == true) return;

            if (initialized == false) return;

            if (colorBar != null)
            {
                colorBar.Update();
            }

            camera.Reset();

            if (drawScene == true)
            {
                scene.Draw();
            }

            if (drawMaterial == true)
            {
                // The second pass takes its colour from the Current material source; resetting to
                // Diffuse afterwards keeps the grid and section drawing on the normal source.
                renderer.MaterialSource = MaterialColorSource.Current;
                scene.Draw();

                renderer.MaterialSource = MaterialColorSource.Diffuse;
            }

            grid.Render();

            // The section plane and contours are drawn only while in Section mode, which
            // ClearSelection sets.
            if (mode == ViewMode.Section)
            {
                sectionPlane.UploadBuffers();
                this.sectionContours.Render();
            }
        }

        void OnRendererShutdown(object sender, EventArgs e)
        {
            if (closed == false)
            {
                closed = true;
                Release();
            }
        }

        /// <summary>
        /// Both button states are cleared on leave, so a button released outside the control does
        /// not leave the camera running or enabled.
        /// </summary>
        public void OnMouseLeave(object sender, MouseEventArgs e)
        {
            camera.Running = leftDown = false;
            camera.Enabled = rightDown = false;
        }

        public void OnMouseHover(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Both the down and up handlers read the real button states: the left button drives
        /// camera.Running and the right button drives camera.Enabled.
        /// </summary>
        public void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            camera.Running = leftDown = e.LeftButton == MouseButtonState.Pressed;
            camera.Enabled = rightDown = e.RightButton == MouseButtonState.Pressed;
        }

        public void OnMouseUpState(object sender, MouseButtonEventArgs e)
        {
            camera.Running = leftDown = e.LeftButton == MouseButtonState.Pressed;
            camera.Enabled = rightDown = e.RightButton == MouseButtonState.Pressed;
        }

        /// <summary>
        /// Panning forces the right-button state on and renders at once for immediate feedback.
        /// </summary>
        public void OnPanStarted(object sender, MouseButtonEventArgs e)
        {
            camera.Enabled = rightDown = true;
            renderer.RenderFrame();
        }

        public void OnPanEnded(object sender, MouseButtonEventArgs e)
        {
            camera.Enabled = rightDown = false;
        }

        /// <summary>
        /// The wheel delta goes to the camera with false as the second argument, and the frame is
        /// redrawn.
        /// </summary>
        public void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            camera.Recalculate(e.Delta, false);
            renderer.RenderFrame();
        }

        bool drawScene;
        bool drawMaterial;
        ViewMode mode;
        PanelBuilder scene;
        ElementList elements;
        ElementBuilder elementBuilder;
        EntryCollection entries;

        /// <summary>
        /// moveStart holds the previous move's screen-converted position, lastPosition is set on
        /// mouse down, and dragOrigin is rebuilt from moveStart on each move with Z set to 0.
        /// </summary>
        bool rightDown;
        bool leftDown;
        Point moveStart;
        Point lastPosition;
        Point3D dragOrigin;
        /// <summary>
        /// In None or Section mode a left press starts camera motion. Selected items get OnLoaded.
        /// Only in Move mode is a pick ray cast from the cursor into the scene.
        /// </summary>
        public void OnMouseDownSelect(object sender, MouseButtonEventArgs e)
        {
            if (mode == ViewMode.None || mode == ViewMode.Section)
            {
                camera.Running = true;
            }

            this.leftDown = true;

            foreach (PathNode item in scene.Selected)
            {
                item.OnLoaded();
            }

            Point position = e.GetPosition(sender as Control);

            SlimDX.Vector2 screen = camera.ToScreen(position.X, position.Y);

            // mousePosition keeps the converted coordinates so that OnMouseMove can compare
            // against it.
            mousePosition = new Point(screen.X, screen.Y);
            lastPosition = mousePosition;

            if (mode == ViewMode.Move)
            {
                // The projected point and the view normal have their Z negated. The ray end lies
                // MaxZoom units from the start, against the normal.
                Vector3D projected = ((CameraController2)camera).ProjectScreenPointAlt((int)position.X, (int)position.Y, camera.MinZoom);
                Point3D rayStart = new Point3D(projected.X, projected.Y, -projected.Z);
                Vector3D normal = ((CameraController2)camera).GetNormal();
                normal.Z = -normal.Z;

                Point3D rayEnd = rayStart - camera.MaxZoom * normal;

                Vector3D center = Point3DExtensions.ToVector(camera.Center);
                Vector3D origin = Point3DExtensions.ToVector(camera.Origin);
                // When the camera's MinZoom flag is set, center and origin are flipped on Z as
                // well, matching the ray.
                if (((CameraController2)camera).MinZoom)
                {
                    center.Z = -center.Z;
                    origin.Z = -origin.Z;
                }

                PathNode hit = null;

                // Only visible layers are tested. The smallest intersection distance wins, and on
                // a tie the first node found is kept.
                double nearest = double.MaxValue;

                foreach (Layer3 layer in sceneObject.Parts)
                {
                    if (!layer.IsVisible)
                        continue;
                    foreach (PathNode node in layer)
                    {
                        double distance = 0;
                        if (node.TryIntersect(rayStart, rayEnd, ref distance))
                        {
                            if (distance < nearest)
                            {
                                hit = node;
                                nearest = distance;
                            }
                        }
                    }
                }

                // The selection is cleared even when nothing is hit, so clicking empty space
                // deselects.
                sceneObject.ClearSelection();
                if (hit != null) { sceneObject.SelectItem(hit); }

                // The ray element is created once and then reused: later clicks overwrite its two
                // points and call Finish again.
                if (pickRay == null)
                {
                    pickRay = new SceneElement(StringDecoder.DecryptString3(871140242), sceneObject.Style);
                    pickRay.AddPoint2(rayStart);
                    pickRay.AddPoint2(rayEnd);
                    pickRay.SetFillColor(StrokeRenderer.SelectNamedColor(864, 859));
                }
                pickRay.GetPointSet()[0] = rayStart;
                pickRay.GetPointSet()[1] = rayEnd;
                pickRay.Finish();

                // The view axis from the camera center to its origin is handled the same way,
                // drawn in black.
                if (viewAxis == null)
                {
                    viewAxis = new SceneElement(StringDecoder.DecodeString4(978986909), sceneObject.Style);
                    viewAxis.AddPoint2(Point3DExtensions.VectorToPoint(center));
                    viewAxis.AddPoint2(Point3DExtensions.VectorToPoint(origin));
                    viewAxis.SetFillColor(System.Windows.Media.Colors.Black);
                }
                viewAxis.GetPointSet()[0] = Point3DExtensions.VectorToPoint(center);
                viewAxis.GetPointSet()[1] = Point3DExtensions.VectorToPoint(origin);
                viewAxis.Finish();
            }

            renderer.RenderFrame();
        }

        /// <summary>
        /// Ignored in Measure mode. A drag moves an item only when exactly one item is selected, it
        /// is a ResourceDisposer, the left button is held, and the mode is Move.
        /// </summary>
        public void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (mode == ViewMode.Measure) return;

            Point position = e.GetPosition(sender as Control);

            camera.MoveToXY(position.X, position.Y);

            dragOrigin = new Point3D(moveStart.X, moveStart.Y, 0);

            if (scene.Selected.Count == 1 && leftDown && mode == ViewMode.Move && scene.Selected[0] is ResourceDisposer)
            {
                ResourceDisposer target = (ResourceDisposer)scene.Selected[0];

                Vector3D previous = ((CameraController2)camera).ProjectScreenPointAlt((int)mousePosition.X, (int)mousePosition.Y, camera.MinZoom);
                Vector3D current = ((CameraController2)camera).ProjectScreenPointAlt((int)position.X, (int)position.Y, camera.MinZoom);

                // If both projected points are equal, no rebuild happens. Otherwise the target is
                // rebuilt at the current point, and mousePosition takes the raw control position.
                if (previous != current)
                {
                    target.Rebuild(Point3DExtensions.VectorToPoint(current), true);

                    mousePosition = position;
                }
            }

            // The converted position is stored for the next move's dragOrigin.
            Vector2 screen = camera.ToScreen(position.X, position.Y);
            moveStart.X = screen.X;
            moveStart.Y = screen.Y;

            renderer.RenderFrame();
        }

        public void OnMouseUpSelect(object sender, MouseButtonEventArgs e)
        {
            if (mode == ViewMode.None || mode == ViewMode.Section)
            {
                camera.Running = false;
            }

            this.leftDown = false;

            // A copy of the selection is enumerated so that OnUnloaded handlers that change the
            // selection do not break the foreach.
            List<PathNode> selected = new List<PathNode>(scene.Selected);
            foreach (PathNode item in selected)
            {
                item.OnUnloaded();
            }

            renderer.RenderFrame();
        }

        /// <summary>
        /// Shift sets the camera highlight. P toggles the camera's MinZoom flag through SetActive.
        /// L, R, T and B call camera methods directly. No frame is rendered here.
        /// </summary>
        public void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LeftShift || e.Key == Key.RightShift)
            {
                camera.Highlighted = true;
            }

            if (e.Key == Key.P)
            {
                ((CameraController2)camera).SetActive(!((CameraController2)camera).MinZoom);
            }

            if (e.Key == Key.L)
            {
                camera.OnMouseMove();
            }

            if (e.Key == Key.R)
            {
                camera.OnMouseWheel();
            }
            if (e.Key == Key.T)
            {
                camera.OnMouseDown();
            }
            if (e.Key == Key.B)
            {
                camera.OnMouseUp();
            }
        }

        public void OnKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LeftShift || e.Key == Key.RightShift)
            {
                camera.Highlighted = false;
            }

            // The camera moves one pixel left or right of the view center; with an 800×600 view,
            // Left gives (399, 300) and Right gives (401, 300).
            if (e.Key == Key.Left)
            {
                camera.MoveToXY(renderer.Width / 2 - 1, renderer.Height / 2);
                renderer.RenderFrame();
            }

            if (e.Key == Key.Right)
            {
                camera.MoveToXY(renderer.Width / 2 + 1, renderer.Height / 2);
                renderer.RenderFrame();
            }
        }

        void AttachScene(PanelBuilder value)
        {
            // The previous scene is unsubscribed, so it no longer fires into this controller.
            if (scene != null)
            {
                scene.Changed -= new EventHandler(OnSceneChanged);
                scene.Updated -= new EventHandler(OnSceneUpdated);
                scene.Moved -= new EventHandler(OnSceneMoved);
                scene.Invalidated -= new HitEventHandler(OnInvalidated);
            }

            // value must not be null, since its Parts are read at once. The controller is set as
            // the scene's History.
            scene = value;
            elements = value.Parts;
            value.Changed += new EventHandler(OnSceneChanged);
            value.Updated += new EventHandler(OnSceneUpdated);
            value.Moved += new EventHandler(OnSceneMoved);
            value.Invalidated += new HitEventHandler(OnInvalidated);
            value.History = (BaseTool)this;
        }

        void OnSceneUpdated(object sender, EventArgs e)
        {
            // The null check covers a scene attached before the device exists. Updated only
            // redraws, while Changed also raises ChangedEvent.
            if (renderer != null)
            {
                renderer.RenderFrame();
            }
        }

        void OnSceneChanged(object sender, EventArgs e)
        {
            if (renderer != null)
            {
                renderer.RenderFrame();
            }
            OnChanged();
        }

        /// <summary>
        /// A scene move triggers Refresh rather than a direct frame render.
        /// </summary>
        void OnSceneMoved(object sender, EventArgs e)
        {
            Refresh();
        }

        void AttachDocument(ElementBuilder value)
        {
            if (elementBuilder != null)
            {
                elementBuilder.RemoveRefreshedHandler(new EventHandler(OnSceneChanged));
                elementBuilder.AddSheetAddedHandler(new EventHandler(OnSceneUpdated));
                elementBuilder.RemoveUpdatedHandler(new HitEventHandler(OnInvalidated));
                elementBuilder.RemoveSheetsChangedHandler(new EventHandler(OnSheetsChanged));
            }

            // The document's sheet collection is cached in entries, and four handlers are
            // attached, following the same pattern as AttachScene.
            elementBuilder = value;
            entries = value.Sheets2();

            value.AddRefreshedHandler(new EventHandler(OnSceneChanged));
            value.AddModifiedHandler(new EventHandler(OnSceneUpdated));
            value.AddUpdatedHandler(new HitEventHandler(OnInvalidated));
            value.AddSheetsChangedHandler(new EventHandler(OnSheetsChanged));
        }

        /// <summary>
        /// No renderer exists yet. The section plane is created here so that Initialize can call
        /// SetDevice on it.
        /// </summary>
        public ViewportController()
        {
            initialized = false;

            mode = ViewMode.None;
            sectionPlane = new SceneBuilder();

            drawScene = true;

            drawMaterial = false;

            sectionItems = new System.Collections.Generic.List<PathNode>();
        }

        /// <summary>
        /// sectionItems holds the items tagged with the section offset. ClearSelection and
        /// DeselectAll clear their tags.
        /// </summary>
        List<PathNode> sectionItems;
        SceneElement pickRay;
        SceneElement viewAxis;
        SceneBuilder sectionPlane;
        ContourSet sectionContours;

        /// <summary>
        /// Tags from any earlier section are cleared first. The selection is refreshed if it is
        /// empty, and Dimension items are dropped. If any items remain, a Hit is added, a section
        /// is built just below the top of their bounds, and the mode switches to Section.
        /// </summary>
        public void ClearSelection()
        {
            if (sectionItems.Count > 0)
            {
                foreach (PathNode item in sectionItems)
                    item.SetTag(null);
                sectionItems.Clear();
            }

            if (scene.Selected.Count == 0) scene.RefreshSelection();

            List<PathNode> items = new List<PathNode>(scene.Selected);
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].GetAnchor() != ElementKind.Dimension)
                    continue;

                // RemoveAt(i--) keeps i on the element that moved into the removed slot.
                items.RemoveAt(i--);
            }

            if (items.Count > 0)
            {
                System.Windows.Media.Media3D.Rect3D bounds = scene.GetBounds(items);

                Hit hit = new Hit();
                hit.Visible = true;
                hit.Snap = true;
                hit.Format = DocumentManager.Instance.Find(StringDecoder.DecodeString2(417595633));
                hit.Height = bounds.Z + bounds.SizeZ;
                hit.Horizontal = true;

                hit.ShowLabel = true;
                hit.Filled = false;
                hit.ShowValue = true;
                hit.Snap = false;

                AddHit(hit);

                // The height is the top minus 1% of the depth; for example, Z = 0 and SizeZ = 10
                // give 9.9, so the plane cuts just inside the top.
                SetCameraDistance(bounds.Z + bounds.SizeZ - bounds.SizeZ * 0.01);

                mode = ViewMode.Section;
            }
        }

        /// <summary>
        /// Builds a horizontal plane at the given Z over the selection's XY bounds. The contours
        /// are recomputed by slicing the selection there with normal (0,0,-1), and every tracked
        /// item is retagged.
        /// </summary>
        public void SetCameraDistance(double height)
        {
            sectionPlane.SetVisible(false);

            Rect3D bounds = scene.GetBounds(scene.Selected);
            Rect area = new Rect(bounds.X, bounds.Y, bounds.SizeX, bounds.SizeY);

            // Each side grows by a twentieth; for example, a width of 100 grows by 5 on each side
            // to 110.
            area.Inflate(bounds.SizeX / 20, bounds.SizeY / 20);

            {
                sectionPlane.SetDevice(scene.Style);
                sectionPlane.SetStartPoint(new System.Windows.Media.Media3D.Point3D(area.X, area.Y, height));
            }

            {
                sectionPlane.SetEndPoint(new System.Windows.Media.Media3D.Point3D(area.X + area.Width, area.Y + area.Height, height));
            }

            {
                sectionPlane.SetSegmentCount(3);

                sectionPlane.BuildMesh();

                sectionPlane.SetVisible(true);
            }

            {
                // The contour set is marked unloaded while its bounds list is replaced, and loaded
                // again once GetAnchor has run.
                sectionContours.SetLoaded(false);
                sectionContours.SetFillColor(OperationList.SelectNamedColor(1006, 913));
            }
            sectionContours.GetViewBounds().Clear();
            sectionContours.GetViewBounds().AddRange(scene.BuildSegments(scene.Selected, new Point3D(0, 0, height), new Point3D(0, 0, -1)));

            sectionContours.GetAnchor();

            {
                sectionContours.SetLoaded(true);
            }

            foreach (PathNode item in scene.Selected)
            {
                // Contains prevents duplicates, so repeated calls keep one entry per item, and
                // items from earlier calls stay tagged.
                if (sectionItems.Contains(item)) continue;

                sectionItems.Add(item);
            }

            foreach (PathNode item in sectionItems)
            {
                // Each tag holds 0 and an offset of -height on Z.
                item.SetTag(new object[] { 0, new System.Windows.Media.Media3D.Point3D(0, 0, -height) });
            }

            renderer.RenderFrame();
        }

        void OnSheetsChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Forwards hits from both the scene and the document to OnHit.
        /// </summary>
        void OnInvalidated(object sender, Hit e)
        {
            OnHit(e);
        }

        /// <summary>
        /// Clears the section tags and the mode, then calls Reset.
        /// </summary>
        public void DeselectAll()
        {
            foreach (PathNode item in sectionItems)
                item.SetTag(null);
            sectionItems.Clear();

            mode = ViewMode.None;

            Reset();
        }

        /// <summary>
        /// Each ApplyCommand method refreshes an empty selection and then asks the document to
        /// build one element kind from sceneObject.
        /// </summary>
        public void ApplyCommandA()
        {
            if (sceneObject.Selected.Count == 0) sceneObject.RefreshSelection();
            elementBuilder.CreateSection(sceneObject);
        }

        public void ApplyCommandB()
        {
            if (sceneObject.Selected.Count == 0) sceneObject.RefreshSelection();
            elementBuilder.CreateRows(sceneObject);
        }

        public void ApplyCommandC()
        {
            if (sceneObject.Selected.Count == 0) sceneObject.RefreshSelection();
            elementBuilder.CreateParagraph(sceneObject);
        }

        public void ApplyCommandD()
        {
            if (sceneObject.Selected.Count == 0) sceneObject.RefreshSelection();
            elementBuilder.CreateImage(sceneObject);
        }

        public void ApplyCommandE()
        {
            if (sceneObject.Selected.Count == 0) sceneObject.RefreshSelection();
            elementBuilder.CreateRun(sceneObject);
        }

        /// <summary>
        /// The mode setters only store the value; it takes effect on the next mouse events and
        /// frames.
        /// </summary>
        public void SetModeMove()
        {
            mode = ViewMode.Move;
        }

        public void SetModeNone()
        {
            mode = ViewMode.None;
        }

        public void SetModeRotate()
        {
            mode = ViewMode.Rotate;
        }

        public void CancelSection()
        {
            DeselectAll();
        }

        /// <summary>
        /// Only works in Section mode. It copies the current contour bounds into a new set coloured
        /// like the active child and hands it to that child; sectionContours itself is left
        /// unchanged.
        /// </summary>
        public void CommitSection()
        {
            if (mode != ViewMode.Section)
                return;

            ContourSet contours = new ContourSet(StringDecoder.DecodeString4(978986909), scene.Style, true);

            contours.GetViewBounds().AddRange(sectionContours.GetViewBounds());

            contours.SetFillColor(scene.ActiveChild.FillColor);
            contours.GetAnchor();
            contours.SetLoaded(true);
            contours.ApplyHostCanvas(scene.ActiveChild);
        }

        /// <summary>
        /// Acts only in Section mode with absolute set to true. The value is converted, with the
        /// plane's current length as the fallback; an equal height returns without rebuilding.
        /// </summary>
        public void SetSectionHeight(object value, bool absolute = false)
        {
            if (mode != ViewMode.Section)
                return;

            if (!absolute)
                return;

            double height = ValueConverter.ToDouble(value, sectionPlane.GetLength());

            if (height == sectionPlane.GetLength())
            {
                return;
            }
            {
                SetCameraDistance(height);
            }
        }
    }
}
