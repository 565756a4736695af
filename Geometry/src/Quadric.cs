/*
 * Base shape for testing a tool against a triangle facet and moving a SpatialBounds to the
 * contact. Intersect tries the facet plane, then the three vertices, then the three edges. It
 * stops early once the plane test hits or the bounds stop colliding. Subclasses set the protected
 * offsets in their constructors and override SolveRoots and the entry and exit distances. The base
 * versions return zero roots and distances of -1.
 */
using System.Windows.Media.Media3D;

namespace Geometry
{
    public class Quadric
    {
        protected double diameter;
        /// <summary>
        /// Equals the constructor's size, and every vertex and edge distance test compares against
        /// it.
        /// </summary>
        protected double radius;
        /// <summary>
        /// halfDepth scales the horizontal offset and halfWidth scales the normal-direction offset
        /// that TryHitUpper subtracts from the bounds position.
        /// </summary>
        protected double halfDepth;
        protected double halfWidth;
        /// <summary>
        /// Subtracted from the contact height in TryHitUpper; Sphere sets it to the radius.
        /// </summary>
        protected double offsetZ;
        protected double halfHeight;
        protected double outerDiameter;
        protected double outerRadius;
        protected double halfSpan;
        protected double margin;
        protected double lowerBound;
        protected double upperBound;

        [System.Runtime.CompilerServices.SpecialName]
        public void SetOffsetZ(double value)
        {
            offsetZ = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetUpperBound(double value)
        {
            upperBound = value;
        }


        /// <summary>
        /// height is not read here; Cylinder and Sphere store it in halfHeight.
        /// </summary>
        public Quadric(double size, double height)
        {
            diameter = size * 2;
            radius = size;
            halfDepth = size;
            halfWidth = 0;
            offsetZ = 0;
            // The outer values are 10% larger: size 5 gives diameter 10, outerDiameter 11 and
            // outerRadius 5.5.
            outerDiameter = diameter + diameter * 0.1;
            outerRadius = radius + radius * 0.1;
        }

        /// <summary>
        /// The plane test always runs, even before collision is checked. Each Try method may move
        /// the bounds, so collision is checked again before the next stage. Vertices and edges are
        /// tested only if the plane test found nothing.
        /// </summary>
        public virtual bool Intersect(ref SpatialBounds bounds, Facet facet)
        {
            bool hitUpper = false;
            bool hitLower = false;
            bool hitSide = false;
            hitUpper = TryHitUpper(ref bounds, facet);
            if (bounds.CollidesWith(facet))
            {
                if (!hitUpper)
                {
                    hitLower = TryHitLower(ref bounds, facet);
                    if (bounds.CollidesWith(facet))
                    {
                        hitSide = TryHitSide(ref bounds, facet);
                    }
                }
            }
            return hitUpper || hitLower || hitSide;
        }

        public virtual double GetEntryDistance(double distance)
        {
            return -1;
        }

        public virtual double GetExitDistance(double distance)
        {
            return -1;
        }

        /// <summary>
        /// All three vertices are tried even after a hit. A vertex within the radius horizontally
        /// asks the bounds to move to its height minus GetEntryDistance.
        /// </summary>
        protected virtual bool TryHitLower(ref SpatialBounds bounds, Facet facet)
        {
            bool hit = false;
            for (int index = 0; index < 3; index++)
            {
                Vector3D vertex = Point3DExtensions.ToVector(facet.SelectVertex(index));
                double distance = Vector3DExtensions.PlanarDistance(bounds.GetVector(), vertex);
                if (distance <= radius)
                {
                    SpatialVector target = new SpatialVector(vertex);
                    if (bounds.TryMove(ColorPopup.ReadZ(ref vertex, 765, 658) - GetEntryDistance(distance), target))
                        hit = true;
                }
            }
            return hit;
        }

        protected virtual bool TryHitUpper(ref SpatialBounds bounds, Facet facet)
        {
            Vector3D normal = facet.GetOrientedNormal();
            // Returns false when the normal's ReadZ value is under tolerance, before any contact
            // is computed.
            if (ColorPopup.ReadZ(ref normal, 130, 237) < CurveGeometry.Tolerance)
                return false;
            // When the normal's X and Y readings are both under tolerance, the facet is handled as
            // flat. The bounds keep their X and Y and move to vertex A's height.
            if (ArcSegment.ApplyTrig(NodeEventArgs.GetVectorX(ref normal, 487, 487), 691, 743) < CurveGeometry.Tolerance
                && ArcSegment.ApplyTrig(TerrainView.GetVectorY(ref normal, 849, 807), 674, 758) < CurveGeometry.Tolerance)
            {
                Point3D vertex = facet.GetVertexA();
                SpatialVector flat = new SpatialVector(bounds.GetX(), bounds.GetY(), PageSummaryComparer.GetZ(ref vertex, 994, 911));
                return bounds.TryMoveTo(flat.GetZ(), flat, facet);
            }

            // This is the constant term of the facet plane through vertex A, so normal·p +
            // planeOffset = 0 on the facet.
            double planeOffset = -ScriptHost.DotProductOf(normal, Point3DExtensions.ToVector(facet.GetVertexA()), 432, 506);
            Vector3D direction = new Vector3D(NodeEventArgs.GetVectorX(ref normal, 402, 402), TerrainView.GetVectorY(ref normal, 885, 771), 0);
            direction = Vector3DExtensions.PlanarNormalized(direction);
            // Cylinder offsets one radius horizontally, and Sphere offsets one radius along the
            // normal.
            Vector3D offset = Waypoint.AddVectors(ProjectionSection.ScaleVector(halfDepth, direction, 226, 140), ProjectionSection.ScaleVector(halfWidth, normal, 585, 551), 123, 71);
            SpatialVector contact = new SpatialVector(PairedItemCollection.Subtract(bounds.GetVector(), offset, 412, 452));
            // Solves the plane equation at the contact's X and Y, dividing by normal.Z.
            contact.SetX(1d / normal.Z * (-planeOffset - normal.X * contact.GetX() - normal.Y * contact.GetY()));
            double height = contact.GetZ() + offset.Z - offsetZ;
            return bounds.TryMoveTo(height, contact, facet);
        }

        protected virtual bool TryHitSide(ref SpatialBounds bounds, Facet facet)
        {

            bool hit = false;
            for (int index = 0; index < 3; index++)
            {
                int first = index;
                // The modulo pairs vertex 2 with vertex 0, so edges 0-1, 1-2 and 2-0 are visited.
                int second = (index + 1) % 3;
                Vector3D start = Point3DExtensions.ToVector(facet.SelectVertex(first));
                Vector3D end = Point3DExtensions.ToVector(facet.SelectVertex(second));
                // IsWithinSlab normalises an edge's X-Y direction, so edges with ends closer than
                // tolerance in X and Y are skipped.
                if (ArcSegment.ApplyTrig(NodeEventArgs.GetVectorX(ref start, 887, 887) - NodeEventArgs.GetVectorX(ref end, 932, 932), 511, 427) <= CurveGeometry.Tolerance
                    && ArcSegment.ApplyTrig(TerrainView.GetVectorY(ref start, 970, 956) - TerrainView.GetVectorY(ref end, 954, 972), 447, 491) <= CurveGeometry.Tolerance)
                    continue;
                // The PlanarTriangleArea result serves as the edge's distance from the bounds
                // position, and only edges within the radius are tested.
                double distance = Vector3DExtensions.PlanarTriangleArea(bounds.GetVector(), start, end);
                if (distance <= radius)
                {
                    if (IsWithinSlab(bounds, start, end, distance))
                        hit = true;
                }
            }
            return hit;
        }

        /// <summary>
        /// Maps the edge into local coordinates. x runs along the edge from foot, the
        /// IntersectLines point for the bounds. y is the given distance, and z is the vertex
        /// height. For an edge 10 long with foot at start, the x values are 0 and 10. SolveRoots'
        /// along-edge root is then mapped back onto the edge with an interpolated Z, and the bounds
        /// try to move to the height root.
        /// </summary>
        protected bool IsWithinSlab(SpatialBounds bounds, Vector3D start, Vector3D end, double distance)
        {
            Vector3D delta;
            Vector3D startLocal;
            Vector3D endLocal;
            double[] roots;
            SpatialVector contact;

            delta = PairedItemCollection.Subtract(end, start, 1011, 939);
            Vector3D direction = new Vector3D(NodeEventArgs.GetVectorX(ref delta, 158, 158), TerrainView.GetVectorY(ref delta, 909, 1019), 0);
            direction = Vector3DExtensions.PlanarNormalized(direction);

            Vector3D foot = Vector3DExtensions.IntersectLines(bounds.GetVector(), start, end);
            startLocal = new Vector3D(Vector3DExtensions.Dot(PairedItemCollection.Subtract(start, foot, 88, 0), direction), distance, ColorPopup.ReadZ(ref start, 619, 516));
            endLocal = new Vector3D(Vector3DExtensions.Dot(PairedItemCollection.Subtract(end, foot, 28, 68), direction), distance, ColorPopup.ReadZ(ref end, 82, 61));

            roots = SolveRoots(startLocal, endLocal);

            contact = new SpatialVector(foot + roots[0] * direction);
            contact.SetVector(Vector3DExtensions.InterpolateZ(contact.GetVector(), start, end));

            return bounds.TryMoveWithin(roots[1], contact, start, end);
        }

        /// <summary>
        /// Returns {0, 0}, which puts the side contact at the foot point at height 0.
        /// </summary>
        protected virtual double[] SolveRoots(Vector3D start, Vector3D end)
        {
            double[] roots = new double[2];
            return roots;

        }
    }
}
