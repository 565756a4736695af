namespace Geometry
{
    /// <summary>
    /// Which part of clipped outlines is kept.
    /// </summary>
    public enum EdgeMode
    {
        None,
        Default,
        Outer,
        Inner,
        Union,
        ႤႾႥ,
        ႤႾႤ
    }
}
