namespace Geometry
{
    /// <summary>
    /// Raised by a sheet collection with the sheet that was added or removed.
    /// </summary>
    public delegate void OperationListEventHandler(object sender, OperationList list);
}
