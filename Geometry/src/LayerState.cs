namespace Geometry
{
    /// <summary>
    /// Projection of a view.
    /// </summary>
    public enum LayerState
    {
        Perspective,
        Orthographic
    }
}
