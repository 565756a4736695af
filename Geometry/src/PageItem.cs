/*
 * A PairedItemCollection whose GetItem returns the value at a position as a string, or null
 * outside the range.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Geometry
{
	[DefaultMember("Item")]
	public class PageItem : PairedItemCollection
	{
		[SpecialName]
		public string GetItem(int index)
		{
			string result;
			if (index > -1)
			{
				if (index < keyList.Count)
				{
					// Bounds come from keyList while the value comes from valueList, so both lists
					// must stay equal in length.
					result = (string)valueList[index];
					return result;
				}
			}
			result = null;
			return result;
		}
	}
}
