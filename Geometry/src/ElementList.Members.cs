using System.IO;
using System.Windows;

namespace Geometry
{
	public partial class ElementList
	{
		public void AddLayer(Layer3 item)
		{
			this.AddItem(item);
		}

		public void Read(BinaryReader reader, Document2 document)
		{
			this.ReadFrom(reader, document);
		}

		public void Write(BinaryWriter writer)
		{
			this.WriteTo(writer);
		}

		public void Refresh()
		{
			this.MeasureItems();
		}

		public void UpdateBounds()
		{
			this.UpdateItems();
		}

		public Rect GetExtent()
		{
			return this.GetBounds();
		}

		internal static bool ReadFlag(BinaryReader reader, int key1, int key2)
		{
			return reader.ReadBoolean();
		}
	}
}
