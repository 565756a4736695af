namespace Geometry
{
    /// <summary>
    /// Handles a colour change or refresh reported with ColorChangedArgs.
    /// </summary>
    public delegate void ColorChangedHandler(object sender, ColorChangedArgs e);
}
