namespace Geometry
{
    /// <summary>
    /// Raised when an action or edit on a document is requested.
    /// </summary>
    public delegate void ActionHandler(object sender, EditRequestArgs e);
}
