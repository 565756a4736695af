namespace Geometry
{
    /// <summary>
    /// Handles a change of speeds reported by an allocator: the values, two flags and an index.
    /// </summary>
    public delegate void SpeedChangedHandler(object sender, double[] values, bool first, bool second, int index);
}
