/*
 * Edits twelve allocator and device settings as rows of a property editor, each row addressed by
 * an index from 0 to 11. The constructor seeds the fields from an Allocator. TryParseArgument
 * writes an edited row back into its field, BuildArguments turns a field into what the row shows,
 * and GetArgumentName gives the row's label. Rows 0, 3, 6, 8 and 10 are port pickers whose
 * numbered choices run from 1 to the device's write-port count, rows 1, 7, 9 and 11 are choices
 * stored as 1 or 0, and rows 2, 4 and 5 hold doubles. The explicit IFontProvider members pass each
 * call on to these public methods.
 */
using System;
using System.Windows.Input;
using System.Windows.Media;

namespace Geometry
{
	public class CommandOptions : ItemNode
	{
		/// <summary>
		/// Read only in the constructor, which copies its settings into the fields below; later
		/// edits change these fields, not the allocator.
		/// </summary>
		private Allocator allocator;
		/// <summary>
		/// Supplies GetWritePortCount each time BuildArguments builds a picker row, so the numbered
		/// choices follow the device's count at that moment rather than a count taken at
		/// construction.
		/// </summary>
		private MotionDeviceBase device;
		private int selectedIndex;
		/// <summary>
		/// The constructor leaves this at 0, and only row 3 of TryParseArgument changes it;
		/// GetOtherIndex reads it.
		/// </summary>
		private int otherIndex;
		private int rowIndex;
		private int columnIndex;
		private int lineIndex;
		/// <summary>
		/// This field, isVisible, isLocked and isActive start as allocator counts (Iterations,
		/// Substeps, RelaxIterations, SolveIterations), but their rows only ever write 1 or 0 back,
		/// and their displays test for exactly 1.
		/// </summary>
		private int isEnabled;
		private double scaleX;
		private double scaleY;
		private double offsetX;
		private double offsetY;
		private int isVisible;
		private int isLocked;
		private int isActive;
		private double weight;

		public int GetSelectedIndex()
		{
			return selectedIndex;
		}
		public void SetSelectedIndex(int value)
		{
			selectedIndex = value;
		}
		public double GetWeight()
		{
			return weight;
		}
		public void SetWeight(double value)
		{
			weight = value;
		}
		public int GetRowIndex()
		{
			return rowIndex;
		}
		public void SetRowIndex(int value)
		{
			rowIndex = value;
		}
		public int GetIsEnabled()
		{
			return isEnabled;
		}
		public void SetIsEnabled(int value)
		{
			isEnabled = value;
		}
		public int GetIsVisible()
		{
			return isVisible;
		}
		public void SetIsVisible(int value)
		{
			isVisible = value;
		}
		public double GetScaleX()
		{
			return scaleX;
		}
		public void SetScaleX(double value)
		{
			scaleX = value;
		}
		public double GetScaleY()
		{
			return scaleY;
		}
		public void SetScaleY(double value)
		{
			scaleY = value;
		}
		public double GetOffsetX()
		{
			return offsetX;
		}
		public void SetOffsetX(double value)
		{
			offsetX = value;
		}
		public double GetOffsetY()
		{
			return offsetY;
		}
		public void SetOffsetY(double value)
		{
			offsetY = value;
		}
		public int GetColumnIndex()
		{
			return columnIndex;
		}
		public void SetColumnIndex(int value)
		{
			columnIndex = value;
		}
		public int GetLineIndex()
		{
			return lineIndex;
		}
		public void SetLineIndex(int value)
		{
			lineIndex = value;
		}
		public int GetIsLocked()
		{
			return isLocked;
		}
		public void SetIsLocked(int value)
		{
			isLocked = value;
		}
		public int GetIsActive()
		{
			return isActive;
		}
		public void SetIsActive(int value)
		{
			isActive = value;
		}
		public int GetOtherIndex()
		{
			return otherIndex;
		}
		public CommandOptions(Allocator allocator, MotionDeviceBase device)
		{
			this.allocator = allocator;
			this.device = device;
			// The allocator values are copied as they are, with no shift; afterwards the picker
			// rows store zero-based positions, with -1 for the non-numeric choice.
			selectedIndex = allocator.SelectedIndex;
			rowIndex = allocator.FirstPinIndex;
			columnIndex = allocator.AnchorIndexA;
			lineIndex = allocator.AnchorIndexB;
			isEnabled = allocator.Iterations;
			scaleX = allocator.WindX;
			scaleY = allocator.WindY;
			offsetX = allocator.WindZ;
			offsetY = allocator.WindBias;
			isVisible = allocator.Substeps;
			isLocked = allocator.RelaxIterations;
			isActive = allocator.SolveIterations;
			weight = allocator.GravityScale;
		}
		/// <summary>
		/// The row index selects which field the edited value goes to, and an index outside 0 to 11
		/// changes nothing. Returns false on every path. Picker and choice rows cast value to
		/// string[] and read its first element, so a value of another type throws
		/// InvalidCastException and an empty array throws IndexOutOfRangeException.
		/// </summary>
		public bool TryParseArgument(int index, object value)
		{
			switch (index)
			{
			case 0:
				{
					// When Drill2.MatchesName reports a match against the decoded entry, the text
					// goes to AssimpModel.ParseIntValue and one is subtracted, so a parsed 3
					// stores 2; otherwise -1 is stored. Rows 3, 6 and 8 follow the same pattern.
					string text = ((string[])value)[0];
					if (Drill2.MatchesName(text, StringDecoder.ResolveString2(2082973737), 630, 593))
					{
						selectedIndex = AssimpModel.ParseIntValue(text, 426, 405) - 1;
					}
					else
					{
						selectedIndex = -1;
					}
					break;
				}
			case 1:
				{
					string text = ((string[])value)[0];
					// The chosen text is compared with a translated string: a match stores 1 and
					// any other text stores 0, so the result depends on the current translation.
					if (MeshBuilder.StringEquals(text, Localizer.ResourceLookup.Translate(StringDecoder.DecryptString(65597436)), 769, 810))
					{
						isEnabled = 1;
					}
					else
					{
						isEnabled = 0;
					}
					break;
				}
			case 2:
				weight = MeshBuilder.AbsoluteValue(ValueConverter2.ToDouble(value, weight), 519, 541);
				break;
			case 3:
				{
					string text = ((string[])value)[0];
					if (Drill2.MatchesName(text, StringDecoder.DecodeString3(1419167300), 675, 644))
					{
						otherIndex = AssimpModel.ParseIntValue(text, 512, 575) - 1;
					}
					else
					{
						otherIndex = -1;
					}
					break;
				}
			case 4:
				offsetX = MeshBuilder.AbsoluteValue(ValueConverter2.ToDouble(value, offsetX), 528, 522);
				break;
			case 5:
				offsetY = MeshBuilder.AbsoluteValue(ValueConverter2.ToDouble(value, offsetY), 940, 950);
				break;
			case 6:
				{
					string text = ((string[])value)[0];
					if (Drill2.MatchesName(text, StringDecoder.Decode(1825513560), 78, 105))
					{
						rowIndex = AssimpModel.ParseIntValue(text, 605, 610) - 1;
					}
					else
					{
						rowIndex = -1;
					}
					break;
				}
			case 7:
				{
					string text = ((string[])value)[0];
					if (MeshBuilder.StringEquals(text, Localizer.ResourceLookup.Translate(StringDecoder.Decode(1825513621)), 611, 584))
					{
						isVisible = 1;
					}
					else
					{
						isVisible = 0;
					}
					break;
				}
			case 8:
				{
					string text = ((string[])value)[0];
					if (Drill2.MatchesName(text, StringDecoder.DecodeString2(673209530), 310, 273))
					{
						lineIndex = AssimpModel.ParseIntValue(text, 3, 60) - 1;
					}
					else
					{
						lineIndex = -1;
					}
					break;
				}
			case 9:
				{
					string text = ((string[])value)[0];
					if (MeshBuilder.StringEquals(text, Localizer.ResourceLookup.Translate(StringDecoder.ResolveString2(2082973932)), 836, 879))
					{
						isActive = 1;
					}
					else
					{
						isActive = 0;
					}
					break;
				}
			case 10:
				{
					string text = ((string[])value)[0];
					// Unlike the other picker rows, the text is compared with plain inequality and
					// parsed with int.Parse. That call throws FormatException for text that is not
					// an integer and OverflowException for a number outside the int range. An
					// input of "5" stores 4.
					if (text != StringDecoder.DecodeString3(1419167300))
					{
						columnIndex = int.Parse(text) - 1;
					}
					else
					{
						columnIndex = -1;
					}
					break;
				}
			case 11:
				{
					string text = ((string[])value)[0];
					// Plain string equality is ordinal, so the text must match the translation
					// exactly, including case, for isLocked to become 1.
					if (text == Localizer.ResourceLookup.Translate(StringDecoder.ResolveString(1296866878)))
					{
						isLocked = 1;
					}
					else
					{
						isLocked = 0;
					}
					break;
				}
			}
			return false;
		}
		/// <summary>
		/// Builds the row's display value from the current fields only and reads nothing from the
		/// allocator. Picker rows return a string array, choice rows a three-element string array
		/// and numeric rows the boxed double. An index outside 0 to 11 returns null.
		/// </summary>
		public object BuildArguments(int index)
		{
			switch (index)
			{
			case 0:
				{
					// Slot 0 holds the current choice, slot 1 a fixed non-numeric entry, and slots
					// 2 onward the numbers 1 to count. For example, with 4 write ports and
					// selectedIndex 2 there are six items: items[0] is "3" and items[2] to
					// items[5] are "1" to "4". With 0 ports only the two fixed slots exist.
					string[] items = new string[device.GetWritePortCount() + 2];
					// -1, or an index above the port count, shows the fixed entry in slot 0
					// instead of a number.
					if (selectedIndex == -1 || selectedIndex > device.GetWritePortCount())
					{
						items[0] = StringDecoder.ResolveString2(2082973737);
					}
					else
					{
						items[0] = (selectedIndex + 1).ToString();
					}
					items[1] = StringDecoder.ResolveString2(2082973737);
					for (int i = 0; i < device.GetWritePortCount(); i++)
					{
						items[i + 2] = (i + 1).ToString();
					}
					return items;
				}
			case 1:
				{
					string[] items = new string[3];
					// Slot 0 is the translated text of the current state. Because the test is for
					// exactly 1, any other stored number, such as an allocator count copied at
					// construction, shows the first text. Slots 1 and 2 are the translated entries
					// offered.
					if (isEnabled != 1)
					{
						items[0] = Localizer.ResourceLookup.Translate(StringDecoder.ResolveString2(2082973923));
					}
					else
					{
						items[0] = Localizer.ResourceLookup.Translate(StringDecoder.ResolveString2(2082973932));
					}
					items[1] = Localizer.ResourceLookup.Translate(StringDecoder.DecryptString(65597437));
					items[2] = Localizer.ResourceLookup.Translate(StringDecoder.Decode(1825513621));
					return items;
				}
			case 2:
				return weight;
			case 3:
				{
					string[] items = new string[device.GetWritePortCount() + 2];
					if (otherIndex == -1 || otherIndex > device.GetWritePortCount())
					{
						items[0] = StringDecoder.ResolveString2(2082973737);
					}
					else
					{
						items[0] = (otherIndex + 1).ToString();
					}
					items[1] = StringDecoder.ResolveString2(2082973737);
					for (int i = 0; i < device.GetWritePortCount(); i++)
					{
						items[i + 2] = (i + 1).ToString();
					}
					return items;
				}
			case 4:
				return offsetX;
			case 5:
				return offsetY;
			case 6:
				{
					string[] items = new string[device.GetWritePortCount() + 2];
					// Same layout as row 0, although the fallback text in slot 0 here, and slot 1
					// in rows 8 and 10, come from different decoded entries.
					if (rowIndex == -1 || rowIndex > device.GetWritePortCount())
					{
						items[0] = StringDecoder.DecryptString(65597238);
					}
					else
					{
						items[0] = (rowIndex + 1).ToString();
					}
					items[1] = StringDecoder.ResolveString2(2082973737);
					for (int i = 0; i < device.GetWritePortCount(); i++)
					{
						items[i + 2] = (i + 1).ToString();
					}
					return items;
				}
			case 7:
				{
					string[] items = new string[3];
					if (isVisible != 1)
					{
						items[0] = Localizer.ResourceLookup.Translate(StringDecoder.DecodeString5(1122166708));
					}
					else
					{
						items[0] = Localizer.ResourceLookup.Translate(StringDecoder.ResolveString2(2082973932));
					}
					items[1] = Localizer.ResourceLookup.Translate(StringDecoder.ResolveString2(2082973923));
					items[2] = Localizer.ResourceLookup.Translate(StringDecoder.DecodeString2(673209454));
					return items;
				}
			case 8:
				{
					string[] items = new string[device.GetWritePortCount() + 2];
					if (lineIndex == -1 || lineIndex > device.GetWritePortCount())
					{
						items[0] = StringDecoder.DecodeString(1266591437);
					}
					else
					{
						items[0] = (lineIndex + 1).ToString();
					}
					items[1] = StringDecoder.Decode(1825513560);
					for (int i = 0; i < device.GetWritePortCount(); i++)
					{
						items[i + 2] = (i + 1).ToString();
					}
					return items;
				}
			case 9:
				{
					string[] items = new string[3];
					if (isActive != 1)
					{
						items[0] = Localizer.ResourceLookup.Translate(StringDecoder.DecodeString3(1419167366));
					}
					else
					{
						items[0] = Localizer.ResourceLookup.Translate(StringDecoder.Decode(1825513621));
					}
					items[1] = Localizer.ResourceLookup.Translate(StringDecoder.Decode(1825513620));
					items[2] = Localizer.ResourceLookup.Translate(StringDecoder.DecodeString4(877433862));
					return items;
				}
			case 10:
				{
					string[] items = new string[device.GetWritePortCount() + 2];
					if (columnIndex == -1 || columnIndex > device.GetWritePortCount())
					{
						items[0] = StringDecoder.ResolveString2(2082973737);
					}
					else
					{
						items[0] = (columnIndex + 1).ToString();
					}
					items[1] = StringDecoder.ResolveString(1296867048);
					for (int i = 0; i < device.GetWritePortCount(); i++)
					{
						items[i + 2] = (i + 1).ToString();
					}
					return items;
				}
			case 11:
				{
					string[] items = new string[3];
					if (isLocked != 1)
					{
						items[0] = Localizer.ResourceLookup.Translate(StringDecoder.ResolveString3(1195819668));
					}
					else
					{
						items[0] = Localizer.ResourceLookup.Translate(StringDecoder.ResolveString(1296866878));
					}
					items[1] = Localizer.ResourceLookup.Translate(StringDecoder.ResolveString(1296866876));
					items[2] = Localizer.ResourceLookup.Translate(StringDecoder.DecodeString5(1122166709));
					return items;
				}
			default:
				return null;
			}
		}
		/// <summary>
		/// Returns the label for each row. Only row 2's label is built from parts: a setting read
		/// from FontFactory.Api, defaulting to true, picks which suffix TextFormatter.Concat
		/// appends. Other rows return fixed decoded strings, and any unknown index gets a fallback
		/// label.
		/// </summary>
		public string GetArgumentName(int index)
		{
			// The setting is read on every call, even for rows that do not use the suffix.
			bool flag = FontFactory.Api.GetBool(StringDecoder.DecodeString(1266591259), true);
			string text = StringDecoder.Decode(1825513493);
			if (!flag)
			{
				text = StringDecoder.DecodeString4(877433861);
			}
			switch (index)
			{
			case 0:
				return StringDecoder.DecodeString2(673209449);
			case 1:
				return StringDecoder.DecodeString4(877433860);
			case 2:
				return TextFormatter.Concat(Localizer.ResourceLookup.Translate(StringDecoder.Decode(1825513619)), StringDecoder.Decode(1825513623), text, 260, 364);
			case 3:
				return StringDecoder.DecryptString(65597434);
			case 4:
				return StringDecoder.DecodeString(1266591258);
			case 5:
				return StringDecoder.ResolveString2(2082973922);
			case 6:
				return StringDecoder.Decode(1825513618);
			case 7:
				return StringDecoder.ResolveString(1296866819);
			case 8:
				return StringDecoder.DecryptString(65597435);
			case 9:
				return StringDecoder.DecodeString(1266591257);
			case 10:
				return StringDecoder.ResolveString2(2082973921);
			case 11:
				return StringDecoder.Decode(1825513617);
			default:
				return StringDecoder.ResolveString(1296867048);
			}
		}
		/// <summary>
		/// Row count reported through GetCount. It must match the 0 to 11 cases handled by the
		/// three switch methods, so adding a row means raising this value and adding a case to each
		/// switch.
		/// </summary>
		public int GetPriority()
		{
			return 12;
		}
		public bool IsReadOnly()
		{
			return false;
		}
		public System.Windows.Media.FontFamily GetFontFamily(int index)
		{
			// Returns null for every row index.
			return null;
		}

		internal static float ConvertToFloat(object value, int key1, int key2)
		{
			// Both key arguments are ignored; the value goes straight to Convert.ToSingle, which
			// returns 0 for null and throws on a value it cannot convert.
			return Convert.ToSingle(value);
		}

		internal static ModifierKeys GetModifierKeys(int key1, int key2)
		{
			// Both key arguments are ignored; the result is the WPF keyboard modifier state at the
			// moment of the call.
			return Keyboard.Modifiers;
		}

		// The property editor reads the rows through IFontProvider; the slots pass on to this class's
		// own members. No row is hidden or preselected.
		bool IFontProvider.SetValue(int index, object value)
		{
			return this.TryParseArgument(index, value);
		}
		object IFontProvider.GetValue(int index)
		{
			return this.BuildArguments(index);
		}
		string IFontProvider.GetLabel(int index)
		{
			return this.GetArgumentName(index);
		}
		/// <summary>
		/// Reports the 12 from GetPriority, so the editor asks for indices 0 through 11.
		/// </summary>
		int IFontProvider.GetCount()
		{
			return this.GetPriority();
		}
		bool IFontProvider.IsModified()
		{
			// Reports IsReadOnly's result, which is false.
			return this.IsReadOnly();
		}
		int[] IFontProvider.GetIndexList()
		{
			return new int[0];
		}
		int[] IFontProvider.FormatHelper()
		{
			return new int[0];
		}
	}
}
