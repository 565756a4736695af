namespace Geometry
{
    /// <summary>
    /// Handles a layer added to, created in or removed from an element list.
    /// </summary>
    public delegate void ItemsChangedHandler(object sender, Layer3 layer);
}
