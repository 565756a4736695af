namespace Geometry
{
	public partial class SelectionCanvas
	{
		internal static byte[] ReadBlock(System.IO.BinaryReader reader, int count, int key1, int key2)
		{
			return reader.ReadBytes(count);
		}
	}
}
