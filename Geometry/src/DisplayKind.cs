namespace Geometry
{
    /// <summary>
    /// How the rectangle tool takes its points: from the centre or from two corners. The
    /// wireframe and solid display commands select these two modes under their own names.
    /// </summary>
    public enum DisplayKind
    {
        Center,
        TwoPoints,
        Wireframe = Center,
        Solid = TwoPoints
    }
}
