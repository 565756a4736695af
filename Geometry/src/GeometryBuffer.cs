/*
 * Wraps a Direct3D 9 vertex buffer so callers can fill it with vertex structs and draw it.
 * GeometryBuffer holds the vertex count, byte stride and an append cursor, and its virtual members
 * do nothing. DeviceVertexBuffer overrides them against a SlimDX vertex buffer. Each write locks a
 * byte range computed as vertex index times Stride, copies data, then unlocks. Each draw binds the
 * buffer and declaration to stream 0 before issuing primitives.
 */
using System;
using System.IO;
using SlimDX.Direct3D9;
using SlimDX;

namespace Geometry
{
    /// <summary>
    /// Base whose virtual members are no-ops, so calling them on a plain GeometryBuffer changes
    /// nothing.
    /// </summary>
    public class GeometryBuffer : IDisposable
    {
        /// <summary>
        /// Capacity in vertices, fixed at construction; byte size is VertexCount times Stride.
        /// </summary>
        protected int VertexCount;
        /// <summary>
        /// Next vertex index that Append and AppendRange write at; only those two methods advance
        /// it.
        /// </summary>
        protected int Cursor;
        /// <summary>
        /// Bytes per vertex, used to turn vertex indices into byte offsets.
        /// </summary>
        protected int Stride;
        protected D3DViewportBase Source;

        public int GetCount()
        {
            return VertexCount;
        }

        public int GetCursor()
        {
            return Cursor;
        }

        /// <summary>
        /// Vertices left before Cursor reaches VertexCount, e.g. capacity 100 after appending 30
        /// gives 70.
        /// </summary>
        public int GetRemaining()
        {
            return VertexCount - Cursor;
        }

        /// <summary>
        /// The cursor starts at zero, so the first Append writes at the start of the buffer.
        /// </summary>
        public GeometryBuffer(D3DViewportBase source, int vertexCount, int stride)
        {
            VertexCount = vertexCount;
            Stride = stride;
            Source = source;
            Cursor = 0;
        }

        public virtual void Dispose()
        {
        }

        public virtual void Write<T>(int offset, T[] data) where T : struct
        {
        }

        public virtual void WriteRange<T>(int offset, int length, T[] data) where T : struct
        {
        }

        public virtual void Append<T>(T[] data) where T : struct
        {
        }

        public virtual void AppendRange<T>(int offset, int length, T[] data) where T : struct
        {
        }

        public virtual void Load(BufferSlot slot, int value)
        {
        }

        public virtual void Draw(int type)
        {
        }

        public virtual void DrawPairs(int type, params int[] segments)
        {
        }

        public virtual void DrawRange(int type, int offset, int length)
        {
        }

        public virtual void DrawIndexed(BufferSlot slot, BufferBase indexData)
        {
        }

        public virtual void Flush(int offset, int length)
        {
        }

        /// <summary>
        /// Returns the group's child collection; key1 and key2 do not affect the result.
        /// </summary>
        internal static System.Windows.Media.TransformCollection GetChildTransforms(System.Windows.Media.TransformGroup group, int key1, int key2)
        {
            return group.Children;
        }
    }

    public class DeviceVertexBuffer : GeometryBuffer
    {
        private SlimDX.Direct3D9.VertexBuffer vertexBuffer;
        private VertexDeclaration vertexDeclaration;
        private SlimDX.Direct3D9.Device device;

        /// <summary>
        /// The device and the last vertex buffer argument both come from casting source to
        /// Direct3DRenderer, so source must be that type or the cast throws.
        /// </summary>
        public DeviceVertexBuffer(D3DViewportBase source, int vertexCount, int stride, Usage usage, VertexFormat fvf, VertexDeclaration declaration)
            : base(source, vertexCount, stride)
        {
            device = ((Direct3DRenderer)source).Width();
            vertexBuffer = new SlimDX.Direct3D9.VertexBuffer(device, stride * vertexCount, usage, fvf, ((Direct3DRenderer)source).RenderState());
            vertexDeclaration = declaration;
        }

        /// <summary>
        /// Only the vertex buffer is released here; the declaration passed in is not disposed by
        /// this class.
        /// </summary>
        public override void Dispose()
        {
            vertexBuffer.Dispose();

            base.Dispose();
        }

        /// <summary>
        /// Overwrites data.Length vertices starting at vertex offset, leaving Cursor unchanged.
        /// </summary>
        public override void Write<T>(int offset, T[] data)
        {
            DataStream stream = vertexBuffer.Lock(offset * Stride, data.Length * Stride, LockFlags.None);
            stream.WriteRange<T>(data);
            vertexBuffer.Unlock();
            stream.Dispose();
        }

        /// <summary>
        /// The same offset sets both the buffer position and the start index in data, so offset 4
        /// with length 3 copies data[4..6] into vertices 4 to 6.
        /// </summary>
        public override void WriteRange<T>(int offset, int length, T[] data)
        {
            DataStream stream = vertexBuffer.Lock(offset * Stride, length * Stride, LockFlags.None);
            stream.WriteRange<T>(data, offset, length);
            vertexBuffer.Unlock();
            stream.Dispose();
        }

        /// <summary>
        /// Writes at the cursor and then advances it, so successive calls pack arrays back to back.
        /// </summary>
        public override void Append<T>(T[] data)
        {
            DataStream stream = vertexBuffer.Lock(Cursor * Stride, data.Length * Stride, LockFlags.None);
            stream.WriteRange<T>(data);
            vertexBuffer.Unlock();

            Cursor += data.Length;

            stream.Dispose();
        }

        /// <summary>
        /// Copies length elements starting at data[offset] to the cursor position, then advances
        /// the cursor by length.
        /// </summary>
        public override void AppendRange<T>(int offset, int length, T[] data)
        {
            DataStream stream = vertexBuffer.Lock(Cursor * Stride, length * Stride, LockFlags.None);
            stream.WriteRange<T>(data, offset, length);
            vertexBuffer.Unlock();

            Cursor += length;

            stream.Dispose();
        }

        /// <summary>
        /// Locks slot.Offset vertices from vertex slot.Index and stamps value into each of them.
        /// </summary>
        public override void Load(BufferSlot slot, int value)
        {
            DataStream stream = vertexBuffer.Lock(slot.Index * Stride, slot.Offset * Stride, LockFlags.None);
            byte[] bytes = BitConverter.GetBytes(value);
            // Each pass seeks skip bytes and then writes 4, moving 16, 28 or 36 bytes. For a line
            // slot with Offset 2, the writes land at bytes 24–27 and 52–55 from the lock start.
            int skip = 12;
            if (slot.Kind == BufferKind.line)
            {
                skip = 24;
            }
            if (slot.Kind == BufferKind.triangleList)
            {
                skip = 32;
            }

            for (int i = 0; i < slot.Offset; i++)
            {
                stream.Seek(skip, SeekOrigin.Current);
                stream.Write(bytes, 0, 4);
            }
            vertexBuffer.Unlock();

            stream.Dispose();
        }

        /// <summary>
        /// Turns VertexCount into a primitive count for the given type; integer division drops
        /// leftovers, so 7 vertices as a triangle list draw 2 triangles. A type that matches none
        /// of the branches draws nothing.
        /// </summary>
        public override void Draw(int type)
        {
            device.SetStreamSource(0, vertexBuffer, 0, Stride);
            
            device.VertexDeclaration = vertexDeclaration;

            if (type == Source.PointListType())
            {
                device.DrawPrimitives((PrimitiveType)type, 0, VertexCount);
            }
            else if (type == Source.LineListType())
            {
                device.DrawPrimitives((PrimitiveType)type, 0, VertexCount / 2);
            }
            else if (type == Source.LineStripType())
            {
                device.DrawPrimitives((PrimitiveType)type, 0, VertexCount - 1);
            }
            else if (type == Source.TriangleListType())
            {
                device.DrawPrimitives((PrimitiveType)type, 0, VertexCount / 3);
            }
            else if (type == Source.TriangleStripType())
            {
                device.DrawPrimitives((PrimitiveType)type, 0, VertexCount - 2);
            }
            else if (type == Source.TriangleFanType())
            {
                device.DrawPrimitives((PrimitiveType)type, 0, VertexCount - 2);
            }
        }

        /// <summary>
        /// Reads segments as (start vertex, primitive count) pairs, so 0,2,6,1 draws 2 primitives
        /// from vertex 0 and then 1 from vertex 6.
        /// </summary>
        public override void DrawPairs(int type, params int[] segments)
        {
            device.SetStreamSource(0, vertexBuffer, 0, Stride);
            device.VertexDeclaration = vertexDeclaration;
            for (int i = 0; i < segments.Length; i += 2)
            {
                device.DrawPrimitives((PrimitiveType)type, segments[i], segments[i + 1]);
            }
        }

        public override void DrawRange(int type, int offset, int length)
        {
            // The byte offset shifts the stream start, so start vertex 0 in the call below means
            // vertex offset in the buffer, and length counts primitives.
            device.SetStreamSource(0, vertexBuffer, offset * Stride, Stride);
            device.VertexDeclaration = vertexDeclaration;

            device.DrawPrimitives((PrimitiveType)type, 0, length);
        }

        public override void DrawIndexed(BufferSlot slot, BufferBase indexData)
        {
            device.SetStreamSource(0, vertexBuffer, 0, Stride);
            device.VertexDeclaration = vertexDeclaration;

            // Binds the index buffer before drawing; the primitive type below is the value
            // GetLength returns on indexData.
            device.Indices = (indexData as D3DIndexBuffer).GetLength();

            int type = indexData.GetLength();
            if (type == Source.PointListType())
            {
                // The primitive count comes from the index element count, using the same per-type
                // rules as Draw.
                device.DrawIndexedPrimitives((PrimitiveType)type, 0, 0, VertexCount, 0, indexData.GetElementCount());
            }
            else if (type == Source.LineListType())
            {
                device.DrawIndexedPrimitives((PrimitiveType)type, 0, 0, VertexCount, 0, indexData.GetElementCount() / 2);
            }
            else if (type == Source.LineStripType())
            {
                device.DrawIndexedPrimitives((PrimitiveType)type, 0, 0, VertexCount, 0, indexData.GetElementCount() - 1);
            }
            else if (type == Source.TriangleListType())
            {
                device.DrawIndexedPrimitives((PrimitiveType)type, 0, 0, VertexCount, 0, indexData.GetElementCount() / 3);
            }
            else if (type == Source.TriangleStripType())
            {
                device.DrawIndexedPrimitives((PrimitiveType)type, 0, 0, VertexCount, 0, indexData.GetElementCount() - 2);
            }
            else if (type == Source.TriangleFanType())
            {
                device.DrawIndexedPrimitives((PrimitiveType)type, 0, 0, VertexCount, 0, indexData.GetElementCount() - 2);
            }
        }

        /// <summary>
        /// Left empty here, so Flush does nothing on either class.
        /// </summary>
        public override void Flush(int offset, int length)
        {
        }
    }
}
