/*
 * Holds eleven rendering options, numbered 0 to 10, in a settings object seeded from the shared
 * SettingsStore2.FieldAccessor store. A caller first builds the object, which copies each entry
 * from the shared store with a literal default. It then reads or writes options by number through
 * ApplyOption and GetOption, either directly or through the forwarding interface members at the
 * end of the class. GetOrder reports how many option numbers exist, and GetOptionName gives each
 * one its label.
 */
using PdfSharp.Drawing;

namespace Geometry
{
	public class RenderOptions : SettingsStore2, IPathElement, IFileBacked
	{
		/// <summary>
		/// Each entry is copied from the shared store, with a literal default passed alongside:
		/// true for the flags, and 0.0, 0.1, 0.004 and 5.0 for the numbers.
		/// </summary>
		public RenderOptions()
		{
			SettingsStore2 store = SettingsStore2.FieldAccessor;
			base.SetValue(StringDecoder.Decrypt(957506458), store.GetBool(StringDecoder.DecodeString5(1434660842), true));
			base.SetValue(StringDecoder.DecodeString(540081766), store.GetBool(StringDecoder.DecryptString(1890623757), true));
			base.SetValue(StringDecoder.DecodeString5(1434660843), store.GetDouble(StringDecoder.DecryptString2(687115441), 0.0));
			base.SetValue(StringDecoder.DecryptString2(687115440), store.GetDouble(StringDecoder.DecodeString(540082068), 0.1));
			base.SetValue(StringDecoder.DecodeString(540082044), store.GetDouble(StringDecoder.DecryptString(1890623509), 0.004));
			base.SetValue(StringDecoder.DecryptString(1890623754), store.GetBool(StringDecoder.Decrypt(957506453), true));
			base.SetValue(StringDecoder.DecryptString2(687115383), store.GetValue(StringDecoder.DecodeString(540081765), (object)StringDecoder.ResolveString(1017064632)));
			// The default for this entry is the application directory from AppInfo.GetDirectory
			// joined with a further string. Load compares its name argument against the same store
			// key used here.
			base.SetValue(StringDecoder.DecodeString6(224053855), store.GetValue(StringDecoder.DecodeString2(1906432998), (object)SyntaxColorizer.ConcatStrings(AppInfo.GetDirectory(), StringDecoder.DecodeString2(1906432993), 570, 546)));
			base.SetValue(StringDecoder.DecodeString5(1434660836), store.GetDouble(StringDecoder.DecryptString2(687115443), 5.0));
			base.SetValue(StringDecoder.DecryptString2(687115442), store.GetBool(StringDecoder.DecodeString(540081764), true));
			base.SetValue(StringDecoder.Decrypt(957506452), store.GetBool(StringDecoder.DecodeString5(1434660592), true));
		}

		/// <summary>
		/// When the name matches that key, one string entry is refreshed from the shared store, and
		/// only then does base.Load run. Any other name goes straight to base.Load.
		/// </summary>
		public override void Load(string name)
		{
			SettingsStore2 store = SettingsStore2.FieldAccessor;
			if (ArcSegment.StringsEqual(name, StringDecoder.DecodeString2(1906432998), 939, 985))
			{
				base.SetValue(StringDecoder.DecodeString(540081763), store.GetString(StringDecoder.DecryptString(1890623755)));
			}
			base.Load(name);
		}

		public virtual int[] GetSupportedIds()
		{
			return new int[0];
		}

		public virtual int[] GetRequiredIds()
		{
			return new int[0];
		}

		/// <summary>
		/// Only option 6 reports true here, and only option 7 does in IsLocked. The interface
		/// members route through these two checks.
		/// </summary>
		public bool IsDimmed(int id)
		{
			return id == 6;
		}

		public bool IsLocked(int id)
		{
			return id == 7;
		}

		/// <summary>
		/// Stores one option by number, and returns true in every case, including rejected values
		/// and numbers outside 0 to 10, which change nothing.
		/// </summary>
		public virtual bool ApplyOption(int id, object value)
		{
			switch (id)
			{
			// Unboxing with (bool) throws InvalidCastException for a non-bool value and
			// NullReferenceException for null, so the flag options need a real bool.
			case 0:
				base.SetValue(StringDecoder.DecodeString4(1467999149), (bool)value);
				break;
			case 1:
				base.SetValue(StringDecoder.DecodeString(540081766), (bool)value);
				break;
			case 2:
			{
				// Only angles in [0, 90) are kept. For example, 45 is stored, while 90 or -1 leave
				// the old value in place.
				double angle = ValueConverter2.ToDouble(value, 0.0);
				if (angle >= 0.0 && angle < 90.0)
				{
					base.SetValue(StringDecoder.DecodeString4(1467999148), angle);
				}
				break;
			}
			case 3:
			{
				double tolerance = ValueConverter2.ToDouble(value, 0.0);
				// Options 3 and 4 need a strictly positive result. A converted value of 0.0 is
				// rejected here, although option 2 accepts it.
				if (tolerance > 0.0)
				{
					base.SetValue(StringDecoder.DecryptString(1890623752), tolerance);
				}
				break;
			}
			case 4:
			{
				double size = ValueConverter2.ToDouble(value, 0.0);
				if (size > 0.0)
				{
					base.SetValue(StringDecoder.DecodeString3(1540053179), size);
				}
				break;
			}
			case 5:
				base.SetValue(StringDecoder.DecodeString6(224053854), (bool)value);
				break;
			// A (string) cast of null does not throw, so options 6 and 7 can be set to null.
			case 6:
				base.SetValue(StringDecoder.ResolveString(1017064909), (string)value);
				break;
			case 7:
				base.SetValue(StringDecoder.DecryptString2(687115445), (string)value);
				break;
			case 8:
				// Option 8 is stored with no range check, unlike options 2 to 4.
				base.SetValue(StringDecoder.DecodeString4(1467999147), ValueConverter2.ToDouble(value, 0.0));
				break;
			case 9:
				base.SetValue(StringDecoder.DecryptString(1890623729), (bool)value);
				break;
			case 10:
				base.SetValue(StringDecoder.DecodeString(540082064), (bool)value);
				break;
			}
			return true;
		}

		/// <summary>
		/// Flags come back through Get, numbers through GetValue and the two text options through
		/// GetString. Numbers outside 0 to 10 return null.
		/// </summary>
		public virtual object GetOption(int id)
		{
			switch (id)
			{
			case 0:
				return this.Get(StringDecoder.DecryptString2(687115444));
			case 1:
				return this.Get(StringDecoder.DecodeString6(224053853));
			case 2:
				return this.GetValue(StringDecoder.DecodeString5(1434660843));
			case 3:
				return this.GetValue(StringDecoder.ResolveString(1017064497));
			case 4:
				return this.GetValue(StringDecoder.Decrypt(957506132));
			case 5:
				return this.Get(StringDecoder.DecodeString3(1540053172));
			case 6:
				return this.GetString(StringDecoder.DecryptString(1890623753));
			case 7:
				return this.GetString(StringDecoder.DecodeString5(1434660837));
			case 8:
				return this.GetValue(StringDecoder.DecodeString(540081762));
			case 9:
				return this.Get(StringDecoder.DecodeString2(1906432992));
			case 10:
				return this.Get(StringDecoder.DecryptString2(687115591));
			}
			return null;
		}

		/// <summary>
		/// Numbers outside 0 to 10 fall through to a single fallback label.
		/// </summary>
		public virtual string GetOptionName(int id)
		{
			switch (id)
			{
			case 0:
				return StringDecoder.DecodeString6(224053852);
			case 1:
				return StringDecoder.DecodeString2(1906432995);
			case 2:
				return StringDecoder.DecodeString4(1467999146);
			case 3:
				return StringDecoder.DecodeString3(1540053173);
			case 4:
				return StringDecoder.ResolveString(1017064908);
			case 5:
				return StringDecoder.DecodeString6(224053851);
			case 6:
				return StringDecoder.DecodeString2(1906432994);
			case 7:
				return StringDecoder.DecodeString4(1467999145);
			case 8:
				return StringDecoder.DecodeString3(1540053174);
			case 9:
				return StringDecoder.ResolveString(1017064483);
			case 10:
				return StringDecoder.DecodeString6(224053850);
			}
			return StringDecoder.DecodeString2(1906432652);
		}

		/// <summary>
		/// This is 11, the count of option numbers 0 to 10, and the interface exposes it as
		/// GetCount.
		/// </summary>
		public virtual int GetOrder()
		{
			return 11;
		}

		public virtual bool IsAdvanced()
		{
			return false;
		}

		public virtual System.Windows.Media.FontFamily GetFallbackFont(int id)
		{
			return null;
		}

		/// <summary>
		/// The static constructor runs before the first instance or static member is used, so the
		/// decoder is ready before the instance constructor reads any keys.
		/// </summary>
		[System.Security.SecuritySafeCritical]
		static RenderOptions()
		{
			StringDecoder.Initialize();
		}

		/// <summary>
		/// Adds the points to the path as one polygon through PdfSharp's XGraphicsPath.AddPolygon.
		/// </summary>
		internal static void AppendPolygon(XGraphicsPath path, XPoint[] points, int key1, int key2)
		{
			path.AddPolygon(points);
		}

		/// <summary>
		/// Returns the D3DImage pixel height.
		/// </summary>
		internal static int GetPixelHeight(System.Windows.Interop.D3DImage image, int key1, int key2)
		{
			return image.PixelHeight;
		}

		/// <summary>
		/// These interface members forward to the public virtual methods, so a subclass that
		/// overrides them also changes what interface callers see.
		/// </summary>
		bool IFontProvider.SetValue(int index, object value) { return this.ApplyOption(index, value); }
		object IFontProvider.GetValue(int index) { return this.GetOption(index); }
		string IFontProvider.GetLabel(int index) { return this.GetOptionName(index); }
		int IFontProvider.GetCount() { return this.GetOrder(); }
		bool IFontProvider.IsModified() { return this.IsAdvanced(); }
		System.Windows.Media.FontFamily IFontProvider.GetFontFamily(int index) { return this.GetFallbackFont(index); }
		int[] IFontProvider.GetIndexList() { return this.GetSupportedIds(); }
		int[] IFontProvider.FormatHelper() { return this.GetRequiredIds(); }
		/// <summary>
		/// IsLinkItem and IsEnabled both answer through IsDimmed, and IsGroupItem and IsVisible
		/// both answer through IsLocked.
		/// </summary>
		bool IFileBacked.IsLinkItem(int index) { return this.IsDimmed(index); }
		bool IFileBacked.IsGroupItem(int index) { return this.IsLocked(index); }
		bool IFileBacked.IsEnabled(int index) { return this.IsDimmed(index); }
		bool IFileBacked.IsVisible(int index) { return this.IsLocked(index); }
	}
}
