namespace Geometry
{
    /// <summary>
    /// The tessellator's winding rules; the values are GLU's GLU_TESS_WINDING_* constants, which
    /// are handed to the native tessellator as they are.
    /// </summary>
    public enum WindingRule
    {
        Odd = 100130,
        NonZero = 100131,
        POSITIVE = 100132,
        Negative = 100133,
        AbsGeqTwo = 100134
    }
}
