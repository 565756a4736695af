namespace Geometry
{
    /// <summary>
    /// Where the renderer takes the ambient colour from (Direct3D 9 D3DMATERIALCOLORSOURCE values).
    /// </summary>
    public enum AmbientMode
    {
        Material = 0,
        Color1 = 1,
        Color2 = 2
    }
}
