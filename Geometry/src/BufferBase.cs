/*
 * Base for index buffers. It holds the renderer, the index range and the byte size of each index,
 * and offers virtual Write, WriteRange and Dispose hooks for subclasses to fill in; the base Write
 * and WriteRange do nothing.
 */
using System;

namespace Geometry
{
    public class BufferBase : IDisposable
    {
        protected SceneRenderer context;

        protected int startIndex;

        protected int indexCount;

        protected bool isDisposed;

        protected bool use16BitIndices;

        protected int indexSize;

        public int StartIndex
        {
            get
            {
                return startIndex;
            }
        }

        public int IndexCount
        {
            get
            {
                return indexCount;
            }
        }

        public BufferBase(SceneRenderer context, int indexCount, int startIndex, bool use16BitIndices = false)
        {
            this.context = context;
            this.startIndex = startIndex;
            this.indexCount = indexCount;
            this.use16BitIndices = use16BitIndices;
            // 16-bit indices take 2 bytes each and 32-bit indices take 4, and subclasses multiply
            // element counts by indexSize to get byte lengths.
            if (use16BitIndices)
            {
                indexSize = 2;
            }
            else
            {
                indexSize = 4;
            }
        }

        public virtual void Dispose()
        {
            // Subclasses check this flag so that a repeated Dispose call does nothing.
            isDisposed = true;
        }

        public virtual void Write<T>(T[] data) where T : struct
        {
        }

        public virtual void WriteRange<T>(int start, int count, T[] data) where T : struct
        {
        }
    }
}
