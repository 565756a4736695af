namespace Geometry
{
    /// <summary>
    /// Result of intersecting a ray with a segment.
    /// </summary>
    public enum IntersectionResult
    {
        None,
        Intersects,
        InPlane,
        OutsideSegment
    }
}
