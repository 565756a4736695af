/*
 * Holds twelve display settings, numbered 0 to 11, and reads, writes and labels them by index. The
 * constructor takes most starting values from an Allocator. TryLoadSetting overwrites one setting
 * from an incoming value, and GetSettingValues builds the choice list for the same index. Numeric
 * choices are stored zero-based, with -1 meaning the sentinel entry. Their lists are sized from
 * the MotionDevice's output port count, so the lists change whenever the device reports a
 * different count. The explicit IFontProvider members forward to these index methods.
 */
using System;
using System.Globalization;
using System.Windows.Controls.Primitives;
using Managed = System.Windows.Media;

namespace Geometry
{
    public class UserSettings : BaseRecordSource
    {
        /// <summary>
        /// Source of the starting values; within this class it is read only in the constructor.
        /// </summary>
        private Allocator allocator;
        /// <summary>
        /// Asked for its output port count each time a numeric choice list is built, so that count
        /// decides the list length.
        /// </summary>
        private MotionDevice device;
        /// <summary>
        /// pageIndex, focusIndex, rowIndex, lineIndex and columnIndex are zero-based choices, with
        /// -1 standing for the sentinel entry. The lists show each of them plus one.
        /// </summary>
        private int pageIndex;
        private int focusIndex;
        private int rowIndex;
        private int columnIndex;
        private int lineIndex;
        /// <summary>
        /// wrapMode and the show flags hold 1 when the loaded text matched the expected label and 0
        /// otherwise. TryLoadSetting writes no other values, though the setters accept any int.
        /// </summary>
        private int wrapMode;
        private double width;
        private double height;
        private double spacing;
        private double padding;
        private int showGrid;
        private int showBorder;
        private int showHeader;
        private double scale;

        /// <summary>
        /// Each getter and setter pair is an overload of one method name rather than a property,
        /// except Scale. Setters store the value with no range check, so an out-of-range index only
        /// shows up later in GetSettingValues.
        /// </summary>
        public int PageIndex()
        {
            return this.pageIndex;
        }

        public void PageIndex(int value)
        {
            this.pageIndex = value;
        }

        public double Scale
        {
            get { return this.scale; }
            set { this.scale = value; }
        }

        public int RowIndex()
        {
            return this.rowIndex;
        }

        public void RowIndex(int value)
        {
            this.rowIndex = value;
        }

        public int WrapMode()
        {
            return this.wrapMode;
        }

        public void WrapMode(int value)
        {
            this.wrapMode = value;
        }

        public int ShowGrid()
        {
            return this.showGrid;
        }

        public void ShowGrid(int value)
        {
            this.showGrid = value;
        }

        public double Width()
        {
            return this.width;
        }

        public void Width(double value)
        {
            this.width = value;
        }

        public double Height()
        {
            return this.height;
        }

        public void Height(double value)
        {
            this.height = value;
        }

        public double Spacing()
        {
            return this.spacing;
        }

        public void Spacing(double value)
        {
            this.spacing = value;
        }

        public double Padding()
        {
            return this.padding;
        }

        public void Padding(double value)
        {
            this.padding = value;
        }

        public int ColumnIndex()
        {
            return this.columnIndex;
        }

        public void ColumnIndex(int value)
        {
            this.columnIndex = value;
        }

        public int LineIndex()
        {
            return this.lineIndex;
        }

        public void LineIndex(int value)
        {
            this.lineIndex = value;
        }

        public int ShowBorder()
        {
            return this.showBorder;
        }

        public void ShowBorder(int value)
        {
            this.showBorder = value;
        }

        public int ShowHeader()
        {
            return this.showHeader;
        }

        public void ShowHeader(int value)
        {
            this.showHeader = value;
        }

        /// <summary>
        /// There is no public setter. focusIndex changes only through TryLoadSetting index 3, and
        /// the constructor never sets it, so it starts at 0.
        /// </summary>
        public int FocusIndex()
        {
            return this.focusIndex;
        }

        /// <summary>
        /// Copies every starting value except focusIndex from the allocator; a null allocator
        /// throws NullReferenceException on the first call. device is only stored here.
        /// </summary>
        public UserSettings(Allocator allocator, MotionDevice device)
        {
            this.allocator = allocator;
            this.device = device;
            this.pageIndex = allocator.GetPageIndex();
            this.rowIndex = allocator.GetRowIndex();
            this.columnIndex = allocator.GetColumnIndex();
            this.lineIndex = allocator.GetLineIndex();
            this.wrapMode = allocator.GetWrapMode();
            this.width = allocator.GetWidth();
            this.height = allocator.GetHeight();
            this.spacing = allocator.GetSpacing();
            this.padding = allocator.GetPadding();
            this.showGrid = allocator.GetShowGrid();
            this.showBorder = allocator.GetShowBorder();
            this.showHeader = allocator.GetShowHeader();
            this.scale = allocator.GetScale();
        }

        /// <summary>
        /// Applies one incoming value by index. Choice settings expect value to be a string array
        /// and read only its first element. An empty array throws IndexOutOfRangeException and a
        /// non-array throws InvalidCastException. Indexes outside 0 to 11 change nothing, and every
        /// path returns false whether or not a field changed.
        /// </summary>
        public bool TryLoadSetting(int index, object value)
        {
            string str;
            switch (index)
            {
                case 0:
                    // Any text other than the sentinel is parsed and shifted to zero-based: the
                    // text 3 becomes pageIndex 2, while the sentinel text gives -1.
                    str = ((string[])value)[0];
                    if (CrossShape.IsDifferent(str, StringDecoder.DecodeText(1401822842), 619, 525))
                        this.pageIndex = BranchGenerator.ParseInt(str, 609, 572) - 1;
                    else
                        this.pageIndex = -1;
                    break;
                case 1:
                    str = ((string[])value)[0];
                    // Only a match with the translated label turns wrap mode on; any other text
                    // turns it off.
                    if (PolylineVisual3D.StringEquals(str, DocumentManager.Instance.Translate(StringDecoder.DecryptString(428062790)), 718, 676))
                        this.wrapMode = 1;
                    else
                        this.wrapMode = 0;
                    break;
                case 2:
                    // The current scale is passed to the converter together with the new value,
                    // and the result then goes through ApplyTrig. Spacing and padding below follow
                    // the same pattern with their own current values.
                    this.scale = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, this.scale), 396, 472);
                    break;
                case 3:
                    str = ((string[])value)[0];
                    if (CrossShape.IsDifferent(str, StringDecoder.DecodeString3(1596659218), 496, 406))
                        this.focusIndex = BranchGenerator.ParseInt(str, 992, 957) - 1;
                    else
                        this.focusIndex = -1;
                    break;
                case 4:
                    this.spacing = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, this.spacing), 37, 113);
                    break;
                case 5:
                    this.padding = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, this.padding), 729, 653);
                    break;
                case 6:
                    str = ((string[])value)[0];
                    if (CrossShape.IsDifferent(str, StringDecoder.DecryptString3(871140242), 688, 726))
                        this.rowIndex = BranchGenerator.ParseInt(str, 297, 372) - 1;
                    else
                        this.rowIndex = -1;
                    break;
                case 7:
                    str = ((string[])value)[0];
                    if (PolylineVisual3D.StringEquals(str, DocumentManager.Instance.Translate(StringDecoder.DecryptString3(871140206)), 961, 939))
                        this.showGrid = 1;
                    else
                        this.showGrid = 0;
                    break;
                case 8:
                    str = ((string[])value)[0];
                    if (CrossShape.IsDifferent(str, StringDecoder.DecryptString4(1188681552), 875, 781))
                        this.lineIndex = BranchGenerator.ParseInt(str, 371, 302) - 1;
                    else
                        this.lineIndex = -1;
                    break;
                case 9:
                    str = ((string[])value)[0];
                    if (PolylineVisual3D.StringEquals(str, DocumentManager.Instance.Translate(StringDecoder.DecodeText(1401822857)), 908, 998))
                        this.showHeader = 1;
                    else
                        this.showHeader = 0;
                    break;
                case 10:
                    str = ((string[])value)[0];
                    // This case compares with != and parses with int.Parse directly. Text that is
                    // neither the sentinel nor an integer therefore throws FormatException, and
                    // the parse follows the current culture.
                    if (str != StringDecoder.DecodeString3(1596659218))
                        this.columnIndex = int.Parse(str) - 1;
                    else
                        this.columnIndex = -1;
                    break;
                case 11:
                    str = ((string[])value)[0];
                    // Compared with == against the translated label, so an exact match sets
                    // showBorder to 1 and anything else sets it to 0.
                    if (str == DocumentManager.Instance.Translate(StringDecoder.DecodeString(1390533255)))
                        this.showBorder = 1;
                    else
                        this.showBorder = 0;
                    break;
            }
            return false;
        }

        /// <summary>
        /// Builds the value for one setting index. Scale, spacing and padding return a boxed
        /// double. On/off settings return a three-entry string array. Choice settings return an
        /// array two entries longer than the port count. Unknown indexes return null.
        /// </summary>
        public object GetSettingValues(int index)
        {
            string[] strings;
            switch (index)
            {
                case 0:
                    {
                        // Entry 0 is the current choice, entry 1 the sentinel, and entries 2
                        // onward the numbers 1 to the port count. With two ports and pageIndex 1,
                        // the result is 2, the sentinel, 1, 2.
                        strings = new string[device.GetOutputPortCount() + 2];
                        // Stored values are shown one-based. -1, or a value above the port count,
                        // falls back to the sentinel text.
                        if (pageIndex != -1 && pageIndex <= device.GetOutputPortCount())
                            strings[0] = (pageIndex + 1).ToString();
                        else
                            strings[0] = StringDecoder.DecodeText(1401822842); // the default value to be displayed
                        strings[1] = StringDecoder.DecodeText(1401822842);
                        int i = 0;
                        while (i < device.GetOutputPortCount())
                        {
                            strings[i + 2] = (i + 1).ToString();
                            i++;
                        }
                        return strings;
                    }
                case 1:
                    {
                        // Entry 0 reflects the current state and entries 1 and 2 are fixed
                        // options; all three pass through Translate.
                        strings = new string[3];
                        if (wrapMode == 1)
                            strings[0] = DocumentManager.Instance.Translate(StringDecoder.DecodeText(1401822857));
                        else
                            strings[0] = DocumentManager.Instance.Translate(StringDecoder.DecodeText(1401822858));
                        strings[1] = DocumentManager.Instance.Translate(StringDecoder.DecryptString(428062791));
                        strings[2] = DocumentManager.Instance.Translate(StringDecoder.DecryptString3(871140206));
                        return strings;
                    }
                case 2:
                    {
                        // Returned as a boxed double, not a string array, so callers must check
                        // the runtime type per index.
                        return scale;
                    }
                case 3:
                    {
                        strings = new string[device.GetOutputPortCount() + 2];
                        if (focusIndex != -1 && focusIndex <= device.GetOutputPortCount())
                            strings[0] = (focusIndex + 1).ToString();
                        else
                            strings[0] = StringDecoder.DecodeText(1401822842);
                        strings[1] = StringDecoder.DecodeText(1401822842);
                        int i = 0;
                        while (i < device.GetOutputPortCount())
                        {
                            strings[i + 2] = (i + 1).ToString();
                            i++;
                        }
                        return strings;
                    }
                case 4:
                    {
                        return spacing;
                    }
                case 5:
                    {
                        return padding;
                    }
                case 6:
                    {
                        strings = new string[device.GetOutputPortCount() + 2];
                        // The fallback shown in entry 0 comes from its own text rather than
                        // reusing the entry 1 text.
                        if (rowIndex != -1 && rowIndex <= device.GetOutputPortCount())
                            strings[0] = (rowIndex + 1).ToString();
                        else
                            strings[0] = StringDecoder.DecryptString(428062858);
                        strings[1] = StringDecoder.DecodeText(1401822842);
                        int i = 0;
                        while (i < device.GetOutputPortCount())
                        {
                            strings[i + 2] = (i + 1).ToString();
                            i++;
                        }
                        return strings;
                    }
                case 7:
                    {
                        strings = new string[3];
                        if (showGrid == 1)
                            strings[0] = DocumentManager.Instance.Translate(StringDecoder.DecodeText(1401822857));
                        else
                            strings[0] = DocumentManager.Instance.Translate(StringDecoder.ResolveCachedString(1265196879));
                        strings[1] = DocumentManager.Instance.Translate(StringDecoder.DecodeText(1401822858));
                        strings[2] = DocumentManager.Instance.Translate(StringDecoder.DecryptString4(1188681617));
                        return strings;
                    }
                case 8:
                    {
                        strings = new string[device.GetOutputPortCount() + 2];
                        // The fallback in entry 0 and the entry in slot 1 come from two separate
                        // texts here.
                        if (lineIndex != -1 && lineIndex <= device.GetOutputPortCount())
                            strings[0] = (lineIndex + 1).ToString();
                        else
                            strings[0] = StringDecoder.DecryptString2(920046895);
                        strings[1] = StringDecoder.DecryptString3(871140242);
                        int i = 0;
                        while (i < device.GetOutputPortCount())
                        {
                            strings[i + 2] = (i + 1).ToString();
                            i++;
                        }
                        return strings;
                    }
                case 9:
                    {
                        strings = new string[3];
                        if (showHeader == 1)
                            strings[0] = DocumentManager.Instance.Translate(StringDecoder.DecryptString3(871140206));
                        else
                            strings[0] = DocumentManager.Instance.Translate(StringDecoder.DecodeString3(1596659405));
                        strings[1] = DocumentManager.Instance.Translate(StringDecoder.DecryptString3(871140205));
                        strings[2] = DocumentManager.Instance.Translate(StringDecoder.DecodeString2(417595515));
                        return strings;
                    }
                case 10:
                    {
                        strings = new string[device.GetOutputPortCount() + 2];
                        // Same layout as index 0, but entry 1 comes from the text that
                        // GetSettingName also returns for unknown indexes.
                        if (columnIndex != -1 && columnIndex <= device.GetOutputPortCount())
                            strings[0] = (columnIndex + 1).ToString();
                        else
                            strings[0] = StringDecoder.DecodeText(1401822842);
                        strings[1] = StringDecoder.DecodeString(1390533207);
                        int i = 0;
                        while (i < device.GetOutputPortCount())
                        {
                            strings[i + 2] = (i + 1).ToString();
                            i++;
                        }
                        return strings;
                    }
                case 11:
                    {
                        strings = new string[3];
                        // The current state comes from the same translated text that
                        // TryLoadSetting index 11 compares against, so a loaded match shows back
                        // in entry 0.
                        if (showBorder == 1)
                            strings[0] = DocumentManager.Instance.Translate(StringDecoder.DecodeString(1390533255));
                        else
                            strings[0] = DocumentManager.Instance.Translate(StringDecoder.DecodeString4(978986823));
                        strings[1] = DocumentManager.Instance.Translate(StringDecoder.DecodeString(1390533249));
                        strings[2] = DocumentManager.Instance.Translate(StringDecoder.ResolveCachedString(1265196876));
                        return strings;
                    }
                default:
                    {
                        return null;
                    }
            }
        }

        /// <summary>
        /// Returns the label for a setting index. The flag read from PropertyBag2 defaults to true
        /// when the key is absent. It picks which text ReplaceText inserts into the index 2 label;
        /// the other labels ignore it. Indexes outside 0 to 11 get a fixed fallback text rather
        /// than null.
        /// </summary>
        public string GetSettingName(int index)
        {
            // Read on every call, even for indexes whose label does not use it.
            bool flag = PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.DecryptString2(920047098), true);
            string str = StringDecoder.DecryptString3(871140307);
            if (!flag)
                str = StringDecoder.DecodeString2(417595514);
            switch (index)
            {
                case 0:
                    return StringDecoder.DecryptString4(1188681616);
                case 1:
                    return StringDecoder.DecodeString2(417595517);
                case 2:
                    return TextRendererBase.ReplaceText(DocumentManager.Instance.Translate(StringDecoder.DecryptString3(871140204)), StringDecoder.DecryptString3(871140200), str, 267, 376);
                case 3:
                    return StringDecoder.DecryptString(428062788);
                case 4:
                    return StringDecoder.DecryptString2(920047045);
                case 5:
                    return StringDecoder.DecodeText(1401822859);
                case 6:
                    return StringDecoder.DecryptString3(871140195);
                case 7:
                    return StringDecoder.DecodeString(1390533248);
                case 8:
                    return StringDecoder.DecryptString(428062789);
                case 9:
                    return StringDecoder.DecryptString2(920047044);
                case 10:
                    return StringDecoder.DecodeText(1401822860);
                case 11:
                    return StringDecoder.DecryptString3(871140194);
                default:
                    return StringDecoder.DecodeString(1390533207);
            }
        }

        /// <summary>
        /// Must stay equal to the number of indexes handled by TryLoadSetting, GetSettingValues and
        /// GetSettingName, which all cover 0 through 11.
        /// </summary>
        public int GetSettingCount()
        {
            return 12;
        }

        /// <summary>
        /// Always false, and IsModified below reports this value.
        /// </summary>
        public bool CanReset()
        {
            return false;
        }

        /// <summary>
        /// Returns null for every index, including valid ones.
        /// </summary>
        public Managed.FontFamily GetFontFamily(int index)
        {
            return null;
        }

        /// <summary>
        /// Runs once, before the first instance is created or any static member is used, so
        /// StringDecoder is initialized before any method here decodes a text.
        /// </summary>
        [System.Security.SecuritySafeCritical]
        static UserSettings()
        {
            StringDecoder.Initialize();
        }

        /// <summary>
        /// Returns only when key1 XOR key2 equals 46; for example, key1 0 and key2 46 pass. Neither
        /// key changes inside the empty loop, so any other pair never returns. value must not be
        /// null, because GetType is called on it.
        /// </summary>
        internal static Type GetObjectType(object value, int key1, int key2)
        {
            while ((key2 ^ key1) != 46)
            {
            }
            return value.GetType();
        }

        /// <summary>
        /// Returns only when the two keys XOR to 41; any other pair stays in the empty loop.
        /// textBox must not be null.
        /// </summary>
        internal static bool IsTextBoxReadOnly(TextBoxBase textBox, int key1, int key2)
        {
            while ((key2 ^ key1) != 41)
            {
            }
            return textBox.IsReadOnly;
        }

        /// <summary>
        /// Returns only when the two keys XOR to 107. CultureInfo.GetCultureInfo returns a cached
        /// read-only culture and throws CultureNotFoundException for an unknown name.
        /// </summary>
        internal static CultureInfo GetCulture(string name, int key1, int key2)
        {
            while ((key2 ^ key1) != 107)
            {
            }
            return CultureInfo.GetCultureInfo(name);
        }

        /// <summary>
        /// Each interface member forwards one-to-one to a public index method, so SetValue also
        /// always returns false.
        /// </summary>
        bool IFontProvider.SetValue(int index, object value) { return this.TryLoadSetting(index, value); }
        object IFontProvider.GetValue(int index) { return this.GetSettingValues(index); }
        string IFontProvider.GetLabel(int index) { return this.GetSettingName(index); }
        int IFontProvider.GetCount() { return this.GetSettingCount(); }
        bool IFontProvider.IsModified() { return this.CanReset(); }

        /// <summary>
        /// Both list members return a new empty array on every call, never null.
        /// </summary>
        int[] IFontProvider.GetIndexList() { return new int[0]; }
        int[] IFontProvider.FormatHelper() { return new int[0]; }
    }
}
