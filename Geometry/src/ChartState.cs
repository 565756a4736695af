namespace Geometry
{
    /// <summary>
    /// The kind of a CAM operation or structure record, as the toolpath and chart classes test it.
    /// </summary>
    public enum ChartState
    {
        Drill,
        DrillPattern,
        Drilling,
        Pocket,
        Hatch,
        Engraving,
        Branch,
        Relief,
        Shortcut,
        Contour,
        Clearing,
        Facing,
        Slotting,
        Threading,
        Pipe,
        Cached,
        Text,
        STRUCT_ROUND_GROOVE,
        STRUCT_FOR_WARD_MILL,
        STRUCT_MACHMILLING,
        STRUCT_PLASMA_FEEDBACK,
        STRUCT_MACHFEEDBACK,
        STRUCT_PKT_ON,
        STRUCT_PKT_OFF,
        STRUCT_MILLING
    }
}
