global using ScaleMode = Geometry.HatchStyle;

namespace Geometry
{
    /// <summary>
    /// How the arc tools take their points. ScaleMode is this enum under another name.
    /// </summary>
    public enum HatchStyle
    {
        CenterStartEnd,
        StartEndRadius,
        ThreePoints,
        Fixed,
        Solid,
        Pattern
    }
}
