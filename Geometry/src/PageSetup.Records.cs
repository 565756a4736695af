using System;
using System.Windows.Media;
using PririTra;

namespace Geometry
{
	/// <summary>
	/// The page as a record source for the page list window (ItemListWindow): its eight listed
	/// entries, moved from the other version's copy of this page (PrintSettings.cs, left out),
	/// with the page type and frame colour those entries hold.
	/// </summary>
	public partial class PageSetup : BaseRecordSource
	{
		private PrintPageType pageType;

		private Color color;

		/// <summary>
		/// Sets width and height in mm for the named format, always with width not above height, so
		/// orientation alone decides landscape or portrait through GetWidth and
		/// GetHeight. Custom and any unlisted type leave the previous size untouched.
		/// </summary>
		void SetPaperSize() {
			switch (this.pageType) {
				case PrintPageType.A0:
					this.paperWidth = 841;
					this.paperHeight = 1189;
					break;
				case PrintPageType.A1:
					this.paperWidth = 594;
					this.paperHeight = 841;
					break;
				case PrintPageType.A2:
					this.paperWidth = 420;
					this.paperHeight = 594;
					break;
				case PrintPageType.A3:
					this.paperWidth = 297;
					this.paperHeight = 420;
					break;
				case PrintPageType.A4:
					this.paperWidth = 210;
					this.paperHeight = 297;
					break;
				case PrintPageType.A5:
					this.paperWidth = 148;
					this.paperHeight = 210;
					break;
				case PrintPageType.A6:
					this.paperWidth = 105;
					this.paperHeight = 148;
					break;
				case PrintPageType.A7:
					this.paperWidth = 74;
					this.paperHeight = 105;
					break;
				case PrintPageType.A8:
					this.paperWidth = 52;
					this.paperHeight = 74;
					break;
				case PrintPageType.A9:
					this.paperWidth = 37;
					this.paperHeight = 52;
					break;
				case PrintPageType.A10:
					this.paperWidth = 26;
					this.paperHeight = 37;
					break;
				case PrintPageType.B0:
					this.paperWidth = 1000;
					this.paperHeight = 1414;
					break;
				case PrintPageType.B1:
					this.paperWidth = 707;
					this.paperHeight = 1000;
					break;
				case PrintPageType.B2:
					this.paperWidth = 500;
					this.paperHeight = 707;
					break;
				case PrintPageType.B3:
					this.paperWidth = 353;
					this.paperHeight = 500;
					break;
				case PrintPageType.B4:
					this.paperWidth = 250;
					this.paperHeight = 353;
					break;
				case PrintPageType.B5:
					this.paperWidth = 176;
					this.paperHeight = 250;
					break;
				case PrintPageType.B6:
					this.paperWidth = 125;
					this.paperHeight = 176;
					break;
				case PrintPageType.B7:
					this.paperWidth = 88;
					this.paperHeight = 125;
					break;
				case PrintPageType.B8:
					this.paperWidth = 62;
					this.paperHeight = 88;
					break;
				case PrintPageType.B9:
					this.paperWidth = 44;
					this.paperHeight = 62;
					break;
				case PrintPageType.B10:
					this.paperWidth = 31;
					this.paperHeight = 44;
					break;
				case PrintPageType.C0:
					this.paperWidth = 917;
					this.paperHeight = 1297;
					break;
				case PrintPageType.C1:
					this.paperWidth = 648;
					this.paperHeight = 917;
					break;
				case PrintPageType.C2:
					this.paperWidth = 458;
					this.paperHeight = 648;
					break;
				case PrintPageType.C3:
					this.paperWidth = 324;
					this.paperHeight = 458;
					break;
				case PrintPageType.C4:
					this.paperWidth = 229;
					this.paperHeight = 324;
					break;
				case PrintPageType.C5:
					this.paperWidth = 162;
					this.paperHeight = 229;
					break;
				case PrintPageType.C6:
					this.paperWidth = 114;
					this.paperHeight = 162;
					break;
				case PrintPageType.C7:
					this.paperWidth = 81;
					this.paperHeight = 114;
					break;
				case PrintPageType.C8:
					this.paperWidth = 57;
					this.paperHeight = 81;
					break;
				case PrintPageType.C9:
					this.paperWidth = 40;
					this.paperHeight = 57;
					break;
				case PrintPageType.C10:
					this.paperWidth = 28;
					this.paperHeight = 40;
					break;
				case PrintPageType.D1:
					this.paperWidth = 545;
					this.paperHeight = 779;
					break;
				case PrintPageType.D2:
					this.paperWidth = 385;
					this.paperHeight = 545;
					break;
				case PrintPageType.D3:
					this.paperWidth = 272;
					this.paperHeight = 385;
					break;
				case PrintPageType.D4:
					this.paperWidth = 192;
					this.paperHeight = 272;
					break;
				case PrintPageType.D5:
					this.paperWidth = 136;
					this.paperHeight = 192;
					break;
				case PrintPageType.D6:
					this.paperWidth = 96;
					this.paperHeight = 136;
					break;
				case PrintPageType.D7:
					this.paperWidth = 68;
					this.paperHeight = 96;
					break;
				case PrintPageType.E3:
					this.paperWidth = 400;
					this.paperHeight = 560;
					break;
				case PrintPageType.E4:
					this.paperWidth = 280;
					this.paperHeight = 400;
					break;
				case PrintPageType.E5:
					this.paperWidth = 200;
					this.paperHeight = 280;
					break;
				case PrintPageType.E6:
					this.paperWidth = 140;
					this.paperHeight = 200;
					break;
				case PrintPageType.Cloche:
					this.paperWidth = 300;
					this.paperHeight = 400;
					break;
				case PrintPageType.Écolier:
					this.paperWidth = 310;
					this.paperHeight = 400;
					break;
				case PrintPageType.Tellière:
					this.paperWidth = 340;
					this.paperHeight = 440;
					break;
				case PrintPageType.CouronneÉcriture:
					this.paperWidth = 360;
					this.paperHeight = 460;
					break;
				case PrintPageType.CouronneÉdition:
					this.paperWidth = 370;
					this.paperHeight = 470;
					break;
				case PrintPageType.Roberto:
					this.paperWidth = 390;
					this.paperHeight = 500;
					break;
				case PrintPageType.Écu:
					this.paperWidth = 400;
					this.paperHeight = 520;
					break;
				case PrintPageType.Coquille:
					this.paperWidth = 440;
					this.paperHeight = 560;
					break;
				case PrintPageType.Carré:
					this.paperWidth = 450;
					this.paperHeight = 560;
					break;
				case PrintPageType.Cavalier:
					this.paperWidth = 460;
					this.paperHeight = 620;
					break;
				case PrintPageType.DemiRaisin:
					this.paperWidth = 325;
					this.paperHeight = 500;
					break;
				case PrintPageType.Raisin:
					this.paperWidth = 500;
					this.paperHeight = 650;
					break;
				case PrintPageType.DoubleRaisin:
					this.paperWidth = 650;
					this.paperHeight = 1000;
					break;
				case PrintPageType.Jésus:
					this.paperWidth = 560;
					this.paperHeight = 760;
					break;
				case PrintPageType.Soleil:
					this.paperWidth = 600;
					this.paperHeight = 800;
					break;
				case PrintPageType.LeColombierAffiche:
					this.paperWidth = 600;
					this.paperHeight = 800;
					break;
				case PrintPageType.ColombierCommercial:
					this.paperWidth = 630;
					this.paperHeight = 900;
					break;
				case PrintPageType.PetitAigle:
					this.paperWidth = 700;
					this.paperHeight = 940;
					break;
				case PrintPageType.GrandAigle:
					this.paperWidth = 750;
					this.paperHeight = 1060;
					break;
				case PrintPageType.GrandMonde:
					this.paperWidth = 900;
					this.paperHeight = 1260;
					break;
				case PrintPageType.Univers:
					this.paperWidth = 1000;
					this.paperHeight = 1300;
					break;
				// Inch formats are stored as inches times 25.4; Letter is 8.5 x 11 in, giving
				// 215.9 x 279.4 mm.
				case PrintPageType.Quarto:
					this.paperHeight = 254;
					this.paperWidth = 203.2;
					break;
				case PrintPageType.Foolscap:
					this.paperHeight = 330.2;
					this.paperWidth = 203.2;
					break;
				case PrintPageType.Executive:
					this.paperHeight = 266.7;
					this.paperWidth = 184.14999999999998;
					break;
				case PrintPageType.GovernmentLetter:
					this.paperHeight = 266.7;
					this.paperWidth = 203.2;
					break;
				case PrintPageType.Letter:
					this.paperHeight = 279.4;
					this.paperWidth = 215.89999999999998;
					break;
				case PrintPageType.Legal:
					this.paperHeight = 355.59999999999997;
					this.paperWidth = 215.89999999999998;
					break;
				case PrintPageType.Ledger:
					this.paperHeight = 431.79999999999995;
					this.paperWidth = 279.4;
					break;
				case PrintPageType.Post:
					this.paperHeight = 488.95;
					this.paperWidth = 393.7;
					break;
				case PrintPageType.Crown:
					this.paperHeight = 508;
					this.paperWidth = 381;
					break;
				case PrintPageType.LargePost:
					this.paperHeight = 533.4;
					this.paperWidth = 419.09999999999997;
					break;
				case PrintPageType.Demy:
					this.paperHeight = 571.5;
					this.paperWidth = 444.5;
					break;
				case PrintPageType.Medium:
					this.paperHeight = 584.1999999999999;
					this.paperWidth = 457.2;
					break;
				case PrintPageType.Royal:
					this.paperHeight = 635 ;
					this.paperWidth = 508.0;
					break;
				case PrintPageType.Elephant:
					this.paperHeight = 711.1999999999999;
					this.paperWidth = 584.1999999999999;
					break;
				case PrintPageType.DoubleDemy:
					this.paperHeight = 889;
					this.paperWidth = 596.9;
					break;
				case PrintPageType.QuadDemy:
					this.paperHeight = 1143;
					this.paperWidth = 889;
					break;
				case PrintPageType.STMT:
					this.paperHeight = 215.89999999999998;
					this.paperWidth = 139.7;
					break;
				case PrintPageType.A:
					this.paperHeight = 279.4;
					this.paperWidth = 215.89999999999998;
					break;
				case PrintPageType.B:
					this.paperHeight = 431.79999999999995;
					this.paperWidth = 279.4;
					break;
				case PrintPageType.C:
					this.paperHeight = 558.8;
					this.paperWidth = 431.79999999999995;
					break;
				case PrintPageType.D:
					this.paperHeight = 863.5999999999999;
					this.paperWidth = 558.8;
					break;
				case PrintPageType.E:
					this.paperHeight = 1117.6;
					this.paperWidth = 863.5999999999999;
					break;
			}
		}


		/// <summary>
		/// Empty arrays mean no entry is hidden and none is mandatory; derived types may override.
		/// </summary>
		public virtual int[] GetExcludedIndexes() {
			return new int[0];
		}

		public virtual int[] GetRequiredIndexes() {
			return new int[0];
		}

		/// <summary>
		/// Applies one edited property list entry; index 0 is page type, 1 orientation, 2 and 3
		/// origin, 4 and 5 paper size in mm, 6 colour, 7 scale. Returns false after a change that
		/// alters other listed values, true otherwise.
		/// </summary>
		public bool TrySetValue(int index, object value) {
			switch (index) {
				case 0: {
						// List entries arrive as an array whose first element is the chosen text.
						string s = (string)((Array)value).GetValue(0);
						// Choosing the custom entry only changes the type, so the current width
						// and height are kept as the custom size.
						if (s == Localizer.Creator.LocalizeText(StringDecoder.DecodeString5(1434660422))) {
							this.pageType = PririTra.PrintPageType.Custom;
						} else {
							// A name that does not parse leaves the page type and size unchanged,
							// but false is still returned below.
							try {
								this.pageType = (PririTra.PrintPageType)PointList.ParseEnum(typeof(PririTra.PrintPageType), s, 589, 597);
								SetPaperSize();
							} catch {                                
							}
						}
						// False here even when nothing changed, because a new type rewrites width
						// and height.
						return false;
					}
				case 1: {
						string s = (string)((Array)value).GetValue(0);
						// Only the exact horizontal label selects Horizontal; any other text,
						// including an unknown one, selects Vertical.
						if (s == Localizer.Creator.LocalizeText(StringDecoder.DecodeString5(1434660423) + TextFormatter.ToUpperText(PririTra.PrintPageOrientation.Horizontal.ToString(), 269, 347))) {
							this.orientation = PririTra.PrintPageOrientation.Horizontal;
						} else {
							this.orientation = PririTra.PrintPageOrientation.Vertical;
						}
					}
					break;
				case 2:
					this.originX = ValueConverter2.ConvertToDouble(value, 0.0);
					break;
				case 3:
					this.originY = ValueConverter2.ConvertToDouble(value, 0.0);
					break;
				case 4: {
						// Only a positive value that differs from the current width is taken;
						// zero, negative or equal input is ignored and true is returned.
						double d = DrillToolpath2.GetAbsolute(ValueConverter2.ConvertToDouble(value, 0.0),
							618, 631);
						if (d != paperWidth) {
							if (d > 0) {
								paperWidth = d;
								// Any typed width makes the page Custom, even if it matches a
								// named format, so SetPaperSize can no longer overwrite it.
								pageType = PririTra.PrintPageType.Custom;
								return false;
							}
						}
					}
					break;
				case 5: {
						double d = DrillToolpath2.GetAbsolute(ValueConverter2.ConvertToDouble(value, 0.0),
							969, 980);
						// Same rules as the width: positive and different, otherwise ignored.
						if (d != paperHeight) {
							if (d > 0) {
								paperHeight = d;
								pageType = PririTra.PrintPageType.Custom;
								return false;
							}
						}
					}
					break;
				case 6:
					color = ValueConverter.ToColor(value);
					break;
				case 7:
					// Scale is stored as a magnitude and zero is ignored, so it stays positive; -2
					// is kept as 2.
					if (Math.Abs(ValueConverter2.ConvertToDouble(value, 0.0)) > 0)
						scale = Math.Abs(ValueConverter2.ConvertToDouble(value, 0.0));
					break;
			}
			return true;
		}

		public object GetValue(int index) {
			switch (index) {
				case 0: {
						// Builds the drop-down list. Layout is t[0] current selection, t[1] a
						// fixed first entry, then t[2..] the type names from s[1] on; s[0] is
						// skipped. Example: 5 names give a 6-entry array with t[2..5] = s[1..4].
						string[] s = ClusterBuilder.GetEnumNames(typeof(PririTra.PrintPageType), 631, 555);
						string[] t = new string[s.Length + 1];
						for (int i = 1; i < s.Length; i++) {
							t[i + 1] = s[i];
						}
						t[0] = pageType.ToString();
						// Custom is shown by the same localized label that TrySetValue index 0
						// compares against, so the two must stay in step.
						if (pageType == PririTra.PrintPageType.Custom) {
							t[0] = Localizer.Creator.LocalizeText(StringDecoder.DecodeString5(1434660422));
						}
						t[1] = Localizer.Creator.LocalizeText(StringDecoder.DecryptString(1890623649));
						return t;
					}
				case 1:
					// First element is the current orientation, followed by the two choices,
					// matching the array shape TrySetValue reads.
					return new string[] {  Localizer.Creator.LocalizeText(StringDecoder.DecodeString4(1467998724) + TextFormatter.ToUpperText(orientation.ToString(), 190, 232)),
													Localizer.Creator.LocalizeText(StringDecoder.DecodeString2(1906432700) + TextFormatter.ToUpperText(PririTra.PrintPageOrientation.
														Horizontal.ToString(), 878, 824)),
													Localizer.Creator.LocalizeText(StringDecoder.DecryptString(1890623710) + TextFormatter.ToUpperText(PririTra.PrintPageOrientation.
														Vertical.ToString(), 507, 429))
					};
				case 2:
					return originX;
				case 3:
					return originY;
				case 4:
					return paperWidth;
				case 5:
					return paperHeight;
				case 6:
					return color;
				case 7:
					return scale;
			}
			// Unknown indexes give null.
			return null;
		}

		public string GetLabel(int index) {
			switch (index) {
				default:
					return StringDecoder.DecodeString3(1540053451);
				case 0:
					return StringDecoder.DecodeString6(224054247);
				case 1:
					return StringDecoder.DecodeString2(1906432703);
				case 2:
					return StringDecoder.DecodeString4(1467998723);
				case 3:
					return StringDecoder.DecodeString3(1540053475);
				case 4:
					return StringDecoder.ResolveString(1017064605);
				case 5:
					return StringDecoder.DecodeString6(224054246);
				case 6:
					return StringDecoder.DecodeString2(1906432702);
				case 7:
					return StringDecoder.DecodeString4(1467998722);
			}
		}

		/// <summary>
		/// Number of entries in the property list (0 to 7).
		/// </summary>
		public int GetDecimals() {
			return 8;
		}

		/// <summary>
		/// The property list has a fixed set of eight entries.
		/// </summary>
		public bool IsCustomizable() {
			return false;
		}

		public FontFamily GetFontFamily(int index) {
			return null;
		}

		/// <summary>
		/// Always rebuilds from scratch so the outline reflects the current colour, origin and
		/// effective size.

		bool IFontProvider.SetValue(int index, object value)
		{
			return this.TrySetValue(index, value);
		}

		int IFontProvider.GetCount()
		{
			return this.GetDecimals();
		}

		bool IFontProvider.IsModified()
		{
			return this.IsCustomizable();
		}

		int[] IFontProvider.GetIndexList()
		{
			return this.GetExcludedIndexes();
		}

		int[] IFontProvider.FormatHelper()
		{
			return this.GetRequiredIndexes();
		}
	}
}
