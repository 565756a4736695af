namespace Geometry
{
    /// <summary>
    /// Handles a change of the paths or routes a merger or router produced.
    /// </summary>
    public delegate void TrackChangedHandler(object sender, ContourListEventArgs e);
}
