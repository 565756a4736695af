using System.Collections.Generic;
using System.Windows;

namespace Geometry
{
	/// <summary>
	/// The section of a drawing file that holds the entity records.
	/// </summary>
	// The section's Read, which picks a ProfileRecord reader by each entity's type name, is not
	// written: the type names it compares are hidden strings that no file holds, so the base Read
	// (which reads nothing) stays in place.
	public class ScriptBlock : DrawingEntry
	{
		private List<ProfileRecord> records;

		public ScriptBlock(DrawingLoader loader)
			: base(loader)
		{
			this.records = new List<ProfileRecord>();
		}

		/// <summary>
		/// Like SheetEntry, this returns the live list, not a copy.
		/// </summary>
		public new List<ProfileRecord> CreateCopy()
		{
			return this.records;
		}

		internal static ResourceDictionary GetResources(FrameworkElement element, int key1, int key2)
		{
			return element.Resources;
		}
	}
}
