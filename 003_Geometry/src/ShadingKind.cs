namespace Geometry
{
    /// <summary>
    /// Flat or smooth shading of a shape.
    /// </summary>
    public enum ShadingKind
    {
        Flat,
        Smooth
    }
}
