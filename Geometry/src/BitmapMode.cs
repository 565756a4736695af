namespace Geometry
{
    /// <summary>
    /// How a bitmap fills its area. Stored as its int value.
    /// </summary>
    public enum BitmapMode
    {
        Stretch,
        Tile
    }
}
