/*
 * Holds a document's kind, a string-keyed table of mixed-type values and a list of SettingsStore
 * records, and fills them from a text stream of alternating code and value lines. Each Parse
 * method reads a first pair through ReadPair. It then loops, storing recognised codes into the
 * table or into new SettingsStore entries and dropping every other code. It returns the text of
 * the pair that stopped it, so the caller can see what comes next in the stream. ReadPair alone
 * writes the shared CurrentCode and CurrentValue, so parse calls on one instance must run one
 * after another. SetKind writes kind-specific defaults, and Clone builds a fresh instance and
 * copies kind, values and sections into it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Media3D;
using SlimDX.Direct3D9;

namespace Geometry
{
	public partial class Document2
	{
		/// <summary>
		/// Code of the pair most recently read by ReadPair, which passes 0 as the fallback to
		/// ParseIntOrDefault. Most parse loops stop on code 0, so a code line that yields the
		/// fallback ends them.
		/// </summary>
		protected int CurrentCode;

		/// <summary>
		/// Text of the line after the code, taken unchanged from StreamReader.ReadLine, so it is
		/// null once the stream is exhausted. Each parse method returns this field as its result.
		/// </summary>
		protected string CurrentValue;

		/// <summary>
		/// Changed only through SetKind in this class, so every change of kind also runs
		/// ApplyKindDefaults.
		/// </summary>
		private string kind;

		/// <summary>
		/// Entries hold strings, doubles, ints and one uint, depending on which code or default
		/// wrote them, so readers must cast to the type actually stored. Later writes to a key
		/// replace earlier ones across all parse calls.
		/// </summary>
		private Dictionary<string, object> values;

		/// <summary>
		/// ParseSectionList and ParseFrameList only append to this list and never clear it, so
		/// parsing twice on one instance accumulates records.
		/// </summary>
		private List<SettingsStore> sections;

		public string GetKind()
		{
			return kind;
		}

		/// <summary>
		/// ApplyKindDefaults runs after the field is set and overwrites any existing entries with
		/// its keys. Calling this after parsing can therefore replace parsed values with defaults.
		/// </summary>
		public void SetKind(string value)
		{
			kind = value;
			ApplyKindDefaults();
		}

		/// <summary>
		/// Returns the live dictionary, not a copy, so callers that modify it change this document
		/// directly.
		/// </summary>
		public Dictionary<string, object> GetValues()
		{
			return values;
		}

		/// <summary>
		/// Returns the live list; records added or removed by callers become part of this document
		/// and are what Clone copies.
		/// </summary>
		public List<SettingsStore> GetSections()
		{
			return sections;
		}

		/// <summary>
		/// Leaves kind null, so no kind defaults are present until SetKind is called.
		/// </summary>
		public Document2()
		{
			values = new Dictionary<string, object>();
			values[StringDecoder.Decode(1825513872)] = StringDecoder.DecodeString5(1122166679);
			// Code 5 in ParseRangeFields and ParseStyleFields writes this same key, replacing this
			// seeded value.
			GetValues()[StringDecoder.DecodeString3(1419167655)] = StringDecoder.ResolveString(1296867048);
			sections = new List<SettingsStore>();
			// The document half (Document2.Members.cs): an empty sheet collection and selection.
			sheets = new RecordCollection();
			// The collection gets this document as its Store, and the add and remove handlers are
			// attached only afterwards, so nothing fires while the collection is still empty
			// during construction.
			sheets.Store = this;
			sheets.SubscribeAdded(new RecordCollection.ItemEventHandler(this.OnSheetAdded));
			sheets.SubscribeRemoved(new RecordCollection.ItemEventHandler(this.OnSheetRemoved));
			notifyEnabled = true;
			selection = new List<Shape3D>();
		}

		/// <summary>
		/// The copy gets a fresh sheet collection, selection and seeded entries from the
		/// constructor. Only kind, values and sections are taken from this instance.
		/// </summary>
		public Document2 Clone()
		{
			Document2 copy = new Document2();
			// SetKind runs before the copy loop, so for any key present both in the kind defaults
			// and in this document, the copied value from this document wins.
			copy.SetKind(kind);
			foreach (string key in values.Keys)
			{
				// Each entry is assigned as-is, so a mutable object stored as a value ends up
				// shared by both documents. Strings and boxed numbers behave as independent
				// values.
				copy.GetValues()[key] = values[key];
			}
			if (sections.Count > 0)
			{
				foreach (SettingsStore section in sections)
				{
					// Each record is copied with SettingsStore.Clone, so the two documents do not
					// share the same record instances.
					copy.sections.Add(section.Clone());
				}
			}
			return copy;
		}

		/// <summary>
		/// The four checks are independent ifs, not else-ifs. Each writes only its own keys and
		/// none removes a key, so entries written for a previous kind remain after the kind
		/// changes.
		/// </summary>
		private void ApplyKindDefaults()
		{
			if (MeshBuilder.StringEquals(kind, StringDecoder.DecodeString5(1122166136), 82, 121) || MeshBuilder.StringEquals(kind, StringDecoder.DecodeString2(673209702), 671, 692))
			{
				// Stored as uint, unlike the int zeros below, so a reader must unbox this entry as
				// uint.
				values[StringDecoder.DecodeString3(1419167654)] = 0u;
				values[StringDecoder.DecodeString2(673209697)] = 1.0;
				values[StringDecoder.DecodeString2(673209696)] = 0.0;
				values[StringDecoder.DecodeString2(673209699)] = 0;
				values[StringDecoder.DecodeString5(1122166137)] = 0;
			}
			if (MeshBuilder.StringEquals(kind, StringDecoder.ResolveString3(1195819958), 651, 672))
			{
				values[StringDecoder.DecodeString5(1122166138)] = 1.0;
				values[StringDecoder.DecodeString5(1122166139)] = 0.0;
			}
			if (MeshBuilder.StringEquals(kind, StringDecoder.DecodeString5(1122166084), 764, 727))
			{
				values[StringDecoder.DecodeString2(673209698)] = 1.0;
				values[StringDecoder.DecodeString2(673209693)] = 1.0;
				values[StringDecoder.DecodeString2(673209692)] = 1.0;
				values[StringDecoder.DecodeString2(673209696)] = 0.0;
			}
			if (MeshBuilder.StringEquals(kind, StringDecoder.DecodeString2(673209695), 744, 707))
			{
				values[StringDecoder.DecodeString3(1419167649)] = 0.0;
				// Stores a full turn, 2π ≈ 6.2832 radians, next to the 0.0 written just above.
				// Code 42 in ParseLayoutFields writes this same key, so the result depends on
				// whether SetKind or the parse ran last.
				values[StringDecoder.DecodeString3(1419167260)] = Math.PI * 2.0;
			}
		}

		/// <summary>
		/// Consumes exactly two lines, code first and value second. Every parse loop advances only
		/// through this method, so one loop iteration always covers one code and value pair.
		/// </summary>
		private void ReadPair(StreamReader reader)
		{
			CurrentCode = Normalizer.ParseIntOrDefault(EditorOptions.ReadTextLine(reader, 399, 477), 0);
			CurrentValue = reader.ReadLine();
		}

		/// <summary>
		/// Stores recognised codes and silently skips all others until a pair with code 0 arrives.
		/// That pair is not stored; its text is returned. For example, the lines "10", "1.5", "0",
		/// "NEXT" store 1.5 under the code 10 key and return "NEXT".
		/// </summary>
		public string ParseTitleFields(StreamReader reader)
		{
			ReadPair(reader);
			while (CurrentCode != 0)
			{
				switch (CurrentCode)
				{
				case 5:
					values[StringDecoder.DecryptString(65597178)] = CurrentValue;
					break;
				case 6:
					values[StringDecoder.DecodeString2(673209523)] = CurrentValue;
					break;
				case 8:
					values[StringDecoder.DecodeString4(877434125)] = CurrentValue;
					break;
				case 10:
					values[StringDecoder.ResolveString2(2082974173)] = Converter.ParseDouble(CurrentValue, 634, 615);
					break;
				case 11:
					values[StringDecoder.DecryptString(65597179)] = Converter.ParseDouble(CurrentValue, 95, 66);
					break;
				case 20:
					values[StringDecoder.DecodeString3(1419167648)] = Converter.ParseDouble(CurrentValue, 129, 156);
					break;
				case 21:
					values[StringDecoder.ResolveString(1296867086)] = Converter.ParseDouble(CurrentValue, 177, 172);
					break;
				case 30:
					values[StringDecoder.DecodeString(1266591504)] = Converter.ParseDouble(CurrentValue, 945, 940);
					break;
				case 31:
					// double.Parse follows the current culture and throws FormatException on text
					// it cannot read, which aborts the whole parse with an exception.
					values[StringDecoder.Decode(1825513902)] = double.Parse(CurrentValue);
					break;
				case 39:
					values[StringDecoder.Decode(1825513903)] = Converter.ParseDouble(CurrentValue, 446, 419);
					break;
				case 48:
					values[StringDecoder.ResolveString3(1195819961)] = Converter.ParseDouble(CurrentValue, 381, 352);
					break;
				case 62:
					// Stored as an int, unlike the double codes above.
					values[StringDecoder.ResolveString(1296867087)] = AssimpModel.ParseIntValue(CurrentValue, 358, 345);
					break;
				}
				ReadPair(reader);
			}
			return CurrentValue;
		}

		/// <summary>
		/// Follows the same pair loop as ParseTitleFields but recognises fewer codes and writes
		/// different keys for codes 5, 6 and 8. It stops at code 0 and returns that pair's text.
		/// </summary>
		public string ParseRangeFields(StreamReader reader)
		{
			ReadPair(reader);
			while (CurrentCode != 0)
			{
				switch (CurrentCode)
				{
				case 5:
					values[StringDecoder.DecodeString3(1419167655)] = CurrentValue;
					break;
				case 6:
					values[StringDecoder.DecryptString(65597176)] = CurrentValue;
					break;
				case 8:
					values[StringDecoder.DecodeString(1266591519)] = CurrentValue;
					break;
				case 10:
					values[StringDecoder.Decode(1825513901)] = Converter.ParseDouble(CurrentValue, 847, 850);
					break;
				case 20:
					values[StringDecoder.ResolveString2(2082974172)] = Converter.ParseDouble(CurrentValue, 272, 269);
					break;
				case 30:
					// Uses the same key as code 30 in ParseTitleFields, so either method can
					// overwrite the other's value on a shared instance.
					values[StringDecoder.DecodeString(1266591504)] = double.Parse(CurrentValue);
					break;
				case 39:
					values[StringDecoder.DecodeString4(877434124)] = Converter.ParseDouble(CurrentValue, 639, 610);
					break;
				case 48:
					values[StringDecoder.ResolveString(1296867085)] = Converter.ParseDouble(CurrentValue, 381, 352);
					break;
				case 62:
					values[StringDecoder.DecodeString5(1122166130)] = AssimpModel.ParseIntValue(CurrentValue, 370, 333);
					break;
				}
				ReadPair(reader);
			}
			return CurrentValue;
		}

		/// <summary>
		/// Writes the same keys as ParseRangeFields for codes 5, 6, 8, 39, 48 and 62, but its own
		/// keys for 10, 20 and 30, and it also reads code 40.
		/// </summary>
		public string ParseStyleFields(StreamReader reader)
		{
			ReadPair(reader);
			while (CurrentCode != 0)
			{
				switch (CurrentCode)
				{
				case 5:
					values[StringDecoder.DecodeString3(1419167655)] = CurrentValue;
					break;
				case 6:
					values[StringDecoder.DecryptString(65597176)] = CurrentValue;
					break;
				case 8:
					values[StringDecoder.DecodeString(1266591519)] = CurrentValue;
					break;
				case 10:
					values[StringDecoder.DecodeString2(673209694)] = Converter.ParseDouble(CurrentValue, 139, 150);
					break;
				case 20:
					values[StringDecoder.ResolveString3(1195819960)] = Converter.ParseDouble(CurrentValue, 497, 492);
					break;
				case 30:
					values[StringDecoder.DecodeString3(1419167651)] = Converter.ParseDouble(CurrentValue, 822, 811);
					break;
				case 39:
					values[StringDecoder.DecodeString4(877434124)] = Converter.ParseDouble(CurrentValue, 638, 611);
					break;
				case 40:
					values[StringDecoder.DecodeString5(1122166085)] = double.Parse(CurrentValue);
					break;
				case 48:
					values[StringDecoder.ResolveString(1296867085)] = Converter.ParseDouble(CurrentValue, 161, 188);
					break;
				case 62:
					values[StringDecoder.DecodeString5(1122166130)] = AssimpModel.ParseIntValue(CurrentValue, 473, 486);
					break;
				}
				ReadPair(reader);
			}
			return CurrentValue;
		}

		/// <summary>
		/// Follows the same stop-on-code-0 loop. Its codes 5, 6 and 8 share keys with
		/// ParseTitleFields, ParseSizeFields and ParseFrameList, so whichever method runs last
		/// holds those entries.
		/// </summary>
		public string ParseLayoutFields(StreamReader reader)
		{
			ReadPair(reader);
			while (CurrentCode != 0)
			{
				switch (CurrentCode)
				{
				case 5:
					values[StringDecoder.DecryptString(65597178)] = CurrentValue;
					break;
				case 6:
					values[StringDecoder.DecodeString2(673209523)] = CurrentValue;
					break;
				case 8:
					values[StringDecoder.DecodeString4(877434125)] = CurrentValue;
					break;
				case 10:
					values[StringDecoder.ResolveString2(2082974163)] = Converter.ParseDouble(CurrentValue, 30, 3);
					break;
				case 11:
					values[StringDecoder.DecodeString5(1122166086)] = Converter.ParseDouble(CurrentValue, 859, 838);
					break;
				case 20:
					values[StringDecoder.DecodeString3(1419167650)] = Converter.ParseDouble(CurrentValue, 678, 699);
					break;
				case 21:
					values[StringDecoder.DecryptString(65597177)] = Converter.ParseDouble(CurrentValue, 982, 971);
					break;
				case 30:
					values[StringDecoder.DecodeString(1266591518)] = Converter.ParseDouble(CurrentValue, 36, 57);
					break;
				case 31:
					values[StringDecoder.DecodeString4(877434115)] = Converter.ParseDouble(CurrentValue, 291, 318);
					break;
				case 39:
					values[StringDecoder.Decode(1825513903)] = Converter.ParseDouble(CurrentValue, 124, 97);
					break;
				case 40:
					values[StringDecoder.DecodeString2(673209689)] = Converter.ParseDouble(CurrentValue, 733, 704);
					break;
				case 41:
					values[StringDecoder.ResolveString3(1195819963)] = double.Parse(CurrentValue);
					break;
				case 42:
					// This key is the one ApplyKindDefaults sets to 2π, so a parsed code 42
					// replaces that default unless SetKind is called afterwards.
					values[StringDecoder.DecodeString3(1419167260)] = double.Parse(CurrentValue);
					break;
				case 48:
					values[StringDecoder.ResolveString3(1195819961)] = Converter.ParseDouble(CurrentValue, 987, 966);
					break;
				case 62:
					values[StringDecoder.ResolveString(1296867087)] = AssimpModel.ParseIntValue(CurrentValue, 910, 945);
					break;
				}
				ReadPair(reader);
			}
			return CurrentValue;
		}

		/// <summary>
		/// Writes a default for one key before the loop. A later code 7 pair writes the same key,
		/// so the default survives only when no code 7 arrives.
		/// </summary>
		public string ParseMarginFields(StreamReader reader)
		{
			ReadPair(reader);
			// Written after the first ReadPair but before that pair is handled, so even a code 7
			// in the very first pair overrides it.
			values[StringDecoder.DecodeString(1266591517)] = StringDecoder.DecodeString2(673209688);
			while (CurrentCode != 0)
			{
				switch (CurrentCode)
				{
				case 1:
					values[StringDecoder.Decode(1825513899)] = CurrentValue;
					break;
				case 5:
					values[StringDecoder.ResolveString(1296867154)] = CurrentValue;
					break;
				case 6:
					values[StringDecoder.ResolveString3(1195819962)] = CurrentValue;
					break;
				case 7:
					values[StringDecoder.DecodeString(1266591517)] = CurrentValue;
					break;
				case 8:
					values[StringDecoder.DecodeString2(673209691)] = CurrentValue;
					break;
				case 10:
					values[StringDecoder.DecodeString5(1122166087)] = Converter.ParseDouble(CurrentValue, 588, 593);
					break;
				case 11:
					values[StringDecoder.Decode(1825513900)] = Converter.ParseDouble(CurrentValue, 308, 297);
					break;
				case 20:
					values[StringDecoder.DecryptString(65597126)] = Converter.ParseDouble(CurrentValue, 602, 583);
					break;
				case 21:
					values[StringDecoder.ResolveString3(1195819965)] = Converter.ParseDouble(CurrentValue, 88, 69);
					break;
				case 30:
					values[StringDecoder.DecodeString4(877434114)] = Converter.ParseDouble(CurrentValue, 477, 448);
					break;
				case 31:
					values[StringDecoder.ResolveString2(2082974161)] = Converter.ParseDouble(CurrentValue, 651, 662);
					break;
				case 39:
					values[StringDecoder.ResolveString2(2082974162)] = Converter.ParseDouble(CurrentValue, 844, 849);
					break;
				case 40:
					values[StringDecoder.DecodeString(1266591516)] = Converter.ParseDouble(CurrentValue, 671, 642);
					break;
				case 41:
					values[StringDecoder.DecryptString(65597127)] = double.Parse(CurrentValue);
					break;
				case 48:
					values[StringDecoder.DecodeString3(1419167677)] = Converter.ParseDouble(CurrentValue, 335, 338);
					break;
				case 50:
					values[StringDecoder.ResolveString(1296867091)] = double.Parse(CurrentValue);
					break;
				case 62:
					values[StringDecoder.Decode(1825513711)] = AssimpModel.ParseIntValue(CurrentValue, 452, 507);
					break;
				case 72:
					values[StringDecoder.ResolveString(1296867084)] = AssimpModel.ParseIntValue(CurrentValue, 1, 62);
					break;
				case 73:
					values[StringDecoder.DecodeString2(673209690)] = AssimpModel.ParseIntValue(CurrentValue, 998, 985);
					break;
				}
				ReadPair(reader);
			}
			return CurrentValue;
		}

		/// <summary>
		/// Writes one default before the loop. Codes 1 and 3 build a string from an entry already
		/// in the table.
		/// </summary>
		public string ParseColorFields(StreamReader reader)
		{
			ReadPair(reader);
			values[StringDecoder.DecodeString4(877434113)] = StringDecoder.ResolveString2(2082973737);
			while (CurrentCode != 0)
			{
				switch (CurrentCode)
				{
				case 1:
				case 3:
					// Requires the entry read here to exist and hold a string. A missing key
					// throws KeyNotFoundException and a non-string value throws
					// InvalidCastException. For example, if that entry holds "AB" and the pair
					// text is "CD", "ABCD" is stored.
					values[StringDecoder.ResolveString3(1195819853)] = (string)values[StringDecoder.DecodeString(1266591689)] + CurrentValue;
					break;
				case 6:
					values[StringDecoder.ResolveString3(1195819962)] = CurrentValue;
					break;
				case 7:
					values[StringDecoder.DecodeString(1266591517)] = CurrentValue;
					break;
				case 8:
					values[StringDecoder.DecodeString2(673209691)] = CurrentValue;
					break;
				case 10:
					values[StringDecoder.DecodeString5(1122166080)] = Converter.ParseDouble(CurrentValue, 580, 601);
					break;
				case 11:
					values[StringDecoder.ResolveString3(1195819964)] = Converter.ParseDouble(CurrentValue, 532, 521);
					break;
				case 20:
					values[StringDecoder.DecryptString(65597124)] = Converter.ParseDouble(CurrentValue, 518, 539);
					break;
				case 21:
					values[StringDecoder.ResolveString2(2082974160)] = Converter.ParseDouble(CurrentValue, 153, 132);
					break;
				case 30:
					values[StringDecoder.DecodeString4(877434112)] = Converter.ParseDouble(CurrentValue, 99, 126);
					break;
				case 31:
					values[StringDecoder.DecodeString3(1419167676)] = Converter.ParseDouble(CurrentValue, 966, 987);
					break;
				case 39:
					values[StringDecoder.ResolveString2(2082974162)] = Converter.ParseDouble(CurrentValue, 995, 1022);
					break;
				case 40:
					values[StringDecoder.DecodeString(1266591516)] = Converter.ParseDouble(CurrentValue, 858, 839);
					break;
				case 41:
					values[StringDecoder.DecodeString5(1122166081)] = Converter.ParseDouble(CurrentValue, 275, 270);
					break;
				case 44:
					values[StringDecoder.DecodeString4(877434119)] = double.Parse(CurrentValue);
					break;
				case 48:
					values[StringDecoder.DecodeString3(1419167677)] = Converter.ParseDouble(CurrentValue, 226, 255);
					break;
				case 50:
					// Same key as the 0.0 defaults in ApplyKindDefaults, so a parsed code 50
					// replaces that default for the kinds that set it.
					values[StringDecoder.DecodeString2(673209696)] = double.Parse(CurrentValue);
					break;
				case 62:
					values[StringDecoder.Decode(1825513711)] = AssimpModel.ParseIntValue(CurrentValue, 116, 75);
					break;
				case 71:
					values[StringDecoder.ResolveString(1296867090)] = AssimpModel.ParseIntValue(CurrentValue, 920, 935);
					break;
				case 72:
					values[StringDecoder.DecodeString2(673209685)] = AssimpModel.ParseIntValue(CurrentValue, 631, 584);
					break;
				case 73:
					values[StringDecoder.Decode(1825513898)] = AssimpModel.ParseIntValue(CurrentValue, 945, 910);
					break;
				}
				ReadPair(reader);
			}
			return CurrentValue;
		}

		/// <summary>
		/// Follows the same pair loop. Codes 5, 6, 8, 20, 30, 39, 48 and 62 write the same keys as
		/// ParseLayoutFields, while 40, 50 and 51 have keys of their own here.
		/// </summary>
		public string ParseSizeFields(StreamReader reader)
		{
			ReadPair(reader);
			while (CurrentCode != 0)
			{
				switch (CurrentCode)
				{
				case 5:
					values[StringDecoder.DecryptString(65597178)] = CurrentValue;
					break;
				case 6:
					values[StringDecoder.DecodeString2(673209523)] = CurrentValue;
					break;
				case 8:
					values[StringDecoder.DecodeString4(877434125)] = CurrentValue;
					break;
				case 10:
					values[StringDecoder.ResolveString2(2082974163)] = Converter.ParseDouble(CurrentValue, 598, 587);
					break;
				case 20:
					values[StringDecoder.DecodeString3(1419167650)] = Converter.ParseDouble(CurrentValue, 294, 315);
					break;
				case 30:
					values[StringDecoder.DecodeString(1266591518)] = Converter.ParseDouble(CurrentValue, 986, 967);
					break;
				case 39:
					values[StringDecoder.Decode(1825513903)] = Converter.ParseDouble(CurrentValue, 416, 445);
					break;
				case 40:
					values[StringDecoder.DecryptString(65597125)] = Converter.ParseDouble(CurrentValue, 828, 801);
					break;
				case 48:
					values[StringDecoder.ResolveString3(1195819961)] = Converter.ParseDouble(CurrentValue, 727, 714);
					break;
				case 50:
					values[StringDecoder.ResolveString(1296867089)] = Converter.ParseDouble(CurrentValue, 468, 457);
					break;
				case 51:
					values[StringDecoder.Decode(1825513897)] = double.Parse(CurrentValue);
					break;
				case 62:
					values[StringDecoder.ResolveString(1296867087)] = AssimpModel.ParseIntValue(CurrentValue, 395, 436);
					break;
				}
				ReadPair(reader);
			}
			return CurrentValue;
		}

		/// <summary>
		/// Reads three runs of codes, 10 to 13, 20 to 23 and 30 to 33, each to its own key, plus
		/// the shared codes 5, 6, 8, 39, 48 and 62.
		/// </summary>
		public string ParseFontFields(StreamReader reader)
		{
			ReadPair(reader);
			while (CurrentCode != 0)
			{
				switch (CurrentCode)
				{
				case 5:
					values[StringDecoder.ResolveString(1296867154)] = CurrentValue;
					break;
				case 6:
					values[StringDecoder.ResolveString3(1195819962)] = CurrentValue;
					break;
				case 8:
					values[StringDecoder.DecodeString2(673209691)] = CurrentValue;
					break;
				case 10:
					values[StringDecoder.DecodeString(1266591515)] = Converter.ParseDouble(CurrentValue, 259, 286);
					break;
				case 11:
					values[StringDecoder.DecodeString4(877434118)] = Converter.ParseDouble(CurrentValue, 636, 609);
					break;
				case 12:
					values[StringDecoder.Decode(1825513896)] = Converter.ParseDouble(CurrentValue, 409, 388);
					break;
				case 13:
					values[StringDecoder.DecodeString(1266591514)] = double.Parse(CurrentValue);
					break;
				case 20:
					values[StringDecoder.DecodeString5(1122166082)] = Converter.ParseDouble(CurrentValue, 693, 680);
					break;
				case 21:
					values[StringDecoder.ResolveString(1296867088)] = Converter.ParseDouble(CurrentValue, 187, 166);
					break;
				case 22:
					values[StringDecoder.ResolveString3(1195819967)] = Converter.ParseDouble(CurrentValue, 170, 183);
					break;
				case 23:
					values[StringDecoder.DecryptString(65597123)] = double.Parse(CurrentValue);
					break;
				case 30:
					values[StringDecoder.DecryptString(65597122)] = Converter.ParseDouble(CurrentValue, 1019, 998);
					break;
				case 31:
					values[StringDecoder.DecodeString2(673209684)] = Converter.ParseDouble(CurrentValue, 854, 843);
					break;
				case 32:
					values[StringDecoder.ResolveString2(2082974167)] = Converter.ParseDouble(CurrentValue, 239, 242);
					break;
				case 33:
					values[StringDecoder.ResolveString(1296867095)] = double.Parse(CurrentValue);
					break;
				case 39:
					values[StringDecoder.ResolveString2(2082974162)] = Converter.ParseDouble(CurrentValue, 819, 814);
					break;
				case 48:
					values[StringDecoder.DecodeString3(1419167677)] = Converter.ParseDouble(CurrentValue, 45, 48);
					break;
				case 62:
					values[StringDecoder.Decode(1825513711)] = AssimpModel.ParseIntValue(CurrentValue, 942, 913);
					break;
				}
				ReadPair(reader);
			}
			return CurrentValue;
		}

		/// <summary>
		/// Seeds seven numeric defaults after the first pair is read and before it is handled. Some
		/// of these keys are also written by ParseFontFields and ParseMarginFields, so running this
		/// method resets them.
		/// </summary>
		public string ParseShadowFields(StreamReader reader)
		{
			ReadPair(reader);
			values[StringDecoder.DecryptString(65597120)] = 0.0;
			values[StringDecoder.DecryptString(65597126)] = 0.0;
			values[StringDecoder.DecryptString(65597122)] = 0.0;
			values[StringDecoder.DecryptString(65597121)] = 1.0;
			values[StringDecoder.DecryptString(65597134)] = 1.0;
			// Code 43 in the loop writes this same key, replacing the 1.0 default when present.
			values[StringDecoder.DecryptString(65597135)] = 1.0;
			values[StringDecoder.DecryptString(65597132)] = 0.0;
			while (CurrentCode != 0)
			{
				switch (CurrentCode)
				{
				case 2:
					values[StringDecoder.DecodeString(1266591513)] = CurrentValue;
					break;
				case 5:
					values[StringDecoder.ResolveString2(2082974166)] = CurrentValue;
					break;
				case 6:
					values[StringDecoder.DecryptString(65597176)] = CurrentValue;
					break;
				case 8:
					values[StringDecoder.DecodeString3(1419167657)] = CurrentValue;
					break;
				case 10:
					values[StringDecoder.DecodeString2(673209687)] = Converter.ParseDouble(CurrentValue, 98, 127);
					break;
				case 20:
					values[StringDecoder.Decode(1825513895)] = Converter.ParseDouble(CurrentValue, 541, 512);
					break;
				case 30:
					values[StringDecoder.ResolveString3(1195819966)] = Converter.ParseDouble(CurrentValue, 759, 746);
					break;
				case 39:
					values[StringDecoder.DecodeString4(877434124)] = Converter.ParseDouble(CurrentValue, 1016, 997);
					break;
				case 41:
					values[StringDecoder.ResolveString2(2082974165)] = Converter.ParseDouble(CurrentValue, 62, 35);
					break;
				case 42:
					values[StringDecoder.DecodeString(1266591512)] = Converter.ParseDouble(CurrentValue, 683, 694);
					break;
				case 43:
					values[StringDecoder.DecryptString(65597135)] = double.Parse(CurrentValue);
					break;
				case 48:
					values[StringDecoder.ResolveString(1296867085)] = Converter.ParseDouble(CurrentValue, 828, 801);
					break;
				case 50:
					values[StringDecoder.ResolveString(1296867091)] = double.Parse(CurrentValue);
					break;
				case 62:
					values[StringDecoder.DecodeString5(1122166130)] = AssimpModel.ParseIntValue(CurrentValue, 7, 56);
					break;
				}
				ReadPair(reader);
			}
			return CurrentValue;
		}

		/// <summary>
		/// Works in two phases. First, header pairs are read until code 0. Then each following code
		/// 0 pair whose text matches one fixed marker starts a new SettingsStore record that
		/// collects pairs up to the next code 0. The method returns the text of the first code 0
		/// pair that is not the marker.
		/// </summary>
		public string ParseSectionList(StreamReader reader)
		{
			values[StringDecoder.ResolveString(1296867094)] = 0;
			ReadPair(reader);
			while (CurrentCode != 0)
			{
				switch (CurrentCode)
				{
				case 5:
					values[StringDecoder.DecodeString5(1122166129)] = CurrentValue;
					break;
				case 6:
					values[StringDecoder.DecodeString2(673209523)] = CurrentValue;
					break;
				case 8:
					values[StringDecoder.DecryptString(65597168)] = CurrentValue;
					break;
				case 39:
					values[StringDecoder.ResolveString3(1195819073)] = Converter.ParseDouble(CurrentValue, 944, 941);
					break;
				case 48:
					values[StringDecoder.DecodeString3(1419167677)] = Converter.ParseDouble(CurrentValue, 690, 687);
					break;
				case 62:
					values[StringDecoder.DecodeString4(877433921)] = AssimpModel.ParseIntValue(CurrentValue, 812, 787);
					break;
				case 70:
					values[StringDecoder.DecodeString5(1122166083)] = AssimpModel.ParseIntValue(CurrentValue, 393, 438);
					break;
				}
				ReadPair(reader);
			}
			// Starts at -1 and is stored as count + 1, so it counts code 10 pairs across all
			// records. Two records with one code 10 each give -1 → 0 → 1, stored as 2. No records
			// gives 0.
			int count = -1;
			while (CurrentCode == 0 && CurrentValue == StringDecoder.DecodeString5(1122166093))
			{
				// Consumes the marker pair, so the inner loop begins at the record's first own
				// pair.
				ReadPair(reader);
				SettingsStore section = new SettingsStore();
				// Before any of its own pairs are read, each record gets one entry. Which entry it
				// gets depends on whether the header stored a code 5, which writes the key tested
				// here.
				if (values.ContainsKey(StringDecoder.DecodeString5(1122166129)))
				{
					section.Values()[StringDecoder.DecodeString2(673209704)] = values[StringDecoder.ResolveString2(2082974166)];
				}
				else
				{
					section.Values()[StringDecoder.ResolveString3(1195819072)] = StringDecoder.DecryptString(65597238);
				}
				// The record is appended before it is filled; the pairs below write into the same
				// object already in the list.
				sections.Add(section);
				while (CurrentCode != 0)
				{
					switch (CurrentCode)
					{
					case 5:
						section.Values()[StringDecoder.DecodeString2(673209704)] = CurrentValue;
						break;
					case 10:
						// Counts code 10 pairs, not records. A record without code 10 adds
						// nothing, and a record with two adds two.
						count++;
						section.Values()[StringDecoder.DecodeString3(1419167679)] = Converter.ParseDouble(CurrentValue, 754, 751);
						break;
					case 20:
						section.Values()[StringDecoder.DecodeString5(1122166092)] = Converter.ParseDouble(CurrentValue, 327, 346);
						break;
					case 30:
						section.Values()[StringDecoder.DecodeString4(877434117)] = Converter.ParseDouble(CurrentValue, 82, 79);
						break;
					case 42:
						section.Values()[StringDecoder.ResolveString3(1195819959)] = Converter.ParseDouble(CurrentValue, 609, 636);
						break;
					}
					ReadPair(reader);
				}
			}
			values[StringDecoder.ResolveString(1296866945)] = count + 1;
			return CurrentValue;
		}

		/// <summary>
		/// The header loop ends on code 10 rather than 0, so the header must contain a code 10
		/// pair. That pair is not consumed; it becomes the first point's x coordinate in the loop
		/// below.
		/// </summary>
		public string ParseFrameList(StreamReader reader)
		{
			values[StringDecoder.ResolveString3(1195819075)] = 0;
			ReadPair(reader);
			while (CurrentCode != 10)
			{
				switch (CurrentCode)
				{
				case 5:
					values[StringDecoder.DecryptString(65597178)] = CurrentValue;
					break;
				case 6:
					values[StringDecoder.DecodeString2(673209523)] = CurrentValue;
					break;
				case 8:
					values[StringDecoder.DecodeString4(877434125)] = CurrentValue;
					break;
				case 39:
					values[StringDecoder.Decode(1825513903)] = Converter.ParseDouble(CurrentValue, 734, 707);
					break;
				case 48:
					values[StringDecoder.ResolveString2(2082974164)] = Converter.ParseDouble(CurrentValue, 818, 815);
					break;
				case 62:
					values[StringDecoder.ResolveString(1296867087)] = AssimpModel.ParseIntValue(CurrentValue, 270, 305);
					break;
				case 70:
					values[StringDecoder.DecodeString(1266591508)] = AssimpModel.ParseIntValue(CurrentValue, 688, 655);
					break;
				case 90:
					values[StringDecoder.DecryptString(65597133)] = AssimpModel.ParseIntValue(CurrentValue, 866, 861);
					break;
				}
				ReadPair(reader);
			}
			double x = 0.0;
			double y = 0.0;
			double z = 0.0;
			SettingsStore point = null;
			// A point is emitted only when the next code 10 arrives, so the first code 10 just
			// sets x. Each later code 10 first saves the point collected so far and then starts
			// the next one.
			int pending = 2;
			do
			{
				switch (CurrentCode)
				{
				case 10:
					pending--;
					if (pending == 0)
					{
						point = new SettingsStore();
						point.Values()[StringDecoder.DecodeString5(1122166094)] = x;
						point.Values()[StringDecoder.ResolveString3(1195819074)] = y;
						point.Values()[StringDecoder.DecodeString4(877434116)] = z;
						// Requires the header to have stored code 5 under this key; otherwise this
						// lookup throws KeyNotFoundException.
						point.Values()[StringDecoder.DecodeString3(1419167655)] = values[StringDecoder.DecryptString(65597178)];
						sections.Add(point);
						pending = 1;
						// Only z is reset, so a point without code 42 gets 0.0 for z. A point
						// without code 20 keeps y from the previous point.
						z = 0.0;
					}
					x = Converter.ParseDouble(CurrentValue, 671, 642);
					break;
				case 20:
					y = Converter.ParseDouble(CurrentValue, 52, 41);
					break;
				case 42:
					z = Converter.ParseDouble(CurrentValue, 431, 434);
					break;
				}
				ReadPair(reader);
			}
			while (CurrentCode == 10 || CurrentCode == 20 || CurrentCode == 42);
			// Saves the last point, which no later code 10 flushes. For example, pairs 10:1, 20:2,
			// 42:0.5, 10:3, 20:4 save (1, 2, 0.5) inside the loop and (3, 4, 0) here.
			point = new SettingsStore();
			point.Values()[StringDecoder.Decode(1825513894)] = x;
			point.Values()[StringDecoder.DecryptString(65597130)] = y;
			point.Values()[StringDecoder.ResolveString2(2082974155)] = z;
			point.Values()[StringDecoder.ResolveString(1296867154)] = values[StringDecoder.ResolveString3(1195819072)];
			sections.Add(point);
			// Skips every remaining pair up to code 0 without storing it.
			while (CurrentCode != 0)
			{
				ReadPair(reader);
			}
			return CurrentValue;
		}

		/// <summary>
		/// Reads header pairs until code 93, whose text gives the item count. It then reads exactly
		/// two pairs per item into keys that embed the item index, and skips the rest up to code 0.
		/// </summary>
		public string ParseGlyphList(StreamReader reader)
		{
			ReadPair(reader);
			values[StringDecoder.DecodeString5(1122166083)] = 0;
			int count = 0;
			// The header must contain a code 93 pair; no other code ends this loop.
			while (CurrentCode != 93)
			{
				switch (CurrentCode)
				{
				case 5:
					values[StringDecoder.DecodeString2(673209704)] = CurrentValue;
					break;
				case 6:
					values[StringDecoder.ResolveString2(2082974154)] = CurrentValue;
					break;
				case 8:
					values[StringDecoder.Decode(1825513872)] = CurrentValue;
					break;
				case 10:
					values[StringDecoder.ResolveString2(2082974153)] = Converter.ParseDouble(CurrentValue, 618, 631);
					break;
				case 20:
					values[StringDecoder.DecodeString(1266591527)] = Converter.ParseDouble(CurrentValue, 267, 278);
					break;
				case 30:
					values[StringDecoder.DecryptString(65597128)] = Converter.ParseDouble(CurrentValue, 403, 398);
					break;
				case 39:
					values[StringDecoder.DecodeString3(1419167678)] = Converter.ParseDouble(CurrentValue, 258, 287);
					break;
				case 41:
					values[StringDecoder.Decode(1825513893)] = AssimpModel.ParseIntValue(CurrentValue, 795, 804);
					break;
				case 48:
					values[StringDecoder.DecodeString(1266591656)] = Converter.ParseDouble(CurrentValue, 429, 432);
					break;
				case 52:
					values[StringDecoder.DecodeString2(673209686)] = AssimpModel.ParseIntValue(CurrentValue, 768, 831);
					break;
				case 62:
					values[StringDecoder.ResolveString3(1195819607)] = AssimpModel.ParseIntValue(CurrentValue, 534, 553);
					break;
				case 70:
					values[StringDecoder.DecodeString5(1122166083)] = AssimpModel.ParseIntValue(CurrentValue, 924, 931);
					break;
				case 71:
					values[StringDecoder.DecryptString(65597131)] = AssimpModel.ParseIntValue(CurrentValue, 1018, 965);
					break;
				case 75:
					values[StringDecoder.DecodeString4(877434235)] = AssimpModel.ParseIntValue(CurrentValue, 758, 713);
					break;
				case 76:
					values[StringDecoder.ResolveString(1296867093)] = AssimpModel.ParseIntValue(CurrentValue, 701, 642);
					break;
				}
				ReadPair(reader);
			}
			// A count of 0 or less skips the item loop entirely, and the following pairs are
			// consumed by the final skip loop.
			count = AssimpModel.ParseIntValue(CurrentValue, 612, 603);
			values[StringDecoder.ResolveString2(2082974152)] = count;
			// Consumes the code 93 pair so the first item starts at the next pair.
			ReadPair(reader);
			for (int index = 0; index < count; index++)
			{
				// Each item takes exactly two pairs. A pair with a code other than 10 or 20 is
				// dropped but still uses one of the two slots, which shifts later items.
				for (int pair = 0; pair < 2; pair++)
				{
					switch (CurrentCode)
					{
					case 10:
						// The index sits inside the key, so item 0 and item 1 write separate
						// entries, one per coordinate per item.
						values[SyntaxColorizer.JoinThree(StringDecoder.DecodeString4(877434001), index.ToString(), StringDecoder.DecodeString3(1419167673), 629, 617)] = Converter.ParseDouble(CurrentValue, 56, 37);
						break;
					case 20:
						values[StringDecoder.Decode(1825513487) + index.ToString() + StringDecoder.DecryptString(65597129)] = double.Parse(CurrentValue);
						break;
					}
					ReadPair(reader);
				}
			}
			while (CurrentCode != 0)
			{
				ReadPair(reader);
			}
			return CurrentValue;
		}

		/// <summary>
		/// The header ends at code 10, which is not consumed and becomes the first item's first
		/// pair. The item count comes only from code 76.
		/// </summary>
		public string ParseLabelList(StreamReader reader)
		{
			ReadPair(reader);
			int count = 0;
			values[StringDecoder.DecodeString(1266591526)] = 0;
			while (CurrentCode != 10)
			{
				switch (CurrentCode)
				{
				case 5:
					values[StringDecoder.DecodeString(1266591586)] = CurrentValue;
					break;
				case 6:
					values[StringDecoder.DecodeString4(877434234)] = CurrentValue;
					break;
				case 8:
					values[StringDecoder.DecodeString5(1122166095)] = CurrentValue;
					break;
				case 39:
					values[StringDecoder.ResolveString(1296867092)] = Converter.ParseDouble(CurrentValue, 924, 897);
					break;
				case 48:
					values[StringDecoder.Decode(1825513892)] = Converter.ParseDouble(CurrentValue, 144, 141);
					break;
				case 62:
					values[StringDecoder.DecryptString(65597142)] = AssimpModel.ParseIntValue(CurrentValue, 558, 529);
					break;
				case 72:
					values[StringDecoder.ResolveString2(2082974159)] = AssimpModel.ParseIntValue(CurrentValue, 680, 663);
					break;
				case 76:
					// The count is kept both locally for the item loop and in the table. Without a
					// code 76, count stays 0 and all item pairs fall through to the skip loop.
					count = AssimpModel.ParseIntValue(CurrentValue, 1022, 961);
					values[StringDecoder.DecodeString(1266591525)] = count;
					break;
				}
				ReadPair(reader);
			}
			// Each item consumes exactly three pairs, each being one of codes 10, 20 or 30. A pair
			// with another code still counts toward the three.
			for (int index = 0; index < count; index++)
			{
				for (int pair = 0; pair < 3; pair++)
				{
					switch (CurrentCode)
					{
					case 10:
						values[SyntaxColorizer.JoinThree(StringDecoder.DecryptString(65597298), index.ToString(), StringDecoder.ResolveString2(2082974158), 128, 156)] = Converter.ParseDouble(CurrentValue, 676, 697);
						break;
					case 20:
						values[SyntaxColorizer.JoinThree(StringDecoder.DecodeString2(673209681), index.ToString(), StringDecoder.DecodeString5(1122166088), 529, 525)] = Converter.ParseDouble(CurrentValue, 366, 371);
						break;
					case 30:
						values[SyntaxColorizer.JoinThree(StringDecoder.ResolveString2(2082974095), index.ToString(), StringDecoder.ResolveString(1296867099), 937, 949)] = double.Parse(CurrentValue);
						break;
					}
					ReadPair(reader);
				}
			}
			// Discards everything after the last item up to the next code 0.
			while (CurrentCode != 0)
			{
				ReadPair(reader);
			}
			return CurrentValue;
		}

		/// <summary>
		/// Follows the plain pair loop with no defaults and no records. Codes 1, 2 and 3 keep their
		/// text as strings, and the numeric codes parse as doubles except 62, which parses as an
		/// int.
		/// </summary>
		public string ParseTextFields(StreamReader reader)
		{
			ReadPair(reader);
			while (CurrentCode != 0)
			{
				switch (CurrentCode)
				{
				case 1:
					values[StringDecoder.DecodeString5(1122166090)] = CurrentValue;
					break;
				case 2:
					values[StringDecoder.DecodeString4(877434232)] = CurrentValue;
					break;
				case 3:
					values[StringDecoder.DecodeString3(1419167675)] = CurrentValue;
					break;
				case 5:
					values[StringDecoder.DecodeString5(1122166129)] = CurrentValue;
					break;
				case 6:
					values[StringDecoder.ResolveString(1296867098)] = CurrentValue;
					break;
				case 8:
					values[StringDecoder.DecryptString(65597168)] = CurrentValue;
					break;
				case 10:
					values[StringDecoder.ResolveString3(1195819077)] = Converter.ParseDouble(CurrentValue, 614, 635);
					break;
				case 13:
					values[StringDecoder.DecodeString(1266591524)] = Converter.ParseDouble(CurrentValue, 360, 373);
					break;
				case 14:
					values[StringDecoder.DecodeString4(877434233)] = Converter.ParseDouble(CurrentValue, 588, 593);
					break;
				case 20:
					values[StringDecoder.ResolveString2(2082974172)] = Converter.ParseDouble(CurrentValue, 506, 487);
					break;
				case 23:
					values[StringDecoder.DecodeString5(1122166089)] = Converter.ParseDouble(CurrentValue, 963, 990);
					break;
				case 24:
					values[StringDecoder.ResolveString(1296867097)] = Converter.ParseDouble(CurrentValue, 282, 263);
					break;
				case 30:
					values[StringDecoder.DecodeString3(1419167672)] = Converter.ParseDouble(CurrentValue, 396, 401);
					break;
				case 33:
					values[StringDecoder.DecryptString(65597143)] = Converter.ParseDouble(CurrentValue, 396, 401);
					break;
				case 34:
					values[StringDecoder.DecodeString2(673209683)] = Converter.ParseDouble(CurrentValue, 329, 340);
					break;
				case 39:
					values[StringDecoder.DecodeString2(673209680)] = Converter.ParseDouble(CurrentValue, 940, 945);
					break;
				case 48:
					values[StringDecoder.Decode(1825513892)] = Converter.ParseDouble(CurrentValue, 120, 101);
					break;
				case 53:
					values[StringDecoder.ResolveString3(1195819632)] = double.Parse(CurrentValue);
					break;
				case 62:
					values[StringDecoder.DecodeString4(877433921)] = AssimpModel.ParseIntValue(CurrentValue, 27, 36);
					break;
				}
				ReadPair(reader);
			}
			return CurrentValue;
		}

		/// <summary>
		/// One loop stores header fields and a vertex list together. Codes 10, 20 and 30 go to keys
		/// that embed the current index, and the index advances only after code 30.
		/// </summary>
		public string ParseMeshList(StreamReader reader)
		{
			ReadPair(reader);
			// Not stored anywhere, so the number of vertices read must be recovered from the
			// indexed keys.
			int index = 0;
			while (CurrentCode != 0)
			{
				switch (CurrentCode)
				{
				case 5:
					values[StringDecoder.Decode(1825513891)] = CurrentValue;
					break;
				case 6:
					values[StringDecoder.DecodeString3(1419167297)] = CurrentValue;
					break;
				case 8:
					values[StringDecoder.ResolveString3(1195819076)] = CurrentValue;
					break;
				case 10:
					values[SyntaxColorizer.JoinThree(StringDecoder.DecodeString(1266591389), index.ToString(), StringDecoder.Decode(1825513889), 677, 697)] = Converter.ParseDouble(CurrentValue, 259, 286);
					break;
				case 20:
					values[StringDecoder.DecodeString4(877434001) + index.ToString() + StringDecoder.DecodeString3(1419167669)] = double.Parse(CurrentValue);
					break;
				case 30:
					values[StringDecoder.Decode(1825513487) + index.ToString() + StringDecoder.DecryptString(65597140)] = double.Parse(CurrentValue);
					// Vertices must arrive as 10, 20, 30 in that order. For example, 10:1, 20:2,
					// 30:3, 10:4 fills index 0 completely and leaves index 1 with only the code 10
					// value 4.
					index++;
					break;
				case 39:
					values[StringDecoder.DecodeString(1266591523)] = Converter.ParseDouble(CurrentValue, 689, 684);
					break;
				case 42:
					values[StringDecoder.ResolveString3(1195819079)] = Converter.ParseDouble(CurrentValue, 702, 675);
					break;
				case 43:
					values[StringDecoder.ResolveString2(2082974157)] = Converter.ParseDouble(CurrentValue, 1020, 993);
					break;
				case 44:
					values[StringDecoder.DecodeString3(1419167674)] = Converter.ParseDouble(CurrentValue, 665, 644);
					break;
				case 48:
					values[StringDecoder.DecodeString5(1122166138)] = Converter.ParseDouble(CurrentValue, 54, 43);
					break;
				case 62:
					values[StringDecoder.ResolveString2(2082973978)] = AssimpModel.ParseIntValue(CurrentValue, 161, 158);
					break;
				case 70:
					values[StringDecoder.DecryptString(65597169)] = AssimpModel.ParseIntValue(CurrentValue, 242, 205);
					break;
				case 71:
					values[StringDecoder.DecodeString4(877434239)] = AssimpModel.ParseIntValue(CurrentValue, 946, 909);
					break;
				case 72:
					values[StringDecoder.ResolveString(1296867096)] = AssimpModel.ParseIntValue(CurrentValue, 622, 593);
					break;
				case 73:
					values[StringDecoder.DecodeString2(673209682)] = AssimpModel.ParseIntValue(CurrentValue, 135, 184);
					break;
				case 74:
					values[StringDecoder.Decode(1825513890)] = AssimpModel.ParseIntValue(CurrentValue, 60, 3);
					break;
				}
				ReadPair(reader);
			}
			return CurrentValue;
		}

		/// <summary>
		/// Returns whatever the script's Execute call returns for the given code text; any
		/// exception from Execute passes to the caller.
		/// </summary>
		internal static object RunScript(TORVITRO.Script.Script script, string code, int key1, int key2)
		{
			return script.Execute(code);
		}

		/// <summary>
		/// WPF Matrix3D uses row vectors, so the product applies left first and then right.
		/// Swapping the arguments changes the result for non-commuting transforms.
		/// </summary>
		internal static Matrix3D MultiplyMatrices(Matrix3D left, Matrix3D right, int key1, int key2)
		{
			return left * right;
		}

		/// <summary>
		/// Sets the height in pixels on the given presentation parameters. Direct3D 9 reads it only
		/// when a device is created or reset with these parameters.
		/// </summary>
		internal static void SetBackBufferHeight(PresentParameters parameters, int height, int key1, int key2)
		{
			parameters.BackBufferHeight = height;
		}
	}
}
