namespace Geometry
{
    /// <summary>
    /// Handles a change of speeds reported by an allocator: the values, two flags and an index.
    /// </summary>
    public delegate void ႥႠႭ(object sender, double[] values, bool first, bool second, int index);
}
