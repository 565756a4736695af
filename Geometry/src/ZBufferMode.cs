namespace Geometry
{
    /// <summary>
    /// Shading of the viewport; Flat and Gouraud have the Direct3D 9 shade mode values.
    /// </summary>
    public enum ZBufferMode
    {
        None = 0,
        Flat = 1,
        Gouraud = 2
    }
}
