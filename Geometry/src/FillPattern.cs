/*
 * Holds a named list of PageBounds entries and moves it to and from storage. Write emits the name,
 * the entry count, then each entry, and Read consumes them in that same order. Load scans a text
 * file line by line, taking the name from a key=value line and letting a new PageBounds parse the
 * lines after each marker line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;

namespace Geometry
{
	public class FillPattern : List<PageBounds>
	{
		private string name;
		private bool visible;

		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

		public bool Visible
		{
			set
			{
				visible = value;
			}
		}

		public FillPattern()
		{
			visible = false;
		}

		/// <summary>
		/// Appends to any entries already present rather than replacing them; a count of zero adds
		/// none.
		/// </summary>
		public void Read(BinaryReader reader)
		{
			name = LineRenderer.ReadText(reader, 930, 950);
			int count = Polyline3D.ReadInteger(reader, 50, 38);
			for (int i = 0; i < count; i++)
			{
				PageBounds lineDef = new PageBounds();
				lineDef.ReadFrom(reader);
				Add(lineDef);
			}
		}

		public void Write(BinaryWriter writer)
		{
			RouteGenerator.WriteLabel(writer, name, 962, 974);
			PrioritizedPlacement.WriteInt(writer, base.Count, 337, 286);
			foreach (PageBounds lineDef in this)
			{
				lineDef.WriteTo(writer);
			}
		}

		public void Load(string path)
		{
			TextReader reader = null;
			try
			{
				reader = new StreamReader(path);
				string line = ReferenceHelper.ReadLine(reader);
				while (line != null)
				{
					line = SplineShape.SelectString(line, StringDecoder.DecodeString2(1906432684), StringDecoder.Decrypt(957506102), 546, 606);
					line = ViewportControl.ParseText(PathHelper2.Clean(line, StringDecoder.DecryptString2(687115544)), 152, 198);
					string[] parts = StringSplitter.Split(line, new char[1]
					{
						'='
					}, 571, 638);
					if (parts.Length == 2)
					{
						parts[0] = ViewportControl.ParseText(parts[0], 427, 501);
						parts[1] = ViewportControl.ParseText(parts[1], 518, 600);
						string key = parts[0];
						if (key != null && ArcSegment.StringsEqual(key, StringDecoder.DecodeString6(224054226), 629, 519))
						{
							name = parts[1];
						}
						line = ReferenceHelper.ReadLine(reader);
					}
					else if (ArcSegment.StringsEqual(TextFormatter.ToUpper(line, 11, 93), StringDecoder.DecodeString2(1906432678), 268, 382))
					{
						PageBounds lineDef = new PageBounds();
						// ParseFrom returns the first line it did not consume, which the loop
						// handles next instead of reading past it; null ends the loop.
						line = lineDef.ParseFrom(reader);
						Add(lineDef);
					}
					else
					{
						line = ReferenceHelper.ReadLine(reader);
					}
				}
			}
			catch (Exception e)
			{
				// Errors are logged, not thrown, so the pattern keeps whatever name and entries
				// were read before the failure.
				Logger2.Log(new object[1]
				{
					StringDecoder.DecodeString6(224054255) + name + StringDecoder.DecodeString(540082119) + MotionDevice.GetMessage(e, 249, 218) + StringDecoder.DecodeString(540082173) + path + StringDecoder.DecryptString2(687115547)
				});
			}
			finally
			{
				// Reader stays null if opening the file threw.
				if (reader != null)
				{
					reader.Close();
				}
			}
		}

		/// <summary>
		/// The two integer arguments are not used.
		/// </summary>
		internal static bool IsItalic(Font font, int a, int b)
		{
			return font.Italic;
		}

		internal static void WriteText(string path, string text, int a, int b)
		{
			File.WriteAllText(path, text);
		}
	}
}
