using System;
using System.Windows.Interop;
using System.Windows.Media.Media3D;

namespace Geometry 
{
	/// <summary>
	/// The names the shapes, views and tools call the viewport by, each handed on to the member
	/// of D3DViewportBase that does the work.
	/// </summary>
	public partial class D3DViewportBase
	{
		// Primitive types
		public int PointList()
		{ return this.PointListType(); }
		public int PointTopology
		{
			get { return this.PointListType(); }
		}
		public int DefaultStyle()
		{ return this.PointListType(); }

		public int LineList()
		{ return this.LineListType(); }
		public int LineListTopology()
		{ return this.LineListType(); }
		public int LineTopology()
		{ return this.LineListType(); }
		public int GetLineTopology()
		{ return this.LineListType(); }
		public int HighlightStyle()
		{ return this.LineListType(); }
		public int PrimaryStyle()
		{ return this.LineListType(); }
		public int GetLineLayer()
		{ return this.LineListType(); }
		public int OverlayTopology()
		{ return this.LineListType(); }

		public int LineStrip()
		{ return this.LineStripType(); }
		public int LineStripTopology()
		{ return this.LineStripType(); }
		public int GetLineStripTopology()
		{ return this.LineStripType(); }
		public int NextIndex()
		{ return this.LineStripType(); }
		public int NextShapeId()
		{ return this.LineStripType(); }
		public int NextShapeIndex()
		{ return this.LineStripType(); }
		public int CurrentLayer()
		{ return this.LineStripType(); }
		public int CurrentLayerIndex()
		{ return this.LineStripType(); }
		public int CurrentTopology()
		{ return this.LineStripType(); }
		public int DefaultTopology()
		{ return this.LineStripType(); }
		public int GetTopology()
		{ return this.LineStripType(); }
		public int GetDrawMode()
		{ return this.LineStripType(); }
		public int GetOutlineLayer()
		{ return this.LineStripType(); }
		public int LineStripPrimitive()
		{ return this.LineStripType(); }
		public int LineStripPrimitiveType()
		{ return this.LineStripType(); }

		public int TriangleList()
		{ return this.TriangleListType(); }
		public int TriangleListTopology()
		{ return this.TriangleListType(); }
		public int TriangleTopology()
		{ return this.TriangleListType(); }
		public int WideLineTopology()
		{ return this.TriangleListType(); }
		public int GetWideLineLayer()
		{ return this.TriangleListType(); }
		public int SecondaryStyle()
		{ return this.TriangleListType(); }
		public int TriangleListPrimitive()
		{ return this.TriangleListType(); }
		public int Topology()
		{ return this.TriangleListType(); }

		public int TriangleStrip()
		{ return this.TriangleStripType(); }
		public int TriangleStripTopology()
		{ return this.TriangleStripType(); }
		public int GetStripTopology()
		{ return this.TriangleStripType(); }
		public int BackgroundTopology()
		{ return this.TriangleStripType(); }
		public int TriangleStripPrimitive()
		{ return this.TriangleStripType(); }

		public int TriangleFan()
		{ return this.DirectXCapsQuery(); }
		public int TriangleFanType()
		{ return this.DirectXCapsQuery(); }
		public int TriangleFanTopology()
		{ return this.DirectXCapsQuery(); }

		// Buffer usages
		public int VertexFormat()
		{ return this.LightCount(); }
		public int GetVertexFormat()
		{ return this.LightCount(); }
		public int ColoredVertexFormat()
		{ return this.LightCount(); }
		public int TexturedVertexFormat()
		{ return this.LightCount(); }
		public int BufferUsage()
		{ return this.LightCount(); }
		public int DefaultUsage()
		{ return this.LightCount(); }
		public int GetUsage()
		{ return this.LightCount(); }
		public int VertexPool()
		{ return this.LightCount(); }
		public int GetVertexUsage()
		{ return this.LightCount(); }
		public int GetIndexUsage()
		{ return this.LightCount(); }
		public int GetFillLayer()
		{ return this.LightCount(); }
		public int WriteOnlyUsage()
		{ return this.LightCount(); }
		public int DynamicUsage()
		{ return this.TextureLimit(); }

		// Camera
		public ViewportBase View()
		{ return this.Camera(); }
		public ViewportBase Viewport()
		{ return this.Camera(); }
		public ViewportBase GetView()
		{ return this.Camera(); }
		public ViewportBase GetCamera()
		{ return this.Camera(); }
		public ViewportBase Settings()
		{ return this.Camera(); }
		public ViewportBase GetSettings()
		{ return this.Camera(); }
		public ViewportBase GetFooter()
		{ return this.Camera(); }
		public ViewportBase CurrentCamera()
		{ return this.Camera(); }
		public void SetViewport(ViewportBase camera)
		{ this.SetCamera(camera); }

		public int ViewportWidth()
		{ return this.ViewWidth; }
		public int ViewportHeight()
		{ return this.ViewHeight; }
		public int GetViewWidth()
		{ return this.ViewWidth; }
		public int GetViewHeight()
		{ return this.ViewHeight; }

		// Transforms of a single shape: the current transform is pushed, rebuilt, applied, and
		// popped back after drawing.
		public void PushTransform()
		{ this.PushMatrix(); }
		public void PushCurrentTransform()
		{ this.PushTransform(); }
		public void BeginText()
		{ this.PushTransform(); }
		public void SaveTransforms()
		{ this.PushTransform(); }
		public void ResetTransform()
		{ this.LoadIdentity(); }
		public void ResetToIdentity()
		{ this.ResetTransform(); }
		public void TranslateBy(Point3D offset)
		{ this.Translate(offset); }
		public void ApplyTranslation(float x, float y, float z)
		{ this.Translate(x, y, z); }
		public void ApplyScale(double x, double y, double z)
		{ this.ScaleLocal(x, y, z); }
		public void ApplyLocalScale(double x, double y, double z)
		{ this.ApplyScale(x, y, z); }
		public void Rotate(double x, double y, double z, double angle)
		{ this.RotateAxisAngle(x, y, z, angle); }
		public void ApplyRotation(float x, float y, float z, float angle)
		{ this.RotateAxisAngle(x, y, z, angle); }
		public void SetWorldTransform(Matrix3D matrix)
		{ this.LoadMatrix(matrix); }
		public void ApplyTransform()
		{ this.StoreWorldTransform(); }
		public void ApplyMatrix()
		{ this.ApplyTransform(); }
		public void ApplyWorldTransform()
		{ this.ApplyTransform(); }
		public void RestoreMatrix()
		{ this.PopMatrix(); }
		public void PopTransform()
		{
			this.PopMatrix();
			this.StoreWorldTransform();
		}
		public void RestoreTransform()
		{ this.PopTransform(); }
		public void EndText()
		{ this.PopTransform(); }
		public void FlushGeometry()
		{ this.PopTransform(); }

		// Camera transforms set by the camera controllers
		public void SetLookAt(SlimDX.Vector3 eye, SlimDX.Vector3 target, SlimDX.Vector3 up)
		{ this.LoadLookAt(eye, target, up); }
		public void SetScale(double x, double y, double z)
		{ this.ScaleLocal(x, y, z); }
		public void OnProjectionUpdated()
		{ this.StoreWorldTransform(); }
		public void OnWorldUpdated()
		{ this.StoreProjectionTransform(); }
		public void OnMaterialChanged()
		{ this.PushMatrix(); }
		public SlimDX.Matrix GetProjectionMatrix()
		{ return this.ProjectionMatrix(); }
		public SlimDX.Matrix GetTextureMatrix()
		{ return this.ProjectionTransform(); }

		// Redraw requests
		public void Invalidate()
		{ this.Lock(); }
		public void Redraw()
		{ this.Lock(); }
		public void Refresh()
		{ this.Lock(); }
		public void RenderFrame()
		{ this.Lock(); }
		public void Update()
		{ this.Lock(); }
		public void Reload()
		{ this.Lock(); }
		public void FinishScene()
		{ this.Lock(); }
		public void GetCurrentBody()
		{ this.Lock(); }
		public void RequestRedraw()
		{ this.Lock(); }

		// Render states
		public bool GetLightingEnabled()
		{ return this.LightingEnabled(); }
		public void SetLightingEnabled(bool value)
		{ this.LightingEnabled(value); }
		public bool GetAutoRefresh()
		{ return this.LightingEnabled(); }
		public void SetAutoRefresh(bool value)
		{ this.LightingEnabled(value); }
		public bool GetLighting()
		{ return this.LightingEnabled(); }
		public void SetLighting(bool value)
		{ this.LightingEnabled(value); }
		public bool GetDepthTest()
		{ return this.DepthEnabled(); }
		public void SetDepthTest(bool value)
		{ this.DepthEnabled(value); }
		public DisplayMode GetCullMode()
		{ return this.CullMode(); }
		public void SetCullMode(DisplayMode value)
		{ this.CullMode(value); }
		public DisplayMode GetDisplayMode()
		{ return this.CullMode(); }
		public void SetDisplayMode(DisplayMode value)
		{ this.CullMode(value); }
		public bool IsLightingEnabled()
		{ return this.LightingEnabled(); }
		// Clip planes: the plane's bit is set in, or cleared from, the clip plane mask.
		public void EnableClipPlane(int index)
		{ this.SetQuality(index); }
		public void DisableClipPlane(int index)
		{ this.SetZoom(index); }
		public void SetClipPlane(int index, Point3D point, Point3D normal)
		{ this.SetClipPlane(index, new SlimDX.Vector3((float)point.X, (float)point.Y, (float)point.Z), new SlimDX.Vector3((float)normal.X, (float)normal.Y, (float)normal.Z)); }
		// Resources made on the device (fonts, sprites) are released when the device goes.
		public void AddDisposeHandler(EventHandler handler)
		{ this.Closing += handler; }
		public void RemoveDisposeHandler(EventHandler handler)
		{ this.Closing -= handler; }
		// The primitive type single line segments (hatch lines, annotations) are drawn with.
		public int GetActiveLayer()
		{ return this.LineListType(); }
		public bool IsAlphaBlendEnabled()
		{ return this.AlphaTestEnabled(); }
		public void SetAlphaBlendEnabled(bool value)
		{ this.AlphaTestEnabled(value); }
		public RenderState2 GetSourceBlend()
		{ return this.SourceBlend(); }
		public void SetSourceBlend(RenderState2 value)
		{ this.SourceBlend(value); }
		public RenderState2 GetDestinationBlend()
		{ return this.DestinationBlend(); }
		public void SetDestinationBlend(RenderState2 value)
		{ this.SetDisplayMode(value); }
		public bool GetHasChanges()
		{ return this.IsReady(); }
		public void SetBackground(System.Windows.Media.Color color)
		{ this.SetBackgroundColor(color); }

		// Resources
		public BufferPool GetBufferPool()
		{ return this.CreateTexture(); }
		public BufferPool CreateBufferPool()
		{ return this.CreateTexture(); }
		public BufferPool AllocateBufferPool()
		{ return this.CreateTexture(); }
		public ImageCollection GetImageResources()
		{ return this.Sprite2(); }
		public ImageCollection GetItems()
		{ return this.Sprite2(); }
		public ImageResource LoadImage(string path)
		{ return this.CreateText(path); }
		public void ReleaseRenderer(RenderableBase renderer)
		{ this.DisposeSurface(renderer); }
		public TextRenderer GetTextRenderer(System.Drawing.Font font)
		{ return this.CreateTextRenderer(font); }
		public double GetBaseline(string name, double size, bool italic, bool bold)
		{ return this.GetDescent(name, size, italic, bold); }
		public double GetTextOffset(string name, double size, bool italic, bool bold)
		{ return this.GetDescent(name, size, italic, bold); }

		// Host wiring
		public void SetSurface(D3DImage image)
		{ this.Attach(image); }
		public void SetImage(D3DImage image)
		{ this.Attach(image); }
		public void AttachImage(D3DImage image)
		{ this.Attach(image); }
		public void SetController(ViewState state)
		{ this.BindEvents(state); }
		public void Resize(int width, int height)
		{ this.SetViewSize(width, height); }
		public void OnHostSizeChanged(System.Windows.SizeChangedInfo info)
		{ this.OnSizeChanged(info); }

		// Device events: Closing is raised when the device is disposed, Closed when the back
		// buffer is dropped before a reset, Unloaded after the device is made or reset.
		public void AddClosed(EventHandler handler)
		{ this.Closed += handler; }
		public void AddDeviceResetHandler(EventHandler handler)
		{ this.Unloaded += handler; }
		public void RemoveDeviceResetHandler(EventHandler handler)
		{ this.Unloaded -= handler; }
		public event EventHandler DeviceDisposing
		{
			add { this.Closing += value; }
			remove { this.Closing -= value; }
		}
		public event EventHandler DeviceLost
		{
			add { this.Closed += value; }
			remove { this.Closed -= value; }
		}
		public event EventHandler DeviceReset
		{
			add { this.Unloaded += value; }
			remove { this.Unloaded -= value; }
		}
	}
}
