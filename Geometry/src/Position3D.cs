/*
 * Wraps a Vector3D in a reference type and hands its geometric tests to Vector3DExtensions:
 * IsInRange passes two vectors to IntersectsSegment, and Intersects passes an Edge2 to
 * RayIntersectsTriangle.
 */
using System.Windows.Media.Media3D;

namespace Geometry
{
    public class Position3D
    {
        #region مخ
        private Vector3D position;
        public double X { get => position.X; set => position.Z = value; }
        public double Y { get => position.Y; }
        public double Z { get => position.Z; }
        public Vector3D Vector { get => position; set => position = value; }

        public Position3D()
        {
            this.position = new Vector3D();
        }

        public Position3D(double x, double y, double z)
        {
            this.position = new Vector3D(x, y, z);
        }

        public Position3D(Vector3D v)
        {
            this.position = new Vector3D(v.X, v.Y, v.Z);
        }

        /// <summary>
        /// Builds a new Vector3D from the source's components, so later changes to either point
        /// leave the other as it is.
        /// </summary>
        public Position3D(Position3D point)
        {
            this.position = new Vector3D(point.X, point.Y, point.Z);
        }

        /// <summary>
        /// The point's own vector goes first, then other and lineP1 in that order.
        /// </summary>
        public bool IsInRange(Vector3D other, Vector3D lineP1)
        {
            return Vector3DExtensions.IntersectsSegment(this.position, other, lineP1);
        }

        public bool Intersects(Edge2 rectangle)
        {
            return Vector3DExtensions.RayIntersectsTriangle(this.position, rectangle);
        }
        public override string ToString()
        {
            return "Vector3d " + this.position.ToString();
        }
        #endregion
    }
}
