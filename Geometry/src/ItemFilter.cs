namespace Geometry
{
    /// <summary>
    /// Which polygons a split keeps.
    /// </summary>
    public enum ItemFilter
    {
        None = 0,
        Closed = 1
    }
}
