/*
 * Reads a section of Kind-coded lines up to a terminator line and collects two sorts of records. A
 * Kind 0 line matching one marker starts a RecordParser, and one matching another marker starts a
 * RecordListParser; each of these reads its record and returns the line it stopped on. A few
 * header kinds are stored in Properties, and the static helpers wrap single UI or type operations.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Geometry
{
	public class RecordParser2 : Section
	{
		private List<RecordParser> records;

		private List<RecordListParser> recordLists;

		public List<RecordParser> BuildNode()
		{
			return this.records;
		}

		public List<RecordListParser> Values()
		{
			return this.recordLists;
		}

		public RecordParser2(ReportDocument document) : base(document)
		{
			this.records = new List<RecordParser>();
			this.recordLists = new List<RecordListParser>();
		}

		public override void Read(StreamReader reader)
		{
			this.ReadCurrentLine(reader);
			while (CurrentLine != StringDecoder.ResolveString3(1195819957))
			{
				switch (Kind)
				{
					// Recognised records are not followed by a read here, because the line the
					// sub-parser returns is already the next one to classify; unrecognised Kind 0
					// blocks are skipped up to the next Kind 0 line.
					case 0:
					{
						string text = CurrentLine;
						if (text != null && MeshBuilder.StringEquals(text, StringDecoder.ResolveString2(2082973889), 371, 344))
						{
							RecordParser record = new RecordParser();
							CurrentLine = record.ReadRecord(reader);
							this.records.Add(record);
						}
						else if (text != null && MeshBuilder.StringEquals(text, StringDecoder.ResolveString3(1195819706), 272, 315))
						{
							RecordListParser recordList = new RecordListParser();
							CurrentLine = recordList.ReadFloatRecord(reader);
							this.recordLists.Add(recordList);
						}
						else
						{
							this.ReadCurrentLine(reader);
							while (Kind != 0)
							{
								this.ReadCurrentLine(reader);
							}
						}
						break;
					}
					case 2:
						Properties[StringDecoder.DecryptString(65597325)] = CurrentLine;
						this.ReadCurrentLine(reader);
						break;
					case 5:
						Properties[StringDecoder.DecodeString2(673209704)] = CurrentLine;
						this.ReadCurrentLine(reader);
						break;
					case 70:
						// Kind 70 replaces Kind with the integer parsed from the line, before the
						// next read.
						Kind = AssimpModel.ParseIntValue(CurrentLine, 274, 301);
						this.ReadCurrentLine(reader);
						break;
					default:
						this.ReadCurrentLine(reader);
						break;
				}
			}
		}

		internal static int GetControlWidth(System.Windows.Forms.Control a, int b, int c)
		{
			return a.Width;
		}

		internal static void SetOrientation(System.Windows.Controls.WrapPanel a, System.Windows.Controls.Orientation b, int c, int d)
		{
			a.Orientation = b;
		}

		/// <summary>
		/// Returns true when a and b are different Type objects; c and d are unused.
		/// </summary>
		internal static bool AreDifferentTypes(System.Type a, System.Type b, int c, int d)
		{
			return a != b;
		}
	}
}
