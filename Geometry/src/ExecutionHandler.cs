namespace Geometry
{
    /// <summary>
    /// Handles a command entered in a scripting text box.
    /// </summary>
    public delegate void ExecutionHandler(object sender, IntWriter e);
}
