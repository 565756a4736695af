using System.Collections.Generic;

namespace Geometry
{
	/// <summary>
	/// The elements of a selection of several items, held together so they can be shown as one
	/// node.
	/// </summary>
	public class NamedGroup
	{
		private readonly UndoRedoHistory history;

		private readonly List<IPathElement> children = new List<IPathElement>();

		public NamedGroup(UndoRedoHistory history)
		{
			this.history = history;
		}

		public void SetChildren(List<IPathElement> items)
		{
			children.Clear();
			children.AddRange(items);
		}

		public int GetCount()
		{
			return children.Count;
		}
	}
}
