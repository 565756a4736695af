/*
 * Holds two parallel lists, string keys and items of type T, both created empty by the
 * constructor.
 */
using System.Collections.Generic;
using System.Reflection;

namespace Geometry
{
	[DefaultMember("Item")]
	public class Catalog2<T>
	{
		private List<string> keys;

		private List<T> items;

		public Catalog2()
		{
			keys = new List<string>();
			items = new List<T>();
		}
	}
}
