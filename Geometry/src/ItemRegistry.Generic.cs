/*
 * Holds two parallel lists, one of string keys and one of values of type T.
 */
using System.Collections.Generic;
using System.Reflection;

namespace Geometry
{
	[DefaultMember("Item")]
	internal sealed class ItemRegistry<T>
	{
		private List<string> keys;
		private List<T> values;

		public ItemRegistry()
		{
			this.keys = new List<string>();
			this.values = new List<T>();
		}
	}
}
