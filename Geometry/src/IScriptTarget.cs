namespace Geometry
{
    /// <summary>
    /// A script-backed source that can describe what it shows.
    /// </summary>
    public interface IScriptTarget
    {
        string GetDescription();
    }
}
