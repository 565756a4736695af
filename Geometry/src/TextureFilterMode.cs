global using FilterMode = Geometry.TextureFilterMode;
global using ProjectionKind = Geometry.TextureFilterMode;
global using ShadeMode2 = Geometry.TextureFilterMode;

namespace Geometry
{
    /// <summary>
    /// Texture filtering, engine-neutral; the values are Direct3D 9's D3DTEXTUREFILTERTYPE, which
    /// the renderers convert to and from. FilterMode, ProjectionKind and ShadeMode2 are this enum
    /// under other names.
    /// </summary>
    public enum TextureFilterMode
    {
        None = 0,
        Point = 1,
        Linear = 2,
        Anisotropic = 3,
        PyramidalQuad = 6,
        GaussianQuad = 7,
        ConvolutionMono = 8,
        /// <summary>Linear filtering, as the renderers set it up by default.</summary>
        Bilinear = Linear,
        SourceColor = Linear,
        Modulate = Linear,
        /// <summary>The filter the scene viewport sets under the name LightSlot.SourceAlpha.</summary>
        SourceAlpha = Anisotropic
    }
}
