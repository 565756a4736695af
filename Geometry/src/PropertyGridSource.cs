/*
 * Lets a property grid edit a motion: row 0 is a selector whose value lists the available motions
 * as joined manufacturer and model labels, and rows from 1 forward to the motion's own properties.
 * Reading and writing row 0 change the allocator's attached row 0, so the grid's reads have side
 * effects. The IFontProvider members forward to the public methods.
 */
using System;
 

using TORVITRO.Motion;

namespace Geometry
{
    public class PropertyGridSource : BaseRecordSource
    {
        /// <summary>
        /// Supplies the values, labels and count for every grid row after the selector row.
        /// </summary>
        IMotion motion;

		/// <summary>
		/// Shared with callers; holds the attached rows and the list of motions that can be chosen.
		/// </summary>
		private Allocator allocator;

		public PropertyGridSource(Allocator allocator, IMotion motion)
		{
			this.motion = motion;

			this.allocator = allocator;
		}

		/// <summary>
		/// For row 0, value must be a string array whose first element is the chosen label. Returns
		/// false on every path.
		/// </summary>
		public bool SetPropertyValue(int index, object value)
		{
			if (index != 0)
			{
				// settings
				this.motion.SetProperty(index - 1, value);
				return false;
			}

			string selected = ((string[])value)[0];

			// A change replaces only row 0. If the label differs but matches no motion, row 0 is
			// removed and nothing is attached.
			if (allocator.GetRowCount() > 0)
			{
				string current = ShapeBody.JoinThree(allocator.GetRow(0).GetManufacturerName(), StringDecoder.DecodeString(0x52e1da8b), allocator.GetRow(0).GetModelNumber(), 251, 131);

				if (CrossShape.IsDifferent(current, selected, 921, 1023))
				{
					allocator.RemoveRow(0);

					// The loop breaks at the first match, so when labels repeat, the earliest
					// motion is the one attached.
					for (int i = 0; i < allocator.GetMotions().Count; i++)
					{
						if (PolylineVisual3D.StringEquals(selected, ShapeBody.JoinThree(allocator.GetMotions()[i].GetManufacturer(), StringDecoder.DecryptString4(0x46d9d70a), allocator.GetMotions()[i].GetModel(), 530, 618), 995, 905))
						{
							allocator.AttachRow(new MotionDevice(allocator.CreateMotion(MillTool.GetObjectType(allocator.GetMotions()[i], 267, 283))));
							break;
						}
					}
				}
			}
			else
			{
				// With no row attached, the first matching motion is attached directly.
				for (int i = 0; i < allocator.GetMotions().Count; i++)
				{
					if (PolylineVisual3D.StringEquals(selected, ShapeBody.JoinThree(allocator.GetMotions()[i].GetManufacturer(), StringDecoder.DecodeText(0x538e1e59), allocator.GetMotions()[i].GetModel(), 1010, 906), 888, 786))
					{
						allocator.AttachRow(new MotionDevice(allocator.CreateMotion(MillTool.GetObjectType(allocator.GetMotions()[i], 701, 685))));
						break;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Row 0 yields motion count plus one labels: slot 0 holds the current choice and the rest
		/// list every motion, so 3 motions give 4 entries.
		/// </summary>
		public object ReadValue(int index)
		{
			if (index == 0)
			{
				String[] array1 = new String[allocator.GetMotions().Count + 1];

				// Merely reading attaches the first motion when nothing is attached. With no
				// motions and no rows, the result is one null entry.
				if (allocator.GetRowCount() == 0 && allocator.GetMotions().Count > 0)
				{
					array1[0] = ShapeBody.JoinThree(allocator.GetMotions()[0].GetManufacturer(), StringDecoder.DecodeText(0x538e1e59), allocator.GetMotions()[0].GetModel(), 709, 701);

					allocator.AttachRow(new MotionDevice(allocator.CreateMotion(MillTool.GetObjectType(allocator.GetMotions()[0], 399, 415))));
				}
				else if (allocator.GetRowCount() > 0)
				{
					// This branch runs only when a row is attached,
					// and then reads row 0.
					array1[0] = ShapeBody.JoinThree(allocator.GetRow(0).GetManufacturerName(), StringDecoder.DecodeString4(0x3a5a27bd), allocator.GetRow(0).GetModelNumber(), 155, 227);
				}

				for (int i = 0; i < allocator.GetMotions().Count; i++)
				{
					array1[i + 1] = ShapeBody.JoinThree(allocator.GetMotions()[i].GetManufacturer(), StringDecoder.ResolveCachedString(0x4b695fed), allocator.GetMotions()[i].GetModel(), 372, 268);
				}

				return array1;
			}
			else
			{
				// settings
				return this.motion.GetProperty(index - 1);	
			}
		}

		public string ReadLabel(int index)
		{
			// settings
			if(index == 0)
				return DocumentManager.Instance.Translate((object)StringDecoder.DecodeString4(0x3a5a2742));

			return this.motion.GetPropertyString(index - 1);
		}

		/// <summary>
		/// Adds one for the selector row.
		/// </summary>
		public int CountProperties()
		{
			// settings
			return this.motion.GetPropertiesCount() + 1;
		}

		public bool CanExpand()
		{
			return false;
		}

		public System.Windows.Media.FontFamily GetFont(int index)
		{
			return null;
		}

		/// <summary>
		/// Empty arrays mean no row is disabled or read-only.
		/// </summary>
		public int[] GetDisabledRows()
		{
			return new int[0];
		}

		public int[] GetReadOnlyRows()
		{
			return new int[0];
		}

    	bool IFontProvider.SetValue(int index, object value) { return this.SetPropertyValue(index, value); }
    	object IFontProvider.GetValue(int index) { return this.ReadValue(index); }
    	string IFontProvider.GetLabel(int index) { return this.ReadLabel(index); }
    	int IFontProvider.GetCount() { return this.CountProperties(); }
    	bool IFontProvider.IsModified() { return this.CanExpand(); }
    	System.Windows.Media.FontFamily IFontProvider.GetFontFamily(int index) { return this.GetFont(index); }
    	int[] IFontProvider.GetIndexList() { return this.GetDisabledRows(); }
    	int[] IFontProvider.FormatHelper() { return this.GetReadOnlyRows(); }
    }
}
