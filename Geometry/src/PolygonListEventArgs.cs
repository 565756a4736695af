using System;
using System.Collections.Generic;

namespace Geometry
{
    /// <summary>
    /// Event data passing the polygons an OutlineClipper (or the OrthogonalRouter built on it) has
    /// just produced.
    /// </summary>
    public class PolygonListEventArgs : EventArgs
    {
        public List<Polygon2> Items;

        public PolygonListEventArgs(List<Polygon2> items)
        {
            this.Items = items;
        }
    }
}
