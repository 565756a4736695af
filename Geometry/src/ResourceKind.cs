namespace Geometry
{
    /// <summary>
    /// The vertex layout of a buffer resource, and the pool state of a resource slot.
    /// </summary>
    public enum ResourceKind
    {
        PositionNormal,
        PositionNormalTextured,
        Point,
        Cloud,
        Textured,
        TexturedColoured,
        Model,
        Active,
        Pending,
        Retired,
        Free,
        Spare
    }
}
