namespace Geometry
{
    /// <summary>
    /// How corners are joined. Files store it as its int value.
    /// </summary>
    public enum JoinStyle
    {
        None,
        Round,
        Chamfer,
        Bevel,
        Inside,
        Outside,
        Sharp,
        Miter,
        Ⴛ,
        ႨႷႣ
    }
}
