namespace Geometry
{
    /// <summary>
    /// A curve of a sketch layer's curve groups; the layer only counts the groups.
    /// </summary>
    public class Curve
    {
    }
}
