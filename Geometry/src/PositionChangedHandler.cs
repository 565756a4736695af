global using ႥႠႣ = Geometry.PositionChangedHandler;

namespace Geometry
{
    /// <summary>
    /// Raised with the new position values.
    /// </summary>
    public delegate void PositionChangedHandler(object sender, double[] position);
}
