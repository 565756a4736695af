namespace Geometry
{
	/// <summary>
	/// Raised by the file tree when a folder is loaded or a document is added or removed.
	/// </summary>
	public delegate void NodeEventHandler(object sender, NodeEventArgs e);
}
