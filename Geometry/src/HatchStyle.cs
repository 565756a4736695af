global using ScaleMode = Geometry.HatchStyle;
global using ShadingKind = Geometry.HatchStyle;

namespace Geometry
{
    /// <summary>
    /// How the arc tools take their points. ScaleMode is this enum under another name; under the
    /// name ShadingKind the flat and smooth shading commands set Flat and Smooth on the same tool.
    /// </summary>
    // The arc tools know three modes. The canvases' two arc commands set them under their own
    // names (Flat and Smooth, Solid and Pattern: centre-start-end and three points, as the circle
    // commands take centre-radius and three points), and a typed radius holds the tool Fixed
    // while it re-adds the end point, which only start-end-radius computes from that radius.
    public enum HatchStyle
    {
        CenterStartEnd,
        StartEndRadius,
        ThreePoints,
        Fixed = StartEndRadius,
        Solid = CenterStartEnd,
        Pattern = ThreePoints,
        Flat = CenterStartEnd,
        Smooth = ThreePoints
    }
}
