/*
 * Keeps keys and values in two parallel ArrayLists, pairing a key with the value at the same
 * index, and reads them by position or by key. SetValue changes an existing entry in place,
 * skipping unchanged values, letting valueChanging subscribers cancel and then notifying
 * valueChanged; unknown keys go through Insert, which raises itemAdded. Enumeration and CopyTo
 * yield keys.
 */
using System;
using System.Collections;

namespace Geometry
{
	[System.Reflection.DefaultMember("Item")]
	public class PairedItemCollection : ICollection, IEnumerable
	{
		/// <summary>
		/// Index i of keyList pairs with index i of valueList; each insertion and clear touches
		/// both lists to keep them aligned.
		/// </summary>
		protected ArrayList keyList;

		protected ArrayList valueList;

		private ItemChangedHandler itemAdded;

		private ItemChangedHandler valueChanged;

		/// <summary>
		/// Raised before a value is replaced; a subscriber setting Handled on the args cancels the
		/// change.
		/// </summary>
		private ItemChangedHandler valueChanging;

		public PairedItemCollection()
		{
			this.keyList = new ArrayList();
			this.valueList = new ArrayList();
		}

		public int Count
		{
			get
			{
				return ViewportController.CountOf(this.keyList, 105, 59);
			}
		}

		public object GetValueAt(int index)
		{
			if (index <= -1)
			{
				return null;
			}
			// Out-of-range indexes, negative or past the value count, return null instead of
			// throwing.
			if (index >= ViewportController.CountOf(this.valueList, 156, 206))
			{
				return null;
			}
			return SlideGroup.ItemAt(this.valueList, index, 215, 218);
		}

		public object GetValueByKey(object key)
		{
			int index = ToolTipSlider.FindOrAppend(this.keyList, key, 511, 396);
			if (index <= -1)
			{
				return null;
			}
			return SlideGroup.ItemAt(this.valueList, index, 463, 450);
		}

		public void SetValue(object key, object value)
		{
			ValueChangedArgs args = null;
			int index = -1;
			try
			{
				index = ToolTipSlider.FindOrAppend(this.keyList, key, 1019, 904);
				if (index == -1)
				{
					this.Insert(key, value);
					return;
				}
				// No event fires when the value is unchanged: both null, or the stored value
				// non-null and ObjectsEqual to the new one.
				if (SlideGroup.ItemAt(this.valueList, index, 635, 630) == null && value == null)
				{
					return;
				}
				if (SlideGroup.ItemAt(this.valueList, index, 936, 933) != null && ResourceReader.ObjectsEqual(SlideGroup.ItemAt(this.valueList, index, 550, 555), value, 122, 14))
				{
					return;
				}
				if (this.valueChanging != null)
				{
					// Example: key a at index 2 holding 5, set to 7, passes index 2, key a, new
					// value 7 and old value 5.
					args = new ValueChangedArgs(index, SlideGroup.ItemAt(this.keyList, index, 165, 168), value, SlideGroup.ItemAt(this.valueList, index, 236, 225));
					this.valueChanging(this, args);
					if (args.Handled)
					{
						return;
					}
				}
				ContourSet.SetListItem(this.valueList, index, value, 485, 483);
				// A failing valueChanged handler is logged and swallowed after the new value is
				// already stored, so the outer catch doesn't add a second entry.
				try
				{
					if (this.valueChanged != null)
					{
						this.valueChanged(this, new ValueChangedArgs(index, key, value));
					}
				}
				catch (Exception ex)
				{
					FileLogger.Acknowledge(StringDecoder.DecodeString4(978986901) + ex.Message);
				}
			}
			catch (Exception)
			{
				// Any exception from the lookup, the valueChanging handler or storing falls back
				// to appending the pair as a new entry.
				this.Insert(key, value);
			}
		}

		public object GetByIndex(int index)
		{
			if (index <= -1)
			{
				return null;
			}
			// Returns the key, not the value, at the index; the bound is checked against the value
			// list's count.
			if (index >= ViewportController.CountOf(this.valueList, 57, 107))
			{
				return null;
			}
			return SlideGroup.ItemAt(this.keyList, index, 571, 566);
		}

		// The enumerator's element: the key at the index, the same elements CopyTo copies.
		public object GetItem(int index)
		{
			return this.GetByIndex(index);
		}

		public int IndexOfKey(object key)
		{
			return ToolTipSlider.FindOrAppend(this.keyList, key, 173, 222);
		}

		public object[] GetKeys()
		{
			return GraphNode.ToObjectArray(this.keyList, 207, 213);
		}

		public object[] GetValues()
		{
			return GraphNode.ToObjectArray(this.valueList, 849, 843);
		}

		public void Insert(object key, object value)
		{
			ToolTipSlider.FindOrAppend(this.keyList, key, 482, 406);
			int index = ToolTipSlider.FindOrAppend(this.valueList, value, 111, 27);
			if (this.itemAdded != null)
			{
				this.itemAdded(this, new ValueChangedArgs(index, key, value));
			}
		}

		public void Add(object key)
		{
			ToolTipSlider.FindOrAppend(this.keyList, key, 633, 525);
			// A key added without a value gets a null placeholder so both lists stay the same
			// length.
			int index = ToolTipSlider.FindOrAppend(this.valueList, null, 755, 647);
			if (this.itemAdded != null)
			{
				this.itemAdded(this, new ValueChangedArgs(index, key, null));
			}
		}

		public void Clear()
		{
			ApplicationHelpers.ClearArrayList(this.keyList, 35, 104);
			this.valueList.Clear();
		}

		public object SyncRoot
		{
			get
			{
				return this;
			}
		}

		public bool IsSynchronized
		{
			get
			{
				return false;
			}
		}

		public IEnumerator GetEnumerator()
		{
			return new PageEnumerator(this);
		}

		public void CopyTo(Array array, int index)
		{
			CompareWindow.CopyListTo(this.keyList, array, index, 480, 511);
		}

		internal static double GetX(ref System.Windows.Point point, int code1, int code2)
		{
			return point.X;
		}

		internal static System.Windows.Media.Media3D.Vector3D Subtract(System.Windows.Media.Media3D.Vector3D first, System.Windows.Media.Media3D.Vector3D second, int code1, int code2)
		{
			return first - second;
		}

		internal static double GetWidth(ref PdfSharp.Drawing.XSize size, int code1, int code2)
		{
			return size.Width;
		}

		internal static void SetPrinterSettings(System.Drawing.Printing.PrintDocument document, System.Drawing.Printing.PrinterSettings settings, int code1, int code2)
		{
			document.PrinterSettings = settings;
		}
	}
}
