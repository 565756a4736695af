namespace Geometry
{
    /// <summary>
    /// Raised when the items of a list change.
    /// </summary>
    public delegate void CountChangedHandler(object sender, ElementEventArgs2 e);
}
