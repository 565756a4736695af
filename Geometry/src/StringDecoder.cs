/*
 * Hosts a Direct3D 9 scene in a WPF control. OnDeviceAttached stores the SceneRenderer, then
 * BuildScene sets up render states, a white material, two directional lights, a two-colour
 * ColorBarRenderer, two state blocks and a camera, and the first frame is drawn. Device loss and
 * the device's Initialized event both run ReleaseResources, while restore and view reset only
 * reapply render states. Each frame, OnRenderFrame updates the mesh and writes the two transform
 * slices around the pluggable renderer's CommitBuffers. Any handler that uses device or camera
 * assumes OnDeviceAttached has already run.
 */
namespace Geometry
{
	using SlimDX.Direct3D9;
	using System;
	using System.Threading;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Windows.Media;
	using System.Windows.Media.Media3D;

	public partial class StringDecoder : CipherBase
	{
		/// <summary>
		/// Set only from the sender in OnDeviceAttached, and null until then.
		/// </summary>
		private SceneRenderer device;

		/// <summary>
		/// While true, OnRenderFrame does nothing. OnDeviceRestored and OnViewReset clear it.
		/// </summary>
		private bool needsRebuild;

		/// <summary>
		/// Always assigned together with camera.Enabled, so the two stay equal.
		/// </summary>
		private bool isPanning;

		/// <summary>
		/// Always assigned together with camera.Running.
		/// </summary>
		private bool isDragging;

		/// <summary>
		/// Last drag position after camera.ToScreen conversion, written by OnDragMoved.
		/// </summary>
		private System.Windows.Point lastMousePoint;

		private System.Windows.Point dragStartPoint;

		private ColorBarRenderer mesh;

		private ViewportBase camera;

		private System.Windows.Media.Media3D.Point3D cursorPoint;

		/// <summary>
		/// Created in BuildScene, and disposed and nulled in ReleaseResources.
		/// </summary>
		private BufferManager primaryBuffer;

		private BufferManager secondaryBuffer;

		/// <summary>
		/// The pluggable renderer. The Renderer setter disposes the instance it replaces.
		/// </summary>
		private FilterOptions renderer;

		private SlimDX.Direct3D9.Material material;

		private SlimDX.Direct3D9.Light keyLight;

		private SlimDX.Direct3D9.Light fillLight;

		/// <summary>
		/// Written into primaryBuffer each frame only when not empty.
		/// </summary>
		private BufferSlice primaryTransform;

		private BufferSlice secondaryTransform;

		/// <summary>
		/// Set at the end of BuildScene. ReleaseResources clears it first, so a second release call
		/// disposes nothing.
		/// </summary>
		private bool isInitialized;

		private System.EventHandler changed;

		private System.EventHandler refreshed;

		private static readonly char[] firstDelimiters;

		private static readonly string[] firstTokens;

		private static readonly char[] secondDelimiters;

		private static readonly string[] secondTokens;

		private static readonly char[] thirdDelimiters;

		private static readonly string[] thirdTokens;

		private static readonly char[] fourthDelimiters;

		private static readonly string[] fourthTokens;

		private static readonly char[] fifthDelimiters;

		private static readonly string[] fifthTokens;

		private static readonly char[] sixthDelimiters;

		private static readonly string[] sixthTokens;

		private static readonly char[] seventhDelimiters;

		private static readonly string[] seventhTokens;

		private static readonly char[] eighthDelimiters;

		private static readonly string[] eighthTokens;

		private static readonly char[] ninthDelimiters;

		private static readonly string[] ninthTokens;

		private static readonly char[] tenthDelimiters;

		private static readonly string[] tenthTokens;

		private static bool resourcesLoaded;

		public bool NeedsRebuild
		{
			set
			{
				needsRebuild = value;
			}
		}

		public ViewportBase Camera
		{
			get
			{
				return camera;
			}
		}

		/// <summary>
		/// Writes straight to mesh, so it needs BuildScene to have run, because the constructor
		/// leaves mesh null.
		/// </summary>
		public System.Windows.Media.Color AmbientColor
		{
			set
			{
				mesh.StartColor = value;
				OnChanged(System.EventArgs.Empty);
			}
		}

		public System.Windows.Media.Color DiffuseColor
		{
			set
			{
				mesh.EndColor = value;
				OnChanged(System.EventArgs.Empty);
			}
		}

		/// <summary>
		/// Assigning the same instance does nothing. Otherwise the old renderer is disposed, a
		/// frame is drawn if a device exists, and Refreshed is raised. The new renderer is
		/// initialized against the device only inside BuildScene.
		/// </summary>
		public FilterOptions Renderer
		{
			get
			{
				return renderer;
			}
			set
			{
				if (renderer != value)
				{
					if (renderer != null)
					{
						renderer.Dispose();
					}
					renderer = value;
					if (device != null)
					{
						device.RenderFrame();
					}
					OnRefreshed(System.EventArgs.Empty);
				}
			}
		}

		public event System.EventHandler Refreshed
		{
			// Lock-free add: if another thread changed the field between the read and
			// CompareExchange, the loop rebuilds the combined delegate from the newer value and
			// retries.
			add
			{
				System.EventHandler eventHandler = refreshed;
				System.EventHandler eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					System.EventHandler value2 = (System.EventHandler)System.Delegate.Combine(eventHandler2, value);
					eventHandler = System.Threading.Interlocked.CompareExchange(ref refreshed, value2, eventHandler2);
				}
				while ((object)eventHandler != eventHandler2);
			}
			// Same retry loop as add, using Delegate.Remove.
			remove
			{
				System.EventHandler eventHandler = refreshed;
				System.EventHandler eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					System.EventHandler value2 = (System.EventHandler)System.Delegate.Remove(eventHandler2, value);
					eventHandler = System.Threading.Interlocked.CompareExchange(ref refreshed, value2, eventHandler2);
				}
				while ((object)eventHandler != eventHandler2);
			}
		}

		protected void OnChanged(System.EventArgs e)
		{
			// Equal start and end colours give a plain background of that colour; otherwise a
			// fixed named colour is used. Needs device to be set.
			if (BrowserWindow.ColorsEqual(mesh.StartColor, mesh.EndColor, 331, 335))
			{
				device.BackgroundColor = mesh.StartColor;
			}
			else
			{
				device.BackgroundColor = StrokeRenderer.SelectNamedColor(245, 198);
			}
			if (changed != null)
			{
				changed(this, e);
			}
		}

		protected void OnRefreshed(System.EventArgs e)
		{
			if (refreshed != null)
			{
				MillTool.InvokeEvent(refreshed, this, e, 163, 179);
			}
		}

		public StringDecoder()
		{
			mesh = null;
		}

		/// <summary>
		/// Reapplies fixed states: depth test and write, clockwise culling, lighting, fog,
		/// specular, solid Gouraud fill, perspective projection. It then resets the material and
		/// rebuilds both lights.
		/// </summary>
		private void InitializeRenderStates()
		{
			device.ZEnable = true;
			device.ZWrite = true;
			device.CullMode = CullMode.Clockwise;
			device.Lighting = true;
			device.Fog = true;
			device.Blend = ShadeMode2.SourceColor;
			device.SecondBlend = ShadeMode2.SourceColor;
			device.Specular = true;
			device.FillMode = CullMode2.Solid;
			device.ShadeMode = CullMode2.Gouraud;
			device.Projection = SamplerStage.Perspective;
			ResetMaterial();
			SetupLights();
		}

		private void BuildScene()
		{
			InitializeRenderStates();
			// From here on, the device's next Initialized event runs ReleaseResources.
			device.Initialized += OnCameraDetached;
			camera = new CameraController2(device);
			device.Camera = camera;
			// The key light follows the camera: every size change re-aims it through LightFactory.
			camera.AddSizeChanged(LightFactory);
			mesh = new ColorBarRenderer(device);
			// Stored colours are read with defaults of grey 170 for the start colour and grey 200
			// for the end colour.
			mesh.StartColor = PropertyBag2.Instance.GetColorOrDefault(ResolveCachedString(1265196474), ArcGeometry.ColorFromRgb(170, 170, 170, 526, 621));
			mesh.EndColor = PropertyBag2.Instance.GetColorOrDefault(DecodeString3(1596659600), ArcGeometry.ColorFromRgb(200, 200, 200, 739, 640));
			// A stored value equal to the unset colour is replaced by the default and written
			// back.
			if (BrowserWindow.ColorsEqual(mesh.StartColor, OperationList.GetUnsetColor(587, 566), 823, 819))
			{
				mesh.StartColor = ArcGeometry.ColorFromRgb(170, 170, 170, 769, 866);
				PropertyBag2.Instance.SetValue(ResolveCachedString(1265196474), mesh.StartColor);
			}
			if (BrowserWindow.ColorsEqual(mesh.EndColor, OperationList.GetUnsetColor(296, 341), 1, 5))
			{
				mesh.EndColor = ArcGeometry.ColorFromRgb(200, 200, 200, 286, 381);
				PropertyBag2.Instance.SetValue(DecryptString3(871139748), mesh.EndColor);
			}
			mesh.Rebuild();
			primaryBuffer = device.CreateStateBlock();
			secondaryBuffer = device.CreateStateBlock();
			if (renderer != null)
			{
				renderer.Initialize(device);
			}
			// Set before RefreshLighting, which needs camera, already created above.
			isInitialized = true;
			RefreshLighting();
			FileLogger.Acknowledge(DecodeString2(417596080));
		}

		private void ResetMaterial()
		{
			// White ambient and diffuse, so vertex and light colours reach the output unchanged.
			material = default(SlimDX.Direct3D9.Material);
			XPointComparer.SetAmbientColor(ref material, new SlimDX.Color4(1f, 1f, 1f, 1f), 51, 38);
			VectorFontLoader.SetDiffuseColor(ref material, new SlimDX.Color4(1f, 1f, 1f, 1f), 726, 652);
			device.SetMaterial(material);
		}

		/// <summary>
		/// Light 0 is a full-white directional key light and light 1 a quarter-intensity grey fill.
		/// Both start aimed along the normalized (0, -1, 1). Only the key light is later re-aimed
		/// by LightFactory.
		/// </summary>
		private void SetupLights()
		{
			device.ZEnable = true;
			keyLight = default(SlimDX.Direct3D9.Light);
			PointXComparer.SetLightType(ref keyLight, SlimDX.Direct3D9.LightType.Directional, 837, 843);
			MeshExtensions.SetLightDiffuse(ref keyLight, new SlimDX.Color4(1f, 1f, 1f, 1f), 9, 24);
			InteropHelpers.SetLightDirection(ref keyLight, PathLayer.NormalizeVector(new SlimDX.Vector3(0f, -1f, 1f), 54, 78), 208, 157);
			device.SetLight(0, keyLight);
			device.SetLightEnabled(0);
			fillLight = default(SlimDX.Direct3D9.Light);
			PointXComparer.SetLightType(ref fillLight, SlimDX.Direct3D9.LightType.Directional, 690, 700);
			MeshExtensions.SetLightDiffuse(ref fillLight, new SlimDX.Color4(1f, 0.25f, 0.25f, 0.25f), 172, 189);
			fillLight.Direction = PathLayer.NormalizeVector(new SlimDX.Vector3(0f, -1f, 1f), 629, 525);
			device.SetLight(1, fillLight);
			device.SetLightEnabled(1);
			// FromScRgb takes alpha first, so this is opaque black.
			device.Color = System.Windows.Media.Color.FromScRgb(1f, 0f, 0f, 0f);
		}

		private void LightFactory(object sender, System.EventArgs e)
		{
			// Aims the key light along the normalized difference between the camera's Origin and
			// Target. For example, points 10 apart give a length-10 vector that normalizes to
			// length 1, so the light keeps following the view direction.
			System.Windows.Media.Media3D.Vector3D direction = StateChangeEventArgs.PointDifference(camera.Origin, camera.Target, 834, 810);
			NodeEventArgs.NormalizeVector(ref direction, 52, 45);
			keyLight.Direction = new SlimDX.Vector3((float)NodeEventArgs.GetVectorX(ref direction, 191, 191), (float)TerrainView.GetVectorY(ref direction, 398, 504), (float)direction.Z);
			device.SetLight(0, keyLight);
		}

		public void RefreshLighting()
		{
			// LightFactory ignores both arguments, so nulls are enough.
			LightFactory(null, null);
		}

		private void ReleaseResources()
		{
			if (isInitialized)
			{
				isInitialized = false;
				if (mesh != null)
				{
					mesh.Dispose();
					mesh = null;
				}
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
				if (renderer != null)
				{
					renderer.Dispose();
				}
				FileLogger.Acknowledge(DecodeString3(1596658740));
			}
		}

		public void OnDeviceAttached(object sender, System.EventArgs e)
		{
			// Throws InvalidCastException if the sender is not a SceneRenderer.
			device = (SceneRenderer)sender;
			BuildScene();
			device.RenderFrame();
		}

		private void OnCameraDetached(object sender, System.EventArgs e)
		{
			ReleaseResources();
		}

		public void OnDeviceLost(object sender, System.EventArgs e)
		{
			ReleaseResources();
		}

		/// <summary>
		/// Restores render states, material and lights only. Mesh and state blocks are not
		/// recreated here. Clearing needsRebuild lets OnRenderFrame resume.
		/// </summary>
		public void OnDeviceRestored(object sender, System.EventArgs e)
		{
			needsRebuild = false;
			InitializeRenderStates();
		}

		public void OnViewReset(object sender, System.EventArgs e)
		{
			needsRebuild = false;
			InitializeRenderStates();
		}

		public void OnRenderFrame(object sender, System.EventArgs e)
		{
			// Order per frame: update the mesh, reset the camera, then write the primary slice
			// with overlay stage 0 bound and the AddressU setting. After unbinding, commit the
			// renderer's buffers, then write the secondary slice with the MagFilter setting.
			if (!needsRebuild)
			{
				if (mesh != null)
				{
					mesh.Update();
				}
				camera.Reset();
				device.Overlay[0].Bind(0);
				if (!primaryTransform.IsEmpty)
				{
					primaryBuffer.SetIndexData(primaryTransform, device.AddressU);
				}
				device.Overlay[0].Unbind(0);
				if (renderer != null)
				{
					renderer.CommitBuffers();
				}
				if (!secondaryTransform.IsEmpty)
				{
					secondaryBuffer.SetIndexData(secondaryTransform, device.MagFilter);
				}
			}
		}

		public void OnMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			// Leaving the control cancels both drag and pan, even if buttons are still held.
			camera.Running = isDragging = false;
			camera.Enabled = isPanning = false;
		}

		public void OnMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
		{
		}

		public void OnMouseDownState(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			// Recomputed from the live button states on every press. Pressing right while left is
			// held keeps dragging true and turns panning on.
			camera.Running = isDragging = ParametricPoint.GetLeftButtonState(e, 544, 591) == System.Windows.Input.MouseButtonState.Pressed;
			camera.Enabled = isPanning = ViewEventArgs.GetRightButtonState(e, 635, 605) == System.Windows.Input.MouseButtonState.Pressed;
		}

		public void OnMouseUpState(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			// Also recomputed on release. Releasing left while right is held gives dragging false
			// and panning true.
			camera.Running = isDragging = ParametricPoint.GetLeftButtonState(e, 415, 496) == System.Windows.Input.MouseButtonState.Pressed;
			camera.Enabled = isPanning = ViewEventArgs.GetRightButtonState(e, 857, 895) == System.Windows.Input.MouseButtonState.Pressed;
		}

		public void OnPanStarted(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			camera.Enabled = isPanning = true;
			device.RenderFrame();
		}

		public void OnPanEnded(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			camera.Enabled = isPanning = false;
		}

		public void OnMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
		{
			// The wheel delta goes to the camera. A redraw happens only when a renderer is set and
			// HasData returns false. The same rule applies in the drag handlers below.
			camera.Recalculate(SceneController.GetWheelDelta(e, 584, 517), false);
			if (renderer != null && !renderer.HasData())
			{
				device.RenderFrame();
			}
		}

		public void OnDragStarted(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			camera.Running = isDragging = true;
			// Converts the control-relative mouse position to camera screen space and keeps it as
			// the drag start.
			System.Windows.Point position = ExportOptions.GetMousePosition(e, sender as System.Windows.Controls.Control, 342, 372);
			SlimDX.Vector2 vector = camera.ToScreen(PairedItemCollection.GetX(ref position, 744, 695), MarkerComparer.GetCoordinate(ref position, 438, 406));
			dragStartPoint = new System.Windows.Point(vector.X, vector.Y);
			if (renderer != null && !renderer.HasData())
			{
				device.RenderFrame();
			}
		}

		public void OnDragEnded(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			camera.Running = isDragging = false;
			System.Windows.Point position = ExportOptions.GetMousePosition(e, sender as System.Windows.Controls.Control, 977, 1011);
			camera.ToScreen(PairedItemCollection.GetX(ref position, 308, 363), MarkerComparer.GetCoordinate(ref position, 814, 782));
			if (renderer != null && !renderer.HasData())
			{
				device.RenderFrame();
			}
		}

		public void OnDragMoved(object sender, System.Windows.Input.MouseEventArgs e)
		{
			// Moves the camera to the raw position first, then records the converted position as
			// lastMousePoint and as cursorPoint at z = 0.
			System.Windows.Point position = ExportOptions.GetMousePosition(e, sender as System.Windows.Controls.Control, 172, 142);
			camera.MoveToXY(PairedItemCollection.GetX(ref position, 666, 709), MarkerComparer.GetCoordinate(ref position, 921, 953));
			SlimDX.Vector2 vector = camera.ToScreen(PairedItemCollection.GetX(ref position, 358, 313), MarkerComparer.GetCoordinate(ref position, 134, 166));
			ProjectTreeControl.SetX(ref lastMousePoint, vector.X, 233, 248);
			ValueSlider.SetPointY(ref lastMousePoint, vector.Y, 230, 156);
			cursorPoint = new System.Windows.Media.Media3D.Point3D(lastMousePoint.X, lastMousePoint.Y, 0.0);
			if (renderer != null && !renderer.HasData())
			{
				device.RenderFrame();
			}
		}

		public void OnShiftKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			// Either Shift key turns highlighting on. Other keys are ignored.
			if (SimulatedPortB.GetPressedKey(e, 872, 863) == System.Windows.Input.Key.LeftShift)
			{
				camera.Highlighted = true;
			}
			else if (SimulatedPortB.GetPressedKey(e, 611, 596) == System.Windows.Input.Key.RightShift)
			{
				camera.Highlighted = true;
			}
		}

		public void OnShiftKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
		{
			// Either Shift key turns highlighting off.
			if (SimulatedPortB.GetPressedKey(e, 686, 665) == System.Windows.Input.Key.LeftShift)
			{
				camera.Highlighted = false;
			}
			else if (SimulatedPortB.GetPressedKey(e, 527, 568) == System.Windows.Input.Key.RightShift)
			{
				camera.Highlighted = false;
			}
		}

		public void ApplyRendererSettings()
		{
			// Frames the camera to the renderer's bounds chosen by its runtime type. If it is both
			// types, the SurfacePlot bounds win. If it is neither, nothing happens.
			if (renderer != null && camera != null)
			{
				if (renderer is ToolpathSimulator)
				{
					camera.FrameBounds(((ToolpathSimulator)renderer).GetScaledBounds());
				}
				if (renderer is SurfacePlot)
				{
					camera.FrameBounds(((SurfacePlot)renderer).Bounds());
				}
			}
		}
	}
}
