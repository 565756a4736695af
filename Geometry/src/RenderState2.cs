namespace Geometry
{
    /// <summary>
    /// A blend factor of the renderer, with the Direct3D 9 D3DBLEND values; None means no blend factor is set.
    /// </summary>
    public enum RenderState2
    {
        None = 0,
        Zero = 1,
        SourceColor = 3,
        InverseSourceColor = 4,
        SourceAlpha = 5,
        InverseSourceAlpha = 6,
        DestinationAlpha = 7,
        InverseDestinationAlpha = 8,
        DestinationColor = 9,
        InverseDestinationColor = 10,
        SourceAlphaSaturated = 11,
        BothInverseSourceAlpha = 13,
        BlendFactor = 14,
        InverseBlendFactor = 15,
        SourceColor2 = 16,
        InverseSourceColor2 = 17
    }
}
