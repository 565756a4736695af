/*
 * Creates buffers through the overridable CreateBuffer hook and keeps each buffer made by Create
 * in a list. DisposeAll disposes every listed buffer and then empties the list.
 */
using System.Collections.Generic;

namespace Geometry
{
    public class BufferFactory
    {
        private SceneRenderer renderer;

        private List<BufferBase> buffers;

        public BufferFactory(SceneRenderer renderer)
        {
            this.renderer = renderer;
            buffers = new List<BufferBase>();
        }

        public void DisposeAll()
        {
            foreach (BufferBase item in buffers)
            {
                item.Dispose();
            }
            buffers.Clear();
        }

        public BufferBase Create(int indexCount, int startIndex, bool use16BitIndices = false)
        {
            BufferBase buffer = this.CreateBuffer(indexCount, startIndex, use16BitIndices);
            buffers.Add(buffer);
            return buffer;
        }

        /// <summary>
        /// The base version returns null, so subclasses override it to build a real buffer.
        /// </summary>
        protected virtual BufferBase CreateBuffer(int indexCount, int startIndex, bool use16BitIndices = false)
        {
            return null;
        }

        public void Release(BufferBase buffer)
        {
            // The buffer stays in the list, so a later DisposeAll calls Dispose on it a second
            // time.
            buffer.Dispose();
        }
    }
}
