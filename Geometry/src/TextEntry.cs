/*
 * Groups a title, a body text and an integer code as one value.
 */
namespace Geometry
{
	public struct TextEntry
	{
		public string Title;
		public string Text;
		public int Code;
	}
}
