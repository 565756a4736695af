namespace Geometry
{
    /// <summary>
    /// Handles an entry taken from the undo or redo history.
    /// </summary>
    public delegate void UndoEntryHandler(PlacementInfo entry);
}
