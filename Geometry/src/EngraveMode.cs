namespace Geometry
{
    /// <summary>
    /// How an engraving or surface toolpath follows its shape. Stored as its int value.
    /// </summary>
    public enum EngraveMode
    {
        None,
        Contour,
        Outline,
        Guide,
        Fill,
        Toolpath,
        Surface,
        Relief,
        ႨႷ,
        Direct,
        Stepover,
        Offset
    }
}
