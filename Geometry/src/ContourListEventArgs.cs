/*
 * Event data carrying a list of contours; the constructor keeps the given list reference as is.
 */
using System;
using System.Collections.Generic;

namespace Geometry
{
    public class ContourListEventArgs : EventArgs
    {
        public List<Contour> Items;

        public ContourListEventArgs(List<Contour> items)
        {
            this.Items = items;
        }
    }
}
