/*
 * Reads one element block from a line-based stream in two stages. First, a run of header lines
 * keyed by their Kind code is stored into the inherited Properties map. Then sub-sections follow
 * until a terminator line. GetSectionCode maps each sub-section's opening line to a code: known
 * codes get a fresh node from base.BuildNode, whose parse method consumes the section and hands
 * back the line it stopped on, while unknown sections are skipped line by line. The parsed nodes
 * build up in order and are exposed through BuildNode, and the element's name through Name.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Geometry
{
	public class ElementParser : Section
	{
		/// <summary>
		/// Built lazily on the first GetSectionCode call and then shared by every instance.
		/// </summary>
		private static Dictionary<string, int> sectionCodes;

		private List<Document2> nodes;

		/// <summary>
		/// Set from the last header line with Kind 2 or 3; stays null when neither appears.
		/// </summary>
		private string name;

		public List<Document2> BuildNode()
		{
			return this.nodes;
		}

		public string Name()
		{
			return this.name;
		}

		public ElementParser(ReportDocument document) : base(document)
		{
			this.nodes = new List<Document2>();
		}

		public override void Read(StreamReader reader)
		{
			this.ReadCurrentLine(reader);
			// The header loop runs until a line with Kind 0, which opens the first sub-section;
			// kinds not listed in the switch are read past without being stored.
			while (Kind != 0)
			{
				switch (Kind)
				{
					case 1:
						Properties[StringDecoder.DecryptString(65597169)] = CurrentLine;
						break;
					case 2:
					case 3:
						Properties[StringDecoder.Decode(1825513877)] = CurrentLine;
						// Kinds 2 and 3 write the same property, so when both appear the later
						// line wins, and the same holds for the name.
						this.name = CurrentLine;
						break;
					case 4:
						Properties[StringDecoder.DecodeString4(877434122)] = CurrentLine;
						break;
					case 5:
						Properties[StringDecoder.DecodeString5(1122166129)] = CurrentLine;
						break;
					case 8:
						Properties[StringDecoder.DecryptString(65597168)] = CurrentLine;
						break;
					case 10:
						Properties[StringDecoder.DecodeString4(877434123)] = Converter.Parse(CurrentLine, 371, 366);
						break;
					case 20:
						Properties[StringDecoder.ResolveString(1296867076)] = Converter.Parse(CurrentLine, 272, 269);
						break;
					case 30:
						Properties[StringDecoder.DecodeString2(673209707)] = Converter.Parse(CurrentLine, 274, 271);
						break;
					case 62:
						Properties[StringDecoder.DecodeString2(673209381)] = AssimpModel.ParseIntValue(CurrentLine, 938, 917);
						Logger.Debug(Properties[StringDecoder.DecodeString5(1122166130)]);
						break;
					case 70:
						Properties[StringDecoder.DecodeString(1266591508)] = Normalizer.Normalize(CurrentLine);
						break;
				}
				this.ReadCurrentLine(reader);
			}

			while (CurrentLine != StringDecoder.Decode(1825513652))
			{
				Initializer.Run();
				int code = GetSectionCode(CurrentLine);
				// An unrecognised section is skipped up to the next Kind 0 line, which the outer
				// loop then examines as a possible next section; only a Kind 5 line inside a block
				// whose tag passes the name check produces a warning.
				if (code < 0)
				{
					string tag = CurrentLine;
					this.ReadCurrentLine(reader);
					while (Kind != 0)
					{
						if (Drill2.MatchesName(tag, StringDecoder.DecryptString(65597403), 286, 313) && Kind == 5)
						{
							Logger.Warning(new object[]
							{
								PathHelper.Concat(new string[]
								{
									StringDecoder.DecodeString5(1122166142),
									tag,
									StringDecoder.DecodeString4(877434100),
									CurrentLine,
									StringDecoder.DecodeString(1266591507)
								}, 435, 455)
							});
						}
						this.ReadCurrentLine(reader);
					}
					continue;
				}

				// Each parse method returns the line it stopped on, so that line becomes
				// CurrentLine and is classified on the next pass without another read.
				Document2 node = base.BuildNode();
				switch (code)
				{
					case 0:
						CurrentLine = node.ParseTitleFields(reader);
						break;
					case 1:
						CurrentLine = node.ParseRangeFields(reader);
						break;
					case 2:
						CurrentLine = node.ParseStyleFields(reader);
						break;
					case 3:
						CurrentLine = node.ParseLayoutFields(reader);
						break;
					case 4:
					case 5:
						CurrentLine = node.ParseMarginFields(reader);
						break;
					case 6:
						CurrentLine = node.ParseColorFields(reader);
						break;
					case 7:
						CurrentLine = node.ParseSizeFields(reader);
						break;
					case 8:
						CurrentLine = node.ParseFontFields(reader);
						break;
					case 9:
						CurrentLine = node.ParseShadowFields(reader);
						break;
					case 10:
						CurrentLine = node.ParseSectionList(reader);
						break;
					case 11:
						CurrentLine = node.ParseFrameList(reader);
						break;
					case 12:
						CurrentLine = node.ParseGlyphList(reader);
						break;
					case 13:
						CurrentLine = node.ParseLabelList(reader);
						break;
					case 14:
						CurrentLine = node.ParseTextFields(reader);
						break;
					case 15:
						CurrentLine = node.ParseMeshList(reader);
						break;
				}
				// A node is added for every known code, in the order the sections appear.
				this.nodes.Add(node);
			}
		}

		private static int GetSectionCode(string line)
		{
			// Null and any line that is not among the 16 keys both yield -1, which Read treats as
			// an unknown section to skip.
			if (line == null)
			{
				return -1;
			}
			if (sectionCodes == null)
			{
				sectionCodes = new Dictionary<string, int>(16)
				{
					{ StringDecoder.DecodeString4(877434121), 0 },
					{ StringDecoder.DecodeString3(1419167658), 1 },
					{ StringDecoder.DecodeString2(673209706), 2 },
					{ StringDecoder.DecodeString5(1122166131), 3 },
					{ StringDecoder.ResolveString3(1195819956), 4 },
					{ StringDecoder.DecodeString4(877434120), 5 },
					{ StringDecoder.DecodeString3(1419167653), 6 },
					{ StringDecoder.DecodeString2(673209701), 7 },
					{ StringDecoder.DecodeString5(1122166140), 8 },
					{ StringDecoder.ResolveString3(1195819708), 9 },
					{ StringDecoder.Decode(1825513876), 10 },
					{ StringDecoder.DecodeString2(673209700), 11 },
					{ StringDecoder.ResolveString(1296867083), 12 },
					{ StringDecoder.DecodeString4(877434127), 13 },
					{ StringDecoder.DecryptString(65597182), 14 },
					{ StringDecoder.DecodeString5(1122166141), 15 }
				};
			}
			int code;
			if (!sectionCodes.TryGetValue(line, out code))
			{
				return -1;
			}
			return code;
		}

		/// <summary>
		/// Returns the image's Source; b and c are not used.
		/// </summary>
		internal static System.Windows.Media.ImageSource GetImageSource(System.Windows.Controls.Image a, int b, int c)
		{
			return a.Source;
		}
	}
}
