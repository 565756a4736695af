namespace Geometry
{
	/// <summary>
	/// Plain record; ToString lists every field for display.
	/// </summary>
	internal sealed class PackageHeader
	{
		public uint Id;
		public uint Size;
		public byte[] Payload;
		public uint Checksum;
		public string Label = StringDecoder.ResolveCachedString(1265196957);

		public override string ToString()
		{
			return string.Format(StringDecoder.DecryptString4(1188681640), Id, Size, Payload, Label, Checksum);
		}
	}
}
