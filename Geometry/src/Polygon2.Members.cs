using System.Collections.Generic;

namespace Geometry
{
    public partial class Polygon2
    {
        /// <summary>
        /// The pieces of this outline joined into connected chains (BuildChains); with
        /// ItemFilter.Closed only the chains whose ends meet are kept. An outline of zero pieces
        /// gives no chains, and the callers then keep it as it is.
        /// </summary>
        public List<Polygon2> SplitIntoPolygons(ItemFilter filter)
        {
            List<Polygon2> parts = BuildChains();
            if (filter == ItemFilter.Closed)
                parts = parts.FindAll(part => part.IsClosedLoop());
            return parts;
        }
    }
}
