/*
 * Holds per-segment state as a nested data record: one ArcEdge, a link to a parent record, a 3D
 * position, an index and several flags; only ToString adds behaviour.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace Geometry
{
    /// <summary>
    /// Контур, состоящий из последовательности отрезков и дуг
    /// </summary>
    public partial class Contour : List<ArcEdge>
    {
        public class ContourInfo
        {
            /// <summary>
            /// Points to another record of the same type, so records can form a chain toward a
            /// root.
            /// </summary>
            public ContourInfo Parent;
            public ArcEdge Segment;
            public Point3D Position = new Point3D();
            /// <summary>
            /// Starts true, unlike the other flags, which start false.
            /// </summary>
            public bool Enabled = true;
            public int Index;
            public bool Locked;
            public bool Frozen;
            public bool Selected;
            public bool Dirty;

            public override string ToString()
            {
                return String.Format ("Finished: {0}\nis_divergent: {1}\nis_convergent_cycled {2}\nis_ok {3}\n", Locked, Position, Index, Enabled, Selected);
            }
        }
    }
}
