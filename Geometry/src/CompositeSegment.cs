/*
 * Models a part made of a cylindrical shank plus a cone whose height origin is raised by the
 * offset. Intersection tests run the shank first and fall back to the cone.
 */
#pragma warning disable
using System;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class CompositeSegment : Quadric
    {
        private ConicSegment cone;
        private Cylinder shank;

        public CompositeSegment (double radius, double length, double shankRadius, double angle, double offset) : base(radius, length) 
        {

            this.cone = new ConicSegment (radius, angle, length);
            this.cone.SetUpperBound (offset);
            // The cone's base offsetZ of radius / tan(angle) is shifted up by offset. For example,
            // radius 2, angle 45° and offset 1 give 3.
            this.cone.SetOffsetZ (radius / Math.Tan(CurveGeometry.ToRadians(angle)) + offset);
            shank = new Cylinder (shankRadius, length);
            this.upperBound = offset;
        }

        public override bool Intersect(ref SpatialBounds bounds, Facet facet)
        {

          // The cone is tested only when the shank reports no hit, so a shank hit returns without
          // consulting the cone.
          var hit = shank.Intersect (ref bounds, facet);
          if (hit) return true;
          return this.cone.Intersect (ref bounds, facet);
        }
    }
}
