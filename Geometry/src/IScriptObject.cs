namespace Geometry
{
    /// <summary>
    /// A script object that reports a status message for the property list.
    /// </summary>
    public interface IScriptObject
    {
        string GetStatusMessage();
    }
}
