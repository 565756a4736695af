namespace Geometry
{
    /// <summary>
    /// What a buffer slot holds. A normal slot has 24 bytes of vertex data before its colour and
    /// a texture slot 32, which the vertex buffer names line and triangleList.
    /// </summary>
    public enum BufferKind
    {
        Vertex,
        Normal,
        Color,
        Index,
        Texture,
        line = Normal,
        triangleList = Texture
    }
}
