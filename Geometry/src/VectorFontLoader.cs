/*
 * Reads a vector shape font into a table of glyph paths keyed by character code. Load can first
 * turn a binary font into a text file through ConvertToText, the IsFormat readers, the
 * ConvertFormat readers and WriteGlyphBytes. It then splits the text into header lines and
 * comma-separated bodies, reads font-wide settings through ParseHeader and registers each glyph
 * through AddGlyph. A second pass runs ParseGlyph on every glyph; it reads the body tokens as pen
 * commands and adds lines and arcs to the glyph's PathBuilder3, using pen, scale and
 * position-stack fields that the whole pass shares.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Media.Media3D;

namespace Geometry
{
	/// <summary>
	/// Holds the state of one Load call. ParseGlyph reads and writes the pen, scale, skip and stack
	/// fields directly, including from its own recursive calls for subshapes.
	/// </summary>
	public class VectorFontLoader
	{
		/// <summary>
		/// Token-to-command table shared by all instances; GetCommandCodes builds it on first use
		/// and returns the same instance afterwards.
		/// </summary>
		private static Dictionary<string, int> commandCodes;

		/// <summary>
		/// Glyphs keyed by character code. AddGlyph fills it with Dictionary.Add, so a repeated
		/// code throws and ends the load through the outer catch in Load.
		/// </summary>
		private Dictionary<int, PathBuilder3> glyphs;

		private string fontPath;

		private string title;

		private string description;

		/// <summary>
		/// When true, AddGlyph and subshape references read codes as hexadecimal, and
		/// WriteGlyphBytes formats plain vector bytes with its hexadecimal format string.
		/// </summary>
		private bool hexCodes;

		/// <summary>
		/// Set when the first matching header carries the marker tested in Load. In that layout
		/// ParseHeader takes height and width from the header body, and ParseGlyph copies them onto
		/// each glyph.
		/// </summary>
		private bool isVisible;

		private int spacing;

		private int headerFlag;

		private PenStyle penStyle;

		private Alignment alignment;

		private JoinStyle joinStyle;

		/// <summary>
		/// Bearings of the 16 vector directions, indexed by the last hex digit of a vector token.
		/// </summary>
		private double[] directionAngles;

		/// <summary>
		/// Unit lengths paired with directionAngles: 1 on the axes, the length of (1,1) on
		/// diagonals and the length of (1,0.5) on the in-between directions.
		/// </summary>
		private double[] directionLengths;

		/// <summary>
		/// Bearings of the eight octant directions; the arc commands use them as start angles.
		/// </summary>
		private double[] octantAngles;

		/// <summary>
		/// Saved pen positions for commands 5 and 6. Load clears it once before the drawing pass,
		/// not once per glyph.
		/// </summary>
		private Stack<Point3D> positionStack;

		/// <summary>
		/// Each displacement is multiplied by scaleMultiplier / scaleDivisor. Commands 4 and 3
		/// compound these values, and Load sets both back to 1 after each glyph.
		/// </summary>
		private double scaleMultiplier;

		private double scaleDivisor;

		/// <summary>
		/// When false, moves update the position without adding geometry.
		/// </summary>
		private bool penDown;

		/// <summary>
		/// Set by commands 26–29 so that the next command reads its operands but neither draws nor
		/// moves.
		/// </summary>
		private bool skipNext;

		/// <summary>
		/// Set by ParseHeader, then raised during the drawing pass to the larger of itself and each
		/// glyph's GetHeight; exposed as Scale.
		/// </summary>
		private double height;

		private double width;

		/// <summary>
		/// X of the origin of glyph 32, the space character, once it has been drawn.
		/// </summary>
		private double originX;

		private double savedWidth;

		private double savedHeight;

		/// <summary>
		/// Set by ConvertToText so that Load deletes the converted file once it has been read.
		/// </summary>
		private bool deleteAfterLoad;

		/// <summary>
		/// Running glyph counter; used only in log messages.
		/// </summary>
		private int glyphIndex;

		public string Title
		{
			get { return title; }
		}

		public bool IsVisible
		{
			get { return isVisible; }
		}

		public int Spacing
		{
			get { return spacing; }
		}

		public double Scale
		{
			// Returns height, not a separate scale factor.
			get { return height; }
		}

		public double OriginX
		{
			get { return originX; }
		}

		/// <summary>
		/// Builds the direction tables. Direction 1 pairs the bearing toward (2,1) with the length
		/// of (1,0.5), so a vector of length 2 in direction 1 covers exactly the distance from the
		/// origin to (2,1). Both scale values start at 1.
		/// </summary>
		public VectorFontLoader()
		{
			glyphs = new Dictionary<int, PathBuilder3>();
			directionAngles = new double[16];
			Point3D origin = default(Point3D);
			directionAngles[0] = 0.0;
			directionAngles[1] = Point3DExtensions.Bearing(origin, new Point3D(2.0, 1.0, 0.0));
			directionAngles[2] = Point3DExtensions.Bearing(origin, new Point3D(2.0, 2.0, 0.0));
			directionAngles[3] = Point3DExtensions.Bearing(origin, new Point3D(1.0, 2.0, 0.0));
			directionAngles[4] = Point3DExtensions.Bearing(origin, new Point3D(0.0, 2.0, 0.0));
			directionAngles[5] = Point3DExtensions.Bearing(origin, new Point3D(-1.0, 2.0, 0.0));
			directionAngles[6] = Point3DExtensions.Bearing(origin, new Point3D(-2.0, 2.0, 0.0));
			directionAngles[7] = Point3DExtensions.Bearing(origin, new Point3D(-2.0, 1.0, 0.0));
			directionAngles[8] = Point3DExtensions.Bearing(origin, new Point3D(-2.0, 0.0, 0.0));
			directionAngles[9] = Point3DExtensions.Bearing(origin, new Point3D(-2.0, -1.0, 0.0));
			directionAngles[10] = Point3DExtensions.Bearing(origin, new Point3D(-2.0, -2.0, 0.0));
			directionAngles[11] = Point3DExtensions.Bearing(origin, new Point3D(-1.0, -2.0, 0.0));
			directionAngles[12] = Point3DExtensions.Bearing(origin, new Point3D(0.0, -2.0, 0.0));
			directionAngles[13] = Point3DExtensions.Bearing(origin, new Point3D(1.0, -2.0, 0.0));
			directionAngles[14] = Point3DExtensions.Bearing(origin, new Point3D(2.0, -2.0, 0.0));
			directionAngles[15] = Point3DExtensions.Bearing(origin, new Point3D(2.0, -1.0, 0.0));
			// Lengths repeat every four entries: axis directions 0, 4, 8 and 12 use 1.0, diagonals
			// 2, 6, 10 and 14 reuse entry 2, and all odd directions reuse entry 1.
			directionLengths = new double[16];
			directionLengths[0] = 1.0;
			directionLengths[1] = Point3DExtensions.Distance3D(origin, new Point3D(1.0, 0.5, 0.0));
			directionLengths[2] = Point3DExtensions.Distance3D(origin, new Point3D(1.0, 1.0, 0.0));
			directionLengths[3] = directionLengths[1];
			directionLengths[4] = 1.0;
			directionLengths[5] = directionLengths[1];
			directionLengths[6] = directionLengths[2];
			directionLengths[7] = directionLengths[1];
			directionLengths[8] = 1.0;
			directionLengths[9] = directionLengths[1];
			directionLengths[10] = directionLengths[2];
			directionLengths[11] = directionLengths[1];
			directionLengths[12] = 1.0;
			directionLengths[13] = directionLengths[1];
			directionLengths[14] = directionLengths[2];
			directionLengths[15] = directionLengths[1];
			// Octant 0 points toward +X, and each later entry turns one eighth of a circle
			// further.
			octantAngles = new double[8];
			octantAngles[0] = Point3DExtensions.Bearing(origin, new Point3D(1.0, 0.0, 0.0));
			octantAngles[1] = Point3DExtensions.Bearing(origin, new Point3D(1.0, 1.0, 0.0));
			octantAngles[2] = Point3DExtensions.Bearing(origin, new Point3D(0.0, 1.0, 0.0));
			octantAngles[3] = Point3DExtensions.Bearing(origin, new Point3D(-1.0, 1.0, 0.0));
			octantAngles[4] = Point3DExtensions.Bearing(origin, new Point3D(-1.0, 0.0, 0.0));
			octantAngles[5] = Point3DExtensions.Bearing(origin, new Point3D(-1.0, -1.0, 0.0));
			octantAngles[6] = Point3DExtensions.Bearing(origin, new Point3D(0.0, -1.0, 0.0));
			octantAngles[7] = Point3DExtensions.Bearing(origin, new Point3D(1.0, -1.0, 0.0));
			positionStack = new Stack<Point3D>();
			scaleMultiplier = 1.0;
			scaleDivisor = 1.0;
		}

		/// <summary>
		/// Returns false when the file is missing or an exception escapes while reading, splitting,
		/// parsing the header or registering glyphs. A glyph that fails while drawing is logged,
		/// and the pass goes on to the next glyph. An empty file registers nothing and still
		/// returns true.
		/// </summary>
		public bool Load(string path)
		{
			bool result = false;
			fontPath = path;
			// Used only for the error log; set to each glyph's header and body during
			// registration, so a failure reports the definition that caused it.
			string currentHeader = StringDecoder.DecryptString2(920046895);
			string currentBody = StringDecoder.DecodeText(1401822842);
			// The lower-cased path is tested against an affix. On a match the file goes through
			// ConvertToText, and every later step reads the converted text file instead.
			if (ShapeFileImporter.MatchesAffix(ItemListEventArgs.LowerCaseText(path, 498, 424), StringDecoder.DecodeString(1390533464), 669, 678))
			{
				path = ConvertToText(path);
			}
			if (File.Exists(path))
			{
				glyphIndex = 0;
				try
				{
					string[] lines = SpiralPlotter.ReadLines(path, 108, 116);
					if (lines.Length > 0)
					{
						List<string> headers = new List<string>();
						List<string> bodies = new List<string>();
						string body = null;
						// A header line pushes the body built so far and starts a new one. When
						// the file opens with a header line, bodies[k] therefore pairs with
						// headers[k].
						for (int i = 0; i < lines.Length; i++)
						{
							string trimmed = BranchGenerator.TrimText(lines[i], 651, 726);
							if (trimmed.Length <= 0)
							{
								continue;
							}
							// Lines passing this affix test are dropped; the test uses the
							// untrimmed line.
							if (ShapeFileImporter.MatchesAffix(lines[i], StringDecoder.DecodeString3(1596659435), 307, 265))
							{
								continue;
							}
							// Header detection uses the trimmed text, but the untrimmed line is
							// stored.
							if (ShapeFileImporter.MatchesAffix(trimmed, StringDecoder.ResolveCachedString(1265196896), 133, 191))
							{
								if (body != null)
								{
									bodies.Add(body);
								}
								body = StringDecoder.DecryptString3(871140242);
								headers.Add(lines[i]);
								continue;
							}
							// Continuation lines are joined with a separator unless body equals
							// the tested value or already ends with the tested suffix. A
							// definition spread over several lines thus reads as one token list.
							if (CrossShape.IsDifferent(body, StringDecoder.DecryptString(428062858), 861, 827)
								&& !ShapeFileImporter.MatchesAffix(BranchGenerator.TrimText(body, 797, 832), StringDecoder.DecodeString3(1596659436), 272, 299))
							{
								body = PageEnumerator.JoinText(body, StringDecoder.ResolveCachedString(1265196951), 221, 213);
							}
							body = PageEnumerator.JoinText(body, lines[i], 200, 192);
						}
						// Pushes the last definition's body, which no later header line has
						// pushed.
						bodies.Add(body);
						// Clears flags from any earlier load; ParseHeader may set hexCodes again
						// from the header text.
						hexCodes = false;
						isVisible = false;
						int k = 0;
						// k stops at the first header passing the affix test; glyph registration
						// starts right after it.
						while (k < headers.Count && !ShapeFileImporter.MatchesAffix(headers[k], StringDecoder.DecryptString3(871139980), 964, 1022))
						{
							k++;
						}
						if (SortedCollection.ContainsText(headers[k], StringDecoder.DecodeString3(1596659437), 653, 711))
						{
							isVisible = true;
							hexCodes = false;
							// In this layout the font settings are read from the second header and
							// body. If that header does not pass the test, only the title is set,
							// from GetParent(path).
							if (ShapeFileImporter.MatchesAffix(headers[1], StringDecoder.ResolveCachedString(1265196897), 178, 136))
							{
								ParseHeader(headers[1], bodies[1]);
							}
							else
							{
								title = StringExtensions2.GetParent(path);
							}
						}
						else
						{
							// ParseHeader sets height to 1.0 at once, so this zero only lasts if
							// ParseHeader throws before that point.
							height = 0.0;
							ParseHeader(headers[0], bodies[0]);
						}
						// Registers each later definition without drawing it, so a subshape
						// reference can name a glyph defined after the one that uses it.
						for (k++; k < headers.Count; k++)
						{
							glyphIndex++;
							currentHeader = headers[k];
							currentBody = bodies[k];
							AddGlyph(headers[k], bodies[k]);
						}
						// Resets shared drawing state before the drawing pass.
						scaleMultiplier = 1.0;
						scaleDivisor = 1.0;
						positionStack.Clear();
						glyphIndex = 0;
						// Draws each glyph. Subshape commands read the raw command text of the
						// referenced glyph, not its drawn figures, so the order of this pass does
						// not affect them.
						foreach (KeyValuePair<int, PathBuilder3> entry in glyphs)
						{
							glyphIndex++;
							// Each glyph starts with the pen down and no pending skip.
							penDown = true;
							skipNext = false;
							savedWidth = width;
							savedHeight = height;
							try
							{
								// A match only flushes the log; parsing is not affected.
								if (ShapeFileImporter.MatchesAffix(entry.Value.GetKind(), StringDecoder.DecodeText(1401823072), 761, 707))
								{
									FileLogger.Flush();
								}
								// Each glyph is drawn from the origin; its final pen position
								// becomes its origin offset.
								ParseGlyph(entry.Value, entry.Value.GetContours(), default(Point3D));
								height = AngleMath.Max(height, ((PathGeometry)entry.Value).GetHeight(), 641, 739);
								scaleMultiplier = 1.0;
								scaleDivisor = 1.0;
							}
							catch (Exception ex)
							{
								FileLogger.Write(new object[1]
								{
									YPointComparer.ConcatObjects(new object[9]
									{
										glyphIndex.ToString(),
										StringDecoder.DecodeString3(1596659438),
										entry.Value,
										StringDecoder.DecodeString3(1596659436),
										entry.Value.GetContours(),
										StringDecoder.DecodeString(1390533467),
										StringExtensions2.GetParent(path),
										StringDecoder.ResolveCachedString(1265197037),
										AxisBuffer.GetExceptionMessage(ex, 391, 507)
									}, 64, 95)
								});
								// Logs the glyph number, the glyph, its command text, the file
								// name and the exception message.
								result = false;
							}
						}
						// With no glyph 32, originX keeps its previous value.
						if (glyphs.ContainsKey(32))
						{
							originX = glyphs[32].GetOrigin().X;
						}
					}
					result = true;
				}
				catch (Exception ex2)
				{
					FileLogger.Write(new object[1]
					{
						string.Concat(new string[9]
						{
							glyphIndex.ToString(),
							StringDecoder.DecodeString2(417595486),
							currentHeader,
							StringDecoder.DecryptString4(1188681648),
							currentBody,
							StringDecoder.DecodeString4(978986641),
							StringExtensions2.GetParent(path),
							StringDecoder.DecodeString(1390533259),
							ex2.Message
						})
					});
					result = false;
				}
			}
			// By now path names the converted file, so the converted copy is deleted and the
			// source font stays. Delete errors are ignored.
			if (deleteAfterLoad)
			{
				try
				{
					if (File.Exists(path))
					{
						File.Delete(path);
					}
				}
				catch
				{
				}
			}
			return result;
		}

		/// <summary>
		/// Reads font-wide settings from one header line and its body. Any exception, such as a
		/// missing field or text that is not a number, is caught and flushed, and the fields set
		/// before the failure keep their new values.
		/// </summary>
		private void ParseHeader(string header, string body)
		{
			try
			{
				// The part of the header before the first separator, minus its first character, is
				// checked for the hex marker below.
				string text = PageSettings2.SkipChars(StringExtensions2.TakeBefore(header, StringDecoder.DecodeString3(1596659436)), 1, 948, 948);
				width = 1.0;
				height = 1.0;
				if (isVisible)
				{
					text = StringExtensions2.SkipPast(header, StringDecoder.DecodeString4(978986870));
					title = text;
					// Height is read from field 0 and width from field 3; with fewer than four
					// fields the access throws and is caught below.
					string[] metrics = body.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
					height = BranchGenerator.ParseInt(metrics[0], 903, 986);
					width = BranchGenerator.ParseInt(metrics[3], 507, 422);
					return;
				}
				if (SortedCollection.ContainsText(text, StringDecoder.ResolveCachedString(1265196902), 457, 387))
				{
					hexCodes = true;
					isVisible = false;
				}
				// Cuts the header through the separator twice. The text between the two cuts is
				// fieldCount, and what follows holds the name and description.
				header = StringExtensions2.DropThrough(header, StringDecoder.DecryptString(428062862));
				int fieldCount = BranchGenerator.ParseInt(StringExtensions2.TakeBefore(header, StringDecoder.ResolveCachedString(1265196951)), 557, 624);
				header = StringExtensions2.DropThrough(header, StringDecoder.DecryptString(428062862));
				if (header.Length > 0)
				{
					title = StringDecoder.DecodeString4(978986909);
					int i = 0;
					// Takes leading A–Z and 0–9 characters into title. For "ABC12 rest", scanning
					// stops at the space, title gains "ABC12", and "rest" trimmed becomes
					// description.
					while (i < header.Length && ((header[i] >= 'A' && header[i] <= 'Z') || (header[i] >= '0' && header[i] <= '9')))
					{
						title = title + header[i];
						i++;
					}
					title = BranchGenerator.TrimText(title, 550, 635);
					if (i < header.Length)
					{
						description = PageSettings2.SkipChars(header, i, 526, 526);
						description = BranchGenerator.TrimText(description, 999, 954);
					}
				}
				// A title shorter than three characters is replaced with the upper-cased GetParent
				// of fontPath.
				if (title.Length < 3)
				{
					title = Facet.ToUpperText(StringExtensions2.GetParent(fontPath), 907, 1006);
				}
				// Field 0 is spacing, field 1 is headerFlag and field 2 is the pen style.
				string[] values = body.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
				spacing = BranchGenerator.ParseInt(values[0], 25, 68);
				headerFlag = int.Parse(values[1]);
				// Only 0 and 2 set penStyle; any other value keeps the previous style.
				switch (int.Parse(values[2]))
				{
				case 0:
					penStyle = PenStyle.Solid;
					break;
				case 2:
					penStyle = PenStyle.Dotted;
					break;
				}
				// Alignment and join style are read only when the header declared six fields;
				// otherwise both keep their earlier values.
				if (fieldCount == 6)
				{
					switch (int.Parse(values[3]))
					{
					case 0:
						alignment = Alignment.Left;
						break;
					case 1:
						alignment = Alignment.Center;
						break;
					case 2:
						alignment = Alignment.Right;
						break;
					}
					switch (int.Parse(values[4]))
					{
					case 0:
						joinStyle = JoinStyle.Miter;
						break;
					case 1:
						joinStyle = JoinStyle.Round;
						break;
					case 2:
						joinStyle = JoinStyle.Bevel;
						break;
					}
				}
			}
			catch
			{
				FileLogger.Flush();
			}
		}

		/// <summary>
		/// Registers one glyph without drawing it. The code is the first header field minus its
		/// first character: hexadecimal when hexCodes or isVisible is set, decimal otherwise. With
		/// hexCodes off, a field whose remainder is "65" gives code 65. The name is the third field
		/// when present, else the code text. The body goes in after two text replacements, and
		/// ParseGlyph reads it later.
		/// </summary>
		private void AddGlyph(string header, string body)
		{
			string[] parts = header.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			string codeText = PageSettings2.SkipChars(parts[0], 1, 698, 698);
			int code;
			if (hexCodes || isVisible)
			{
				code = PageSetup.ParseInt(codeText, NumberStyles.HexNumber, 165, 209);
			}
			else
			{
				code = BranchGenerator.ParseInt(codeText, 139, 214);
			}
			BranchGenerator.ParseInt(parts[1], 810, 887);
			string name;
			if (parts.Length > 2)
			{
				name = parts[2];
			}
			else
			{
				name = codeText;
			}
			PathBuilder3 glyph = new PathBuilder3(code, name, body.Replace(StringDecoder.DecodeString(1390533466), StringDecoder.DecodeString3(1596659218)).Replace(StringDecoder.DecodeString3(1596659439), StringDecoder.DecodeString(1390533207)));
			glyphs.Add(code, glyph);
		}

		/// <summary>
		/// Maps 30 tokens to the command numbers 0–29 used by ParseGlyph's switch. Number 0 has no
		/// case there, so its token is read and ignored.
		/// </summary>
		private static Dictionary<string, int> GetCommandCodes()
		{
			if (commandCodes == null)
			{
				Dictionary<string, int> codes = new Dictionary<string, int>(30);
				codes.Add(StringDecoder.ResolveCachedString(1265196903), 0);
				codes.Add(StringDecoder.DecodeString4(978986640), 1);
				codes.Add(StringDecoder.DecodeString2(417595629), 2);
				codes.Add(StringDecoder.DecodeString3(1596659424), 3);
				codes.Add(StringDecoder.DecryptString4(1188681651), 4);
				codes.Add(StringDecoder.ResolveCachedString(1265196900), 5);
				codes.Add(StringDecoder.DecodeString4(978986647), 6);
				codes.Add(StringDecoder.DecodeString2(417595473), 7);
				codes.Add(StringDecoder.DecodeString3(1596659425), 8);
				codes.Add(StringDecoder.DecryptString4(1188681650), 9);
				codes.Add(StringDecoder.DecodeString(1390533461), 10);
				codes.Add(StringDecoder.DecodeString2(417595567), 11);
				codes.Add(StringDecoder.DecryptString(428062820), 12);
				codes.Add(StringDecoder.ResolveCachedString(1265196901), 13);
				codes.Add(StringDecoder.DecryptString2(920046636), 14);
				codes.Add(StringDecoder.DecodeString3(1596659426), 15);
				codes.Add(StringDecoder.DecodeText(1401823073), 16);
				codes.Add(StringDecoder.DecodeString4(978986646), 17);
				codes.Add(StringDecoder.DecryptString3(871139971), 18);
				codes.Add(StringDecoder.DecryptString4(1188681563), 19);
				codes.Add(StringDecoder.DecodeString(1390533460), 20);
				codes.Add(StringDecoder.DecodeString2(417595472), 21);
				codes.Add(StringDecoder.DecryptString(428062821), 22);
				codes.Add(StringDecoder.ResolveCachedString(1265196698), 23);
				codes.Add(StringDecoder.DecryptString2(920046639), 24);
				codes.Add(StringDecoder.DecodeString3(1596659427), 25);
				codes.Add(StringDecoder.DecodeText(1401823074), 26);
				codes.Add(StringDecoder.DecodeString4(978986645), 27);
				codes.Add(StringDecoder.DecryptString3(871139970), 28);
				codes.Add(StringDecoder.DecryptString4(1188681653), 29);
				commandCodes = codes;
			}
			return commandCodes;
		}

		/// <summary>
		/// Reads a comma-separated token list and draws into glyph, starting from position.
		/// Position is a struct passed by value, so a subshape's end point does not move the
		/// caller's pen. The shared pen, scale and skip fields do carry over, so a subshape that
		/// lifts the pen or changes scale affects the commands after it. Each call, nested ones
		/// included, adds its final position to glyph's origin.
		/// </summary>
		private void ParseGlyph(PathBuilder3 glyph, string commands, Point3D position)
		{
			string[] tokens = commands.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			// An exception anywhere in the loop abandons the remaining tokens; the origin update
			// after the catch still runs.
			try
			{
				for (int i = 0; i < tokens.Length; i++)
				{
					string token = BranchGenerator.TrimText(Facet.ToUpperText(tokens[i], 574, 603), 403, 462);
					// Tokens of one or two characters, or whose second-last character is '0', go
					// to the command table, and a token missing from the table is skipped. Longer
					// tokens go to the vector branch: "034" means length 3, direction 4.
					if (token.Length == 1 || token.Length == 2 || (token.Length > 1 && token[token.Length - 2] == '0'))
					{
						int command;
						if (!GetCommandCodes().TryGetValue(token, out command))
						{
							continue;
						}
						// Each case acts only when skipNext is clear and then clears it. A skip
						// command therefore suppresses exactly one following command, which still
						// reads all its operands.
						switch (command)
						{
						case 1:
							if (!skipNext)
							{
								penDown = true;
							}
							skipNext = false;
							break;
						case 2:
							if (!skipNext)
							{
								penDown = false;
							}
							skipNext = false;
							break;
						case 3:
							if (!skipNext)
							{
								// Scale changes compound: dividing by 2 and then multiplying by 5
								// gives a factor of 2.5 until Load resets it after the glyph.
								scaleDivisor *= BranchGenerator.ParseInt(tokens[++i], 700, 737);
							}
							skipNext = false;
							break;
						case 4:
							if (!skipNext)
							{
								scaleMultiplier *= BranchGenerator.ParseInt(tokens[++i], 304, 365);
							}
							skipNext = false;
							break;
						case 5:
							if (!skipNext)
							{
								positionStack.Push(position);
							}
							skipNext = false;
							break;
						case 6:
							// A pop on an empty stack leaves the position unchanged.
							if (positionStack.Count > 0 && !skipNext)
							{
								position = positionStack.Pop();
							}
							skipNext = false;
							break;
						case 7:
						{
							i++;
							int code;
							// A subshape code is hexadecimal when hexCodes is set or the token
							// starts with '0'; otherwise it is decimal.
							if (hexCodes || tokens[i][0] == '0')
							{
								code = PageSetup.ParseInt(tokens[i], NumberStyles.HexNumber, 397, 505);
							}
							else
							{
								code = BranchGenerator.ParseInt(tokens[i], 444, 481);
							}
							if (code != 0)
							{
								// A code missing from glyphs throws here, which ends this token
								// list through the outer catch.
								string shape = glyphs[code].GetContours();
								if (!skipNext)
								{
									ParseGlyph(glyph, shape, position);
								}
							}
							else
							{
								// Extended form: hex code, X and Y offsets (scaled and relative to
								// the pen), then a box width and height. The part is drawn at the
								// origin, its figures are scaled by box size over font size, then
								// moved by the offsets. With width 10 and box width 5, scaleX is
								// 0.5.
								code = PageSetup.ParseInt(tokens[++i], NumberStyles.HexNumber, 17, 101);
								string shape = glyphs[code].GetContours();
								double offsetX = BranchGenerator.ParseInt(tokens[++i], 810, 887) * scaleMultiplier / scaleDivisor + position.X;
								double offsetY = BranchGenerator.ParseInt(tokens[++i], 968, 917) * scaleMultiplier / scaleDivisor + position.Y;
								double boxWidth = BranchGenerator.ParseInt(tokens[++i], 91, 6);
								double boxHeight = BranchGenerator.ParseInt(tokens[++i], 312, 357);
								PathBuilder3 part = new PathBuilder3(0, StringDecoder.DecodeString2(417595552), shape);
								if (!skipNext)
								{
									ParseGlyph(part, shape, new Point3D(0.0, 0.0, 0.0));
									double scaleX = boxWidth / width;
									double scaleY = boxHeight / height;
									foreach (Polygon2 figure in part.GetHeight())
									{
										figure.ScaleSegments(scaleX, scaleY);
										figure.ResizeSegments(offsetX, offsetY);
									}
									glyph.AddFigures(part.GetHeight());
								}
							}
							skipNext = false;
							break;
						}
						case 8:
						{
							// Reads one scaled relative displacement; the pen moves there and
							// draws a line when down.
							double x = BranchGenerator.ParseInt(tokens[++i], 561, 620) * scaleMultiplier / scaleDivisor + position.X;
							double y = BranchGenerator.ParseInt(tokens[++i], 485, 440) * scaleMultiplier / scaleDivisor + position.Y;
							if (!skipNext)
							{
								if (penDown)
								{
									glyph.AddLine(position.X, position.Y, x, y);
								}
								position = new Point3D(x, y, 0.0);
							}
							skipNext = false;
							break;
						}
						case 9:
						{
							double x = BranchGenerator.ParseInt(tokens[++i], 719, 658) * scaleMultiplier / scaleDivisor + position.X;
							double y = BranchGenerator.ParseInt(tokens[++i], 371, 302) * scaleMultiplier / scaleDivisor + position.Y;
							// Keeps reading pairs until one places the target on the current
							// position, such as a (0,0) pair.
							while (x != position.X || y != position.Y)
							{
								if (!skipNext)
								{
									if (penDown)
									{
										glyph.AddLine(position.X, position.Y, x, y);
									}
									position = new Point3D(x, y, 0.0);
								}
								x = BranchGenerator.ParseInt(tokens[++i], 759, 682) * scaleMultiplier / scaleDivisor + position.X;
								y = BranchGenerator.ParseInt(tokens[++i], 529, 588) * scaleMultiplier / scaleDivisor + position.Y;
							}
							skipNext = false;
							break;
						}
						case 10:
						case 11:
						case 12:
						case 13:
						{
							// The next token gives the direction by its affix and, in its last two
							// characters, the start octant and the span in octants. A span of 0
							// means 8, a full circle.
							int radius = BranchGenerator.ParseInt(tokens[++i], 24, 69);
							i++;
							bool isPositive = ShapeFileImporter.MatchesAffix(tokens[i], StringDecoder.ResolveCachedString(1265196699), 119, 77);
							int startOctant = BranchGenerator.ParseInt(tokens[i][tokens[i].Length - 2].ToString(), 299, 374);
							int span = BranchGenerator.ParseInt(tokens[i][tokens[i].Length - 1].ToString(), 727, 650);
							if (span == 0)
							{
								span = 8;
							}
							// The center lies one radius away, opposite the start octant, so the
							// pen sits on the circle. With start octant 4 and span 3 in the
							// positive direction, the center is one radius toward +X, and the end
							// lies at octantAngles[4] + 135 from it.
							Point3D center = SnapToAxes(OffsetInDirection(startOctant, position, radius * scaleMultiplier / scaleDivisor));
							Point3D end = SnapToAxes(Point3DExtensions.OffsetByPolar(center, octantAngles[startOctant] + (isPositive ? 1 : -1) * (span * 45), radius * scaleMultiplier / scaleDivisor));
							if (!skipNext)
							{
								if (penDown)
								{
									glyph.AddCurve(position.X, position.Y, end.X, end.Y, center.X, center.Y, isPositive);
								}
								position = end;
							}
							skipNext = false;
							break;
						}
						case 14:
						case 15:
						case 16:
						case 17:
						{
							int startOffset = BranchGenerator.ParseInt(tokens[++i], 74, 23);
							int endOffset = BranchGenerator.ParseInt(tokens[++i], 850, 783);
							int radiusHigh = BranchGenerator.ParseInt(tokens[++i], 249, 164);
							int radius = BranchGenerator.ParseInt(tokens[++i], 942, 1011);
							i++;
							bool isPositive = ShapeFileImporter.MatchesAffix(tokens[i], StringDecoder.DecryptString2(920046638), 88, 98);
							int startOctant = BranchGenerator.ParseInt(tokens[i][tokens[i].Length - 2].ToString(), 169, 244);
							int span = BranchGenerator.ParseInt(tokens[i][tokens[i].Length - 1].ToString(), 453, 408);
							if (span == 0)
							{
								span = 8;
							}
							radius = (radiusHigh << 15 & 240) + radius;
							// Offsets are in 256ths of an octant. With startOffset 128 and
							// startOctant 1, the start is 22.5 + 45 = 67.5. With endOffset 0 and
							// span 2, the sweep is 90, so the end is placed at ±157.5 from the
							// center.
							double startAngle = startOffset * 45.0 / 256.0 + startOctant * 45.0;
							double sweepAngle = endOffset * 45.0 / 256.0 + span * 45.0;
							Point3D center = SnapToAxes(OffsetInDirection(startOctant, position, radius * scaleMultiplier / scaleDivisor));
							Point3D end = SnapToAxes(Point3DExtensions.OffsetByPolar(center, (isPositive ? 1 : -1) * (startAngle + sweepAngle), radius * scaleMultiplier / scaleDivisor));
							if (!skipNext)
							{
								if (penDown)
								{
									glyph.AddCurve(position.X, position.Y, end.X, end.Y, center.X, center.Y, isPositive);
								}
								position = end;
							}
							skipNext = false;
							break;
						}
						case 18:
						case 19:
						case 20:
						case 21:
						{
							// A bulge byte is divided by 127 to give the bulge ratio, so 127
							// becomes 1.0; a zero bulge draws a straight line instead.
							double dx = BranchGenerator.ParseInt(tokens[++i], 207, 146);
							double dy = BranchGenerator.ParseInt(tokens[++i], 608, 573);
							double bulge = BranchGenerator.ParseInt(tokens[++i], 658, 719);
							if (!skipNext)
							{
								Point3D end = new Point3D(position.X + dx, position.Y + dy, 0.0);
								if (bulge != 0.0)
								{
									if (penDown)
									{
										AddBulgeArc(glyph, position, end, bulge / 127.0);
									}
								}
								else if (penDown)
								{
									glyph.AddLine(position.X, position.Y, position.X + dx, position.Y + dy);
								}
								position = end;
							}
							skipNext = false;
							break;
						}
						case 22:
						case 23:
						case 24:
						case 25:
						{
							double dx = BranchGenerator.ParseInt(tokens[++i], 265, 340);
							double dy = int.Parse(tokens[++i]);
							double bulge = int.Parse(tokens[++i]);
							if (!skipNext)
							{
								// Draws segments while AppPaths.IsSimplified returns false. A
								// (0,0) pair ends the list before any bulge is read for it.
								while (!AppPaths.IsSimplified())
								{
									Point3D end = new Point3D(position.X + dx, position.Y + dy, 0.0);
									if (bulge != 0.0)
									{
										if (penDown)
										{
											AddBulgeArc(glyph, position, end, bulge / 127.0);
										}
									}
									else if (penDown)
									{
										glyph.AddLine(position.X, position.Y, position.X + dx, position.Y + dy);
									}
									position = end;
									dx = int.Parse(tokens[++i]);
									dy = int.Parse(tokens[++i]);
									if (dx == 0.0 && dy == 0.0)
									{
										break;
									}
									bulge = int.Parse(tokens[++i]);
								}
							}
							skipNext = false;
							break;
						}
						case 26:
						case 27:
						case 28:
						case 29:
							// Arms skipNext for the next command only.
							skipNext = true;
							break;
						}
					}
					else if (token.Length > 1)
					{
						try
						{
							// The second-last hex digit is the length and the last is the
							// direction. A parse failure is caught here, so only this token is
							// lost.
							double length = int.Parse(token[token.Length - 2].ToString(), NumberStyles.HexNumber);
							int direction = int.Parse(token[token.Length - 1].ToString(), NumberStyles.HexNumber);
							double unit = directionLengths[direction];
							Point3D target = SnapToAxes(Point3DExtensions.OffsetByPolar(position, directionAngles[direction], unit * length * scaleMultiplier / scaleDivisor));
							if (!skipNext)
							{
								if (penDown)
								{
									glyph.AddLine(position.X, position.Y, target.X, target.Y);
								}
								position = target;
							}
							skipNext = false;
						}
						catch
						{
							FileLogger.Flush();
						}
					}
				}
			}
			catch
			{
				FileLogger.Flush();
			}
			// Adds the final pen position to the origin, so the origin records how far the glyph
			// moves the pen.
			glyph.SetOrigin(new Point3D(glyph.GetOrigin().X + position.X, glyph.GetOrigin().Y + position.Y, 0.0));
			glyph.BeginContour();
			// In the isVisible layout each glyph carries the header's width and height, truncated
			// to integers.
			if (isVisible)
			{
				glyph.SetWidth((int)width);
				glyph.SetHeight((int)height);
			}
		}

		/// <summary>
		/// Builds an arc from a chord and a bulge ratio. The center sits on the chord's
		/// perpendicular bisector, at the distance the Pythagorean step gives between the radius
		/// and half the chord. From (0,0) to (4,0) the chord is 4 and its direction is 0. For a
		/// bulge in (-1,0) or above 1, the center is (2, -offset).
		/// </summary>
		private void AddBulgeArc(PathBuilder3 glyph, Point3D start, Point3D end, double bulge)
		{
			double chord = PathGeometry.SquareRoot((end.X - start.X) * (end.X - start.X) + (end.Y - start.Y) * (end.Y - start.Y), 933, 934);
			double angle = ElementSection.ArcTangent(bulge, 764, 736) * 2.0;
			double radius = ArcSegment.ApplyTrig(chord / (2.0 * ArcSegment.ApplyTrig(angle, 611, 566)), 514, 598);
			double offset = PathGeometry.SquareRoot(radius * radius - chord / 2.0 * (chord / 2.0), 822, 821);
			double direction;
			// A vertical chord would divide by zero in the slope, so its direction is set to plus
			// or minus half π directly.
			if (start.X.Equals(end.X))
			{
				if (end.Y < start.Y)
				{
					direction = -Math.PI / 2.0;
				}
				else
				{
					direction = Math.PI / 2.0;
				}
			}
			else
			{
				direction = ElementSection.ArcTangent((end.Y - start.Y) / (end.X - start.X), 500, 488);
				// The arctangent only covers the right half-plane, so chords pointing left gain π.
				if (end.X < start.X)
				{
					direction += Math.PI;
				}
			}
			double centerX;
			double centerY;
			// A bulge above 1 or in (-1,0) puts the center on the side of direction − π/2; every
			// other value puts it on the opposite side.
			if (bulge > 1.0 || (bulge < 0.0 && bulge > -1.0))
			{
				centerX = (end.X - start.X) / 2.0 + Math.Cos(direction - Math.PI / 2.0) * offset;
				centerY = (end.Y - start.Y) / 2.0 + Math.Sin(direction - Math.PI / 2.0) * offset;
			}
			else
			{
				centerX = (end.X - start.X) / 2.0 - Math.Cos(direction - Math.PI / 2.0) * offset;
				centerY = (end.Y - start.Y) / 2.0 - Math.Sin(direction - Math.PI / 2.0) * offset;
			}
			// The center is computed relative to start and added back here. The direction flag is
			// true for a bulge of zero or less.
			glyph.AddCurve(start.X, start.Y, end.X, end.Y, start.X + centerX, start.Y + centerY, bulge <= 0.0);
		}

		/// <summary>
		/// Zeroes coordinates closer to zero than CurveGeometry.Tolerance, so rounding left by the
		/// polar math does not leave tiny non-zero values. X is tested through ArcSegment.ApplyTrig
		/// and Y through Math.Abs. The argument is a struct copy, so only the returned value
		/// changes.
		/// </summary>
		private Point3D SnapToAxes(Point3D point)
		{
			if (ArcSegment.ApplyTrig(point.X, 760, 684) < CurveGeometry.Tolerance)
			{
				point.X = 0.0;
			}
			if (Math.Abs(point.Y) < CurveGeometry.Tolerance)
			{
				point.Y = 0.0;
			}
			return point;
		}

		/// <summary>
		/// Returns an arc center one distance away from point, opposite the given octant, so point
		/// lies on the circle at that octant. Octant 2 puts the center below point and octant 4
		/// puts it to the right. Values outside 0–7 return the default point (0,0,0).
		/// </summary>
		private Point3D OffsetInDirection(int direction, Point3D point, double distance)
		{
			Point3D result = default(Point3D);
			switch (direction)
			{
			case 0:
				result = new Point3D(point.X - distance, point.Y, 0.0);
				break;
			case 1:
				result = Point3DExtensions.OffsetByPolar(point, 135.0, distance);
				break;
			case 2:
				result = new Point3D(point.X, point.Y - distance, 0.0);
				break;
			case 3:
				result = Point3DExtensions.OffsetByPolar(point, 45.0, distance);
				break;
			case 4:
				result = new Point3D(point.X + distance, point.Y, 0.0);
				break;
			case 5:
				result = Point3DExtensions.OffsetByPolar(point, 315.0, distance);
				break;
			case 6:
				result = new Point3D(point.X, point.Y + distance, 0.0);
				break;
			case 7:
				result = Point3DExtensions.OffsetByPolar(point, 225.0, distance);
				break;
			}
			return result;
		}

		/// <summary>
		/// A missing code yields a new empty placeholder on every call; it is not stored in glyphs.
		/// </summary>
		public PathBuilder3 GetGlyph(int code)
		{
			if (glyphs.ContainsKey(code))
			{
				return glyphs[code];
			}
			return new PathBuilder3(0, StringDecoder.DecodeText(1401822842), StringDecoder.DecodeString2(417595552));
		}

		/// <summary>
		/// deleteAfterLoad is set before the format is known. An unknown format returns a fixed
		/// string, and Load's existence check then decides. A failed conversion deletes the partial
		/// target and logs, yet the target path is still returned, so Load finds no file and
		/// returns false. Exceptions here are raised outside Load's try and leave Load.
		/// </summary>
		private string ConvertToText(string path)
		{
			string target = SlideGroup.Concatenate(StringExtensions2.TakeLeadingPart(path), StringDecoder.DecryptString4(1188681553), StringExtensions2.GetParent(path), StringDecoder.DecodeText(1401823075), 817, 830);
			deleteAfterLoad = true;
			bool converted;
			if (IsFormatA(path))
			{
				converted = ConvertFormatA(path, target);
			}
			else if (IsFormatB(path))
			{
				converted = ConvertFormatB(path, target);
			}
			else if (IsFormatC(path))
			{
				converted = ConvertFormatC(path, target);
			}
			else
			{
				return StringDecoder.DecryptString(428062858);
			}
			if (!converted && File.Exists(target))
			{
				ScriptPanel.DeleteFile(target, 410, 485);
				FileLogger.Write(new object[1]
				{
					StringDecoder.DecodeText(1401823076) + path + StringDecoder.DecryptString3(871139969)
				});
			}
			return target;
		}

		/// <summary>
		/// Reads the first line one character at a time, stopping at CR, LF, NUL or end of file.
		/// Stopping at NUL lets a binary header's signature be compared as text. Two signatures are
		/// accepted.
		/// </summary>
		private bool IsFormatA(string path)
		{
			StreamReader reader = null;
			bool result = false;
			try
			{
				reader = new StreamReader(path);
				string line = StringDecoder.DecodeString2(417595552);
				int ch = reader.Read();
				while (ch >= 0 && ch != '\r' && ch != '\n' && ch != 0)
				{
					line = line + (char)ch;
					ch = reader.Read();
				}
				if (PolylineVisual3D.StringEquals(line, StringDecoder.DecryptString3(871139968), 925, 1015) || line == StringDecoder.DecryptString4(1188681652))
				{
					result = true;
				}
			}
			finally
			{
				reader.Close();
			}
			return result;
		}

		/// <summary>
		/// Same first-line test as IsFormatA, against a single signature.
		/// </summary>
		private bool IsFormatB(string path)
		{
			StreamReader reader = null;
			bool result = false;
			try
			{
				reader = new StreamReader(path);
				string line = StringDecoder.DecryptString3(871140242);
				int ch = reader.Read();
				while (ch >= 0 && ch != '\r' && ch != '\n' && ch != 0)
				{
					line = line + (char)ch;
					ch = reader.Read();
				}
				if (PolylineVisual3D.StringEquals(line, StringDecoder.DecodeString3(1596659428), 732, 694))
				{
					result = true;
				}
			}
			finally
			{
				reader.Close();
			}
			return result;
		}

		/// <summary>
		/// Same first-line test as IsFormatA, against a single signature.
		/// </summary>
		private bool IsFormatC(string path)
		{
			StreamReader reader = null;
			bool result = false;
			try
			{
				reader = new StreamReader(path);
				string line = StringDecoder.DecodeString3(1596659218);
				int ch = reader.Read();
				while (ch >= 0 && ch != '\r' && ch != '\n' && ch != 0)
				{
					line = line + (char)ch;
					ch = reader.Read();
				}
				if (PolylineVisual3D.StringEquals(line, StringDecoder.DecryptString(428063130), 618, 512))
				{
					result = true;
				}
			}
			finally
			{
				reader.Close();
			}
			return result;
		}

		/// <summary>
		/// Converts the first binary layout. It skips the signature, reads an entry table of IDs
		/// and sizes, reads the font name and then each entry's payload. It writes a header
		/// definition from an ID-0 entry and one text definition per remaining entry. The reader,
		/// stream and writer are closed on every exit.
		/// </summary>
		private bool ConvertFormatA(string source, string target)
		{
			List<PackageHeader> entries = new List<PackageHeader>();
			if (SortedCollection.ContainsText(source, StringDecoder.DecryptString2(920046633), 850, 792))
			{
				FileLogger.Flush();
			}
			FileStream stream = InputDialog.OpenFile(source, FileMode.Open, 218, 198);
			BinaryReader reader = new BinaryReader(stream, AppPaths.GetEncoding());
			if (File.Exists(target))
			{
				ScriptPanel.DeleteFile(target, 541, 610);
			}
			StreamWriter writer = new StreamWriter(target, false, AppPaths.GetEncoding());
			try
			{
				// Skips the signature up to and including its terminating zero byte.
				while (ObjectConverter.ReadByte(reader, 362, 260) != 0)
				{
				}
				ObjectConverter.ReadByte(reader, 587, 549);
				DimensionAnnotation.ReadUShort(reader, 129, 170);
				// One byte and one ushort are read and discarded before the count of table
				// entries.
				uint count = DimensionAnnotation.ReadUShort(reader, 753, 730);
				for (int i = 0; i < count; i++)
				{
					PackageHeader entry = new PackageHeader();
					entry.Id = DimensionAnnotation.ReadUShort(reader, 41, 2);
					// An ID above 255 stops conversion with false, and ConvertToText then deletes
					// the partial target.
					if (entry.Id > 255u)
					{
						return false;
					}
					entry.Size = DimensionAnnotation.ReadUShort(reader, 420, 399);
					entries.Add(entry);
				}
				string fontName = StringDecoder.DecodeString4(978986909);
				// Reads the NUL-terminated font name; a name equal to the tested value is replaced
				// with a fixed one.
				char ch = IntWriter.ReadChar(reader, 60, 51);
				while (ch != 0)
				{
					fontName = fontName + ch;
					ch = IntWriter.ReadChar(reader, 57, 54);
				}
				if (PolylineVisual3D.StringEquals(fontName, StringDecoder.DecodeText(1401822842), 483, 393))
				{
					fontName = StringDecoder.DecodeString(1390533463);
				}
				// The first entry's size is forced to 4, so the header payload read below is 4
				// bytes whatever the table says.
				entries[0].Size = 4u;
				for (int i = 0; i < count; i++)
				{
					// Payloads are read back to back in table order, so each size must be right
					// for the next read to line up.
					entries[i].Payload = ModelExporter.ReadBlock(reader, (int)entries[i].Size, 383, 334);
				}
				int first = 0;
				// An ID-0 first entry is the font header: one line with the name, then a line
				// built from its payload bytes 0–2. The glyph loop then starts at entry 1.
				if (entries[0].Id == 0u)
				{
					first = 1;
					PathRenderer.WriteText(writer, ShapeBody.JoinThree(StringDecoder.DecodeString3(1596659429), fontName, StringDecoder.DecryptString2(920046632), 143, 247), 93, 100);
					PathRenderer.WriteText(writer, YPointComparer.ConcatObjects(new object[6]
					{
						PathRenderer.ConvertByteToShort(entries[0].Payload[0], 28, 85).ToString(),
						StringDecoder.DecodeString4(978986870),
						PathRenderer.ConvertByteToShort(entries[0].Payload[1], 540, 597),
						StringDecoder.DecodeText(1401823077),
						PathRenderer.ConvertByteToShort(entries[0].Payload[2], 12, 69),
						StringDecoder.DecodeString3(1596659430)
					}, 852, 843), 886, 847);
				}
				for (int i = first; i < count; i++)
				{
					byte[] data = entries[i].Payload;
					int position = 0;
					// The decimal text of each byte before the first zero is appended to Label.
					// The payload keeps only the bytes after that zero, so [65,66,0,1,2] becomes
					// [1,2].
					while (data[position] != 0)
					{
						entries[i].Label = entries[i].Label + data[position++];
					}
					if (position + 1 < data.Length)
					{
						entries[i].Payload = new byte[data.Length - (position + 1)];
						Array.Copy(data, position + 1, entries[i].Payload, 0, entries[i].Payload.Length);
					}
					// Writes the glyph's header line with its ID and Size − 1, then its body
					// through WriteGlyphBytes.
					writer.Write(string.Concat(new object[4]
					{
						StringDecoder.DecryptString4(1188681655),
						entries[i].Id,
						StringDecoder.DecodeText(1401823077),
						entries[i].Size - 1u
					}));
					writer.WriteLine();
					WriteGlyphBytes(entries[i], writer);
				}
				return true;
			}
			finally
			{
				reader.Close();
				stream.Close();
				writer.Close();
			}
		}

		/// <summary>
		/// Reads the second binary layout: a range count at byte 29, that many pairs of ushorts,
		/// then one entry's ID, size and checksum.
		/// </summary>
		private bool ConvertFormatB(string source, string target)
		{
			FileStream stream = InputDialog.OpenFile(source, FileMode.Open, 706, 734);
			BinaryReader reader = new BinaryReader(stream, AppPaths.GetEncoding());
			if (File.Exists(target))
			{
				ScriptPanel.DeleteFile(target, 593, 558);
			}
			StreamWriter writer = new StreamWriter(target, false, AppPaths.GetEncoding());
			List<uint[]> ranges = new List<uint[]>();
			try
			{
				ShapeEventArgs.SeekStream(stream, 29L, SeekOrigin.Begin, 121, 88);
				uint count = DimensionAnnotation.ReadUShort(reader, 794, 817);
				for (int i = 0; i < count; i++)
				{
					ranges.Add(new uint[2]
					{
						DimensionAnnotation.ReadUShort(reader, 495, 452),
						DimensionAnnotation.ReadUShort(reader, 529, 570)
					});
				}
				PackageHeader entry = new PackageHeader();
				entry.Id = DimensionAnnotation.ReadUShort(reader, 363, 320);
				entry.Size = reader.ReadUInt16();
				entry.Checksum = reader.ReadUInt32();
				return true;
			}
			finally
			{
				reader.Close();
				stream.Close();
				writer.Close();
			}
		}

		/// <summary>
		/// Converts the third binary layout. Setting hexCodes here changes how WriteGlyphBytes
		/// formats vector bytes; Load clears hexCodes again before ParseHeader reads the header
		/// written here. The table count sits at byte 25, and the first entry is the font header.
		/// </summary>
		private bool ConvertFormatC(string source, string target)
		{
			hexCodes = true;
			List<PackageHeader> entries = new List<PackageHeader>();
			FileStream stream = InputDialog.OpenFile(source, FileMode.Open, 795, 775);
			BinaryReader reader = new BinaryReader(stream, AppPaths.GetEncoding());
			if (File.Exists(target))
			{
				ScriptPanel.DeleteFile(target, 769, 894);
			}
			StreamWriter writer = new StreamWriter(target, false, AppPaths.GetEncoding());
			try
			{
				ShapeEventArgs.SeekStream(stream, 25L, SeekOrigin.Begin, 647, 678);
				uint count = DimensionAnnotation.ReadUShort(reader, 672, 651);
				PackageHeader entry = new PackageHeader();
				entries.Add(entry);
				entry.Id = DimensionAnnotation.ReadUShort(reader, 699, 656);
				entry.Size = DimensionAnnotation.ReadUShort(reader, 639, 596);
				string fontName = StringDecoder.DecodeString(1390533207);
				char ch = IntWriter.ReadChar(reader, 102, 105);
				while (ch != 0)
				{
					fontName = fontName + ch;
					ch = IntWriter.ReadChar(reader, 707, 716);
				}
				if (PolylineVisual3D.StringEquals(fontName, StringDecoder.DecryptString4(1188681552), 42, 64))
				{
					fontName = StringDecoder.ResolveCachedString(1265196696);
				}
				// The first entry's size is forced to 6 before its payload is read, and payload
				// bytes 0–4 go into the header line.
				entries[0].Size = 6u;
				entry.Payload = ModelExporter.ReadBlock(reader, (int)entry.Size, 123, 74);
				PathRenderer.WriteText(writer, ShapeBody.JoinThree(StringDecoder.DecodeString(1390533462), fontName, StringDecoder.DecryptString4(1188681654), 786, 874), 124, 69);
				PathRenderer.WriteText(writer, YPointComparer.ConcatObjects(new object[10]
				{
					PathRenderer.ConvertByteToShort(entries[0].Payload[0], 648, 705).ToString(),
					StringDecoder.DecryptString4(1188681648),
					PathRenderer.ConvertByteToShort(entries[0].Payload[1], 205, 132),
					StringDecoder.DecryptString3(871140216),
					PathRenderer.ConvertByteToShort(entries[0].Payload[2], 795, 850),
					StringDecoder.DecodeString4(978986870),
					PathRenderer.ConvertByteToShort(entries[0].Payload[3], 559, 614),
					StringDecoder.DecodeText(1401823077),
					PathRenderer.ConvertByteToShort(entries[0].Payload[4], 146, 219),
					StringDecoder.DecryptString(428063131)
				}, 211, 204), 520, 561);
				// Starts at 1 because the header entry has been written; each later entry carries
				// its own ID and size just before its payload.
				for (int j = 1; j < count; j++)
				{
					entry = new PackageHeader();
					entries.Add(entry);
					entry.Id = DimensionAnnotation.ReadUShort(reader, 266, 289);
					entry.Size = DimensionAnnotation.ReadUShort(reader, 818, 793);
					entry.Payload = ModelExporter.ReadBlock(reader, (int)entry.Size, 358, 343);
					byte[] data = entry.Payload;
					int position = 0;
					while (data[position] != 0)
					{
						entries[j].Label = entries[j].Label + data[position++];
					}
					if (position + 1 < data.Length)
					{
						entries[j].Payload = new byte[data.Length - (position + 1)];
						Array.Copy(data, position + 1, entries[j].Payload, 0, entries[j].Payload.Length);
					}
					// Only flushes the log; conversion continues.
					if (entries[j].Id == 1040u)
					{
						FileLogger.Flush();
					}
					// Composite format with the ID and Size − 1; a label that differs from the
					// tested value is appended to the same line.
					writer.Write(StringDecoder.DecryptString(428063128), entries[j].Id, entries[j].Size - 1u);
					if (entries[j].Label != StringDecoder.DecryptString4(1188681552))
					{
						writer.Write(StringDecoder.DecodeString(1390533202) + entries[j].Label);
					}
					writer.WriteLine();
					WriteGlyphBytes(entries[j], writer);
				}
				return true;
			}
			finally
			{
				reader.Close();
				stream.Close();
				writer.Close();
			}
		}

		/// <summary>
		/// Turns a glyph payload into comma-separated body text. Each opcode consumes its operand
		/// bytes by advancing d, and the shared d++ at the bottom steps past the last byte used.
		/// The loop stops before index Size − 2, and the text is then closed and wrapped onto
		/// lines.
		/// </summary>
		private void WriteGlyphBytes(PackageHeader entry, StreamWriter writer)
		{
			byte[] data = entry.Payload;
			int lineLimit = 79;
			string text = StringDecoder.DecodeText(1401822842);
			int d = 0;
			while (d < entry.Size - 2u)
			{
				switch (data[d])
				{
				// Opcodes without operands are written alone.
				case 0:
				case 1:
				case 2:
				case 5:
				case 6:
				case 14:
					text = ShapeBody.JoinThree(text, PathRenderer.ConvertByteToShort(data[d], 491, 418).ToString(), StringDecoder.DecryptString(428062862), 607, 551);
					break;
				// These opcodes take one operand byte.
				case 3:
				case 4:
					text = HatchPattern.JoinParts(new string[5]
					{
						text,
						PathRenderer.ConvertByteToShort(data[d], 281, 336).ToString(),
						StringDecoder.DecodeString2(417595511),
						PathRenderer.ConvertByteToShort(data[d + 1], 211, 154).ToString(),
						StringDecoder.DecodeString3(1596659436)
					}, 262, 300);
					d++;
					break;
				case 7:
					// A subshape byte followed by 0 is the extended form, 8 bytes in all. Bytes
					// 2–3 form a big-endian code, so 0x01 0x41 gives 321, and four more bytes
					// follow. Otherwise it is just the opcode and a one-byte code.
					if (data[d + 1] == 0)
					{
						text = HatchPattern.JoinParts(new string[15]
						{
							text,
							PathRenderer.ConvertByteToShort(data[d], 99, 42).ToString(),
							StringDecoder.DecodeString2(417595511),
							PathRenderer.ConvertByteToShort(data[d + 1], 321, 264).ToString(),
							StringDecoder.DecodeString3(1596659436),
							SimulatedPortA.ToShortValue(data[d + 2] * 256 + data[d + 3], 379, 259).ToString(),
							StringDecoder.ResolveCachedString(1265196951),
							PathRenderer.ConvertByteToShort(data[d + 4], 865, 808).ToString(),
							StringDecoder.DecodeString4(978986870),
							PathRenderer.ConvertByteToShort(data[d + 5], 396, 453).ToString(),
							StringDecoder.DecodeString3(1596659436),
							PathRenderer.ConvertByteToShort(data[d + 6], 750, 679).ToString(),
							StringDecoder.ResolveCachedString(1265196951),
							PathRenderer.ConvertByteToShort(data[d + 7], 651, 706).ToString(),
							StringDecoder.DecodeString2(417595511)
						}, 251, 209);
						d += 7;
					}
					else
					{
						text = HatchPattern.JoinParts(new string[5]
						{
							text,
							PathRenderer.ConvertByteToShort(data[d], 372, 317).ToString(),
							StringDecoder.DecryptString(428062862),
							PathRenderer.ConvertByteToShort(data[d + 1], 559, 614).ToString(),
							StringDecoder.DecodeText(1401823077)
						}, 830, 788);
						d++;
					}
					break;
				// Two signed displacement bytes.
				case 8:
					text = ShapeBody.JoinThree(text, PathRenderer.ConvertByteToShort(data[d], 663, 734).ToString(), StringDecoder.DecryptString3(871140216), 633, 513);
					text = HatchPattern.JoinParts(new string[6]
					{
						text,
						StringDecoder.DecodeString3(1596659431),
						FormatSignedByte(data[d + 1]),
						StringDecoder.ResolveCachedString(1265196951),
						FormatSignedByte(data[d + 2]),
						StringDecoder.DecodeString2(417595475)
					}, 830, 788);
					d += 2;
					break;
				case 9:
					text = ShapeBody.JoinThree(text, PathRenderer.ConvertByteToShort(data[d], 179, 250).ToString(), StringDecoder.DecryptString3(871140216), 151, 239);
					// Writes signed pairs. After d += 2, data[d-1] and data[d] are the pair just
					// written, so the loop stops after writing a (0,0) pair.
					do
					{
						text = HatchPattern.JoinParts(new string[6]
						{
							text,
							StringDecoder.DecodeString3(1596659431),
							FormatSignedByte(data[d + 1]),
							StringDecoder.ResolveCachedString(1265196951),
							FormatSignedByte(data[d + 2]),
							StringDecoder.DecodeString2(417595475)
						}, 65, 107);
						d += 2;
					}
					while (data[d - 1] != 0 || data[d] != 0);
					break;
				// A radius byte, then an octant byte formatted by FormatOctant.
				case 10:
					text = ShapeBody.JoinThree(text, PathRenderer.ConvertByteToShort(data[d], 349, 276).ToString(), StringDecoder.DecryptString(428062862), 234, 146);
					text = HatchPattern.JoinParts(new string[6]
					{
						text,
						StringDecoder.DecryptString4(1188681641),
						FormatSignedByte(data[d + 1]),
						StringDecoder.DecodeString4(978986870),
						FormatOctant(data[d + 2]),
						StringDecoder.DecodeString3(1596659480)
					}, 348, 374);
					d += 2;
					break;
				// Five operand bytes; the last is the octant byte.
				case 11:
					text = ShapeBody.JoinThree(text, PathRenderer.ConvertByteToShort(data[d], 318, 375).ToString(), StringDecoder.DecryptString(428062862), 866, 794);
					text = HatchPattern.JoinParts(new string[12]
					{
						text,
						StringDecoder.DecodeText(1401823078),
						FormatSignedByte(data[d + 1]),
						StringDecoder.DecryptString2(920047054),
						FormatSignedByte(data[d + 2]),
						StringDecoder.DecryptString(428062862),
						FormatSignedByte(data[d + 3]),
						StringDecoder.DecodeString(1390533202),
						FormatSignedByte(data[d + 4]),
						StringDecoder.DecodeString3(1596659436),
						FormatOctant(data[d + 5]),
						StringDecoder.DecodeString4(978986644)
					}, 528, 570);
					d += 5;
					break;
				// dx, dy and bulge as signed bytes.
				case 12:
					text = ShapeBody.JoinThree(text, PathRenderer.ConvertByteToShort(data[d], 169, 224).ToString(), StringDecoder.DecryptString2(920047054), 410, 482);
					text = HatchPattern.JoinParts(new string[8]
					{
						text,
						StringDecoder.DecodeString2(417595595),
						FormatSignedByte(data[d + 1]),
						StringDecoder.DecryptString4(1188681648),
						FormatSignedByte(data[d + 2]),
						StringDecoder.DecodeString4(978986870),
						FormatSignedByte(data[d + 3]),
						StringDecoder.DecodeString3(1596659480)
					}, 985, 1011);
					d += 3;
					break;
				// Writes signed triples until the next two bytes are both zero, then appends a
				// terminator and steps past that zero pair.
				case 13:
					text = ShapeBody.JoinThree(text, PathRenderer.ConvertByteToShort(data[d], 181, 252).ToString(), StringDecoder.DecryptString(428062862), 92, 36);
					do
					{
						text = HatchPattern.JoinParts(new string[8]
						{
							text,
							StringDecoder.DecryptString4(1188681641),
							FormatSignedByte(data[d + 1]),
							StringDecoder.DecodeString4(978986870),
							FormatSignedByte(data[d + 2]),
							StringDecoder.DecodeString3(1596659436),
							FormatSignedByte(data[d + 3]),
							StringDecoder.ResolveCachedString(1265196697)
						}, 358, 332);
						d += 3;
					}
					while (data[d + 1] != 0 || data[d + 2] != 0);
					text = PageEnumerator.JoinText(text, StringDecoder.DecryptString2(920046635), 914, 922);
					d += 2;
					break;
				default:
					// Any other byte is a length-and-direction vector byte, formatted as
					// hexadecimal when hexCodes is set.
					if (hexCodes)
					{
						text += string.Format(StringDecoder.DecodeText(1401823079), Convert.ToInt16(data[d]));
					}
					else
					{
						text += string.Format(StringDecoder.DecodeString(1390533457), Convert.ToInt16(data[d]));
					}
					break;
				}
				d++;
			}
			// Replaces a trailing character with a closing text, or appends the closing text when
			// the tested suffix is absent.
			if (text.EndsWith(StringDecoder.DecodeString(1390533456)))
			{
				text = StringExtensions2.TrimLastChar(text);
				text += StringDecoder.DecodeString(1390533459);
			}
			else
			{
				text += StringDecoder.DecryptString3(871139975);
			}
			// Text over 80 characters is broken at the last comma within the first 79. Text of 100
			// characters with that comma at index 70 writes 71 characters and a separator, and
			// keeps the remaining 29.
			if (text.Length > lineLimit + 1)
			{
				while (text.Length > lineLimit)
				{
					int split = lineLimit - 1;
					while (split >= 0 && text[split] != ',')
					{
						split--;
					}
					if (split >= 0)
					{
						writer.Write(text.Substring(0, split + 1) + StringDecoder.ResolveCachedString(1265196702));
						text = text.Substring(split + 1);
					}
				}
			}
			writer.Write(text);
		}

		/// <summary>
		/// Reads the byte as two's complement, so 200 becomes -56 and 127 stays 127.
		/// </summary>
		private string FormatSignedByte(byte value)
		{
			if (value > 127)
			{
				int signed = value - 256;
				return signed.ToString();
			}
			return value.ToString();
		}

		/// <summary>
		/// Bit 7 adds '-', and a '0' always follows. Bits 4–6 and bits 0–2 each pick a character
		/// from digits. Thus 0x92 gives '-', '0', digits[1], digits[2], and ParseGlyph reads the
		/// last two characters as start octant and span.
		/// </summary>
		private string FormatOctant(int value)
		{
			string text = StringDecoder.DecodeString(1390533207);
			string digits = StringDecoder.DecryptString(428063129);
			if ((value & 0x80) != 0)
			{
				text += '-';
			}
			text += '0';
			text += digits[((ushort)value & 0x70) >> 4];
			return text + digits[(ushort)value & 7];
		}

		/// <summary>
		/// Runs StringDecoder.Initialize before any static use of this type, including the command
		/// table.
		/// </summary>
		static VectorFontLoader()
		{
			StringDecoder.Initialize();
		}

		/// <summary>
		/// Returns the reader's current NodeType; both int arguments are ignored.
		/// </summary>
		internal static System.Xml.XmlNodeType ReadNodeType(System.Xml.XmlReader reader, int key1, int key2)
		{
			return reader.NodeType;
		}

		/// <summary>
		/// The material is passed by reference, so the diffuse color reaches the caller's struct;
		/// both int arguments are ignored.
		/// </summary>
		internal static void SetDiffuseColor(ref SlimDX.Direct3D9.Material material, SlimDX.Color4 color, int key1, int key2)
		{
			material.Diffuse = color;
		}

		/// <summary>
		/// Adds another MouseEnter subscription on each call; both int arguments are ignored.
		/// </summary>
		internal static void BindMouseEnter(System.Windows.UIElement element, System.Windows.Input.MouseEventHandler handler, int key1, int key2)
		{
			element.MouseEnter += handler;
		}

		/// <summary>
		/// Returns the next byte, or -1 at end of stream; both int arguments are ignored.
		/// </summary>
		internal static int ReadByteValue(Stream stream, int key1, int key2)
		{
			return stream.ReadByte();
		}
	}
}
