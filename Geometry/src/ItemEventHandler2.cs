namespace Geometry
{
    /// <summary>
    /// Handles an entity deleted, removed or changed in a renderer.
    /// </summary>
    public delegate void ItemEventHandler2(object sender, EntityEventArgs e);
}
