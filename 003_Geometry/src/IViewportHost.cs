namespace Geometry
{
    /// <summary>
    /// Marks the controllers that drive a viewport (CanvasController, ViewportController).
    /// Nothing is called through it.
    /// </summary>
    public interface IViewportHost
    {
    }
}
