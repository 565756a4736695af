global using ScaleMode = Geometry.HatchStyle;
global using ShadingKind = Geometry.HatchStyle;

namespace Geometry
{
    /// <summary>
    /// How the arc tools take their points. ScaleMode is this enum under another name; under the
    /// name ShadingKind the flat and smooth shading commands set Flat and Smooth on the same tool.
    /// </summary>
    public enum HatchStyle
    {
        CenterStartEnd,
        StartEndRadius,
        ThreePoints,
        Fixed,
        Solid,
        Pattern,
        Flat,
        Smooth
    }
}
