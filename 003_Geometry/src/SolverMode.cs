namespace Geometry
{
    /// <summary>
    /// The solver's mode; the allocator only resets it to its default.
    /// </summary>
    public enum SolverMode
    {
    }
}
