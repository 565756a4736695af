/*
 * Creates vertex buffers for five vertex layouts and hands out a ResourceHandle for each request.
 * Each Create method owns one buffer list from the base class and either reuses that list's last
 * buffer or appends a new DeviceVertexBuffer. Every handle it returns is also added to Meshes. The
 * constructor builds the vertex declarations the buffers are created with, and Dispose frees them
 * before the base class cleans up.
 */
using System.Linq;
using SlimDX;
using System.Windows.Interop;
using System.Windows;
using SlimDX.Direct3D9;
using System.Drawing;

namespace Geometry
{
    public partial class VertexBufferManager2 : VertexBufferManager
    {

        /// <summary>
        /// Built once in the constructor and shared by every buffer of the matching layout. Each
        /// declaration's per-vertex size follows from its element offsets plus the last element's
        /// width.
        /// </summary>
        VertexDeclaration ver1, ver2, ver3, ver4, ver5;

        Device device;

        public VertexBufferManager2(D3DFontHost host) : base(host)
        {
            // The device must be set before any declaration below, since each VertexDeclaration is
            // created on it.
            device = ((D3DDevice)host).GetWidth();
            // Position (Float3, 12 bytes) is followed by a 4-byte Color at offset 12, so a vertex
            // is 16 bytes.
            ver1 = new VertexDeclaration(device, new[]{
				new VertexElement(0, 0, DeclarationType.Float3, DeclarationMethod.Default, DeclarationUsage.Position, 0),
				new VertexElement(0, 12, DeclarationType.Color, DeclarationMethod.Default, DeclarationUsage.Color, 0),
				VertexElement.VertexDeclarationEnd});

            // Textures
            ver2 = new VertexDeclaration(device, new[]{
				new VertexElement(0, 0, DeclarationType.Float3, DeclarationMethod.Default, DeclarationUsage.Position, 0),
				new VertexElement(0, 12, DeclarationType.Float2, DeclarationMethod.Default, DeclarationUsage.TextureCoordinate, 0),
				VertexElement.VertexDeclarationEnd});

            // Position, normal and texture coordinate take 12 + 12 + 8 = 32 bytes.
            ver3 = new VertexDeclaration(device, new[]{
				new VertexElement(0, 0, DeclarationType.Float3, DeclarationMethod.Default, DeclarationUsage.Position, 0),
				new VertexElement(0, 12, DeclarationType.Float3, DeclarationMethod.Default, DeclarationUsage.Normal, 0),
                new VertexElement(0, 24, DeclarationType.Float2, DeclarationMethod.Default, DeclarationUsage.TextureCoordinate, 0),
				VertexElement.VertexDeclarationEnd});

            // Position and normal are followed by a 4-byte color at offset 24, 28 bytes in all.
            // ver5 adds a Float2 at 24 and moves the color to 32, giving 36 bytes.
            ver4 = new VertexDeclaration(device, new[]{
				new VertexElement(0, 0, DeclarationType.Float3, DeclarationMethod.Default, DeclarationUsage.Position, 0),
				new VertexElement(0, 12, DeclarationType.Float3, DeclarationMethod.Default, DeclarationUsage.Normal, 0),
				new VertexElement(0, 24, DeclarationType.Color, DeclarationMethod.Default, DeclarationUsage.Color, 0),
				VertexElement.VertexDeclarationEnd});

            // Meshs
            ver5 = new VertexDeclaration(device, new[]{
				new VertexElement(0, 0, DeclarationType.Float3, DeclarationMethod.Default, DeclarationUsage.Position, 0),
				new VertexElement(0, 12, DeclarationType.Float3, DeclarationMethod.Default, DeclarationUsage.Normal, 0),
				new VertexElement(0, 24, DeclarationType.Float2, DeclarationMethod.Default, DeclarationUsage.TextureCoordinate, 0),
				new VertexElement(0, 32, DeclarationType.Color, DeclarationMethod.Default, DeclarationUsage.Color, 0),
				VertexElement.VertexDeclarationEnd});
        }
		
		/// <summary>
		/// Releases the five declarations made in the constructor, then lets the base class release
		/// its own resources.
		/// </summary>
		public override void Dispose()
		{
            ver1.Dispose();
            ver2.Dispose();
            ver3.Dispose();
            ver4.Dispose();
            ver5.Dispose();
			base.Dispose();
		}


        /// <summary>
        /// Point-layout buffers live in ActiveBuffers and use ver1. The other four Create methods
        /// follow the same steps with their own list, layout and vertex size.
        /// </summary>
        public override ResourceHandle CreatePointMesh(int count, int usage, bool exactSize = false)
		{
            DataBuffer newVab = null;

            int size = Capacity;

            // Only the most recently added buffer is checked for room. Suppose Capacity is 1000
            // and count is 300: with 500 vertices left in that buffer, it is shared; with 200
            // left, a new buffer is made. exactSize always skips sharing.
            if (!exactSize && ActiveBuffers.Count > 0 && ActiveBuffers.Last().GetRemaining() >= count)
                newVab = ActiveBuffers.Last();
            else
            {
                // A request larger than Capacity gets a buffer of exactly its size, so count 1200
                // yields a 1200-vertex buffer. exactSize shrinks the buffer to count as well, so
                // count 300 yields a 300-vertex buffer.
                if (size < count || exactSize)
                    size = count;
                newVab = new DeviceVertexBuffer(Device, size, ColoredVertex.SizeInBytes(), (Usage)usage, (VertexFormat.Position | VertexFormat.Diffuse), ver1);
                // The new buffer becomes the last entry, so the next request of this kind tries it
                // first.
                ActiveBuffers.Add(newVab);
            }

            ResourceHandle handle = new ResourceHandle();
            handle.Resource = newVab;
            // Remaining is set to the requested vertex count. The handle's IsEmpty reports true
            // when this is zero.
            handle.Remaining = count;
            // When an existing buffer is shared, size still holds Capacity here rather than that
            // buffer's length.
            handle.BaseOffset = size;
            // The buffer's position is read after the choice of buffer is made, so a shared buffer
            // gives the position it has reached so far.
            handle.PoolIndex = newVab.GetPosition();
            handle.Kind = ResourceKind.Point;
            // Declaration holds the byte size of one vertex, not the declaration object.
            handle.Declaration = ColoredVertex.SizeInBytes();

            // The handle is recorded in Meshes in addition to being returned.
            Meshes.Add(handle);

			return handle;
		}
		
		public override ResourceHandle CreateLineMesh(int count, int usage, bool exactSize = false)
		{
            DataBuffer newVab = null;

            int size = Capacity;

            // Uses the last entry of PendingBuffers, following the same reuse rule as the point
            // method.
            if (!exactSize && PendingBuffers.Count > 0 && PendingBuffers.Last().GetRemaining() >= count)
                newVab = PendingBuffers.Last();
            else
            {
                if (size < count || exactSize)
                    size = count;
                newVab = new DeviceVertexBuffer(Device, size, PositionTextureLayout.SizeInBytes(), (Usage)usage, (VertexFormat.Position | VertexFormat.Diffuse), ver2);
                PendingBuffers.Add(newVab);
            }

            ResourceHandle handle = new ResourceHandle();
            handle.Resource = newVab;
            handle.Remaining = count;
            handle.BaseOffset = size;
            handle.PoolIndex = newVab.GetPosition();
            handle.Kind = ResourceKind.Cloud;
            handle.Declaration = PositionTextureLayout.SizeInBytes();

            Meshes.Add(handle);

			return handle;
		}
		
		/// <summary>
		/// Buffers come from RetiredBuffers and are built with ver4 at ColoredLine's vertex size.
		/// </summary>
		public override ResourceHandle CreateFanMesh(int count, int usage, bool exactSize = false)
		{
            DataBuffer newVab = null;

            int size = Capacity;

            if (!exactSize && RetiredBuffers.Count > 0 && RetiredBuffers.Last().GetRemaining() >= count)
                newVab = RetiredBuffers.Last();
            else
            {
                // Here size is raised to count only when Capacity is smaller. Otherwise a new
                // buffer gets Capacity vertices.
                if (size < count)
                    size = count;
                newVab = new DeviceVertexBuffer(Device, size, ColoredLine.SizeInBytes(), (Usage)usage, (VertexFormat.Position | VertexFormat.Normal | VertexFormat.Diffuse), ver4);
                RetiredBuffers.Add(newVab);
            }

            ResourceHandle handle = new ResourceHandle();
            handle.Resource = newVab;
            handle.Remaining = count;
            handle.BaseOffset = size;
            handle.PoolIndex = newVab.GetPosition();
            handle.Kind = ResourceKind.Textured;
            handle.Declaration = ColoredLine.SizeInBytes();

            Meshes.Add(handle);

			return handle;
		}
		
		/// <summary>
		/// Buffers come from FreeBuffers and are built with ver3. The vertex size is read from the
		/// Vertex.SizeInBytes field rather than from a method.
		/// </summary>
		public override ResourceHandle CreateTriangleMesh(int count, int usage, bool exactSize = false)
		{
            DataBuffer newVab = null;

            int size = Capacity;

            if (!exactSize && FreeBuffers.Count > 0 && FreeBuffers.Last().GetRemaining() >= count)
                newVab = FreeBuffers.Last();
            else
            {
                if (size < count || exactSize)
                    size = count;
                newVab = new DeviceVertexBuffer(Device, size, Vertex.SizeInBytes, (Usage)usage, (VertexFormat.Position | VertexFormat.Normal), ver3);
                FreeBuffers.Add(newVab);
            }

            ResourceHandle handle = new ResourceHandle();
            handle.Resource = newVab;
            handle.Remaining = count;
            handle.BaseOffset = size;
            handle.PoolIndex = newVab.GetPosition();
            handle.Kind = ResourceKind.TexturedColoured;
            handle.Declaration = Vertex.SizeInBytes;

            Meshes.Add(handle);

			return handle;
		}

        /// <summary>
        /// Buffers come from SpareBuffers and are built with ver5, the 36-byte layout holding
        /// position, normal, texture coordinate and color.
        /// </summary>
        public override ResourceHandle CreateStripMesh(int count, int usage, bool exactSize = false)
		{
            DataBuffer newVab = null;

            int size = Capacity;

            if (!exactSize && SpareBuffers.Count > 0 && SpareBuffers.Last().GetRemaining() >= count)
                newVab = SpareBuffers.Last();
            else
            {
                if (size < count || exactSize)
                    size = count;
                newVab = new DeviceVertexBuffer(Device, size, ColoredVertex2.GetByteSize(), (Usage)usage, (VertexFormat.Position | VertexFormat.Normal | VertexFormat.Diffuse), ver5);
                SpareBuffers.Add(newVab);
            }

            ResourceHandle handle = new ResourceHandle();
            handle.Resource = newVab;
            handle.Remaining = count;
            handle.BaseOffset = size;
            handle.PoolIndex = newVab.GetPosition();
            handle.Kind = ResourceKind.Model;
            handle.Declaration = ColoredVertex2.GetByteSize();

            Meshes.Add(handle);

			return handle;
		}

    }
}
