namespace Geometry
{
    /// <summary>
    /// How a box model is drawn.
    /// </summary>
    public enum RenderMode
    {
        Wireframe,
        Shaded,
        Flat,
        Solid
    }
}
