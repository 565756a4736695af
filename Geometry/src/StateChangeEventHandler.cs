namespace Geometry
{
	/// <summary>
	/// Raised by a workbook when a sheet is added, removed or changed.
	/// </summary>
	public delegate void StateChangeEventHandler(object sender, StateChangeEventArgs e);
}
