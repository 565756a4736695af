namespace Geometry
{
    /// <summary>
    /// An object opened in the script editor that knows the file it came from.
    /// </summary>
    public interface DocumentPane2
    {
        string Path();

        string GetFilePath();
    }
}
