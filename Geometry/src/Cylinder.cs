/*
 * Specialises Quadric for a flat-bottomed cylinder. The constructor sets the offsets that the base
 * class's facet-plane test uses. SolveRoots picks the higher of two edge contact points for the
 * base class's side test. Any vertex within the radius counts as touching at the vertex's own
 * height.
 */
using System.Windows.Media.Media3D;

namespace Geometry
{
    public class Cylinder : Quadric
    {
        /// <summary>
        /// Methods countructs object as in base class, assigning certain properities
        /// </summary>
        public Cylinder(double size, double height):base(size,height)
        {
            halfHeight = height;
            // With halfDepth equal to the radius and halfWidth and offsetZ zero, TryHitUpper
            // shifts the contact one radius horizontally against the normal's X-Y direction, with
            // no vertical part.
            halfDepth = size;
            halfWidth = 0;
            offsetZ = 0; 
        }

        /// <summary>
        /// Here y is the perpendicular distance and half is the half-chord of the radius circle at
        /// that distance: radius 5 and distance 3 give half = 4. The two candidates lie at ±4 along
        /// the edge from the foot, take Z from the edge, and the higher one wins. TryHitSide only
        /// calls this with distance ≤ radius.
        /// </summary>
        protected override double[] SolveRoots(Vector3D start, Vector3D end)
        {
            Vector3D first;
            Vector3D second;
            double x;
            double z;
            double[] roots;
            double half;
            half = PathGeometry.SquareRoot(radius * radius - TerrainView.GetVectorY(ref start, 108, 26) * TerrainView.GetVectorY(ref start, 841, 831), 675, 672);
            first = new Vector3D(half, TerrainView.GetVectorY(ref start, 92, 42), 0);
            second = new Vector3D(-half, TerrainView.GetVectorY(ref start, 54, 64), 0);
            first = Vector3DExtensions.InterpolateZ(first, start, end);
            second = Vector3DExtensions.InterpolateZ(second, start, end);
            if (ColorPopup.ReadZ(ref first, 656, 767) > ColorPopup.ReadZ(ref second, 143, 224))
            {
                x = NodeEventArgs.GetVectorX(ref first, 460, 460);
                z = first.Z;
            }
            else
            {
                x = second.X;
                z = second.Z;
            }
            // The roots are the offset along the edge and the contact height, the pair that
            // IsWithinSlab expects.
            roots = new double[2];
            roots[0] = x;
            roots[1] = z;
            return roots;
        }

        /// <summary>
        /// TryHitLower calls this only for distances within the radius, so it gets 0 and targets
        /// the vertex's own height.
        /// </summary>
        public override double GetEntryDistance(double distance)
        {
            if (distance > radius)
            {
                return -1;
            }
            return 0;
        }

        public override double GetExitDistance(double distance)
        {
            // Returns the radius for any input.
            return radius;
        }
        /// <summary>
        /// key1 and key2 are not read; only the handler is attached.
        /// </summary>
        internal static void BindVisibilityChanged(System.Windows.UIElement element, System.Windows.DependencyPropertyChangedEventHandler handler, int key1, int key2)
        {
            element.IsVisibleChanged += handler;
        }
    }
}
