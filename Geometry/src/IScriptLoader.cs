namespace Geometry
{
    /// <summary>
    /// A script source that supplies the header text pasted in front of new code.
    /// </summary>
    public interface IScriptLoader
    {
        string GetHeaderText();
    }
}
