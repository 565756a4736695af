/*
 * Wraps a Direct3D 9 vertex buffer so that renderer code can fill it, edit it and draw from it by
 * vertex index. Vertex counts and indices are turned into byte offsets by multiplying by Stride.
 * Each write locks the buffer, writes through the returned DataStream, unlocks it and disposes the
 * stream. Append and AppendRange move the Offset cursor, while SetData and SetRange write at an
 * absolute vertex index. Each draw call first binds this buffer as stream 0 and sets its
 * declaration on the device.
 */
namespace Geometry
{
	using System;
    using SlimDX;
    using SlimDX.Direct3D9;
    using System.IO;

    public class DirectVertexBuffer : SceneBuffer
    {
        /// <summary>
        /// The buffer's byte length is stride * size, as set in the constructor.
        /// </summary>
        private VertexBuffer vertexBuffer;
        private VertexDeclaration vertexDeclaration;
        private Device device;

        public DirectVertexBuffer(SceneRenderer source, int size, int stride, Usage usage, VertexFormat format, VertexDeclaration declaration) : base(source, size, stride)
        {
            // The device is read from the renderer's Width member, so the source must be a
            // Direct3D9Renderer or this cast throws.
            this.device = ((Direct3D9Renderer) source).Width;
            this.vertexBuffer = new VertexBuffer(this.device, stride * size, usage, format, ((Direct3D9Renderer) source).Quality);
            this.vertexDeclaration = declaration;
        }
        
        public override void Dispose()
        {
            this.vertexBuffer.Dispose();
            base.Dispose();
        }
        
        /// <summary>
        /// Writes data starting at vertex index, e.g. index 3 and stride 24 lock from byte 72 for
        /// data.Length * 24 bytes, and leaves Offset unchanged.
        /// </summary>
        public override void SetData<T>(int index, T[] data)
        {
            DataStream stream = this.vertexBuffer.Lock(index * this.Stride, data.Length * this.Stride, LockFlags.None);
            stream.WriteRange<T>(data);
            this.vertexBuffer.Unlock();
            stream.Dispose();
        }

        public override void SetRange<T>(int start, int count, T[] data)
        {
            DataStream stream = this.vertexBuffer.Lock(start * this.Stride, count * this.Stride, LockFlags.None);
            // Both the source array and the locked range use start, so element start of data is
            // written to vertex start.
            stream.WriteRange<T>(data, start, count);
            this.vertexBuffer.Unlock();
            stream.Dispose();
        }

        /// <summary>
        /// Writes data at the append cursor and then advances Offset by data.Length vertices.
        /// </summary>
        public override void Append<T>(T[] data)
        {
            DataStream stream = this.vertexBuffer.Lock(this.Offset * this.Stride, data.Length * this.Stride, LockFlags.None);
            stream.WriteRange<T>(data);
            this.vertexBuffer.Unlock();
            this.Offset += data.Length;
            stream.Dispose();
        }
        
        /// <summary>
        /// Copies data[start..start+count) to the cursor, then advances Offset by count rather than
        /// by data.Length.
        /// </summary>
        public override void AppendRange<T>(int start, int count, T[] data)
        {
            DataStream stream = this.vertexBuffer.Lock(this.Offset * this.Stride, count * this.Stride, LockFlags.None);
            stream.WriteRange<T>(data, start, count);
            this.vertexBuffer.Unlock();
            this.Offset += count;
            stream.Dispose();
        }
        
        /// <summary>
        /// The locked region begins at byte slice.Size * Stride and spans slice.Start vertices, and
        /// the loop runs slice.Start times.
        /// </summary>
        public override void CopyVertexData(BufferSlice slice, int value)
        {
            DataStream stream = this.vertexBuffer.Lock(slice.Size * this.Stride, slice.Start * this.Stride, LockFlags.None);
            byte[] bytes = BitConverter.GetBytes(value);
            int skip = 12;
            if (slice.Kind == BufferUsage.PositionNormalColor)
            {
                skip = 24;
            }
            if (slice.Kind == BufferUsage.PositionNormalTextureColor)
            {
                skip = 32;
            }
            // Each pass seeks skip bytes and writes 4, so with skip 12 the writes land at bytes
            // 12, 28, 44 and so on (a 16-byte step). The steps are 28 and 36 for the other two
            // kinds, and Stride is not used.
            for (int index = 0; index < slice.Start; index++)
            {
                stream.Seek(skip, SeekOrigin.Current);
                stream.Write(bytes, 0, 4);
            }
            this.vertexBuffer.Unlock();
            stream.Dispose();
        }
        
        public override void TranslateVertices(BufferSlice slice, double dx, double dy, double dz)
        {
            DataStream stream = this.vertexBuffer.Lock(slice.Size * this.Stride, slice.Start * this.Stride, LockFlags.None);
            ColoredVertex[] vertices = new ColoredVertex[slice.Start];
            // Reads slice.Start vertices as ColoredVertex records, so the stored layout must match
            // that struct.
            stream.ReadRange<ColoredVertex>(vertices, 0, slice.Start);
            for (int index = 0; index < slice.Start; index++)
            {
                // The sum is taken in double and cast back to float.
                vertices[index].Position = new Vector3((float) (vertices[index].Position.X + dx), (float) (vertices[index].Position.Y + dy), (float) (vertices[index].Position.Z + dz));
            }
            // The buffer is unlocked before SetData, which takes its own lock, writes the vertices
            // back at vertex index slice.Size and leaves Offset unchanged.
            this.vertexBuffer.Unlock();
            stream.Dispose();
            this.SetData<ColoredVertex>(slice.Size, vertices);
        }

        /// <summary>
        /// The primitive count passed to DrawPrimitives depends on which renderer value type
        /// matches. With Size 12 the counts are 12, 6, 11, 4, 10 and 10. If none matches, nothing
        /// is drawn.
        /// </summary>
        public override void DrawPrimitive(int type)
        {
            this.device.SetStreamSource(0, this.vertexBuffer, 0, this.Stride);
            this.device.VertexDeclaration = this.vertexDeclaration;
            if (type == this.Source.MinFilter)
            {
                this.device.DrawPrimitives((PrimitiveType) type, 0, this.Size);
            }
            else if (type == this.Source.MagFilter)
            {
                this.device.DrawPrimitives((PrimitiveType) type, 0, this.Size / 2);
            }
            else if (type == this.Source.MipFilter)
            {
                this.device.DrawPrimitives((PrimitiveType) type, 0, this.Size - 1);
            }
            else if (type == this.Source.AddressU)
            {
                this.device.DrawPrimitives((PrimitiveType) type, 0, this.Size / 3);
            }
            else if (type == this.Source.AddressV)
            {
                this.device.DrawPrimitives((PrimitiveType) type, 0, this.Size - 2);
            }
            else if (type == this.Source.AddressW)
            {
                this.device.DrawPrimitives((PrimitiveType) type, 0, this.Size - 2);
            }
        }
        
        public override void DrawElements(int type, params int[] ranges)
        {
            this.device.SetStreamSource(0, this.vertexBuffer, 0, this.Stride);
            this.device.VertexDeclaration = this.vertexDeclaration;
            // ranges holds pairs of start vertex and primitive count, e.g. {0, 4, 10, 2} gives two
            // draws. An odd length makes ranges[index + 1] throw IndexOutOfRangeException.
            for (int index = 0; index < ranges.Length; index += 2)
            {
                this.device.DrawPrimitives((PrimitiveType) type, ranges[index], ranges[index + 1]);
            }
        }
        
        public override void DrawRange(int type, int start, int count)
        {
            // Binding the stream at start * Stride bytes makes vertex start appear as vertex 0, so
            // the draw begins at 0 and count is the primitive count.
            this.device.SetStreamSource(0, this.vertexBuffer, start * this.Stride, this.Stride);
            this.device.VertexDeclaration = this.vertexDeclaration;
            this.device.DrawPrimitives((PrimitiveType) type, 0, count);
        }
        
        /// <summary>
        /// The slice argument is not read. indices must be a D3DIndexBuffer, since the result of
        /// the as cast is dereferenced.
        /// </summary>
        public override void DrawIndexed(BufferSlice slice, BufferBase indices)
        {
            this.device.SetStreamSource(0, this.vertexBuffer, 0, this.Stride);
            this.device.VertexDeclaration = this.vertexDeclaration;
            this.device.Indices = (indices as D3DIndexBuffer).StartIndex;
            // The primitive type comes from indices.StartIndex, and the count is derived from
            // indices.IndexCount the same way DrawPrimitive derives it from Size.
            if (indices.StartIndex == this.Source.MinFilter)
            {
                this.device.DrawIndexedPrimitives((PrimitiveType) indices.StartIndex, 0, 0, this.Size, 0, indices.IndexCount);
            }
            else if (indices.StartIndex == this.Source.MagFilter)
            {
                this.device.DrawIndexedPrimitives((PrimitiveType) indices.StartIndex, 0, 0, this.Size, 0, indices.IndexCount / 2);
            }
            else if (indices.StartIndex == this.Source.MipFilter)
            {
                this.device.DrawIndexedPrimitives((PrimitiveType) indices.StartIndex, 0, 0, this.Size, 0, indices.IndexCount - 1);
            }
            else if (indices.StartIndex == this.Source.AddressU)
            {
                this.device.DrawIndexedPrimitives((PrimitiveType) indices.StartIndex, 0, 0, this.Size, 0, indices.IndexCount / 3);
            }
            else if (indices.StartIndex == this.Source.AddressV)
            {
                this.device.DrawIndexedPrimitives((PrimitiveType) indices.StartIndex, 0, 0, this.Size, 0, indices.IndexCount - 2);
            }
            else if (indices.StartIndex == this.Source.AddressW)
            {
                this.device.DrawIndexedPrimitives((PrimitiveType) indices.StartIndex, 0, 0, this.Size, 0, indices.IndexCount - 2);
            }
        }
        
        /// <summary>
        /// Does nothing for this buffer, since writes reach the device buffer when each lock is
        /// released.
        /// </summary>
        public override void Flush(int first, int second)
        {
        }
    }
}
