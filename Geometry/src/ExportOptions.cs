/*
 * Holds ten export settings, indexed 0 through 9, in the inherited property bag: an integer, three
 * doubles, four colors and two flags. The constructor seeds each one from the shared
 * PropertyBag2.Instance, with a built-in fallback. After that, callers read values through
 * GetOption, read labels through GetOptionName and write through DocumentExport, which
 * range-checks numbers before storing them. The explicit interface members only forward to these
 * public methods, and GetPriority's 10 is reported as the option count.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using PdfSharp.Drawing;

namespace Geometry
{
	public class ExportOptions : PropertyBag2, BaseRecordSource, IOptionDescriber
	{
		/// <summary>
		/// Backs Quality only; it is not one of the indexed options, and the setter stores it
		/// without touching the property bag.
		/// </summary>
		private int quality;

		public int Quality
		{
			get
			{
				return quality;
			}
			set
			{
				quality = value;
			}
		}

		/// <summary>
		/// The last argument of each Get...OrDefault call is the fallback used when the shared bag
		/// has no value, for example 250000 for the integer, 5000.0 for two doubles, and grays 170
		/// and 200 for two colors.
		/// </summary>
		public ExportOptions()
		{
			PropertyBag2 settings = PropertyBag2.Instance;
			SetValue(StringDecoder.DecryptString2(920046777), settings.GetIntOrDefault(StringDecoder.DecodeText(1401823058), 250000));
			SetValue(StringDecoder.DecryptString3(871139877), settings.GetDoubleOrDefault(StringDecoder.DecodeString(1390533631), 15.0));
			SetValue(StringDecoder.DecodeString(1390533630), settings.GetDoubleOrDefault(StringDecoder.DecryptString(428062991), 5000.0));
			SetValue(StringDecoder.DecryptString(428062988), settings.GetDoubleOrDefault(StringDecoder.DecryptString2(920046776), 5000.0));
			SetValue(StringDecoder.DecryptString2(920046779), settings.GetColorOrDefault(StringDecoder.DecodeText(1401823217), System.Windows.Media.Colors.White));
			SetValue(StringDecoder.DecryptString3(871139876), settings.GetColorOrDefault(StringDecoder.DecodeString(1390533625), System.Windows.Media.Colors.Black));
			SetValue(StringDecoder.DecryptString(428062989), settings.GetColorOrDefault(StringDecoder.DecryptString2(920046778), System.Windows.Media.Color.FromRgb(170, 170, 170)));
			SetValue(StringDecoder.DecodeString2(417595796), settings.GetColorOrDefault(StringDecoder.ResolveCachedString(1265196559), System.Windows.Media.Color.FromRgb(200, 200, 200)));
			SetValue(StringDecoder.DecodeString(1390533624), settings.GetBoolOrDefault(StringDecoder.DecryptString(428062978), false));
			SetValue(StringDecoder.DecodeText(1401823218), settings.GetBoolOrDefault(StringDecoder.DecryptString3(871139899), false));
		}

		/// <summary>
		/// Empty array, so no index list is offered; IFontProvider.GetIndexList forwards here.
		/// </summary>
		public virtual int[] GetPageRanges()
		{
			return new int[0];
		}

		/// <summary>
		/// False for every index, including 0–9; IOptionDescriber.IsActive and IsBusy forward to
		/// this method and IsEnabled.
		/// </summary>
		public bool IsSupported(int index)
		{
			return false;
		}

		public bool IsEnabled(int index)
		{
			return false;
		}

		/// <summary>
		/// Writes one stored value per index, after converting the boxed input to the option's
		/// type.
		/// </summary>
		public virtual bool DocumentExport(int index, object value)
		{
			switch (index)
			{
			case 0:
				// A count of zero or less is ignored, and the previous value stays.
				if (ValueConverter.ToInt32(value, 0) > 0)
				{
					SetValue(StringDecoder.DecodeString4(978986507), ValueConverter.ToInt32(value, 0));
				}
				break;
			case 1:
				// Accepts only (0, 100]: 50 is stored, while 0 or 150 is dropped without notice.
				if (ValueConverter.ToDouble(value, 0.0) > 0.0 && ValueConverter.ToDouble(value, 0.0) <= 100.0)
				{
					SetValue(StringDecoder.DecryptString4(1188681433), ValueConverter.ToDouble(value, 0.0));
				}
				break;
			case 2:
				if (ValueConverter.ToDouble(value, 0.0) > 0.0)
				{
					SetValue(StringDecoder.DecryptString2(920046725), ValueConverter.ToDouble(value, 0.0));
				}
				break;
			case 3:
				if (ValueConverter.ToDouble(value, 0.0) > 0.0)
				{
					SetValue(StringDecoder.DecryptString4(1188681432), ValueConverter.ToDouble(value, 0.0));
				}
				break;
			case 4:
				// Colors are stored with no range check.
				SetValue(StringDecoder.DecodeString2(417595681), ObjectConverter.ToColor(value));
				break;
			case 5:
				SetValue(StringDecoder.DecryptString4(1188681301), ObjectConverter.ToColor(value));
				break;
			case 6:
				SetValue(StringDecoder.DecodeString4(978986506), ObjectConverter.ToColor(value));
				break;
			case 7:
				SetValue(StringDecoder.DecodeString3(1596659600), ObjectConverter.ToColor(value));
				break;
			case 8:
				// This is a direct unboxing cast, so a non-bool value throws InvalidCastException
				// and null throws NullReferenceException.
				SetValue(StringDecoder.ResolveCachedString(1265196556), (bool)value);
				break;
			case 9:
				SetValue(StringDecoder.DecodeString2(417595680), (bool)value);
				break;
			}
			// Returns true even when a value was rejected or the index is outside 0–9, so the
			// result cannot reveal an ignored write.
			return true;
		}

		/// <summary>
		/// Returns the boxed int, double, Color or bool for indexes 0–9; any other index gives
		/// null.
		/// </summary>
		public virtual object GetOption(int index)
		{
			switch (index)
			{
			case 0:
				return GetInt(StringDecoder.ResolveCachedString(1265196557));
			case 1:
				return GetDouble(StringDecoder.DecryptString(428063148));
			case 2:
				return GetDouble(StringDecoder.DecodeString2(417595683));
			case 3:
				return GetDouble(StringDecoder.DecodeString(1390533627));
			case 4:
				return GetColor(StringDecoder.DecryptString4(1188681298));
			case 5:
				return GetColor(StringDecoder.DecryptString3(871139876));
			case 6:
				return GetColor(StringDecoder.DecodeString4(978986506));
			case 7:
				return GetColor(StringDecoder.DecodeText(1401823219));
			case 8:
				return GetBool(StringDecoder.DecodeString3(1596659601));
			case 9:
				return GetBool(StringDecoder.DecryptString2(920046724));
			default:
				return null;
			}
		}

		/// <summary>
		/// Labels exist for indexes 0–9; every other index gets one shared fallback label.
		/// </summary>
		public virtual string GetOptionName(int index)
		{
			switch (index)
			{
			case 0:
				return StringDecoder.DecryptString(428062979);
			case 1:
				return StringDecoder.DecryptString2(920046727);
			case 2:
				return StringDecoder.DecodeText(1401823220);
			case 3:
				return StringDecoder.DecryptString3(871139898);
			case 4:
				return StringDecoder.DecodeString(1390533626);
			case 5:
				return StringDecoder.DecryptString(428062976);
			case 6:
				return StringDecoder.DecryptString2(920046771);
			case 7:
				return StringDecoder.DecodeText(1401823225);
			case 8:
				return StringDecoder.DecryptString3(871139897);
			case 9:
				return StringDecoder.DecodeString(1390533621);
			default:
				return StringDecoder.DecryptString(428062858);
			}
		}

		/// <summary>
		/// 10 matches the option indexes 0–9 and is the value IFontProvider.GetCount reports.
		/// </summary>
		public virtual int GetPriority()
		{
			return 10;
		}

		public virtual bool IsReadOnly()
		{
			return false;
		}

		/// <summary>
		/// Null for every index.
		/// </summary>
		public virtual FontFamily GetFontFamily(int index)
		{
			return null;
		}

		/// <summary>
		/// Key and check are unused; the result is just the encoder's bytes for the text.
		/// </summary>
		internal static byte[] EncodeText(Encoding encoding, string text, int key, int check)
		{
			return encoding.GetBytes(text);
		}

		/// <summary>
		/// Of these helpers, only this one uses key and check: if their XOR is 83 it returns M12,
		/// otherwise M24. For example, key 80 and check 3 give 83, so it returns M12.
		/// </summary>
		internal static double GetMatrixComponent(ref Matrix3D matrix, int key, int check)
		{
			if ((check ^ key) == 83)
			{
				return matrix.M12;
			}
			return matrix.M24;
		}

		internal static double GetPointX(ref XPoint point, int key, int check)
		{
			return point.X;
		}

		/// <summary>
		/// Gives the position relative to relativeTo; key and check are ignored, as in GetPointX.
		/// </summary>
		internal static Point GetMousePosition(MouseEventArgs args, IInputElement relativeTo, int key, int check)
		{
			return args.GetPosition(relativeTo);
		}

		/// <summary>
		/// Returns the Minutes component, not TotalMinutes, so a 90-minute span gives 30.
		/// </summary>
		internal static int GetMinutes(ref TimeSpan span, int key, int check)
		{
			return span.Minutes;
		}

		/// <summary>
		/// IsModified below reports IsReadOnly, so it is always false.
		/// </summary>
		bool IFontProvider.SetValue(int index, object value) { return this.DocumentExport(index, value); }
		object IFontProvider.GetValue(int index) { return this.GetOption(index); }
		string IFontProvider.GetLabel(int index) { return this.GetOptionName(index); }
		int IFontProvider.GetCount() { return this.GetPriority(); }
		bool IFontProvider.IsModified() { return this.IsReadOnly(); }
		int[] IFontProvider.GetIndexList() { return this.GetPageRanges(); }
		/// <summary>
		/// Returns its own empty array without calling GetPageRanges.
		/// </summary>
		int[] IFontProvider.FormatHelper() { return new int[0]; }
		bool IOptionDescriber.IsActive(int index) { return this.IsSupported(index); }
		bool IOptionDescriber.IsBusy(int index) { return this.IsEnabled(index); }
	}
}
