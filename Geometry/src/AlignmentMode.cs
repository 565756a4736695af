namespace Geometry
{
    /// <summary>
    /// Which side of the outline the cutter runs on.
    /// </summary>
    public enum AlignmentMode
    {
        Center,
        Inside,
        Outside
    }
}
