/*
 * PageSetupProvider holds thirteen settings, numbered 0 to 12, for units, fonts, sizes, flags,
 * text values and a folder. The instance constructor copies a starting value for each setting from
 * FontFactory.Instance, passing a fallback for every read. ApplyValue writes an entry, GetOptions
 * reads it back and GetLabel names it, all keyed by the same index. The explicit interface members
 * at the end route to these methods. Changing the units or the folder also writes to
 * FontFactory.Instance and raises Notify, so other readers of that store see the change.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using TORVITRO;
using ICSharpCode.AvalonEdit.Document;
using System.Windows.Media;
using System.Threading;
using System.Globalization;

namespace Geometry
{
	public class PageSetupProvider : FontFactory, ItemNode, IValueProvider
	{
		/// <summary>
		/// Each setting is read from the shared store with a typed reader and a fallback, then held
		/// locally through SetValue. The fallbacks are true, 1, 12.0, 0.9, 0.7, false, a few
		/// strings, AppPaths.DefaultDirectory() and a path joined onto AppPaths.BaseDirectory().
		/// </summary>
		public PageSetupProvider()
		{
			FontFactory store = FontFactory.Instance;

			SetValue(StringDecoder.ResolveString(1296867181), store.ReadBool(StringDecoder.DecryptString(65597103), true));
			SetValue(StringDecoder.ResolveString2(2082973956), store.ReadInt(StringDecoder.Decode(1825513845), 1));
			SetValue(StringDecoder.DecryptString(65596936), store.ReadValue(StringDecoder.DecodeString(1266591738), StringDecoder.DecodeString2(673209736)));
			SetValue(StringDecoder.DecodeString4(877434292), store.ReadDouble(StringDecoder.DecodeString5(1122166504), 12.0e0));
			SetValue(StringDecoder.DecodeString5(1122166349), store.ReadDouble(StringDecoder.DecodeString3(1419167490), 0.9e0));
			SetValue(StringDecoder.DecodeString3(1419167547), store.ReadDouble(StringDecoder.ResolveString3(1195819992), 0.7e0));
			SetValue(StringDecoder.ResolveString3(1195819995), store.ReadBool(StringDecoder.DecodeString2(673209738), true));
			SetValue(StringDecoder.DecodeString5(1122166505), store.ReadBool(StringDecoder.DecodeString3(1419167546), true));
			SetValue(StringDecoder.DecodeString2(673209798), store.ReadBool(StringDecoder.DecodeString4(877434367), false));
			SetValue(StringDecoder.DecodeString3(1419167541), store.ReadValue(StringDecoder.ResolveString3(1195819829), StringDecoder.DecryptString(65597238)));
			SetValue(StringDecoder.DecodeString(1266591567), store.ReadValue(StringDecoder.ResolveString2(2082973894), StringDecoder.DecodeString4(877434034)));
			SetValue(StringDecoder.DecodeString5(1122166278), store.ReadValue(StringDecoder.DecodeString3(1419167422), StringDecoder.ResolveString(1296867048)));
			SetValue(StringDecoder.DecryptString(65596951), store.ReadValue(StringDecoder.DecodeString(1266591566), AppPaths.DefaultDirectory()));
			SetValue(StringDecoder.DecodeString4(877434350), store.ReadValue(StringDecoder.DecodeString5(1122166496), CuboidModel.Concat(AppPaths.BaseDirectory(), StringDecoder.DecodeString5(1122166506), 445, 470)));
		}

		/// <summary>
		/// A static constructor runs before the first instance is built and before any static
		/// member is used, so Bootstrap.Initialize always runs ahead of the instance constructor
		/// and the static helpers below.
		/// </summary>
		[System.Security.SecuritySafeCritical]
		static PageSetupProvider()
		{
			Bootstrap.Initialize();
		}

		public bool IsHidden(int index)
		{
			return false;
		}

		/// <summary>
		/// True only for index 12, the folder entry; IValueProvider.IsReadOnly routes here.
		/// </summary>
		public bool IsDefaultSize(int index)
		{
			return index == 12;
		}

		/// <summary>
		/// Stores the value for one index and returns whether the change was taken; unknown indices
		/// are ignored and still return true.
		/// </summary>
		public virtual bool ApplyValue(int index, object value)
		{
			switch (index)
			{
				case 0:
					SetValue(StringDecoder.ResolveString(1296867181), (bool)value);
					return true;
				// The value is an array whose first element is the chosen unit name. That name is
				// compared with the translated names of Millimeter and Inch, and the code stores 1
				// or 0. The unit side effects run only when the stored unit differs from the one
				// read on entry, so choosing the current unit again does nothing more.
				case 1:
				{
					GraphicsUnit previousUnit = (GraphicsUnit)GetValue(StringDecoder.DecodeString2(673209793), 1);
					string choice = (string)CurveGeometry.GetArrayValue((Array)value, 0, 696, 767);

					if (MeshBuilder.StringEquals(choice, Localizer.ResourceLookup.Translate(ValueConverter.ToText(GraphicsUnit.Millimeter, 768, 860)), 911, 932))
						SetValue(StringDecoder.DecodeString2(673209793), 1);
					if (MeshBuilder.StringEquals(choice, Localizer.ResourceLookup.Translate(ValueConverter.ToText(GraphicsUnit.Inch, 210, 142)), 72, 99))
						SetValue(StringDecoder.DecodeString4(877433856), 0);

					if (previousUnit != (GraphicsUnit)GetValue(StringDecoder.ResolveString3(1195819652), 1))
					{
						if ((GraphicsUnit)GetValue(StringDecoder.ResolveString2(2082973956), 1) == GraphicsUnit.Millimeter)
							CurveMath.UseMillimeters();
						else
							CurveMath.UseInches();

						// After CurveMath switches units, the two fixed sizes 297 and 210 are
						// multiplied by the new UnitScale. They are written to the shared store so
						// other readers pick up the converted values.
						FontFactory.Instance.SetValue(StringDecoder.DecodeString5(1122166507), 297d * CurveMath.UnitScale);
						FontFactory.Instance.SetValue(StringDecoder.Decode(1825513925), 210d * CurveMath.UnitScale);
						Notify(StringDecoder.DecodeString3(1419167525));
						Notify(StringDecoder.DecryptString(65597022));
					}
					return true;
				}
				case 2:
					SetValue(StringDecoder.DecodeString(1266591738), CurveGeometry.GetArrayValue((Array)value, 0, 953, 1022) as string);
					return true;
				case 3:
					if (ValueConverter2.ToDouble(value, 0d) > 0d)
						SetValue(StringDecoder.Decode(1825513924), ValueConverter2.ToDouble(value, 0d));
					return true;
				case 4:
					if (ValueConverter2.ToDouble(value, 0d) > 0d)
						SetValue(StringDecoder.DecodeString5(1122166349), ValueConverter2.ToDouble(value, 0d));
					return true;
				case 5:
					if (ValueConverter2.ToDouble(value, 0d) > 0d)
						SetValue(StringDecoder.Decode(1825513923), ValueConverter2.ToDouble(value, 0d));
					return true;
				case 6:
					SetValue(StringDecoder.ResolveString(1296867180), (bool)value);
					return true;
				case 7:
					SetValue(StringDecoder.DecodeString2(673209792), (bool)value);
					return true;
				// The flag is stored, but unlike the other cases the caller gets false back.
				case 8:
					SetValue(StringDecoder.Decode(1825513922), (bool)value);
					return false;
				case 9:
					SetValue(StringDecoder.ResolveString2(2082974131), ValueConverter.ToText(value, 383, 291));
					return true;
				case 10:
					SetValue(StringDecoder.ResolveString(1296867210), ValueConverter.ToText(value, 970, 918));
					return true;
				case 11:
					SetValue(StringDecoder.DecodeString(1266591565), ValueConverter.ToText(value, 950, 1002));
					return true;
				// The new folder is always stored. Only when Drill2.MatchesName returns true is a
				// target path built from it and offered to the user. The prompt text has two
				// placeholders, replaced with the target and the current stored value. The target
				// is saved locally and in the shared store, and Notify is raised, only on Yes.
				case 12:
				{
					string currentFolder = GetString(StringDecoder.Decode(1825513921));
					string newFolder = ValueConverter.ToText(value, 757, 681);
					SetValue(StringDecoder.DecodeString4(877434349), ValueConverter.ToText(value, 224, 188));

					if (Drill2.MatchesName(currentFolder, newFolder, 727, 752))
					{
						string target = CuboidModel.Concat(newFolder, StringDecoder.DecodeString5(1122166516), 321, 298);
						string previous = GetString(StringDecoder.DecodeString(1266591558));
						string message = Localizer.ResourceLookup.Translate(StringDecoder.DecodeString5(1122166517))
							.Replace(StringDecoder.DecodeString5(1122166705), target)
							.Replace(StringDecoder.ResolveString3(1195819994), previous);

						if (MessageBox.Show(message, StringDecoder.DecodeString4(877434034), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
						{
							SetValue(StringDecoder.ResolveString(1296867187), target);
							FontFactory.Instance.SetValue(StringDecoder.DecodeString2(673209795), target);
							Notify(StringDecoder.ResolveString(1296867187));
						}
					}
					return true;
				}
				default:
					return true;
			}
		}

		/// <summary>
		/// Returns the current value for an index. The units and font entries return arrays whose
		/// first slot is the current choice, followed by the candidates.
		/// </summary>
		public virtual object GetOptions(int index)
		{
			switch (index)
			{
				case 0:
					return GetBool(StringDecoder.ResolveString3(1195819997));
				// Slot 0 holds the translated name of the stored unit. Slots 1 and 2 are the fixed
				// choices, so the current unit also appears again among them.
				case 1:
				{
					string[] units = new string[3];
					units[0] = Localizer.ResourceLookup.Translate(ValueConverter.ToText((GraphicsUnit)GetInt(StringDecoder.Decode(1825513845)), 349, 257));
					units[1] = Localizer.ResourceLookup.Translate(ValueConverter.ToText(GraphicsUnit.Millimeter, 214, 138));
					units[2] = Localizer.ResourceLookup.Translate(ValueConverter.ToText(GraphicsUnit.Inch, 224, 188));
					return units;
				}
				// Slot 0 is left null while font names fill slots 1 and up. List.Sort with the
				// default comparer puts null first, so after the copy-back null sits in slot 0 and
				// is replaced by the current font. For example, families B and A give [null, B,
				// A], which sorts to [null, A, B] and becomes [current, A, B].
				case 2:
				{
					string[] names = new string[Fonts.SystemFontFamilies.Count + 1];
					int position = 1;
					foreach (FontFamily family in Fonts.SystemFontFamilies)
						names[position++] = GridRenderer.GetFontSource(family, 846, 794);

					List<string> sorted = new List<string>(names);
					sorted.Sort();

					position = 0;
					foreach (string name in sorted)
						names[position++] = name;

					names[0] = GetString(StringDecoder.DecodeString(1266591738));
					return names;
				}
				case 3:
					return GetDouble(StringDecoder.DecryptString(65597100));
				case 4:
					return GetDouble(StringDecoder.DecodeString4(877434293));
				case 5:
					return GetDouble(StringDecoder.ResolveString(1296867186));
				case 6:
					return GetBool(StringDecoder.DecodeString2(673209738));
				case 7:
					return GetBool(StringDecoder.Decode(1825513920));
				case 8:
					return GetBool(StringDecoder.ResolveString3(1195819845));
				case 9:
					return GetString(StringDecoder.ResolveString2(2082974131));
				case 10:
					return GetString(StringDecoder.ResolveString(1296867210));
				case 11:
					return GetString(StringDecoder.DecodeString(1266591565));
				case 12:
					return GetString(StringDecoder.Decode(1825513921));
				default:
					return null;
			}
		}

		/// <summary>
		/// Gives the label for each index 0 to 12, with a separate string for any other index.
		/// </summary>
		public virtual string GetLabel(int index)
		{
			switch (index)
			{
				case 0:
					return StringDecoder.DecryptString(65597101);
				case 1:
					return StringDecoder.DecodeString(1266591564);
				case 2:
					return StringDecoder.ResolveString2(2082974130);
				case 3:
					return StringDecoder.Decode(1825513951);
				case 4:
					return StringDecoder.ResolveString(1296867185);
				case 5:
					return StringDecoder.DecryptString(65597098);
				case 6:
					return StringDecoder.DecodeString(1266591563);
				case 7:
					return StringDecoder.ResolveString2(2082974129);
				case 8:
					return StringDecoder.Decode(1825513950);
				case 9:
					return StringDecoder.ResolveString(1296867184);
				case 10:
					return StringDecoder.DecryptString(65597099);
				case 11:
					return StringDecoder.DecodeString(1266591562);
				case 12:
					return StringDecoder.ResolveString2(2082974128);
				default:
					return StringDecoder.Decode(1825513560);
			}
		}

		/// <summary>
		/// The 13 here matches indices 0 to 12 in each switch, and IFontProvider.GetCount returns
		/// it.
		/// </summary>
		public virtual int GetDefaultIndex()
		{
			return 13;
		}

		public virtual bool IsReadOnly()
		{
			return false;
		}

		public virtual FontFamily GetFontFamily(int index)
		{
			return null;
		}

		/// <summary>
		/// These static helpers ignore key1 and key2 and only forward the call to the given object.
		/// </summary>
		internal static void SetThreadCulture(Thread thread, CultureInfo culture, int key1, int key2)
		{
			thread.CurrentCulture = culture;
		}

		internal static System.Windows.Size GetDesiredSize(UIElement element, int key1, int key2)
		{
			return element.DesiredSize;
		}

		internal static void DisposePen(System.Drawing.Pen pen, int key1, int key2)
		{
			pen.Dispose();
		}

		/// <summary>
		/// IFontProvider routes to the public virtual methods, so overrides in subclasses take
		/// effect through the interface. The index lists are always empty. IsModified reports the
		/// result of IsReadOnly, which is always false here.
		/// </summary>
		bool IFontProvider.SetValue(int index, object value) { return this.ApplyValue(index, value); }
		object IFontProvider.GetValue(int index) { return this.GetOptions(index); }
		int IFontProvider.GetCount() { return this.GetDefaultIndex(); }
		bool IFontProvider.IsModified() { return this.IsReadOnly(); }
		int[] IFontProvider.GetIndexList() { return new int[0]; }
		int[] IFontProvider.FormatHelper() { return new int[0]; }
		bool IValueProvider.IsReadOnly(int index) { return this.IsDefaultSize(index); }
	}
}
