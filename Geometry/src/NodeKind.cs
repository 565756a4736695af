namespace Geometry
{
    /// <summary>
    /// Where a clipping node lies against the other polygon.
    /// </summary>
    public enum NodeKind
    {
        Inside,
        Outside,
        Entering,
        Exit
    }
}
