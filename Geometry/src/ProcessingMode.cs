namespace Geometry
{
    /// <summary>
    /// The working plane of the G-code output (G17, G18, G19).
    /// </summary>
    public enum ProcessingMode
    {
        PlaneXY,
        PlaneXZ,
        PlaneYZ
    }
}
