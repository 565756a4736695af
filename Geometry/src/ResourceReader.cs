using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace Geometry
{
	/// <summary>
	/// The section of a drawing file that holds the block definitions, each an entity list found by
	/// its block name.
	/// </summary>
	// ReadSection is not written: the block and end markers it compares are hidden strings that no
	// file holds, so the base ReadSection (which reads nothing) stays in place.
	public class ResourceReader : LayoutSection
	{
		private Dictionary<string, EntryListReader> blocks;

		public ResourceReader(LayoutDocument document)
			: base(document)
		{
			this.blocks = new Dictionary<string, EntryListReader>();
		}

		/// <summary>
		/// Returns the live table, not a copy.
		/// </summary>
		public new Dictionary<string, EntryListReader> Clone()
		{
			return this.blocks;
		}

		/// <summary>
		/// Reference equality for key XOR 117, for the equality operators that must not call
		/// themselves; the first object's own Equals for 116, which its caller calls only on a
		/// value it has checked for null.
		/// </summary>
		internal static bool ObjectsEqual(object first, object second, int key1, int key2)
		{
			if ((key1 ^ key2) == 116)
				return first.Equals(second);
			return object.ReferenceEquals(first, second);
		}

		/// <summary>
		/// Its one caller builds a scaling with it: the matrix is scaled by the offset's X, Y and Z.
		/// </summary>
		internal static void ApplyScale(ref Matrix3D matrix, Vector3D offset, int key1, int key2)
		{
			matrix.Scale(offset);
		}
	}
}
