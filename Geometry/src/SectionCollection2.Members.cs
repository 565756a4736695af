namespace Geometry
{
	/// <summary>
	/// The names the markup readers call the two indexers by.
	/// </summary>
	public partial class SectionCollection2
	{
		public MarkupNode GetItem(int index)
		{
			return this[index];
		}

		public MarkupNode GetAt(int index)
		{
			return this[index];
		}

		public MarkupNode GetByName(string name)
		{
			return this[name];
		}

		public MarkupNode Find(string name)
		{
			return this[name];
		}

		public MarkupNode FindByName(string name)
		{
			return this[name];
		}
	}
}
