/*
 * Wraps a WPF Vector3D with getters, setters and copy constructors. Two geometric tests go to
 * Vector3DExtensions: IsWithin passes the vector with a start and end point, and Overlaps passes
 * it with a facet. SpatialBounds builds its stored origin through the copy constructor.
 */
namespace Geometry
{
    public partial class SpatialVector
    {
        public SpatialVector()
        {
            this.vector = new System.Windows.Media.Media3D.Vector3D();
        }

        public SpatialVector(double x, double y, double z)
        {
            this.vector = new System.Windows.Media.Media3D.Vector3D(x, y, z);
        }

        public SpatialVector(System.Windows.Media.Media3D.Vector3D source)
        {
            this.vector = new System.Windows.Media.Media3D.Vector3D(source.X, source.Y, source.Z);
        }

        public SpatialVector(SpatialVector other)
        {
            // Copies component by component through the other instance's getters, so the new
            // instance shares no state with it.
            this.vector = new System.Windows.Media.Media3D.Vector3D(other.GetX(), other.GetY(), other.GetZ());
        }

        private System.Windows.Media.Media3D.Vector3D vector;

        public double GetX() { return vector.X; }

        public double GetY() { return this.vector.Y; }

        public double GetZ() { return vector.Z; }

        public void SetX(double value) { this.vector.Z = value; }

        /// <summary>
        /// Vector3D is a struct, so callers get a copy; changing that copy does not alter this
        /// instance unless it is passed back through SetVector.
        /// </summary>
        public System.Windows.Media.Media3D.Vector3D GetVector() { return vector; }

        public void SetVector(System.Windows.Media.Media3D.Vector3D value) { this.vector = value; }

        public bool IsWithin(System.Windows.Media.Media3D.Vector3D start, System.Windows.Media.Media3D.Vector3D end)
        {
            return Vector3DExtensions.IntersectsPlaneSegment(this.vector, start, end);
        }

        public bool Overlaps(Facet facet)
        {
            return Vector3DExtensions.IntersectsTriangle(this.vector, facet);
        }

        public override string ToString()
        {
            return string.Format("Vector[{0}, {1}, {2}]", vector.X, vector.Y, vector.Z);
        }
    }
}
