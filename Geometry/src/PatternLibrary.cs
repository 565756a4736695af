/*
 * Keeps the collection of fill patterns, matched by name, and remembers the first library built as
 * a shared static instance. Load reads every matching pattern file from a folder under the
 * application's base directory, keeping the first pattern seen for each name, and then lays the
 * built-in defaults over the result. Because defaults go in through ReplaceSection, a default
 * whose name matches a loaded pattern replaces it, and any other default is appended.
 */
using System.Collections.Generic;

namespace Geometry
{
	public class PatternLibrary : List<FillPattern>
	{
		private string folder;

		/// <summary>
		/// Points to the first PatternLibrary constructed. Later instances never replace it.
		/// </summary>
		public static PatternLibrary Instance;

		/// <summary>
		/// Linear scan returning the first pattern whose name matches; returns null when none does,
		/// which Load uses as its duplicate test.
		/// </summary>
		public FillPattern FindSection(string name)
		{
			foreach (FillPattern section in this)
			{
				if (ArcSegment.StringsEqual(section.Name, name, 274, 352))
				{
					return section;
				}
			}
			return null;
		}

		/// <summary>
		/// Replaces only the first matching entry, keeping its position in the list; if no name
		/// matches, the section is appended at the end.
		/// </summary>
		public void ReplaceSection(string name, FillPattern section)
		{
			for (int i = 0; i < base.Count; i++)
			{
				if (ArcSegment.StringsEqual(base[i].Name, name, 761, 651))
				{
					base[i] = section;
					return;
				}
			}
			Add(section);
		}

		public PatternLibrary()
		{
			folder = SyntaxColorizer.ConcatStrings(AppInfo.GetBaseDirectory(), StringDecoder.DecodeString4(1467998731), 126, 102);
			if (Instance == null)
			{
				Instance = this;
			}
		}

		/// <summary>
		/// Each default is built fresh, so a loaded section with the same name is discarded rather
		/// than merged. Every entry's profile is looked up through ProfileList.Instance, so that
		/// list must exist before Load runs, and a name it cannot find is passed on as whatever
		/// FindByName returns.
		/// </summary>
		private void AddDefaults()
		{
			FillPattern section = new FillPattern();
			section.Name = StringDecoder.DecodeString3(1540053482);
			section.Visible = true;
			section.Add(new PageBounds(ProfileList.Instance.FindByName(StringDecoder.Decrypt(957506063)), 0.35, -45.0, 5.0, 0.0));
			ReplaceSection(StringDecoder.DecodeString3(1540053482), section);

			section = new FillPattern();
			section.Name = StringDecoder.DecodeString2(1906432673);
			section.Visible = true;
			section.Add(new PageBounds(ProfileList.Instance.FindByName(StringDecoder.DecodeString(540082118)), 0.35, -45.0, 15.0, 0.0));
			ReplaceSection(StringDecoder.DecodeString2(1906432673), section);

			section = new FillPattern();
			section.Name = StringDecoder.ResolveString(1017064599);
			section.Visible = true;
			section.Add(new PageBounds(ProfileList.Instance.FindByName(StringDecoder.DecodeString5(1434660424)), 0.35, -45.0, 10.0, 0.0));
			section.Add(new PageBounds(ProfileList.Instance.FindByName(StringDecoder.DecodeString(540082117)), 0.35, 45.0, 10.0, 5.0));
			ReplaceSection(StringDecoder.DecodeString2(1906432672), section);

			section = new FillPattern();
			section.Name = StringDecoder.ResolveString(1017064598);
			section.Visible = true;
			section.Add(new PageBounds(ProfileList.Instance.FindByName(StringDecoder.DecodeString5(1434660424)), 0.35, -45.0, 35.0, 0.0));
			section.Add(new PageBounds(ProfileList.Instance.FindByName(StringDecoder.DecodeString(540082118)), 0.35, -45.0, 35.0, 5.0));
			section.Add(new PageBounds(ProfileList.Instance.FindByName(StringDecoder.Decrypt(957506063)), 0.35, -45.0, 35.0, 10.0));
			section.Add(new PageBounds(ProfileList.Instance.FindByName(StringDecoder.DecryptString2(687115546)), 0.35, -45.0, 35.0, 15.0));
			ReplaceSection(StringDecoder.DecodeString6(224054254), section);

			section = new FillPattern();
			section.Name = StringDecoder.DecodeString3(1540053483);
			section.Visible = true;
			section.Add(new PageBounds(ProfileList.Instance.FindByName(StringDecoder.Decrypt(957506062)), 0.35, -45.0, 10.0, 0.0));
			section.Add(new PageBounds(ProfileList.Instance.FindByName(StringDecoder.DecryptString2(687115546)), 0.35, -45.0, 10.0, 5.0));
			ReplaceSection(StringDecoder.DecodeString6(224054253), section);

			section = new FillPattern();
			section.Name = StringDecoder.DecodeString3(1540053476);
			section.Visible = true;
			section.Add(new PageBounds(ProfileList.Instance.FindByName(StringDecoder.Decrypt(957506062)), 0.35, -45.0, 10.0, 0.0));
			section.Add(new PageBounds(ProfileList.Instance.FindByName(StringDecoder.DecryptString2(687115549)), 0.35, -45.0, 10.0, 5.0));
			ReplaceSection(StringDecoder.DecodeString6(224054252), section);

			section = new FillPattern();
			section.Name = StringDecoder.DecodeString3(1540053477);
			section.Visible = true;
			section.Add(new PageBounds(ProfileList.Instance.FindByName(StringDecoder.Decrypt(957506063)), 0.35, -45.0, 10.0, 0.0));
			section.Add(new PageBounds(ProfileList.Instance.FindByName(StringDecoder.DecryptString2(687115546)), 0.35, 45.0, 10.0, 0.0));
			ReplaceSection(StringDecoder.DecodeString6(224054251), section);

			section = new FillPattern();
			section.Name = StringDecoder.DecodeString3(1540053478);
			section.Visible = true;
			section.Add(new PageBounds(ProfileList.Instance.FindByName(StringDecoder.Decrypt(957506063)), 0.35, -45.0, 5.0, 0.0));
			section.Add(new PageBounds(ProfileList.Instance.FindByName(StringDecoder.DecryptString2(687115548)), 0.35, 45.0, 10.0, 0.0));
			section.Add(new PageBounds(ProfileList.Instance.FindByName(StringDecoder.DecryptString(1890623657)), 0.35, 45.0, 10.0, 5.0));
			ReplaceSection(StringDecoder.DecodeString4(1467998730), section);
		}

		public void Load()
		{
			// BeginLoad and EndLoad bracket only the file loop; AddDefaults runs after EndLoad.
			AppInfo.BeginLoad(false);
			string path = SyntaxColorizer.ConcatStrings(AppInfo.GetBaseDirectory(), StringDecoder.DecryptString2(687115551), 762, 738);
			List<string> list = FileHelper.GetFiles(path, StringDecoder.DecryptString(1890623654));
			foreach (string file in list)
			{
				FillPattern section = new FillPattern();
				// A file that fails to parse is logged inside FillPattern.Load and still yields a
				// section, possibly empty, whose name stays null if the file has no name line.
				section.Load(file);
				// First file wins: if two files both carry the name X, only the one GetFiles lists
				// first is kept.
				if (FindSection(section.Name) == null)
				{
					Add(section);
				}
			}
			AppInfo.EndLoad(false);
			AddDefaults();
		}

		public void Reset()
		{
		}
	}
}
