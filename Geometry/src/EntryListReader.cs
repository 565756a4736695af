using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Threading;

namespace Geometry
{
	/// <summary>
	/// Reads one section as a sequence of records, choosing a parser by each record's code.
	/// </summary>
	public class EntryListReader : LayoutSection
	{
		/// <summary>
		/// Maps record codes to parser slots; shared by all instances and built on first use.
		/// </summary>
		private static Dictionary<string, int> sectionIndex;
		private List<Record> records; // contents
		/// <summary>
		/// Returns the live list itself, so callers that change it change this reader's records.
		/// </summary>
		public List<Record> Clone()
		{
			return records;
		}
		public EntryListReader(LayoutDocument document)
		: base(document)
		{
			records = new List<Record>();
		}

		public override void ReadSection(StreamReader reader)
		{
			Record record;
			string key;
			int index;
			ReadValue(reader);
			// Counts are updated before any record is parsed, once per section read.
			owner.UpdateCounts();
			record = null;
			// Loops until the section's end marker is read; a stream that never yields it keeps
			// this loop running.
			while (rawValue != StringDecoder.DecryptString2(920046646))
			{
				// Keeps the UI responsive during long reads, so other dispatcher work may run
				// mid-parse.
				DispatcherPump.DoEvents();
				if ((key = rawValue) != null)
				{
					if (sectionIndex == null)
					{
						sectionIndex = new Dictionary<string, int>(16)
						{
							{ StringDecoder.DecryptString2(920046642), 0},
							{ StringDecoder.DecryptString3(871139724), 1},
							{ StringDecoder.DecryptString(428063085), 2},
							{ StringDecoder.DecodeText(1401823134), 3},
							{ StringDecoder.DecodeString(1390532703), 4},
							{ StringDecoder.DecryptString2(920046799), 5},
							{ StringDecoder.DecryptString3(871139715), 6},
							{ StringDecoder.DecryptString(428063075), 7},
							{ StringDecoder.DecodeText(1401823135), 8},
							{ StringDecoder.DecodeString(1390532702), 9},
							{ StringDecoder.DecodeString2(417595714), 10},
							{ StringDecoder.DecryptString(428063072), 11},
							{ StringDecoder.ResolveCachedString(1265196648), 12},
							{ StringDecoder.DecryptString2(920046798), 13},
							{ StringDecoder.DecodeString3(1596659680), 14},
							{ StringDecoder.DecodeText(1401823120), 15}
						};
					}
					// Codes not in the map fall through to the skip loop below.
					if (sectionIndex.TryGetValue(key, out index))
					{
						// Each parser returns the next code it read, which becomes rawValue, so
						// the loop continues without another ReadValue.
						switch (index)
						{
						// Each record starts as a fresh copy from the base class before its parser
						// fills it.
						case 0:
							record = base.Clone();
							rawValue = record.ParseBlockOne(reader);
							records.Add(record);
							continue;
						case 1:
							record = base.Clone();
							rawValue = record.ParseBlockTwo(reader);
							records.Add(record);
							continue;
						case 2:
							record = base.Clone();
							rawValue = record.ParseBlockThree(reader);
							records.Add(record);
							continue;
						case 3:
							record = base.Clone();
							rawValue = record.ParseBlockFour(reader);
							records.Add(record);
							continue;
						case 4:
						// Slots 4 and 5 share one parser.
						case 5:
							record = base.Clone();
							rawValue = record.ParseBlockFive(reader);
							records.Add(record);
							continue;
						case 6:
							record = base.Clone();
							rawValue = record.ParseBlockSix(reader);
							records.Add(record);
							continue;
						case 7:
							record = base.Clone();
							rawValue = record.ParseBlockSeven(reader);
							records.Add(record);
							continue;
						case 8:
							record = base.Clone();
							rawValue = record.ParseBlockEight(reader);
							records.Add(record);
							continue;
						case 9:
							record = base.Clone();
							rawValue = record.ParseBlockNine(reader);
							records.Add(record);
							continue;
						case 10:
							record = base.Clone();
							rawValue = record.ParseEntries(reader);
							records.Add(record);
							continue;
						case 11:
							record = base.Clone();
							rawValue = record.ParseRecords(reader);
							records.Add(record);
							continue;
						case 12:
							record = base.Clone();
							rawValue = record.ParseBlockTwelve(reader);
							records.Add(record);
							continue;
						case 13:
							record = base.Clone();
							rawValue = record.ParseBlockThirteen(reader);
							records.Add(record);
							continue;
						case 14:
							record = base.Clone();
							rawValue = record.ParseBlockFourteen(reader);
							records.Add(record);
							continue;
						case 15:
							record = base.Clone();
							rawValue = record.ParseBlockFifteen(reader);
							records.Add(record);
							continue;
						default:
							break;
						}
					}
				}
				// Skips an unknown record by reading values until the next zero group code.
				ReadValue(reader);
				while (intValue != 0)
				{
					// Only unknown records whose group code is 5 are logged, with the code and its
					// value.
					if (CrossShape.IsDifferent(key, StringDecoder.DecryptString3(871139713), 711, 673) && intValue == 5)
					{
						FileLogger.Write(new object[]
						{
							HatchPattern.JoinParts(new string[]
							{
								StringDecoder.DecryptString4(1188681026),
								key,
								StringDecoder.DecodeString4(978987003),
								rawValue,
								StringDecoder.DecodeString(1390532696)
							}, 893, 855)
						});
					}
					ReadValue(reader);
				}
			}
		}

		internal static string FormatText(string format, object arg0, object arg1, object arg2, int key1, int key2)
		{
			return string.Format(format, arg0, arg1, arg2);
		}

		internal static void ExitApplication(int key1, int key2)
		{
			Dispatcher.ExitAllFrames();
		}

		internal static DependencyProperty RegisterProperty(string name, Type propertyType, Type ownerType, PropertyMetadata metadata, int key1, int key2)
		{
			return DependencyProperty.Register(name, propertyType, ownerType, metadata);
		}
	}
}
