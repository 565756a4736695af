namespace Geometry
{
    /// <summary>
    /// Shade mode value passed to the viewport.
    /// </summary>
    public enum BlendType
    {
        Add
    }
}
