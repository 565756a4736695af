namespace Geometry
{
    /// <summary>
    /// Where a toolpath or label sits against its outline. Files store it as its int value.
    /// </summary>
    public enum AlignMode
    {
        Center,
        Left,
        Right,
        Start,
        Middle,
        End,
        Holes,
        Both,
        TopLeft,
        BottomRight,
        None,
        Seams
    }
}
