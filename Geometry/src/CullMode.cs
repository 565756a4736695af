namespace Geometry
{
    /// <summary>
    /// Which faces the renderer culls (Direct3D 9 D3DCULL values), and the colour sources the renderer also takes under this name.
    /// </summary>
    public enum CullMode
    {
        None = 1,
        Clockwise = 2,
        CounterClockwise = 3,
        PolygonFrontAndBack = 4,
        Material = 5,
        Color1 = 6,
        Color2 = 7
    }
}
