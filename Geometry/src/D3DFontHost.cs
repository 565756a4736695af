/*
 * Hosts a Direct3D render surface for 3D text. It keeps the fonts, per-font glyph geometry, cached
 * text layers and line surfaces, builds device objects through overridable factories, and leaves
 * most drawing and render-state work to virtual hooks that do nothing or return defaults here.
 * SetSurface drives startup: the initialize hook runs first, then resource creation, an optional
 * load, and finally reading glyph geometry back from the cache directory. ReleaseResources
 * disposes everything and, once loaded, writes changed glyph geometry back to disk. Font objects
 * are shared across all instances through a static list, and event delegates are updated with
 * lock-free compare-exchange loops.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Interop;
using System.Windows.Media.Media3D;
using MediaColor = System.Windows.Media.Color;

namespace Geometry
{
	public abstract partial class D3DFontHost
	{
		#region class members
		/// <summary>
		/// Assigned by SetSurface, which also starts the initialization sequence.
		/// </summary>
		protected D3DImage Surface;
		/// <summary>
		/// Set by OnLoad before it calls ReleaseResources, and read there to decide whether
		/// SaveCache runs.
		/// </summary>
		protected bool IsLoaded;
		/// <summary>
		/// Pending-refresh flag: Refresh sets it and TryBeginRefresh reads and clears it, both
		/// under a lock on this instance.
		/// </summary>
		protected bool IsRefreshing;
		/// <summary>
		/// Cleared by SetSurface and set by OnSizeChanged or SetSize when the size actually
		/// changes.
		/// </summary>
		protected bool NeedsRedraw;
		/// <summary>
		/// Width and Height start at 300 and are whole pixels taken from the hosting element's
		/// size.
		/// </summary>
		protected int Width;
		protected int Height;
		protected MediaColor BackgroundColor;
		protected ViewBase CurrentView;
		/// <summary>
		/// Glyph geometry lists keyed by font. GetGlyph and LoadCache fill it, SaveCache writes it
		/// out, and ReleaseResources disposes the layers and clears it.
		/// </summary>
		protected Dictionary<Font, SegmentList> FontEntries;
		/// <summary>
		/// Null until CreateTextures runs. It is passed, together with DeviceTexture, to every
		/// GeometryLayer this class builds.
		/// </summary>
		protected VertexBufferManager Device;
		protected BufferManager DeviceTexture;
		/// <summary>
		/// Fonts created by CreateFontEntry. They are owned here and disposed by ReleaseResources
		/// and ClearFontList.
		/// </summary>
		protected List<Font> LoadedFonts;
		protected ImageLibrary Textures;
		protected MediaColor ForegroundColor;
		/// <summary>
		/// Text layers keyed by shared Font instances. Each layer's opacity value serves as its use
		/// count for GetCachedFont and ReleaseCachedFont.
		/// </summary>
		protected Dictionary<Font, TextLayer> FontCache;
		/// <summary>
		/// Disposed with DisposeAll in ReleaseResources; null entries are skipped there.
		/// </summary>
		protected List<BufferManager> Glyphs;
		/// <summary>
		/// Surfaces created by CreateSurface. They are tracked so that ReleaseResources can dispose
		/// any that DisposeSurface did not.
		/// </summary>
		protected List<LineRenderer> Surfaces;

		/// <summary>
		/// Static, so every host instance reuses the same Font objects. CreateFont adds to it and
		/// ReleaseCachedFont removes from it.
		/// </summary>
		protected static List<Font> SharedFonts;

		//events
		private EventHandler rendering;
		/// <summary>
		/// Each delegate field holds the handlers added through the Add methods below and is
		/// invoked by the raising methods further down.
		/// </summary>
		private EventHandler initialized;
		private EventHandler updated;
		private EventHandler loaded;
		private EventHandler closed;
		private EventHandler resized;

		/// <summary>
		/// Readable by anyone, but only this class and derived classes can assign it, through
		/// SetRenderLoop.
		/// </summary>
		private RenderLoop renderLoop;
		private bool isDisposed;
		#endregion

		#region properties
		public RenderLoop GetRenderLoop()
		{
			return this.renderLoop;
		}

		protected void SetRenderLoop(RenderLoop value)
		{
			this.renderLoop = value;
		}

		public bool GetIsDisposed()
		{
			return this.isDisposed;
		}

		protected void SetIsDisposed(bool value)
		{
			this.isDisposed = value;
		}

		/// <summary>
		/// Reports the size last set by the constructor, OnSizeChanged or SetSize.
		/// </summary>
		public int GetWidth()
		{
			return this.Width;
		}

		public int GetHeight()
		{
			return this.Height;
		}

		public MediaColor GetBackgroundColor()
		{
			return this.BackgroundColor;
		}

		public void SetBackgroundColor(MediaColor value)
		{
			this.BackgroundColor = value;
		}

		/// <summary>
		/// CurrentView must be set before DrawGlyphs runs, because DrawGlyphs reads its origin and
		/// scale values.
		/// </summary>
		public ViewBase GetView()
		{
			return this.CurrentView;
		}

		public void SetView(ViewBase value)
		{
			this.CurrentView = value;
		}

		/// <summary>
		/// Returns null before CreateTextures has run and again after ReleaseResources.
		/// </summary>
		public ImageLibrary GetTextures()
		{
			return this.Textures;
		}
		#endregion

		#region register events
		/// <summary>
		/// Lock-free add: it reads the current list, combines the handler into it, and swaps the
		/// result in only if the field still holds the list it read. If another thread changed the
		/// field in between, CompareExchange returns that newer list and the loop retries with it.
		/// </summary>
		public void AddRendering(EventHandler handler)
		{
			EventHandler current = this.rendering;
			EventHandler previous;
			do
			{
				previous = current;
				EventHandler combined = (EventHandler)Delegate.Combine(previous, handler);
				current = Interlocked.CompareExchange(ref this.rendering, combined, previous);
			}
			while (current != previous);
		}

		public void AddInitialized(EventHandler handler)
		{
			EventHandler current = this.initialized;
			EventHandler previous;
			do
			{
				previous = current;
				EventHandler combined = (EventHandler)Delegate.Combine(previous, handler);
				current = Interlocked.CompareExchange(ref this.initialized, combined, previous);
			}
			while (current != previous);
		}

		public void AddUpdated(EventHandler handler)
		{
			EventHandler current = this.updated;
			EventHandler previous;
			do
			{
				previous = current;
				EventHandler combined = (EventHandler)Delegate.Combine(previous, handler);
				current = Interlocked.CompareExchange(ref this.updated, combined, previous);
			}
			while (current != previous);
		}

		public void AddLoaded(EventHandler handler)
		{
			EventHandler current = this.loaded;
			EventHandler previous;
			do
			{
				previous = current;
				EventHandler combined = (EventHandler)Delegate.Combine(previous, handler);
				current = Interlocked.CompareExchange(ref this.loaded, combined, previous);
			}
			while (current != previous);
		}

		/// <summary>
		/// Uses the same retry loop but calls Delegate.Remove on the loaded list. Removing a
		/// handler that is not in the list leaves the list unchanged, and removing the only handler
		/// leaves the field null.
		/// </summary>
		public void AddPresenting(EventHandler handler)
		{
			EventHandler current = this.loaded;
			EventHandler previous;
			do
			{
				previous = current;
				EventHandler remaining = (EventHandler)Delegate.Remove(previous, handler);
				current = Interlocked.CompareExchange(ref this.loaded, remaining, previous);
			}
			while (current != previous);
		}

		public void AddClosed(EventHandler handler)
		{
			EventHandler current = this.closed;
			EventHandler previous;
			do
			{
				previous = current;
				EventHandler combined = (EventHandler)Delegate.Combine(previous, handler);
				current = Interlocked.CompareExchange(ref this.closed, combined, previous);
			}
			while (current != previous);
		}

		public void AddResized(EventHandler handler)
		{
			EventHandler current = this.resized;
			EventHandler previous;
			do
			{
				previous = current;
				EventHandler combined = (EventHandler)Delegate.Combine(previous, handler);
				current = Interlocked.CompareExchange(ref this.resized, combined, previous);
			}
			while (current != previous);
		}

		/// <summary>
		/// Removes the handler from the resized list using the compare-exchange retry. If no
		/// handlers remain, the field becomes null and nothing is invoked.
		/// </summary>
		public void RemoveResized(EventHandler handler)
		{
			EventHandler current = this.resized;
			EventHandler previous;
			do
			{
				previous = current;
				EventHandler remaining = (EventHandler)Delegate.Remove(previous, handler);
				current = Interlocked.CompareExchange(ref this.resized, remaining, previous);
			}
			while (current != previous);
		}
		#endregion

		#region constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="D3DFontHost"/> class.
		/// </summary>
		public D3DFontHost()
		{
			// Creates the collections empty so that ReleaseResources and GetGlyph can iterate them
			// before any surface is set. Device stays null until CreateTextures.
			this.Width = 300;
			this.Height = 300;
			this.IsLoaded = false;
			this.BackgroundColor = SubmitEventArgs.GetColor(829, 847);
			this.FontEntries = new Dictionary<Font, SegmentList>();
			this.Device = null;
			this.LoadedFonts = new List<Font>();
			this.FontCache = new Dictionary<Font, TextLayer>();
			this.Glyphs = new List<BufferManager>();
			this.Surfaces = new List<LineRenderer>();
		}

		/// <summary>
		/// Runs once per process, so SharedFonts outlives and is shared by every host instance.
		/// </summary>
		static D3DFontHost()
		{
			SharedFonts = new List<Font>();
		}
		#endregion

		#region initialization
		/// <summary>
		/// Sets the D3DImage the host renders into.
		/// </summary>
		/// <param name="surface">The d3d surface.</param>
		public void SetSurface(D3DImage surface)
		{
			// Order matters: the OnInitialize hook runs first, then CreateTextures builds the
			// device objects, then the optional load step runs.
			this.Surface = surface;
			this.NeedsRedraw = false;
			this.OnInitialize();
			this.CreateTextures();
			if (this.GetRenderLoop() != 0)
			{
				this.OnLoad();
			}
			// LoadCache comes last because it builds each GeometryLayer with Device and
			// DeviceTexture.
			this.LoadCache();
		}

		public virtual void OnInitialize()
		{
		}

		public virtual void CreateTextures()
		{
			// Both factories return null in this class, so real device objects only exist when a
			// subclass overrides them. The ImageLibrary receives this host and is refreshed
			// immediately.
			this.Device = this.CreateRenderTarget();
			this.DeviceTexture = this.CreateDeviceTexture();
			this.Textures = new ImageLibrary(this);
			this.Textures.Refresh();
		}

		public virtual void OnLoad()
		{
			// IsLoaded is set before ReleaseResources is called so that ReleaseResources saves the
			// glyph cache. OnPresentingRaised invokes the handlers in the rendering field.
			this.IsLoaded = true;
			this.OnPresentingRaised(EventArgs.Empty);
			this.ReleaseResources();
			this.OnLoaded();
		}

		/// <summary>
		/// Releases all fonts, glyphs and device resources.
		/// </summary>
		public virtual void ReleaseResources()
		{
			// Fonts from CreateFontEntry are disposed first. Each device object is then disposed
			// and set to null, so a second call skips it.
			foreach (Font font in this.LoadedFonts)
			{
				font.Dispose();
			}
			this.LoadedFonts.Clear();
			if (this.Device != null)
			{
				this.Device.Dispose();
				this.Device = null;
			}
			if (this.DeviceTexture != null)
			{
				this.DeviceTexture.DisposeAll();
				this.DeviceTexture = null;
			}
			foreach (KeyValuePair<Font, SegmentList> pair in this.FontEntries)
			{
				foreach (GeometryLayer layer in pair.Value)
				{
					layer.Dispose();
				}
			}
			// SaveCache runs before FontEntries is cleared because it enumerates that dictionary
			// to decide which fonts to write.
			if (this.IsLoaded)
			{
				this.SaveCache();
			}
			this.FontEntries.Clear();
			if (this.Textures != null)
			{
				this.Textures.Dispose();
				this.Textures = null;
			}
			// Every cached text layer is disposed regardless of its use count. The font keys
			// themselves stay in SharedFonts.
			foreach (KeyValuePair<Font, TextLayer> pair in this.FontCache)
			{
				pair.Value.Dispose();
			}
			this.FontCache.Clear();
			foreach (BufferManager glyph in this.Glyphs)
			{
				if (glyph != null)
				{
					glyph.DisposeAll();
				}
			}
			this.Glyphs.Clear();
			foreach (LineRenderer surface in this.Surfaces)
			{
				surface.Dispose();
			}
			this.Surfaces.Clear();
		}

		public virtual void OnLoaded()
		{
		}

		protected virtual void OnRelease()
		{
		}
		#endregion

		#region distributing events to registered eventhandlers
		protected virtual void OnRenderingRaised(EventArgs e)
		{
			if (this.initialized != null)
			{
				this.initialized(this, e);
			}
		}

		/// <summary>
		/// After invoking the handlers it calls Refresh, so the next TryBeginRefresh returns true.
		/// </summary>
		protected virtual void OnInitializedRaised(EventArgs e)
		{
			if (this.updated != null)
			{
				this.updated(this, e);
			}
			this.Refresh();
		}

		protected virtual void OnLoadedRaised(EventArgs e)
		{
			if (this.loaded != null)
			{
				this.loaded(this, e);
			}
		}

		protected virtual void OnUpdatedRaised(EventArgs e)
		{
			if (this.closed != null)
			{
				this.closed(this, e);
			}
		}

		protected virtual void OnClosedRaised(EventArgs e)
		{
			if (this.resized != null)
			{
				this.resized(this, e);
			}
		}

		protected virtual void OnPresentingRaised(EventArgs e)
		{
			if (this.rendering != null)
			{
				this.rendering(this, e);
			}
		}

		/// <summary>
		/// Registers the handlers of an editable element.
		/// </summary>
		/// <param name="handler">The element receiving the events.</param>
		public void Attach(IEditable handler)
		{
			// Registers five of the element's handlers, each through the compare-exchange add.
			// Calling Attach twice registers them twice.
			this.AddUpdated(handler.OnUpdated);
			this.AddLoaded(handler.OnLoaded);
			this.AddClosed(handler.OnClosed);
			this.AddResized(handler.OnResized);
			this.AddInitialized(handler.OnInitialized);
		}
		#endregion

		#region refresh
		public void Refresh()
		{
			// Only raises the flag; the work happens when a consumer calls TryBeginRefresh.
			lock (this)
			{
				this.IsRefreshing = true;
			}
		}

		/// <summary>
		/// Reads and clears the flag inside one lock, so a Refresh from another thread cannot slip
		/// in between the read and the reset and be lost. For example, two Refresh calls followed
		/// by two TryBeginRefresh calls return true, then false.
		/// </summary>
		protected bool TryBeginRefresh()
		{
			bool result;
			lock (this)
			{
				result = this.IsRefreshing;
				this.IsRefreshing = false;
			}
			return result;
		}

		protected virtual void OnTick(object sender, EventArgs e)
		{
		}
		#endregion

		#region size
		/// <summary>
		/// Takes over the new size of the hosting element.
		/// </summary>
		/// <param name="info">The info.</param>
		public void OnSizeChanged(System.Windows.SizeChangedInfo info)
		{
			// The cast truncates fractional sizes, so a width of 299.7 becomes 299. The size is
			// stored even when the info reports no change, but NeedsRedraw is set only when a
			// change is reported.
			this.Width = (int)info.NewSize.Width;
			this.Height = (int)info.NewSize.Height;
			if (info.HeightChanged || info.WidthChanged)
			{
				this.NeedsRedraw = true;
			}
		}

		/// <summary>
		/// Resizes to the given width and height.
		/// </summary>
		/// <param name="width">The width.</param>
		/// <param name="height">The height.</param>
		public void SetSize(int width, int height)
		{
			// Does nothing when the size is unchanged, so NeedsRedraw is raised only by a real
			// resize.
			if (this.Width != width || this.Height != height)
			{
				this.Width = width;
				this.Height = height;
				this.NeedsRedraw = true;
			}
		}
		#endregion

		#region overridable drawing hooks
		/// <summary>
		/// The update, transform and camera hooks in this region are empty here; a subclass
		/// supplies their behaviour.
		/// </summary>
		public virtual void UpdateText()
		{
		}

		public virtual void UpdateFonts()
		{
		}

		public virtual void UpdateStyle()
		{
		}

		public virtual void UpdateMetrics()
		{
		}

		public virtual void CommitChanges()
		{
		}

		public virtual void ResetTransform()
		{
		}

		public virtual void Translate(double x, double y, double z)
		{
		}

		public virtual void Translate(Point3D offset)
		{
		}

		public virtual void Scale(double x, double y, double z)
		{
		}

		public virtual void Scale(Point3D factors)
		{
		}

		public virtual void SetScale(double x, double y, double z)
		{
		}

		public virtual void Rotate(double x, double y, double z)
		{
		}

		public virtual void Rotate(double angle, double x, double y, double z)
		{
		}

		public virtual void Rotate(Point3D axis, double angle)
		{
		}

		public virtual void RotateLocal(double x, double y, double z)
		{
		}

		public virtual void RotateLocal(double angle, double x, double y, double z)
		{
		}

		public virtual void RotateLocal(Point3D axis, double angle)
		{
		}

		public virtual void MoveTo(double x, double y, double z)
		{
		}

		/// <summary>
		/// Converts the WPF matrix and forwards it to the SlimDX overload, which does nothing
		/// unless a subclass overrides it.
		/// </summary>
		public virtual void SetTransform(Matrix3D matrix)
		{
			this.SetTransform(this.ConvertMatrix(matrix));
		}

		public virtual void MultiplyTransform(Matrix3D matrix)
		{
			this.MultiplyTransform(this.ConvertMatrix(matrix));
		}

		public virtual void SetTransform(SlimDX.Matrix matrix)
		{
		}

		public virtual void MultiplyTransform(SlimDX.Matrix matrix)
		{
		}

		public virtual void UpdatePosition()
		{
		}

		public virtual void UpdateLayout()
		{
		}

		public virtual void UpdateColors()
		{
		}

		/// <summary>
		/// Each Apply method runs one update hook and then CommitChanges, so overrides of the
		/// update hooks can defer their device work to the commit.
		/// </summary>
		public void ApplyFontChanges()
		{
			this.UpdateFonts();
			this.CommitChanges();
		}

		public void ApplyTextChanges()
		{
			this.UpdateText();
			this.CommitChanges();
		}

		public void ApplyStyleChanges()
		{
			this.UpdateStyle();
			this.CommitChanges();
		}

		/// <summary>
		/// ResetTransform runs before the layout, position or color hook, so each starts from a
		/// reset transform.
		/// </summary>
		public void ApplyLayoutChanges()
		{
			this.ResetTransform();
			this.UpdateLayout();
		}

		public void ApplyPositionChanges()
		{
			this.ResetTransform();
			this.UpdatePosition();
		}

		public void ApplyColorChanges()
		{
			this.ResetTransform();
			this.UpdateColors();
		}

		public virtual void SetLookAt(SlimDX.Vector3 eye, SlimDX.Vector3 target, SlimDX.Vector3 up)
		{
		}

		public virtual SlimDX.Matrix GetProjection()
		{
			return SlimDX.Matrix.Identity;
		}

		public virtual void SetScissorRect(int x, int y, int width, int height)
		{
		}

		public virtual void SetClearColor(float r, float g, float b, float a)
		{
		}

		public virtual void SetAmbientColor(float r, float g, float b, float a)
		{
		}

		public virtual void SetOrthographic(float left, float right, float bottom, float top, float near, float far)
		{
		}

		/// <summary>
		/// Applies the text changes, including their commit, before the metrics hook runs.
		/// </summary>
		public void RefreshMetrics()
		{
			this.ApplyTextChanges();
			this.UpdateMetrics();
		}

		public void DrawGlyphs()
		{
			// Needs CurrentView to be non-null. It translates by the view origin, then passes the
			// view's MinimumScale, MaximumScale and ScaleFactor as the x, y and z arguments of
			// SetScale.
			this.Translate(this.CurrentView.Origin3D);
			this.SetScale(this.CurrentView.MinimumScale, this.CurrentView.MaximumScale, this.CurrentView.ScaleFactor);
			this.UpdatePosition();
		}

		public void ReleaseAll()
		{
			this.ResetTransform();
			this.UpdatePosition();
		}
		#endregion

		#region matrices
		/// <summary>
		/// Converts a WPF matrix to a SlimDX matrix.
		/// </summary>
		/// <param name="matrix">The matrix.</param>
		/// <returns>The SlimDX matrix.</returns>
		public SlimDX.Matrix ToSlimMatrix(Matrix3D matrix)
		{
			return this.ConvertMatrix(matrix);
		}

		/// <summary>
		/// Copies the matrix element by element, narrowing double to float, so 0.1 becomes the
		/// nearest float, about 0.100000001. Matrix3D keeps its translation in OffsetX, OffsetY and
		/// OffsetZ in the fourth row, and these map straight to M41 to M43 without a transpose.
		/// </summary>
		private SlimDX.Matrix ConvertMatrix(Matrix3D matrix)
		{
			SlimDX.Matrix result = new SlimDX.Matrix();
			result.M11 = (float)matrix.M11;
			result.M12 = (float)matrix.M12;
			result.M13 = (float)matrix.M13;
			result.M14 = (float)matrix.M14;
			result.M21 = (float)matrix.M21;
			result.M22 = (float)matrix.M22;
			result.M23 = (float)matrix.M23;
			result.M24 = (float)matrix.M24;
			result.M31 = (float)matrix.M31;
			result.M32 = (float)matrix.M32;
			result.M33 = (float)matrix.M33;
			result.M34 = (float)matrix.M34;
			result.M41 = (float)matrix.OffsetX;
			result.M42 = (float)matrix.OffsetY;
			result.M43 = (float)matrix.OffsetZ;
			result.M44 = (float)matrix.M44;
			return result;
		}

		/// <summary>
		/// The matrix getters in this class return the identity matrix until a subclass overrides
		/// them.
		/// </summary>
		public virtual SlimDX.Matrix GetDefaultMatrix()
		{
			return SlimDX.Matrix.Identity;
		}

		public virtual SlimDX.Matrix GetViewMatrix()
		{
			return SlimDX.Matrix.Identity;
		}

		public virtual SlimDX.Matrix GetWorldMatrix()
		{
			return SlimDX.Matrix.Identity;
		}
		#endregion

		#region render state
		/// <summary>
		/// Primitive codes are plain integers 0 through 5 in the order points, lines, line strip,
		/// triangles, triangle strip and triangle fan, which a subclass may replace.
		/// </summary>
		public virtual int GetPrimitivePoints()
		{
			return 0;
		}

		public virtual int GetPrimitiveLines()
		{
			return 1;
		}

		public virtual int GetPrimitiveLineStrip()
		{
			return 2;
		}

		public virtual int GetPrimitiveTriangles()
		{
			return 3;
		}

		public virtual int GetPrimitiveTriangleStrip()
		{
			return 4;
		}

		public virtual int GetPrimitiveTriangleFan()
		{
			return 5;
		}

		public virtual int GetFrontFace()
		{
			return 0;
		}

		public virtual int GetBackFace()
		{
			return 1;
		}

		public virtual bool GetDepthTestEnabled()
		{
			return false;
		}

		public virtual void SetDepthTestEnabled(bool value)
		{
		}

		public virtual bool GetDepthWriteEnabled()
		{
			return false;
		}

		public virtual void SetDepthWriteEnabled(bool value)
		{
		}

		public virtual BlendMode GetBlendMode()
		{
			return default(BlendMode);
		}

		public virtual void SetBlendMode(BlendMode value)
		{
		}

		/// <summary>
		/// Unlike most state getters here, the foreground color is actually stored, in
		/// ForegroundColor.
		/// </summary>
		public virtual MediaColor GetForegroundColor()
		{
			return this.ForegroundColor;
		}

		public virtual void SetForegroundColor(MediaColor value)
		{
			this.ForegroundColor = value;
		}

		public virtual bool GetLightingEnabled()
		{
			return false;
		}

		public virtual void SetLightingEnabled(bool value)
		{
		}

		public virtual bool GetAlphaBlendEnabled()
		{
			return false;
		}

		public virtual void SetAlphaBlendEnabled(bool value)
		{
		}

		public virtual bool GetWireframe()
		{
			return false;
		}

		public virtual void SetWireframe(bool value)
		{
		}

		public virtual ChartOption GetChartOption()
		{
			return default(ChartOption);
		}

		public virtual void SetChartOption(ChartOption value)
		{
		}

		public virtual ChartOption GetCachedState()
		{
			return default(ChartOption);
		}

		public virtual void SetCachedState(ChartOption value)
		{
		}

		public virtual ChartOption GetLineOption()
		{
			return default(ChartOption);
		}

		public virtual void SetLineOption(ChartOption value)
		{
		}

		public virtual ChartOption GetFillOption()
		{
			return default(ChartOption);
		}

		public virtual void SetFillOption(ChartOption value)
		{
		}

		public virtual CullingMode GetCullingMode()
		{
			return default(CullingMode);
		}

		public virtual void SetCullingMode(CullingMode value)
		{
		}

		public virtual FillingMode GetFillingMode()
		{
			return default(FillingMode);
		}

		public virtual void SetFillingMode(FillingMode value)
		{
		}

		public virtual ShadingMode GetShadingMode()
		{
			return default(ShadingMode);
		}

		public virtual void SetShadingMode(ShadingMode value)
		{
		}

		/// <summary>
		/// Reports visible by default; SetVisible is a no-op unless overridden.
		/// </summary>
		public virtual bool GetVisible()
		{
			return true;
		}

		public virtual void SetVisible(bool value)
		{
		}

		public virtual void SetOffsetX(int value)
		{
		}

		public virtual void SetOffsetY(int value)
		{
		}

		public void SetViewport(int index, Point3D position, Point3D target)
		{
			// Narrows each Point3D coordinate to float and forwards the result to SetCamera, which
			// does nothing unless overridden.
			this.SetCamera(index, new SlimDX.Vector3((float)position.X, (float)position.Y, (float)position.Z), new SlimDX.Vector3((float)target.X, (float)target.Y, (float)target.Z));
		}

		public virtual void SetCamera(int index, SlimDX.Vector3 position, SlimDX.Vector3 target)
		{
		}

		/// <summary>
		/// All three texture filters report Linear unless a subclass overrides them.
		/// </summary>
		public virtual FilterMode GetMinFilter()
		{
			return FilterMode.Linear;
		}

		public virtual void SetMinFilter(FilterMode value)
		{
		}

		public virtual FilterMode GetMagFilter()
		{
			return FilterMode.Linear;
		}

		public virtual void SetMagFilter(FilterMode value)
		{
		}

		public virtual FilterMode GetMipFilter()
		{
			return FilterMode.Linear;
		}

		public virtual void SetMipFilter(FilterMode value)
		{
		}
		#endregion

		#region factories
		/// <summary>
		/// Returning null here means CreateTextures stores null device objects unless a subclass
		/// overrides this.
		/// </summary>
		public virtual VertexBufferManager CreateRenderTarget()
		{
			return null;
		}

		public virtual BufferManager CreateDeviceTexture()
		{
			return null;
		}

		public virtual TextRunRenderer CreateEntry(Font font)
		{
			return null;
		}

		public virtual TextRunRenderer CreateEntry(TurtleDocument document)
		{
			return null;
		}

		/// <summary>
		/// Creates a text renderer for the installed font family that matches the given name.
		/// </summary>
		/// <param name="name">The font name.</param>
		/// <param name="size">The font size in millimeters.</param>
		/// <param name="italic">if set to <c>true</c> [italic].</param>
		/// <param name="bold">if set to <c>true</c> [bold].</param>
		/// <returns>The text renderer.</returns>
		public TextRunRenderer CreateFontEntry(string name, double size, bool italic, bool bold)
		{
			// Style starts as Bold or Regular and Italic is OR-ed in, so italic and bold together
			// give Bold | Italic.
			FontStyle style = bold ? FontStyle.Bold : FontStyle.Regular;
			if (italic)
			{
				style |= FontStyle.Italic;
			}
			// Both the requested name and each installed family name are passed through ReadSource
			// before they are compared.
			string familyName = VertexBufferManager2.ReadSource(name, 677, 763);
			FontFamily[] families = BeveledShape.GetFontFamilies(885, 892);
			// An exact match of the transformed names ends the search. A match where the
			// transformed family name contains familyName replaces familyName and the search goes
			// on, so later comparisons use the replaced name. When nothing matches, the
			// transformed requested name is used as is.
			for (int i = 0; i < families.Length; i++)
			{
				FontFamily family = families[i];
				if (VertexBufferManager2.ReadSource(family.Name, 910, 976) == familyName)
				{
					familyName = family.Name;
					break;
				}
				if (VertexBufferManager2.ReadSource(family.Name, 131, 221).Contains(familyName))
				{
					familyName = family.Name;
				}
			}
			// The size is taken in millimeters. The font is kept in LoadedFonts so that
			// ReleaseResources disposes it, and CreateEntry returns null unless overridden.
			Font font = new Font(familyName, (float)size, style, GraphicsUnit.Millimeter);
			this.LoadedFonts.Add(font);
			return this.CreateEntry(font);
		}

		/// <summary>
		/// Gets the glyph geometry of a character, creating it when it is not cached yet.
		/// </summary>
		/// <param name="font">The font.</param>
		/// <param name="code">The character code.</param>
		/// <param name="color">The color.</param>
		/// <returns>The glyph geometry or null.</returns>
		public GeometryLayer GetGlyph(Font font, int code, MediaColor color)
		{
			// An exact key match comes first. Failing that, the first entry with the same family
			// name and style is used whatever its size, and font is switched to that key so that
			// new layers take its size.
			SegmentList entries = null;
			if (this.FontEntries.ContainsKey(font))
			{
				entries = this.FontEntries[font];
			}
			else
			{
				foreach (KeyValuePair<Font, SegmentList> pair in this.FontEntries)
				{
					if (pair.Key.FontFamily.Name == font.FontFamily.Name && pair.Key.Style == font.Style)
					{
						entries = pair.Value;
						font = pair.Key;
						break;
					}
				}
			}
			// Creates and registers an empty list for a font not seen before, so later lookups
			// find it.
			if (entries == null)
			{
				entries = new SegmentList();
				this.FontEntries.Add(font, entries);
			}
			// A null result means no geometry exists yet for this code and color, and it has to be
			// built.
			GeometryLayer layer = entries.FindOrCreate(code, color);
			if (layer == null)
			{
				try
				{
					// The outline comes from a 300-point copy of the font, while GeometryLayer
					// receives the size of the matched font.
					Font largeFont = new Font(font.FontFamily, 300f, font.Style);
					FontWrapper wrapper = new FontWrapper(largeFont);
					BezierPath path = wrapper.GetGlyphPath((char)code);
					layer = new GeometryLayer(this.Device, this.DeviceTexture, path, color, font.Size);
					entries.Add(layer);
					largeFont.Dispose();
				}
				catch
				{
					// Any exception yields null. An exception thrown before entries.Add leaves the
					// list unchanged, so the next call tries again.
					layer = null;
				}
			}
			return layer;
		}

		public virtual TextLayer CreateGlyphCache(Font font)
		{
			return null;
		}

		/// <summary>
		/// Gets a cached text layer for the font and increases its use count.
		/// </summary>
		public TextLayer GetCachedFont(string name, double size, bool italic, bool bold)
		{
			// CreateFont returns the same shared instance for equal properties, which lets the
			// reference comparison below find an existing layer.
			Font font = this.CreateFont(name, size, italic, bold);
			foreach (KeyValuePair<Font, TextLayer> pair in this.FontCache)
			{
				if (pair.Key == font)
				{
					TextLayer existing = pair.Value;
					existing.SetOpacity(existing.GetOpacity() + 1);
					return pair.Value;
				}
			}
			// Reaching this point requires CreateGlyphCache to be overridden, because the null it
			// returns here is dereferenced on the next line.
			TextLayer layer = this.CreateGlyphCache(font);
			// Each acquisition adds one to the layer's use count, so a layer acquired twice needs
			// two ReleaseCachedFont calls.
			layer.SetOpacity(layer.GetOpacity() + 1);
			this.FontCache[font] = layer;
			return layer;
		}

		/// <summary>
		/// Decreases the use count of a cached text layer and releases it when it is no longer used.
		/// </summary>
		public void ReleaseCachedFont(TextLayer layer)
		{
			// Decrements the count first, then looks up the layer's font by reference. A layer
			// that is not in the cache only has its count lowered.
			layer.SetOpacity(layer.GetOpacity() - 1);
			Font font = null;
			foreach (KeyValuePair<Font, TextLayer> pair in this.FontCache)
			{
				if (pair.Value == layer)
				{
					font = pair.Key;
					break;
				}
			}
			// At exactly zero the layer leaves both the cache and SharedFonts, and the layer and
			// its font are disposed, so no caller may keep using either.
			if (font != null && layer.GetOpacity() == 0)
			{
				this.FontCache.Remove(font);
				SharedFonts.Remove(font);
				layer.Dispose();
				font.Dispose();
			}
		}

		/// <summary>
		/// Creates a font or returns an already created one with the same properties.
		/// </summary>
		public Font CreateFont(string name, double size, bool italic, bool bold)
		{
			// A null name, or one equal to the decoded name, is replaced by a default family name.
			if (name == null || name == StringDecoder.DecryptString2(687115555))
			{
				name = StringDecoder.DecryptString(1890623709);
			}
			// Reuse requires the family name, the float size, italic and bold all to match. The
			// first match is returned and no new Font is built.
			foreach (Font existing in SharedFonts)
			{
				if (existing.FontFamily.Name == name
				    && existing.Size == (float)size
				    && existing.Italic == italic
				    && existing.Bold == bold)
				{
					return existing;
				}
			}
			FontStyle style = FontStyle.Regular;
			if (italic)
			{
				style |= FontStyle.Italic;
			}
			if (bold)
			{
				style |= FontStyle.Bold;
			}
			Font result;
			// If the family rejects the requested style with ArgumentException, Regular, then
			// Bold, then Italic are tried in turn. An exception from the final Italic attempt is
			// not caught by the sibling handler below and reaches the caller.
			try
			{
				Font font = new Font(name, (float)size, style, GraphicsUnit.World);
				SharedFonts.Add(font);
				result = font;
			}
			catch (ArgumentException)
			{
				style = FontStyle.Regular;
				try
				{
					Font font = new Font(name, (float)size, style, GraphicsUnit.World);
					SharedFonts.Add(font);
					result = font;
				}
				catch (ArgumentException)
				{
					try
					{
						style = FontStyle.Bold;
						Font font = new Font(name, (float)size, style, GraphicsUnit.World);
						SharedFonts.Add(font);
						result = font;
					}
					catch (ArgumentException)
					{
						style = FontStyle.Italic;
						Font font = new Font(name, (float)size, style, GraphicsUnit.World);
						SharedFonts.Add(font);
						result = font;
					}
				}
			}
			catch (Exception)
			{
				// Other exceptions from the first attempt retry recursively with a fixed fallback
				// name and the same size and style flags.
				result = this.CreateFont(StringDecoder.DecodeString5(1434660392), size, italic, bold);
			}
			return result;
		}

		public double MeasureHeight(string name, double size, bool italic, bool bold)
		{
			Font font = this.CreateFont(name, (float)size, italic, bold);
			// Converts the family's design-unit cell descent to font units: descent × size ÷ em
			// height. For example, 434 × 10 ÷ 2048 ≈ 2.12.
			return font.FontFamily.GetCellDescent(font.Style) * font.Size / font.FontFamily.GetEmHeight(font.Style);
		}

		public double MeasureWidth(string name, double size, bool italic, bool bold)
		{
			Font font = this.CreateFont(name, (float)size, italic, bold);
			// Same scaling, applied to the cell ascent, for example 1854 × 10 ÷ 2048 ≈ 9.05.
			return font.FontFamily.GetCellAscent(font.Style) * font.Size / font.FontFamily.GetEmHeight(font.Style);
		}

		public double MeasureAdvance(string name, double size, bool italic, bool bold)
		{
			Font font = this.CreateFont(name, (float)size, italic, bold);
			// Same scaling, applied to the family's line spacing.
			return font.FontFamily.GetLineSpacing(font.Style) * font.Size / font.FontFamily.GetEmHeight(font.Style);
		}
		#endregion

		#region glyph cache
		/// <summary>
		/// Loads the cached glyph geometry from the cache directory.
		/// Files that cannot be read are deleted.
		/// </summary>
		public void LoadCache()
		{
			// Creates the data directory and its cache subdirectory if they are missing, so
			// GetFiles never sees a missing path.
			string directory = AppInfo.GetDataDirectory() + StringDecoder.DecodeString3(1540053005);
			if (!Directory.Exists(AppInfo.GetDataDirectory()))
			{
				Directory.CreateDirectory(AppInfo.GetDataDirectory());
			}
			if (!Directory.Exists(directory))
			{
				Directory.CreateDirectory(directory);
			}
			DirectoryInfo directoryInfo = new DirectoryInfo(directory);
			FileInfo[] files = directoryInfo.GetFiles(StringDecoder.DecryptString(1890623812));
			foreach (FileInfo file in files)
			{
				SegmentList entries = new SegmentList();
				FileStream stream = new FileStream(file.FullName, FileMode.Open);
				BinaryReader reader = new BinaryReader(stream);
				try
				{
					// The field order is name, italic, bold, size, count and then the serialized
					// layers, which is the order SaveCache writes them.
					string name = reader.ReadString();
					bool italic = reader.ReadBoolean();
					bool bold = reader.ReadBoolean();
					float size = reader.ReadSingle();
					string message = StringDecoder.DecodeString(540081700) + name;
					if (italic)
					{
						message = message + StringDecoder.DecodeString(540081699);
					}
					if (bold)
					{
						message = message + StringDecoder.DecodeString5(1434660767);
					}
					message = string.Concat(new object[] { message, StringDecoder.DecodeString6(224053787), size, StringDecoder.DecodeString6(224053786) });
					Logger2.Log(new object[] { message });

					FontStyle style = FontStyle.Regular;
					if (italic)
					{
						style |= FontStyle.Italic;
					}
					if (bold)
					{
						style |= FontStyle.Bold;
					}
					// The font is rebuilt with the default point unit from the stored size and
					// style flags.
					Font font = new Font(name, size, style);
					FontWrapper wrapper = new FontWrapper(font);
					int count = reader.ReadInt32();
					for (int i = 0; i < count; i++)
					{
						BezierPath path = new BezierPath();
						// Each layer starts with an empty path that Deserialize fills. Kerning
						// pairs whose second code equals the layer's ElementCount are then
						// recorded on that path as a first code and an amount.
						GeometryLayer layer = new GeometryLayer(this.Device, this.DeviceTexture, path, size);
						layer.Deserialize(reader);
						for (int k = 0; k < wrapper.GetKerningPairs().Length; k++)
						{
							if (wrapper.GetKerningPairs()[k].wSecond == (short)layer.ElementCount)
							{
								path.SetScalar(wrapper.GetKerningPairs()[k].wFirst, wrapper.GetKerningPairs()[k].iKernAmount);
							}
						}
						entries.Add(layer);
					}
					// Records the count just loaded; SaveCache later skips lists whose
					// HasCountChanged is false.
					entries.SaveCount();
					// Font compares by value, so a second file describing an equal font makes Add
					// throw, and that file is then deleted by the handler below.
					this.FontEntries.Add(font, entries);
					reader.Close();
					stream.Close();
				}
				catch (Exception exception)
				{
					// On any failure the file is closed, logged and deleted, and loading moves on
					// to the next file. Entries from earlier files stay loaded.
					reader.Close();
					stream.Close();
					Logger2.Log(new object[] { StringDecoder.DecodeString2(1906432829) + file.FullName + StringDecoder.DecodeString5(1434660363) + exception.Message });
					File.Delete(file.FullName);
				}
			}
			// The logged number counts every matching file, including files that were deleted.
			Logger2.Log(new object[] { string.Concat(StringDecoder.DecryptString2(687115507), files.Length) });
		}

		/// <summary>
		/// Writes the changed glyph geometry to the cache directory, one file per font.
		/// </summary>
		public void SaveCache()
		{
			string directory = AppInfo.GetDataDirectory() + StringDecoder.DecodeString(540081848);
			if (!Directory.Exists(AppInfo.GetDataDirectory()))
			{
				Directory.CreateDirectory(AppInfo.GetDataDirectory());
			}
			if (!Directory.Exists(directory))
			{
				Directory.CreateDirectory(directory);
			}
			int saved = 0;
			foreach (KeyValuePair<Font, SegmentList> pair in this.FontEntries)
			{
				// Only lists whose count changed are written; saved counts them for the final log
				// line.
				if (!pair.Value.HasCountChanged)
				{
					continue;
				}
				saved++;
				string message = StringDecoder.DecodeString5(1434660760) + pair.Key.FontFamily.Name;
				if (pair.Key.Italic)
				{
					message = message + StringDecoder.DecodeString6(224053785);
				}
				if (pair.Key.Bold)
				{
					message = message + StringDecoder.DecodeString2(1906432828);
				}
				message = string.Concat(new object[] { message, StringDecoder.DecodeString5(1434660463), pair.Key.Size, StringDecoder.DecodeString5(1434660761) });
				Logger2.Log(new object[] { message });

				SegmentList entries = pair.Value;
				string italicPart = pair.Key.Italic ? StringDecoder.Decrypt(957506512) : StringDecoder.ResolveString(1017064713);
				string boldPart = pair.Key.Bold ? StringDecoder.DecodeString(540081698) : StringDecoder.DecodeString4(1467999205);
				// The file name combines the directory, a prefix, the family name, the italic and
				// bold parts, and a suffix.
				string fileName = string.Concat(new string[]
				{
					directory,
					StringDecoder.DecodeString4(1467998783),
					pair.Key.FontFamily.Name,
					italicPart,
					boldPart,
					StringDecoder.ResolveString(1017064712)
				});
				FileHelper.PrepareFile(fileName);
				// FileMode.Create truncates any existing file, so the whole list is rewritten.
				FileStream stream = new FileStream(fileName, FileMode.Create);
				BinaryWriter writer = new BinaryWriter(stream);
				writer.Write(pair.Key.FontFamily.Name);
				writer.Write(pair.Key.Italic);
				writer.Write(pair.Key.Bold);
				writer.Write(pair.Key.Size);
				// Layers with IsChild set are left out, and the count written is that of the
				// filtered list, so LoadCache reads exactly that many layers.
				SegmentList toSave = new SegmentList();
				foreach (GeometryLayer layer in entries)
				{
					if (!layer.IsChild)
					{
						toSave.Add(layer);
					}
				}
				writer.Write(toSave.Count);
				foreach (GeometryLayer layer in toSave)
				{
					layer.Serialize(writer);
				}
				writer.Close();
				stream.Close();
			}
			Logger2.Log(new object[] { string.Concat(StringDecoder.DecodeString5(1434660762), saved) });
		}

		public void ClearFontList()
		{
			// Disposes and forgets only the fonts in LoadedFonts; device resources and glyph
			// geometry are left as they are.
			foreach (Font font in this.LoadedFonts)
			{
				font.Dispose();
			}
			this.LoadedFonts.Clear();
		}
		#endregion

		#region lights and surfaces
		/// <summary>
		/// Returns null here; the light and material methods below do nothing unless a subclass
		/// overrides them.
		/// </summary>
		public virtual ImageAsset CreateMetricsSource(string name)
		{
			return null;
		}

		public virtual void SetMaterial(SlimDX.Direct3D9.Material material)
		{
		}

		public virtual void SetLight(int index, SlimDX.Direct3D9.Light light)
		{
		}

		public virtual void EnableLight(int index)
		{
		}

		public virtual void DisableLight(int index)
		{
		}

		public LineRenderer CreateSurface()
		{
			// The surface comes from CreateSurfaceCore and is tracked so that ReleaseResources
			// disposes it.
			LineRenderer surface = this.CreateSurfaceCore();
			this.Surfaces.Add(surface);
			return surface;
		}

		/// <summary>
		/// Disposes the surface and removes it from tracking, so ReleaseResources does not dispose
		/// it a second time.
		/// </summary>
		public void DisposeSurface(LineRenderer surface)
		{
			surface.Dispose();
			this.Surfaces.Remove(surface);
		}

		protected virtual LineRenderer CreateSurfaceCore()
		{
			return null;
		}
		#endregion
	}
}
