namespace Geometry
{
	/// <summary>
	/// Raised by an operation list when an item is added, removed or moved.
	/// </summary>
	public delegate void OperationItemEventHandler(object sender, PageLoadedEventArgs e);
}
