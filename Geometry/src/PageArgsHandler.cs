namespace Geometry
{
    /// <summary>
    /// Raised by a PageManager when a page is added or removed.
    /// </summary>
    public delegate void PageArgsHandler(object sender, StateChangedEventArgs e);
}
