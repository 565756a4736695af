using System.Collections.Generic;
using System.ComponentModel;

namespace Geometry
{
	/// <summary>
	/// The section of a drawing file that holds the block definitions, by block name; an insert
	/// places copies of a block's records.
	/// </summary>
	// Like ScriptBlock's, the section's Read is not written: the entity type names it would
	// compare are hidden strings that no file holds, so the base Read (which reads nothing) stays
	// in place and the table stays empty.
	public class ScriptDocument : DrawingEntry
	{
		private Dictionary<string, ScriptBlock> blocks;

		public ScriptDocument(DrawingLoader loader)
			: base(loader)
		{
			this.blocks = new Dictionary<string, ScriptBlock>();
		}

		/// <summary>
		/// Like SheetEntry, this returns the live table, not a copy.
		/// </summary>
		public new Dictionary<string, ScriptBlock> CreateCopy()
		{
			return this.blocks;
		}

		internal static object GetArgument(DoWorkEventArgs e, int key1, int key2)
		{
			return e.Argument;
		}
	}
}
