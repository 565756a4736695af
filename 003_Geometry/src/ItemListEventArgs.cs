using System;
using System.Collections.Generic;

namespace Geometry
{
    /// <summary>
    /// Event data passing a list of contours to handlers.
    /// </summary>
    public class ItemListEventArgs : EventArgs
    {
        public List<Contour> Items;

        public ItemListEventArgs(List<Contour> items)
        {
            // Keeps the caller's list reference.
            this.Items = items;
        }
    }
}
