using System;
using System.Windows.Media;

namespace Geometry
{
	/// <summary>
	/// Holds a second set of ten colour settings, numbered 1 to 10, copied from the shared
	/// PropertyBag2 instance when constructed.
	/// </summary>
	public class SimulatedPortB : PropertyBag2, BaseRecordSource, IOptionDescriber
    {
        public SimulatedPortB()
        {
            PropertyBag2 c = PropertyBag2.Instance;
            // Keys use 1-based suffixes, so slot index 0 maps to suffix "1" and index 9 maps to
            // "10".
            for (int i = 0; i < 10; i++)
            {
                this.SetValue(StringDecoder.DecryptString3(871140005) + (i + 1).ToString(), c.GetColor(StringDecoder.DecodeString(1390533238) + (i + 1).ToString()));
            }
        }

        public void Populate()
        {
            // Writes the ten local values back to the shared instance. Edits reach the shared
            // settings only when this runs.
            for (int i = 0; i < 10; i++)
            {
                PropertyBag2.Instance.SetValue(StringDecoder.DecryptString4(1188681303) + (i + 1).ToString(), this.GetValue(StringDecoder.ResolveCachedString(1265196673) + (i + 1).ToString()));
            }
        }


        public virtual int[] GetSlots()
        {
            return new int[] { };
        }

        public virtual int[] GetSlotOffsets()
        {
            return new int[] { };
        }

        public bool IsActive(int index)
        {
            return false;
        }

        public bool IsBusy(int index)
        {
            return false;
        }

        public virtual bool SetSlot(int index, object value)
        {
            // The value is converted with ObjectConverter.ToColor before it is stored. The result
            // is always true.
            this.SetValue(StringDecoder.DecryptString3(871140005) + (index + 1).ToString(), ObjectConverter.ToColor(value));
            return true;
        }

        public virtual object GetSlotValue(int index)
        {
            return this.GetColor(StringDecoder.DecodeString3(1596659460) + (index + 1).ToString());
        }

        public virtual string GetSlotName(int index)
        {
            return ShapeBody.JoinThree(DocumentManager.Instance.GetText(StringDecoder.DecodeString(1390533136)), StringDecoder.DecodeString(1390533239), (index + 1).ToString(), 58, 66);
        }

        public virtual int GetSlotCount()
        {
            // Fixed at 10, matching the loops in the constructor and in Populate.
            return 10;
        }

        public virtual bool IsSlotReadOnly()
        {
            return false;
        }

        public virtual FontFamily GetSlotFont(int index)
        {
            return null;
        }

        /// <summary>
        /// A null object converts to 0. Values outside the Int16 range throw OverflowException.
        /// </summary>
        internal static short ToShortValue(object value, int key1, int key2)
        {
            return Convert.ToInt16(value);
        }

        /// <summary>
        /// SetApartmentState must be called before the thread starts. After the thread has started
        /// it throws.
        /// </summary>
        internal static void SetApartment(System.Threading.Thread thread, System.Threading.ApartmentState state, int key1, int key2)
        {
            thread.SetApartmentState(state);
        }

        internal static string GetTextBoxText(System.Windows.Controls.TextBox textBox, int key1, int key2)
        {
            return textBox.Text;
        }

        internal static System.Windows.Input.Key GetPressedKey(System.Windows.Input.KeyEventArgs args, int key1, int key2)
        {
            return args.Key;
        }

        internal static AvalonDock.ManagedContent GetActiveDocument(AvalonDock.DockingManager manager, int key1, int key2)
        {
            // May be null when no document is active.
            return manager.ActiveDocument;
        }

		bool IFontProvider.SetValue(int index, object value) { return this.SetSlot(index, value); }
		object IFontProvider.GetValue(int index) { return this.GetSlotValue(index); }
		string IFontProvider.GetLabel(int index) { return this.GetSlotName(index); }
		int IFontProvider.GetCount() { return this.GetSlotCount(); }
		bool IFontProvider.IsModified() { return this.IsSlotReadOnly(); }
		System.Windows.Media.FontFamily IFontProvider.GetFontFamily(int index) { return this.GetSlotFont(index); }
		int[] IFontProvider.GetIndexList() { return this.GetSlots(); }
		int[] IFontProvider.FormatHelper() { return this.GetSlotOffsets(); }
    }
}
