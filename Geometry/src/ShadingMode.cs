namespace Geometry
{
    /// <summary>
    /// Engine-neutral shading; the values are Direct3D 9's D3DSHADEMODE.
    /// </summary>
    public enum ShadingMode
    {
        Flat = 1,
        Gouraud = 2
    }
}
