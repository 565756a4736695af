namespace Geometry
{
    /// <summary>
    /// The shape of a cutter's tip and its hand.
    /// </summary>
    public enum CutterShape
    {
        Flat,
        Ball,
        Conical,
        VBit,
        Drill,
        Tip,
        Center,
        RightHand,
        LeftHand
    }
}
