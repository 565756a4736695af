namespace Geometry
{
	/// <summary>
	/// State of the motion planner. The allocator only resets it to its default; no caller names a value.
	/// </summary>
	public enum ႥႠႤ
	{
	}
}
