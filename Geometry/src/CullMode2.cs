namespace Geometry
{
    /// <summary>
    /// A blend factor of the renderer (source and destination blend), with the Direct3D 9 D3DBLEND values. The renderer's other state setters take the members after the blend factors.
    /// </summary>
    public enum CullMode2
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
        SourceAlphaSaturated = 11,
        BothInverseSourceAlpha = 13,
        BlendFactor = 14,
        InverseBlendFactor = 15,
        SourceColor2 = 16,
        InverseSourceColor2 = 17,
        None = 0,
        Add = 18,
        Subtract = 19,
        Solid = 20,
        Gouraud = 21,
        Always = 22,
        ColorArg1 = 23,
        ColorArg2 = 24
    }
}
