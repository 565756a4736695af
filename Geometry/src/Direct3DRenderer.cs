/*
 * Hosts a Direct3D 9 device behind a WPF image surface and exposes its render, sampler, transform
 * and light state to the viewport base class. PreInitialize creates the Direct3D object (the 9Ex
 * variant if possible) and checks formats and capabilities. InitializeResources then builds a
 * device on a hidden window and hands its back buffer to the image. OnRendering runs once per WPF
 * composition frame, lazily repeats those steps, handles resizes, draws the frame and rebuilds
 * everything after a device failure. ReleaseResources drops the device-level objects and
 * PostRelease drops the Direct3D object, always in that order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows.Interop;
using SlimDX;
using SlimDX.Direct3D9;
using D3DColorSource = SlimDX.Direct3D9.ColorSource;
using D3DFillMode = SlimDX.Direct3D9.FillMode;
using D3DRenderState = SlimDX.Direct3D9.RenderState;
using D3DShadeMode = SlimDX.Direct3D9.ShadeMode;

namespace Geometry
{
    /// <summary>
    /// Progress is reported through the base class status, and most steps check for
    /// ViewSettings.Ready before doing work; Unavailable, RemoteSession and DirectXNotFound each
    /// stop rendering at the step that sets them.
    /// </summary>
    public class Direct3DRenderer : D3DViewportBase
	{
		/// <summary>
		/// Win32 system-metrics query; PreInitialize only uses it to detect a remote desktop
		/// session.
		/// </summary>
		[DllImport("user32", EntryPoint = "GetSystemMetrics")]
		private static extern int GetSystemMetrics(int index);

		/// <summary>
		/// Returns the resource pool chosen in PreInitialize: Pool.Default with a 9Ex device,
		/// Pool.Managed otherwise.
		/// </summary>
		[SpecialName]
		public Pool RenderState()
		{
			return pool;
		}

		/// <summary>
		/// Picks the Direct3D object that matches useEx; the result is null until PreInitialize
		/// succeeds and again after PostRelease, which OnRendering uses as its signal to re-run
		/// PreInitialize.
		/// </summary>
		[SpecialName]
		private Direct3D GetDirect3D()
		{
			if (!useEx)
			{
				return direct3D;
			}
			return direct3DEx;
		}

		/// <summary>
		/// Returns the active device (DeviceEx or Device, chosen by useEx), or null before
		/// InitializeResources succeeds; every state accessor below goes through it and so needs a
		/// created device.
		/// </summary>
		[SpecialName]
		public Device Width()
		{
			if (!useEx)
			{
				return device;
			}
			return deviceEx;
		}

		/// <summary>
		/// True when the 9Ex object was created; it selects which of the paired Direct3D and device
		/// fields are live, and the other pair stays null.
		/// </summary>
		private bool useEx;

		/// <summary>
		/// Formats used both for the support checks in PreInitialize and for the present parameters
		/// in InitializeResources, so the device is only created with formats that already passed
		/// those checks.
		/// </summary>
		private Format adapterFormat = Format.X8R8G8B8;

		private Format backBufferFormat = Format.A8R8G8B8;

		private Format depthStencilFormat = Format.D16;

		/// <summary>
		/// FpuPreserve stops Direct3D from lowering FPU precision and Multithreaded makes the
		/// device thread-safe; PreInitialize adds the vertex-processing flag on top of these.
		/// </summary>
		private CreateFlags createFlags = CreateFlags.FpuPreserve | CreateFlags.Multithreaded;

		/// <summary>
		/// Static, so adapter details are logged once per process no matter how many renderers are
		/// created or re-initialised.
		/// </summary>
		private static bool adaptersLogged;

		private Direct3D direct3D;

		private Direct3DEx direct3DEx;

		private Device device;

		private DeviceEx deviceEx;

		/// <summary>
		/// Back buffer surface currently given to the image; ReleaseBackBuffer disposes it and
		/// clears the image pointer before the device is reset.
		/// </summary>
		private Surface backBuffer;

		/// <summary>
		/// Kept after device creation so OnRendering can compare the stored back buffer size with
		/// the view size and reuse the same object for ResetDevice.
		/// </summary>
		private PresentParameters presentParams;

		/// <summary>
		/// Software matrix stack used by the transform methods; it is created in
		/// InitializeResources and disposed in ReleaseResources, so those methods need an
		/// initialised renderer.
		/// </summary>
		private MatrixStack matrixStack;

		private Pool pool;

		public Direct3DRenderer()
		{
		}

		/// <summary>
		/// Always starts from scratch: status Unavailable, device and Direct3D objects released.
		/// Each early return below therefore leaves the renderer Unavailable with nothing
		/// allocated, and only a full pass reaches Ready.
		/// </summary>
		public override void PreInitialize()
		{
			base.SetStatus(ViewSettings.Unavailable);
			ReleaseResources();
			PostRelease();
			// SM_REMOTESESSION is non-zero in a remote desktop session; the renderer then reports
			// RemoteSession and creates no Direct3D object at all.
			if (GetSystemMetrics(4096) != 0)
			{
				base.SetStatus(ViewSettings.RemoteSession);
				return;
			}
			// The 9Ex object is tried first. 9Ex devices do not support the managed pool, so
			// resources use Pool.Default on this path.
			try
			{
				direct3DEx = new Direct3DEx();
				useEx = true;
				pool = Pool.Default;
			}
			catch
			{
				// If 9Ex cannot be created, this falls back to plain Direct3D 9 with managed
				// resources; a missing D3DX runtime is reported as DirectXNotFound, and any other
				// failure as Unavailable.
				try
				{
					direct3D = new Direct3D();
					useEx = false;
					pool = Pool.Managed;
				}
				catch (Direct3DX9NotFoundException)
				{
					base.SetStatus(ViewSettings.DirectXNotFound);
					return;
				}
				catch
				{
					base.SetStatus(ViewSettings.Unavailable);
					return;
				}
				base.PreInitialize();
			}
			Result result = default(Result);
			// The adapter must support the chosen display and back buffer formats on a hardware
			// device; if not, the Direct3D object is released and the status stays Unavailable.
			if (!MeshFace.CheckDeviceSupport(GetDirect3D(), 0, DeviceType.Hardware, adapterFormat, backBufferFormat, true, ref result, 394, 507))
			{
				PostRelease();
				return;
			}
			// Same pattern for the D16 depth-stencil format combined with the two colour formats.
			if (!CurveGeometry.CheckDepthStencil(GetDirect3D(), 0, DeviceType.Hardware, adapterFormat, backBufferFormat, depthStencilFormat, ref result, 15, 36))
			{
				PostRelease();
				return;
			}
			Capabilities caps = ScriptEditorWindow.GetDeviceCapabilities(GetDirect3D(), 0, DeviceType.Hardware, 762, 642);
			// Bit 0x10000 of the value read from the adapter caps picks hardware vertex processing
			// when set and software when clear; exactly one of the two flags must be passed when
			// the device is created.
			if (((int)MarginHelper.GetDeviceCaps(caps, 505, 470) & 65536) == 0)
			{
				createFlags |= CreateFlags.SoftwareVertexProcessing;
			}
			else
			{
				createFlags |= CreateFlags.HardwareVertexProcessing;
			}
			// Ready is set before logging, so the adapter and tier logging below never affects
			// whether the device can be created.
			base.SetStatus(ViewSettings.Ready);
			// The static flag limits the block below to the first successful PreInitialize in the
			// process; later calls return here and skip the tier check too.
			if (adaptersLogged)
			{
				return;
			}
			adaptersLogged = true;
			// Writes two log lines per adapter: its description and its formatted driver version.
			IEnumerator<AdapterInformation> enumerator = InlineEditor.GetAdapters(GetDirect3D(), 677, 666).GetEnumerator();
			try
			{
				while (enumerator.MoveNext())
				{
					AdapterInformation current = enumerator.Current;
					Logger.Log(new object[1] { CuboidModel.Concat(StringDecoder.ResolveString2(2082974204), TextFormatter.GetDescription(TextEditor2.GetAdapterDetails(current, 153, 232), 63, 40), 999, 908) });
					object[] driverLogArgs = new object[1];
					driverLogArgs[0] = CuboidModel.Concat(StringDecoder.ResolveString2(2082974195), ValueConverter.FormatVersion(CommandEventArgs.GetDriverVersion(TextEditor2.GetAdapterDetails(current, 330, 315), 17, 39), 431, 499), 621, 518);
					Logger.Log(driverLogArgs);
				}
			}
			finally
			{
				if (enumerator != null)
				{
					enumerator.Dispose();
				}
			}
			// WPF packs the rendering tier into the high word of RenderCapability.Tier; below tier
			// 2 the base class is told to use software rendering.
			if ((System.Windows.Media.RenderCapability.Tier >> 16) < 2)
			{
				Logger.Log(new object[1] { StringDecoder.ResolveString3(1195819927) });
				base.SetHardwareRendering(false);
				return;
			}
			Logger.Log(new object[1] { StringDecoder.DecodeString4(877434152) });
			base.SetHardwareRendering(true);
		}

		/// <summary>
		/// Does nothing unless PreInitialize left the status Ready. Any previous device and matrix
		/// stack are released first, so calling this again replaces the device instead of leaking
		/// it.
		/// </summary>
		public override void InitializeResources()
		{
			if (base.RenderState() != ViewSettings.Ready)
			{
				return;
			}
			ReleaseResources();
			matrixStack = new MatrixStack();
			// A zero-style hidden window sized to the image's pixel dimensions; its handle is only
			// used as the device window for Direct3D.
			HwndSource hwndSource = new HwndSource(0, 0, 0, 0, 0, WindowHelper.GetPixelWidth(Image, 653, 748), AxisState.GetPixelHeight(Image, 10, 114), StringDecoder.DecodeString3(1419167742), IntPtr.Zero);
			presentParams = new PresentParameters();
			// Copy swap effect on a windowed device; the frames are read through the back buffer
			// shared with the image, not presented to the hidden window.
			LogViewer.ApplySwapEffect(presentParams, SwapEffect.Copy, 201, 133);
			ValueConverter.SetDeviceWindow(presentParams, GridLengthConverter.GetHandle(hwndSource, 851, 785), 666, 733);
			LayoutState.Resources(presentParams, true, 780, 774);
			// Negative view sizes are clamped to 1, e.g. a ViewWidth of -5 gives a 1-pixel back
			// buffer; zero is passed through unchanged.
			RenderBatch.SetBackBufferWidth(presentParams, ViewWidth < 0 ? 1 : ViewWidth, 124, 120);
			Document2.SetBackBufferHeight(presentParams, ViewHeight < 0 ? 1 : ViewHeight, 219, 243);
			RoundHandle.SetBackBufferFormat(presentParams, backBufferFormat, 337, 305);
			D3DIndexBuffer.SetDepthStencilFormat(presentParams, depthStencilFormat, 880, 895);
			try
			{
				// The device type follows useEx, so it always matches the Direct3D object that
				// PreInitialize created.
				if (useEx)
				{
					deviceEx = new DeviceEx((Direct3DEx)GetDirect3D(), 0, DeviceType.Hardware, GridLengthConverter.GetHandle(hwndSource, 906, 968), createFlags, presentParams);
				}
				else
				{
					device = new Device(GetDirect3D(), 0, DeviceType.Hardware, GridLengthConverter.GetHandle(hwndSource, 895, 829), createFlags, presentParams);
				}
			}
			catch (Direct3D9Exception)
			{
				// A device creation failure frees the Direct3D object and keeps the status Ready,
				// so OnRendering retries from scratch through its lazy creation steps; the hidden
				// window made for this try goes with it.
				hwndSource.Dispose();
				PostRelease();
				return;
			}
			// Only reached after the device exists; the events raised here and the handler hookups
			// let the base class and listeners build their device resources against the new
			// device.
			base.InitializeResources();
			this.OnRendered(EventArgs.Empty);
			this.OnUnloaded(EventArgs.Empty);
			TextEditor2.UnhookRendering(new EventHandler(this.OnRendering), 1006, 977);
			// The front-buffer handler is removed before it is added, and removing a handler that
			// is not attached does nothing, so repeated initialisation keeps exactly one
			// subscription.
			Image.IsFrontBufferAvailableChanged -= new System.Windows.DependencyPropertyChangedEventHandler(this.OnFrontBufferAvailableChanged);
			System.Windows.Media.CompositionTarget.Rendering += new EventHandler(this.OnRendering);
			Image.IsFrontBufferAvailableChanged += new System.Windows.DependencyPropertyChangedEventHandler(this.OnFrontBufferAvailableChanged);
			// The image must be locked while its back buffer pointer changes; the surface stays
			// referenced in backBuffer so it can be disposed later.
			Image.Lock();
			backBuffer = Width().GetBackBuffer(0, 0);
			Image.SetBackBuffer(D3DResourceType.IDirect3DSurface9, backBuffer.ComPointer);
			Image.Unlock();
		}

		public override void OnLoadedComplete()
		{
			base.OnLoadedComplete();
		}

		/// <summary>
		/// Tears down everything that depends on the device, but leaves the Direct3D object for
		/// PostRelease. OnClosing is raised after each device that is actually disposed, so
		/// listeners can drop their device resources; it is not raised when no device was live.
		/// </summary>
		public override void ReleaseResources()
		{
			if (matrixStack != null)
			{
				Geometry.PointList.DisposeObject(matrixStack, 525, 614);
				matrixStack = null;
			}
			// Devices already disposed are skipped, so calling this twice in a row is harmless.
			if (device != null && !Drill2.IsDisposed(device, 593, 549))
			{
				Geometry.PointList.DisposeObject(device, 472, 435);
				device = null;
				this.OnClosing(EventArgs.Empty);
			}
			if (deviceEx != null && !Drill2.IsDisposed(deviceEx, 468, 416))
			{
				Geometry.PointList.DisposeObject(deviceEx, 789, 894);
				deviceEx = null;
				this.OnClosing(EventArgs.Empty);
			}
			// The image pointer is cleared under lock before the surface is disposed, so the image
			// never keeps a pointer to a freed surface.
			Image.Lock();
			Image.SetBackBuffer(D3DResourceType.IDirect3DSurface9, IntPtr.Zero);
			Image.Unlock();
			this.ReleaseBackBuffer();
			base.ReleaseResources();
		}

		/// <summary>
		/// Releases the Direct3D or Direct3DEx object; callers run ReleaseResources first so no
		/// device outlives the object that created it. Afterwards GetDirect3D returns null.
		/// </summary>
		public override void PostRelease()
		{
			if (direct3D != null && !Drill2.IsDisposed(direct3D, 195, 183))
			{
				Geometry.PointList.DisposeObject(direct3D, 1021, 918);
				direct3D = null;
			}
			if (direct3DEx != null && !Drill2.IsDisposed(direct3DEx, 889, 781))
			{
				direct3DEx.Dispose();
				direct3DEx = null;
			}
			base.PostRelease();
		}

		/// <summary>
		/// Releases the back buffer surface only if one is held, and clears the image's pointer to
		/// it under lock.
		/// </summary>
		private void ReleaseBackBuffer()
		{
			if (backBuffer != null && !Drill2.IsDisposed(backBuffer, 1023, 907))
			{
				Geometry.PointList.DisposeObject(backBuffer, 923, 1008);
				backBuffer = null;
				LineRenderer.LockImage(Image, 327, 303);
				Image.SetBackBuffer(D3DResourceType.IDirect3DSurface9, IntPtr.Zero);
				Image.Unlock();
			}
		}

		/// <summary>
		/// When WPF's front buffer comes back, for example after a display change or a locked
		/// session, the device is rebuilt from scratch; while it is unavailable the rendering hook
		/// is removed so no frames are drawn.
		/// </summary>
		private void OnFrontBufferAvailableChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
		{
			try
			{
				if (ValueConverter2.IsFrontBufferAvailable(Image, 520, 569))
				{
					InitializeResources();
				}
				else
				{
					TextEditor2.UnhookRendering(new EventHandler(this.OnRendering), 805, 794);
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Per-frame handler. It creates any missing objects, resizes the back buffer when the view
		/// changed, draws into it and publishes it to the image. Any Direct3D failure sets failed,
		/// and after the main try block the whole pipeline is rebuilt.
		/// </summary>
		protected override void OnRendering(object sender, EventArgs e)
		{
			bool failed;
			// Returns at once while IsLoaded is true, and when the status is not Ready, so no
			// Direct3D work is done in those states.
			if (IsLoaded)
			{
				return;
			}
			if (base.RenderState() != ViewSettings.Ready)
			{
				return;
			}
			failed = false;
			try
			{
				// Lazy creation: a null Direct3D object (after a release or a failed device
				// creation) triggers PreInitialize, and a null device triggers
				// InitializeResources.
				if (GetDirect3D() == null)
				{
					PreInitialize();
				}
				if (Width() == null)
				{
					InitializeResources();
					Lock();
				}
				// If creation still failed, the frame is skipped and the next frame tries again;
				// failed is not set because nothing was drawn.
				if (Width() == null)
				{
					return;
				}
				if (NeedsRedraw)
				{
					NeedsRedraw = false;
					try
					{
						// The device is only reset when the stored back buffer size differs from
						// the view, e.g. 800x600 stored against a 1024x600 view. The surface must
						// be released and OnClosed raised before ResetDevice, because a device
						// cannot be reset while its back buffer is still referenced.
						if (ColorFactory.GetBackBufferWidth(presentParams, 560, 593) != ViewWidth || ClickBinder.GetBackBufferHeight(presentParams, 555, 585) != ViewHeight)
						{
							RenderBatch.SetBackBufferWidth(presentParams, ViewWidth, 887, 883);
							Document2.SetBackBufferHeight(presentParams, ViewHeight, 264, 288);
							ReleaseBackBuffer();
							this.OnClosed(EventArgs.Empty);
							SeriesStore.ResetDevice(Width(), presentParams, 246, 151);
						}
						this.OnUnloaded(EventArgs.Empty);
						Lock();
					}
					catch
					{
						// Any failure during resize is deferred: drawing is skipped below and the
						// recovery block rebuilds the device.
						failed = true;
					}
				}
				// Drawing happens only when TryUnlock succeeds and no resize failure occurred; the
				// image lock taken here is released in the finally below even if drawing throws.
				if (TryUnlock() && !failed)
				{
					LineRenderer.LockImage(Image, 327, 303);
					try
					{
					if (ValueConverter2.IsFrontBufferAvailable(Image, 800, 785))
					{
						// A failed device-level check marks the renderer Unavailable and throws.
						// The outer catch logs it and sets failed, so the recovery block below
						// rebuilds everything.
						Result result = OrbitCamera.CheckDeviceLevel(Width(), 939, 971);
						if (PlanarSketchTool.IsResultFailure(ref result, 69, 126))
						{
							base.SetStatus(ViewSettings.Unavailable);
							throw new Direct3D9Exception(StringDecoder.DecodeString5(1122166434));
						}
						// Clears colour to the background colour and depth to 1, the far plane,
						// before the scene is drawn.
						NodeExtensions.ClearDevice(Width(), ClearFlags.Target | ClearFlags.ZBuffer, new Color4(PririTra.Script.Spline.CreateColor(EditorOptions.GetColorChannel(ref BackgroundColor, 981, 903), LogViewer.GetRedChannel(ref BackgroundColor, 870, 872), EditorOptions.GetColorChannel(ref BackgroundColor, 361, 314), RootFinder.GetBlue(ref BackgroundColor, 69, 44), 568, 588)), 1f, 0, 485, 488);
						// The finally calls EndFrame and then the same StartFrame helper used
						// before the scene, so both run even when scene drawing throws.
						PointXComparer.StartFrame(Width(), 148, 217);
						try
						{
							try
							{
								this.OnInitialized(EventArgs.Empty);
							}
							catch (Direct3D9Exception ex2)
							{
								// Only a Direct3D exception whose message matches the decoded text
								// is absorbed as a recoverable failure; any other is rethrown and
								// reaches the outer catch.
								if (!ConfigCheck.Matches(TextEditor2.GetMessage(ex2, 32, 71), StringDecoder.DecodeString3(1419167737), 627, 523))
								{
									throw;
								}
								failed = true;
							}
							catch (Exception ex)
							{
								Logger.Log(new object[1] { TextEditor2.GetMessage(ex, 776, 879) });
								throw;
							}
						}
						finally
						{
							ShapeChain.EndFrame(Width(), 624, 608);
							PointXComparer.StartFrame(Width(), 153, 215);
						}
					}
					// The back buffer is fetched again each frame and given to the image, so the
					// image follows a surface replaced by a reset. The whole image is then marked
					// dirty so WPF recomposes it.
					backBuffer = OverlayLayer.GetBackBufferSurface(Width(), 0, 0, 550, 537);
					SceneNode.ApplyBackBuffer(Image, D3DResourceType.IDirect3DSurface9, CamPathBuilder.GetComPointer(backBuffer, 605, 525), 713, 660);
					Image.AddDirtyRect(new System.Windows.Int32Rect(0, 0, Image.PixelWidth, Image.PixelHeight));
					}
					finally
					{
						Image.Unlock();
					}
				}
			}
			catch (Direct3D9Exception ex3)
			{
				// Direct3D errors are logged and turned into a rebuild; any other exception is
				// logged and rethrown to the caller.
				Logger.Log(new object[1] { ex3 });
				failed = true;
			}
			catch (Exception ex4)
			{
				Logger.Log(new object[1] { ex4 });
				throw;
			}
			// Recovery runs the full create sequence. If it leaves the renderer not Ready,
			// everything is released and the status is forced back to Ready, so the next frame's
			// lazy creation tries again instead of stopping for good.
			if (failed)
			{
				try
				{
					PreInitialize();
					InitializeResources();
					if (base.RenderState() == ViewSettings.Ready)
					{
						Lock();
					}
					else
					{
						ReleaseResources();
						PostRelease();
						base.SetStatus(ViewSettings.Ready);
					}
				}
				catch (Direct3D9Exception)
				{
					throw;
				}
				catch (Exception)
				{
					throw;
				}
			}
			// The base handler runs on every path that reaches here, including after a recovery.
			base.OnRendering(sender, e);
		}

		/// <summary>
		/// These return the numeric values of Direct3D 9's PrimitiveType members: PointList 1,
		/// LineList 2, LineStrip 3, TriangleList 4, TriangleStrip 5.
		/// </summary>
		[SpecialName]
		public override int PointListType()
		{
			return 1;
		}

		[SpecialName]
		public override int LineListType()
		{
			return 2;
		}

		[SpecialName]
		public override int LineStripType()
		{
			return 3;
		}

		[SpecialName]
		public override int TriangleListType()
		{
			return 4;
		}

		[SpecialName]
		public override int TriangleStripType()
		{
			return 5;
		}

		[SpecialName]
		public override int DirectXCapsQuery()
		{
			return 6;
		}

		/// <summary>
		/// Buffer usage codes: Usage.WriteOnly and Usage.Dynamic.
		/// </summary>
		[SpecialName]
		public override int LightCount()
		{
			return 8;
		}

		[SpecialName]
		public override int TextureLimit()
		{
			return 512;
		}

		/// <summary>
		/// Each boolean property reads or writes one device render state, treating any non-zero
		/// value as enabled; which state each name uses is given by the D3DRenderState member in
		/// its body.
		/// </summary>
		[SpecialName]
		public override bool LightingEnabled()
		{
			return EnumCache.GetRenderState(Width(), D3DRenderState.Lighting, 714, 742) != 0;
		}

		[SpecialName]
		public override void LightingEnabled(bool value)
		{
			DrillPath.SetRenderState(Width(), D3DRenderState.Lighting, value, 166, 237);
		}

		[SpecialName]
		public override bool DepthEnabled()
		{
			return EnumCache.GetRenderState(Width(), D3DRenderState.ZEnable, 284, 304) != 0;
		}

		[SpecialName]
		public override void DepthEnabled(bool value)
		{
			DrillPath.SetRenderState(Width(), D3DRenderState.ZEnable, value, 33, 106);
		}

		/// <summary>
		/// Maps Direct3D cull values to DisplayMode; anything other than Clockwise or
		/// Counterclockwise reads back as None, and the setter writes Cull.None for any unmatched
		/// value.
		/// </summary>
		[SpecialName]
		public override DisplayMode CullMode()
		{
			Cull cull = (Cull)EnumCache.GetRenderState(Width(), D3DRenderState.CullMode, 885, 857);
			switch (cull)
			{
			case Cull.Clockwise:
				return DisplayMode.Clockwise;
			case Cull.Counterclockwise:
				return DisplayMode.Counterclockwise;
			default:
				return DisplayMode.None;
			}
		}

		[SpecialName]
		public override void CullMode(DisplayMode value)
		{
			switch (value)
			{
			case DisplayMode.Clockwise:
				Width().SetRenderState(D3DRenderState.CullMode, Cull.Clockwise);
				break;
			case DisplayMode.Counterclockwise:
				Width().SetRenderState(D3DRenderState.CullMode, Cull.Counterclockwise);
				break;
			default:
				Width().SetRenderState(D3DRenderState.CullMode, Cull.None);
				break;
			}
		}

		[SpecialName]
		public override System.Windows.Media.Color ForegroundColor2()
		{
			return base.ForegroundColor2();
		}

		/// <summary>
		/// The base colour is stored first, then the device's Ambient state is set to the ARGB
		/// packing of a Color4 built from alpha, red, green and ScB.
		/// </summary>
		[SpecialName]
		public override void AmbientColor(System.Windows.Media.Color value)
		{
			base.AmbientColor(value);
			Width().SetRenderState(D3DRenderState.Ambient, new Color4(MainWindow4.GetAlphaScale(ref value, 247, 219), ScriptEditorWindow2.ReadRed(ref value, 1021, 922), SpriteList.GetScaledGreen(ref value, 934, 1005), value.ScB).ToArgb());
		}

		/// <summary>
		/// This pair reads and writes the DitherEnable render state.
		/// </summary>
		[SpecialName]
		public override bool AlphaBlendEnabled()
		{
			return EnumCache.GetRenderState(Width(), D3DRenderState.DitherEnable, 944, 924) != 0;
		}

		[SpecialName]
		public override void AlphaBlendEnabled(bool value)
		{
			DrillPath.SetRenderState(Width(), D3DRenderState.DitherEnable, value, 643, 712);
		}

		[SpecialName]
		public override bool NormalizeNormals()
		{
			return EnumCache.GetRenderState(Width(), D3DRenderState.NormalizeNormals, 871, 843) != 0;
		}

		[SpecialName]
		public override void NormalizeNormals(bool value)
		{
			DrillPath.SetRenderState(Width(), D3DRenderState.NormalizeNormals, value, 345, 274);
		}

		/// <summary>
		/// This pair reads and writes the AlphaBlendEnable render state.
		/// </summary>
		[SpecialName]
		public override bool AlphaTestEnabled()
		{
			return EnumCache.GetRenderState(Width(), D3DRenderState.AlphaBlendEnable, 828, 784) != 0;
		}

		[SpecialName]
		public override void AlphaTestEnabled(bool value)
		{
			DrillPath.SetRenderState(Width(), D3DRenderState.AlphaBlendEnable, value, 350, 277);
		}

		/// <summary>
		/// The blend getters and setters convert through ToD3DBlend and FromD3DBlend, so a value
		/// survives a set and get only if both maps contain it.
		/// </summary>
		[SpecialName]
		public override RenderState2 SourceBlend()
		{
			return FromD3DBlend((Blend)EnumCache.GetRenderState(Width(), D3DRenderState.SourceBlend, 89, 117));
		}

		[SpecialName]
		public override void SourceBlend(RenderState2 value)
		{
			CastHelper.SetRenderState(Width(), D3DRenderState.SourceBlend, (int)ToD3DBlend(value), 368, 317);
		}

		[SpecialName]
		public override RenderState2 DestinationBlend()
		{
			return FromD3DBlend((Blend)EnumCache.GetRenderState(Width(), D3DRenderState.DestinationBlend, 488, 452));
		}

		[SpecialName]
		public override void SetDisplayMode(RenderState2 value)
		{
			CastHelper.SetRenderState(Width(), D3DRenderState.DestinationBlend, (int)ToD3DBlend(value), 904, 965);
		}

		/// <summary>
		/// This pair uses the separate alpha-channel blend states: SourceBlendAlpha here,
		/// DestinationBlendAlpha in BlendSource.
		/// </summary>
		[SpecialName]
		public override RenderState2 BlendOperation()
		{
			return FromD3DBlend((Blend)EnumCache.GetRenderState(Width(), D3DRenderState.SourceBlendAlpha, 524, 544));
		}

		[SpecialName]
		public override void BlendOperation(RenderState2 value)
		{
			CastHelper.SetRenderState(Width(), D3DRenderState.SourceBlendAlpha, (int)ToD3DBlend(value), 730, 663);
		}

		[SpecialName]
		public override RenderState2 BlendSource()
		{
			return FromD3DBlend((Blend)EnumCache.GetRenderState(Width(), D3DRenderState.DestinationBlendAlpha, 899, 943));
		}

		[SpecialName]
		public override void BlendSource(RenderState2 value)
		{
			CastHelper.SetRenderState(Width(), D3DRenderState.DestinationBlendAlpha, (int)ToD3DBlend(value), 458, 391);
		}

		/// <summary>
		/// Maps each listed RenderState2 to its Direct3D blend; any value not listed becomes
		/// Blend.Zero.
		/// </summary>
		private Blend ToD3DBlend(RenderState2 value)
		{
			switch (value)
			{
			case RenderState2.BlendFactor:
				return Blend.BlendFactor;
			case RenderState2.BothInverseSourceAlpha:
				return Blend.BothInverseSourceAlpha;
			case RenderState2.DestinationAlpha:
				return Blend.DestinationAlpha;
			case RenderState2.DestinationColor:
				return Blend.DestinationColor;
			case RenderState2.InverseBlendFactor:
				return Blend.InverseBlendFactor;
			case RenderState2.InverseDestinationAlpha:
				return Blend.InverseDestinationAlpha;
			case RenderState2.InverseDestinationColor:
				return Blend.InverseDestinationColor;
			case RenderState2.InverseSourceAlpha:
				return Blend.InverseSourceAlpha;
			case RenderState2.InverseSourceColor:
				return Blend.InverseSourceColor;
			case RenderState2.InverseSourceColor2:
				return Blend.InverseSourceColor2;
			case RenderState2.SourceAlpha:
				return Blend.SourceAlpha;
			case RenderState2.SourceAlphaSaturated:
				return Blend.SourceAlphaSaturated;
			case RenderState2.SourceColor:
				return Blend.SourceColor;
			case RenderState2.SourceColor2:
				return Blend.SourceColor2;
			case RenderState2.Zero:
				return Blend.Zero;
			default:
				return Blend.Zero;
			}
		}

		/// <summary>
		/// The reverse map. Blend.One and Blend.BothSourceAlpha, and any unlisted value, read back
		/// as RenderState2.Zero.
		/// </summary>
		private RenderState2 FromD3DBlend(Blend value)
		{
			switch (value)
			{
			case Blend.Zero:
				return RenderState2.Zero;
			case Blend.One:
				return RenderState2.Zero;
			case Blend.SourceColor:
				return RenderState2.SourceColor;
			case Blend.InverseSourceColor:
				return RenderState2.InverseSourceColor;
			case Blend.SourceAlpha:
				return RenderState2.SourceAlpha;
			case Blend.InverseSourceAlpha:
				return RenderState2.InverseSourceAlpha;
			case Blend.DestinationAlpha:
				return RenderState2.DestinationAlpha;
			case Blend.InverseDestinationAlpha:
				return RenderState2.InverseDestinationAlpha;
			case Blend.DestinationColor:
				return RenderState2.DestinationColor;
			case Blend.InverseDestinationColor:
				return RenderState2.InverseDestinationColor;
			case Blend.SourceAlphaSaturated:
				return RenderState2.SourceAlphaSaturated;
			case Blend.BothSourceAlpha:
				return RenderState2.Zero;
			case Blend.BothInverseSourceAlpha:
				return RenderState2.BothInverseSourceAlpha;
			case Blend.BlendFactor:
				return RenderState2.BlendFactor;
			case Blend.InverseBlendFactor:
				return RenderState2.InverseBlendFactor;
			case Blend.SourceColor2:
				return RenderState2.SourceColor2;
			case Blend.InverseSourceColor2:
				return RenderState2.InverseSourceColor2;
			default:
				return RenderState2.Zero;
			}
		}

		/// <summary>
		/// Reads and writes the DiffuseMaterialSource state; unknown values map to Material in both
		/// directions.
		/// </summary>
		[SpecialName]
		public override CullMode ColorSource()
		{
			return FromD3DColorSource((D3DColorSource)EnumCache.GetRenderState(Width(), D3DRenderState.DiffuseMaterialSource, 453, 489));
		}

		[SpecialName]
		public override void ColorSource(CullMode value)
		{
			CastHelper.SetRenderState(Width(), D3DRenderState.DiffuseMaterialSource, (int)ToD3DColorSource(value), 629, 568);
		}

		private D3DColorSource ToD3DColorSource(CullMode value)
		{
			switch (value)
			{
			case Geometry.CullMode.Color1:
				return D3DColorSource.Color1;
			case Geometry.CullMode.Color2:
				return D3DColorSource.Color2;
			case Geometry.CullMode.Material:
				return D3DColorSource.Material;
			default:
				return D3DColorSource.Material;
			}
		}

		private CullMode FromD3DColorSource(D3DColorSource value)
		{
			switch (value)
			{
			case D3DColorSource.Material:
				return Geometry.CullMode.Material;
			case D3DColorSource.Color1:
				return Geometry.CullMode.Color1;
			case D3DColorSource.Color2:
				return Geometry.CullMode.Color2;
			default:
				return Geometry.CullMode.Material;
			}
		}

		/// <summary>
		/// An unrecognised device fill mode falls back to the base class value instead of a fixed
		/// default.
		/// </summary>
		[SpecialName]
		public override FillMode2 FillMode()
		{
			D3DFillMode mode = (D3DFillMode)EnumCache.GetRenderState(Width(), D3DRenderState.FillMode, 422, 394);
			switch (mode)
			{
			case D3DFillMode.Point:
				return FillMode2.Point;
			case D3DFillMode.Wireframe:
				return FillMode2.Wireframe;
			case D3DFillMode.Solid:
				return FillMode2.Solid;
			default:
				return base.FillMode();
			}
		}

		/// <summary>
		/// Values other than Point, Wireframe and Solid leave the device fill mode unchanged.
		/// </summary>
		[SpecialName]
		public override void FillMode(FillMode2 value)
		{
			switch (value)
			{
			case FillMode2.Point:
				Width().SetRenderState(D3DRenderState.FillMode, D3DFillMode.Point);
				break;
			case FillMode2.Wireframe:
				Width().SetRenderState(D3DRenderState.FillMode, D3DFillMode.Wireframe);
				break;
			case FillMode2.Solid:
				Width().SetRenderState(D3DRenderState.FillMode, D3DFillMode.Solid);
				break;
			}
		}

		/// <summary>
		/// Any shade mode other than Gouraud reads back as Flat, and every non-Gouraud value is
		/// written as Flat.
		/// </summary>
		[SpecialName]
		public override ZBufferMode ShadeMode()
		{
			D3DShadeMode mode = (D3DShadeMode)EnumCache.GetRenderState(Width(), D3DRenderState.ShadeMode, 315, 279);
			if (mode == D3DShadeMode.Gouraud)
			{
				return ZBufferMode.Gouraud;
			}
			return ZBufferMode.Flat;
		}

		[SpecialName]
		public override void ShadeMode(ZBufferMode value)
		{
			if (value == ZBufferMode.Gouraud)
			{
				Width().SetRenderState(D3DRenderState.ShadeMode, D3DShadeMode.Gouraud);
			}
			else
			{
				Width().SetRenderState(D3DRenderState.ShadeMode, D3DShadeMode.Flat);
			}
		}

		/// <summary>
		/// This getter and SpecularEnabled both use the Clipping render state.
		/// </summary>
		[SpecialName]
		public override bool DeviceRenderState()
		{
			return EnumCache.GetRenderState(Width(), D3DRenderState.Clipping, 677, 649) != 0;
		}

		[SpecialName]
		public override void SpecularEnabled(bool value)
		{
			DrillPath.SetRenderState(Width(), D3DRenderState.Clipping, value, 833, 778);
		}

		/// <summary>
		/// Sets the bit for clip plane index 0 to 8 in the ClipPlaneEnable mask while keeping the
		/// other bits, e.g. mask 0b0001 with index 2 becomes 0b0101. Any other index gives bit 0,
		/// so the mask is rewritten unchanged.
		/// </summary>
		public override void SetQuality(int index)
		{
			uint currentMask = (uint)EnumCache.GetRenderState(Width(), D3DRenderState.ClipPlaneEnable, 17, 61);
			uint planeBit = 0u;
			switch (index)
			{
			case 0:
				planeBit = 1u;
				break;
			case 1:
				planeBit = 2u;
				break;
			case 3:
				planeBit = 8u;
				break;
			case 4:
				planeBit = 16u;
				break;
			case 5:
				planeBit = 32u;
				break;
			case 6:
				planeBit = 64u;
				break;
			case 7:
				planeBit = 128u;
				break;
			case 8:
				planeBit = 256u;
				break;
			case 2:
				planeBit = 4u;
				break;
			}
			uint newMask = currentMask | planeBit;
			Width().SetRenderState(D3DRenderState.ClipPlaneEnable, (int)newMask);
		}

		/// <summary>
		/// ANDs the ClipPlaneEnable mask with a mask whose low index+1 bits are clear, so planes 0
		/// through index are disabled. For example, index 2 uses 0xFFFFFFF8 and mask 0b1111 becomes
		/// 0b1000. Any index outside 0 to 8 leaves the keep mask at 0 and clears every plane.
		/// </summary>
		public override void SetZoom(int index)
		{
			uint currentMask = (uint)EnumCache.GetRenderState(Width(), D3DRenderState.ClipPlaneEnable, 581, 617);
			uint keepMask = 0u;
			switch (index)
			{
			case 0:
				keepMask = 4294967294u;
				break;
			case 1:
				keepMask = 4294967292u;
				break;
			case 2:
				keepMask = 4294967288u;
				break;
			case 3:
				keepMask = 4294967280u;
				break;
			case 4:
				keepMask = 4294967264u;
				break;
			case 5:
				keepMask = 4294967232u;
				break;
			case 6:
				keepMask = 4294967168u;
				break;
			case 7:
				keepMask = 4294967040u;
				break;
			case 8:
				keepMask = 4294966784u;
				break;
			}
			uint newMask = currentMask & keepMask;
			Width().SetRenderState(D3DRenderState.ClipPlaneEnable, (int)newMask);
		}

		/// <summary>
		/// Builds the plane from a point on it and its normal, and stores it in the device's clip
		/// plane slot given by index; enabling that slot is separate.
		/// </summary>
		public override void SetClipPlane(int index, Vector3 point, Vector3 normal)
		{
			LogViewer.SetDeviceClipPlane(Width(), index, new Plane(point, normal), 804, 791);
		}

		/// <summary>
		/// The filter getters read sampler stage 0 and map Direct3D filters to ProjectionKind;
		/// unknown filters read as None.
		/// </summary>
		[SpecialName]
		public override ProjectionKind MinFilter()
		{
			TextureFilter filter = (TextureFilter)PririTra.Script.Polygon.GetSamplerState(Width(), 0, SamplerState.MinFilter, 647, 655);
			switch (filter)
			{
			case TextureFilter.None:
				return ProjectionKind.None;
			case TextureFilter.Point:
				return ProjectionKind.Point;
			case TextureFilter.Linear:
				return ProjectionKind.Linear;
			case TextureFilter.Anisotropic:
				return ProjectionKind.Anisotropic;
			case TextureFilter.PyramidalQuad:
				return ProjectionKind.PyramidalQuad;
			case TextureFilter.GaussianQuad:
				return ProjectionKind.GaussianQuad;
			case TextureFilter.ConvolutionMono:
				return ProjectionKind.ConvolutionMono;
			default:
				return ProjectionKind.None;
			}
		}

		/// <summary>
		/// The filter setters write sampler stage 0 only; ProjectionKind values without a case
		/// leave the filter unchanged.
		/// </summary>
		[SpecialName]
		public override void SetProjection(ProjectionKind value)
		{
			switch (value)
			{
			case ProjectionKind.Anisotropic:
				ParticleSystem.ApplySamplerState(Width(), 0, SamplerState.MinFilter, TextureFilter.Anisotropic, 901, 897);
				break;
			case ProjectionKind.ConvolutionMono:
				ParticleSystem.ApplySamplerState(Width(), 0, SamplerState.MinFilter, TextureFilter.ConvolutionMono, 368, 372);
				break;
			case ProjectionKind.GaussianQuad:
				ParticleSystem.ApplySamplerState(Width(), 0, SamplerState.MinFilter, TextureFilter.GaussianQuad, 799, 795);
				break;
			case ProjectionKind.Linear:
				ParticleSystem.ApplySamplerState(Width(), 0, SamplerState.MinFilter, TextureFilter.Linear, 672, 676);
				break;
			case ProjectionKind.None:
				ParticleSystem.ApplySamplerState(Width(), 0, SamplerState.MinFilter, TextureFilter.None, 264, 268);
				break;
			case ProjectionKind.Point:
				Width().SetSamplerState(0, SamplerState.MinFilter, TextureFilter.Point);
				break;
			case ProjectionKind.PyramidalQuad:
				Width().SetSamplerState(0, SamplerState.MinFilter, TextureFilter.PyramidalQuad);
				break;
			}
		}

		[SpecialName]
		public override ProjectionKind MagFilter()
		{
			TextureFilter filter = (TextureFilter)PririTra.Script.Polygon.GetSamplerState(Width(), 0, SamplerState.MagFilter, 128, 136);
			switch (filter)
			{
			case TextureFilter.None:
				return ProjectionKind.None;
			case TextureFilter.Point:
				return ProjectionKind.Point;
			case TextureFilter.Linear:
				return ProjectionKind.Linear;
			case TextureFilter.Anisotropic:
				return ProjectionKind.Anisotropic;
			case TextureFilter.PyramidalQuad:
				return ProjectionKind.PyramidalQuad;
			case TextureFilter.GaussianQuad:
				return ProjectionKind.GaussianQuad;
			case TextureFilter.ConvolutionMono:
				return ProjectionKind.ConvolutionMono;
			default:
				return ProjectionKind.None;
			}
		}

		[SpecialName]
		public override void MagFilter(ProjectionKind value)
		{
			switch (value)
			{
			case ProjectionKind.Anisotropic:
				ParticleSystem.ApplySamplerState(Width(), 0, SamplerState.MagFilter, TextureFilter.Anisotropic, 993, 997);
				break;
			case ProjectionKind.ConvolutionMono:
				ParticleSystem.ApplySamplerState(Width(), 0, SamplerState.MagFilter, TextureFilter.ConvolutionMono, 726, 722);
				break;
			case ProjectionKind.GaussianQuad:
				ParticleSystem.ApplySamplerState(Width(), 0, SamplerState.MagFilter, TextureFilter.GaussianQuad, 239, 235);
				break;
			case ProjectionKind.Linear:
				ParticleSystem.ApplySamplerState(Width(), 0, SamplerState.MagFilter, TextureFilter.Linear, 701, 697);
				break;
			case ProjectionKind.None:
				ParticleSystem.ApplySamplerState(Width(), 0, SamplerState.MagFilter, TextureFilter.None, 404, 400);
				break;
			case ProjectionKind.Point:
				Width().SetSamplerState(0, SamplerState.MagFilter, TextureFilter.Point);
				break;
			case ProjectionKind.PyramidalQuad:
				Width().SetSamplerState(0, SamplerState.MagFilter, TextureFilter.PyramidalQuad);
				break;
			}
		}

		[SpecialName]
		public override ProjectionKind MipFilter()
		{
			TextureFilter filter = (TextureFilter)PririTra.Script.Polygon.GetSamplerState(Width(), 0, SamplerState.MipFilter, 532, 540);
			switch (filter)
			{
			case TextureFilter.None:
				return ProjectionKind.None;
			case TextureFilter.Point:
				return ProjectionKind.Point;
			case TextureFilter.Linear:
				return ProjectionKind.Linear;
			case TextureFilter.Anisotropic:
				return ProjectionKind.Anisotropic;
			case TextureFilter.PyramidalQuad:
				return ProjectionKind.PyramidalQuad;
			case TextureFilter.GaussianQuad:
				return ProjectionKind.GaussianQuad;
			case TextureFilter.ConvolutionMono:
				return ProjectionKind.ConvolutionMono;
			default:
				return ProjectionKind.None;
			}
		}

		[SpecialName]
		public override void MipFilter(ProjectionKind value)
		{
			switch (value)
			{
			case ProjectionKind.Anisotropic:
				ParticleSystem.ApplySamplerState(Width(), 0, SamplerState.MipFilter, TextureFilter.Anisotropic, 154, 158);
				break;
			case ProjectionKind.ConvolutionMono:
				ParticleSystem.ApplySamplerState(Width(), 0, SamplerState.MipFilter, TextureFilter.ConvolutionMono, 852, 848);
				break;
			case ProjectionKind.GaussianQuad:
				ParticleSystem.ApplySamplerState(Width(), 0, SamplerState.MipFilter, TextureFilter.GaussianQuad, 192, 196);
				break;
			case ProjectionKind.Linear:
				ParticleSystem.ApplySamplerState(Width(), 0, SamplerState.MipFilter, TextureFilter.Linear, 923, 927);
				break;
			case ProjectionKind.None:
				ParticleSystem.ApplySamplerState(Width(), 0, SamplerState.MipFilter, TextureFilter.None, 642, 646);
				break;
			case ProjectionKind.Point:
				Width().SetSamplerState(0, SamplerState.MipFilter, TextureFilter.Point);
				break;
			case ProjectionKind.PyramidalQuad:
				Width().SetSamplerState(0, SamplerState.MipFilter, TextureFilter.PyramidalQuad);
				break;
			}
		}

		/// <summary>
		/// Replaces the stack top with the device's View transform; StoreWorldTransform writes the
		/// stack top back to View too, so a load, modify and store round trip acts on the same
		/// device slot.
		/// </summary>
		public override void LoadWorldMatrix()
		{
			matrixStack.LoadMatrix(PririTra.Script.Outline.GetTransform(Width(), TransformState.View, 833, 864));
		}

		/// <summary>
		/// Loads from the World transform, the same slot StoreViewTransform writes, so this pair
		/// also round-trips.
		/// </summary>
		public override void LoadViewMatrix()
		{
			matrixStack.LoadMatrix(PririTra.Script.Outline.GetTransform(Width(), TransformState.World, 854, 887));
		}

		public override void LoadProjectionMatrix()
		{
			matrixStack.LoadMatrix(PririTra.Script.Outline.GetTransform(Width(), TransformState.Projection, 788, 821));
		}

		/// <summary>
		/// The stack operations below change only the software stack; nothing reaches the device
		/// until one of the Store methods runs.
		/// </summary>
		public override void PushMatrix()
		{
			IndexBufferPool.ResetMatrix(matrixStack, 804, 883);
		}

		public override void PopMatrix()
		{
			MatrixOps.Pop(matrixStack, 865, 836);
		}

		public override void LoadIdentity()
		{
			MatrixStackHelper.PopMatrix(matrixStack, 1022, 936);
		}

		public override void Scale(double x, double y, double z)
		{
			SceneNode.ScaleMatrix(matrixStack, (float)x, (float)y, (float)z, 158, 228);
		}

		public override void Translate(System.Windows.Media.Media3D.Point3D point)
		{
			matrixStack.Translate((float)CoordinateReader.GetX(ref point, 186, 221), (float)MainWindow.ReadPointY(ref point, 707, 749), (float)point.Z);
		}

		public override void Translate(double x, double y, double z)
		{
			CurveTool.TranslateMatrix(matrixStack, (float)x, (float)y, (float)z, 487, 407);
		}

		public override void TranslateLocal(System.Windows.Media.Media3D.Point3D point)
		{
			matrixStack.TranslateLocal((float)CoordinateReader.GetX(ref point, 977, 950), (float)MainWindow.ReadPointY(ref point, 255, 209), (float)point.Z);
		}

		public override void ScaleLocal(double x, double y, double z)
		{
			SceneSettings.ScaleStack(matrixStack, (float)x, (float)y, (float)z, 447, 486);
		}

		public override void ScaleWorld(double x, double y, double z)
		{
			SceneNode.ScaleMatrix(matrixStack, (float)x, (float)y, (float)z, 75, 48);
		}

		public override void RotateAxisAngle(double x, double y, double z, double angle)
		{
			MatrixStackHelper.ApplyAxisRotation(matrixStack, new Vector3((float)x, (float)y, (float)z), (float)angle, 603, 606);
		}

		public override void RotateAxis(System.Windows.Media.Media3D.Point3D axis, double angle)
		{
			matrixStack.RotateAxis(new Vector3((float)CoordinateReader.GetX(ref axis, 863, 824), (float)MainWindow.ReadPointY(ref axis, 808, 774), (float)ArcShape3.ExtractZ(ref axis, 585, 552)), (float)angle);
		}

		public override void RotateYawPitchRoll(double yaw, double pitch, double roll)
		{
			OrbitCamera.ApplyRotation(matrixStack, (float)yaw, (float)pitch, (float)roll, 960, 921);
		}

		public override void RotateAxisLocalAngle(double x, double y, double z, double angle)
		{
			ColorFactory.RotateAxisLocal(matrixStack, new Vector3((float)x, (float)y, (float)z), (float)angle, 483, 453);
		}

		public override void RotateAxisLocal(System.Windows.Media.Media3D.Point3D axis, double angle)
		{
			matrixStack.RotateAxisLocal(new Vector3((float)CoordinateReader.GetX(ref axis, 854, 817), (float)MainWindow.ReadPointY(ref axis, 101, 75), (float)ArcShape3.ExtractZ(ref axis, 244, 149)), (float)angle);
		}

		public override void RotateLocal(double yaw, double pitch, double roll)
		{
			ScriptEditorWindow.RotateLocal(matrixStack, (float)yaw, (float)pitch, (float)roll, 584, 638);
		}

		public override void MultiplyMatrix(Matrix matrix)
		{
			Localizer.MultiplyStack(matrixStack, matrix, 471, 422);
		}

		public override void LoadLookAt(Vector3 eye, Vector3 target, Vector3 up)
		{
			matrixStack.LoadMatrix(TreeEditorView.CreateLookAt(eye, target, up, 411, 497));
		}

		public override void LoadMatrix(Matrix matrix)
		{
			BufferBase.MultiplyByMatrix(matrixStack, matrix, 134, 224);
		}

		/// <summary>
		/// Copies the current stack top into a device transform, the only point where stack changes
		/// affect drawing.
		/// </summary>
		public override void StoreWorldTransform()
		{
			Width().SetTransform(TransformState.View, ImageMeasureWindow.GetTopMatrix(matrixStack, 511, 390));
		}

		public override void StoreViewTransform()
		{
			Width().SetTransform(TransformState.World, ImageMeasureWindow.GetTopMatrix(matrixStack, 839, 830));
		}

		public override void StoreProjectionTransform()
		{
			Width().SetTransform(TransformState.Projection, ImageMeasureWindow.GetTopMatrix(matrixStack, 173, 212));
		}

		/// <summary>
		/// Returns the software stack top, which may differ from any device transform until it is
		/// stored.
		/// </summary>
		[SpecialName]
		public override Matrix WorldMatrix()
		{
			return ImageMeasureWindow.GetTopMatrix(matrixStack, 596, 557);
		}

		/// <summary>
		/// The projection setters write the device Projection transform directly and leave the
		/// matrix stack unchanged.
		/// </summary>
		public override void SetViewportTransform(int left, int right, int bottom, int top)
		{
			Width().SetTransform(TransformState.Projection, ScriptRunner.CreateProjection(left, right, bottom, top, 861, 843));
		}

		public override void SetFloatTransform(float left, float right, float bottom, float top)
		{
			Width().SetTransform(TransformState.Projection, ScriptRunner.CreateProjection(left, right, bottom, top, 856, 845));
		}

		public override void SetVectorTransform(float fieldOfView, float aspect, float near, float far)
		{
			Width().SetTransform(TransformState.Projection, ViewportControl.CreatePerspective(fieldOfView, aspect, near, far, 292, 289));
		}

		public override void SetProjectionTransform(float left, float right, float bottom, float top, float near, float far)
		{
			Width().SetTransform(TransformState.Projection, ItemCollection2.CreatePerspectiveMatrix(left, right, bottom, top, near, far, 628, 635));
		}

		/// <summary>
		/// These getters read device transforms directly: ViewMatrix returns World,
		/// ProjectionMatrix returns View, and ProjectionTransform returns Projection.
		/// </summary>
		public override Matrix ViewMatrix()
		{
			return PririTra.Script.Outline.GetTransform(this.Width(), TransformState.World, 470, 503);
		}

		public override Matrix ProjectionMatrix()
		{
			return PririTra.Script.Outline.GetTransform(this.Width(), TransformState.View, 786, 819);
		}

		public override Matrix ProjectionTransform()
		{
			return PririTra.Script.Outline.GetTransform(this.Width(), TransformState.Projection, 630, 599);
		}

		/// <summary>
		/// Factory methods give each helper a reference to this renderer so it can reach the
		/// current device.
		/// </summary>
		public override GeometryManager CreateState()
		{
			return new SpriteRenderer(this);
		}

		/// <summary>
		/// Only buffer pools are added to RenderResources, unlike the other created objects.
		/// </summary>
		public override BufferPool CreateTexture()
		{
			BufferPool bufferPool = new IndexBufferPool(this);
			RenderResources.Add(bufferPool);
			return bufferPool;
		}

		public override TextPathRenderer CreateFont(System.Drawing.Font font)
		{
			return new TextPathRenderer(this, font);
		}

		public override TextRenderer CreateTextRenderer(System.Drawing.Font font)
		{
			return new TextOverlay(this, font);
		}

		/// <summary>
		/// The texture is loaded from the path right away, so a load failure surfaces to the caller
		/// of this method.
		/// </summary>
		public override ImageResource CreateText(string path)
		{
			TextureImage textureImage = new TextureImage(this);
			textureImage.Load(path);
			return textureImage;
		}

		public override void SetMaterial(Material material)
		{
			ImageMeasureWindow.SetMaterial(Width(), material, 1018, 955);
		}

		/// <summary>
		/// Light methods address the device's fixed-function light slots by index; setting a light
		/// and enabling it are separate calls.
		/// </summary>
		public override void SetLight(int index, Light light)
		{
			CameraState.ApplyLight(Width(), index, light, 138, 250);
		}

		public override void EnableLight(int index)
		{
			ElementEntry.EnableDeviceLight(Width(), index, true, 81, 99);
		}

		public override void DisableLight(int index)
		{
			ElementEntry.EnableDeviceLight(Width(), index, false, 43, 25);
		}

		/// <summary>
		/// Supplies the line renderer the base class uses for drawing.
		/// </summary>
		protected override RenderableBase CreateRenderer()
		{
			return new LineRenderer(this);
		}

		/// <summary>
		/// The static constructor runs once before the first use of the type, so
		/// Bootstrap.Initialize completes before any renderer is created.
		/// </summary>
		[SecuritySafeCritical]
		static Direct3DRenderer()
		{
            Bootstrap.Initialize();
		}
	}
}
