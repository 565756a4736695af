namespace Geometry
{
    /// <summary>
    /// Raised by a tool-tip slider when its value changes.
    /// </summary>
    public delegate void ContentEventHandler(object sender, ContentEventArgs e);
}
