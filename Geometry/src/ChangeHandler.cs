namespace Geometry
{
    /// <summary>
    /// Raised by an ElementGroup when shapes are added, changed, removed or moved.
    /// </summary>
    public delegate void ChangeHandler(object sender, EntityEventArgs e);
}
