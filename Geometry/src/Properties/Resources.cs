namespace Geometry.Properties
{
    /// <summary>
    /// The project's resource texts, whose generated class no file holds: each is the text of the
    /// user interface under its own name (see Localizer).
    /// </summary>
    internal static class Resources
    {
        internal static string FileOpenError
        {
            get { return Localizer.ResourceLookup.GetString("FileOpenError"); }
        }
    }
}
