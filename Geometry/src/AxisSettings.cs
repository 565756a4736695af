namespace Geometry
{
    /// <summary>
    /// The kind of a motion segment the beam solver plans and writes.
    /// </summary>
    public enum AxisSettings
    {
        Rapid,
        Feed,
        Move,
        Dwell,
        Output,
        Spindle,
        Switch,
        Reset,
        Probe
    }
}
