/*
 * Holds a list of PageSetup entries and keeps the first list ever constructed in a static field.
 * It can copy the entries, find one by page name, or read and write them as a count followed by
 * each entry's settings.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Geometry
{
	public class RecordList : List<PageSetup>
	{
		public static RecordList Instance;

		public RecordList()
		{
			// CloneItems also constructs lists, but the static field keeps only the first
			// instance.
			if (RecordList.Instance == null)
			{
				RecordList.Instance = this;
			}
		}

		public RecordList CloneItems()
		{
			RecordList recordList = new RecordList();
			foreach (PageSetup current in this)
			{
				recordList.Add(current.Clone());
			}
			return recordList;
		}

		public PageSetup FindByName(string name)
		{
			foreach (PageSetup current in this)
			{
				if (PolylineVisual3D.StringEquals(current.GetPageName(), name, 785, 891))
				{
					return current;
				}
			}
			// Reached on no match; the first match in list order wins.
			return null;
		}

		public void ReadFrom(BinaryReader reader)
		{
			// Read entries are appended after any existing ones.
			int count = MainWindow2.ReadInt(reader, 867, 841);
			for (int num = 0; num < count; num++)
			{
				PageSetup pageSetup = new PageSetup();
				pageSetup.ReadSettings(reader);
				Add(pageSetup);
			}
		}

		public void WriteTo(BinaryWriter writer)
		{
			IntWriter.WriteInt(writer, base.Count, 993, 987);
			foreach (PageSetup current in this)
			{
				current.WriteSettings(writer);
			}
		}
	}
}
