/*
 * Declares a shape with size fields whose BuildPaths passes both points straight to the base
 * builder and returns its result.
 */
using System.Collections.Generic;

namespace Geometry
{
    public partial class StyledShape : PathBuilder4
    {
        public double Width;
        public double Height;
        public double Depth;
        public double BarDepth;
        public double Inset;

        public override List<Outline2> BuildPaths(double x1, double y1,
            double x2, double y2) {
                return base.BuildPaths(x1, y1, x2, y2);
        }

        public StyledShape() {
        }
    }
}
