/*
 * An arc edge that also carries an integer Priority. Its constructors mirror the base line and arc
 * forms, passing null as the final base argument.
 */
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class PrioritizedPlacement : ArcEdge
    {
        public int Priority;

        public PrioritizedPlacement(Point3D start, Point3D end, int priority) : base(start, end, null)
        {
            this.Priority = priority;
        }

        public PrioritizedPlacement(Point3D start, Point3D center, Point3D end, bool clockwise, int priority)
            : base(start, center, end, clockwise, null)
        {
            this.Priority = priority;
        }

        /// <summary>
        /// With these two overloads Priority keeps its default of 0.
        /// </summary>
        public PrioritizedPlacement(Point3D start, Point3D end)
            : base(start, end, null)
        {
        }

        public PrioritizedPlacement(Point3D start, Point3D center, Point3D end, bool clockwise)
            : base(start, center, end, clockwise, null)
        {
        }
    }
}
