/*
 * Drives a Direct3D viewport through a host object that is captured when OnRendererReady fires.
 * Initialize sets render states, a material and two directional lights, builds the view and
 * gradient background, and creates two render targets. ReleaseResources undoes this when rendering
 * stops or the app shuts down. Mouse, wheel and key handlers pass button state, scroll and pointer
 * position to the view, and they request a redraw while a tool is set but not ready.
 * OnRendererReady must run first, because every other handler uses host and view.
 */
namespace Geometry
{
	public class ViewportController : IEditable
	{
		/// <summary>
		/// Set only in OnRendererReady from the event sender, and null until then.
		/// </summary>
		private D3DFontHost host;
		/// <summary>
		/// When true, HandleRedraw returns at once. HandleFrameUpdate and HandleReset clear it.
		/// </summary>
		private bool isSuspended;
		private bool rightButtonPressed;
		private bool leftButtonPressed;
		/// <summary>
		/// Holds the last mouse position in world coordinates, written by HandleMouseMove.
		/// </summary>
		private System.Windows.Point cursorPoint;
		/// <summary>
		/// World-space point where the last pan press happened.
		/// </summary>
		private System.Windows.Point panStartPoint;
		private GradientBar gradientBar;
		private ViewBase view;
		private System.Windows.Media.Media3D.Point3D cursorPosition;
		private VertexBufferManager primaryBuffer;
		private VertexBufferManager secondaryBuffer;
		private ActiveTool tool;
		private SlimDX.Direct3D9.Material material;
		private SlimDX.Direct3D9.Light keyLight;
		private SlimDX.Direct3D9.Light fillLight;
		/// <summary>
		/// When not empty, each handle is drawn through secondaryBuffer in HandleRedraw, using an
		/// index count taken from the host.
		/// </summary>
		private ResourceHandle firstHandle;
		private ResourceHandle secondHandle;
		/// <summary>
		/// Set at the end of Initialize and cleared first in ReleaseResources, so a second release
		/// (stop followed by shutdown) does nothing.
		/// </summary>
		private bool initialized;
		/// <summary>
		/// Invoked by OnRefreshed after the background colour is updated.
		/// </summary>
		private System.EventHandler refreshed;

		public event System.EventHandler ViewChanged2;

		/// <summary>
		/// Write-only. Setting true makes HandleRedraw skip frames until the next frame update or
		/// reset.
		/// </summary>
		public bool IsSuspended
		{
			set
			{
				this.isSuspended = value;
			}
		}
		public ViewBase Pointer
		{
			get
			{
				return this.view;
			}
		}
		/// <summary>
		/// Needs gradientBar, which exists only after Initialize. Each set recomputes the host
		/// background through OnRefreshed.
		/// </summary>
		public System.Windows.Media.Color TopColor
		{
			set
			{
				this.gradientBar.SetStartColor(value);
				this.OnRefreshed(System.EventArgs.Empty);
			}
		}
		public System.Windows.Media.Color BottomColor
		{
			set
			{
				this.gradientBar.SetEndColor(value);
				this.OnRefreshed(System.EventArgs.Empty);
			}
		}
		/// <summary>
		/// Assigning the current tool is a no-op, so it isn't disposed while still in use.
		/// Otherwise the old tool is disposed, the host is redrawn if present, and ViewChanged2 is
		/// raised.
		/// </summary>
		public ActiveTool Tool
		{
			get
			{
				return this.tool;
			}
			set
			{
				if (this.tool == value)
				{
					return;
				}
				bool flag = this.tool != null;
				if (flag)
				{
					this.tool.Dispose();
				}

				this.tool = value;
				if (this.host != null)
				{
					this.host.Refresh();
				}
				this.OnViewChanged(System.EventArgs.Empty);
			}
		}
		protected void OnRefreshed(System.EventArgs e)
		{
			// Equal start and end colours give a flat background of that colour. Otherwise the
			// colour from SubmitEventArgs.GetColor is used.
			if (gradientBar.GetStartColor() == gradientBar.GetEndColor())
			{
				this.host.SetBackgroundColor(gradientBar.GetStartColor());
			}
			else
			{
				this.host.SetBackgroundColor(SubmitEventArgs.GetColor(74, 56));
			}

			if (refreshed != null)
			{
				refreshed(this, e);
			}
		}
		protected void OnViewChanged(System.EventArgs e)
		{
			// Copying to a local means a handler removed between the check and the call can't
			// cause a null invocation.
			System.EventHandler eventHandler = ViewChanged2;
			if (eventHandler != null)
			{
				eventHandler(this, e);
			}
		}
		public ViewportController()
		{
			this.gradientBar = null;
		}
		/// <summary>
		/// Reapplied by Initialize, HandleFrameUpdate and HandleReset, so the host returns to this
		/// same state set each time. Material and lights come last.
		/// </summary>
		private void ConfigureRenderStates()
		{
			this.host.SetLightingEnabled(true);
			this.host.SetDepthTestEnabled(true);
			this.host.SetBlendMode(BlendMode.One);
			this.host.SetDepthWriteEnabled(true);
			this.host.SetAlphaBlendEnabled(true);
			this.host.SetFrontFill(FillStyle.Solid);
			this.host.SetBackFill(FillStyle.Solid);
			this.host.SetAntialiasEnabled(true);
			this.host.SetDestinationOption(ChartOption.InverseDestinationColor);
			this.host.SetCachedState(ChartOption.DestinationAlpha);
			this.host.SetShadingMode(ShadingMode.Flat);
			this.SetupMaterial();
			this.SetupLights();
		}
		private void Initialize()
		{
			this.ConfigureRenderStates();
			this.host.AddRendering(new System.EventHandler(this.HandleRenderingStopped));

			this.view = new ViewManipulator(this.host);
			this.host.SetView(this.view);
			this.view.LayoutChanged += new System.EventHandler(this.UpdateLightDirection);
			this.gradientBar = new GradientBar(this.host);

			// Stored colours are used when present, with greys 170 and 200 as the fallbacks.
			this.gradientBar.SetStartColor(SettingsStore2.FieldAccessor.Get("SelectBoxColor", System.Windows.Media.Color.FromRgb(170, 170, 170)));
			this.gradientBar.SetEndColor(SettingsStore2.FieldAccessor.Get("SelectBoxColorLeft", System.Windows.Media.Color.FromRgb(200, 200, 200)));

			// A stored start colour equal to the PathImporter.PickColor result is replaced by the
			// default and written back, so the next load reads the default.
			if (this.gradientBar.GetStartColor() == PathImporter.PickColor(518, 611))
			{
				this.gradientBar.SetStartColor(System.Windows.Media.Color.FromRgb(170, 170, 170));
				SettingsStore2.FieldAccessor.Set("SelectBoxColor", this.gradientBar.GetStartColor());
			}
			if (this.gradientBar.GetEndColor() == PathImporter.PickColor(283, 382))
			{
				this.gradientBar.SetEndColor(System.Windows.Media.Color.FromRgb(200, 200, 200));

				SettingsStore2.FieldAccessor.Set("SelectBoxColorLeft", this.gradientBar.GetEndColor());
			}

			// Runs only after both colours are final.
			this.gradientBar.Rebuild();

			this.primaryBuffer = this.host.CreateRenderTarget();
			this.secondaryBuffer = this.host.CreateRenderTarget();

			if (tool != null)
			{
				tool.SetSource(this.host);
			}

			// Set before RefreshLighting, which reads view; view exists by this point.
			initialized = true;
			RefreshLighting();
			Logger2.Log("UPDATE:OK");
		}
		/// <summary>
		/// White ambient and diffuse leave shading to the lights.
		/// </summary>
		private void SetupMaterial()
		{
			this.material = default(SlimDX.Direct3D9.Material);
			this.material.Ambient = new SlimDX.Color4(1f, 1f, 1f, 1f);
			this.material.Diffuse = new SlimDX.Color4(1f, 1f, 1f, 1f);
			this.host.SetMaterial(this.material);
		}
		/// <summary>
		/// Light 0 is a white directional light starting along normalize(0,-1,1) ≈
		/// (0,-0.707,0.707); UpdateLightDirection later replaces this. Light 1 uses SlimDX's
		/// (alpha, red, green, blue) order, giving a quarter-intensity grey. Ambient is opaque
		/// black.
		/// </summary>
		private void SetupLights()
		{
			this.host.SetLightingEnabled(true);
			keyLight = default(SlimDX.Direct3D9.Light);
			keyLight.Type = SlimDX.Direct3D9.LightType.Directional;
			keyLight.Diffuse = new SlimDX.Color4(1f, 1f, 1f, 1f);
			keyLight.Direction = SlimDX.Vector3.Normalize(new SlimDX.Vector3(0f, -1f, 1f));
			this.host.SetLight(0, this.keyLight);
			this.host.EnableLight(0);
			this.fillLight = default(SlimDX.Direct3D9.Light);
			fillLight.Type = SlimDX.Direct3D9.LightType.Directional;
			fillLight.Diffuse = new SlimDX.Color4(1f, 0.25f, 0.25f, 0.25f);
			this.fillLight.Direction = SlimDX.Vector3.Normalize(new SlimDX.Vector3(0f, -1f, 1f));

			this.host.SetLight(1, this.fillLight);

			this.host.EnableLight(1);
			this.host.SetAmbientLight(System.Windows.Media.Color.FromScRgb(1f, 0f, 0f, 0f));
		}
		/// <summary>
		/// Points the key light along the vector from target to origin, so it follows the camera.
		/// Example: origin (0,0,10) and target (0,0,0) give (0,0,1). Only light 0 changes.
		/// </summary>
		private void UpdateLightDirection(object sender, System.EventArgs e)
		{
			System.Windows.Media.Media3D.Vector3D vector3D = view.Origin3D - view.Target3D;
			vector3D.Normalize();
			this.keyLight.Direction = new SlimDX.Vector3((float)vector3D.X, (float)vector3D.Y, (float)vector3D.Z);
			this.host.SetLight(0, this.keyLight);
		}
		public void RefreshLighting()
		{
			// The handler ignores sender and e, so nulls are fine here.
			this.UpdateLightDirection(null, null);
		}
		/// <summary>
		/// The guard means only the first of rendering-stopped or shutdown releases the gradient
		/// bar, both buffers and the tool.
		/// </summary>
		private void ReleaseResources()
		{
			if (!initialized)
			{
				return;
			}
			initialized = false;

			if (gradientBar != null)
			{
				gradientBar.Dispose();
			}
			gradientBar = null;
			if (primaryBuffer != null)
			{
				primaryBuffer.Dispose();
				primaryBuffer = null;
			}
			if (secondaryBuffer != null)
			{
				secondaryBuffer.Dispose();
				secondaryBuffer = null;
			}
			if (tool != null)
			{
				tool.Dispose();
			}
			Logger2.Log("DISPOSE:OK");
		}
		public void OnRendererReady(object sender, System.EventArgs e)
		{
			// The sender must be a D3DFontHost, or the cast throws InvalidCastException.
			this.host = (D3DFontHost)sender;
			this.Initialize();
			this.host.Refresh();
		}
		private void HandleRenderingStopped(object sender, System.EventArgs e)
		{
			this.ReleaseResources();
		}
		public void HandleShutdown(object sender, System.EventArgs e)
		{
			this.ReleaseResources();
		}
		public void HandleFrameUpdate(object sender, System.EventArgs e)
		{
			// HandleReset has the same body: it resumes drawing and reapplies states and lighting.
			this.isSuspended = false;
			this.ConfigureRenderStates();
			this.RefreshLighting();
		}
		public void HandleReset(object sender, System.EventArgs e)
		{
			this.isSuspended = false;
			this.ConfigureRenderStates();
			this.RefreshLighting();
		}
		/// <summary>
		/// Draw order is background, view reset, the first handle inside pass 0 of the host's first
		/// texture, tool flush, then the second handle outside that pass.
		/// </summary>
		public void HandleRedraw(object sender, System.EventArgs e)
		{
			if (this.isSuspended)
			{
				return;
			}
			if (this.gradientBar != null)
			{
				this.gradientBar.Refresh();
			}
			this.view.Reset();
			this.host.GetTextures()[0].Begin(0);
			if (!this.firstHandle.IsEmpty())
			{
				this.secondaryBuffer.SetIndexRange(this.firstHandle, this.host.GetPrimaryIndexCount());
			}
			this.host.GetTextures()[0].End(0);
			bool flag3 = this.tool != null;
			if (flag3)
			{
				this.tool.Flush();
			}
			if (this.secondHandle.IsEmpty())
			{
				return;
			}
			this.secondaryBuffer.SetIndexRange(this.secondHandle, this.host.GetSecondaryIndexCount());
		}
		public void HandleMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			// Clearing both flags keeps a button released outside the control from leaving the
			// view capturing or enabled.
			this.view.IsCapturing = (this.leftButtonPressed = false);
			this.view.IsEnabled = (this.rightButtonPressed = false);
		}
		public void HandleMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
		}
		public void HandleMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			// Both flags come from the live button states in the event, so one press or release
			// also resyncs the other button.
			this.view.IsCapturing = (this.leftButtonPressed = (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed));
			this.view.IsEnabled = (this.rightButtonPressed = (e.RightButton == System.Windows.Input.MouseButtonState.Pressed));
		}
		public void HandleMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			this.view.IsCapturing = (this.leftButtonPressed = (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed));
			this.view.IsEnabled = (this.rightButtonPressed = (e.RightButton == System.Windows.Input.MouseButtonState.Pressed));
		}
		public void HandleRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			this.view.IsEnabled = (this.rightButtonPressed = true);
			this.host.Refresh();
		}
		public void HandleRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			this.view.IsEnabled = (this.rightButtonPressed = false);
		}
		public void HandleMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
		{
			// The wheel delta goes straight to the view. A redraw happens only while a tool exists
			// and isn't ready.
			this.view.RecalculateUnitScale(e.Delta, false);
			if (this.tool != null && !this.tool.IsReady())
			{
				this.host.Refresh();
			}
		}
		public void HandlePanStart(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			this.view.IsCapturing = (this.leftButtonPressed = true);
			// Position is taken relative to the sender, or relative to the root if the sender
			// isn't a Control.
			System.Windows.Point point = e.GetPosition(sender as System.Windows.Controls.Control);

			SlimDX.Vector2 vector2 = this.view.ConvertToWorld(point.X, point.Y);
			this.panStartPoint = new System.Windows.Point((double)vector2.X, (double)vector2.Y);

			if (this.tool != null && !this.tool.IsReady())
			{
				this.host.Refresh();
			}
		}
		public void HandlePanEnd(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			// Ends capture. The redraw rule is the same as for pan start.
			this.view.IsCapturing = (this.leftButtonPressed = false);

			System.Windows.Point point = e.GetPosition(sender as System.Windows.Controls.Control);

			this.view.ConvertToWorld(point.X, point.Y);

			if (this.tool != null && !this.tool.IsReady())
			{
				this.host.Refresh();
			}
		}
		public void HandleMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
		{
			System.Windows.Point point = e.GetPosition(sender as System.Windows.Controls.Control);
			// PanTo takes screen coordinates, while the stored cursor is converted to world
			// coordinates with z = 0.
			this.view.PanTo(point.X, point.Y);

			SlimDX.Vector2 vector2 = view.ConvertToWorld(point.X, point.Y);
			cursorPoint.X = vector2.X;
			cursorPoint.Y = vector2.Y;
			this.cursorPosition = new System.Windows.Media.Media3D.Point3D(cursorPoint.X, cursorPoint.Y, 0.0);

			if (this.tool != null && !this.tool.IsReady())
			{
				this.host.Refresh();
			}
		}
		public void HandleKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			// Either Shift key turns dragging on. HandleKeyUp clears it on release of either one,
			// even if the other is still held.
			if (e.Key == System.Windows.Input.Key.LeftShift)
				this.view.IsDragging = true;
			else if (e.Key == System.Windows.Input.Key.RightShift)
				this.view.IsDragging = true;
		}
		public void HandleKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (e.Key == System.Windows.Input.Key.LeftShift)
				this.view.IsDragging = false;
			else if (e.Key == System.Windows.Input.Key.RightShift)
				this.view.IsDragging = false;
		}
		public void SyncToolSelection()
		{
			// Fits the view to the bounds of a MillToolpath or SurfacePlot2 tool. Any other tool
			// type leaves the view unchanged.
			if (this.tool == null)
			{
				return;
			}
			if (this.view != null)
			{
				if (this.tool is MillToolpath)
				{
					this.view.ApplyViewport(((MillToolpath)this.tool).GetBounds());
				}
				if (this.tool is SurfacePlot2)
				{
					this.view.ApplyViewport(((SurfacePlot2)this.tool).Bounds());
				}
			}
		}
		/// <summary>
		/// Ignores both arguments and always returns identity.
		/// </summary>
		internal static System.Windows.Media.Media3D.Matrix3D GetIdentityMatrix(int a, int b)
		{
			return System.Windows.Media.Media3D.Matrix3D.Identity;
		}
		/// <summary>
		/// Ignores c and d. Each call adds another subscription, so repeated calls invoke the
		/// handler repeatedly.
		/// </summary>
		internal static void AttachPreviewMouseDown(System.Windows.UIElement element, System.Windows.Input.MouseButtonEventHandler handler, int c, int d)
		{
			element.PreviewMouseDown += handler;
		}
	}
}
