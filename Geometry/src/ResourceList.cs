using System.Collections.Generic;
using SlimDX.Direct3D9;
using System.Windows.Forms;
using SlimDX;
using System.Security;

namespace Geometry
{
	public partial class ResourceList : List<DataBuffer>
	{
		/// <summary>
		/// Throws ArgumentOutOfRangeException on an empty list; callers check Count first.
		/// </summary>
		public DataBuffer Last()
		{
			return this[Count - 1];
		}
	}
    public struct ResourceHandle
    {
        public ResourceKind Kind;
        public int PoolIndex;
        public int Remaining;
        public int BaseOffset;
        public int Declaration;
        public DataBuffer Resource;
        public int LockFlags;

        /// <summary>
        /// A handle counts as empty only when Remaining is exactly zero.
        /// </summary>
        public bool IsEmpty()
        {
            return Remaining == 0 ? true : false;
        }

        /// <summary>
        /// Clears only the count; the buffer reference and offsets are kept.
        /// </summary>
        public void Reset()
        {
            Remaining = 0;
        }

        /// <summary>
        /// Once its mesh is removed the handle lets go of the buffer too, so it reads as disposed.
        /// </summary>
        public void Release()
        {
            Resource = null;
            Remaining = 0;
        }

        /// <summary>
        /// A handle with no buffer (never created, or released) has to be built again.
        /// </summary>
        public bool IsDisposed()
        {
            return Resource == null;
        }
    }
}
