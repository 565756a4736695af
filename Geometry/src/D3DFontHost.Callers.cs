using System.Drawing;
using SlimDX;
using Matrix = SlimDX.Matrix;
namespace Geometry
{
	public partial class D3DFontHost
	{
		// The names the drawing code asks the host for its members by. Each hands on to the member
		// that does the work.

		// The view (camera) the shapes read zoom, offset and pick tolerance from.
		public ViewBase View()
		{
			return this.GetView();
		}

		public ViewBase Camera()
		{
			return this.GetView();
		}

		public ViewBase GetCamera()
		{
			return this.GetView();
		}

		public ViewBase Viewport()
		{
			return this.GetView();
		}

		public ViewBase Display()
		{
			return this.GetView();
		}

		public ViewBase ActiveView()
		{
			return this.GetView();
		}

		public ViewBase GetActiveView()
		{
			return this.GetView();
		}

		// The view's transform, read for its scale.
		public ViewBase GetTransform()
		{
			return this.GetView();
		}

		public int DefaultWidth()
		{
			return this.GetWidth();
		}

		public int DefaultHeight()
		{
			return this.GetHeight();
		}

		// The view set-up of ZoomView.Reset: the second matrix is the view matrix, the zoom a scale
		// on it, Fit applies it, and the viewport is the orthographic projection of the given size.
		public void SwitchMatrix()
		{
			this.LoadViewMatrix();
		}

		public void Zoom(double x, double y, double z)
		{
			this.Scale(x, y, z);
		}

		public void Fit()
		{
			this.ApplyViewMatrix();
		}

		public void Viewport(int width, int height, int nearPlane, int farPlane)
		{
			this.SetOrthographic(width, height, nearPlane, farPlane);
		}

		// The world transform the shapes build is made current.
		public void ApplyTransform()
		{
			this.ApplyWorldMatrix();
		}

		public void ApplyMatrix()
		{
			this.ApplyWorldMatrix();
		}

		// Glyphs are drawn each with its own transform between these two, so the transform in force
		// before is kept and restored.
		public void BeginText()
		{
			this.PushMatrix();
		}

		public void EndText()
		{
			this.PopMatrix();
		}

		// Redraw requests.
		public void Redraw()
		{
			this.Refresh();
		}

		public void RequestRedraw()
		{
			this.Refresh();
		}

		public void Invalidate()
		{
			this.Refresh();
		}

		public void RequestRefresh()
		{
			this.Refresh();
		}

		// Redraw off drops a pending refresh, redraw on asks for one, so a batch between the two
		// is drawn once.
		public void SetRedraw(bool value)
		{
			lock (this)
			{
				this.IsRefreshing = value;
			}
		}

		public void SetAutoUpdate(bool value)
		{
			this.SetRedraw(value);
		}

		public bool IsAutoUpdate()
		{
			lock (this)
			{
				return this.IsRefreshing;
			}
		}

		// Render states the selection canvas sets up: lighting off, depth test on, the cull mode,
		// alpha blending on and the source blend.
		public void EnableLighting(bool value)
		{
			this.SetLightingEnabled(value);
		}

		public void EnableDepthTest(bool value)
		{
			this.SetDepthTestEnabled(value);
		}

		public void SetCulling(BlendMode mode)
		{
			this.SetCullMode(mode);
		}

		public void EnableAlphaBlend(bool value)
		{
			this.SetAlphaBlendEnabled(value);
		}

		public void SetBlendSource(ChartOption option)
		{
			this.SetSourceBlend(option);
		}

		// Text: cached text layers by font, text renderers and font metrics.
		public TextLayer CreateTextLayer(string name, double size, bool italic, bool bold)
		{
			return this.GetCachedFont(name, size, italic, bold);
		}

		public TextLayer CreateText(string name, double size, bool italic, bool bold)
		{
			return this.GetCachedFont(name, size, italic, bold);
		}

		public TextLayer CreateTextLayer(Font font)
		{
			return this.CreateGlyphCache(font);
		}

		public TextLayer CreateFont(Font font)
		{
			return this.CreateGlyphCache(font);
		}

		public void ReleaseTextLayer(TextLayer layer)
		{
			this.ReleaseCachedFont(layer);
		}

		public TextRunRenderer CreateTextRenderer(string name, double size, bool italic, bool bold)
		{
			return this.CreateFontEntry(name, size, italic, bold);
		}

		// The baseline sits the cell ascent below the top, the descent below the baseline.
		public double GetBaseline(string name, double size, bool italic, bool bold)
		{
			return this.MeasureWidth(name, size, italic, bold);
		}

		public double GetDescent(string name, double size, bool italic, bool bold)
		{
			return this.MeasureHeight(name, size, italic, bold);
		}

		// Images, buffers and line renderers.
		public ImageLibrary Images()
		{
			return this.GetTextures();
		}

		public ImageAsset LoadImage(string path)
		{
			return this.CreateMetricsSource(path);
		}

		public BufferManager GetBufferManager()
		{
			return this.DeviceTexture;
		}

		public LineRenderer CreateLineRenderer()
		{
			return this.CreateSurface();
		}

		public void ReleaseLineRenderer(LineRenderer renderer)
		{
			this.DisposeSurface(renderer);
		}

		// The buffer usage new meshes are created with.
		public int GetPointFormat()
		{
			return this.GetWriteOnlyUsage();
		}

		public int MeshFormat()
		{
			return this.GetWriteOnlyUsage();
		}

		public int GetDefaultFlags()
		{
			return this.GetWriteOnlyUsage();
		}

		public int NextMeshId()
		{
			return this.GetWriteOnlyUsage();
		}

		public int LineFormat()
		{
			return this.GetWriteOnlyUsage();
		}

		public int PointStyle()
		{
			return this.GetWriteOnlyUsage();
		}

		public int TexturedVertexFormat()
		{
			return this.GetWriteOnlyUsage();
		}

		public int WriteOnlyUsage()
		{
			return this.GetWriteOnlyUsage();
		}

		// Primitive types, by what the callers draw with them.
		// Point list: the dot of LineEntity.
		public int PointListMode()
		{
			return this.GetPointListType();
		}

		// Line list: the cross of LineEntity, marker segments in pairs, the lines of the dimension
		// marks, a single underline or radius line, a shape's stroke outlines at scale 1 or less
		// (OffsetPathBuilder.BuildOutline gives each edge's two ends).
		public int GetNormalPass()
		{
			return this.GetLineListType();
		}

		public int LineListMode()
		{
			return this.GetLineListType();
		}

		public int LineListType()
		{
			return this.GetLineListType();
		}

		public int LinePrimitive()
		{
			return this.GetLineListType();
		}

		public int PrimitiveType()
		{
			return this.GetLineListType();
		}

		public int GetSecondaryStyle()
		{
			return this.GetLineListType();
		}

		public int GetUnderlineMode()
		{
			return this.GetLineListType();
		}

		// Line strip: paths, trails, outlines, control polygons, the items' own draw type.
		public int GetIndexCount()
		{
			return this.GetLineStripType();
		}

		public int GetPointCount()
		{
			return this.GetLineStripType();
		}

		public int GetIndex()
		{
			return this.GetLineStripType();
		}

		public int GetIndexRange()
		{
			return this.GetLineStripType();
		}

		public int GetStripMode()
		{
			return this.GetLineStripType();
		}

		public int GetDefaultLayer()
		{
			return this.GetLineStripType();
		}

		public int GetPrimitiveMode()
		{
			return this.GetLineStripType();
		}

		public int OutlineStyle()
		{
			return this.GetLineStripType();
		}

		public int CurrentMatrixIndex()
		{
			return this.GetLineStripType();
		}

		public int SecondaryIndex()
		{
			return this.GetLineStripType();
		}

		public int NextIndex()
		{
			return this.GetLineStripType();
		}

		public int NextItemIndex()
		{
			return this.GetLineStripType();
		}

		public int NewItemIndex()
		{
			return this.GetLineStripType();
		}

		public int LineShaderIndex()
		{
			return this.GetLineStripType();
		}

		public int LineStripType()
		{
			return this.GetLineStripType();
		}

		// Triangle list: arrowheads of three vertices, the dimension arrows, the box faces, a
		// shape's stroke outlines above scale 1 (two triangles per edge).
		public int GetHighlightPass()
		{
			return this.GetTriangleListType();
		}

		public int TrianglePrimitive()
		{
			return this.GetTriangleListType();
		}

		public int GetArrowMode()
		{
			return this.GetTriangleListType();
		}

		public int GetPrimaryStyle()
		{
			return this.GetTriangleListType();
		}

		public int SolidShaderIndex()
		{
			return this.GetTriangleListType();
		}

		public int TriangleListType()
		{
			return this.GetTriangleListType();
		}

		// Triangle strip: the filled quad of a path's frame (four vertices, two triangles).
		public int PrimaryIndex()
		{
			return this.GetTriangleStripType();
		}

		public int TriangleStripType()
		{
			return this.GetTriangleStripType();
		}

		// Triangle fan.
		public int TriangleFanType()
		{
			return this.GetTriangleFanType();
		}
	}
}
