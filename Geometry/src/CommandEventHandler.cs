namespace Geometry
{
    /// <summary>
    /// Raised when a command line is entered in the console.
    /// </summary>
    public delegate void CommandEventHandler(object sender, CommandEventArgs e);
}
