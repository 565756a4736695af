namespace Geometry
{
    /// <summary>
    /// Raised by a tool-tip slider when its value changes.
    /// </summary>
    public delegate void ႰႠ(object sender, ContentEventArgs e);
}
