namespace Geometry
{
	/// <summary>
	/// A document node that takes part in applying or discarding the pending edits: Commit when
	/// they are applied, Revert when they are discarded.
	/// </summary>
	public interface IChartContainer
	{
		void Commit();

		void Revert();
	}
}
