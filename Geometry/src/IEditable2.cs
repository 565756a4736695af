namespace Geometry
{
    /// <summary>
    /// A script whose text the editor can save back to its file.
    /// </summary>
    public interface IEditable2
    {
        string Source();

        string GetFilePath();
    }
}
