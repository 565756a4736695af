using System.Collections.Generic;

namespace Geometry
{
    /// <summary>
    /// A buffer list whose last entry is the one that new slices reuse.
    /// </summary>
    public class SpriteList : List<GeometryBuffer>
    {
        /// <summary>
        /// Throws when the list is empty, so callers check Count first.
        /// </summary>
        public GeometryBuffer GetLast()
        {
            return base[Count - 1];
        }
    }
}
