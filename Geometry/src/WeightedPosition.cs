/*
 * Pairs a WPF Media3D vector with a double weight; the constructor copies both values without any
 * checks or normalisation.
 */
using System.Windows.Media.Media3D;

namespace Geometry
{
    public struct WeightedPosition
    {
        public Vector3D Position;
        public double Weight;

        public WeightedPosition(System.Windows.Media.Media3D.Vector3D position, double weight)
        {
            this.Position = position;
            this.Weight = weight;
        }
    }
}
