namespace Geometry
{
    /// <summary>
    /// Mode of a path or face: which ends are drawn, the anchor, the order and the quality. Stored as its int value.
    /// </summary>
    public enum Mode
    {
        Both,
        Outputs,
        Anchors,
        Standard,
        Left,
        Center,
        Right,
        First,
        Last,
        Fine,
        Draft,
        Low,
        Medium,
        High
    }
}
