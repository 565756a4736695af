/*
 * Holds display and sheet settings as keyed values. The constructor reads each value from the
 * shared SettingsStore2.FieldAccessor, falls back to a built-in default, and stores it on this
 * instance with Set. Callers then reach the values through a flat index from 0 to 18: TrySetValue
 * writes entry i, GetFontChoices reads it and GetFontLabel names it, so the three switches must
 * keep the same numbering. The explicit IFontProvider and IFileBacked members only forward to the
 * public methods, and ApplySetting refreshes two derived keys when their trigger key is passed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Geometry
{
	public class DisplayDefaults : SettingsStore2, IPathElement, IFileBacked
	{
		public DisplayDefaults()
		{
			// The shared store is fetched once into a local and used by every line below. The
			// second argument of each Read call is the value used when the store holds nothing for
			// that key.
			SettingsStore2 store = SettingsStore2.FieldAccessor;
			Set(StringDecoder.Decrypt(957506403), store.ReadDouble(StringDecoder.DecodeString5(1434660849), 5.0));
			Set(StringDecoder.DecodeString5(1434660667), store.Read(StringDecoder.DecryptString2(687115429), Color.FromRgb(170, 170, 170)));
			Set(StringDecoder.ResolveString(1017064898), store.Read(StringDecoder.DecodeString6(224053931), Color.FromRgb(200, 200, 200)));
			Set(StringDecoder.Decrypt(957506464), store.Read(StringDecoder.DecodeString5(1434660664), BufferBase.ResolveNamedColor(78, 44)));
			Set("IniPath", store.Read(StringDecoder.DecodeString(540081776), MotionBridge.ResolveColor(652, 526)));
			// The paper-size fallbacks scale by Tolerances.Millimeter, so Length falls back to 297
			// of that unit and Width to 210.
			Set("Length", store.ReadDouble(StringDecoder.Decrypt(957506467), 297 * Tolerances.Millimeter));
			Set("Width", store.ReadDouble(StringDecoder.DecryptString2(687115431), 210 * Tolerances.Millimeter));
			Set("FrameSize", store.ReadInt(StringDecoder.DecryptString(1890623760), 6));
			Set("FrameSize_beta10", store.ReadInt(StringDecoder.DecryptString2(687115430), 8));
			Set("M0Shre", store.ReadDouble(StringDecoder.Decrypt(957506466), 0.2));
			// The cutter diameter fallback works out to 8.0 / 1000 = 0.008.
			Set("CutterDia", store.ReadDouble(StringDecoder.DecodeString5(1434660844), 8.0 / 1000));
			Set("MarginLine", store.ReadDouble(StringDecoder.DecryptString2(687115449), 0d));
			Set("CutOut", store.ReadBool(StringDecoder.DecodeString(540081790), true));
			Set("SheetThickness", store.ReadInt(StringDecoder.DecodeString5(1434660665), 0));
			Set("M0Shre_beta10", store.ReadBool(StringDecoder.DecryptString(1890623758), false));
			Set(StringDecoder.DecodeString5(1434660846), store.ReadObject(StringDecoder.DecryptString2(687115451), StringDecoder.DecodeString3(1540053180)));
			Set("M0Shift", store.ReadDouble(StringDecoder.DecodeString6(224053930), 2.5));
			Set("DxfDumpGeometrys", store.ReadBool(StringDecoder.DecodeString2(1906432696), false));
			Set("CutoutCornerCurvature", store.ReadBool(StringDecoder.ResolveString(1017064607), false));
		}

		public override void ApplySetting(string key)
		{
			SettingsStore2 store = SettingsStore2.FieldAccessor;
			// The two literals compared here are the same keys that cases 5 and 6 of TrySetValue
			// write, so renaming one means renaming the other. On a match the derived value is
			// read again from the store, with the same fallback the constructor uses.
			if (key == "25/420/526/2019-06-26/14:46:30.619")
			{
				Set("Length_beta10", store.ReadDouble("Length", 297 * Tolerances.Millimeter));
			}
			if (key == "370/546/208/2019-03-24/13:25:41.789")
			{
				Set("Width_beta10", store.ReadDouble(StringDecoder.DecodeString6(224053928), 210 * Tolerances.Millimeter));
			}
			// The base handling runs after any derived key has been set, whichever key was passed.
			base.ApplySetting(key);
		}


		public virtual int[] GetColumnWidths()
		{
			return new int[] { };
		}

		public virtual int[] GetRowHeights()
		{
			return new int[] { };
		}

		/// <summary>
		/// Metodo che verifica se una voce è valida oppure va nascosta.
		/// </summary>
		/// <param name="i">Index della voce di menu.</param>
		public bool IsHidden(int i)
		{
			// There are no cases, so every index, including any outside 0 to 18, reports as not
			// hidden.
			switch (i)
			{

				default:
					return false;
			}
		}
		/// <summary>
		/// Metodo che verifica se una voce è di sola lettura o può essere editata.
		/// </summary>
		/// <returns><c>true</c>, if member readonly was ised, <c>false</c> otherwise.</returns>
		/// <param name="i">Index della voce di menu.</param>
		public bool IsReadOnly(int i)
		{
			// As with IsHidden, there are no cases, so every index reports as editable.
			switch (i)
			{
				default:
					return false;
			}
		}

		/// <summary>
		/// Writes entry i of the indexed list from an editor value and returns true even when the
		/// value was ignored or the index is unknown. Numeric entries go through ValueConverter2,
		/// whose fallback of 0 also turns unconvertible input into 0.
		/// </summary>
		public virtual bool TrySetValue(int i, object v)
		{
			switch (i)
			{
				case 0:
					// Only strictly positive numbers are kept. Zero, negatives and input that
					// converts to the 0 fallback leave the old value in place, and cases 5 to 10
					// and 15 use the same guard.
					if (ValueConverter2.ToDouble(v, 0d) > 0d)
						Set(StringDecoder.DecryptString2(687115452), ValueConverter2.ToDouble(v, 0d));
					break;
				case 1:
					Set(StringDecoder.DecodeString(540081786), ValueConverter.Convert(v));
					break;
				case 2:
					Set(StringDecoder.DecodeString2(1906433000), ValueConverter.Convert(v));
					break;
				case 3:
					Set(StringDecoder.DecryptString2(687115390), ValueConverter.Convert(v));
					break;
				case 4:
					Set(StringDecoder.DecodeString6(224053927), ValueConverter.Convert(v));
					break;
				case 5:
					if (ValueConverter2.ToDouble(v, 0d) > 0d)
						Set("25/420/526/2019-06-26/14:46:30.619", ValueConverter2.ToDouble(v, 0d));
					break;
				case 6:
					if (ValueConverter2.ToDouble(v, 0d) > 0d)
						Set("370/546/208/2019-03-24/13:25:41.789", ValueConverter2.ToDouble(v, 0d));
					break;
				case 7:
					if (ValueConverter2.ToDouble(v, 0d) > 0d)
						Set(StringDecoder.DecodeString2(1906433003), ValueConverter2.ToInt(v, 0));
					break;
				case 8:
					if (ValueConverter2.ToDouble(v, 0d) > 0d)
						Set(StringDecoder.DecryptString2(687115430), ValueConverter2.ToInt(v, 0));
					break;
				case 9:
					if (ValueConverter2.ToDouble(v, 0d) > 0d)
						Set(StringDecoder.DecodeString6(224053926), ValueConverter2.ToDouble(v, 0d));
					break;
				case 10:
					if (ValueConverter2.ToDouble(v, 0d) > 0d)
						Set(StringDecoder.DecryptString(1890623759), ValueConverter2.ToDouble(v, 0d));
					break;
				case 11:
					// Unlike its neighbours, this entry has no positive-only guard, so 0 and
					// negative values are stored.
					Set(StringDecoder.Decrypt(957506457), ValueConverter2.ToDouble(v, 0d));
					break;
				case 12:
					// The value must be a boxed bool, because the direct cast throws on anything
					// else, null included. Cases 16 to 18 have the same precondition.
					Set(StringDecoder.DecodeString5(1434660847), ((bool)v));
					break;
				case 13:
					// The value must be an array whose first element is the chosen caption.
					// ParseAlignment maps that text to an alignment, and the enum is stored as an
					// int.
					string alignment = ((Array)v).GetValue(0) as string;
					Set(StringDecoder.DecodeString4(1467999159), (int)ParseAlignment(alignment));
					break;
				case 14:
					// Only the first array element is stored; if it is not a string, null is
					// stored.
					Set(StringDecoder.DecodeString6(224054244), ((Array)v).GetValue(0) as string);
					break;
				case 15:
					if (ValueConverter2.ToDouble(v, 0d) > 0d)
						Set(StringDecoder.DecodeString(540081785), ValueConverter2.ToDouble(v, 0d));
					break;
				case 16:
					Set(StringDecoder.DecodeString4(1467999158), ((bool)v));
					break;
				case 17:
					Set(StringDecoder.DecodeString2(1906432711), ((bool)v));
					break;
				case 18:
					Set(StringDecoder.DecodeString6(224053925), ((bool)v));
					break;
			}
			return true;
		}

		/// <summary>
		/// Returns the current value for index i, mirroring TrySetValue, or null for indexes
		/// outside 0 to 18.
		/// </summary>
		public virtual object GetFontChoices(int i)
		{
			switch (i)
			{
				case 0:
					return GetDouble(StringDecoder.DecodeString5(1434660849));
				case 1:
					return GetValue(StringDecoder.ResolveString(1017064902));
				case 2:
					return GetValue(StringDecoder.Decrypt(957506456));
				case 3:
					return GetValue(StringDecoder.DecodeString3(1540053246));
				case 4:
					return GetValue(StringDecoder.DecryptString(1890623756));
				case 5:
					return GetDouble(StringDecoder.DecodeString4(1467999157));
				case 6:
					return GetDouble(StringDecoder.DecodeString(540081784));
				case 7:
					return GetInt(StringDecoder.DecodeString2(1906433003));
				case 8:
					return GetInt(StringDecoder.DecryptString2(687115430));
				case 9:
					return GetDouble(StringDecoder.DecodeString6(224053926));
				case 10:
					return GetDouble(StringDecoder.DecodeString5(1434660844));
				case 11:
					return GetDouble(StringDecoder.ResolveString(1017064936));
				case 12:
					return GetBool(StringDecoder.Decrypt(957506407));
				case 13:
					// The first element is the translated name of the current alignment, shown as
					// the selection. The three entries after it are the translated choices that
					// ParseAlignment compares against.
					return new string[] {
						Localizer.Creator.Translate(GetAlignmentName((HorizontalAlignment)GetInt(StringDecoder.DecryptString2(687115455)))),
						Localizer.Creator.Translate(StringDecoder.Decrypt(957506459)),
						Localizer.Creator.Translate("Alpha"),
						Localizer.Creator.Translate("Beta")
					};
				case 14:
					{
						// The array has one extra slot. Index 0 stays null while the installed
						// families fill slots 1 and up.
						string[] fonts = new string[Fonts.SystemFontFamilies.Count + 1];
						int index = 1;
						foreach (FontFamily family in Fonts.SystemFontFamilies)
						{
							fonts[index++] = family.Source;
						}
						List<string> sorted = new List<string>(fonts);
						// The default string comparer sorts null before any string, so the empty
						// slot returns to index 0. For families "B" and "A", [null, "B", "A"]
						// becomes [null, "A", "B"].
						sorted.Sort();
						index = 0;
						foreach (string name in sorted)
						{
							fonts[index++] = name;
						}
						// Slot 0 is then overwritten with the stored font name, so the caller gets
						// the current choice followed by the sorted list.
						fonts[0] = GetString(StringDecoder.DecodeString4(1467999156));
						return fonts;
					}
				case 15:
					return GetDouble(StringDecoder.DecodeString2(1906433002));
				case 16:
					return GetBool(StringDecoder.DecryptString2(687115454));
				case 17:
					return GetBool(StringDecoder.DecodeString6(224053924));
				case 18:
					return GetBool(StringDecoder.DecodeString5(1434660841));
			}
			return null;
		}

		public virtual string GetFontLabel(int i)
		{
			switch (i)
			{
				case 0:
					return StringDecoder.DecodeString4(1467999155);
				case 1:
					return StringDecoder.DecodeString3(1540053183);
				case 2:
					return StringDecoder.ResolveString(1017064905);
				case 3:
					return StringDecoder.DecodeString6(224053923);
				case 4:
					return StringDecoder.DecodeString2(1906432997);
				case 5:
					return StringDecoder.DecodeString4(1467999154);
				case 6:
					return StringDecoder.DecodeString3(1540053176);
				case 7:
					return StringDecoder.ResolveString(1017064904);
				case 8:
					return StringDecoder.DecodeString6(224053922);
				case 9:
					return StringDecoder.DecodeString2(1906432996);
				case 10:
					return StringDecoder.DecodeString4(1467999153);
				case 11:
					return StringDecoder.DecodeString3(1540053177);
				case 12:
					return StringDecoder.ResolveString(1017064907);
				case 13:
					return StringDecoder.DecodeString6(224053921);
				case 14:
					return StringDecoder.DecodeString2(1906432999);
				case 15:
					return StringDecoder.DecodeString4(1467999152);
				case 16:
					return StringDecoder.DecodeString3(1540053387);
				case 17:
					return StringDecoder.ResolveString(1017064701);
				case 18:
					return StringDecoder.DecodeString6(224053920);
			}
			// This label is returned for any index without a case.
			return StringDecoder.DecodeString2(1906432652);
		}

		public virtual int GetDefaultFontSize()
		{
			// The returned 19 is exposed as IFontProvider.GetCount, matching the entries 0 to 18
			// handled by the switches above.
			return 19;
		}

		public virtual bool UsesBoldFont()
		{
			return false;
		}

		public virtual FontFamily GetFontFamily(int i)
		{
			return null;
		}

		private string GetAlignmentName(HorizontalAlignment alignment)
		{
			switch (alignment)
			{
				case HorizontalAlignment.Left:
					return StringDecoder.DecodeString4(1467999151);
				case HorizontalAlignment.Center:
					return StringDecoder.DecodeString3(1540053178);
				case HorizontalAlignment.Right:
					return StringDecoder.ResolveString(1017064906);
			}
			// Any alignment other than Left, Center or Right, such as Stretch, gets this separate
			// name.
			return StringDecoder.DecodeString6(224054228);
		}

		private HorizontalAlignment ParseAlignment(string text)
		{
			// Matching is against translated text, so it depends on Localizer.Creator returning
			// the same strings that GetFontChoices case 13 offered.
			if (text == Localizer.Creator.Translate(StringDecoder.DecodeString5(1434660395)))
				return HorizontalAlignment.Left;
			if (text == Localizer.Creator.Translate(StringDecoder.DecodeString4(1467999150)))
				return HorizontalAlignment.Center;
			if (text == Localizer.Creator.Translate("Beta"))
				return HorizontalAlignment.Right;
			// Text that matches no choice, null included, falls back to Left.
			return HorizontalAlignment.Left;
		}

		bool IFontProvider.SetValue(int index, object value) { return this.TrySetValue(index, value); }
		object IFontProvider.GetValue(int index) { return this.GetFontChoices(index); }
		string IFontProvider.GetLabel(int index) { return this.GetFontLabel(index); }
		int IFontProvider.GetCount() { return this.GetDefaultFontSize(); }
		bool IFontProvider.IsModified() { return this.UsesBoldFont(); }
		int[] IFontProvider.GetIndexList() { return this.GetColumnWidths(); }
		int[] IFontProvider.FormatHelper() { return this.GetRowHeights(); }

		/// <summary>
		/// IsLinkItem and IsEnabled both route to IsHidden, and IsGroupItem and IsVisible both
		/// route to IsReadOnly, so all four currently return false for every index.
		/// </summary>
		bool IFileBacked.IsLinkItem(int index) { return this.IsHidden(index); }
		bool IFileBacked.IsGroupItem(int index) { return this.IsReadOnly(index); }
		bool IFileBacked.IsEnabled(int index) { return this.IsHidden(index); }
		bool IFileBacked.IsVisible(int index) { return this.IsReadOnly(index); }
	}
}
