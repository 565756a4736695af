namespace Geometry
{
	using System;

    
    /// <summary>
    /// Base for vertex buffers. Size is a vertex count and Offset is the append cursor, both in
    /// vertices; Stride is the byte size of one vertex. Every virtual here does nothing, so a
    /// subclass must override each call it needs. It stood under the name of the face record
    /// GeometryBuffer2 (GeometryBuffer2.cs); the SceneRenderer classes use it as SceneBuffer.
    /// </summary>
    public class SceneBuffer : IDisposable
    {
        protected int Size;
        protected int Offset;
        protected int Stride;
        protected SceneRenderer Source;

        public int Capacity() { return this.Size; }
        public int Position() { return this.Offset; }
        /// <summary>
        /// Vertices still free for Append. It is not clamped, so it goes negative if appends run
        /// past Size.
        /// </summary>
        public int Remaining() { return (this.Size - this.Offset); }

        public SceneBuffer(SceneRenderer source, int size, int stride)
        {
            this.Size = size;
            this.Stride = stride;
            this.Source = source;
            // Appends begin at the start of the buffer.
            this.Offset = 0;
        }
        public virtual void Dispose()
        {
        }
        public virtual void SetData<T>(int index, T[] data) where T: struct
        {
        }
        public virtual void SetRange<T>(int start, int count, T[] data) where T: struct
        {
        }
        public virtual void Append<T>(T[] data) where T: struct
        {
        }
        public virtual void AppendRange<T>(int start, int count, T[] data) where T: struct
        {
        }
        public virtual void CopyVertexData(BufferSlice slice, int value)
        {
        }
        public virtual void TranslateVertices(BufferSlice slice, double dx, double dy, double dz)
        {
        }
        public virtual void DrawPrimitive(int type)
        {
        }
        public virtual void DrawElements(int type, params int[] ranges)
        {
        }
        public virtual void DrawRange(int type, int start, int count)
        {
        }
        public virtual void DrawIndexed(BufferSlice slice, BufferBase indices)
        {
        }
        public virtual void Flush(int first, int second)
        {
        }
    }
}
