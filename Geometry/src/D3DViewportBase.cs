/*
 * Hosts a Direct3D-backed viewport in a WPF D3DImage and manages its fonts, glyph meshes and GPU
 * resources; nearly every transform and render-state member is a no-op or returns a default here,
 * for subclasses to override. Attach drives startup: PreInitialize, then InitializeResources
 * builds the device, buffer pool and sprites through the virtual factories, then, unless the
 * render state is Ready, OnLoadedComplete raises Loaded and releases resources, and finally
 * LoadFontData reads cached glyph meshes from disk. ReleaseResources tears everything down and,
 * once loaded, writes changed glyph collections back through SaveFontData. Fonts come from three
 * caches: the per-instance LoadedFonts and FontRefs, and the static SharedFonts shared by every
 * viewport. Rendering sets a lock flag that TryUnlock reads and clears under a monitor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry 
{
	public partial class D3DViewportBase
	{
		/// <summary>
		/// Target image set by Attach; kept so subclasses can present into it.
		/// </summary>
		protected D3DImage Image;
		protected bool IsLoaded;
		/// <summary>
		/// Set by Lock after each Rendered event and cleared by TryUnlock; both touch it only
		/// inside lock(this).
		/// </summary>
		protected bool IsLocked;
		/// <summary>
		/// Raised by size changes and cleared in Attach; the flag itself is never acted on here.
		/// </summary>
		protected bool NeedsRedraw;
		/// <summary>
		/// Pixel size of the view, starting at 300 by 300 and updated by OnSizeChanged or
		/// SetViewSize.
		/// </summary>
		protected int ViewWidth;
		protected int ViewHeight;
		protected System.Windows.Media.Color BackgroundColor;
		protected ViewportBase Viewpoint;
		/// <summary>
		/// Glyph mesh collections keyed by font; filled by LoadFontData and GetGlyphMesh, written
		/// to disk by SaveFontData and disposed in ReleaseResources.
		/// </summary>
		protected Dictionary<System.Drawing.Font, StrokeCollection> FontSets;
		protected GeometryManager Device;
		protected BufferPool Scene;
		/// <summary>
		/// Fonts created by CreateFontHandle; this instance disposes them in ReleaseResources and
		/// ClearFonts.
		/// </summary>
		protected List<System.Drawing.Font> LoadedFonts;
		protected ImageCollection Sprite;
		protected System.Windows.Media.Color ForegroundColor;
		/// <summary>
		/// Text renderers keyed by font, reference counted through each renderer's layer value.
		/// </summary>
		protected Dictionary<System.Drawing.Font, TextRenderer> FontRefs;
		protected List<BufferPool> RenderResources;
		/// <summary>
		/// Surfaces handed out by CreateSurface, disposed in bulk by ReleaseResources.
		/// </summary>
		protected List<RenderableBase> Surfaces;
		/// <summary>
		/// Static, so every viewport instance reads and adds to the same font list.
		/// </summary>
		protected static List<System.Drawing.Font> SharedFonts = new List<System.Drawing.Font>();

		public event EventHandler Loaded;
		public event EventHandler Initialized;
		public event EventHandler Rendered;
		public event EventHandler Closing;
		public event EventHandler Closed;
		public event EventHandler Unloaded;

		private ViewSettings renderState;
		[System.Runtime.CompilerServices.SpecialName]
		public ViewSettings RenderState()
		{
			return renderState;
		}
		[System.Runtime.CompilerServices.SpecialName]
		protected void SetStatus(ViewSettings state)
		{
			renderState = state;
		}

		private bool ready;
		[System.Runtime.CompilerServices.SpecialName]
		public bool IsReady()
		{
			return ready;
		}
		[System.Runtime.CompilerServices.SpecialName]
		protected void SetHardwareRendering(bool value)
		{
			ready = value;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public int Width()
        {
        	return ViewWidth;
        }
		[System.Runtime.CompilerServices.SpecialName]
		public int Height()
        {
        	return ViewHeight;
        }

		[System.Runtime.CompilerServices.SpecialName]
		public System.Windows.Media.Color BackgroundColorValue()
		{
			return BackgroundColor;
		}
		[System.Runtime.CompilerServices.SpecialName]
		public void SetBackgroundColor(System.Windows.Media.Color color)
		{
			BackgroundColor = color;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public ViewportBase Camera()
		{
			return Viewpoint;
		}
		[System.Runtime.CompilerServices.SpecialName]
		public void SetCamera(ViewportBase camera)
		{
			Viewpoint = camera;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public ImageCollection Sprite2()
        {
        	return Sprite;
        }

		/// <summary>
		/// Device stays null until InitializeResources runs, so glyph meshes built before Attach
		/// receive a null device.
		/// </summary>
		public D3DViewportBase()
		{
			ViewWidth = 300;
			ViewHeight = 300;
			IsLoaded = false;
			BackgroundColor = Colors.CornflowerBlue;
			
			FontSets = new Dictionary<System.Drawing.Font, StrokeCollection>();
			Device = null;
			
			LoadedFonts = new List<System.Drawing.Font>();

			FontRefs = new Dictionary<System.Drawing.Font, TextRenderer>();
			RenderResources = new List<BufferPool>();
			Surfaces = new List<RenderableBase>();
		}

		/// <summary>
		/// Order matters: resources must exist before LoadFontData, because each loaded mesh is
		/// built with the current Device and Scene.
		/// </summary>
		public void Attach(D3DImage image)
		{
			Image = image; NeedsRedraw = false;
			this.PreInitialize();
			this.InitializeResources();
			if (RenderState() != ViewSettings.Ready)
				this.OnLoadedComplete();
			this.LoadFontData();
		}
		public virtual void PreInitialize()
		{ }
		/// <summary>
		/// The base factories return null, so Device and Scene stay null unless a subclass
		/// overrides CreateState and CreateTexture.
		/// </summary>
		public virtual void InitializeResources()
		{
			Device = this.CreateState();
			Scene = this.CreateTexture();
			Sprite = new ImageCollection(this);
			Sprite.Reload();
		}
		/// <summary>
		/// Raises Loaded before releasing, so handlers still see live resources; IsLoaded is set
		/// first so the release below also saves font data.
		/// </summary>
		public virtual void OnLoadedComplete()
		{
			IsLoaded = true;
			this.OnLoaded(EventArgs.Empty);

			this.ReleaseResources();
			this.PostRelease();
		}
		/// <summary>
		/// Each resource is disposed and its reference nulled or its list cleared, so running this
		/// twice does not dispose anything a second time.
		/// </summary>
		public virtual void ReleaseResources()
        {
			foreach (System.Drawing.Font font in LoadedFonts)
				font.Dispose();
			LoadedFonts.Clear();

			if (Device != null)
			{
				Device.Dispose();
				Device = null;
			}
			if (Scene != null)
			{
				Scene.DisposeAll();
				Scene = null;
			}

			// Meshes are disposed per font before the save below; saving is skipped until
			// OnLoadedComplete has set IsLoaded.
			foreach (KeyValuePair<System.Drawing.Font, StrokeCollection> pair in FontSets)
				foreach (ToolpathMesh mesh in pair.Value)
					mesh.Dispose();
			
			if (IsLoaded)
				this.SaveFontData();
			// Clearing comes after the save, because SaveFontData walks FontSets and would write
			// nothing once it is empty.
			FontSets.Clear();
			if (Sprite != null)
			{
				Sprite.Dispose();
				Sprite = null;
			}

			foreach (KeyValuePair<System.Drawing.Font, TextRenderer> pair in FontRefs)
				pair.Value.Dispose();
			FontRefs.Clear();

			// Null entries are allowed in this list and are skipped.
			foreach (BufferPool pool in RenderResources)
			{
				if(pool != null)
					pool.DisposeAll();
			}
			RenderResources.Clear();

			foreach (RenderableBase surface in Surfaces)
				surface.Dispose();
			Surfaces.Clear();
		}
		public virtual void PostRelease()
        { }

		protected virtual void OnUpdate()
        {
        }

		protected virtual void OnInitialized(EventArgs e)
		{
			if (Initialized != null)
				Initialized(this, e);
		}
		/// <summary>
		/// After subscribers run, the lock flag is set, so the next TryUnlock reports that a frame
		/// was rendered.
		/// </summary>
		protected virtual void OnRendered(EventArgs e)
		{
			if (Rendered != null)
				Rendered(this, e);
			Lock();
		}
		protected virtual void OnClosing(EventArgs e)
        {
        	if(Closing != null)
        		Closing(this, e);
        }
		protected virtual void OnClosed(EventArgs e)
        {
        	if(Closed != null)
        		Closed(this, e);
        }
		protected virtual void OnUnloaded(EventArgs e)
        {
        	if(Unloaded != null)
        		Unloaded(this, e);
        }
		protected virtual void OnLoaded(EventArgs e)
		{
			if (Loaded != null)
				Loaded(this, e);
		}

		/// <summary>
		/// Subscribes five of the six events to the state object; Loaded is not bound here.
		/// </summary>
		public void BindEvents(ViewState state)
		{
			this.Rendered += state.OnViewRendered;
			this.Closing += state.OnViewClosing;
			this.Closed += state.OnViewClosed;
			this.Unloaded += state.OnViewUnloaded;
			this.Initialized += state.OnViewInitialized;
		}
		public void Lock()
		{
			lock (this)
				IsLocked = true;
		}
		/// <summary>
		/// Reads and clears the flag in one locked step, so a render between the two operations
		/// cannot be lost; true means a render happened since the previous call.
		/// </summary>
		protected bool TryUnlock()
		{
			bool wasLocked;
			lock (this)
			{
				wasLocked = IsLocked;
				IsLocked = false;
			}
			return wasLocked;
		}
		protected virtual void OnRendering(object sender, EventArgs e)
		{ }
		
    	/// <summary>
    	/// Sizes are truncated, not rounded: a width of 300.7 becomes 300. The redraw flag is set
    	/// only when WPF reports a real change.
    	/// </summary>
    	public void OnSizeChanged(System.Windows.SizeChangedInfo info)
    	{
    		this.ViewWidth = (int) info.NewSize.Width;
    		this.ViewHeight = (int) info.NewSize.Height;
    		if(info.HeightChanged || info.WidthChanged)
    			this.NeedsRedraw = true;
    	}
    	/// <summary>
    	/// Equal sizes are ignored, so repeated calls with the same size do not request a redraw.
    	/// </summary>
    	public void SetViewSize(int width, int height)
    	{
    		if(this.ViewWidth != width || this.ViewHeight != height)
    		{
    			this.ViewWidth = width;
    			this.ViewHeight = height;
    			this.NeedsRedraw = true;
    		}
    	}

		public virtual void LoadWorldMatrix()
		{ }
		public virtual void LoadViewMatrix()
		{ }
		public virtual void LoadProjectionMatrix()
		{ }
		public virtual void PushMatrix()
		{ }
		public virtual void PopMatrix()
		{ }
		public virtual void LoadIdentity()
		{ }

		public virtual void Scale(double x, double y, double z)
		{ }
		public virtual void Translate(Point3D offset)
		{ }
		public virtual void Translate(double x, double y, double z)
		{ }
		public virtual void TranslateLocal(Point3D offset)
		{ }
		public virtual void ScaleLocal(double x, double y, double z)
		{ }
		public virtual void ScaleWorld(double x, double y, double z)
		{ }
		public virtual void RotateAxisAngle(double x, double y, double z, double angle)
		{ }
		public virtual void RotateAxis(Point3D axis, double angle)
		{ }
		public virtual void RotateYawPitchRoll(double yaw, double pitch, double roll)
		{ }
		public virtual void RotateAxisLocalAngle(double x, double y, double z, double angle)
		{ }
		public virtual void RotateAxisLocal(Point3D axis, double angle)
		{ }
		public virtual void RotateLocal(double x, double y, double z)
		{ }

		public virtual void MultiplyMatrix(Matrix3D matrix)
		{
			this.MultiplyMatrix(ConvertMatrix(matrix));
		}
		public virtual void LoadMatrix(Matrix3D matrix)
		{
			this.LoadMatrix(ConvertMatrix(matrix));
		}
		public virtual void MultiplyMatrix(SlimDX.Matrix matrix)
		{ }
		public virtual void LoadMatrix(SlimDX.Matrix matrix)
		{ }

		public virtual void StoreWorldTransform()
		{ }
		public virtual void StoreViewTransform()
		{ }
		public virtual void StoreProjectionTransform()
		{ }

    	/// <summary>
    	/// Each Apply loads the stored matrix and then pops the matrix stack; RefreshScene pairs
    	/// ApplyWorld with a PushMatrix.
    	/// </summary>
    	public void ApplyView()
		{
			this.LoadViewMatrix();
			this.PopMatrix();
		}
		public void ApplyWorld()
		{
			this.LoadWorldMatrix();
			this.PopMatrix();
		}
		public void ApplyProjection()
		{
			this.LoadProjectionMatrix();
			this.PopMatrix();
		}
    	/// <summary>
    	/// Reset replaces the stored transform with identity by loading identity and storing it as
    	/// that transform.
    	/// </summary>
    	public void ResetView()
		{
			this.LoadIdentity();
			this.StoreViewTransform();
		}
    	public void ResetWorld()
		{
			this.LoadIdentity();
			this.StoreWorldTransform();
		}
    	public void ResetProjection()
		{
			this.LoadIdentity();
			this.StoreProjectionTransform();
		}
    	
		public virtual void LoadLookAt(SlimDX.Vector3 eye, SlimDX.Vector3 target, SlimDX.Vector3 up)
		{ }

		[System.Runtime.CompilerServices.SpecialName]
		public virtual SlimDX.Matrix WorldMatrix()
		{
			return SlimDX.Matrix.Identity;
		}

		public virtual void SetViewportTransform(int x, int y, int width, int height)
		{ }
		public virtual void SetFloatTransform(float a, float b, float c, float d)
		{ }
		public virtual void SetVectorTransform(float a, float b, float c, float d)
		{ }
		public virtual void SetProjectionTransform(float a, float b, float c, float d, float e, float f)
		{ }

		public void RefreshScene()
		{
			this.ApplyWorld();
			this.PushMatrix();
		}
    	/// <summary>
    	/// Needs a camera set through SetCamera, since Viewpoint is dereferenced without a check.
    	/// Translation is applied before the local zoom scale, then the result is stored as the
    	/// world transform.
    	/// </summary>
    	public void RenderScene()
    	{ 
    		this.Translate(Viewpoint.Origin);
    		this.ScaleLocal(Viewpoint.ZoomX, Viewpoint.ZoomY, Viewpoint.ZoomZ);
    		this.StoreWorldTransform();
    	}
    	public void ResetWorldTransform()
    	{
    		this.LoadIdentity();
    		this.StoreWorldTransform();
    	}

    	public SlimDX.Matrix ToMatrix(Matrix3D matrix)
		{
			return this.ConvertMatrix(matrix);
		}
		/// <summary>
		/// Each double is narrowed to float, so precision beyond float is lost; the result keeps
		/// the same element layout.
		/// </summary>
		public SlimDX.Matrix ConvertMatrix(Matrix3D matrix)
		{
			SlimDX.Matrix result = new SlimDX.Matrix();
			result.M11 = (float) matrix.M11;
			result.M12 = (float) matrix.M12;
			result.M13 = (float) matrix.M13;
			result.M14 = (float) matrix.M14;
			result.M21 = (float) matrix.M21;
			result.M22 = (float) matrix.M22;
			result.M23 = (float) matrix.M23;
			result.M24 = (float) matrix.M24;
			result.M31 = (float) matrix.M31;
			result.M32 = (float) matrix.M32;
			result.M33 = (float) matrix.M33;
			result.M34 = (float) matrix.M34;
			// WPF keeps the translation row in OffsetX, OffsetY and OffsetZ rather than M41 to
			// M43, so those properties fill the fourth row here.
			result.M41 = (float) matrix.OffsetX;
			result.M42 = (float) matrix.OffsetY;
			result.M43 = (float) matrix.OffsetZ;
			result.M44 = (float) matrix.M44;
			return result;
		}
				
		public virtual SlimDX.Matrix ViewMatrix()
		{ return SlimDX.Matrix.Identity; }
		public virtual SlimDX.Matrix ProjectionMatrix()
		{ return SlimDX.Matrix.Identity; }
		public virtual SlimDX.Matrix ProjectionTransform()
		{ return SlimDX.Matrix.Identity; }
				
		/// <summary>
		/// Primitive type codes passed to SetTopology and SetOffsetRange. The base class returns 0
		/// to 5; the Direct3D renderer returns the D3D values. Subclasses that override them must
		/// keep the values distinct.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public virtual int PointListType()
		{ return 0; }
		[System.Runtime.CompilerServices.SpecialName]
		public virtual int LineListType()
		{ return 1; }
		[System.Runtime.CompilerServices.SpecialName]
		public virtual int LineStripType()
		{ return 2; }
		[System.Runtime.CompilerServices.SpecialName]
		public virtual int TriangleListType()
		{ return 3; }
		[System.Runtime.CompilerServices.SpecialName]
		public virtual int TriangleStripType()
		{ return 4; }
		[System.Runtime.CompilerServices.SpecialName]
		public virtual int DirectXCapsQuery()
		{ return 5; }

		/// <summary>
		/// Buffer usage codes passed to the Create*Segment calls of the geometry manager: a
		/// write-only buffer and a dynamic one.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public virtual int LightCount()
		{ return 0; }
		[System.Runtime.CompilerServices.SpecialName]
		public virtual int TextureLimit()
		{ return 1; }

		[System.Runtime.CompilerServices.SpecialName]
		public virtual bool LightingEnabled()
		{ return false; }
		[System.Runtime.CompilerServices.SpecialName]
		public virtual void LightingEnabled(bool value)
		{ }
		[System.Runtime.CompilerServices.SpecialName]
		public virtual bool DepthEnabled()
		{ return false; }
		[System.Runtime.CompilerServices.SpecialName]
		public virtual void DepthEnabled(bool value)
		{ }
		[System.Runtime.CompilerServices.SpecialName]
		public virtual DisplayMode CullMode()
		{ return DisplayMode.None; }
		[System.Runtime.CompilerServices.SpecialName]
		public virtual void CullMode(DisplayMode value)
		{ }
		[System.Runtime.CompilerServices.SpecialName]
		public virtual System.Windows.Media.Color ForegroundColor2()
		{ return ForegroundColor; }
		[System.Runtime.CompilerServices.SpecialName]
		public virtual void AmbientColor(System.Windows.Media.Color color)
		{ ForegroundColor = color; }

		[System.Runtime.CompilerServices.SpecialName]
		public virtual bool AlphaBlendEnabled()
		{ return false; }
		[System.Runtime.CompilerServices.SpecialName]
		public virtual void AlphaBlendEnabled(bool value)
		{ }

		[System.Runtime.CompilerServices.SpecialName]
		public virtual bool NormalizeNormals()
		{ return false; }
		[System.Runtime.CompilerServices.SpecialName]
		public virtual void NormalizeNormals(bool value)
		{ }
		[System.Runtime.CompilerServices.SpecialName]
		public virtual bool AlphaTestEnabled()
		{ return false; }
		[System.Runtime.CompilerServices.SpecialName]
		public virtual void AlphaTestEnabled(bool value)
		{ }

		[System.Runtime.CompilerServices.SpecialName]
		public virtual RenderState2 SourceBlend()
		{ return RenderState2.None; }
		[System.Runtime.CompilerServices.SpecialName]
		public virtual void SourceBlend(RenderState2 value)
		{ }
		[System.Runtime.CompilerServices.SpecialName]
		public virtual RenderState2 DestinationBlend()
		{ return RenderState2.None; }
		[System.Runtime.CompilerServices.SpecialName]
		public virtual void SetDisplayMode(RenderState2 value)
		{ }
		[System.Runtime.CompilerServices.SpecialName]
		public virtual RenderState2 BlendOperation()
		{ return RenderState2.None; }
		[System.Runtime.CompilerServices.SpecialName]
		public virtual void BlendOperation(RenderState2 value)
		{ }
		[System.Runtime.CompilerServices.SpecialName]
		public virtual RenderState2 BlendSource()
		{ return RenderState2.None; }
		[System.Runtime.CompilerServices.SpecialName]
		public virtual void BlendSource(RenderState2 value)
		{ }
		[System.Runtime.CompilerServices.SpecialName]
		public virtual CullMode ColorSource()
		{ return Geometry.CullMode.None; }
		[System.Runtime.CompilerServices.SpecialName]
		public virtual void ColorSource(CullMode value)
		{ }

		[System.Runtime.CompilerServices.SpecialName]
		public virtual FillMode2 FillMode()
		{ return FillMode2.None; }
		[System.Runtime.CompilerServices.SpecialName]
		public virtual void FillMode(FillMode2 value)
		{ }

		[System.Runtime.CompilerServices.SpecialName]
		public virtual ZBufferMode ShadeMode()
		{ return ZBufferMode.None; }
		[System.Runtime.CompilerServices.SpecialName]
		public virtual void ShadeMode(ZBufferMode value)
		{ }

		[System.Runtime.CompilerServices.SpecialName]
		public virtual bool DeviceRenderState()
		{ return true; }
		[System.Runtime.CompilerServices.SpecialName]
		public virtual void SpecularEnabled(bool value)
		{ }
		
		public virtual void SetQuality(int quality)
		{ }
		public virtual void SetZoom(int zoom)
		{ }
		public virtual void SetClipPlane(int index, SlimDX.Vector3 point, SlimDX.Vector3 normal)
		{ }
		
		public void PlaceLight(int index, Point3D position, Point3D direction)
		{
			this.PlaceLight(index, new SlimDX.Vector3((float)position.X, (float)position.Y, (float)position.Z), new SlimDX.Vector3((float)direction.X, (float)direction.Y, (float)direction.Z));
		}
		public virtual void PlaceLight(int index, SlimDX.Vector3 position, SlimDX.Vector3 direction)
		{ }
		[System.Runtime.CompilerServices.SpecialName]
		public virtual ProjectionKind MinFilter()
		{ return ProjectionKind.Linear; }
		[System.Runtime.CompilerServices.SpecialName]
		public virtual void SetProjection(ProjectionKind value)
		{ }
		[System.Runtime.CompilerServices.SpecialName]
		public virtual ProjectionKind MagFilter()
		{ return ProjectionKind.Linear; }
		[System.Runtime.CompilerServices.SpecialName]
		public virtual void MagFilter(ProjectionKind value)
		{ }
		[System.Runtime.CompilerServices.SpecialName]
		public virtual ProjectionKind MipFilter()
		{ return ProjectionKind.Linear; }
		[System.Runtime.CompilerServices.SpecialName]
		public virtual void MipFilter(ProjectionKind value)
		{ }
		
		public virtual GeometryManager CreateState()
		{ return null; }
		public virtual BufferPool CreateTexture()
		{ return null; }
		
		public virtual TextPathRenderer CreateFont(System.Drawing.Font font)
		{ return null; }
		/// <summary>
		/// Bold chooses between Bold and Regular, then Italic is OR-ed in, so bold italic gives
		/// Bold|Italic.
		/// </summary>
		public TextPathRenderer CreateFontHandle(string name, double size, bool italic, bool bold)
		{
			System.Drawing.FontStyle style;
			if (bold)
				style = System.Drawing.FontStyle.Bold;
			else
				style = System.Drawing.FontStyle.Regular;
			if (italic)
				style |= System.Drawing.FontStyle.Italic;

			// Matching is case-insensitive. An exact match ends the search; otherwise each family
			// whose name starts with the query replaces fontName, and later iterations compare
			// against that replaced value. With no match the name passes through unchanged.
			string fontName = name.ToLower();
			System.Drawing.FontFamily[] families = System.Drawing.FontFamily.Families;
			for (int i = 0; i < families.Length; i++)
			{
				System.Drawing.FontFamily family = families[i];
				if (family.Name.ToLower() == fontName)
				{
					fontName = family.Name;
					break;
				}
				if (family.Name.ToLower().StartsWith(fontName))
					fontName = family.Name;
			}

			// Sized in millimeters and tracked in LoadedFonts so that ReleaseResources or
			// ClearFonts disposes it; the base CreateFont returns null.
			System.Drawing.Font font = new System.Drawing.Font(fontName, (float) size, style, System.Drawing.GraphicsUnit.Millimeter);
			LoadedFonts.Add(font);
			return this.CreateFont(font);
		}
		/// <summary>
		/// Returns null if building the mesh throws. Meshes are cached per font, then per code and
		/// color in the stroke collection.
		/// </summary>
		public ToolpathMesh GetGlyphMesh(System.Drawing.Font font, int code, System.Windows.Media.Color color)
		{
			StrokeCollection strokes = null;
			if (FontSets.ContainsKey(font))
				strokes = FontSets[font];
			else
			{
				// Without an exact key, any cached font with the same family name and style is
				// reused whatever its size, and font switches to that key so new meshes go into
				// that collection.
				foreach (var pair in FontSets)
				{
					if (pair.Key.FontFamily.Name == font.FontFamily.Name && pair.Key.Style == font.Style)
					{
						strokes = pair.Value; font = pair.Key;
						break;
					}
				}
			}
			if (strokes == null)
			{
				strokes = new StrokeCollection();
				FontSets.Add(font, strokes);
			}
			// A null result means no cached mesh exists yet for this code and color.
			ToolpathMesh mesh = strokes.GetOrAddStroke(code, color);
			if (mesh == null)
			{
				// The outline is taken from a 300-point copy of the font for detail, while the
				// mesh is built with the requested font size. Any exception leaves the result
				// null.
				try
				{
					System.Drawing.Font largeFont = new System.Drawing.Font(font.FontFamily, 300.0f, font.Style);
					GlyphCache glyphs = new GlyphCache(largeFont);
					StrokeBuilder glyph = glyphs.GetGlyph((char)code);
					mesh = new ToolpathMesh(Device, Scene, glyph, color, font.Size);
					strokes.Add(mesh);
					largeFont.Dispose();
				}
				catch
				{
					mesh = null;
				}
			}
			return mesh;
		}
		public virtual TextRenderer CreateTextRenderer(System.Drawing.Font font)
		{ return null; }
		/// <summary>
		/// Reference counted through the renderer's layer value. Every successful call adds one,
		/// and ReleaseTextRenderer takes one away. Callers must pair each call with exactly one
		/// release.
		/// </summary>
		public TextRenderer CreateTextRenderer(string name, double size, bool italic, bool bold)
		{
			// The font comes from the shared cache, so equal arguments yield a font that matches
			// an existing key.
			System.Drawing.Font font = this.CreateFont(name, size, italic, bold);
			// The first renderer whose key equals the font is reused and its count raised.
			foreach (KeyValuePair<System.Drawing.Font, TextRenderer> pair in FontRefs)
				if (pair.Key.Equals(font))
				{
					pair.Value.SetLayer(pair.Value.GetLayer() + 1);
					return pair.Value;
				}
			// The base factory returns null, so a subclass must override CreateTextRenderer(Font)
			// for this path to work.
			TextRenderer renderer = this.CreateTextRenderer(font);
			renderer.SetLayer(renderer.GetLayer() + 1);
			FontRefs[font] = renderer;
			return renderer;
		}
		/// <summary>
		/// Decrements first, then looks the renderer up by reference. With two acquisitions the
		/// layer goes 2 to 1 (kept) and then 1 to 0, when the renderer and its font are removed and
		/// disposed. A renderer not found in FontRefs is only decremented.
		/// </summary>
		public void ReleaseTextRenderer(TextRenderer renderer)
		{
			renderer.SetLayer(renderer.GetLayer() - 1);
			System.Drawing.Font font = null;
			foreach (KeyValuePair<System.Drawing.Font, TextRenderer> pair in FontRefs)
				if (pair.Value == renderer)
				{
					font = pair.Key;
					break;
				}
			if (font != null)
			{
				if (renderer.GetLayer() == 0)
				{
					FontRefs.Remove(font);
					// The font is also dropped from the static cache, so a later CreateFont with
					// the same arguments builds a new one.
					SharedFonts.Remove(font);
					renderer.Dispose();
					font.Dispose();
				}
			}
		}
		public System.Drawing.Font CreateFont(string name, double size, bool italic, bool bold)
		{
			// A null name, or one equal to a fixed string, is replaced with a fixed default family
			// name before lookup.
			if (name == null || name == StringDecoder.ResolveString3(1195819591))
				name = StringDecoder.DecodeString4(877434155);
			// A hit needs a case-sensitive family name match, a size equal after narrowing to
			// float, and the same italic and bold flags.
			foreach (System.Drawing.Font font in SharedFonts)
				if (font.FontFamily.Name == name)
					if ((float)size == font.Size)
						if (font.Italic == italic)
							if (font.Bold == bold)
								return font;
			System.Drawing.FontStyle style = System.Drawing.FontStyle.Regular;
			if (italic)
				style |= System.Drawing.FontStyle.Italic;
			if (bold)
				style |= System.Drawing.FontStyle.Bold;
			// Made in World units and cached statically; it stays cached until a text renderer
			// release removes it.
			System.Drawing.Font newFont = new System.Drawing.Font(name, (float)size, style, System.Drawing.GraphicsUnit.World);
			SharedFonts.Add(newFont);
			return newFont;
		}
		public double GetDescent(string name, double size, bool italic, bool bold)
		{
			// The size is narrowed through float so it compares equal to the cached font's float
			// size. The metric is design units times font size over em height: a descent of 434
			// with em height 2048 at size 10 gives about 2.12.
			System.Drawing.Font font = this.CreateFont(name, (double)((float)size), italic, bold);
			return font.FontFamily.GetCellDescent(font.Style) *
				font.Size / font.FontFamily.GetEmHeight(font.Style);
		}
		public double GetAscent(string name, double size, bool italic, bool bold)
		{
			System.Drawing.Font font = this.CreateFont(name, (double)((float)size), italic, bold);
			return font.FontFamily.GetCellAscent(font.Style) * 
				font.Size / font.FontFamily.GetEmHeight(font.Style);
		}
		public double GetLineSpacing(string name, double size, bool italic, bool bold)
		{
			System.Drawing.Font font = this.CreateFont(name, (double)((float)size), italic, bold);
			return font.FontFamily.GetLineSpacing(font.Style) *
				font.Size / font.FontFamily.GetEmHeight(font.Style);
		}
		/// <summary>
		/// Each cache file holds the family name, the italic and bold flags, the size as a float, a
		/// mesh count, and then that many mesh records, in the order SaveFontData writes them.
		/// </summary>
		public void LoadFontData()
		{
			// Both the data directory and its subdirectory are created if missing, so the file
			// search below never fails on a missing folder.
			string directory = AppPaths.GetDataDirectory() + StringDecoder.DecryptString(65596948);
			if (!Directory.Exists(AppPaths.GetDataDirectory()))
				Directory.CreateDirectory(AppPaths.GetDataDirectory());
			if (!Directory.Exists(directory))
				Directory.CreateDirectory(directory);
			DirectoryInfo directoryInfo = new DirectoryInfo(directory);
			FileInfo[] files = directoryInfo.GetFiles(StringDecoder.DecodeString4(877434154));
			for (int i = 0; i < files.Length; i++)
			{
				FileInfo file = files[i];

				StrokeCollection strokes = new StrokeCollection();
				FileStream stream = new FileStream(file.FullName, FileMode.Open);
				BinaryReader reader = new BinaryReader(stream);

				string familyName = reader.ReadString();
				bool italic = reader.ReadBoolean();
				bool bold = reader.ReadBoolean();
				float size = reader.ReadSingle();

				string message = StringDecoder.DecodeString2(673209611) + familyName;
				if (italic)
					message += StringDecoder.DecodeString2(673209610);
				if (bold)
					message += StringDecoder.DecodeString3(1419167715);
				message = string.Concat(new object[] { message, StringDecoder.ResolveString2(2082973742), size, StringDecoder.ResolveString2(2082974206) });
				Logger.Log(new object[] { message });

				System.Drawing.FontStyle style = System.Drawing.FontStyle.Regular;
				if (italic)
					style |= System.Drawing.FontStyle.Italic;
				if (bold)
					style |= System.Drawing.FontStyle.Bold;
				// Built with the default unit, unlike fonts from CreateFont; GlyphCache uses it to
				// supply kerning pairs.
				System.Drawing.Font font = new System.Drawing.Font(familyName, size, style);
				GlyphCache glyphs = new GlyphCache(font);
				int count = reader.ReadInt32();
				for (int j = 0; j < count; j++)
				{
					StrokeBuilder builder = new StrokeBuilder();
					// Each mesh gets the current Device and Scene, so these must already be set
					// when this runs.
					ToolpathMesh mesh = new ToolpathMesh(Device, Scene, builder, (double)size);
					mesh.ReadFrom(reader);
					// For each kerning pair whose second character equals the mesh's layer index,
					// the first character and kern amount are passed to the mesh's builder.
					for (int k = 0; k < glyphs.KerningPairs().Length; k++)
					{
						if (glyphs.KerningPairs()[k].wSecond == (short)mesh.LayerIndex())
							builder.SetValue(glyphs.KerningPairs()[k].wFirst, glyphs.KerningPairs()[k].iKernAmount);
					}
					strokes.Add(mesh);
				}

				// Called once all loaded meshes are added; SaveFontData writes only collections
				// whose HasCountChanged is true.
				strokes.SaveCount();
				FontSets.Add(font, strokes);
				reader.Close();
				stream.Close();
			}
			
			Logger.Log(new object[] { string.Concat(StringDecoder.DecodeString4(877434153), files.Length) });
		}
		/// <summary>
		/// Writes one file per font whose collection reports a changed count; unchanged collections
		/// are skipped and not counted in the logged total.
		/// </summary>
		public void SaveFontData()
		{
			string directory = AppPaths.GetDataDirectory() + StringDecoder.DecodeString2(673209605);
			if (!Directory.Exists(AppPaths.GetDataDirectory()))
				Directory.CreateDirectory(AppPaths.GetDataDirectory());
			if (!Directory.Exists(directory))
				Directory.CreateDirectory(directory);
			
			int savedCount = 0;
			foreach(KeyValuePair<System.Drawing.Font, StrokeCollection> pair in FontSets)
			{
				if(pair.Value.HasCountChanged() == false)
					continue;
				savedCount++;

				string message = StringDecoder.DecodeString3(1419167714) + pair.Key.FontFamily.Name;
				if(pair.Key.Italic == true)
					message += StringDecoder.ResolveString2(2082974205);
				if(pair.Key.Bold == true)
					message += StringDecoder.Decode(1825513860);
				message = string.Concat(new object[] { message, StringDecoder.DecodeString3(1419167741), pair.Key.Size, StringDecoder.DecodeString3(1419167740) });
				Logger.Log(new object[] { message });

				StrokeCollection strokes = pair.Value;
				// The file name is built from the family name and the italic and bold flags, with
				// fixed strings around them; size is not part of the name.
				string italicPart = pair.Key.Italic ? StringDecoder.DecodeString5(1122166433) : StringDecoder.DecodeString(1266591612);
				string boldPart = pair.Key.Bold ? StringDecoder.DecodeString2(673209604) : StringDecoder.ResolveString(1296867106);
				string path = string.Concat(new string[] { directory, StringDecoder.ResolveString(1296867060), pair.Key.FontFamily.Name, italicPart, boldPart, StringDecoder.DecodeString(1266591611) });

				// FileMode.Create truncates any existing file, so each save replaces the whole
				// cache file for that font.
				FileHelper.EnsureWritable(path);
				FileStream stream = new FileStream(path, FileMode.Create);
				BinaryWriter writer = new BinaryWriter(stream);
				writer.Write(pair.Key.FontFamily.Name);
				writer.Write(pair.Key.Italic);
				writer.Write(pair.Key.Bold);
				writer.Write(pair.Key.Size);

				// Only meshes that report not shared are written, and their count is written first
				// so LoadFontData knows how many records to read.
				StrokeCollection ownStrokes = new StrokeCollection();
				foreach (ToolpathMesh mesh in strokes)
				{
					if (mesh.IsShared() == false)
						ownStrokes.Add(mesh);
				}
				writer.Write(ownStrokes.Count);

				foreach (ToolpathMesh mesh in ownStrokes)
					mesh.WriteTo(writer);
				writer.Close();
				stream.Close();
			}
			
			Logger.Log(new object[] { string.Concat(StringDecoder.DecodeString3(1419167743), savedCount) });
		}
		/// <summary>
		/// Disposes and forgets only the fonts from CreateFontHandle; shared fonts and text
		/// renderers are left alone.
		/// </summary>
		public void ClearFonts()
		{
			foreach (System.Drawing.Font font in this.LoadedFonts)
			{
				font.Dispose();
			}
			this.LoadedFonts.Clear();
		}

		public virtual ImageResource CreateText(string text)
		{ return null; }
    	public virtual void SetMaterial(SlimDX.Direct3D9.Material material)
		{ }
    	public virtual void SetLight(int index, SlimDX.Direct3D9.Light light)
    	{ }
    	public virtual void EnableLight(int index)
    	{ }
    	public virtual void DisableLight(int index)
    	{ }

		/// <summary>
		/// Tracked so that ReleaseResources disposes it; the base CreateRenderer returns null.
		/// </summary>
		public RenderableBase CreateSurface()
		{
			RenderableBase surface = this.CreateRenderer();
			Surfaces.Add(surface);
			return surface;
		}
		/// <summary>
		/// Disposes before removing; a surface not in the list is still disposed.
		/// </summary>
		public void DisposeSurface(RenderableBase surface)
		{
			surface.Dispose();
			Surfaces.Remove(surface);
		}
		protected virtual RenderableBase CreateRenderer()
		{ return null; }
	}
}
