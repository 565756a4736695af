namespace Geometry
{
    /// <summary>
    /// Raised by a FileManager when one of its items changes.
    /// </summary>
    public delegate void ItemHandler(object sender, ItemEventArgs2 e);
}
