namespace Geometry
{
    /// <summary>
    /// What a cached geometry buffer holds and how it is drawn.
    /// </summary>
    public enum BufferUsage
    {
        Index,
        Staging,
        Texture,
        Constant,
        fill,
        points,
        lines,
        solid,
        textured,
        PositionNormalColor,
        PositionNormalTextureColor
    }
}
