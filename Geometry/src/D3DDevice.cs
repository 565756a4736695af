/*
 * Drives a Direct3D 9 device that draws off-screen into a back buffer and hands that buffer to
 * Surface every composition frame, and maps the base class's render-state, sampler, clip-plane,
 * transform and factory calls onto that device. It uses Direct3D9Ex when that can be created and
 * falls back to classic Direct3D 9 otherwise. OnInitialize picks the Direct3D object, checks
 * hardware format support and sets the RenderLoop status. CreateTextures then builds a hidden
 * window, the device and the matrix stack, hooks the frame and front-buffer events and attaches
 * the back buffer. OnCompositionRendering creates missing objects lazily, resets the device when
 * its size changes, draws and presents one frame, and on device loss rebuilds through OnInitialize
 * and CreateTextures. ReleaseResources frees device-level objects and OnLoaded frees the Direct3D
 * object, and the two are called in that order.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using SlimDX;
using SlimDX.Direct3D9;
using Color = System.Windows.Media.Color;
using Matrix = SlimDX.Matrix;
using Point3D = System.Windows.Media.Media3D.Point3D;

namespace Geometry
{
    /// <summary>
    /// Every access to the live Direct3D object and device goes through GetDirect3D and GetDevice,
    /// which choose between the two field pairs by isExtended, so only the pair matching isExtended
    /// is read.
    /// </summary>
    public class D3DDevice : D3DFontHost
    {
        /// <summary>
        /// GetSystemMetrics returns nonzero for this index when the process runs in a Remote
        /// Desktop session, and OnInitialize then stops before creating any Direct3D object.
        /// </summary>
        private const int SmRemoteSession = 0x1000;

        /// <summary>
        /// Static, so the adapter details and the rendering-tier result are logged once per
        /// process, however many instances are initialized or rebuilt after device loss.
        /// </summary>
        private static bool adaptersLogged;
        /// <summary>
        /// Only one of direct3D and direct3DEx is created per initialization, matching isExtended;
        /// OnLoaded disposes whichever exists and sets it to null, which is what makes the frame
        /// handler call OnInitialize again.
        /// </summary>
        private Direct3D direct3D;
        private Direct3DEx direct3DEx;
        /// <summary>
        /// Stays null until CreateTextures succeeds; OnCompositionRendering takes a null device as
        /// the signal to call CreateTextures before drawing.
        /// </summary>
        private Device device;
        private DeviceEx deviceEx;
        /// <summary>
        /// Holds the device's back buffer while it is attached to Surface, so it can be disposed
        /// before Reset, which fails while references to default-pool surfaces are still held.
        /// </summary>
        private SlimDX.Direct3D9.Surface backBuffer;
        /// <summary>
        /// True when Direct3D9Ex was created; besides choosing fields it makes CreateTextures build
        /// a DeviceEx instead of a Device.
        /// </summary>
        private bool isExtended;
        /// <summary>
        /// Kept after device creation so each frame can compare its back-buffer size with Width and
        /// Height and pass the updated copy to Reset.
        /// </summary>
        private PresentParameters presentParameters;
        /// <summary>
        /// Created per device in CreateTextures and disposed in ReleaseResources, so every matrix
        /// method below needs CreateTextures to have succeeded first.
        /// </summary>
        private MatrixStack matrixStack;
        /// <summary>
        /// Default with Direct3D9Ex, which does not accept the managed pool, and Managed with
        /// classic Direct3D 9; valid only after OnInitialize has created a Direct3D object.
        /// </summary>
        private Pool pool;

        /// <summary>
        /// Win32 import used only for the remote-session test in OnInitialize.
        /// </summary>
        [DllImport("user32", EntryPoint = "GetSystemMetrics")]
        private static extern int GetSystemMetrics(int index);

        /// <summary>
        /// Gives texture-creating classes the pool chosen by OnInitialize for the current Direct3D
        /// flavour.
        /// </summary>
        public Pool GetTextureUsage()
        {
            return pool;
        }

        /// <summary>
        /// Returns null when the selected object has not been created or OnLoaded released it;
        /// callers that need Direct3DEx cast the result only when isExtended is set.
        /// </summary>
        private Direct3D GetDirect3D()
        {
            if (!isExtended)
            {
                return direct3D;
            }
            else
            {
                return direct3DEx;
            }
        }

        /// <summary>
        /// A DeviceEx is returned as its Device base type, so callers use one type for both
        /// flavours; the result is null before CreateTextures succeeds or after ReleaseResources.
        /// </summary>
        public Device GetDevice()
        {
            if (!isExtended)
            {
                return device;
            }
            else
            {
                return deviceEx;
            }
        }

        /// <summary>
        /// OnInitialize checks these formats against adapter 0 and CreateTextures uses them: a
        /// 32-bit display format, a 32-bit back buffer with alpha, and a 16-bit depth buffer with
        /// no stencil.
        /// </summary>
        private Format displayFormat = Format.X8R8G8B8;
        private Format backBufferFormat = Format.A8R8G8B8;
        private Format depthStencilFormat = Format.D16;
        /// <summary>
        /// FpuPreserve stops Direct3D from switching the FPU to single precision, which would
        /// change double arithmetic elsewhere in the process; Multithreaded makes the device
        /// serialize calls from several threads. OnInitialize adds the vertex-processing flag.
        /// </summary>
        private CreateFlags createFlags = CreateFlags.Multithreaded | CreateFlags.FpuPreserve;

        public D3DDevice() : base()
        {
        }

        /// <summary>
        /// The status starts at Failed, so every early return keeps Failed unless its branch sets
        /// another status, and only a hardware adapter that passes both format checks reaches
        /// Ready. Reaching Ready lets CreateTextures and the frame handler proceed.
        /// </summary>
        public override void OnInitialize()
        {
            SetStatus(RenderLoop.Failed);
            // Devices are released before OnLoaded disposes the Direct3D objects they were created
            // from, so a call after device loss starts from nothing.
            this.ReleaseResources();
            this.OnLoaded();
            // A remote session returns with status RemoteSession and no Direct3D object, so
            // GetDirect3D stays null and no device is ever created.
            if (GetSystemMetrics(SmRemoteSession) != 0)
            {
                SetStatus(RenderLoop.RemoteSession);
                return;
            }

            // Direct3D9Ex is tried first; if its creation throws, classic Direct3D 9 is used with
            // the managed pool instead.
            try
            {
                direct3DEx = new Direct3DEx();
                isExtended = true;
                pool = Pool.Default;
            }
            catch
            {
                try
                {
                    direct3D = new Direct3D();
                    isExtended = false;
                    pool = Pool.Managed;
                }
                catch (Direct3DX9NotFoundException)
                {
                    // A missing DirectX component gets its own DirectXMissing status, kept apart
                    // from the general Failed case below.
                    SetStatus(RenderLoop.DirectXMissing);
                    return;
                }
                catch
                {
                    SetStatus(RenderLoop.Failed);
                    return;
                }
                base.OnInitialize();
            }

            Result result;
            // Adapter 0 must support a windowed hardware device with these display and back-buffer
            // formats; if it does not, the Direct3D object is released and the status stays
            // Failed.
            bool supported = this.GetDirect3D().CheckDeviceType(0, DeviceType.Hardware, displayFormat, backBufferFormat, true, out result);
            if (!supported)
            {
                this.OnLoaded();
                return;
            }

            // The D16 depth format must also work with those two formats on the same adapter, with
            // the same outcome on failure.
            supported = this.GetDirect3D().CheckDepthStencilMatch(0, DeviceType.Hardware, displayFormat, backBufferFormat, depthStencilFormat, out result);
            if (!supported)
            {
                this.OnLoaded();
                return;
            }

            // Hardware transform and lighting support chooses hardware vertex processing; without
            // it the device is created with software vertex processing.
            Capabilities caps = this.GetDirect3D().GetDeviceCaps(0, DeviceType.Hardware);
            if ((caps.DeviceCaps & DeviceCaps.HWTransformAndLight) != 0)
            {
                createFlags |= CreateFlags.HardwareVertexProcessing;
            }
            else
            {
                createFlags |= CreateFlags.SoftwareVertexProcessing;
            }

            SetStatus(RenderLoop.Ready);
            // Everything after this check is logging and the hardware flag, done once per process.
            if (adaptersLogged)
            {
                return;
            }
            adaptersLogged = true;

            // Output graphics card information to log
            foreach (AdapterInformation adapter in this.GetDirect3D().Adapters)
            {
                // The description and the driver version of each adapter are logged, each after a
                // prefix taken from StringDecoder.
                Logger2.Log(new object[] { StringDecoder.DecodeString(540081697) + adapter.Details.Description });
                Logger2.Log(new object[] { StringDecoder.DecodeString(540081807) + adapter.Details.DriverVersion });
            }

            // WPF keeps the rendering tier in the high word of RenderCapability.Tier, so for
            // example 0x00020000 >> 16 gives 2, the full hardware tier, which sets the
            // hardware-accelerated flag; tiers 0 and 1 clear it.
            int tier = RenderCapability.Tier >> 16;
            if (tier >= 2)
            {
                Logger2.Log(new object[] { StringDecoder.ResolveString(1017064715) });
                SetHardwareAccelerated(true);
            }
            else
            {
                Logger2.Log(new object[] { StringDecoder.DecodeString4(1467999204) });
                SetHardwareAccelerated(false);
            }
        }

        /// <summary>
        /// Does nothing unless OnInitialize left the status Ready. Otherwise it first releases any
        /// earlier device and matrix stack, so a repeated call replaces the device instead of
        /// adding a second one.
        /// </summary>
        public override void CreateTextures()
        {
            if (base.GetRenderLoop() != RenderLoop.Ready)
                return;

            this.ReleaseResources();

            matrixStack = new MatrixStack();

            // A top-level window with style 0 and no parent, sized to Surface's pixels, exists
            // only to give the device a window handle; the output reaches the screen through
            // Surface, not through this window.
            HwndSource hwndSource = new HwndSource(
                0,
                0,
                0,
                0,
                0,
                Surface.PixelWidth,
                Surface.PixelHeight,
                StringDecoder.DecodeString2(1906432831),
                IntPtr.Zero
                );

            presentParameters = new PresentParameters();
            // The device is windowed and uses the copy swap effect. Its back-buffer size comes
            // from Width and Height, not from the window.
            presentParameters.SwapEffect = SwapEffect.Copy;
            presentParameters.DeviceWindowHandle = hwndSource.Handle;
            presentParameters.Windowed = true;
            // Negative sizes are clamped to 1, so a Width of -5 becomes 1; zero passes through,
            // and a windowed Direct3D 9 device takes zero to mean the client size of its window.
            presentParameters.BackBufferWidth = Width < 0 ? 1 : Width;
            presentParameters.BackBufferHeight = Height < 0 ? 1 : Height;
            presentParameters.BackBufferFormat = backBufferFormat;
            presentParameters.AutoDepthStencilFormat = depthStencilFormat;

            try
            {
                // The extended path needs a Direct3DEx, which GetDirect3D returns whenever
                // isExtended is set, so the cast matches the object OnInitialize created.
                if (isExtended)
                {
                    this.deviceEx = new DeviceEx((Direct3DEx)this.GetDirect3D(), 0, DeviceType.Hardware, hwndSource.Handle, createFlags, presentParameters);
                }
                else
                {
                    this.device = new Device(this.GetDirect3D(), 0, DeviceType.Hardware, hwndSource.Handle, createFlags, presentParameters);
                }
            }
            catch (Direct3D9Exception)
            {
                // Creation failure frees the Direct3D object and keeps the status Ready, so the
                // render loop retries from scratch through its lazy creation steps; the hidden
                // window made for this try goes with it.
                hwndSource.Dispose();
                this.OnLoaded();
                return;
            }
            // The base class runs only after a device exists, so its own setup can use GetDevice.
            base.CreateTextures();

            this.OnInitializedRaised(EventArgs.Empty);
            this.OnClosedRaised(EventArgs.Empty);
            // Each handler is removed before it is added, so repeated calls after device loss or a
            // front-buffer return leave exactly one subscription to each event.
            CompositionTarget.Rendering -= OnCompositionRendering;

            Surface.IsFrontBufferAvailableChanged -= new DependencyPropertyChangedEventHandler(OnFrontBufferAvailableChanged);
            CompositionTarget.Rendering += OnCompositionRendering;
            Surface.IsFrontBufferAvailableChanged += new DependencyPropertyChangedEventHandler(OnFrontBufferAvailableChanged);

            // The new back buffer is attached between Lock and Unlock, as every change to
            // Surface's back buffer in this class is.
            Surface.Lock();
            backBuffer = this.GetDevice().GetBackBuffer(0, 0);
            Surface.SetBackBuffer(D3DResourceType.IDirect3DSurface9, backBuffer.ComPointer);
            Surface.Unlock();
        }

        public override void OnLoad()
        {
            base.OnLoad();
        }

        /// <summary>
        /// Releases device-level objects in dependency order: the matrix stack, then whichever
        /// device exists, then Surface's pointer and the held back-buffer reference. The Direct3D
        /// object is left for OnLoaded. Each device disposed here raises OnLoadedRaised once.
        /// </summary>
        public override void ReleaseResources()
        {
            if (matrixStack != null)
            {
                matrixStack.Dispose();
                matrixStack = null;
            }
            if (device != null)
            {
                if (!device.Disposed)
                {
                    device.Dispose();
                    device = null;
                    this.OnLoadedRaised(EventArgs.Empty);
                }
            }
            if (deviceEx != null)
            {
                if (!deviceEx.Disposed)
                {
                    deviceEx.Dispose();
                    deviceEx = null;
                    this.OnLoadedRaised(EventArgs.Empty);
                }
            }
            // Surface is detached even when no device existed, so it is not left pointing at a
            // surface that is being freed.
            Surface.Lock();
            Surface.SetBackBuffer(D3DResourceType.IDirect3DSurface9, IntPtr.Zero);
            Surface.Unlock();
            this.ReleaseBackBuffer();
            base.ReleaseResources();
        }

        /// <summary>
        /// Disposes whichever Direct3D object exists and sets its field to null; callers release
        /// devices first through ReleaseResources, as OnInitialize and the device-loss path both
        /// do.
        /// </summary>
        public override void OnLoaded()
        {
            if (direct3D != null)
            {
                if (!direct3D.Disposed)
                {
                    direct3D.Dispose();
                    direct3D = null;
                }
            }
            if (direct3DEx != null)
            {
                if (!direct3DEx.Disposed)
                {
                    direct3DEx.Dispose();
                    direct3DEx = null;
                }
            }
            base.OnLoaded();
        }

        /// <summary>
        /// Disposes the held back-buffer reference and clears Surface's pointer to it; the resize
        /// path calls this before Reset because Reset fails while the reference is held.
        /// </summary>
        private void ReleaseBackBuffer()
        {
            if (backBuffer != null)
            {
                if (!backBuffer.Disposed)
                {
                    backBuffer.Dispose();
                    backBuffer = null;
                    Surface.Lock();
                    Surface.SetBackBuffer(D3DResourceType.IDirect3DSurface9, IntPtr.Zero);
                    Surface.Unlock();
                }
            }
        }

        /// <summary>
        /// When the front buffer goes away, rendering stops by unhooking the frame handler. When it
        /// returns, CreateTextures rebuilds the device and hooks the handler again, but only if the
        /// status is still Ready.
        /// </summary>
        private void OnFrontBufferAvailableChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (Surface.IsFrontBufferAvailable)
            {
                this.CreateTextures();
            }
            else
            {
                CompositionTarget.Rendering -= OnCompositionRendering;
            }
        }

        /// <summary>
        /// Runs once per composition frame. It creates missing objects lazily, applies any size
        /// change, draws one frame into the back buffer and hands it to Surface. Any Direct3D
        /// failure is turned into a full rebuild after the main try.
        /// </summary>
        protected override void OnCompositionRendering(object sender, System.EventArgs e)
        {
            if (IsLoaded)
                return;
            if (base.GetRenderLoop() != RenderLoop.Ready)
                return;

            bool deviceLost = false;
            try
            {
                // After OnLoaded or a failed initialization the Direct3D object is null, so it is
                // rebuilt here, and that can change the status.
                if (this.GetDirect3D() == null)
                {
                    this.OnInitialize();
                }
                // A null device means CreateTextures has not run yet or failed; it returns early
                // unless the status is Ready.
                if (this.GetDevice() == null)
                {
                    this.CreateTextures();
                    this.Refresh();
                }
                // Device creation can fail. In that case there is nothing to draw into on this
                // frame.
                if (this.GetDevice() == null)
                    return;

                if (NeedsRedraw)
                {
                    // The flag is cleared before the work, so a failure in the resize below does
                    // not retry on every following frame.
                    NeedsRedraw = false;
                    try
                    {
                        // Example: with an 800x600 back buffer and a control that is now 1024x768,
                        // the new size is stored, the back-buffer reference is dropped and the
                        // device is Reset. When the size is unchanged, Reset is skipped.
                        if (presentParameters.BackBufferWidth != Width || presentParameters.BackBufferHeight != Height)
                        {
                            presentParameters.BackBufferWidth = Width;
                            presentParameters.BackBufferHeight = Height;
                            // The back buffer must be released before Reset, which fails while a
                            // reference to it is held.
                            this.ReleaseBackBuffer();
                            this.OnUpdatedRaised(EventArgs.Empty);
                            this.GetDevice().Reset(presentParameters);
                        }
                        this.OnClosedRaised(EventArgs.Empty);
                        this.Refresh();
                    }
                    catch
                    {
                        // A failed Reset or refresh marks the device lost, which skips drawing
                        // below and starts the rebuild after the try.
                        deviceLost = true;
                    }
                }

                // Drawing needs TryBeginRefresh to agree and no device loss in this frame. Surface
                // stays locked for the whole draw and is unlocked in the finally.
                if (this.TryBeginRefresh() && !deviceLost)
                {
                    Surface.Lock();
                    try
                    {
                    // Without a front buffer nothing is drawn, but the back buffer is still
                    // attached again and marked dirty below.
                    if (Surface.IsFrontBufferAvailable)
                    {
                        // A failed cooperative level sets Failed and throws. The outer
                        // Direct3D9Exception handler then marks the device lost, so OnInitialize
                        // decides the status again.
                        Result cooperativeLevel = this.GetDevice().TestCooperativeLevel();
                        if (cooperativeLevel.IsFailure)
                        {
                            SetStatus(RenderLoop.Failed);
                            throw new Direct3D9Exception(StringDecoder.DecodeString6(224053784));
                        }

                        // Draw the background color first.
                        this.GetDevice().Clear(ClearFlags.Target | ClearFlags.ZBuffer,
                            new Color4(System.Drawing.Color.FromArgb(BackgroundColor.A, BackgroundColor.R, BackgroundColor.G, BackgroundColor.B)),
                            1f, 0);

                        // The target was just cleared to BackgroundColor and depth to 1.0, the far
                        // plane, so the rendering handlers draw inside a single scene on a fresh
                        // frame.
                        this.GetDevice().BeginScene();
                        try
                        {
                            try
                            {
                                this.OnRenderingRaised(EventArgs.Empty);
                            }
                            catch (Direct3D9Exception ex)
                            {
                                // Only a Direct3D9Exception whose message contains a text from
                                // StringDecoder counts as device loss here. Any other one is
                                // rethrown to the outer handler, which logs it and also marks the
                                // device lost.
                                if (!ex.Message.Contains(StringDecoder.DecodeString2(1906432830)))
                                {
                                    throw;
                                }
                                deviceLost = true;
                            }
                            catch (Exception ex)
                            {
                                // An error that is not from Direct3D is logged here and again by
                                // the outer handler, then leaves the frame.
                                Logger2.Log(new object[] { ex.Message });
                                throw;
                            }
                        }
                        finally
                        {
                            // EndScene and Present run even when rendering threw, so every
                            // BeginScene is closed and the frame is still presented.
                            this.GetDevice().EndScene();
                            this.GetDevice().Present();
                        }
                    }

                    // The back buffer is fetched and attached again every frame. The whole surface
                    // is then marked dirty, for example 0,0,800,600 for an 800x600 surface, so the
                    // new frame is composed.
                    backBuffer = this.GetDevice().GetBackBuffer(0, 0);
                    Surface.SetBackBuffer(D3DResourceType.IDirect3DSurface9, backBuffer.ComPointer);
                    Surface.AddDirtyRect(new Int32Rect(0, 0, Surface.PixelWidth, Surface.PixelHeight));
                    }
                    finally
                    {
                        // Unlocking in finally means Surface is never left locked after an
                        // exception.
                        Surface.Unlock();
                    }
                }
            }
            catch (Direct3D9Exception ex)
            {
                // Any Direct3D failure during the frame is logged and handled by the rebuild below
                // instead of propagating.
                Logger2.Log(new object[] { ex });
                deviceLost = true;
            }
            catch (Exception ex)
            {
                Logger2.Log(new object[] { ex });
                throw;
            }

            // For a rebuild, OnInitialize releases everything and makes a new Direct3D object,
            // then CreateTextures makes a new device. If the status is not Ready afterwards, for
            // example Failed, everything is released and the status is forced back to Ready, so
            // the next frame retries through the lazy creation at the top. Otherwise the frame is
            // refreshed.
            if (deviceLost)
            {
                this.OnInitialize();
                this.CreateTextures();
                if (base.GetRenderLoop() != RenderLoop.Ready)
                {
                    this.ReleaseResources();
                    this.OnLoaded();
                    SetStatus(RenderLoop.Ready);
                }
                else
                {
                    this.Refresh();
                }
            }
            // The base handler runs for every frame that gets past both early checks and has a
            // device.
            base.OnCompositionRendering(sender, e);
        }

        /// <summary>
        /// These primitive-type codes equal Direct3D 9's PointList through TriangleFan values, 1 to
        /// 6, so callers can cast them to PrimitiveType.
        /// </summary>
        public override int GetPointListType()
        {
            return 1;
        }

        public override int GetLineListType()
        {
            return 2;
        }

        public override int GetLineStripType()
        {
            return 3;
        }

        public override int GetTriangleListType()
        {
            return 4;
        }

        public override int GetTriangleStripType()
        {
            return 5;
        }

        public override int GetTriangleFanType()
        {
            return 6;
        }

        /// <summary>
        /// Buffer usage flags with Direct3D 9's values: WriteOnly is 8 and Dynamic is 0x200, which
        /// is 512.
        /// </summary>
        public override int GetWriteOnlyUsage()
        {
            return 8;
        }

        public override int GetDynamicUsage()
        {
            return 512;
        }

        /// <summary>
        /// Like every render-state accessor below, this goes through GetDevice, so it needs
        /// CreateTextures to have made a device; any nonzero state reads as enabled.
        /// </summary>
        public override bool IsLightingEnabled()
        {
            return this.GetDevice().GetRenderState(RenderState.Lighting) != 0;
        }

        /// <summary>
        /// The bool overload of SetRenderState writes the state that IsLightingEnabled reads back.
        /// </summary>
        public override void SetLightingEnabled(bool enabled)
        {
            this.GetDevice().SetRenderState(RenderState.Lighting, enabled);
        }

        public override bool IsDepthTestEnabled()
        {
            return this.GetDevice().GetRenderState(RenderState.ZEnable) != 0;
        }

        public override void SetDepthTestEnabled(bool enabled)
        {
            this.GetDevice().SetRenderState(RenderState.ZEnable, enabled);
        }

        /// <summary>
        /// Reads the cull render state. Anything other than clockwise or counterclockwise,
        /// including Cull.None, is reported as BlendMode.None.
        /// </summary>
        public override BlendMode GetCullMode()
        {
            switch ((Cull)this.GetDevice().GetRenderState(RenderState.CullMode))
            {
                case Cull.Clockwise:
                    return BlendMode.Clockwise;
                case Cull.Counterclockwise:
                    return BlendMode.CounterClockwise;
                default:
                    return BlendMode.None;
            }
        }

        /// <summary>
        /// Any BlendMode other than the two windings turns culling off.
        /// </summary>
        public override void SetCullMode(BlendMode mode)
        {
            switch (mode)
            {
                case BlendMode.Clockwise:
                    this.GetDevice().SetRenderState(RenderState.CullMode, Cull.Clockwise);
                    break;
                case BlendMode.CounterClockwise:
                    this.GetDevice().SetRenderState(RenderState.CullMode, Cull.Counterclockwise);
                    break;
                default:
                    this.GetDevice().SetRenderState(RenderState.CullMode, Cull.None);
                    break;
            }
        }

        public override Color GetAmbientColor()
        {
            return base.GetAmbientColor();
        }

        /// <summary>
        /// The base class keeps the WPF color, and the device gets it packed as ARGB from its
        /// linear scRGB components. Example: an sRGB red of 128 has a ScR of about 0.216, which
        /// packs to about 55, not 128.
        /// </summary>
        public override void SetAmbientColor(Color color)
        {
            base.SetAmbientColor(color);
            this.GetDevice().SetRenderState(RenderState.Ambient, new Color4(color.ScA, color.ScR, color.ScG, color.ScB).ToArgb());
        }

        public override bool IsDitheringEnabled()
        {
            return this.GetDevice().GetRenderState(RenderState.DitherEnable) != 0;
        }

        public override void SetDitheringEnabled(bool enabled)
        {
            this.GetDevice().SetRenderState(RenderState.DitherEnable, enabled);
        }

        /// <summary>
        /// Controls whether the device renormalizes vertex normals after transformation, so scaling
        /// through the matrix stack does not change the lighting intensity.
        /// </summary>
        public override bool IsNormalizeNormalsEnabled()
        {
            return this.GetDevice().GetRenderState(RenderState.NormalizeNormals) != 0;
        }

        public override void SetNormalizeNormalsEnabled(bool enabled)
        {
            this.GetDevice().SetRenderState(RenderState.NormalizeNormals, enabled);
        }

        public override bool IsAlphaBlendEnabled()
        {
            return this.GetDevice().GetRenderState(RenderState.AlphaBlendEnable) != 0;
        }

        public override void SetAlphaBlendEnabled(bool enabled)
        {
            this.GetDevice().SetRenderState(RenderState.AlphaBlendEnable, enabled);
        }

        /// <summary>
        /// The blend getters and setters convert through FromBlend and ToBlend. Each pair reads and
        /// writes the same render state.
        /// </summary>
        public override ChartOption GetSourceBlend()
        {
            return this.FromBlend((Blend)this.GetDevice().GetRenderState(RenderState.SourceBlend));
        }

        public override void SetSourceBlend(ChartOption option)
        {
            this.GetDevice().SetRenderState(RenderState.SourceBlend, (int)this.ToBlend(option));
        }

        public override ChartOption GetDestinationBlend()
        {
            return this.FromBlend((Blend)this.GetDevice().GetRenderState(RenderState.DestinationBlend));
        }

        /// <summary>
        /// Writes the destination blend, which is the value GetDestinationBlend reads back.
        /// </summary>
        public override void SetCachedState(ChartOption option)
        {
            this.GetDevice().SetRenderState(RenderState.DestinationBlend, (int)this.ToBlend(option));
        }

        public override ChartOption GetSourceBlendAlpha()
        {
            return this.FromBlend((Blend)this.GetDevice().GetRenderState(RenderState.SourceBlendAlpha));
        }

        public override void SetSourceBlendAlpha(ChartOption option)
        {
            this.GetDevice().SetRenderState(RenderState.SourceBlendAlpha, (int)this.ToBlend(option));
        }

        public override ChartOption GetDestinationBlendAlpha()
        {
            return this.FromBlend((Blend)this.GetDevice().GetRenderState(RenderState.DestinationBlendAlpha));
        }

        public override void SetDestinationBlendAlpha(ChartOption option)
        {
            this.GetDevice().SetRenderState(RenderState.DestinationBlendAlpha, (int)this.ToBlend(option));
        }

        /// <summary>
        /// Each listed ChartOption maps to the Blend of the same name, and any other value becomes
        /// Blend.Zero.
        /// </summary>
        private Blend ToBlend(ChartOption option)
        {
            switch (option)
            {
                case ChartOption.BlendFactor:
                    return Blend.BlendFactor;
                case ChartOption.BothInverseSourceAlpha:
                    return Blend.BothInverseSourceAlpha;
                case ChartOption.DestinationAlpha:
                    return Blend.DestinationAlpha;
                case ChartOption.DestinationColor:
                    return Blend.DestinationColor;
                case ChartOption.InverseBlendFactor:
                    return Blend.InverseBlendFactor;
                case ChartOption.InverseDestinationAlpha:
                    return Blend.InverseDestinationAlpha;
                case ChartOption.InverseDestinationColor:
                    return Blend.InverseDestinationColor;
                case ChartOption.InverseSourceAlpha:
                    return Blend.InverseSourceAlpha;
                case ChartOption.InverseSourceColor:
                    return Blend.InverseSourceColor;
                case ChartOption.InverseSourceColor2:
                    return Blend.InverseSourceColor2;
                case ChartOption.SourceAlpha:
                    return Blend.SourceAlpha;
                case ChartOption.SourceAlphaSaturate:
                    return Blend.SourceAlphaSaturate;
                case ChartOption.SourceColor:
                    return Blend.SourceColor;
                case ChartOption.SourceColor2:
                    return Blend.SourceColor2;
                case ChartOption.Zero:
                    return Blend.Zero;
                default:
                    return Blend.Zero;
            }
        }

        /// <summary>
        /// Maps stored blend values back to ChartOption. Every Blend that ToBlend produces maps
        /// back to its own name, while One, BothSourceAlpha and any unlisted value read back as
        /// ChartOption.Zero.
        /// </summary>
        private ChartOption FromBlend(Blend blend)
        {
            switch (blend)
            {
                case Blend.Zero:
                    return ChartOption.Zero;
                case Blend.One:
                    return ChartOption.Zero;
                case Blend.SourceColor:
                    return ChartOption.SourceColor;
                case Blend.InverseSourceColor:
                    return ChartOption.InverseSourceColor;
                case Blend.SourceAlpha:
                    return ChartOption.SourceAlpha;
                case Blend.InverseSourceAlpha:
                    return ChartOption.InverseSourceAlpha;
                case Blend.DestinationAlpha:
                    return ChartOption.DestinationAlpha;
                case Blend.InverseDestinationAlpha:
                    return ChartOption.InverseDestinationAlpha;
                case Blend.DestinationColor:
                    return ChartOption.DestinationColor;
                case Blend.InverseDestinationColor:
                    return ChartOption.InverseDestinationColor;
                case Blend.SourceAlphaSaturate:
                    return ChartOption.SourceAlphaSaturate;
                case Blend.BothSourceAlpha:
                    return ChartOption.Zero;
                case Blend.BothInverseSourceAlpha:
                    return ChartOption.BothInverseSourceAlpha;
                case Blend.BlendFactor:
                    return ChartOption.BlendFactor;
                case Blend.InverseBlendFactor:
                    return ChartOption.InverseBlendFactor;
                case Blend.SourceColor2:
                    return ChartOption.SourceColor2;
                case Blend.InverseSourceColor2:
                    return ChartOption.InverseSourceColor2;
                default:
                    return ChartOption.Zero;
            }
        }

        /// <summary>
        /// Chooses where the diffuse lighting color comes from: the material, or the first or
        /// second vertex color.
        /// </summary>
        public override MaterialColorSource GetDiffuseMaterialSource()
        {
            return this.FromColorSource((ColorSource)this.GetDevice().GetRenderState(RenderState.DiffuseMaterialSource));
        }

        public override void SetDiffuseMaterialSource(MaterialColorSource source)
        {
            this.GetDevice().SetRenderState(RenderState.DiffuseMaterialSource, (int)this.ToColorSource(source));
        }

        /// <summary>
        /// Unlisted values fall back to Material in both directions, so Material acts as the
        /// default.
        /// </summary>
        private ColorSource ToColorSource(MaterialColorSource source)
        {
            switch (source)
            {
                case MaterialColorSource.Color1:
                    return ColorSource.Color1;
                case MaterialColorSource.Color2:
                    return ColorSource.Color2;
                case MaterialColorSource.Material:
                    return ColorSource.Material;
                default:
                    return ColorSource.Material;
            }
        }

        private MaterialColorSource FromColorSource(ColorSource source)
        {
            switch (source)
            {
                case ColorSource.Material:
                    return MaterialColorSource.Material;
                case ColorSource.Color1:
                    return MaterialColorSource.Color1;
                case ColorSource.Color2:
                    return MaterialColorSource.Color2;
                default:
                    return MaterialColorSource.Material;
            }
        }

        /// <summary>
        /// Fill modes other than these three are answered by the base class's value.
        /// </summary>
        public override FillStyle GetFillMode()
        {
            switch ((FillMode)this.GetDevice().GetRenderState(RenderState.FillMode))
            {
                case FillMode.Point:
                    return FillStyle.Point;
                case FillMode.Wireframe:
                    return FillStyle.Wireframe;
                case FillMode.Solid:
                    return FillStyle.Solid;
                default:
                    return base.GetFillMode();
            }
        }

        /// <summary>
        /// A style outside the three listed leaves the render state unchanged.
        /// </summary>
        public override void SetFillMode(FillStyle style)
        {
            switch (style)
            {
                case FillStyle.Point:
                    this.GetDevice().SetRenderState(RenderState.FillMode, FillMode.Point);
                    break;
                case FillStyle.Wireframe:
                    this.GetDevice().SetRenderState(RenderState.FillMode, FillMode.Wireframe);
                    break;
                case FillStyle.Solid:
                    this.GetDevice().SetRenderState(RenderState.FillMode, FillMode.Solid);
                    break;
            }
        }

        /// <summary>
        /// Only Gouraud is reported as such; Flat and any other shade mode are reported as Flat.
        /// </summary>
        public override ShadingMode GetShadeMode()
        {
            if (((ShadeMode)this.GetDevice().GetRenderState(RenderState.ShadeMode)) == ShadeMode.Gouraud)
            {
                return ShadingMode.Gouraud;
            }
            else
            {
                return ShadingMode.Flat;
            }
        }

        /// <summary>
        /// Any ShadingMode other than Gouraud sets flat shading.
        /// </summary>
        public override void SetShadeMode(ShadingMode mode)
        {
            switch (mode)
            {
                case ShadingMode.Gouraud:
                    this.GetDevice().SetRenderState(RenderState.ShadeMode, ShadeMode.Gouraud);
                    break;
                default:
                    this.GetDevice().SetRenderState(RenderState.ShadeMode, ShadeMode.Flat);
                    break;
            }
        }

        /// <summary>
        /// Turns the device's primitive clipping render state on or off; the clip-plane methods
        /// below work on separate states.
        /// </summary>
        public override bool IsClippingEnabled()
        {
            return this.GetDevice().GetRenderState(RenderState.Clipping) != 0;
        }

        public override void SetClippingEnabled(bool enabled)
        {
            this.GetDevice().SetRenderState(RenderState.Clipping, enabled);
        }

        /// <summary>
        /// Enables user clip plane index by OR-ing bit 1 &lt;&lt; index into ClipPlaneEnable and
        /// keeping the other bits. Indices 0 to 8 map to a bit, and any other index ORs 0 and
        /// changes nothing. Example: planes 0 and 2 enabled (5) and index 1 give 7.
        /// </summary>
        public override void SetOffsetX(int index)
        {
            uint enabledPlanes = (uint)this.GetDevice().GetRenderState(RenderState.ClipPlaneEnable);
            uint flag;
            switch (index)
            {
                case 0:
                    flag = 1;
                    break;
                case 1:
                    flag = 2;
                    break;
                case 2:
                    flag = 4;
                    break;
                case 3:
                    flag = 8;
                    break;
                case 4:
                    flag = 16;
                    break;
                case 5:
                    flag = 32;
                    break;
                case 6:
                    flag = 64;
                    break;
                case 7:
                    flag = 128;
                    break;
                case 8:
                    flag = 256;
                    break;
                default:
                    flag = 0;
                    break;
            }
            uint combined = enabledPlanes | flag;
            this.GetDevice().SetRenderState(RenderState.ClipPlaneEnable, (int)combined);
        }

        /// <summary>
        /// Disables clip plane index by AND-ing the mask with that bit's complement. Example: 7
        /// with index 1 is AND-ed with ~2 and leaves 5. For an index outside 0 to 8 the mask is 0,
        /// so the AND clears every plane.
        /// </summary>
        public override void SetOffsetY(int index)
        {
            uint enabledPlanes = (uint)this.GetDevice().GetRenderState(RenderState.ClipPlaneEnable);
            uint mask;
            switch (index)
            {
                case 0:
                    mask = ~1u;
                    break;
                case 1:
                    mask = ~2u;
                    break;
                case 2:
                    mask = ~4u;
                    break;
                case 3:
                    mask = ~8u;
                    break;
                case 4:
                    mask = ~16u;
                    break;
                case 5:
                    mask = ~32u;
                    break;
                case 6:
                    mask = ~64u;
                    break;
                case 7:
                    mask = ~128u;
                    break;
                case 8:
                    mask = ~256u;
                    break;
                default:
                    mask = 0;
                    break;
            }
            uint remaining = enabledPlanes & mask;
            this.GetDevice().SetRenderState(RenderState.ClipPlaneEnable, (int)remaining);
        }

        /// <summary>
        /// Stores clip plane index as the plane through point with the given normal. Its bit is
        /// turned on and off separately through SetOffsetX and SetOffsetY.
        /// </summary>
        public override void SetCamera(int index, Vector3 point, Vector3 normal)
        {
            this.GetDevice().SetClipPlane(index, new Plane(point, normal));
        }

        /// <summary>
        /// All three filter pairs read and write sampler stage 0 only. Stored values outside the
        /// listed ones read as None.
        /// </summary>
        public override TextureFilterMode GetMinFilter()
        {
            switch ((TextureFilter)this.GetDevice().GetSamplerState(0, SamplerState.MinFilter))
            {
                case TextureFilter.None:
                    return TextureFilterMode.None;
                case TextureFilter.Point:
                    return TextureFilterMode.Point;
                case TextureFilter.Linear:
                    return TextureFilterMode.Linear;
                case TextureFilter.Anisotropic:
                    return TextureFilterMode.Anisotropic;
                case TextureFilter.PyramidalQuad:
                    return TextureFilterMode.PyramidalQuad;
                case TextureFilter.GaussianQuad:
                    return TextureFilterMode.GaussianQuad;
                case TextureFilter.ConvolutionMono:
                    return TextureFilterMode.ConvolutionMono;
                default:
                    return TextureFilterMode.None;
            }
        }

        /// <summary>
        /// A mode not listed here leaves the minification filter unchanged.
        /// </summary>
        public override void SetMinFilter(TextureFilterMode mode)
        {
            switch (mode)
            {
                case TextureFilterMode.Anisotropic:
                    this.GetDevice().SetSamplerState(0, SamplerState.MinFilter, TextureFilter.Anisotropic);
                    break;
                case TextureFilterMode.ConvolutionMono:
                    this.GetDevice().SetSamplerState(0, SamplerState.MinFilter, TextureFilter.ConvolutionMono);
                    break;
                case TextureFilterMode.GaussianQuad:
                    this.GetDevice().SetSamplerState(0, SamplerState.MinFilter, TextureFilter.GaussianQuad);
                    break;
                case TextureFilterMode.Linear:
                    this.GetDevice().SetSamplerState(0, SamplerState.MinFilter, TextureFilter.Linear);
                    break;
                case TextureFilterMode.None:
                    this.GetDevice().SetSamplerState(0, SamplerState.MinFilter, TextureFilter.None);
                    break;
                case TextureFilterMode.Point:
                    this.GetDevice().SetSamplerState(0, SamplerState.MinFilter, TextureFilter.Point);
                    break;
                case TextureFilterMode.PyramidalQuad:
                    this.GetDevice().SetSamplerState(0, SamplerState.MinFilter, TextureFilter.PyramidalQuad);
                    break;
            }
        }

        public override TextureFilterMode GetMagFilter()
        {
            switch ((TextureFilter)this.GetDevice().GetSamplerState(0, SamplerState.MagFilter))
            {
                case TextureFilter.None:
                    return TextureFilterMode.None;
                case TextureFilter.Point:
                    return TextureFilterMode.Point;
                case TextureFilter.Linear:
                    return TextureFilterMode.Linear;
                case TextureFilter.Anisotropic:
                    return TextureFilterMode.Anisotropic;
                case TextureFilter.PyramidalQuad:
                    return TextureFilterMode.PyramidalQuad;
                case TextureFilter.GaussianQuad:
                    return TextureFilterMode.GaussianQuad;
                case TextureFilter.ConvolutionMono:
                    return TextureFilterMode.ConvolutionMono;
                default:
                    return TextureFilterMode.None;
            }
        }

        /// <summary>
        /// The magnification setter follows the same rule: a mode not listed leaves the sampler
        /// state unchanged.
        /// </summary>
        public override void SetMagFilter(TextureFilterMode mode)
        {
            switch (mode)
            {
                case TextureFilterMode.Anisotropic:
                    this.GetDevice().SetSamplerState(0, SamplerState.MagFilter, TextureFilter.Anisotropic);
                    break;
                case TextureFilterMode.ConvolutionMono:
                    this.GetDevice().SetSamplerState(0, SamplerState.MagFilter, TextureFilter.ConvolutionMono);
                    break;
                case TextureFilterMode.GaussianQuad:
                    this.GetDevice().SetSamplerState(0, SamplerState.MagFilter, TextureFilter.GaussianQuad);
                    break;
                case TextureFilterMode.Linear:
                    this.GetDevice().SetSamplerState(0, SamplerState.MagFilter, TextureFilter.Linear);
                    break;
                case TextureFilterMode.None:
                    this.GetDevice().SetSamplerState(0, SamplerState.MagFilter, TextureFilter.None);
                    break;
                case TextureFilterMode.Point:
                    this.GetDevice().SetSamplerState(0, SamplerState.MagFilter, TextureFilter.Point);
                    break;
                case TextureFilterMode.PyramidalQuad:
                    this.GetDevice().SetSamplerState(0, SamplerState.MagFilter, TextureFilter.PyramidalQuad);
                    break;
            }
        }

        public override TextureFilterMode GetMipFilter()
        {
            switch ((TextureFilter)this.GetDevice().GetSamplerState(0, SamplerState.MipFilter))
            {
                case TextureFilter.None:
                    return TextureFilterMode.None;
                case TextureFilter.Point:
                    return TextureFilterMode.Point;
                case TextureFilter.Linear:
                    return TextureFilterMode.Linear;
                case TextureFilter.Anisotropic:
                    return TextureFilterMode.Anisotropic;
                case TextureFilter.PyramidalQuad:
                    return TextureFilterMode.PyramidalQuad;
                case TextureFilter.GaussianQuad:
                    return TextureFilterMode.GaussianQuad;
                case TextureFilter.ConvolutionMono:
                    return TextureFilterMode.ConvolutionMono;
                default:
                    return TextureFilterMode.None;
            }
        }

        /// <summary>
        /// Mip filtering follows the same pattern. None turns mipmapping off for stage 0.
        /// </summary>
        public override void SetMipFilter(TextureFilterMode mode)
        {
            switch (mode)
            {
                case TextureFilterMode.Anisotropic:
                    this.GetDevice().SetSamplerState(0, SamplerState.MipFilter, TextureFilter.Anisotropic);
                    break;
                case TextureFilterMode.ConvolutionMono:
                    this.GetDevice().SetSamplerState(0, SamplerState.MipFilter, TextureFilter.ConvolutionMono);
                    break;
                case TextureFilterMode.GaussianQuad:
                    this.GetDevice().SetSamplerState(0, SamplerState.MipFilter, TextureFilter.GaussianQuad);
                    break;
                case TextureFilterMode.Linear:
                    this.GetDevice().SetSamplerState(0, SamplerState.MipFilter, TextureFilter.Linear);
                    break;
                case TextureFilterMode.None:
                    this.GetDevice().SetSamplerState(0, SamplerState.MipFilter, TextureFilter.None);
                    break;
                case TextureFilterMode.Point:
                    this.GetDevice().SetSamplerState(0, SamplerState.MipFilter, TextureFilter.Point);
                    break;
                case TextureFilterMode.PyramidalQuad:
                    this.GetDevice().SetSamplerState(0, SamplerState.MipFilter, TextureFilter.PyramidalQuad);
                    break;
            }
        }

        /// <summary>
        /// Copies the device's view transform onto the top of the stack, so later transforms build
        /// on it until ApplyViewMatrix writes it back.
        /// </summary>
        public override void LoadViewMatrix()
        {
            matrixStack.LoadMatrix(this.GetDevice().GetTransform(TransformState.View));
        }

        public override void LoadWorldMatrix()
        {
            matrixStack.LoadMatrix(this.GetDevice().GetTransform(TransformState.World));
        }

        public override void LoadProjectionMatrix()
        {
            matrixStack.LoadMatrix(this.GetDevice().GetTransform(TransformState.Projection));
        }

        /// <summary>
        /// Resets only the top of the stack. Entries saved by PushMatrix stay as they are.
        /// </summary>
        public override void LoadIdentity()
        {
            matrixStack.LoadIdentity();
        }

        /// <summary>
        /// Push duplicates the top and Pop restores the one below, so a transform made between the
        /// two leaves the saved matrix as it was.
        /// </summary>
        public override void PushMatrix()
        {
            matrixStack.Push();
        }

        public override void PopMatrix()
        {
            matrixStack.Pop();
        }

        /// <summary>
        /// Translate multiplies the translation on one side of the top matrix and TranslateLocal on
        /// the other, so the Local variant moves within the frame that the current matrix defines.
        /// Doubles are narrowed to float.
        /// </summary>
        public override void Translate(double x, double y, double z)
        {
            matrixStack.Translate((float)x, (float)y, (float)z);
        }

        public override void Translate(Point3D offset)
        {
            matrixStack.Translate((float)offset.X, (float)offset.Y, (float)offset.Z);
        }

        public override void TranslateLocal(double x, double y, double z)
        {
            matrixStack.TranslateLocal((float)x, (float)y, (float)z);
        }

        public override void TranslateLocal(Point3D offset)
        {
            matrixStack.TranslateLocal((float)offset.X, (float)offset.Y, (float)offset.Z);
        }

        public override void Scale(double x, double y, double z)
        {
            matrixStack.Scale((float)x, (float)y, (float)z);
        }

        public override void ScaleLocal(double x, double y, double z)
        {
            matrixStack.ScaleLocal((float)x, (float)y, (float)z);
        }

        /// <summary>
        /// The axis is built from the three components, and the angle is passed to the stack in
        /// radians.
        /// </summary>
        public override void RotateAxisLocal(double x, double y, double z, double angle)
        {
            matrixStack.RotateAxisLocal(new Vector3((float)x, (float)y, (float)z), (float)angle);
        }

        public override void RotateAxis(Point3D axis, double angle)
        {
            matrixStack.RotateAxis(new Vector3((float)axis.X, (float)axis.Y, (float)axis.Z), (float)angle);
        }

        /// <summary>
        /// Does the same as Translate.
        /// </summary>
        public override void Offset(double x, double y, double z)
        {
            matrixStack.Translate((float)x, (float)y, (float)z);
        }

        public override void RotateAxis(double x, double y, double z, double angle)
        {
            matrixStack.RotateAxis(new Vector3((float)x, (float)y, (float)z), (float)angle);
        }

        public override void RotateAxisLocal(Point3D axis, double angle)
        {
            matrixStack.RotateAxisLocal(new Vector3((float)axis.X, (float)axis.Y, (float)axis.Z), (float)angle);
        }

        /// <summary>
        /// Does the same as TranslateLocal.
        /// </summary>
        public override void OffsetLocal(double x, double y, double z)
        {
            matrixStack.TranslateLocal((float)x, (float)y, (float)z);
        }

        /// <summary>
        /// The Local variant below multiplies from the opposite side, in the same way as the
        /// Translate pair.
        /// </summary>
        public override void MultiplyMatrix(Matrix matrix)
        {
            matrixStack.MultiplyMatrix(matrix);
        }

        /// <summary>
        /// Replaces the top of the stack with a left-handed view matrix; ApplyViewMatrix is still
        /// needed before the device uses it.
        /// </summary>
        public override void LookAt(Vector3 eye, Vector3 target, Vector3 up)
        {
            matrixStack.LoadMatrix(Matrix.LookAtLH(eye, target, up));
        }

        public override void MultiplyMatrixLocal(Matrix matrix)
        {
            matrixStack.MultiplyMatrixLocal(matrix);
        }

        /// <summary>
        /// Writes the current top matrix to the device without popping it, so the stack keeps it
        /// for further changes.
        /// </summary>
        public override void ApplyViewMatrix()
        {
            this.GetDevice().SetTransform(TransformState.View, matrixStack.Top);
        }

        public override void ApplyWorldMatrix()
        {
            this.GetDevice().SetTransform(TransformState.World, matrixStack.Top);
        }

        public override void ApplyProjectionMatrix()
        {
            this.GetDevice().SetTransform(TransformState.Projection, matrixStack.Top);
        }

        /// <summary>
        /// Returns the stack top, not the device's projection; GetProjectionMatrix below reads the
        /// device.
        /// </summary>
        public override Matrix GetProjection()
        {
            return matrixStack.Top;
        }

        /// <summary>
        /// These projection setters write straight to the device and bypass the stack. All of them
        /// are left-handed, and here the ints are widened to float.
        /// </summary>
        public override void SetOrthographic(int width, int height, int nearPlane, int farPlane)
        {
            this.GetDevice().SetTransform(TransformState.Projection, Matrix.OrthoLH(width, height, nearPlane, farPlane));
        }

        public override void SetPerspectiveFov(float fieldOfView, float aspectRatio, float nearPlane, float farPlane)
        {
            this.GetDevice().SetTransform(TransformState.Projection, Matrix.PerspectiveFovLH(fieldOfView, aspectRatio, nearPlane, farPlane));
        }

        public override void SetPerspective(float width, float height, float nearPlane, float farPlane)
        {
            this.GetDevice().SetTransform(TransformState.Projection, Matrix.PerspectiveLH(width, height, nearPlane, farPlane));
        }

        public override void SetPerspectiveOffCenter(float left, float right, float bottom, float top, float nearPlane, float farPlane)
        {
            this.GetDevice().SetTransform(TransformState.Projection, Matrix.PerspectiveOffCenterLH(left, right, bottom, top, nearPlane, farPlane));
        }

        /// <summary>
        /// Returns the device's world transform, as LoadWorldMatrix does, without touching the
        /// stack.
        /// </summary>
        public override Matrix GetDefaultMatrix()
        {
            return this.GetDevice().GetTransform(TransformState.World);
        }

        public override Matrix GetViewMatrix()
        {
            return this.GetDevice().GetTransform(TransformState.View);
        }

        public override Matrix GetProjectionMatrix()
        {
            return this.GetDevice().GetTransform(TransformState.Projection);
        }

        /// <summary>
        /// Each factory passes this device to the new object. Only CreateDeviceTexture also
        /// registers its buffer in Glyphs.
        /// </summary>
        public override VertexBufferManager CreateRenderTarget()
        {
            return new VertexBufferManager2(this);
        }

        public override BufferManager CreateDeviceTexture()
        {
            BufferManager buffer = new IndexBufferManager(this);
            Glyphs.Add(buffer);
            return buffer;
        }

        public override TextRunRenderer CreateEntry(System.Drawing.Font font)
        {
            return new TextRunRenderer(this, font);
        }

        public override TextLayer CreateGlyphCache(System.Drawing.Font font)
        {
            return new TextOverlay(this, font);
        }

        /// <summary>
        /// The texture is loaded from path before it is returned.
        /// </summary>
        public override ImageAsset CreateMetricsSource(string path)
        {
            TextureAsset asset = new TextureAsset(this);
            asset.Load(path);
            return asset;
        }

        public override void SetMaterial(SlimDX.Direct3D9.Material material)
        {
            this.GetDevice().Material = material;
        }

        /// <summary>
        /// Stores the light at index. A Direct3D 9 light affects rendering only after EnableLight
        /// turns it on.
        /// </summary>
        public override void SetLight(int index, SlimDX.Direct3D9.Light light)
        {
            this.GetDevice().SetLight(index, light);
        }

        public override void EnableLight(int index)
        {
            this.GetDevice().EnableLight(index, true);
        }

        public override void DisableLight(int index)
        {
            this.GetDevice().EnableLight(index, false);
        }

        /// <summary>
        /// Line drawing for this device uses a D3dLineRenderer built on it.
        /// </summary>
        protected override LineRenderer CreateSurfaceCore()
        {
            return new D3dLineRenderer(this);
        }
    }
}
