namespace Geometry
{
    /// <summary>
    /// The cutter kind for which the contour passes alternate direction.
    /// </summary>
    public enum CutDirection
    {
        ZigZag
    }
}
