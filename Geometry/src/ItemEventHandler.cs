namespace Geometry
{
    /// <summary>
    /// Handles an item added to, removed from or updated in a file tree or property grid.
    /// </summary>
    public delegate void ItemEventHandler(object sender, ItemEventArgs e);
}

/// <summary>
/// Handles a page added or removed or the selection changed in a document; the document's
/// callers name it from the global namespace.
/// </summary>
public delegate void ItemEventHandler(object sender, Geometry.ObjectEventArgs e);
