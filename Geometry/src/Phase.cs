namespace Geometry
{
    /// <summary>
    /// How the sketch tool takes its points: from the centre or across the diameter. The
    /// rectangular and round join commands select these two modes under their own names.
    /// </summary>
    public enum Phase
    {
        Center,
        Diameter,
        Rectangular = Center,
        Round = Diameter
    }
}
