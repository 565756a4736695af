namespace Geometry
{
    /// <summary>
    /// Engine-neutral fill mode; the values are Direct3D 9's D3DFILLMODE.
    /// </summary>
    public enum FillingMode
    {
        Point = 1,
        Wireframe = 2,
        Solid = 3
    }
}
