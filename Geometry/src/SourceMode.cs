namespace Geometry
{
    /// <summary>
    /// How a picture fills its area. Files store it as its int value.
    /// </summary>
    public enum SourceMode
    {
        Stretch,
        Tile
    }
}
