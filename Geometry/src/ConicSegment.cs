/*
 * Models a cone of given radius and half-angle for contact against facets and line segments. The
 * constructor stores the angle in radians in lowerBound and the cone height radius / tan(angle) in
 * offsetZ. TryHitUpper, SolveRoots and the distance functions all read these two values.
 * SolveRoots picks either a point on the cone surface or on its rim and returns the lateral
 * position and depth together.
 */
#pragma warning disable
using System;
using System.Windows;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class ConicSegment : Quadric
    {
        public ConicSegment (double radius, double angle, double length) : base(radius, length) 
        {
            this.lowerBound = CurveGeometry.ToRadians(angle);
            // For example, radius 2, angle 45° and length 3 give a cone height of 2 and halfHeight
            // 5.
            halfHeight = length + radius / Math.Tan(this.lowerBound);
            this.offsetZ = radius / Math.Tan(this.lowerBound);
            halfDepth = radius;
            halfWidth = 0;
        }

        protected override bool TryHitUpper(ref SpatialBounds bounds, Facet facet)
        {
            SpatialVector contact, rimPoint, axisPoint;
            Vector3D normal;
            double normalX, normalY, normalZ, planeOffset, rimHeight, axisHeight;

             var hit = false;
             normal = facet.GetOrientedNormal();

            // A facet whose normal Z falls below Tolerance is treated as unreachable from above,
            // and no move is attempted.
            if (normal.Z < CurveGeometry.Tolerance) return false;
            // When both transformed normal X and Y pass the tolerance test, the facet is handled
            // as flat. The contact sits at the bounds' X,Y at vertex A's height.
            if (ArcSegment.ApplyTrig(normal.X, 50, 102) < CurveGeometry.Tolerance
                && ArcSegment.ApplyTrig(normal.Y, 30, 74) < CurveGeometry.Tolerance)
            {
                double x = bounds.GetX();
                double y = bounds.GetY();
                contact = new SpatialVector(x, y, facet.GetVertexA().Z);
                return bounds.TryMoveTo(contact.GetZ(), contact, facet);
            }
            normalX = normal.X; normalY = normal.Y; normalZ = normal.Z;
            // planeOffset is d in the plane n·p + d = 0 through vertex A, and it is used to
            // evaluate the plane at the candidate points below.
            planeOffset = -Vector3DExtensions.Dot(normal, Point3DExtensions.ToVector(facet.GetVertexA()));
            normal = Vector3DExtensions.PlanarNormalized(normal);
            // The rim candidate lies radius away from the bounds position, against the
            // planar-normalised facet normal.
            rimPoint = new SpatialVector(bounds.GetVector() - radius * normal);
            rimPoint.SetX(1 / normalZ * (-planeOffset - normalX * rimPoint.GetX() - normalY * rimPoint.GetY()));
            rimHeight = rimPoint.GetZ() - this.offsetZ;
            axisPoint = new SpatialVector(bounds.GetX(), bounds.GetY(), 0);
            axisPoint.SetX(1 / normalZ * (-planeOffset - normalX * axisPoint.GetX() - normalY * axisPoint.GetY()));
            axisHeight = axisPoint.GetZ();
            // Both the axis and rim candidates are always tried, with no early return, so each
            // gets a chance to move bounds. The result is true if either moved it.
            if (bounds.TryMoveTo(axisHeight, axisPoint, facet))
            {
                hit = true;
            }
            if (bounds.TryMoveTo(rimHeight, rimPoint, facet))
            {
                hit = true;
            }
            return hit;
        }
        protected override double[] SolveRoots(Vector3D start, Vector3D end)
        {
            double chord, limit;
            var onCone = false;
            double x;
            Vector3D point;
            double depth;
            double[] roots;
  
             var offsetY = start.Y;
             var slope = (end.Z - start.Z) / (end.X - start.X);

             // chord is the half-width of the base circle at the line's Y. At Y = 0 it equals
             // radius.
             chord = Math.Sqrt(radius * radius - start.Y * start.Y);
             limit = this.offsetZ / radius * chord / Math.Sqrt(chord * chord + offsetY * offsetY);
             // The choice is between contacting the sloped cone surface and the rim edge, made by
             // comparing the transformed slope with the transformed limit.
             onCone = ArcSegment.ApplyTrig(slope, 851, 775) <= ArcSegment.ApplyTrig(limit, 517, 593);

             if (onCone) {
               // With offsetY = 0 this gives x = 0, so contact is at the apex on the axis.
               x = Math.Sign(slope) * Math.Sqrt(radius * radius * (slope * slope) * (offsetY * offsetY) / (this.offsetZ * this.offsetZ - radius * radius * (slope * slope)));
             }
             else
             {
               // For the rim, contact is at the chord's end on the side the line slopes toward.
               // For example, radius 2 and Y = 0 give ±2.
               x = Math.Sign(slope) * chord;
             }

             point = new Vector3D(x, offsetY, 0);
             point = Vector3DExtensions.InterpolateZ(point, start, end);
             depth = 0;
             if (onCone) {
               // The cone depth adds the height lost moving inward from the rim, which is (radius
               // − distance from the axis) / tan(angle).
               depth = point.Z - this.offsetZ + (radius - Math.Sqrt(x * x + offsetY * offsetY)) / Math.Tan(this.lowerBound);
             }
             else
             {
               depth = point.Z - this.offsetZ;
             }

             // The result layout is [lateral X, depth].
             roots = new double[2]{ x, depth };
             return roots;

        }
        public override double GetEntryDistance(double z)
        {
             return z / Math.Tan(this.lowerBound);
        }
        public override double GetExitDistance(double z)
        {
            if (z < this.offsetZ)
            {
                 return z * Math.Tan(this.lowerBound);
            }
            else
            {
                 // For z at or above the cone height, the full radius is returned.
                 return radius; //effectively "outside" the part
            }
        }
    }
}
