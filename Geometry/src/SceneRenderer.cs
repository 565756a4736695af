/*
 * Base renderer that hosts a WPF D3DImage surface and owns the font, glyph, text-renderer and
 * primitive resources drawn into it; most drawing and render-state members are overridable no-ops
 * returning defaults. AttachSurface drives setup: PrepareSurface, then CreateOverlay builds the
 * device objects and overlay folder, then StartRendering runs only when Quality is non-default,
 * and finally LoadFonts reads per-font glyph caches from disk into FontEntries. StartRendering
 * raises Initialized and then calls ReleaseResources, which writes changed glyph caches back
 * through SaveFontCache only while IsReady is set, before clearing every collection. Text
 * renderers are reference-counted through their Layer value, and fonts made by GetFont are shared
 * by all instances through the static SharedFonts list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Media3D;
using Color = System.Windows.Media.Color;
using Font = System.Drawing.Font;
using FontFamily = System.Drawing.FontFamily;
using FontStyle = System.Drawing.FontStyle;
using GraphicsUnit = System.Drawing.GraphicsUnit;
using Light = SlimDX.Direct3D9.Light;
using Material = SlimDX.Direct3D9.Material;
using Matrix = SlimDX.Matrix;
using Vector3 = SlimDX.Vector3;

namespace Geometry
{
	public partial class SceneRenderer
	{
		/// <summary>
		/// WPF image supplied by AttachSurface; this class only stores it.
		/// </summary>
		protected D3DImage Surface;

		/// <summary>
		/// Set by StartRendering; ReleaseResources saves the glyph cache only while it is true.
		/// </summary>
		protected bool IsReady;

		/// <summary>
		/// One-shot flag, guarded by a lock on this instance: RenderFrame sets it and
		/// TryAcquireDevice reads and clears it.
		/// </summary>
		protected bool IsDeviceLocked;

		/// <summary>
		/// Set when OnSizeChanged or Resize sees a new size; AttachSurface clears it.
		/// </summary>
		protected bool IsDirty;

		public int Width { get; protected set; }

		public int Height { get; protected set; }

		public Color BackgroundColor { get; set; }

		public ViewportBase Camera { get; set; }

		/// <summary>
		/// Glyph renderer lists keyed by Font. GetGlyphRenderer and LoadFonts fill it,
		/// SaveFontCache writes it to disk and ReleaseResources empties it.
		/// </summary>
		protected Dictionary<Font, SwatchList> FontEntries;

		/// <summary>
		/// Built by the overridable CreateStateBlock in CreateOverlay (null in this base class) and
		/// handed to every GlyphRenderer.
		/// </summary>
		protected BufferManager Device;

		/// <summary>
		/// Built by CreateVertexBuffer in CreateOverlay and handed to every GlyphRenderer together
		/// with Device.
		/// </summary>
		protected BufferFactory ActiveTarget;

		/// <summary>
		/// Fonts made by the name-based CreateTextModel overload; this class disposes them in
		/// ReleaseResources and ClearLoadedFonts.
		/// </summary>
		protected List<Font> LoadedFonts;

		public AssetFolder Overlay { get; protected set; }

		protected Color HighlightColor;

		/// <summary>
		/// One text renderer per Font; its Layer value counts the current GetTextRenderer callers.
		/// </summary>
		protected Dictionary<Font, TextRendererBase> FontHandles;

		/// <summary>
		/// Targets disposed with DisposeAll on release; null entries are skipped.
		/// </summary>
		protected List<BufferFactory> RenderTargets;

		/// <summary>
		/// Primitives registered by CreateResource and disposed together in ReleaseResources.
		/// </summary>
		protected List<RenderPrimitive> Resources;

		/// <summary>
		/// Static, so every renderer instance sees the same Font objects: GetFont returns a cached
		/// object for a matching name, size and style, and ReleaseFont removes it.
		/// </summary>
		protected static List<Font> SharedFonts = new List<Font>();

		private RenderStatus quality;

		private bool isPaused;

		public event EventHandler Initialized;

		public event EventHandler Rendering;

		public event EventHandler Rendered;

		public event EventHandler FrameStarted;

		public event EventHandler FrameEnded;

		public event EventHandler Closing;

		/// <summary>
		/// Defaults to a 300 by 300 surface; Device stays null until CreateOverlay runs.
		/// </summary>
		public SceneRenderer()
		{
			Width = 300;
			Height = 300;
			IsReady = false;
			BackgroundColor = StrokeRenderer.SelectNamedColor(361, 346);
			FontEntries = new Dictionary<Font, SwatchList>();
			Device = null;
			LoadedFonts = new List<Font>();
			FontHandles = new Dictionary<Font, TextRendererBase>();
			RenderTargets = new List<BufferFactory>();
			Resources = new List<RenderPrimitive>();
		}

		public RenderStatus Quality
		{
			get
			{
				return quality;
			}
			protected set
			{
				quality = value;
			}
		}

		public bool IsPaused
		{
			get
			{
				return isPaused;
			}
			protected set
			{
				isPaused = value;
			}
		}

		/// <summary>
		/// Setup order matters: device objects and the overlay must exist before StartRendering,
		/// and LoadFonts runs last so the glyph lists it loads survive the ReleaseResources call
		/// inside StartRendering.
		/// </summary>
		public void AttachSurface(D3DImage surface)
		{
			Surface = surface;
			IsDirty = false;
			PrepareSurface();
			CreateOverlay();
			// StartRendering is skipped while Quality still holds its default value.
			if (Quality != default(RenderStatus))
			{
				StartRendering();
			}
			LoadFonts();
		}

		public virtual void PrepareSurface()
		{
		}

		/// <summary>
		/// Device and ActiveTarget are created before the overlay folder, which receives this
		/// renderer and is reloaded straight away.
		/// </summary>
		public virtual void CreateOverlay()
		{
			Device = CreateStateBlock();
			ActiveTarget = CreateVertexBuffer();
			Overlay = new AssetFolder(this);
			Overlay.Reload();
		}

		/// <summary>
		/// IsReady is set before ReleaseResources so that the release writes changed glyph caches
		/// to disk; Initialized handlers run before anything is released.
		/// </summary>
		public virtual void StartRendering()
		{
			IsReady = true;
			OnInitialized(EventArgs.Empty);
			ReleaseResources();
			PostStart();
		}

		/// <summary>
		/// Disposes and clears every owned resource in a fixed order; each field that is released
		/// is set to null so a second call does not dispose it again.
		/// </summary>
		public virtual void ReleaseResources()
		{
			foreach (Font loadedFont in LoadedFonts)
			{
				loadedFont.Dispose();
			}
			LoadedFonts.Clear();
			if (Device != null)
			{
				Device.Dispose();
				Device = null;
			}
			if (ActiveTarget != null)
			{
				ActiveTarget.DisposeAll();
				ActiveTarget = null;
			}
			foreach (KeyValuePair<Font, SwatchList> fontEntry in FontEntries)
			{
				foreach (GlyphRenderer current in fontEntry.Value)
				{
					current.Dispose();
				}
			}
			// SaveFontCache runs after the glyph renderers are disposed but before FontEntries is
			// cleared, because it reads the entries.
			if (IsReady)
			{
				SaveFontCache();
			}
			FontEntries.Clear();
			if (Overlay != null)
			{
				Overlay.Dispose();
				Overlay = null;
			}
			foreach (KeyValuePair<Font, TextRendererBase> current2 in FontHandles)
			{
				current2.Value.Dispose();
			}
			FontHandles.Clear();
			foreach (BufferFactory current3 in RenderTargets)
			{
				if (current3 == null)
				{
					continue;
				}
				current3.DisposeAll();
			}
			RenderTargets.Clear();
			foreach (RenderPrimitive current4 in Resources)
			{
				current4.Dispose();
			}
			Resources.Clear();
		}

		public virtual void PostStart()
		{
		}

		protected virtual void OnDeviceReset()
		{
		}

		protected virtual void OnRendering(EventArgs e)
		{
			if (Rendering != null)
			{
				Rendering(this, e);
			}
		}

		/// <summary>
		/// After the Rendered handlers, RenderFrame sets the device flag for the next
		/// TryAcquireDevice.
		/// </summary>
		protected virtual void OnRendered(EventArgs e)
		{
			if (Rendered != null)
			{
				Rendered(this, e);
			}
			RenderFrame();
		}

		protected virtual void OnFrameStarted(EventArgs e)
		{
			if (FrameStarted != null)
			{
				FrameStarted(this, e);
			}
		}

		protected virtual void OnFrameEnded(EventArgs e)
		{
			if (FrameEnded != null)
			{
				FrameEnded(this, e);
			}
		}

		protected virtual void OnClosing(EventArgs e)
		{
			if (Closing != null)
			{
				Closing(this, e);
			}
		}

		protected virtual void OnInitialized(EventArgs e)
		{
			if (Initialized != null)
			{
				Initialized(this, e);
			}
		}

		/// <summary>
		/// Wires each event to the presenter handler as written, for example FrameStarted to
		/// OnDeviceLost; each call adds another subscription, so calling it twice makes every
		/// handler run twice per event.
		/// </summary>
		public void BindEvents(CipherBase presenter)
		{
			Rendered += presenter.OnDeviceAttached;
			FrameStarted += presenter.OnDeviceLost;
			FrameEnded += presenter.OnDeviceRestored;
			Closing += presenter.OnViewReset;
			Rendering += presenter.OnRenderFrame;
		}

		/// <summary>
		/// Only raises the flag; TryAcquireDevice consumes it.
		/// </summary>
		public void RenderFrame()
		{
			lock (this)
			{
				IsDeviceLocked = true;
			}
		}

		/// <summary>
		/// Returns true at most once per RenderFrame: two RenderFrame calls and then two
		/// TryAcquireDevice calls give true, then false.
		/// </summary>
		protected bool TryAcquireDevice()
		{
			bool result;
			lock (this)
			{
				result = IsDeviceLocked;
				IsDeviceLocked = false;
			}
			return result;
		}

		protected virtual void OnDeviceEvent(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// The size is always copied, truncated to whole pixels (300.7 becomes 300); the dirty flag
		/// is raised only when WPF reports a real change.
		/// </summary>
		public void OnSizeChanged(SizeChangedInfo info)
		{
			Width = (int)info.NewSize.Width;
			Height = (int)info.NewSize.Height;
			if (info.WidthChanged || info.HeightChanged)
			{
				IsDirty = true;
			}
		}

		/// <summary>
		/// Calling it with the current size changes nothing and leaves IsDirty as it was.
		/// </summary>
		public void Resize(int width, int height)
		{
			if (Width != width || Height != height)
			{
				Width = width;
				Height = height;
				IsDirty = true;
			}
		}

		public virtual void OnViewportChanged()
		{
		}

		public virtual void OnCameraChanged()
		{
		}

		public virtual void OnLightChanged()
		{
		}

		public virtual void OnMaterialChanged()
		{
		}

		public virtual void OnSceneChanged()
		{
		}

		public virtual void OnProjectionChanged()
		{
		}

		public virtual void SetPosition(double x, double y, double z)
		{
		}

		public virtual void SetPosition(Point3D position)
		{
		}

		public virtual void TranslateLocal(double x, double y, double z)
		{
		}

		public virtual void SetOrigin(Point3D origin)
		{
		}

		public virtual void Scale(double x, double y, double z)
		{
		}

		public virtual void RotateYawPitchRoll(double x, double y, double z)
		{
		}

		public virtual void SetRotationAxis(double x, double y, double z, double angle)
		{
		}

		public virtual void SetRadius(Point3D center, double radius)
		{
		}

		public virtual void SetTarget(double x, double y, double z)
		{
		}

		public virtual void RotateAxisLocal(double x, double y, double z, double angle)
		{
		}

		public virtual void SetOffset(Point3D point, double offset)
		{
		}

		public virtual void Translate(double x, double y, double z)
		{
		}

		/// <summary>
		/// Converts the WPF matrix and passes it to MultiplyMatrix; SetViewTransform uses
		/// MultiplyMatrixLocal instead.
		/// </summary>
		public virtual void SetWorldTransform(Matrix3D matrix)
		{
			MultiplyMatrix(ConvertMatrix(matrix));
		}

		public virtual void SetViewTransform(Matrix3D matrix)
		{
			MultiplyMatrixLocal(ConvertMatrix(matrix));
		}

		public virtual void MultiplyMatrix(Matrix matrix)
		{
		}

		public virtual void MultiplyMatrixLocal(Matrix matrix)
		{
		}

		public virtual void OnProjectionUpdated()
		{
		}

		public virtual void OnViewUpdated()
		{
		}

		public virtual void OnWorldUpdated()
		{
		}

		/// <summary>
		/// Each combined update calls one specific hook and then OnSceneChanged, so overrides of
		/// OnSceneChanged see the hook's result.
		/// </summary>
		public void UpdateCameraAndScene()
		{
			OnCameraChanged();
			OnSceneChanged();
		}

		public void UpdateViewAndScene()
		{
			OnViewportChanged();
			OnSceneChanged();
		}

		public void UpdateLightAndScene()
		{
			OnLightChanged();
			OnSceneChanged();
		}

		public void UpdateProjectionAndView()
		{
			OnProjectionChanged();
			OnViewUpdated();
		}

		/// <summary>
		/// Calls the same pair of hooks, in the same order, as RefreshWorldAndProjection.
		/// </summary>
		public void UpdateViewAndProjection()
		{
			OnProjectionChanged();
			OnProjectionUpdated();
		}

		public void UpdateProjectionAndWorld()
		{
			OnProjectionChanged();
			OnWorldUpdated();
		}

		public virtual void LookAt(Vector3 eye, Vector3 target, Vector3 up)
		{
		}

		public virtual Matrix WorldMatrix
		{
			get
			{
				return Matrix.Identity;
			}
		}

		public virtual void SetViewport(int x, int y, int width, int height)
		{
		}

		public virtual void SetPerspective(float fieldOfView, float aspectRatio, float nearPlane, float farPlane)
		{
		}

		public virtual void SetOrthographic(float width, float height, float nearPlane, float farPlane)
		{
		}

		public virtual void SetOrthographicOffCenter(float left, float right, float bottom, float top, float nearPlane, float farPlane)
		{
		}

		public void RefreshViewAndMaterial()
		{
			UpdateViewAndScene();
			OnMaterialChanged();
		}

		/// <summary>
		/// Camera must be set before this call; its origin is applied first, then its three scale
		/// factors, then OnProjectionUpdated.
		/// </summary>
		public void ApplyCameraState()
		{
			SetPosition(Camera.Origin);
			Scale(Camera.get_ScaleX(), Camera.get_ScaleY(), Camera.get_ScaleZ());
			OnProjectionUpdated();
		}

		public void RefreshWorldAndProjection()
		{
			OnProjectionChanged();
			OnProjectionUpdated();
		}

		public Matrix ToSlimMatrix(Matrix3D matrix)
		{
			return ConvertMatrix(matrix);
		}

		/// <summary>
		/// Copies element by element with double narrowed to float. Matrix3D keeps its translation
		/// in OffsetX/Y/Z in the fourth row, which maps to M41 to M43, so no transpose is needed.
		/// </summary>
		private Matrix ConvertMatrix(Matrix3D matrix)
		{
			Matrix result = default(Matrix);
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

		public virtual Matrix GetViewMatrix()
		{
			return Matrix.Identity;
		}

		public virtual Matrix GetProjectionMatrix()
		{
			return Matrix.Identity;
		}

		public virtual Matrix GetTextureMatrix()
		{
			return Matrix.Identity;
		}

		/// <summary>
		/// The sampler and blend getters return fixed integers in this base class; overrides supply
		/// real values.
		/// </summary>
		public virtual int MinFilter
		{
			get
			{
				return 0;
			}
		}

		public virtual int MagFilter
		{
			get
			{
				return 1;
			}
		}

		public virtual int MipFilter
		{
			get
			{
				return 2;
			}
		}

		public virtual int AddressU
		{
			get
			{
				return 3;
			}
		}

		public virtual int AddressV
		{
			get
			{
				return 4;
			}
		}

		public virtual int AddressW
		{
			get
			{
				return 5;
			}
		}

		public virtual int SourceBlend
		{
			get
			{
				return 0;
			}
		}

		public virtual int DestBlend
		{
			get
			{
				return 1;
			}
		}

		public virtual bool ZEnable
		{
			get
			{
				return false;
			}
			set
			{
			}
		}

		public virtual bool ZWrite
		{
			get
			{
				return false;
			}
			set
			{
			}
		}

		public virtual CullMode CullMode
		{
			get
			{
				return default(CullMode);
			}
			set
			{
			}
		}

		/// <summary>
		/// The only render-state property here that keeps what is assigned, in HighlightColor.
		/// </summary>
		public virtual Color Color
		{
			get
			{
				return HighlightColor;
			}
			set
			{
				HighlightColor = value;
			}
		}

		public virtual bool Lighting
		{
			get
			{
				return false;
			}
			set
			{
			}
		}

		public virtual bool Fog
		{
			get
			{
				return false;
			}
			set
			{
			}
		}

		public virtual bool Specular
		{
			get
			{
				return false;
			}
			set
			{
			}
		}

		public virtual CullMode2 FillMode
		{
			get
			{
				return default(CullMode2);
			}
			set
			{
			}
		}

		public virtual CullMode2 ShadeMode
		{
			get
			{
				return default(CullMode2);
			}
			set
			{
			}
		}

		public virtual CullMode2 AlphaOp
		{
			get
			{
				return default(CullMode2);
			}
			set
			{
			}
		}

		public virtual CullMode2 ColorOp
		{
			get
			{
				return default(CullMode2);
			}
			set
			{
			}
		}

		public virtual MaterialColorSource Ambient
		{
			get
			{
				return default(MaterialColorSource);
			}
			set
			{
			}
		}

		public virtual FillStyle MaterialSource
		{
			get
			{
				return default(FillStyle);
			}
			set
			{
			}
		}

		public virtual SamplerStage Projection
		{
			get
			{
				return default(SamplerStage);
			}
			set
			{
			}
		}

		public virtual bool IsEnabled
		{
			get
			{
				return true;
			}
			set
			{
			}
		}

		public virtual void SetStage(int stage)
		{
		}

		public virtual void SetLevel(int level)
		{
		}

		/// <summary>
		/// Narrows the WPF points to float vectors and forwards them to the overridable overload.
		/// </summary>
		public void SetLightVectors(int index, Point3D position, Point3D direction)
		{
			SetLightVectors(index, new Vector3((float)position.X, (float)position.Y, (float)position.Z), new Vector3((float)direction.X, (float)direction.Y, (float)direction.Z));
		}

		public virtual void SetLightVectors(int index, Vector3 position, Vector3 direction)
		{
		}

		public virtual ShadeMode2 Blend
		{
			get
			{
				return ShadeMode2.Modulate;
			}
			set
			{
			}
		}

		public virtual ShadeMode2 SecondBlend
		{
			get
			{
				return ShadeMode2.Modulate;
			}
			set
			{
			}
		}

		public virtual ShadeMode2 ThirdBlend
		{
			get
			{
				return ShadeMode2.Modulate;
			}
			set
			{
			}
		}

		public virtual BufferManager CreateStateBlock()
		{
			return null;
		}

		public virtual BufferFactory CreateVertexBuffer()
		{
			return null;
		}

		public virtual TextModel CreateTextModel(Font font)
		{
			return null;
		}

		public virtual TextModel CreateTextModel(VectorFontLoader loader)
		{
			return null;
		}

		/// <summary>
		/// Exact case-insensitive family name matches win and stop the search; otherwise the last
		/// installed family whose name contains the text is used. Searching "arial" over "Arial
		/// Black" then "Arial" first takes "Arial Black", then stops at "Arial". With no match the
		/// lowercased name goes to Font.
		/// </summary>
		public TextModel CreateTextModel(string name, double size, bool italic, bool bold)
		{
			FontStyle fontStyle = FontStyle.Regular;
			if (bold)
			{
				fontStyle = FontStyle.Bold;
			}
			if (italic)
			{
				fontStyle |= FontStyle.Italic;
			}
			string familyName = name.ToLower();
			FontFamily[] families = FontFamily.Families;
			for (int i = 0; i < families.Length; i++)
			{
				FontFamily fontFamily = families[i];
				if (fontFamily.Name.ToLower() == familyName)
				{
					familyName = fontFamily.Name;
					break;
				}
				if (fontFamily.Name.ToLower().Contains(familyName))
				{
					familyName = fontFamily.Name;
				}
			}
			// Sized in millimetres and kept in LoadedFonts, so this renderer disposes it.
			Font font3 = new Font(familyName, (float)size, fontStyle, GraphicsUnit.Millimeter);
			LoadedFonts.Add(font3);
			return CreateTextModel(font3);
		}

		/// <summary>
		/// Looks up the exact Font first, then any cached Font with the same family and style at
		/// any size, and uses that cached key instead. A new list is created only when neither
		/// matches.
		/// </summary>
		public GlyphRenderer GetGlyphRenderer(Font font, int character, Color color)
		{
			SwatchList strokes = null;
			GlyphRenderer renderer = null;
			if (FontEntries.ContainsKey(font))
			{
				strokes = FontEntries[font];
			}
			else
			{
				foreach (KeyValuePair<Font, SwatchList> entry in FontEntries)
				{
					if (entry.Key.FontFamily.Name == font.FontFamily.Name && entry.Key.Style == font.Style)
					{
						strokes = entry.Value;
						font = entry.Key;
						break;
					}
				}
			}
			if (strokes == null)
			{
				strokes = new SwatchList();
				FontEntries.Add(font, strokes);
			}
			// A null result means no stored renderer for this character and colour, so one is
			// built below.
			renderer = strokes.FindOrAdd(character, color);
			if (renderer == null)
			{
				try
				{
					// The outline is taken from a 300-unit copy of the font; the real size is
					// passed separately to GlyphRenderer.
					Font glyphFont = new Font(font.FontFamily, 300f, font.Style);
					GlyphCache glyphCache = new GlyphCache(glyphFont);
					PathGeometry glyph = glyphCache.GetGlyph((char)character);
					// The size passed is that of the cached key Font when a family and style match
					// replaced the argument.
					renderer = new GlyphRenderer(Device, ActiveTarget, glyph, color, font.Size);
					strokes.Add(renderer);
					glyphFont.Dispose();
				}
				catch
				{
					renderer = null;
				}
			}
			return renderer;
		}

		public virtual TextRendererBase CreateTextRenderer(Font font)
		{
			return null;
		}

		/// <summary>
		/// Uses Font.Equals against the keys and increments Layer as a reference count. A new entry
		/// needs an override of CreateTextRenderer, because the base returns null and Layer is then
		/// read on the result.
		/// </summary>
		public TextRendererBase GetTextRenderer(string name, double size, bool italic, bool bold)
		{
			Font font = GetFont(name, size, italic, bold);
			foreach (KeyValuePair<Font, TextRendererBase> item in FontHandles)
			{
				if (!font.Equals(item.Key))
				{
					continue;
				}
				TextRendererBase value = item.Value;
				value.Layer = value.Layer + 1;
				return item.Value;
			}
			TextRendererBase textRenderer = CreateTextRenderer(font);
			textRenderer.Layer = textRenderer.Layer + 1;
			FontHandles[font] = textRenderer;
			return textRenderer;
		}

		/// <summary>
		/// Counts down Layer. At zero the renderer and its Font are removed and disposed, including
		/// from SharedFonts: two GetTextRenderer calls give 2, two ReleaseFont calls reach 0 and
		/// free both.
		/// </summary>
		public void ReleaseFont(TextRendererBase renderer)
		{
			renderer.Layer = renderer.Layer - 1;
			Font font = null;
			foreach (KeyValuePair<Font, TextRendererBase> item in FontHandles)
			{
				if (item.Value == renderer)
				{
					font = item.Key;
					break;
				}
			}
			if (font != null && renderer.Layer == 0)
			{
				FontHandles.Remove(font);
				SharedFonts.Remove(font);
				renderer.Dispose();
				font.Dispose();
			}
		}

		/// <summary>
		/// A null name and one specific name are replaced by a default before the cache lookup,
		/// which compares name, size, italic and bold.
		/// </summary>
		public Font GetFont(string name, double size, bool italic, bool bold)
		{
			if (name == null || name == StringDecoder.DecryptString2(920046895))
			{
				name = StringDecoder.DecryptString3(871139967);
			}
			foreach (Font item in SharedFonts)
			{
				if (item.Name == name && item.Size == (float)size && item.Italic == italic && item.Bold == bold)
				{
					return item;
				}
			}
			FontStyle fontStyle = FontStyle.Regular;
			if (italic)
			{
				fontStyle |= FontStyle.Italic;
			}
			if (bold)
			{
				fontStyle |= FontStyle.Bold;
			}
			// If the requested style is refused, Regular, then Bold, then Italic are tried. Sizes
			// are in world units.
			try
			{
				Font font = new Font(name, (float)size, fontStyle, GraphicsUnit.World);
				SharedFonts.Add(font);
				return font;
			}
			catch (ArgumentException)
			{
				try
				{
					Font font2 = new Font(name, (float)size, FontStyle.Regular, GraphicsUnit.World);
					SharedFonts.Add(font2);
					return font2;
				}
				catch (ArgumentException)
				{
					try
					{
						Font font3 = new Font(name, (float)size, FontStyle.Bold, GraphicsUnit.World);
						SharedFonts.Add(font3);
						return font3;
					}
					catch (ArgumentException)
					{
						Font font4 = new Font(name, (float)size, FontStyle.Italic, GraphicsUnit.World);
						SharedFonts.Add(font4);
						return font4;
					}
				}
			}
			catch (Exception)
			{
				return GetFont(StringDecoder.DecryptString(428062884), size, italic, bold);
			}
		}

		/// <summary>
		/// Scales the family's design-unit metric to the font size: a descent of 434 with an em
		/// height of 2048 at size 12 gives about 2.54.
		/// </summary>
		public double GetTextDescent(string name, double size, bool italic, bool bold)
		{
			Font font = GetFont(name, size, italic, bold);
			return font.FontFamily.GetCellDescent(font.Style) * font.Size / font.FontFamily.GetEmHeight(font.Style);
		}

		public double GetTextAscent(string name, double size, bool italic, bool bold)
		{
			Font font = GetFont(name, size, italic, bold);
			return font.FontFamily.GetCellAscent(font.Style) * font.Size / font.FontFamily.GetEmHeight(font.Style);
		}

		public double GetTextLineSpacing(string name, double size, bool italic, bool bold)
		{
			Font font = GetFont(name, size, italic, bold);
			return font.FontFamily.GetLineSpacing(font.Style) * font.Size / font.FontFamily.GetEmHeight(font.Style);
		}

		/// <summary>
		/// Each cache file is read in the order SaveFontCache writes it: family name, italic, bold,
		/// size as float, glyph count, then one ReadState record per glyph.
		/// </summary>
		public void LoadFonts()
		{
			string path = AppPaths.GetProgDir() + StringDecoder.DecryptString4(1188681361);
			if (!Directory.Exists(AppPaths.GetProgDir()))
			{
				Directory.CreateDirectory(AppPaths.GetProgDir());
			}
			if (!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}
			DirectoryInfo directoryInfo = new DirectoryInfo(path);
			FileInfo[] files = directoryInfo.GetFiles(StringDecoder.DecryptString3(871139966));
			FileInfo[] cacheFiles = files;
			foreach (FileInfo fileInfo in cacheFiles)
			{
				SwatchList strokes = new SwatchList();
				FileStream input = new FileStream(fileInfo.FullName, FileMode.Open);
				BinaryReader binaryReader = new BinaryReader(input);
				try
				{
					string familyName = binaryReader.ReadString();
					bool italic = binaryReader.ReadBoolean();
					bool bold = binaryReader.ReadBoolean();
					float size = binaryReader.ReadSingle();
					string text = StringDecoder.DecodeText(1401823155) + familyName;
					if (italic)
					{
						text = text + StringDecoder.DecodeText(1401823156);
					}
					if (bold)
					{
						text = text + StringDecoder.DecryptString(428063040);
					}
					text = string.Concat(new object[] { text, StringDecoder.ResolveCachedString(1265196620), size, StringDecoder.ResolveCachedString(1265196621) });
					FileLogger.Write(new object[] { text });
					FontStyle fontStyle = FontStyle.Regular;
					if (italic)
					{
						fontStyle |= FontStyle.Italic;
					}
					if (bold)
					{
						fontStyle |= FontStyle.Bold;
					}
					// Font is compared by value, so a second file for the same font makes
					// FontEntries.Add throw and takes the catch path.
					Font key = new Font(familyName, size, fontStyle);
					GlyphCache glyphCache = new GlyphCache(key);
					int glyphCount = binaryReader.ReadInt32();
					for (int j = 0; j < glyphCount; j++)
					{
						PathGeometry glyph = new PathGeometry();
						GlyphRenderer renderer = new GlyphRenderer(Device, ActiveTarget, glyph, size);
						renderer.ReadState(binaryReader);
						// Each kerning pair whose second character equals the glyph's VertexCount,
						// cast to short, stores the first character and kern amount on the glyph.
						for (int k = 0; k < glyphCache.KerningPairs().Length; k++)
						{
							if (glyphCache.KerningPairs()[k].wSecond == (short)renderer.VertexCount)
							{
								glyph.SetCachedValue(glyphCache.KerningPairs()[k].wFirst, glyphCache.KerningPairs()[k].iKernAmount);
							}
						}
						strokes.Add(renderer);
					}
					strokes.SaveCount();
					FontEntries.Add(key, strokes);
					binaryReader.Close();
					input.Close();
				}
				catch (Exception ex)
				{
					binaryReader.Close();
					input.Close();
					string str = StringDecoder.DecodeString3(1596659677) + fileInfo.FullName;
					str += StringDecoder.DecryptString(428062736);
					str += ex.Message;
					FileLogger.Write(new object[] { str });
					File.Delete(fileInfo.FullName);
				}
			}
			// Logs the number of files found, whether or not each one loaded.
			FileLogger.Write(new object[] { StringDecoder.DecryptString2(920046834) + files.Length });
		}

		/// <summary>
		/// Writes only the entries whose lists report HasChanged. The file name is built from the
		/// family name plus italic and bold parts, and any existing file is deleted before it is
		/// recreated.
		/// </summary>
		public void SaveFontCache()
		{
			string path = AppPaths.GetProgDir() + StringDecoder.DecodeText(1401823157);
			if (!Directory.Exists(AppPaths.GetProgDir()))
			{
				Directory.CreateDirectory(AppPaths.GetProgDir());
			}
			if (!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}
			int savedCount = 0;
			foreach (KeyValuePair<Font, SwatchList> item in FontEntries)
			{
				if (!item.Value.HasChanged())
				{
					continue;
				}
				savedCount++;
				string text = StringDecoder.DecryptString(428063041) + item.Key.FontFamily.Name;
				if (item.Key.Italic)
				{
					text = text + StringDecoder.ResolveCachedString(1265196610);
				}
				if (item.Key.Bold)
				{
					text = text + StringDecoder.DecodeString3(1596659678);
				}
				text = string.Concat(new object[] { text, StringDecoder.DecryptString(428062857), item.Key.Size, StringDecoder.DecryptString(428063046) });
				FileLogger.Write(new object[] { text });
				SwatchList value = item.Value;
				string italicPart = item.Key.Italic ? StringDecoder.DecodeString(1390533506) : StringDecoder.DecodeString2(417595745);
				string boldPart = item.Key.Bold ? StringDecoder.DecodeText(1401823158) : StringDecoder.DecodeString4(978986569);
				string fileName = string.Concat(new string[] { path, StringDecoder.DecodeString4(978986904), item.Key.FontFamily.Name, italicPart, boldPart, StringDecoder.DecodeString2(417595744) });
				FileUtilities.DeleteQuietly(fileName);
				FileStream output = new FileStream(fileName, FileMode.Create);
				BinaryWriter binaryWriter = new BinaryWriter(output);
				binaryWriter.Write(item.Key.FontFamily.Name);
				binaryWriter.Write(item.Key.Italic);
				binaryWriter.Write(item.Key.Bold);
				// The header order must match the reads in LoadFonts.
				binaryWriter.Write(item.Key.Size);
				// Child renderers are skipped so that the count written equals the number of
				// WriteState records that follow.
				SwatchList list = new SwatchList();
				foreach (GlyphRenderer item2 in value)
				{
					if (!item2.IsChild)
					{
						list.Add(item2);
					}
				}
				binaryWriter.Write(list.Count);
				foreach (GlyphRenderer item3 in list)
				{
					item3.WriteState(binaryWriter);
				}
				binaryWriter.Close();
				output.Close();
			}
			FileLogger.Write(new object[] { StringDecoder.DecryptString(428063047) + savedCount });
		}

		/// <summary>
		/// Same as the first step of ReleaseResources, but touches nothing else.
		/// </summary>
		public void ClearLoadedFonts()
		{
			foreach (Font item in LoadedFonts)
			{
				item.Dispose();
			}
			LoadedFonts.Clear();
		}

		public virtual ImageAsset GetFontAsset(string name)
		{
			return null;
		}

		public virtual void SetMaterial(Material material)
		{
		}

		public virtual void SetLight(int index, Light light)
		{
		}

		public virtual void SetLightEnabled(int index)
		{
		}

		public virtual void SetLightIndex(int index)
		{
		}

		/// <summary>
		/// Tracks the primitive for disposal in ReleaseResources; the base factory returns null, so
		/// without an override a null entry is stored.
		/// </summary>
		public RenderPrimitive CreateResource()
		{
			RenderPrimitive resource = CreateManagedResource();
			Resources.Add(resource);
			return resource;
		}

		/// <summary>
		/// Disposes the primitive and stops tracking it, so ReleaseResources does not dispose it
		/// again.
		/// </summary>
		public void DisposeResource(RenderPrimitive resource)
		{
			resource.Dispose();
			Resources.Remove(resource);
		}

		protected virtual RenderPrimitive CreateManagedResource()
		{
			return null;
		}
	}
}
