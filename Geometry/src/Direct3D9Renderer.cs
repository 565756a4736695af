/*
 * Drives a Direct3D 9 device that draws into a WPF surface, and maps the base renderer's state,
 * matrix and factory calls onto that device. PrepareSurface creates the Direct3D object, trying
 * the Ex flavour first and the plain one as fallback, then checks formats and picks vertex
 * processing. CreateOverlay builds a device on a hidden window, hands its back buffer to Surface
 * and hooks OnDeviceEvent to the WPF render loop. Each frame that handler recreates missing
 * objects, applies resizes through Reset and draws via OnRendering; a lost device is rebuilt
 * through PrepareSurface and CreateOverlay. The useEx flag decides which of each pair of fields
 * the Direct3D and Device properties return.
 */
using System;
using System.Windows.Interop;
using System.Windows.Media.Media3D;
using System.Windows;
using System.Windows.Media;

using SlimDX.Direct3D9;
using SlimDX;

using D3DBlend = SlimDX.Direct3D9.Blend;
using D3DFillMode = SlimDX.Direct3D9.FillMode;
using D3DShadeMode = SlimDX.Direct3D9.ShadeMode;

namespace Geometry
{
    /// <summary>
    /// Builds its device on demand: PrepareSurface must reach RenderStatus.Ready before
    /// CreateOverlay will create anything, and every render-state, matrix and light member below
    /// goes through Device, so those members need a live device.
    /// </summary>
    public class Direct3D9Renderer : SceneRenderer
    {
        /// <summary>
        /// Static, so the adapter list is logged once per process no matter how many renderers are
        /// created or how often PrepareSurface runs.
        /// </summary>
        private static bool adaptersLogged = false;
        #region Свойства
        /// <summary>
        /// Only one of direct3D and direct3DEx is in use at a time; useEx selects which one, and
        /// PostStart disposes whichever exists.
        /// </summary>
        private Direct3D direct3D = null;
        private Direct3DEx direct3DEx = null;

        /// <summary>
        /// Same pairing as the Direct3D objects: device is created on the plain path and deviceEx
        /// on the Ex path, chosen by useEx in CreateOverlay.
        /// </summary>
        private Device device = null;
        private DeviceEx deviceEx = null;

        /// <summary>
        /// The device's first back buffer as last handed to Surface; it is replaced on every drawn
        /// frame and released before a Reset or teardown.
        /// </summary>
        private Surface backBuffer = null;

        /// <summary>
        /// Set in PrepareSurface once Direct3DEx construction succeeds; when it fails the field is
        /// set back to false.
        /// </summary>
        private bool useEx = false;

        /// <summary>
        /// Kept after device creation so OnDeviceEvent can compare its back buffer size with the
        /// current Width and Height and pass it to Device.Reset.
        /// </summary>
        private PresentParameters presentParameters = null;
        /// <summary>
        /// Created in CreateOverlay and disposed in ReleaseResources, so the matrix members below
        /// only work while a device exists.
        /// </summary>
        private MatrixStack matrixStack = null;
        /// <summary>
        /// Default on the Ex path and Managed on the plain path, as chosen in PrepareSurface; read
        /// through Quality.
        /// </summary>
        private Pool pool;

        private Format adapterFormat = Format.X8R8G8B8;
        private Format backBufferFormat = Format.A8R8G8B8;
        private Format depthFormat = Format.D16;
        /// <summary>
        /// The hardware or software vertex processing flag is OR'd into this value by
        /// PrepareSurface based on device caps.
        /// </summary>
        private CreateFlags createFlags = CreateFlags.Multithreaded | CreateFlags.FpuPreserve;
        #endregion

        [System.Runtime.InteropServices.DllImport("user32")]
        private static extern int GetSystemMetrics(int index);

        /// <summary>
        /// Hides the base Quality, which holds a RenderStatus; code inside the class reaches that
        /// status through base.Quality, while callers of this type get the pool chosen in
        /// PrepareSurface.
        /// </summary>
        public new Pool Quality
        {
            get { return pool; }
        }

        /// <summary>
        /// Returns the Ex object when useEx is set, otherwise the plain one; Direct3DEx derives
        /// from Direct3D, so callers handle a single type. It is null after PostStart or a failed
        /// PrepareSurface.
        /// </summary>
        private Direct3D Direct3D
        {
            get
            {
                if (useEx)
                {
                    return direct3DEx;
                }
                return direct3D;
            }
        }

        /// <summary>
        /// Same selection as Direct3D; DeviceEx derives from Device, so callers need not know which
        /// path is active. Null before CreateOverlay and after ReleaseResources.
        /// </summary>
        public Device Device
        {
            get
            {
                if (useEx)
                {
                    return deviceEx;
                }
                return device;
            }
        }

        public Direct3D9Renderer()
        {
        }

        /// <summary>
        /// Starts from Failed and tears down any previous device and Direct3D object, so every
        /// early return below leaves the renderer in a non-Ready state with nothing allocated.
        /// </summary>
        public override void PrepareSurface()
        {
            base.Quality = RenderStatus.Failed;
            ReleaseResources();
            PostStart();

            // 4096 is the Win32 SM_REMOTESESSION metric, which is nonzero inside a Remote Desktop
            // session; Direct3D is not set up there and the status reports the remote session
            // instead.
            if (GetSystemMetrics(4096) != 0)
            {
                base.Quality = RenderStatus.RemoteSession;
                return;
            }

            // Direct3DEx is tried first; if it cannot be created, the catch below falls back to
            // plain Direct3D 9.
            try
            {
                direct3DEx = new Direct3DEx();
                useEx = true;
                // Direct3D 9Ex devices do not accept the managed pool, so resources on this path
                // go in the default pool.
                pool = Pool.Default;
            }
            catch
            {
                #region Использую Direct3D9 вместо Direct3DEx
                try
                {
                    direct3D = new Direct3D();

                    useEx = false;

                    // The plain device uses the managed pool, whose resources the runtime restores
                    // itself after a device reset.
                    pool = Pool.Managed;
                }
                catch (Direct3DX9NotFoundException)
                {
                    base.Quality = RenderStatus.DirectXNotFound;
                    return;
                }
                catch
                {
                    base.Quality = RenderStatus.Failed;
                    return;
                }

                // Only reached on the fallback path; the Ex path skips the base preparation.
                base.PrepareSurface();
                #endregion
            }

            #region Проверка Result.Code
            // Both checks test adapter 0 with a hardware device, the X8R8G8B8 display format and
            // the A8R8G8B8 back buffer, first for the device type and then for a D16 depth buffer;
            // a failure disposes the Direct3D object and leaves the status at Failed.
            Result code;
            if (!Direct3D.CheckDeviceType(0, DeviceType.Hardware, adapterFormat, backBufferFormat, true, out code))
            {
                PostStart();
                return;
            }
            if (!Direct3D.CheckDepthStencilMatch(0, DeviceType.Hardware, adapterFormat, backBufferFormat, depthFormat, out code))
            {
                PostStart();
                return;
            }
            #endregion

            // Hardware transform and lighting in the caps selects hardware vertex processing;
            // without it the device falls back to software vertex processing.
            Capabilities caps = Direct3D.GetDeviceCaps(0, DeviceType.Hardware);
            if ((caps.DeviceCaps & DeviceCaps.HWTransformAndLight) == DeviceCaps.HWTransformAndLight)
            {
                createFlags |= CreateFlags.HardwareVertexProcessing;
            }
            else
            {
                createFlags |= CreateFlags.SoftwareVertexProcessing;
            }

            base.Quality = RenderStatus.Ready;

            // Runs only on the first successful preparation in the process: writes each adapter's
            // description and driver version to the log, then sets IsPaused from the WPF rendering
            // tier.
            if (adaptersLogged == false)
            {
                adaptersLogged = true;
                foreach (AdapterInformation adapter in Direct3D.Adapters)
                {
                    FileLogger.Write(new object[] { StringDecoder.DecodeText(1401823159) + adapter.Details.Description });
                    FileLogger.Write(new object[] { StringDecoder.DecodeText(1401823112) + adapter.Details.DriverVersion.ToString() });
                }

                // The high word of RenderCapability.Tier is the WPF rendering tier; tier 2 or
                // higher sets IsPaused to true, anything lower sets it to false.
                if ((RenderCapability.Tier >> 16) >= 2)
                {
                    FileLogger.Write(new object[] { StringDecoder.DecodeString2(417595747) });
                    IsPaused = true;
                }
                else
                {
                    FileLogger.Write(new object[] { StringDecoder.DecodeString4(978986568) });
                    IsPaused = false;
                }
            }
        }
        /// <summary>
        /// Does nothing unless PrepareSurface ended Ready, and releases any earlier device first,
        /// so it can be called again after a front-buffer change or a device loss.
        /// </summary>
        public override void CreateOverlay()
        {
            if (base.Quality != RenderStatus.Ready)
            {
                return;
            }

            this.ReleaseResources();

            matrixStack = new MatrixStack();

            // A hidden window sized to the surface's pixel size; it exists only to supply the
            // window handle the device is created against.
            HwndSource новыйИсточник = new HwndSource(
                0,
                0,
                0,
                0,
                0,
                Surface.PixelWidth,
                Surface.PixelHeight,
                "PririTra.D3dImageControl",
                IntPtr.Zero);

            // Windowed with a copy swap effect and an automatic D16 depth buffer. A negative Width
            // or Height is clamped to 1, so Width = -5 gives a 1-pixel-wide back buffer; zero is
            // passed through as it is.
            presentParameters = new PresentParameters();
            presentParameters.SwapEffect = SwapEffect.Copy;
            presentParameters.DeviceWindowHandle = новыйИсточник.Handle;
            presentParameters.Windowed = true;
            presentParameters.BackBufferWidth = Width < 0 ? 1 : Width;
            presentParameters.BackBufferHeight = Height < 0 ? 1 : Height;
            presentParameters.BackBufferFormat = backBufferFormat;
            presentParameters.AutoDepthStencilFormat = depthFormat;

            // The device type matches useEx, so the Ex device is created from the Direct3DEx
            // object and the plain device from the plain one.
            try
            {
                if (useEx)
                {
                    deviceEx = new DeviceEx((Direct3DEx)Direct3D, 0, DeviceType.Hardware, новыйИсточник.Handle, createFlags, presentParameters);
                }
                else
                {
                    device = new Device(Direct3D, 0, DeviceType.Hardware, новыйИсточник.Handle, createFlags, presentParameters);
                }
            }
            catch (Direct3D9Exception)
            {
                // On failure the hidden window is disposed and the Direct3D object dropped while
                // the status stays Ready, so the next OnDeviceEvent sees Direct3D as null and runs
                // PrepareSurface again.
                новыйИсточник.Dispose();
                PostStart();
                return;
            }

            base.CreateOverlay();

            OnRendered(EventArgs.Empty);
            OnClosing(EventArgs.Empty);

            //Обработчик рендеринга
            System.Windows.Media.CompositionTarget.Rendering -= OnDeviceEvent;
            Surface.IsFrontBufferAvailableChanged -= OnFrontBufferAvailableChanged;

            System.Windows.Media.CompositionTarget.Rendering += OnDeviceEvent;
            Surface.IsFrontBufferAvailableChanged += OnFrontBufferAvailableChanged;

            // Surface must be locked around SetBackBuffer; this hands it the device's first back
            // buffer by its native pointer.
            Surface.Lock();
            backBuffer = Device.GetBackBuffer(0, 0);
            Surface.SetBackBuffer(D3DResourceType.IDirect3DSurface9, backBuffer.ComPointer);
            Surface.Unlock();
        }
        public override void StartRendering()
        {
            base.StartRendering();
        }
        /// <summary>
        /// Disposes the matrix stack and whichever device exists, raising OnFrameStarted after each
        /// device disposal, then detaches and frees the back buffer before the base cleanup. The
        /// Direct3D object stays alive; PostStart disposes that.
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
                if (device.Disposed == false)
                {
                    device.Dispose();
                    device = null;
                    OnFrameStarted(EventArgs.Empty);
                }
            }

            if (deviceEx != null)
            {
                if (deviceEx.Disposed == false)
                {
                    deviceEx.Dispose();
                    deviceEx = null;
                    OnFrameStarted(EventArgs.Empty);
                }
            }
            // Clears Surface's back buffer pointer so it no longer refers to the device that was
            // just disposed.
            Surface.Lock();
            Surface.SetBackBuffer(D3DResourceType.IDirect3DSurface9, System.IntPtr.Zero);
            Surface.Unlock();

            ReleaseBackBuffer();
            base.ReleaseResources();
        }
        /// <summary>
        /// Disposes both Direct3D objects if present; once this has run, OnDeviceEvent sees
        /// Direct3D as null and calls PrepareSurface again.
        /// </summary>
        public override void PostStart()
        {
            if (direct3D != null)
            {
                if (direct3D.Disposed == false)
                {
                    direct3D.Dispose();
                    direct3D = null;
                }
            }
            if (direct3DEx != null)
            {
                if (direct3DEx.Disposed == false)
                {
                    direct3DEx.Dispose();
                    direct3DEx = null;
                }
            }

            base.PostStart();
        }

        /// <summary>
        /// Disposes the cached back buffer and detaches it from Surface; it does nothing when there
        /// is no back buffer or it is already disposed.
        /// </summary>
        private void ReleaseBackBuffer()
        {
            if (backBuffer != null)
            {
                if (backBuffer.Disposed == false)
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
        /// When the front buffer comes back, the whole device and back buffer are rebuilt through
        /// CreateOverlay, which also subscribes OnDeviceEvent again; while it is gone, per-frame
        /// drawing is stopped.
        /// </summary>
        private void OnFrontBufferAvailableChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            #region исключения
            try
            {
                if (Surface.IsFrontBufferAvailable)
                {
                    CreateOverlay();
                }
                else
                {
                    System.Windows.Media.CompositionTarget.Rendering -= OnDeviceEvent;
                }
            }
            catch (Exception)
            {
                throw;
            }
            #endregion
        }
        /// <summary>
        /// Runs once per WPF frame through CompositionTarget.Rendering. Any Direct3D9Exception, a
        /// failed resize or a matching OnRendering error sets deviceLost, and the block at the end
        /// rebuilds everything from PrepareSurface. Other exceptions are logged and rethrown.
        /// </summary>
        protected override void OnDeviceEvent(object sender, System.EventArgs e)
        {
            // Nothing is drawn while IsReady is true or while the status is anything other than
            // Ready.
            if (IsReady) return;
            #region собсна рендер
            if (base.Quality != RenderStatus.Ready) return;

            bool deviceLost = false;

            try
            {
                // Recreates the Direct3D object and device lazily when earlier teardown or failed
                // creation left them null; a frame is rendered right after a fresh device is made.
                if (Direct3D == null)
                {
                    this.PrepareSurface();
                }

                if (Device == null)
                {
                    this.CreateOverlay();
                    this.RenderFrame();
                }

                if (Device == null) return;

                // IsDirty is cleared first so a failing resize is not retried every frame; the
                // failure is handled as a lost device instead.
                if (IsDirty)
                {
                    IsDirty = false;
                    try
                    {
                        // Only a size change needs Device.Reset; the back buffer reference must be
                        // released first because the runtime refuses to reset while default-pool
                        // surfaces are still referenced. Example: presentParameters holds 800x600
                        // and the control is now 1024x600, so the buffer is released, OnFrameEnded
                        // fires and the device is reset at 1024x600.
                        if (presentParameters.BackBufferWidth != Width || presentParameters.BackBufferHeight != Height)
                        {
                            presentParameters.BackBufferWidth = Width;
                            presentParameters.BackBufferHeight = Height;
                            this.ReleaseBackBuffer();
                            this.OnFrameEnded(EventArgs.Empty);
                            Device.Reset(presentParameters);
                        }
                        this.OnClosing(EventArgs.Empty);
                        this.RenderFrame();
                    }
                    catch
                    {
                        deviceLost = true;
                    }
                }

                if (this.TryAcquireDevice() && !deviceLost)
                {
                    // Surface stays locked for the whole frame and is always unlocked in the
                    // finally below, even when drawing throws.
                    Surface.Lock();
                    try
                    {
                    if (Surface.IsFrontBufferAvailable)
                    {
                        // A failing cooperative-level test sets the status to Failed and throws a
                        // Direct3D9Exception; the outer catch turns that into deviceLost.
                        Result result = Device.TestCooperativeLevel();
                        if (result.IsFailure)
                        {
                            base.Quality = RenderStatus.Failed;
                            throw new Direct3D9Exception(StringDecoder.ResolveCachedString(1265196611));
                        }
                        // Clears colour and depth (depth to 1.0) using the WPF BackgroundColor
                        // converted channel by channel to a System.Drawing colour.
                        Device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, new Color4(System.Drawing.Color.FromArgb(BackgroundColor.A, BackgroundColor.R, BackgroundColor.G, BackgroundColor.B)), 1.0f, 0);
                        Device.BeginScene();
                        try
                        {
                            this.OnRendering(EventArgs.Empty);
                        }
                        catch (Direct3D9Exception ex)
                        {
                            // A Direct3D9Exception from OnRendering whose message contains the
                            // decoded text is treated as a lost device; any other
                            // Direct3D9Exception is rethrown to the outer handler.
                            if (ex.Message.Contains(StringDecoder.DecodeString3(1596659664)))
                            {
                                deviceLost = true;
                            }
                            else
                            {
                                throw;
                            }
                        }
                        catch (Exception exc)
                        {
                            FileLogger.Write(new object[] { exc.Message });
                            throw;
                        }
                        finally
                        {
                            // EndScene runs even when OnRendering throws, so BeginScene and
                            // EndScene stay paired.
                            Device.TestCooperativeLevel();
                            Device.EndScene();
                        }
                    }
                    // Runs whether or not the front buffer is available: refetches the back
                    // buffer, hands it to Surface and marks the full pixel area dirty so WPF
                    // presents the new frame.
                    backBuffer = Device.GetBackBuffer(0, 0);
                    Surface.SetBackBuffer(D3DResourceType.IDirect3DSurface9, backBuffer.ComPointer);
                    Surface.AddDirtyRect(new Int32Rect(0, 0, Surface.PixelWidth, Surface.PixelHeight));
                    }
                    finally
                    {
                        Surface.Unlock();
                    }
                }
            }
            catch (Direct3D9Exception exception)
            {
                FileLogger.Write(new object[] { exception });
                deviceLost = true;
            }
            catch (Exception exception)
            {
                FileLogger.Write(new object[] { exception });
                throw;
            }
            //Восстановление девайса при его потере
            if (deviceLost)
            {
                // Recovery rebuilds the Direct3D object and device. If PrepareSurface did not
                // reach Ready, everything is released and the status is forced to Ready so the
                // next frame retries through the Direct3D-null path.
                try
                {
                    this.PrepareSurface();
                    this.CreateOverlay();
                    if (base.Quality == RenderStatus.Ready)
                    {
                        this.RenderFrame();
                    }
                    else
                    {
                        this.ReleaseResources();
                        this.PostStart();
                        base.Quality = RenderStatus.Ready;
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
            #endregion
            base.OnDeviceEvent(sender, e);
        }
        #region Опции рендеринга

        public override int MinFilter { get { return 1; } }
        public override int MagFilter { get { return 2; } }
        public override int MipFilter { get { return 3; } }
        public override int AddressU { get { return 4; } }
        public override int AddressV { get { return 5; } }
        public override int AddressW { get { return 6; } }
        public override int SourceBlend { get { return 8; } }
        public override int DestBlend { get { return 512; } }

        /// <summary>
        /// Reads and writes the device's Lighting render state as a boolean.
        /// </summary>
        public override bool ZEnable
        {
            get { return (Device.GetRenderState(RenderState.Lighting) != 0); }
            set { Device.SetRenderState(RenderState.Lighting, value); }
        }
        /// <summary>
        /// Reads and writes the device's ZEnable render state as a boolean.
        /// </summary>
        public override bool ZWrite
        {
            get { return (Device.GetRenderState(RenderState.ZEnable) != 0); }
            set { Device.SetRenderState(RenderState.ZEnable, value); }
        }

        /// <summary>
        /// Maps between the device's Cull values and CullMode; any device value other than
        /// clockwise or counterclockwise reads back as None, and any other CullMode writes
        /// Cull.None.
        /// </summary>
        public override CullMode CullMode
        {
            get
            {
                Cull cull = (Cull)Device.GetRenderState(RenderState.CullMode);
                switch (cull)
                {
                    case Cull.Clockwise: return CullMode.Clockwise;
                    case Cull.Counterclockwise: return CullMode.CounterClockwise;
                }
                return CullMode.None;
            }
            set
            {
                switch (value)
                {
                    case CullMode.Clockwise: Device.SetRenderState(RenderState.CullMode, Cull.Clockwise); break;
                    case CullMode.CounterClockwise: Device.SetRenderState(RenderState.CullMode, Cull.Counterclockwise); break;
                    default: Device.SetRenderState(RenderState.CullMode, Cull.None); break;
                }
            }
        }
        /// <summary>
        /// The base colour keeps the WPF value, while the device gets it as the ambient render
        /// state: the scRGB channels (ScA, ScR, ScG, ScB) become a Color4 and are packed to a
        /// single ARGB int.
        /// </summary>
        public override Color Color
        {
            get { return base.Color; }
            set
            {
                base.Color = value;
                Device.SetRenderState(RenderState.Ambient, (new Color4(value.ScA, value.ScR, value.ScG, value.ScB)).ToArgb());
            }
        }

        /// <summary>
        /// Reads and writes the device's DitherEnable render state.
        /// </summary>
        public override bool Lighting
        {
            get { return (Device.GetRenderState(RenderState.DitherEnable) != 0); }
            set { Device.SetRenderState(RenderState.DitherEnable, value); }
        }
        /// <summary>
        /// Reads and writes the device's NormalizeNormals render state.
        /// </summary>
        public override bool Fog
        {
            get { return (Device.GetRenderState(RenderState.NormalizeNormals) != 0); }
            set { Device.SetRenderState(RenderState.NormalizeNormals, value); }
        }
        /// <summary>
        /// Reads and writes the device's AlphaBlendEnable render state.
        /// </summary>
        public override bool Specular
        {
            get { return (Device.GetRenderState(RenderState.AlphaBlendEnable) != 0); }
            set { Device.SetRenderState(RenderState.AlphaBlendEnable, value); }
        }

        /// <summary>
        /// FillMode, ShadeMode, AlphaOp and ColorOp read and write the source colour, destination
        /// colour, source alpha and destination alpha blend factors, converted through ToBlend and
        /// FromBlend.
        /// </summary>
        public override CullMode2 FillMode
        {
            get { return FromBlend((D3DBlend)Device.GetRenderState(RenderState.SourceBlend)); }
            set { Device.SetRenderState(RenderState.SourceBlend, (int)ToBlend(value)); }
        }
        public override CullMode2 ShadeMode
        {
            get { return FromBlend((D3DBlend)Device.GetRenderState(RenderState.DestinationBlend)); }
            set { Device.SetRenderState(RenderState.DestinationBlend, (int)ToBlend(value)); }
        }
        public override CullMode2 AlphaOp
        {
            get { return FromBlend((D3DBlend)Device.GetRenderState(RenderState.SourceBlendAlpha)); }
            set { Device.SetRenderState(RenderState.SourceBlendAlpha, (int)ToBlend(value)); }
        }
        public override CullMode2 ColorOp
        {
            get { return FromBlend((D3DBlend)Device.GetRenderState(RenderState.DestinationBlendAlpha)); }
            set { Device.SetRenderState(RenderState.DestinationBlendAlpha, (int)ToBlend(value)); }
        }

        /// <summary>
        /// Maps each CullMode2 member to the Direct3D blend of the same name; any value not listed
        /// becomes Zero.
        /// </summary>
        private D3DBlend ToBlend(CullMode2 value)
        {
            switch (value)
            {
                case CullMode2.BlendFactor: return D3DBlend.BlendFactor;
                case CullMode2.BothInverseSourceAlpha: return D3DBlend.BothInverseSourceAlpha;
                case CullMode2.DestinationAlpha: return D3DBlend.DestinationAlpha;
                case CullMode2.DestinationColor: return D3DBlend.DestinationColor;
                case CullMode2.InverseBlendFactor: return D3DBlend.InverseBlendFactor;
                case CullMode2.InverseDestinationAlpha: return D3DBlend.InverseDestinationAlpha;
                case CullMode2.InverseDestinationColor: return D3DBlend.InverseDestinationColor;
                case CullMode2.InverseSourceAlpha: return D3DBlend.InverseSourceAlpha;
                case CullMode2.InverseSourceColor: return D3DBlend.InverseSourceColor;
                case CullMode2.InverseSourceColor2: return D3DBlend.InverseSourceColor2;
                case CullMode2.SourceAlpha: return D3DBlend.SourceAlpha;
                case CullMode2.SourceAlphaSaturated: return D3DBlend.SourceAlphaSaturated;
                case CullMode2.SourceColor: return D3DBlend.SourceColor;
                case CullMode2.SourceColor2: return D3DBlend.SourceColor2;
                case CullMode2.Zero: return D3DBlend.Zero;
            }
            return D3DBlend.Zero;
        }
        /// <summary>
        /// Reverse of ToBlend; any device blend value not listed reads back as CullMode2.Zero.
        /// </summary>
        private CullMode2 FromBlend(D3DBlend value)
        {
            switch (value)
            {
                case D3DBlend.Zero: return CullMode2.Zero;
                case D3DBlend.SourceColor: return CullMode2.SourceColor;
                case D3DBlend.InverseSourceColor: return CullMode2.InverseSourceColor;
                case D3DBlend.SourceAlpha: return CullMode2.SourceAlpha;
                case D3DBlend.InverseSourceAlpha: return CullMode2.InverseSourceAlpha;
                case D3DBlend.DestinationAlpha: return CullMode2.DestinationAlpha;
                case D3DBlend.InverseDestinationAlpha: return CullMode2.InverseDestinationAlpha;
                case D3DBlend.DestinationColor: return CullMode2.DestinationColor;
                case D3DBlend.InverseDestinationColor: return CullMode2.InverseDestinationColor;
                case D3DBlend.SourceAlphaSaturated: return CullMode2.SourceAlphaSaturated;
                case D3DBlend.BothInverseSourceAlpha: return CullMode2.BothInverseSourceAlpha;
                case D3DBlend.BlendFactor: return CullMode2.BlendFactor;
                case D3DBlend.InverseBlendFactor: return CullMode2.InverseBlendFactor;
                case D3DBlend.SourceColor2: return CullMode2.SourceColor2;
                case D3DBlend.InverseSourceColor2: return CullMode2.InverseSourceColor2;
            }
            return CullMode2.Zero;
        }

        /// <summary>
        /// Reads and writes the device's DiffuseMaterialSource render state: Diffuse maps to vertex
        /// colour 1, Specular to vertex colour 2, and Material to the material colour.
        /// </summary>
        public override MaterialColorSource Ambient
        {
            get { return FromColorSource((ColorSource)Device.GetRenderState(RenderState.DiffuseMaterialSource)); }
            set { Device.SetRenderState(RenderState.DiffuseMaterialSource, (int)ToColorSource(value)); }
        }

        /// <summary>
        /// Any value other than the three listed falls back to the material colour source.
        /// </summary>
        private ColorSource ToColorSource(MaterialColorSource value)
        {
            switch (value)
            {
                case MaterialColorSource.Diffuse: return ColorSource.Color1;
                case MaterialColorSource.Specular: return ColorSource.Color2;
                case MaterialColorSource.Material: return ColorSource.Material;
            }
            return ColorSource.Material;
        }
        private MaterialColorSource FromColorSource(ColorSource value)
        {
            switch (value)
            {
                case ColorSource.Material: return MaterialColorSource.Material;
                case ColorSource.Color1: return MaterialColorSource.Diffuse;
                case ColorSource.Color2: return MaterialColorSource.Specular;
            }
            return MaterialColorSource.Material;
        }

        /// <summary>
        /// Reads and writes the device's FillMode render state; an unknown device value falls back
        /// to the base MaterialSource, and an unlisted FillStyle leaves the state unchanged.
        /// </summary>
        public override FillStyle MaterialSource
        {
            get
            {
                switch ((D3DFillMode)Device.GetRenderState(RenderState.FillMode))
                {
                    case D3DFillMode.Point: return FillStyle.Point;
                    case D3DFillMode.Wireframe: return FillStyle.Wire;
                    case D3DFillMode.Solid: return FillStyle.Solid;
                }
                return base.MaterialSource;
            }
            set
            {
                switch (value)
                {
                    case FillStyle.Point: { Device.SetRenderState(RenderState.FillMode, D3DFillMode.Point); break; }
                    case FillStyle.Wire: { Device.SetRenderState(RenderState.FillMode, D3DFillMode.Wireframe); break; }
                    case FillStyle.Solid: { Device.SetRenderState(RenderState.FillMode, D3DFillMode.Solid); break; }
                }
            }
        }
        /// <summary>
        /// Reads and writes the device's ShadeMode render state: Smooth is Gouraud shading; every
        /// other value writes Flat and reads back as Flat.
        /// </summary>
        public override SamplerStage Projection
        {
            get
            {
                if ((D3DShadeMode)Device.GetRenderState(RenderState.ShadeMode) == D3DShadeMode.Gouraud)
                {
                    return SamplerStage.Smooth;
                }
                return SamplerStage.Flat;
            }
            set
            {
                if (value == SamplerStage.Smooth)
                {
                    Device.SetRenderState(RenderState.ShadeMode, D3DShadeMode.Gouraud);
                }
                else
                {
                    Device.SetRenderState(RenderState.ShadeMode, D3DShadeMode.Flat);
                }
            }
        }
        /// <summary>
        /// Reads and writes the device's Clipping render state.
        /// </summary>
        public override bool IsEnabled
        {
            get { return (Device.GetRenderState(RenderState.Clipping) != 0); }
            set { Device.SetRenderState(RenderState.Clipping, value); }
        }
        /// <summary>
        /// Turns on bit index of ClipPlaneEnable and keeps the other bits. Example: index 2 with
        /// current 0x1 gives 0x1 | 0x4 = 0x5. An index outside 0 to 8 leaves bit at 0, so nothing
        /// changes.
        /// </summary>
        public override void SetStage(int index)
        {
            uint current = (uint)Device.GetRenderState(RenderState.ClipPlaneEnable);
            uint bit = 0;

            switch (index)
            {
                case 0: bit = 1; break;
                case 1: bit = 2; break;
                case 2: bit = 4; break;
                case 3: bit = 8; break;
                case 4: bit = 16; break;
                case 5: bit = 32; break;
                case 6: bit = 64; break;
                case 7: bit = 128; break;
                case 8: bit = 256; break;
            }

            uint _value = current | bit;
            Device.SetRenderState(RenderState.ClipPlaneEnable, (int)_value);
        }
        /// <summary>
        /// Clears bit index and every lower bit of ClipPlaneEnable. Example: index 2 uses mask
        /// 0xFFFFFFF8, so current 0x1F becomes 0x18. An index outside 0 to 8 leaves the mask at 0
        /// and clears every bit.
        /// </summary>
        public override void SetLevel(int index)
        {
            uint current = (uint)Device.GetRenderState(RenderState.ClipPlaneEnable);
            uint _offMask = 0;

            switch (index)
            {
                case 0: _offMask = 0xFFFFFFFE; break;
                case 1: _offMask = 0xFFFFFFFC; break;
                case 2: _offMask = 0xFFFFFFF8; break;
                case 3: _offMask = 0xFFFFFFF0; break;
                case 4: _offMask = 0xFFFFFFE0; break;
                case 5: _offMask = 0xFFFFFFC0; break;
                case 6: _offMask = 0xFFFFFF80; break;
                case 7: _offMask = 0xFFFFFF00; break;
                case 8: _offMask = 0xFFFFFE00; break;
            }
            uint _value = current & _offMask;
            Device.SetRenderState(RenderState.ClipPlaneEnable, (int)_value);
        }
        /// <summary>
        /// Builds the plane from a point on it and its normal and stores it at the given clip plane
        /// slot; SetStage enables that slot.
        /// </summary>
        public override void SetClipPlane(int index, Vector3 point, Vector3 normal)
        {
            Device.SetClipPlane(index, new Plane(point, normal));
        }
        /// <summary>
        /// Blend, SecondBlend and ThirdBlend read and write the min, mag and mip filters of sampler
        /// 0. Unknown device values read back as None, and an unlisted ShadeMode2 leaves the
        /// sampler state unchanged.
        /// </summary>
        public override ShadeMode2 Blend
        {
            get
            {
                switch ((TextureFilter)Device.GetSamplerState(0, SamplerState.MinFilter))
                {
                    case TextureFilter.None: return ShadeMode2.None;
                    case TextureFilter.Point: return ShadeMode2.Point;
                    case TextureFilter.Linear: return ShadeMode2.Linear;
                    case TextureFilter.Anisotropic: return ShadeMode2.Anisotropic;
                    case TextureFilter.PyramidalQuad: return ShadeMode2.PyramidalQuad;
                    case TextureFilter.GaussianQuad: return ShadeMode2.GaussianQuad;
                    case TextureFilter.ConvolutionMono: return ShadeMode2.ConvolutionMono;
                }
                return ShadeMode2.None;
            }
            set
            {
                switch (value)
                {
                    case ShadeMode2.Anisotropic: { Device.SetSamplerState(0, SamplerState.MinFilter, TextureFilter.Anisotropic); break; }
                    case ShadeMode2.ConvolutionMono: { Device.SetSamplerState(0, SamplerState.MinFilter, TextureFilter.ConvolutionMono); break; }
                    case ShadeMode2.GaussianQuad: { Device.SetSamplerState(0, SamplerState.MinFilter, TextureFilter.GaussianQuad); break; }
                    case ShadeMode2.Linear: { Device.SetSamplerState(0, SamplerState.MinFilter, TextureFilter.Linear); break; }
                    case ShadeMode2.None: { Device.SetSamplerState(0, SamplerState.MinFilter, TextureFilter.None); break; }
                    case ShadeMode2.Point: Device.SetSamplerState(0, SamplerState.MinFilter, TextureFilter.Point); break;
                    case ShadeMode2.PyramidalQuad: Device.SetSamplerState(0, SamplerState.MinFilter, TextureFilter.PyramidalQuad); break;
                }
            }
        }
        public override ShadeMode2 SecondBlend
        {
            get
            {
                switch ((TextureFilter)Device.GetSamplerState(0, SamplerState.MagFilter))
                {
                    case TextureFilter.None: return ShadeMode2.None;
                    case TextureFilter.Point: return ShadeMode2.Point;
                    case TextureFilter.Linear: return ShadeMode2.Linear;
                    case TextureFilter.Anisotropic: return ShadeMode2.Anisotropic;
                    case TextureFilter.PyramidalQuad: return ShadeMode2.PyramidalQuad;
                    case TextureFilter.GaussianQuad: return ShadeMode2.GaussianQuad;
                    case TextureFilter.ConvolutionMono: return ShadeMode2.ConvolutionMono;
                }
                return ShadeMode2.None;
            }
            set
            {
                switch (value)
                {
                    case ShadeMode2.Anisotropic: { Device.SetSamplerState(0, SamplerState.MagFilter, TextureFilter.Anisotropic); break; }
                    case ShadeMode2.ConvolutionMono: { Device.SetSamplerState(0, SamplerState.MagFilter, TextureFilter.ConvolutionMono); break; }
                    case ShadeMode2.GaussianQuad: { Device.SetSamplerState(0, SamplerState.MagFilter, TextureFilter.GaussianQuad); break; }
                    case ShadeMode2.Linear: { Device.SetSamplerState(0, SamplerState.MagFilter, TextureFilter.Linear); break; }
                    case ShadeMode2.None: { Device.SetSamplerState(0, SamplerState.MagFilter, TextureFilter.None); break; }
                    case ShadeMode2.Point: Device.SetSamplerState(0, SamplerState.MagFilter, TextureFilter.Point); break;
                    case ShadeMode2.PyramidalQuad: Device.SetSamplerState(0, SamplerState.MagFilter, TextureFilter.PyramidalQuad); break;
                }
            }
        }
        public override ShadeMode2 ThirdBlend
        {
            get
            {
                switch ((TextureFilter)Device.GetSamplerState(0, SamplerState.MipFilter))
                {
                    case TextureFilter.None: return ShadeMode2.None;
                    case TextureFilter.Point: return ShadeMode2.Point;
                    case TextureFilter.Linear: return ShadeMode2.Linear;
                    case TextureFilter.Anisotropic: return ShadeMode2.Anisotropic;
                    case TextureFilter.PyramidalQuad: return ShadeMode2.PyramidalQuad;
                    case TextureFilter.GaussianQuad: return ShadeMode2.GaussianQuad;
                    case TextureFilter.ConvolutionMono: return ShadeMode2.ConvolutionMono;
                }
                return ShadeMode2.None;
            }
            set
            {
                switch (value)
                {
                    case ShadeMode2.Anisotropic: { Device.SetSamplerState(0, SamplerState.MipFilter, TextureFilter.Anisotropic); break; }
                    case ShadeMode2.ConvolutionMono: { Device.SetSamplerState(0, SamplerState.MipFilter, TextureFilter.ConvolutionMono); break; }
                    case ShadeMode2.GaussianQuad: { Device.SetSamplerState(0, SamplerState.MipFilter, TextureFilter.GaussianQuad); break; }
                    case ShadeMode2.Linear: { Device.SetSamplerState(0, SamplerState.MipFilter, TextureFilter.Linear); break; }
                    case ShadeMode2.None: { Device.SetSamplerState(0, SamplerState.MipFilter, TextureFilter.None); break; }
                    case ShadeMode2.Point: Device.SetSamplerState(0, SamplerState.MipFilter, TextureFilter.Point); break;
                    case ShadeMode2.PyramidalQuad: Device.SetSamplerState(0, SamplerState.MipFilter, TextureFilter.PyramidalQuad); break;
                }
            }
        }

        #endregion
        #region Матрицы
        /// <summary>
        /// OnViewportChanged, OnCameraChanged and OnLightChanged load the device's View, World and
        /// Projection transform respectively onto the top of the matrix stack, so the calls that
        /// follow edit a copy of it.
        /// </summary>
        public override void OnViewportChanged()
        {
            matrixStack.LoadMatrix(Device.GetTransform(TransformState.View));
        }
        public override void OnCameraChanged()
        {
            matrixStack.LoadMatrix(Device.GetTransform(TransformState.World));
        }
        public override void OnLightChanged()
        {
            matrixStack.LoadMatrix(Device.GetTransform(TransformState.Projection));
        }
        /// <summary>
        /// Push duplicates the current top so later edits can be undone with the Pop in
        /// OnProjectionChanged; the calls must stay balanced.
        /// </summary>
        public override void OnMaterialChanged()
        {
            matrixStack.Push();
        }
        public override void OnSceneChanged()
        {
            matrixStack.Push();
        }
        public override void OnProjectionChanged()
        {
            matrixStack.Pop();
        }
        /// <summary>
        /// Translate, TranslateLocal and the rotation calls below differ in whether the stack
        /// applies the new transform outside or inside the current top.
        /// </summary>
        public override void Translate(double x, double y, double z)
        {
            matrixStack.Translate((float)x, (float)y, (float)z);
        }
        /// <summary>
        /// Same stack translation as Translate, taking its offsets from a point.
        /// </summary>
        public override void SetPosition(System.Windows.Media.Media3D.Point3D point)
        {
            matrixStack.Translate((float)point.X, (float)point.Y, (float)point.Z);
        }
        public override void TranslateLocal(double x, double y, double z)
        {
            matrixStack.TranslateLocal((float)x, (float)y, (float)z);
        }
        /// <summary>
        /// Same local translation as TranslateLocal, taking its offsets from a point.
        /// </summary>
        public override void SetOrigin(System.Windows.Media.Media3D.Point3D point)
        {
            matrixStack.TranslateLocal((float)point.X, (float)point.Y, (float)point.Z);
        }
        public override void Scale(double x, double y, double z)
        {
            matrixStack.Scale((float)x, (float)y, (float)z);
        }
        public override void ScaleLocal(double x, double y, double z)
        {
            matrixStack.Scale((float)x, (float)y, (float)z);
        }
        public override void SetRotationAxis(double x, double y, double z, double angle)
        {
            matrixStack.RotateAxis(new Vector3((float)x, (float)y, (float)z), (float)angle);
        }
        /// <summary>
        /// Same axis rotation as SetRotationAxis, taking the axis from a point's coordinates.
        /// </summary>
        public override void SetRadius(System.Windows.Media.Media3D.Point3D axis, double angle)
        {
            matrixStack.RotateAxis(new Vector3((float)axis.X, (float)axis.Y, (float)axis.Z), (float)angle);
        }
        public override void RotateYawPitchRoll(double yaw, double pitch, double roll)
        {
            matrixStack.RotateYawPitchRoll((float)yaw, (float)pitch, (float)roll);
        }
        public override void RotateAxisLocal(double x, double y, double z, double angle)
        {
            matrixStack.RotateAxisLocal(new Vector3((float)x, (float)y, (float)z), (float)angle);
        }
        /// <summary>
        /// Same local axis rotation as RotateAxisLocal, taking the axis from a point's coordinates.
        /// </summary>
        public override void SetOffset(Point3D axis, double angle)
        {
            matrixStack.RotateAxisLocal(new Vector3((float)axis.X, (float)axis.Y, (float)axis.Z), (float)angle);
        }
        public override void RotateYawPitchRollLocal(double yaw, double pitch, double roll)
        {
            matrixStack.RotateYawPitchRollLocal((float)yaw, (float)pitch, (float)roll);
        }
        public override void MultiplyMatrix(SlimDX.Matrix matrix)
        {
            matrixStack.MultiplyMatrix(matrix);
        }
        /// <summary>
        /// Replaces the top of the stack with a right-handed look-at matrix rather than combining
        /// with it.
        /// </summary>
        public override void LookAt(Vector3 eye, Vector3 target, Vector3 up)
        {
            matrixStack.LoadMatrix(SlimDX.Matrix.LookAtRH(eye, target, up));
        }
        public override void LoadIdentity()
        {
            matrixStack.LoadIdentity();
        }
        public override void MultiplyMatrixLocal(SlimDX.Matrix matrix)
        {
            matrixStack.MultiplyMatrixLocal(matrix);
        }
        /// <summary>
        /// OnProjectionUpdated, OnViewUpdated and OnWorldUpdated write the stack top back to the
        /// device's View, World and Projection transform respectively, the same order the Changed
        /// methods above load them in.
        /// </summary>
        public override void OnProjectionUpdated()
        {
            Device.SetTransform(TransformState.View, matrixStack.Top);
        }
        public override void OnViewUpdated()
        {
            Device.SetTransform(TransformState.World, matrixStack.Top);
        }
        public override void OnWorldUpdated()
        {
            Device.SetTransform(TransformState.Projection, matrixStack.Top);
        }
        /// <summary>
        /// The current top of the stack, including unsaved edits that have not yet been written to
        /// the device.
        /// </summary>
        public override SlimDX.Matrix WorldMatrix
        {
            get { return matrixStack.Top; }
        }
        /// <summary>
        /// Sets an orthographic right-handed projection directly on the device without touching the
        /// matrix stack; the int arguments are widened to float.
        /// </summary>
        public override void SetViewport(int width, int height, int zNear, int zFar)
        {
            Device.SetTransform(TransformState.Projection, SlimDX.Matrix.OrthoRH(width, height, zNear, zFar));
        }
        public override void SetPerspectiveFov(float fov, float aspect, float zNear, float zFar)
        {
            Device.SetTransform(TransformState.Projection, SlimDX.Matrix.PerspectiveFovRH(fov, aspect, zNear, zFar));
        }
        public override void SetPerspective(float width, float height, float zNear, float zFar)
        {
            Device.SetTransform(TransformState.Projection, SlimDX.Matrix.PerspectiveRH(width, height, zNear, zFar));
        }
        public override void SetPerspectiveOffCenter(float left, float right, float bottom, float top, float zNear, float zFar)
        {
            Device.SetTransform(TransformState.Projection, SlimDX.Matrix.PerspectiveOffCenterRH(left, right, bottom, top, zNear, zFar));
        }
        /// <summary>
        /// GetViewMatrix, GetProjectionMatrix and GetTextureMatrix return the device's World, View
        /// and Projection transforms respectively, read straight from the device.
        /// </summary>
        public override SlimDX.Matrix GetViewMatrix()
        {
            return Device.GetTransform(TransformState.World);
        }
        public override SlimDX.Matrix GetProjectionMatrix()
        {
            return Device.GetTransform(TransformState.View);
        }
        public override SlimDX.Matrix GetTextureMatrix()
        {
            return Device.GetTransform(TransformState.Projection);
        }
        #endregion
        public override BufferManager CreateStateBlock()
        {
            return new GeometryBufferCache(this);
        }
        /// <summary>
        /// The factory is added to RenderTargets, so the renderer keeps a reference to every
        /// factory it hands out.
        /// </summary>
        public override BufferFactory CreateVertexBuffer()
        {
            BufferFactory factory = new D3DIndexBufferFactory(this);
            RenderTargets.Add(factory);
            return factory;
        }
        public override TextModel CreateTextModel(System.Drawing.Font font)
        {
            return new TextModel(this, font);
        }
        public override TextRendererBase CreateTextRenderer(System.Drawing.Font font)
        {
            return new FontOverlay(this, font);
        }
        public override ImageAsset GetFontAsset(string path)
        {
            TextureAsset asset = new TextureAsset(this);
            asset.SetSource(path);
            return asset;
        }

        protected override RenderPrimitive CreateManagedResource()
        {
            return new LinePrimitive(this);
        }
        public override void SetMaterial(SlimDX.Direct3D9.Material material)
        {
            Device.Material = material;
        }
        public override void SetLight(int index, SlimDX.Direct3D9.Light light)
        {
            Device.SetLight(index, light);
        }
        /// <summary>
        /// SetLightEnabled turns the light at index on and SetLightIndex turns it off; SetLight
        /// only stores its parameters.
        /// </summary>
        public override void SetLightEnabled(int index)
        {
            Device.EnableLight(index, true);
        }
        public override void SetLightIndex(int index)
        {
            Device.EnableLight(index, false);
        }
    }
}
