/*
 * Pairs a WPF Vector3D position with a double weight in a sequentially laid out struct; it holds
 * data and performs no calculation.
 */
using System.Runtime.InteropServices;
using System.Windows.Media.Media3D;

namespace Geometry
{
    [StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
    public struct WeightedPosition
    {
        public Vector3D Position;

        public double Weight;

        public WeightedPosition(Vector3D position, double weight)
        {
            Position = position;
            Weight = weight;
        }
    }
}
