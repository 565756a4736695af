namespace Geometry
{
    /// <summary>
    /// Kind of a node in a saved archive.
    /// </summary>
    public enum ArchiveNodeType
    {
        Element
    }
}
