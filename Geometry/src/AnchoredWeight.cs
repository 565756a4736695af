/*
 * Pairs a 3D position with a double weight in a plain mutable value type.
 */
using System.Windows.Media.Media3D;

namespace Geometry {
    public struct AnchoredWeight {
        public Vector3D Position;
        public double Weight;

        public AnchoredWeight(Vector3D position, double weight) {
            this.Position = position;
            this.Weight = weight;
        }
    }
}
