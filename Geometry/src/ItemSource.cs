namespace Geometry
{
	/// <summary>
	/// Marks a drawing item or panel that can be the sender of a selection change. No caller uses
	/// a member of it.
	/// </summary>
	public interface ItemSource
	{
	}
}
