namespace Geometry
{
	/// <summary>
	/// Raised by the page strip when its current item changes.
	/// </summary>
	public delegate void DocumentCallback(object sender, UploadEventArgs e);
}
