using System;
using System.Windows.Media;
using SlimDX;
using Color = System.Windows.Media.Color;
using Matrix = SlimDX.Matrix;
using Point3D = System.Windows.Media.Media3D.Point3D;
namespace Geometry
{
	public partial class D3DFontHost
	{
		// The render-state, matrix-stack and projection members the device overrides. The host keeps
		// the ambient colour and fill mode it is given and raises Rendering each composition frame; the
		// device (D3DDevice) does the rest against Direct3D.
		private Color ambientColor;

		private FillStyle fillStyle = FillStyle.Solid;

		protected virtual void OnCompositionRendering(object sender, System.EventArgs e)
		{
			this.OnRenderingRaised(e);
		}

		public virtual Color GetAmbientColor()
		{
			return this.ambientColor;
		}

		public virtual void SetAmbientColor(Color color)
		{
			this.ambientColor = color;
		}

		public virtual FillStyle GetFillMode()
		{
			return this.fillStyle;
		}

		public virtual void SetFillMode(FillStyle style)
		{
			this.fillStyle = style;
		}

		public abstract int GetPointListType();

		public abstract int GetLineListType();

		public abstract int GetLineStripType();

		public abstract int GetTriangleListType();

		public abstract int GetTriangleStripType();

		public abstract int GetTriangleFanType();

		public abstract int GetWriteOnlyUsage();

		public abstract int GetDynamicUsage();

		public abstract bool IsLightingEnabled();

		public abstract bool IsDepthTestEnabled();

		public abstract BlendMode GetCullMode();

		public abstract void SetCullMode(BlendMode mode);

		public abstract bool IsDitheringEnabled();

		public abstract void SetDitheringEnabled(bool enabled);

		public abstract bool IsNormalizeNormalsEnabled();

		public abstract void SetNormalizeNormalsEnabled(bool enabled);

		public abstract bool IsAlphaBlendEnabled();

		public abstract ChartOption GetSourceBlend();

		public abstract void SetSourceBlend(ChartOption option);

		public abstract ChartOption GetDestinationBlend();

		public abstract ChartOption GetSourceBlendAlpha();

		public abstract void SetSourceBlendAlpha(ChartOption option);

		public abstract ChartOption GetDestinationBlendAlpha();

		public abstract void SetDestinationBlendAlpha(ChartOption option);

		public abstract MaterialColorSource GetDiffuseMaterialSource();

		public abstract void SetDiffuseMaterialSource(MaterialColorSource source);

		public abstract ShadingMode GetShadeMode();

		public abstract void SetShadeMode(ShadingMode mode);

		public abstract bool IsClippingEnabled();

		public abstract void SetClippingEnabled(bool enabled);

		public abstract void LoadViewMatrix();

		public abstract void LoadWorldMatrix();

		public abstract void LoadProjectionMatrix();

		public abstract void LoadIdentity();

		public abstract void PushMatrix();

		public abstract void PopMatrix();

		public abstract void TranslateLocal(double x, double y, double z);

		public abstract void TranslateLocal(Point3D offset);

		public abstract void ScaleLocal(double x, double y, double z);

		public abstract void RotateAxisLocal(double x, double y, double z, double angle);

		public abstract void RotateAxis(Point3D axis, double angle);

		public abstract void Offset(double x, double y, double z);

		public abstract void RotateAxis(double x, double y, double z, double angle);

		public abstract void RotateAxisLocal(Point3D axis, double angle);

		public abstract void OffsetLocal(double x, double y, double z);

		public abstract void MultiplyMatrix(Matrix matrix);

		public abstract void LookAt(Vector3 eye, Vector3 target, Vector3 up);

		public abstract void MultiplyMatrixLocal(Matrix matrix);

		public abstract void ApplyViewMatrix();

		public abstract void ApplyWorldMatrix();

		public abstract void ApplyProjectionMatrix();

		public abstract void SetOrthographic(int width, int height, int nearPlane, int farPlane);

		public abstract void SetPerspectiveFov(float fieldOfView, float aspectRatio, float nearPlane, float farPlane);

		public abstract void SetPerspective(float width, float height, float nearPlane, float farPlane);

		public abstract void SetPerspectiveOffCenter(float left, float right, float bottom, float top, float nearPlane, float farPlane);

		public abstract Matrix GetProjectionMatrix();

		// The callers' names for the same members.
		public bool GetLighting()
		{
			return this.IsLightingEnabled();
		}

		public void SetLighting(bool enabled)
		{
			this.SetLightingEnabled(enabled);
		}

		public bool GetDepthTest()
		{
			return this.IsDepthTestEnabled();
		}

		public void SetDepthTest(bool enabled)
		{
			this.SetDepthTestEnabled(enabled);
		}

		public int GetPointList()
		{
			return this.GetPointListType();
		}

		public int GetLineList()
		{
			return this.GetLineListType();
		}

		public int GetLineStrip()
		{
			return this.GetLineStripType();
		}

		public int GetTriangleList()
		{
			return this.GetTriangleListType();
		}

		public int GetTriangleStrip()
		{
			return this.GetTriangleStripType();
		}

		public int GetTriangleFan()
		{
			return this.GetTriangleFanType();
		}

		public int LineStrip
		{
			get { return this.GetLineStripType(); }
		}

		public int TriangleList
		{
			get { return this.GetTriangleListType(); }
		}

		public int TriangleStrip
		{
			get { return this.GetTriangleStripType(); }
		}

		public int TriangleFan
		{
			get { return this.GetTriangleFanType(); }
		}

		// The path and segment meshes are line strips; the marker, axes and axis overlay line lists.
		public int PathTechnique()
		{
			return this.GetLineStripType();
		}

		public int SegmentTechnique()
		{
			return this.GetLineStripType();
		}

		public int OverlayTechnique()
		{
			return this.GetLineListType();
		}

		public int GetDrawMode()
		{
			return this.GetLineListType();
		}

		// The usage new point meshes are created with.
		public int VertexFormat
		{
			get { return this.GetWriteOnlyUsage(); }
		}

		public int GetVertexFormat()
		{
			return this.GetWriteOnlyUsage();
		}

		public int GetDefaultTopology()
		{
			return this.GetWriteOnlyUsage();
		}

		public void ScaleTransform(double x, double y, double z)
		{
			this.Scale(x, y, z);
		}

		public void TranslateTransform(double x, double y, double z)
		{
			this.Translate(x, y, z);
		}

		public void SetProjection(Matrix matrix)
		{
			this.LoadProjectionMatrix();
			this.LoadIdentity();
			this.MultiplyMatrix(matrix);
		}

		public void ApplyView()
		{
			this.ApplyViewMatrix();
		}

		public void CommitProjection()
		{
			this.ApplyProjectionMatrix();
		}
	}
}
