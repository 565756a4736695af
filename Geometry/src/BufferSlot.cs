namespace Geometry
{
    /// <summary>
    /// Describes one slice of a buffer. A default value has a null Buffer and a zero count.
    /// </summary>
    public struct BufferSlot
    {
        public BufferKind Kind;

        public int Index;

        public int Offset;

        public int Slot;

        public int Token;

        public GeometryBuffer Buffer;

        public int Flags;

        /// <summary>
        /// A slice counts as empty when its vertex count is zero.
        /// </summary>
        public bool IsEmpty()
        {
            return this.Offset == 0;
        }

        /// <summary>
        /// Only the count is cleared. Buffer, Index and the other fields keep their values.
        /// </summary>
        public void Reset()
        {
            this.Offset = 0;
        }

        /// <summary>
        /// The vertex count of the slice.
        /// </summary>
        public int Count
        {
            get { return this.Offset; }
        }

        /// <summary>
        /// An empty slice has to be built before it can be drawn.
        /// </summary>
        public bool IsInvalid()
        {
            return this.IsEmpty();
        }

        public bool HasNoVertices()
        {
            return this.IsEmpty();
        }

        public void ClearCount()
        {
            this.Reset();
        }
    }
}
