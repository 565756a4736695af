namespace Geometry
{
    /// <summary>
    /// Where a clipping node lies against the other polygon. A crossing whose piece before it
    /// lies outside the other polygon enters it, so Entering and Exit are Outside and Inside.
    /// </summary>
    public enum NodeKind
    {
        Inside,
        Outside,
        Entering = Outside,
        Exit = Inside
    }
}
