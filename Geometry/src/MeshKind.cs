namespace Geometry
{
    /// <summary>
    /// How a mesh is drawn.
    /// </summary>
    public enum MeshKind
    {
        Default,
        Wireframe,
        Solid,
        Shaded,
        Outline
    }
}
