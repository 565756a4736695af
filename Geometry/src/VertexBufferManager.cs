/*
 * Manages a device's vertex buffers as five resource lists (active, pending, free, retired, spare)
 * and hands out ResourceHandle meshes, each carrying its DataBuffer, a start PoolIndex and a
 * Remaining vertex count. Coloured meshes are built by converting Point3D lists to ColoredVertex,
 * appending them to the handle's buffer and recording the handle in Meshes. The Create*Mesh
 * methods are virtual and here return the default handle. Drawing turns a handle's vertex range
 * into a primitive count per topology, and removal either disposes a buffer the mesh fills
 * entirely or resets just its range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using System.Windows.Media;
using SlimDX;
namespace Geometry
{
	/// <summary>
	/// This is a container for a collection of Buffers
	/// </summary>
	public class VertexBufferManager : IDisposable
	{
		/// <summary>
		/// Source of the topology constants, the default topology and the view used by the mesh and
		/// draw methods.
		/// </summary>
		protected D3DFontHost Device;

		protected ResourceList ActiveBuffers;

		protected ResourceList PendingBuffers;

		protected ResourceList FreeBuffers;

		protected ResourceList RetiredBuffers;

		protected ResourceList SpareBuffers;

		/// <summary>
		/// Collects each handle made by CreateColoredMesh.
		/// </summary>
		protected List<ResourceHandle> Meshes;
		/// <summary>
		/// Starts at 1000 and can be changed through BufferCapacity.
		/// </summary>
		protected int Capacity;
		public static int MaxVertexCount = 65535;

		public D3DFontHost Context
		{
			get
			{
				return Device;
			}
		}

		public int BufferCapacity
		{
			set
			{
				Capacity = value;
			}
		}

		public VertexBufferManager(D3DFontHost device)
		{
			this.Device = device;
			this.ActiveBuffers = new ResourceList();
			this.PendingBuffers = new ResourceList();
			this.FreeBuffers = new ResourceList();
			this.RetiredBuffers = new ResourceList();
			this.SpareBuffers = new ResourceList();
			this.Meshes = new List<ResourceHandle>();
			this.Capacity = 1000;
		}

		public virtual void Dispose()
		{
			this.ReleaseBuffers();
		}

		/// <summary>
		/// Disposes every non-null buffer in all five lists and empties each list, so null entries
		/// are skipped rather than throwing.
		/// </summary>
		public void ReleaseBuffers()
		{
			foreach (DataBuffer item in this.ActiveBuffers)
			{
				if (item != null)
				{
					item.Dispose();
				}
			}
			this.ActiveBuffers.Clear();

			foreach (DataBuffer item in this.PendingBuffers)
			{
				if (item != null)
				{
					item.Dispose();
				}
			}
			this.PendingBuffers.Clear();

			foreach (DataBuffer item in this.FreeBuffers)
			{
				if (item != null)
				{
					item.Dispose();
				}
			}
			this.FreeBuffers.Clear();

			foreach (DataBuffer item in this.RetiredBuffers)
			{
				if (item != null)
				{
					item.Dispose();
				}
			}
			this.RetiredBuffers.Clear();

			foreach (DataBuffer item in this.SpareBuffers)
			{
				if (item != null)
				{
					item.Dispose();
				}
			}
			this.SpareBuffers.Clear();
		}

		public virtual ResourceHandle CreatePointMesh(int numverts, int numtriangles, bool dummy = false)
		{
			return default(ResourceHandle);
		}

		public virtual ResourceHandle CreateLineMesh(int numverts, int numtriangles, bool dummy = false)
		{
			return default(ResourceHandle);
		}

		public virtual ResourceHandle CreateTriangleMesh(int numverts, int numtriangles, bool dummy = false)
		{
			return default(ResourceHandle);
		}

		public virtual ResourceHandle CreateStripMesh(int numverts, int numtriangles, bool dummy = false)
		{
			return default(ResourceHandle);
		}

		public virtual ResourceHandle CreateFanMesh(int numverts, int numtriangles, bool dummy = false)
		{
			return default(ResourceHandle);
		}

		public ResourceHandle CreateColoredMesh(List<Point3D> verts, Color col)
		{
			// The device's default topology is passed as the second argument, and the dummy flag
			// is set.
			ResourceHandle mesh = this.CreatePointMesh(verts.Count, this.Device.GetDefaultTopology(), true);
			Point3D point = default(Point3D);
			ColoredVertex[] vertices = new ColoredVertex[verts.Count];
			for (int i = 0; i < vertices.Length; i++)
			{
				point = verts[i];
				// Point3D doubles are narrowed to float, so coordinates keep only about seven
				// significant digits.
				vertices[i] = new ColoredVertex(new Vector3((float)point.X, (float)point.Y, (float)point.Z), col);
			}
			this.SetVertexData<ColoredVertex>(mesh, vertices);
			this.Meshes.Add(mesh);
			return mesh;
		}

		public void RemoveMesh(ResourceHandle mesh)
		{
			// An empty handle makes removal a no-op.
			if (mesh.IsEmpty())
			{
				return;
			}
			DataBuffer buffer = this.GetBuffer(mesh);
			// When the mesh spans the whole buffer, the buffer is disposed and removed from the
			// list matching the handle's Kind, with ActiveBuffers for Active or any unlisted kind.
			// Otherwise only the mesh's range in the shared buffer is reset.
			if (buffer.GetSize() == mesh.Remaining)
			{
				buffer.Dispose();
				ResourceList list = this.ActiveBuffers;
				switch (mesh.Kind)
				{
					case ResourceKind.Active:
						break;
					case ResourceKind.Pending:
						list = this.PendingBuffers;
						break;
					case ResourceKind.Retired:
						list = this.RetiredBuffers;
						break;
					case ResourceKind.Free:
						list = this.FreeBuffers;
						break;
					case ResourceKind.Spare:
						list = this.SpareBuffers;
						break;
				}
				list.Remove(buffer);
				mesh.Reset();
			}
			else
			{
				buffer.Reset(mesh.PoolIndex, mesh.Remaining);
			}
			// The handle is reset on both paths.
			mesh.Reset();
		}

		public void SetVertexData<T>(ResourceHandle mesh, T[] data) where T : struct
		{
			DataBuffer buffer = this.GetBuffer(mesh);
			buffer.Append<T>(data);
		}

		/// <summary>
		/// Writes count elements at offset through Insert, whereas SetVertexData appends.
		/// </summary>
		public void RedChannel<T>(ResourceHandle mesh, T[] data, int offset, int count) where T : struct
		{
			DataBuffer buffer = this.GetBuffer(mesh);
			buffer.Insert<T>(offset, count, data);
		}

		public void SetIndexData<T>(ResourceHandle mesh, T[] data) where T : struct
		{
			// An empty array returns before the buffer is looked up.
			if (data.Length <= 0)
			{
				return;
			}
			DataBuffer buffer = this.GetBuffer(mesh);
			// Data is written starting at the mesh's PoolIndex.
			buffer.SetData<T>(mesh.PoolIndex, data);
		}

		private DataBuffer GetBuffer(ResourceHandle mesh)
		{
			return mesh.Resource;
		}

		public void FillColor(ResourceHandle mesh, Color col)
		{
			// A mesh with no remaining vertices is left unchanged.
			if (mesh.Remaining <= 0)
			{
				return;
			}
			DataBuffer buffer = this.GetBuffer(mesh);
			// Packs the colour as ARGB in one int, for example A=255, R=16, G=32, B=48 gives
			// 0xFF102030. An alpha of 128 or more makes the int negative.
			buffer.Render(mesh, (col.A & 255) << 24 | (col.R & 255) << 16 | (col.G & 255) << 8 | col.B & 255);
		}

		/// <summary>
		/// A toolpath pass as a mesh of its points in one colour, under the names the operations use.
		/// </summary>
		public ResourceHandle CreateFragment(List<Point3D> verts, Color col)
		{
			return this.CreateColoredMesh(verts, col);
		}

		public ResourceHandle AddPolyline(List<Point3D> verts, Color col)
		{
			return this.CreateColoredMesh(verts, col);
		}

		/// <summary>
		/// Recolours a mesh, under the names the operations use.
		/// </summary>
		public void Draw(ResourceHandle mesh, Color col)
		{
			this.FillColor(mesh, col);
		}

		public void Recolor(ResourceHandle mesh, Color col)
		{
			this.FillColor(mesh, col);
		}

		/// <summary>
		/// The renderer the meshes are drawn on.
		/// </summary>
		public D3DFontHost GetRenderer()
		{
			return this.Device;
		}

		public D3DFontHost GetDevice()
		{
			return this.Device;
		}

		public ViewBase GetView()
		{
			return this.Device.GetView();
		}

		public void SetIndexRange(ResourceHandle mesh, int topology)
		{
			DataBuffer buffer = this.GetBuffer(mesh);
			// A mesh covering the whole, fully written buffer is drawn in one call with no range.
			if (mesh.Remaining == buffer.GetSize() && buffer.GetPosition() == buffer.GetSize())
			{
				buffer.DrawPrimitives(topology);
				return;
			}
			// The count is clipped to what has been written. For example, PoolIndex 10, Remaining
			// 50 and position 40 give a count of 30.
			int count = mesh.Remaining;
			if (mesh.Remaining + mesh.PoolIndex > buffer.GetPosition())
			{
				count = buffer.GetPosition() - mesh.PoolIndex;
			}
			// Vertex count becomes primitive count: points use the count itself, line lists
			// count/2, line strips count-1, triangle lists count/3, and strips and fans count-2.
			// With 30 vertices that is 15 lines or 10 triangles. A topology matching none of these
			// draws nothing.
			if (topology == this.Device.GetPointList())
			{
				buffer.DrawSegments(topology, new int[] { mesh.PoolIndex, count });
				return;
			}
			if (topology == this.Device.GetLineList())
			{
				buffer.DrawSegments(topology, new int[] { mesh.PoolIndex, count / 2 });
				return;
			}
			// A line strip is drawn only once the buffer holds more than one vertex.
			if (topology == this.Device.GetLineStrip() && buffer.GetPosition() > 1)
			{
				buffer.DrawSegments(topology, new int[] { mesh.PoolIndex, count - 1 });
				return;
			}
			if (topology == this.Device.GetTriangleList())
			{
				buffer.DrawSegments(topology, new int[] { mesh.PoolIndex, count / 3 });
				return;
			}
			if (topology == this.Device.GetTriangleStrip())
			{
				buffer.DrawSegments(topology, new int[] { mesh.PoolIndex, count - 2 });
				return;
			}
			if (topology == this.Device.GetTriangleFan())
			{
				buffer.DrawSegments(topology, new int[] { mesh.PoolIndex, count - 2 });
			}
		}

		public void WriteIndexPair(ResourceHandle mesh, int topology, int offset, int count)
		{
			DataBuffer buffer = this.GetBuffer(mesh);
			// The offset is relative to the mesh start, and count is passed through without
			// conversion.
			buffer.DrawSegments(topology, new int[] { mesh.PoolIndex + offset, count });
		}

		public void ApplyIndexSource(ResourceHandle mesh, BufferBase source)
		{
			DataBuffer buffer = this.GetBuffer(mesh);
			buffer.DrawIndexed(mesh, source);
		}
	}
}
