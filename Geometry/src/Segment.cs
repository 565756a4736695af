namespace Geometry
{
    /// <summary>
    /// The link a graph vertex keeps to the path segment it belongs to; the vertex only shows it
    /// in its text.
    /// </summary>
    public class Segment
    {
    }
}
