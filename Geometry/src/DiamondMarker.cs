/*
 * Draws a plus-shaped marker made of two short lines at one point, using a single vertex buffer
 * and zoom that every instance shares through static fields. The first instance to run Invalidate
 * while SharedBuffer is empty builds the buffer in its own color. OnAttached on any visible
 * instance rebuilds the buffer when the camera zoom changes, then draws it as a line list, moved
 * to the point plus the camera offset and scaled by zoom. SetPosition, MoveTo and PlaceAt all
 * replace the stored point.
 */
using PririTra.Script;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
namespace Geometry
{
	public class DiamondMarker : ViewElement
	{
		public static int Size;
		/// <summary>
		/// Zoom the shared vertices were last built for; because it is static, the first instance
		/// to see a new zoom rebuilds the buffer for all of them.
		/// </summary>
		private static double zoom;
		public static ResourceHandle SharedBuffer;
		public void SetPosition(System.Windows.Media.Media3D.Point3D position)
		{
			// Clearing first leaves exactly one point, the one OnAttached draws.
			this.points.Clear();
			this.points.Add(position);
		}
		public DiamondMarker(System.Windows.Media.Media3D.Point3D position, VertexBufferManager manager) : base(manager)
		{
			this.dirty = true;
			this.color = MotionBridge.ResolveColor(56, 79);
			this.AddPoint(position);
			this.Invalidate();
		}
		protected override void Invalidate()
		{
			base.Invalidate();
			if (DiamondMarker.SharedBuffer.IsEmpty())
			{
				DiamondMarker.SharedBuffer = this.owner.CreatePointMesh(4, this.owner.Context.VertexFormat, true);
				// Arm length is Size / zoom, which the zoom scaling in OnAttached multiplies back
				// to Size; at zoom 3, half is 2 and is drawn as 6.
				double half = DiamondMarker.Size / DiamondMarker.zoom;
				this.owner.SetVertexData<ColoredVertex>(DiamondMarker.SharedBuffer, new ColoredVertex[]
				{
					new ColoredVertex(new System.Windows.Media.Media3D.Point3D(-half, 0.0, 0.0), this.color),
					new ColoredVertex(new System.Windows.Media.Media3D.Point3D(half, 0.0, 0.0), this.color),
					new ColoredVertex(new System.Windows.Media.Media3D.Point3D(0.0, half, 0.0), this.color),
					new ColoredVertex(new System.Windows.Media.Media3D.Point3D(0.0, -half, 0.0), this.color)
				});
			}
		}
		public override void Update()
		{
			base.Update();
			this.bounds = Face3D.EmptyRectangle(707, 742);
		}
		protected override void OnRefresh()
		{
		}
		private void RebuildVertices()
		{
			DiamondMarker.zoom = this.owner.Context.Camera().Zoom;
			double half = DiamondMarker.Size / DiamondMarker.zoom;
			// Overwrites the buffer every diamond shares, using this instance's color.
			this.owner.SetIndexData<ColoredVertex>(DiamondMarker.SharedBuffer, new ColoredVertex[]
			{
				new ColoredVertex(new System.Windows.Media.Media3D.Point3D(-half, 0.0, 0.0), this.color),
				new ColoredVertex(new System.Windows.Media.Media3D.Point3D(half, 0.0, 0.0), this.color),
				new ColoredVertex(new System.Windows.Media.Media3D.Point3D(0.0, half, 0.0), this.color),
				new ColoredVertex(new System.Windows.Media.Media3D.Point3D(0.0, -half, 0.0), this.color)
			});
		}
		public static void ReleaseSharedBuffer()
		{
			// Calls Reset on the shared handle; Invalidate builds a new buffer only when the
			// handle reports IsEmpty.
			DiamondMarker.SharedBuffer.Reset();
		}
		public static void ResetSharedBuffer()
		{
			DiamondMarker.ReleaseSharedBuffer();
		}
		public void MoveTo(System.Windows.Media.Media3D.Point3D position)
		{
			this.SetPosition(position);
		}
		public void PlaceAt(System.Windows.Media.Media3D.Point3D position)
		{
			this.SetPosition(position);
		}
		protected override void OnAttached()
		{
			if (this.visible)
			{
				if (DiamondMarker.zoom != this.owner.Context.Camera().Zoom)
				{
					this.RebuildVertices();
				}
				System.Windows.Media.Media3D.Point3D position = this.points.First();
				this.owner.Context.PushMatrix();
				this.owner.Context.LoadIdentity();
				this.owner.Context.Translate(position);
				this.owner.Context.Translate(this.owner.Context.Camera().Offset());
				this.owner.Context.Scale(DiamondMarker.zoom, DiamondMarker.zoom, 0.0);
				this.owner.Context.ApplyTransform();
				this.owner.SetIndexRange(DiamondMarker.SharedBuffer, this.owner.Context.GetLineList());
				this.owner.Context.PopMatrix();
			}
		}
		static DiamondMarker()
		{
			DiamondMarker.Size = 6;
			DiamondMarker.zoom = 1.0;
			DiamondMarker.SharedBuffer = default(ResourceHandle);
		}
	}
}
