namespace Geometry
{
    /// <summary>
    /// Raised when an element is added to or removed from a collection.
    /// </summary>
    public delegate void ElementChangedHandler(object sender, ElementEventArgs e);
}
