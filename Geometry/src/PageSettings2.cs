/*
 * Holds page and display options as named values in its own property bag, and exposes them to an
 * option editor by integer index 0 to 12. The constructor seeds every value from the shared
 * PropertyBag2.Instance, falling back to fixed defaults. GetOptionValue supplies the current value
 * or choice list for an index, GetKeyName supplies its label key, and ApplySetting writes an
 * edited value back. Two edits reach beyond this object: a unit change switches CurveGeometry
 * scaling and rewrites two page dimensions in the shared bag, and a folder change can, after a
 * yes/no prompt, update a second path both here and in the shared bag.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Geometry
{
	public class PageSettings2	:	PropertyBag2, BaseRecordSource, IOptionDescriber
	{
		#region Constructors

		/// <summary>
		/// Each option is read from the shared settings bag, and the given default is used when
		/// that bag lacks it; the defaults include true, 1, 12, 0.9, 0.7 and false.
		/// </summary>
		public PageSettings2()
		{
			PropertyBag2 settings = PropertyBag2.Instance;

			SetValue(StringDecoder.DecodeString(1390533620),		settings.GetBoolOrDefault(StringDecoder.DecryptString(428062977), true));
			SetValue(StringDecoder.DecodeText(1401823032),			settings.GetIntOrDefault(StringDecoder.DecryptString3(871140165), 1));
			SetValue(StringDecoder.DecryptString(428063197),		settings.GetStringOrDefault(StringDecoder.DecryptString2(920046726), StringDecoder.DecryptString4(1188681435)));
			SetValue(StringDecoder.DecodeString2(417595682),		settings.GetDoubleOrDefault(StringDecoder.ResolveCachedString(1265196710), 12d));
			SetValue(StringDecoder.ResolveCachedString(1265196546),	settings.GetDoubleOrDefault(StringDecoder.DecodeString3(1596659492), 0.9));
			SetValue(StringDecoder.DecodeString3(1596659602),		settings.GetDoubleOrDefault(StringDecoder.DecodeString4(978986691), 0.7));
			SetValue(StringDecoder.DecodeString4(978986505),		settings.GetBoolOrDefault(StringDecoder.DecryptString4(1188681434), true));
			SetValue(StringDecoder.ResolveCachedString(1265196547),	settings.GetBoolOrDefault(StringDecoder.DecodeString3(1596659603), true));
			SetValue(StringDecoder.DecryptString4(1188681437),		settings.GetBoolOrDefault(StringDecoder.DecodeString2(417595871), false));
			SetValue(StringDecoder.DecodeString3(1596659604),		settings.GetStringOrDefault(StringDecoder.DecodeString4(978986504), StringDecoder.DecryptString(428062858)));
			SetValue(StringDecoder.DecryptString2(920046688),		settings.GetStringOrDefault(StringDecoder.DecodeText(1401823092), StringDecoder.DecodeString2(417595552)));
			SetValue(StringDecoder.ResolveCachedString(1265196544),	settings.GetStringOrDefault(StringDecoder.DecodeString3(1596659464), StringDecoder.DecodeString(1390533207)));
			// The folder defaults are computed when the object is built, so they reflect the
			// AppPaths results at construction time.
			SetValue(StringDecoder.DecryptString(428062982),		settings.GetStringOrDefault(StringDecoder.DecryptString2(920046721), AppPaths.GetDefaultFolder()));
			SetValue(StringDecoder.DecodeString2(417595685),		settings.GetStringOrDefault(StringDecoder.ResolveCachedString(1265196567), AppPaths.GetBaseFolder() + StringDecoder.ResolveCachedString(1265196545)));
		}
		#endregion Constructors

		#region Methods

		/// <summary>
		/// No option index is treated as unitless; false is returned for any index.
		/// </summary>
		public bool IsNoneUnit(int index)
		{
			return false;
		}

		/// <summary>
		/// Only index 12, the folder option that ApplySetting and GetOptionValue handle as a string
		/// path, reports true.
		/// </summary>
		public bool IsTwelveUnit(int index)
		{
			return index == 12;
		}

		/// <summary>
		/// Value shape depends on the index: a boxed bool for 0 and 6–8, an array whose element 0
		/// is the chosen string for 1 and 2, a number for 3–5, and any object turned to text for
		/// 9–12. Unknown indices change nothing. The method returns true, except for index 8, which
		/// stores its value and returns false.
		/// </summary>
		public virtual bool ApplySetting(int index, object value)
		{
			switch (index)
			{
				case 0:
					// The cast throws if value is null or not a boxed bool.
					SetValue(StringDecoder.DecodeString(1390533620), (bool)value);
					break;
				case 1:
				{
					// The unit is captured before the update so that the later comparison can skip
					// rescaling when the selection did not change it.
					var oldUnit = (TORVITRO.GraphicsUnit)GetValueOrDefault(StringDecoder.DecryptString4(1188681219), 1);
					var unitName = (string)((Array)value).GetValue(0);
					// The chosen name is compared with the translated enum names, so the match
					// works in the UI language. Millimetre stores 1 and inch stores 0, and these
					// integers are later cast back to GraphicsUnit. A name matching neither leaves
					// the unit unchanged.
					if (unitName == DocumentManager.Instance.Translate(TORVITRO.GraphicsUnit.Millimeter.ToString()))
						SetValue(StringDecoder.DecryptString4(1188681219), 1);
					if (unitName == DocumentManager.Instance.Translate(TORVITRO.GraphicsUnit.Inch.ToString()))
						SetValue(StringDecoder.DecodeString2(417595513), 0);
					if (oldUnit == (TORVITRO.GraphicsUnit)GetValueOrDefault(StringDecoder.DecodeString4(978986690), 1))
						break;
					// Any unit other than millimetre selects inch scaling.
					if ((TORVITRO.GraphicsUnit)GetValueOrDefault(StringDecoder.DecodeText(1401823032), 1) != TORVITRO.GraphicsUnit.Millimeter)
						CurveGeometry.UseInchUnits();
					else
						CurveGeometry.UseMetricUnits();
					// These run after the scaling switch, so UnitScale already holds the new
					// unit's factor. With a scale s, the stored values are 297·s and 210·s.
					PropertyBag2.Instance.SetValue(StringDecoder.ResolveCachedString(1265196560), 297d * CurveGeometry.UnitScale);
					PropertyBag2.Instance.SetValue(StringDecoder.DecryptString3(871139885), 210d * CurveGeometry.UnitScale);
					// Notifications are raised after the shared bag is updated, so listeners read
					// the rescaled dimensions.
					RaiseChanged(StringDecoder.DecodeString3(1596659555));
					RaiseChanged(StringDecoder.DecryptString(428062992));
					break;
				}
				case 2:
					SetValue(StringDecoder.DecryptString2(920046726), ((Array)value).GetValue(0) as string);
					break;
				case 3:
					// The value is converted with a fallback of 0, so zero, negative or
					// unconvertible input such as "abc" is ignored and the old value is kept.
					if (ValueConverter.ToDouble(value, 0d) > 0d)
						SetValue(StringDecoder.DecryptString3(871139903), ValueConverter.ToDouble(value, 0d));
					break;
				case 4:
					if (ValueConverter.ToDouble(value, 0d) > 0d)
						SetValue(StringDecoder.ResolveCachedString(1265196546), ValueConverter.ToDouble(value, 0d));
					break;
				case 5:
					if (ValueConverter.ToDouble(value, 0d) > 0d)
						SetValue(StringDecoder.DecryptString3(871139902), ValueConverter.ToDouble(value, 0d));
					break;
				case 6:
					SetValue(StringDecoder.DecodeString(1390533622), (bool)value);
					break;
				case 7:
					SetValue(StringDecoder.DecryptString4(1188681436), (bool)value);
					break;
				case 8:
					SetValue(StringDecoder.DecryptString3(871139901), (bool)value);
					return false;
				case 9:
					// ToString throws if value is null.
					SetValue(StringDecoder.DecodeText(1401823221), value.ToString());
					break;
				case 10:
					SetValue(StringDecoder.DecodeString(1390533617), value.ToString());
					break;
				case 11:
					SetValue(StringDecoder.DecryptString2(920046759), value.ToString());
					break;
				case 12:
				{
					// The old folder is read before the overwrite on the next lines, which is what
					// lets the comparison detect a real change.
					var oldFolder = GetString(StringDecoder.DecryptString3(871140035));
					var newFolder = value.ToString();
					SetValue(StringDecoder.DecodeString2(417595684), value.ToString());
					if (oldFolder != newFolder)
					{
						// The proposed path is the new folder with a fixed suffix appended.
						var target = newFolder + StringDecoder.ResolveCachedString(1265196550);
						var current = GetString(StringDecoder.DecryptString2(920046723));
						// The prompt is built from a translated template by replacing two
						// placeholders with the proposed path and the current path.
						var text = DocumentManager.Instance.Translate(StringDecoder.ResolveCachedString(1265196548))
							.Replace(StringDecoder.ResolveCachedString(1265196864), target)
							.Replace(StringDecoder.DecodeString4(978986857), current);
						// Only a Yes answer stores the path in both this bag and the shared bag
						// and raises a notification. No leaves both unchanged.
						if (MessageBox.Show(text, StringDecoder.DecodeString2(417595552), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
						{
							SetValue(StringDecoder.DecodeString(1390533415), target);
							PropertyBag2.Instance.SetValue(StringDecoder.DecryptString4(1188681438), target);
							RaiseChanged(StringDecoder.DecodeString(1390533415));
						}
					}
					break;
				}
			}
			return true;
		}

		/// <summary>
		/// Indices outside 0–12 yield null.
		/// </summary>
		public virtual object GetOptionValue(int index)
		{
			switch(index)
			{
				case 0:		return GetBool(StringDecoder.DecodeString4(978986706));
				case 1:
				{
					var names = new string[3];
					// Element 0 holds the current unit's translated name, and elements 1 and 2
					// hold the two choices, so the current unit appears twice.
					names[0] = DocumentManager.Instance.Translate(((TORVITRO.GraphicsUnit)GetInt(StringDecoder.DecryptString3(871140165))).ToString());
					names[1] = DocumentManager.Instance.Translate(TORVITRO.GraphicsUnit.Millimeter.ToString());
					names[2] = DocumentManager.Instance.Translate(TORVITRO.GraphicsUnit.Inch.ToString());
					return names;
				}
				case 2:
				{
					var names = new string[Fonts.SystemFontFamilies.Count + 1];
					// Filling starts at slot 1, leaving slot 0 null. The default string comparer
					// sorts null first, so after sorting the fonts occupy slots 1..n in order, and
					// slot 0 is then overwritten with the current font.
					var p = 1;
					foreach (FontFamily f in Fonts.SystemFontFamilies)
						names[p++] = f.Source;
					var fonts = new List<string>(names);
					fonts.Sort();
					p = 0;
					foreach (var f in fonts)
						names[p++] = f;
					names[0] = GetString(StringDecoder.DecryptString2(920046726));
					return names;
				}
				case 3:		return GetDouble(StringDecoder.DecryptString(428062980));
				case 4:		return GetDouble(StringDecoder.DecodeString2(417595798));
				case 5:		return GetDouble(StringDecoder.DecodeString(1390533378));
				case 6:		return GetBool(StringDecoder.DecryptString4(1188681434));
				case 7:		return GetBool(StringDecoder.DecryptString3(871139900));
				case 8:		return GetBool(StringDecoder.DecodeString4(978986631));
				case 9:		return GetString(StringDecoder.DecodeText(1401823221));
				case 10:	return GetString(StringDecoder.DecodeString(1390533617));
				case 11:	return GetString(StringDecoder.DecryptString2(920046759));
				case 12:	return GetString(StringDecoder.DecryptString3(871140035));
				default:	return null;
			}
		}

		/// <summary>
		/// Indices outside 0–12 fall back to a single default key.
		/// </summary>
		public virtual string GetKeyName(int index)
		{
			switch(index)
			{
				case 0:		return StringDecoder.DecryptString(428062981);
				case 1:		return StringDecoder.DecryptString2(920046722);
				case 2:		return StringDecoder.DecodeText(1401823223);
				case 3:		return StringDecoder.DecryptString3(871139891);
				case 4:		return StringDecoder.DecodeString(1390533619);
				case 5:		return StringDecoder.DecryptString(428063034);
				case 6:		return StringDecoder.DecryptString2(920046733);
				case 7:		return StringDecoder.DecodeText(1401823176);
				case 8:		return StringDecoder.DecryptString3(871139890);
				case 9:		return StringDecoder.DecodeString(1390533618);
				case 10:	return StringDecoder.DecryptString(428063035);
				case 11:	return StringDecoder.DecryptString2(920046732);
				case 12:	return StringDecoder.DecodeText(1401823177);
				default:	return StringDecoder.DecryptString3(871140242);
			}
		}

		/// <summary>
		/// 13 is one past the last handled index, 12.
		/// </summary>
		public virtual int GetDefaultIndex()
		{
			return 13;
		}

		/// <summary>
		/// The options are always editable.
		/// </summary>
		public virtual bool IsReadOnly()
		{
			return false;
		}

		/// <summary>
		/// No index has an associated font family, so null is returned.
		/// </summary>
		public virtual FontFamily GetFontFamily(int index)
		{
			return null;
		}

		#endregion Methods
	}
}
