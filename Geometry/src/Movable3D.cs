/*
 * Tracks a 3D point whose Z value can only be raised. TryMove accepts a value that is at least the
 * current Z and keeps a copy of the given Position3D; TryMoveWithin and TryMoveInside first
 * require that point to pass Position3D's segment or triangle test. Overlaps compares Z with the
 * top of an Edge2's Bounds3D.
 */
using System.Windows.Media.Media3D;

namespace Geometry
{
    public class Movable3D
    {


        #region مخ
        private Vector3D position;
        private Position3D lastMovePoint;
        public double X { get => position.X; set => position.Z = value; }
        public double Y { get => position.Y; }
        /// <summary>
        /// Vector3D is a struct, so callers get a copy and cannot move the object through it.
        /// </summary>
        public Vector3D Vector { get => position; }
        public Movable3D()
        {
            this.position = new Vector3D();
        }

        public Movable3D(double x, double y, double z)
        {
            this.position = new Vector3D(x, y, z);
        }

        public bool Overlaps(Edge2 rectangle)
        {
            // The top is Bounds3D.Z + SizeZ, so Z 2 against Z 1 and SizeZ 3 gives 2 < 4, true.
            if (position.Z < rectangle.Bounds3D.Z + rectangle.Bounds3D.SizeZ)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool TryMove(double tolerance, Position3D point)
        {
            // Equal values pass: with Z at 5, a tolerance of 5 or 7 becomes the new Z and returns
            // true, while 3 returns false and leaves Z unchanged.
            if (tolerance >= position.Z)
            {
                position.Z = tolerance;
                this.lastMovePoint = new Position3D(point);
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool TryMoveWithin(double tolerance, Position3D point, Vector3D start, Vector3D end)
        {
            if (point.IsInRange(start, end))
            {
                return this.TryMove(tolerance, point);
            }
            else
            {
                return false;
            }
        }

        public bool TryMoveInside(double tolerance, Position3D point, Edge2 rectangle)
        {
            if (point.Intersects(rectangle))
            {
                return this.TryMove(tolerance, point);
            }
            else
            {
                return false;
            }
        }

        public override string ToString()
        {
            return "Point3d: " + position.ToString();
        }
        #endregion
    }
}
