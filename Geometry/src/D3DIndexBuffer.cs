/*
 * Direct3D 9 index buffer. The first Write or WriteRange creates the native IndexBuffer at full
 * size, and each write locks a byte range, copies the data through the DataStream and unlocks.
 */
using SlimDX;
using SlimDX.Direct3D9;

namespace Geometry
{
    public class D3DIndexBuffer : BufferBase
    {
        private IndexBuffer indexBuffer;

        private Direct3D9Renderer renderer;

        /// <summary>
        /// Hides the base StartIndex and returns the native IndexBuffer, which stays null until the
        /// first write.
        /// </summary>
        public new IndexBuffer StartIndex
        {
            get
            {
                return indexBuffer;
            }
        }

        public D3DIndexBuffer(SceneRenderer context, int indexCount, int startIndex, bool use16BitIndices)
            : base(context, indexCount, startIndex, use16BitIndices)
        {
            renderer = (Direct3D9Renderer)context;
            indexBuffer = null;
        }

        public override void Dispose()
        {
            // Returning early stops a second Dispose, such as one from DisposeAll after Release,
            // from touching the already disposed buffer.
            if (isDisposed)
            {
                return;
            }
            base.Dispose();
            if (indexBuffer != null)
            {
                indexBuffer.Dispose();
                indexBuffer = null;
            }
        }

        public override void Write<T>(T[] data)
        {
            if (indexBuffer == null)
            {
                // Allocates indexCount * indexSize bytes, so 300 16-bit indices give 600 bytes.
                indexBuffer = new IndexBuffer(renderer.Width, indexCount * indexSize, Usage.WriteOnly, ((Direct3D9Renderer)context).Quality, use16BitIndices);
            }
            DataStream dataStream = indexBuffer.Lock(0, data.Length * indexSize, LockFlags.None);
            dataStream.WriteRange<T>(data);
            indexBuffer.Unlock();
        }

        public override void WriteRange<T>(int start, int count, T[] data)
        {
            if (indexBuffer == null)
            {
                indexBuffer = new IndexBuffer(renderer.Width, indexCount * indexSize, Usage.WriteOnly, ((Direct3D9Renderer)context).Quality, use16BitIndices);
            }
            // The byte offset and length come from element counts: start 10 and count 5 with
            // 32-bit indices lock 20 bytes at offset 40.
            DataStream dataStream = indexBuffer.Lock(start * indexSize, count * indexSize, LockFlags.None);
            dataStream.WriteRange<T>(data, start, count);
            indexBuffer.Unlock();
        }
    }
}
