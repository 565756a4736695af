namespace Geometry
{
    /// <summary>
    /// Handles a hit reported by a workbook or viewport.
    /// </summary>
    public delegate void HitEventHandler(object sender, Hit hit);
}
