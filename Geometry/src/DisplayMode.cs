namespace Geometry
{
    /// <summary>
    /// Which faces the viewport culls, with the Direct3D 9 cull mode values.
    /// CounterClockwise is the other spelling some callers use.
    /// </summary>
    public enum DisplayMode
    {
        None = 1,
        Clockwise = 2,
        Counterclockwise = 3,
        CounterClockwise = Counterclockwise
    }
}
