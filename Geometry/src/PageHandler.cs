namespace Geometry
{
    /// <summary>
    /// Handles a page added to or removed from a page collection.
    /// </summary>
    public delegate void PageHandler(object sender, DrillOperationList page);
}
