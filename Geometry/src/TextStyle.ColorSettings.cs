/*
 * Keeps two color settings, numbered 0 and 1, in a settings object seeded from the shared
 * SettingsStore2.FieldAccessor store with gray defaults. Callers set and read the colors by
 * number, and the forwarding interface members at the end route to the same methods. The class
 * also has small static helpers for WPF text, range controls and Direct3D 9 sampler state.
 */
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;

namespace Geometry
{
	public class TextStyle : SettingsStore2, IPathElement, IFileBacked
	{
		/// <summary>
		/// The defaults are gray: color 0 is (170, 170, 170) and color 1 is (200, 200, 200). Each
		/// applies only when the store lacks its own entry.
		/// </summary>
		public TextStyle()
		{
			SettingsStore2 store = SettingsStore2.FieldAccessor;
			base.SetValue(StringDecoder.Decrypt(957506463), store.Get(StringDecoder.DecodeString5(1434660660), ColorFactory.FromRgb(170, 170, 170, 570, 573)));
			base.SetValue(StringDecoder.DecodeString3(1540053181), store.Get(StringDecoder.ResolveString(1017064900), ColorFactory.FromRgb(200, 200, 200, 939, 940)));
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
		/// This check and IsCollapsed return false for every number, so no item is reported hidden
		/// or collapsed.
		/// </summary>
		public bool IsHidden(int id)
		{
			return false;
		}

		public bool IsCollapsed(int id)
		{
			return false;
		}

		/// <summary>
		/// Values pass through ValueConverter.ToColor before storage. The method returns true even
		/// for numbers other than 0 and 1, which change nothing.
		/// </summary>
		public virtual bool ApplyValue(int id, object value)
		{
			switch (id)
			{
			case 0:
				base.SetValue(StringDecoder.DecodeString4(1467999160), ValueConverter.ToColor(value));
				break;
			case 1:
				base.SetValue(StringDecoder.DecodeString2(1906433006), ValueConverter.ToColor(value));
				break;
			}
			return true;
		}

		/// <summary>
		/// Numbers other than 0 and 1 return null.
		/// </summary>
		public virtual object GetValue(int id)
		{
			switch (id)
			{
			case 0:
				return GetColor(StringDecoder.DecryptString2(687115450));
			case 1:
				return GetColor(StringDecoder.DecodeString6(224053929));
			}
			return null;
		}

		/// <summary>
		/// Any other number gets one fallback label.
		/// </summary>
		public virtual string GetName(int id)
		{
			switch (id)
			{
			case 0:
				return StringDecoder.DecryptString2(687115453);
			case 1:
				return StringDecoder.DecodeString(540081787);
			}
			return StringDecoder.DecryptString(1890623625);
		}

		/// <summary>
		/// This is 2, the count of color numbers, and the interface exposes it as GetCount.
		/// </summary>
		public virtual int GetLevel()
		{
			return 2;
		}

		public virtual bool IsSupported()
		{
			return false;
		}

		public virtual FontFamily GetFontFamily(int id)
		{
			return null;
		}

		/// <summary>
		/// This runs before any key decoding in the instance constructor.
		/// </summary>
		[System.Security.SecuritySafeCritical]
		static TextStyle()
		{
			StringDecoder.Initialize();
		}

		/// <summary>
		/// Returns the run's Typeface. The next two helpers return a RangeBase's Value and one
		/// Direct3D 9 sampler state read from the device.
		/// </summary>
		internal static Typeface GetTypeface(TextRunProperties properties, int key1, int key2)
		{
			return properties.Typeface;
		}

		internal static double GetRangeValue(RangeBase range, int key1, int key2)
		{
			return range.Value;
		}

		internal static int ReadSamplerState(SlimDX.Direct3D9.Device device, int sampler, SlimDX.Direct3D9.SamplerState state, int key1, int key2)
		{
			return device.GetSamplerState(sampler, state);
		}

		/// <summary>
		/// These members forward to the public virtual methods. The four IFileBacked checks all
		/// return false.
		/// </summary>
		bool IFontProvider.SetValue(int index, object value) { return this.ApplyValue(index, value); }
		string IFontProvider.GetLabel(int index) { return this.GetName(index); }
		int IFontProvider.GetCount() { return this.GetLevel(); }
		bool IFontProvider.IsModified() { return this.IsSupported(); }
		int[] IFontProvider.GetIndexList() { return this.GetSupportedIds(); }
		int[] IFontProvider.FormatHelper() { return this.GetRequiredIds(); }
		bool IFileBacked.IsLinkItem(int index) { return this.IsHidden(index); }
		bool IFileBacked.IsGroupItem(int index) { return this.IsCollapsed(index); }
		bool IFileBacked.IsEnabled(int index) { return this.IsHidden(index); }
		bool IFileBacked.IsVisible(int index) { return this.IsCollapsed(index); }
	}
}
