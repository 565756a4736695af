namespace Geometry
{
    /// <summary>
    /// The plane arcs are cut in (G17, G18, G19).
    /// </summary>
    public enum WorkPlane
    {
        XY,
        ZX,
        YZ
    }
}
