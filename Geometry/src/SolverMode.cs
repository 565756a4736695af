// The other version's allocator keeps the same field under the name ႥႠႤ.
global using ႥႠႤ = Geometry.SolverMode;

namespace Geometry
{
    /// <summary>
    /// The solver's mode; the allocator only resets it to its default and no caller names a value.
    /// </summary>
    public enum SolverMode
    {
    }
}
