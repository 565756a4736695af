/*
 * Holds nine application settings (one integer, two doubles, four colours and two flags) and
 * exposes them by numeric index. The constructor copies each value from the shared
 * SettingsStore2.FieldAccessor into this instance, falling back to built-in defaults. Afterwards,
 * callers read a value through ResolveDefault and write one through TryApply, and GetName supplies
 * each value's label. The interface members at the end forward to these virtual methods, so
 * overrides in a subclass also apply through the interfaces. A set of static helpers wraps
 * framework calls and gates each call on the XOR of two integer keys.
 */
using Microsoft.Win32;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Geometry
{
	public class AppSettings2 : SettingsStore2, IPathElement, IFileBacked
	{
		/// <summary>
		/// Only GetLevel and SetLevel touch this field; no other member here reads it.
		/// </summary>
		private int level;

		[System.Runtime.CompilerServices.SpecialName]
		public int GetLevel()
		{
			return this.level;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void SetLevel(int level)
		{
			this.level = level;
		}

		/// <summary>
		/// Nine values are loaded, each with a fallback default: the integer defaults to 250000,
		/// both doubles to 5000.0, and both flags to false. Two colour defaults come from
		/// BufferBase.ResolveNamedColor and two from ColorFactory.Create.
		/// </summary>
		public AppSettings2()
		{
			SettingsStore2 store = SettingsStore2.FieldAccessor;
			this.SetValue(StringDecoder.DecryptString2(687115447), store.GetInt(StringDecoder.DecodeString(540081862), 250000));
			this.SetValue(StringDecoder.DecryptString(1890623750), store.GetDouble(StringDecoder.Decrypt(957506455), 5000.0));
			this.SetValue(StringDecoder.Decrypt(957506454), store.GetDouble(StringDecoder.DecodeString5(1434660838), 5000.0));
			this.SetValue(StringDecoder.DecodeString5(1434660839), store.GetColor(StringDecoder.DecryptString2(687115446), BufferBase.ResolveNamedColor(570, 600)));
			this.SetValue(StringDecoder.DecodeString(540081761), store.GetColor(StringDecoder.DecryptString(1890623751), BufferBase.ResolveNamedColor(939, 961)));
			this.SetValue(StringDecoder.Decrypt(957506448), store.GetColor(StringDecoder.DecodeString5(1434660661), ColorFactory.Create(170, 170, 170, 78, 73)));
			this.SetValue(StringDecoder.DecodeString3(1540053175), store.GetColor(StringDecoder.ResolveString(1017064911), ColorFactory.Create(200, 200, 200, 652, 651)));
			this.SetValue(StringDecoder.DecryptString(1890623748), store.GetBool(StringDecoder.Decrypt(957506451), false));
			this.SetValue(StringDecoder.DecryptString2(687115400), store.GetBool(StringDecoder.DecodeString(540081760), false));
		}

		public virtual int[] GetChannels()
		{
			return new int[0];
		}

		public bool IsEnabled(int index)
		{
			return false;
		}

		public bool IsVisible(int index)
		{
			return false;
		}

		/// <summary>
		/// Index 0 accepts only a positive integer, and indexes 1 and 2 accept only positive
		/// doubles. A value that fails these checks is dropped without notice; for example, -3 at
		/// index 0 converts to -3, fails the check and stores nothing. Indexes 7 and 8 unbox the
		/// value directly, so any non-bool value throws. The method returns true in every case,
		/// even for dropped values and unknown indexes.
		/// </summary>
		public virtual bool TryApply(int index, object value)
		{
			switch (index)
			{
				case 0:
					if (ValueConverter2.ToInt(value, 0) > 0)
					{
						this.SetValue(StringDecoder.DecodeString3(1540053169), ValueConverter2.ToInt(value, 0));
					}
					break;
				case 1:
					if (ValueConverter2.ToDouble(value, 0.0) > 0.0)
					{
						this.SetValue(StringDecoder.DecryptString(1890623750), ValueConverter2.ToDouble(value, 0.0));
					}
					break;
				case 2:
					if (ValueConverter2.ToDouble(value, 0.0) > 0.0)
					{
						this.SetValue(StringDecoder.DecodeString6(224053953), ValueConverter2.ToDouble(value, 0.0));
					}
					break;
				case 3:
					this.SetValue(StringDecoder.DecodeString2(1906432527), ValueConverter.ToColor(value));
					break;
				case 4:
					this.SetValue(StringDecoder.DecodeString6(224053848), ValueConverter.ToColor(value));
					break;
				case 5:
					this.SetValue(StringDecoder.ResolveString(1017064529), ValueConverter.ToColor(value));
					break;
				case 6:
					this.SetValue(StringDecoder.DecodeString3(1540053175), ValueConverter.ToColor(value));
					break;
				case 7:
					this.SetValue(StringDecoder.DecodeString4(1467999142), (bool)value);
					break;
				case 8:
					this.SetValue(StringDecoder.DecodeString2(1906433020), (bool)value);
					break;
			}
			return true;
		}

		/// <summary>
		/// Despite its name, it returns the value currently stored for indexes 0 to 8, not the
		/// constructor's fallback. Any other index gives null.
		/// </summary>
		public virtual object ResolveDefault(int index)
		{
			switch (index)
			{
				case 0:
					return this.GetIntValue(StringDecoder.DecodeString2(1906433022));
				case 1:
					return this.GetDoubleValue(StringDecoder.DecryptString2(687115403));
				case 2:
					return this.GetDoubleValue(StringDecoder.DecodeString6(224053953));
				case 3:
					return this.GetColorValue(StringDecoder.DecodeString5(1434660839));
				case 4:
					return this.GetColorValue(StringDecoder.ResolveString(1017064525));
				case 5:
					return this.GetColorValue(StringDecoder.Decrypt(957506448));
				case 6:
					return this.GetColorValue(StringDecoder.DecodeString3(1540053175));
				case 7:
					return this.GetBoolValue(StringDecoder.DecryptString(1890623748));
				case 8:
					return this.GetBoolValue(StringDecoder.DecodeString4(1467999140));
				default:
					return null;
			}
		}

		/// <summary>
		/// Any index outside 0 to 8 gets the same fallback label.
		/// </summary>
		public virtual string GetName(int index)
		{
			switch (index)
			{
				case 0:
					return StringDecoder.DecryptString2(687115405);
				case 1:
					return StringDecoder.DecodeString(540081775);
				case 2:
					return StringDecoder.DecryptString(1890623749);
				case 3:
					return StringDecoder.Decrypt(957506450);
				case 4:
					return StringDecoder.DecodeString5(1434660835);
				case 5:
					return StringDecoder.DecryptString2(687115453);
				case 6:
					return StringDecoder.DecodeString(540081787);
				case 7:
					return StringDecoder.DecryptString(1890623746);
				case 8:
					return StringDecoder.Decrypt(957506445);
				default:
					return StringDecoder.DecodeString5(1434660460);
			}
		}

		/// <summary>
		/// Returns 9, one more than the highest index (8) handled by TryApply, ResolveDefault and
		/// GetName. IFontProvider.GetCount reports this number.
		/// </summary>
		public virtual int GetPriority()
		{
			return 9;
		}

		public virtual bool IsReady()
		{
			return false;
		}

		public virtual FontFamily GetFontFamily(int index)
		{
			return null;
		}

		[System.Security.SecuritySafeCritical]
		static AppSettings2()
		{
			StringDecoder.Initialize();
		}

		/// <summary>
		/// Returns only when key1 XOR key2 equals 35. With any other pair, the empty loop never
		/// ends, so callers must pass a matching pair.
		/// </summary>
		internal static char[] GetInvalidNameChars(int key1, int key2)
		{
			while ((key1 ^ key2) != 35)
			{
			}
			return Path.GetInvalidFileNameChars();
		}

		internal static ItemCollection GetItems(ItemsControl control, int key1, int key2)
		{
			while ((key1 ^ key2) != 98)
			{
			}
			return control.Items;
		}

		/// <summary>
		/// When key1 XOR key2 is 56, sets the column. When it is 57, sets the column span instead.
		/// For example, keys 60 and 4 give 56, so SetColumn is used. Any other result keeps the
		/// loop running.
		/// </summary>
		internal static void SetGridColumn(UIElement element, int value, int key1, int key2)
		{
			while (true)
			{
				switch (key1 ^ key2)
				{
					case 57:
						Grid.SetColumnSpan(element, value);
						return;
					case 56:
						Grid.SetColumn(element, value);
						return;
				}
			}
		}

		/// <summary>
		/// Either 120 or 121 as key1 XOR key2 leads to the same SetValue call.
		/// </summary>
		internal static void SetPropertyValue(DependencyObject target, DependencyProperty property, object value, int key1, int key2)
		{
			while (true)
			{
				switch (key1 ^ key2)
				{
					case 121:
					case 120:
						target.SetValue(property, value);
						return;
				}
			}
		}

		/// <summary>
		/// Assigns the header only once key1 XOR key2 equals 2.
		/// </summary>
		internal static void SetHeader(HeaderedContentControl control, object header, int key1, int key2)
		{
			while ((key1 ^ key2) != 2)
			{
			}
			control.Header = header;
		}

		/// <summary>
		/// Each IFontProvider member forwards to a public virtual method, so an override of that
		/// method also changes what the interface returns.
		/// </summary>
		bool IFontProvider.SetValue(int index, object value) { return this.TryApply(index, value); }
		object IFontProvider.GetValue(int index) { return this.ResolveDefault(index); }
		string IFontProvider.GetLabel(int index) { return this.GetName(index); }
		int IFontProvider.GetCount() { return this.GetPriority(); }
		bool IFontProvider.IsModified() { return this.IsReady(); }
		int[] IFontProvider.GetIndexList() { return this.GetChannels(); }

		/// <summary>
		/// Always returns an empty array and has no virtual method behind it.
		/// </summary>
		int[] IFontProvider.FormatHelper() { return new int[0]; }
		/// <summary>
		/// Both IFileBacked queries forward to IsEnabled and IsVisible, so both report false for
		/// every index.
		/// </summary>
		bool IFileBacked.IsLinkItem(int index) { return this.IsEnabled(index); }
		bool IFileBacked.IsGroupItem(int index) { return this.IsVisible(index); }
	}
}
