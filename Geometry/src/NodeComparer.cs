/*
 * Orders nodes by where their positions fall along a single segment. The segment is taken only
 * from the first node's Payload, so both nodes are expected to lie on it.
 */
namespace Geometry {
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    public partial class NodeComparer : System.Collections.Generic.IComparer<GraphNode> {
        public int Compare(GraphNode x, GraphNode y) {
            ArcSegment segment = x.Payload;
            if (segment.IsLine()) {
                // Lines: order by distance from the start point.
                if (Point3DExtensions.Distance3D(segment.GetStartPoint(), x.Position) < Point3DExtensions.Distance3D(segment.GetStartPoint(), y.Position)) {
                    return -1;
                }
                if (Point3DExtensions.Distance3D(segment.GetStartPoint(), x.Position) > Point3DExtensions.Distance3D(segment.GetStartPoint(), y.Position)) {
                    return 1;
                }
                return 0;
            }
            // A segment that is neither a line nor an arc makes every pair compare equal.
            if (!segment.IsArc) {
                return 0;
            }
            // Arcs: order by sweep angle from the start point.
            ArcSegment first = new ArcSegment(segment.GetStartPoint(), segment.GetCenterPoint(), x.Position, segment.Clockwise, null);
            ArcSegment second = new ArcSegment(segment.GetStartPoint(), segment.GetCenterPoint(), y.Position, segment.Clockwise, null);
            if (first.SweepAngle < second.SweepAngle) {
                return -1;
            }
            if (first.SweepAngle > second.SweepAngle) {
                return 1;
            }
    
            return 0;
        }
    }
}
