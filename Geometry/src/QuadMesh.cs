/*
 * Draws a four-point element as two filled triangles held in a RenderBatch. While the element is
 * active, it also draws a closed five-vertex line-strip outline in the accent color. Commit builds
 * the triangles and then calls OnActiveChanged, and OnInvalidate refreshes the batch and sets the
 * outline topology.
 */
using System.Globalization;
using System.IO;
using System.Net;
using System.Security;
using System.Windows.Media.Media3D;

namespace Geometry
{
	public class QuadMesh : FlagElement
	{

		private RenderBatch batch;

		public QuadMesh(string name, GeometryManager manager) : base(name, manager)
		{
			this.LayoutState = ShapeKind.Quad;
			this.batch = new RenderBatch();
		}

		/// <summary>
		/// The loaded flag under the name the model builders use.
		/// </summary>
		public void SetLoaded(bool value)
		{
			this.IsLoaded(value);
		}

		public override bool Commit()
		{
			// The triangles (0,1,2) and (2,3,0) share the 0–2 diagonal, so Points needs at least
			// four entries.
			MeshFace first = new MeshFace();
			first.VertexA = this.Points[0];
			first.VertexB = this.Points[1];
			first.VertexC = this.Points[2];
			first.UpdateNormal();
			this.batch.Add(first);
			MeshFace second = new MeshFace();
			second.VertexA = this.Points[2];
			second.VertexB = this.Points[3];
			second.VertexC = this.Points[0];
			second.UpdateNormal();
			this.batch.Add(second);
			// Fill and color are set before Attach and RebuildBuffers, so the built buffers carry
			// them.
			this.batch.SetFilled(true);
			this.batch.SetColor(this.FillColor);
			this.batch.Attach(this.Context, null);
			this.batch.RebuildBuffers();
			this.batch.SetTextured(false);
			this.Enabled = true;
			this.OnActiveChanged();
			return true;
		}

		protected override void OnActiveChanged()
		{
			// The previous outline segment is released on every call, so an inactive element keeps
			// none.
			this.Context.ReleaseSegment(this.Palette);
			if (!this.IsActive2)
			{
				return;
			}
			this.Palette = this.Context.CreateVertexSegment(5, this.Context.Device().VertexFormat(), false);
			GeometryManager manager = this.Context;
			BufferSlot slot = this.Palette;
			ColoredVertex[] outline = new ColoredVertex[5];
			outline[0] = new ColoredVertex(this.Points[0], this.Accent);
			outline[1] = new ColoredVertex(this.Points[1], this.Accent);
			outline[2] = new ColoredVertex(this.Points[2], this.Accent);
			outline[3] = new ColoredVertex(this.Points[3], this.Accent);
			// Repeating point 0 as the fifth vertex closes the line strip back to its start.
			outline[4] = new ColoredVertex(this.Points[0], this.Accent);
			manager.UploadData<ColoredVertex>(slot, outline);
		}

		protected override Rect3D GetBounds3D()
		{
			// Bounds come from the triangle batch, not from Points.
			return this.batch.ComputeBounds();
		}

		protected override void OnInvalidate()
		{
			this.batch.UpdateBuffer();
			if (this.IsActive2)
			{
				// The outline topology is set only when the element is active, because only then
				// does a segment exist.
				this.Context.SetTopology(this.Palette, this.Context.Device().LineStrip());
			}
		}

		[SecuritySafeCritical]
		static QuadMesh()
		{
			Bootstrap.Initialize();
		}

		internal static byte ParseByte(string text, NumberStyles style, int key1, int key2)
		{
			while ((key2 ^ key1) != 20)
			{
			}
			return byte.Parse(text, style);
		}

		internal static Stream OpenRequestStream(WebRequest request, int key1, int key2)
		{
			while ((key2 ^ key1) != 120)
			{
			}
			return request.GetRequestStream();
		}
	}
}
