/*
 * Specialises Quadric for a sphere of the given radius. TryHitUpper backs off one radius along the
 * facet normal and lowers the height by one radius. Vertex contact sits at the height of the
 * sphere's lower surface at that horizontal distance. SolveRoots finds where the sphere slice
 * touches a sloping edge.
 */
using System.Windows.Media.Media3D;

namespace Geometry
{
    public class Sphere : Quadric
    {
        public Sphere(double size, double height) : base(size, height)
        {
            halfHeight = height;
            halfDepth = 0;
            halfWidth = size;
            offsetZ = size;
        }

        /// <summary>
        /// The slice at distance y is a circle of radius half. direction is normal to the edge in
        /// the local x-z plane and is flipped to point up. The contact sits half back along it, and
        /// the tip is one radius below the slice centre. For a level edge with radius 5 and
        /// distance 3, half = 4, so the height is edge Z - 1.
        /// </summary>
        protected override double[] SolveRoots(Vector3D start, Vector3D end)
        {
            Vector3D direction;
            Vector3D contact;
            double half;
            double height;
            double[] roots;
            half = PathGeometry.SquareRoot(radius * radius - TerrainView.GetVectorY(ref start, 108, 26) * TerrainView.GetVectorY(ref start, 841, 831), 675, 672);
            direction = new Vector3D(ColorPopup.ReadZ(ref end, 92, 51) - ColorPopup.ReadZ(ref start, 54, 89), -(NodeEventArgs.GetVectorX(ref end, 656, 656) - NodeEventArgs.GetVectorX(ref start, 143, 143)), 0);
            direction = Vector3DExtensions.PlanarNormalized(direction);
            if (TerrainView.GetVectorY(ref direction, 460, 442) < 0)
            {
                direction = ProjectionSection.ScaleVector(-1d, direction, 381, 275);
            }
                
            contact = new Vector3D(-half * NodeEventArgs.GetVectorX(ref direction, 783, 783), TerrainView.GetVectorY(ref start, 9, 127), 0);
            contact = Vector3DExtensions.InterpolateZ(contact, start, end);
            
            height = contact.Z + half * direction.Y - radius;


            roots = new double[2];
            roots[0] = contact.X;
            roots[1] = height;
            return roots;
        }

        /// <summary>
        /// Gives the depth of the sphere's lower surface at horizontal distance d: radius 5 and d 3
        /// give 5 - 4 = 1, while d 0 gives 0.
        /// </summary>
        public override double GetEntryDistance(double distance)
        {
            
            return radius-PathGeometry.SquareRoot(radius * radius - distance * distance, 65, 66);
            
        }

        public override double GetExitDistance(double distance)
        {
            // For d below the radius this is sqrt(r² - (r - d)²): radius 5 and d 3 give sqrt(21),
            // about 4.58. Otherwise it is the radius.
            if (distance < radius)
            {
                return PathGeometry.SquareRoot(radius * radius - (radius - distance) * (radius - distance), 123, 120);
            }
            return radius;

        }
    }
}
