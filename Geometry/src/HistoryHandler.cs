namespace Geometry
{
    /// <summary>
    /// Called with the state entry taken back or redone by the undo history.
    /// </summary>
    public delegate void HistoryHandler(RenderStateEntry entry);
}
