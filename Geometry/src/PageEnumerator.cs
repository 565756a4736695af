/*
 * Walks a PairedItemCollection by position: it starts before the first item, MoveNext advances one
 * step and fails once the index reaches Count.
 */
using System.Collections;

namespace Geometry
{
	public partial class PageEnumerator : IEnumerator
	{
		private int index;

		private PairedItemCollection owner;

		public object Current
		{
			get
			{
				return owner.GetItem(index);
			}
		}

		public PageEnumerator(PairedItemCollection collection)
		{
			this.index = -1;
			owner = collection;
		}

		public void Reset()
		{
			index = -1;
		}

		public bool MoveNext()
		{
			int previousIndex = index;
			index = previousIndex + 1;
			return index < owner.Count;
		}
	}
}
