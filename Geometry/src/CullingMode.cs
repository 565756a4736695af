namespace Geometry
{
    /// <summary>
    /// Which faces the font host culls (Direct3D 9 D3DCULL values).
    /// </summary>
    public enum CullingMode
    {
        None = 1,
        Clockwise = 2,
        CounterClockwise = 3
    }
}
