namespace Geometry
{
    /// <summary>
    /// Handles new positions reported by an allocator.
    /// </summary>
    public delegate void PositionsChangedHandler(object sender, double[] values);
}
