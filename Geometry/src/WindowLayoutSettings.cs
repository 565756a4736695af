/*
 * Holds a set of layout values, mostly seeded from a BeamSolver when constructed, and exposes
 * twelve of them to a property editor by slot number. ApplyArgument stores the editor's value for
 * a slot. ToSettingsArray builds what the editor shows for a slot, and DescribeSetting gives its
 * label. The explicit IFontProvider members route to these three and report a count of 12.
 * Index-like slots are kept as zero-based ints with -1 for none and shown as one-based text in a
 * list sized from the MotionDevice channel count. On/off slots are int flags shown as three
 * localized choices.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Geometry
{
    /// <summary>
    /// Slot map shared by ApplyArgument, ToSettingsArray and DescribeSetting: 0 activeIndex, 1
    /// isEnabled, 2 weight, 3 columnIndex, 4 minHeight, 5 maxHeight, 6 rowIndex, 7 isStretched, 8
    /// rowSpan, 9 isTopmost, 10 columnSpan, 11 isResizable. Adding or moving a slot means changing
    /// all three switches together.
    /// </summary>
    public class WindowLayoutSettings : IPathElement
    {

        /// <summary>
        /// Source of the starting values; within this class it is read only in the constructor.
        /// </summary>
        private BeamSolver solver;
        /// <summary>
        /// Asked for its channel count each time a list slot is built, so list length follows the
        /// device at call time rather than at construction.
        /// </summary>
        private MotionDevice device;

        /// <summary>
        /// Zero-based selection with -1 meaning none; activeIndex, columnIndex, rowIndex, rowSpan
        /// and columnSpan all use this encoding in slots 0, 3, 6, 8 and 10.
        /// </summary>
        private int activeIndex;
        private int columnIndex;
        private int rowIndex;
        private int columnSpan;
        private int rowSpan;
        /// <summary>
        /// On/off values stored as int: ApplyArgument writes only 0 or 1, and ToSettingsArray
        /// treats any value other than 1 as off.
        /// </summary>
        private int isEnabled;
        /// <summary>
        /// minWidth and maxWidth are seeded from the solver and exposed as properties but have no
        /// editor slot, unlike minHeight (slot 4) and maxHeight (slot 5).
        /// </summary>
        private double minWidth;
        private double maxWidth;
        private double minHeight;
        private double maxHeight;
        private int isStretched;
        private int isResizable;
        private int isTopmost;
        private double weight;

        public int ActiveIndex
        {
            get { return this.activeIndex; }
            set { this.activeIndex = value; }
        }

        public double Weight
        {
            get { return this.weight; }
            set { this.weight = value; }
        }

        public int RowIndex
        {
            get { return this.rowIndex; }
            set { this.rowIndex = value; }
        }

        public int IsEnabled
        {
            get { return this.isEnabled; }
            set { this.isEnabled = value; }
        }

        public int IsStretched
        {
            get { return this.isStretched; }
            set { this.isStretched = value; }
        }

        public double MinWidth
        {
            get { return this.minWidth; }
            set { this.minWidth = value; }
        }

        public double MaxWidth
        {
            get { return this.maxWidth; }
            set { this.maxWidth = value; }
        }

        public double MinHeight
        {
            get { return this.minHeight; }
            set { this.minHeight = value; }
        }

        public double MaxHeight
        {
            get { return this.maxHeight; }
            set { this.maxHeight = value; }
        }

        public int ColumnSpan
        {
            get { return this.columnSpan; }
            set { this.columnSpan = value; }
        }

        public int RowSpan
        {
            get { return this.rowSpan; }
            set { this.rowSpan = value; }
        }

        public int IsResizable
        {
            get { return this.isResizable; }
            set { this.isResizable = value; }
        }

        public int IsTopmost
        {
            get { return this.isTopmost; }
            set { this.isTopmost = value; }
        }

        /// <summary>
        /// Read-only from outside; only ApplyArgument slot 3 changes it, and the constructor leaves
        /// it at 0 instead of reading the solver.
        /// </summary>
        public int ColumnIndex
        {
            get { return this.columnIndex; }
        }

        /// <summary>
        /// Copies one solver getter into each field except columnIndex; the device is only stored.
        /// A null solver throws here, while a null device fails only later, when a list slot is
        /// built.
        /// </summary>
        public WindowLayoutSettings(BeamSolver solver, MotionDevice device)
        {
            this.solver = solver;
            this.device = device;
            this.activeIndex = solver.CommandIndex();
            this.rowIndex = solver.StartIndex2();
            this.columnSpan = solver.EndIndex();
            this.rowSpan = solver.CursorIndex();
            this.isEnabled = solver.RepeatCount();
            this.minWidth = solver.GainP();
            this.maxWidth = solver.GainI();
            this.minHeight = solver.GainD();
            this.maxHeight = solver.GainF();
            this.isStretched = solver.RetryCount();
            this.isResizable = solver.CycleCount();
            this.isTopmost = solver.LimitCount();
            this.weight = solver.SpeedScale();
        }

        public bool ApplyArgument(int index, object value)
        {

            switch (index)
            {
                case 0:
                    // One-based text from the editor becomes zero-based, so "3" gives 2; text
                    // matching the decoded sentinel gives -1, which ToSettingsArray shows again as
                    // that sentinel.
                    this.activeIndex = Gauge.NotEquals(((string[])value)[0], StringDecoder.DecodeString(540082149), 700, 724) ? StatusIndicator.ParseInt(((string[])value)[0], 893, 874) - 1 : -1;
                    break;
                case 1:
                    {
                        string[] array = (string[])value;
                        string b = array[0];

                        // The flag becomes 1 only when the text equals this localized choice; any
                        // other text, including the other listed options, sets it to 0.
                        this.isEnabled = ArcSegment.StringsEqual(b, Localizer.Creator.Localize(StringDecoder.DecodeString5(1434660515)), 30, 108) ? 1 : 0;
                        break;
                    }
                case 2:
                    // The converted number goes through AdjustValue before it is stored; slots 4
                    // and 5 do the same for the height limits.
                    this.weight = DrillToolpath2.AdjustValue(ValueConverter2.ToDouble(value, this.weight), 61, 32);
                    break;
                case 3:
                    {
                        string[] array3 = (string[])value;
                        string c = array3[0];

                        // The only place columnIndex is written after construction.
                        this.columnIndex = Gauge.NotEquals(c, StringDecoder.DecodeString2(1906432652), 317, 341) ? StatusIndicator.ParseInt(c, 985, 974) - 1 : -1;
                        break;
                    }
                case 4:
                    this.minHeight = DrillToolpath2.AdjustValue(ValueConverter2.ToDouble(value, this.minHeight), 831, 802);
                    break;
                case 5:
                    this.maxHeight = DrillToolpath2.AdjustValue(ValueConverter2.ToDouble(value, this.maxHeight), 608, 637);
                    break;
                case 6:
                    {
                        string[] array6 = (string[])value;
                        string d = array6[0];

                        this.rowIndex = Gauge.NotEquals(d, StringDecoder.DecryptString(1890623625), 69, 45) ? StatusIndicator.ParseInt(d, 651, 668) - 1 : -1;
                        break;
                    }
                case 7:
                    {
                        string[] array7 = (string[])value;
                        string e = array7[0];

                        this.isStretched = ArcSegment.StringsEqual(e, Localizer.Creator.Localize(StringDecoder.DecryptString(1890623611)), 933, 983) ? 1 : 0;
                        break;
                    }
                case 8:
                    {
                        string[] array8 = (string[])value;
                        string g = array8[0];

                        this.rowSpan = Gauge.NotEquals(g, StringDecoder.DecodeString3(1540053451), 313, 337) ? StatusIndicator.ParseInt(g, 302, 313) - 1 : -1;
                        break;
                    }
                case 9:
                    {
                        string[] array9 = (string[])value;
                        string h = array9[0];

                        this.isTopmost = ArcSegment.StringsEqual(h, Localizer.Creator.Localize(StringDecoder.DecodeString(540081960)), 459, 441) ? 1 : 0;
                        break;
                    }
                case 10:
                    {
                        string[] array10 = (string[])value;
                        string a = array10[0];

                        // This slot compares with != and parses with int.Parse directly instead of
                        // going through Gauge.NotEquals and StatusIndicator.ParseInt, so text that
                        // is neither the sentinel nor an integer throws FormatException.
                        this.columnSpan = (a != StringDecoder.DecodeString2(1906432652)) ? (int.Parse(a) - 1) : -1;
                        break;
                    }
                case 11:
                    {
                        string[] array11 = (string[])value;
                        string a2 = array11[0];

                        // The text compared here comes from the same decoded string that
                        // ToSettingsArray slot 11 localizes and puts first when isResizable is 1,
                        // so reading that slot and applying its first entry keeps the flag set.
                        this.isResizable = (a2 == Localizer.Creator.Localize(StringDecoder.Decrypt(957506269))) ? 1 : 0;
                        break;
                    }
            }
            return false;
        }

        /// <summary>
        /// Builds the editor's view of one slot. Numeric slots return the double itself; list and
        /// flag slots return a new string[] whose first entry is the current value, followed by the
        /// choices. Unknown indices return null.
        /// </summary>
        public object ToSettingsArray(int index)
        {
            switch (index)
            {
                case 0:
                    {
                        // Length is channel count plus 2: the current value, one fixed decoded
                        // entry, then "1" to "n". With 3 channels and activeIndex 1, the result is
                        // ["2", entry, "1", "2", "3"].
                        string[] array = new string[this.device.GetChannelCount() + 2];
                        // A value of -1, or one above the channel count, shows the decoded text in
                        // the first position instead of a number.
                        if (this.activeIndex != -1 && this.activeIndex <= this.device.GetChannelCount())
                        {
                            array[0] = (this.activeIndex + 1).ToString();
                        }
                        else
                        {
                            array[0] = StringDecoder.DecodeString(540082149);
                        }
                        array[1] = StringDecoder.DecodeString(540082149);
                        // GetChannelCount is called again on each pass; the loop writes channels
                        // as one-based text from index 2 onward.
                        for (int i = 0; i < this.device.GetChannelCount(); i++)
                        {
                            array[i + 2] = (i + 1).ToString();
                        }
                        return array;
                    }
                case 1:
                    {
                        // Flag slots always hold three entries: the current choice first, then two
                        // fixed localized options.
                        string[] array2 = new string[3];
                        if (this.isEnabled == 1)
                        {
                            array2[0] = Localizer.Creator.Localize(StringDecoder.DecodeString(540081960));
                        }
                        else
                        {
                            array2[0] = Localizer.Creator.Localize(StringDecoder.DecodeString(540081943));
                        }
                        array2[1] = Localizer.Creator.Localize(StringDecoder.DecodeString5(1434660508));
                        array2[2] = Localizer.Creator.Localize(StringDecoder.DecryptString(1890623611));
                        return array2;
                    }
                case 2:
                    // Numeric slots return the boxed double, so the editor gets no choice list for
                    // them.
                    return this.weight;
                case 3:
                    {
                        string[] array3 = new string[this.device.GetChannelCount() + 2];
                        if (this.columnIndex != -1 && this.columnIndex <= this.device.GetChannelCount())
                        {
                            array3[0] = (this.columnIndex + 1).ToString();
                        }
                        else
                        {
                            array3[0] = StringDecoder.DecodeString(540082149);
                        }
                        array3[1] = StringDecoder.DecodeString(540082149);
                        for (int i = 0; i < this.device.GetChannelCount(); i++)
                        {
                            array3[i + 2] = (i + 1).ToString();
                        }
                        return array3;
                    }
                case 4:
                    return this.minHeight;
                case 5:
                    return this.maxHeight;
                case 6:
                    {
                        // Same layout as slot 0, with rowIndex as the current value and a
                        // different decoded string for the fallback.
                        string[] array4 = new string[this.device.GetChannelCount() + 2];
                        if (this.rowIndex != -1 && this.rowIndex <= this.device.GetChannelCount())
                        {
                            array4[0] = (this.rowIndex + 1).ToString();
                        }
                        else
                        {
                            array4[0] = StringDecoder.DecodeString5(1434660460);
                        }
                        array4[1] = StringDecoder.DecodeString(540082149);
                        for (int i = 0; i < this.device.GetChannelCount(); i++)
                        {
                            array4[i + 2] = (i + 1).ToString();
                        }
                        return array4;
                    }
                case 7:
                    {
                        string[] array5 = new string[3];
                        if (this.isStretched == 1)
                        {
                            array5[0] = Localizer.Creator.Localize(StringDecoder.DecodeString(540081960));
                        }
                        else
                        {
                            array5[0] = Localizer.Creator.Localize(StringDecoder.DecodeString6(224054028));
                        }
                        array5[1] = Localizer.Creator.Localize(StringDecoder.DecodeString(540081943));
                        array5[2] = Localizer.Creator.Localize(StringDecoder.DecodeString3(1540053259));
                        return array5;
                    }
                case 8:
                    {
                        // Same layout as slot 0, with rowSpan as the current value; both the
                        // fallback and the second entry use decoded strings different from slot
                        // 0's.
                        string[] array6 = new string[this.device.GetChannelCount() + 2];
                        if (this.rowSpan != -1 && this.rowSpan <= this.device.GetChannelCount())
                        {
                            array6[0] = (this.rowSpan + 1).ToString();
                        }
                        else
                        {
                            array6[0] = StringDecoder.DecryptString2(687115555);
                        }
                        array6[1] = StringDecoder.DecryptString(1890623625);
                        for (int i = 0; i < this.device.GetChannelCount(); i++)
                        {
                            array6[i + 2] = (i + 1).ToString();
                        }
                        return array6;
                    }
                case 9:
                    {
                        string[] array7 = new string[3];
                        if (this.isTopmost == 1)
                        {
                            array7[0] = Localizer.Creator.Localize(StringDecoder.DecryptString(1890623611));
                        }
                        else
                        {
                            array7[0] = Localizer.Creator.Localize(StringDecoder.DecodeString2(1906432584));
                        }
                        array7[1] = Localizer.Creator.Localize(StringDecoder.DecryptString(1890623608));
                        array7[2] = Localizer.Creator.Localize(StringDecoder.ResolveString(1017064564));
                        return array7;
                    }
                case 10:
                    {
                        // Same layout as slot 0, with columnSpan as the current value; the second
                        // entry uses a different decoded string from slot 0's.
                        string[] array8 = new string[this.device.GetChannelCount() + 2];
                        if (this.columnSpan != -1 && this.columnSpan <= this.device.GetChannelCount())
                        {
                            array8[0] = (this.columnSpan + 1).ToString();
                        }
                        else
                        {
                            array8[0] = StringDecoder.DecodeString(540082149);
                        }
                        array8[1] = StringDecoder.Decrypt(957506102);
                        for (int i = 0; i < this.device.GetChannelCount(); i++)
                        {
                            array8[i + 2] = (i + 1).ToString();
                        }
                        return array8;
                    }
                case 11:
                    {
                        string[] array9 = new string[3];
                        // This is the string ApplyArgument slot 11 compares against, which lets
                        // the flag survive a read and write-back.
                        if (this.isResizable == 1)
                        {
                            array9[0] = Localizer.Creator.Localize(StringDecoder.Decrypt(957506269));
                        }
                        else
                        {
                            array9[0] = Localizer.Creator.Localize(StringDecoder.DecodeString4(1467998958));
                        }
                        array9[1] = Localizer.Creator.Localize(StringDecoder.Decrypt(957506271));
                        array9[2] = Localizer.Creator.Localize(StringDecoder.DecodeString6(224054027));
                        return array9;
                    }
            }
            return null;
        }

        /// <summary>
        /// Returns the label for one slot. Only slot 2's label depends on the stored bool setting,
        /// which picks the decoded text passed to SplineShape.SelectString. The other slots return
        /// fixed decoded strings, and any unknown index returns a fallback string.
        /// </summary>
        public string DescribeSetting(int index)
        {
            // Read on every call, whatever the index, with true passed as the default.
            bool flag = SettingsStore2.FieldAccessor.GetBool(StringDecoder.DecryptString2(687115727), true);
            string text = StringDecoder.DecryptString(1890623689);
            if (!flag)
            {
                text = StringDecoder.ResolveString(1017064567);
            }

            switch (index)
            {
                case 0:
                    return StringDecoder.DecodeString3(1540053252);
                case 1:
                    return StringDecoder.ResolveString(1017064566);
                case 2:
                    return SplineShape.SelectString(Localizer.Creator.Localize(StringDecoder.DecryptString(1890623609)), StringDecoder.DecryptString(1890623613), text, 994, 926);
                case 3:
                    return StringDecoder.DecodeString5(1434660509);
                case 4:
                    return StringDecoder.DecryptString2(687115726);
                case 5:
                    return StringDecoder.DecodeString(540081942);
                case 6:
                    return StringDecoder.DecryptString(1890623606);
                case 7:
                    return StringDecoder.Decrypt(957506270);
                case 8:
                    return StringDecoder.DecodeString5(1434660510);
                case 9:
                    return StringDecoder.DecryptString2(687115713);
                case 10:
                    return StringDecoder.DecodeString(540081941);
                case 11:
                    return StringDecoder.DecryptString(1890623607);
            }
            return StringDecoder.Decrypt(957506102);
        }

        /// <summary>
        /// Reported as the slot count through IFontProvider.GetCount. The value 12 matches slots 0
        /// to 11 in the three switches above, so adding a slot means raising it too.
        /// </summary>
        public int GetFontSize()
        {
            return 12;
        }

        /// <summary>
        /// Reported through IFontProvider.IsModified, so the provider always answers false.
        /// </summary>
        public bool UsesCustomChrome()
        {
            return false;
        }

        /// <summary>
        /// Returns null for every index.
        /// </summary>
        public FontFamily GetFontFamily(int index)
        {
            return null;
        }

        /// <summary>
        /// The runtime runs this once, before the first instance is created or any static member is
        /// used. So StringDecoder.Initialize has already run before any other code in this class
        /// calls the decoder.
        /// </summary>
        [System.Security.SecuritySafeCritical]
        static WindowLayoutSettings()
        {
            StringDecoder.Initialize();
        }

        /// <summary>
        /// Builds the colour only when g XOR e is 19, for example e 5 and g 22; every other pair
        /// returns default(Color).
        /// </summary>
        internal static Color MakeColor(byte a, byte b, byte c, byte d, int e, int g)
        {
            switch (g ^ e)
            {
                case 19:
                    return Color.FromArgb(a, b, c, d);
            }
            return default(Color);
        }

        /// <summary>
        /// Adds the column only when d XOR c is 111, for example c 100 and d 11; otherwise the
        /// collection is left unchanged.
        /// </summary>
        internal static void AddColumn(ColumnDefinitionCollection a, ColumnDefinition b, int c, int d)
        {
            switch (d ^ c)
            {
                case 111:
                    a.Add(b);
                    return;
            }
        }

        /// <summary>
        /// Sets the start location only when d XOR c is 45, for example c 40 and d 5; otherwise the
        /// window is not touched.
        /// </summary>
        internal static void SetStartupLocation(Window a, WindowStartupLocation b, int c, int d)
        {
            switch (d ^ c)
            {
                case 45:
                    a.WindowStartupLocation = b;
                    return;
            }
        }

        // The property editor reads the entries through IFontProvider; the slots pass on to this
        // class's own members. No entry is hidden or preselected.
        bool IFontProvider.SetValue(int index, object value)
        {
            // The editor always gets false back, whatever slot was written, because ApplyArgument
            // returns false in every case.
            return this.ApplyArgument(index, value);
        }

        object IFontProvider.GetValue(int index)
        {
            return this.ToSettingsArray(index);
        }

        string IFontProvider.GetLabel(int index)
        {
            return this.DescribeSetting(index);
        }

        /// <summary>
        /// Returns 12, so the editor asks for slots 0 through 11.
        /// </summary>
        int IFontProvider.GetCount()
        {
            return this.GetFontSize();
        }

        bool IFontProvider.IsModified()
        {
            return this.UsesCustomChrome();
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
