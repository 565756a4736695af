namespace Geometry
{
    /// <summary>
    /// A blend factor of the device, with the Direct3D 9 D3DBLEND values.
    /// </summary>
    public enum ChartOption
    {
        Zero = 1,
        SourceColor = 3,
        InverseSourceColor = 4,
        SourceAlpha = 5,
        InverseSourceAlpha = 6,
        DestinationAlpha = 7,
        InverseDestinationAlpha = 8,
        DestinationColor = 9,
        InverseDestinationColor = 10,
        SourceAlphaSaturate = 11,
        BothInverseSourceAlpha = 13,
        BlendFactor = 14,
        InverseBlendFactor = 15,
        SourceColor2 = 16,
        InverseSourceColor2 = 17
    }
}
