namespace Geometry
{
    /// <summary>
    /// How a picture fills its shape; stored as int in the drawing file.
    /// </summary>
    public enum ImageSourceKind
    {
        Stretch,
        Tile
    }
}
