/*
 * Holds a 3D position whose Z can only stay the same or rise. TryMove accepts a new Z only if it
 * is not below the current one, and then keeps a copy of the target as origin. TryMoveWithin and
 * TryMoveTo first test the target against a segment or a facet. CollidesWith compares Z with the
 * top of a facet's 3D bounds.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;
using System.Windows.Media.Animation;
using System.Windows.Ink;

namespace Geometry
{
    public class SpatialBounds
    {
        public SpatialBounds()
        {
            vector = new System.Windows.Media.Media3D.Vector3D();
        }

        public SpatialBounds(double x, double y, double z)
        {
            vector = new System.Windows.Media.Media3D.Vector3D(x, y, z);
        }

        private System.Windows.Media.Media3D.Vector3D vector;

        private SpatialVector origin;

        public double GetX() { return vector.X; }

        public double GetY() { return vector.Y; }

        public System.Windows.Media.Media3D.Vector3D GetVector() { return vector; }

        public bool CollidesWith(Facet facet)
        {
            // True only while Z is strictly below the bounds' Z plus SizeZ: with Z 2 and SizeZ 3
            // the top is 5, so Z 4.9 collides and Z 5 does not.
            if (vector.Z < facet.GetBounds3D().Z + facet.GetBounds3D().SizeZ)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool TryMove(double z, SpatialVector target)
        {
            // An equal Z is accepted, and a NaN z fails because every comparison with NaN is
            // false; on failure neither Z nor origin changes.
            if (!(z >= vector.Z)) return false;

            else
            {
                vector.Z = z;
                origin = new SpatialVector(target);
                return true;
            }
        }

        public bool TryMoveWithin(double z, SpatialVector target, System.Windows.Media.Media3D.Vector3D start, System.Windows.Media.Media3D.Vector3D end)
        {
            // The && short-circuits, so a failed check leaves Z and origin untouched; TryMoveTo
            // relies on the same order.
            if (target.IsWithin(start, end) && this.TryMove(z, target))
            {
                return true;

            }

            else
            {
                return false;
            }
        }

        public bool TryMoveTo(double z, SpatialVector target, Facet facet)
        {
            if (target.Overlaps(facet) && this.TryMove(z, target))
            {
                return true;

            }

            else
            {
                return false;
            }
        }

        public override string ToString()
        {
            return string.Format("Point[{0}, {1}]", vector.X, vector.Y);
        }
    }
}
