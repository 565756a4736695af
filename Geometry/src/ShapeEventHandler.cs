global using ChangeHandler2 = Geometry.ShapeEventHandler;

namespace Geometry
{
    /// <summary>
    /// Handles a change of the shapes on a layer (added, removed, moved, replaced, changed). ChangeHandler2 is the same delegate under another name.
    /// </summary>
    public delegate void ShapeEventHandler(object sender, ShapeEventArgs e);
}
