/*
 * Orders polygons ascending by the value ValidateBounds returns, for sorting.
 */
using System;
using System.Collections.Generic;

namespace Geometry {
    public class ValueComparer : IComparer<PolygonShape> {
        public Int32 Compare(PolygonShape x,PolygonShape y) {
            if (x.ValidateBounds() < y.ValidateBounds()) {
                return -1;
            }
            // ValidateBounds is called again here, so one comparison may call it four times.
            if (x.ValidateBounds() > y.ValidateBounds()) {
                return 1;
            }
            return 0;
        }
    }
}
