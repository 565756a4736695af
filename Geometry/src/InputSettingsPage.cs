/*
 * Exposes fifteen settings of an AxisSetup as an indexed record: DescribeUnit gives a label for
 * each index, ReadSetting returns its current value, and Preferences writes an edited value back.
 * Indices 0 to 14 name the same setting in all three switches, and GetPriority reports 15 as the
 * count. Choice settings are passed as string arrays whose first element is the current selection
 * and whose later elements are the options, and Preferences reads back element 0 (case 10 also
 * reads element 1). The explicit IFontProvider members route the interface calls to these methods.
 */
using System;
using System.Windows.Input;

namespace Geometry {
    public class InputSettingsPage : BaseRecordSource
    {
        //Variables
        AxisSetup settings;
        Allocator preferences;
        /// <summary>
        /// Captured once in the constructor, so a later replacement of settings.Config is not seen
        /// here; its port counts size the choice lists of cases 3 and 8.
        /// </summary>
        MotionDevice device;	//Shortcut to settings.Config

        public InputSettingsPage(AxisSetup settings, Allocator preferences)
        {
            this.settings = settings;
            this.preferences = preferences;
            device = settings.Config;
        }


        /// <summary>
        /// Builds the label for setting i; the unit name is chosen again on every call.
        /// </summary>
        public string DescribeUnit(int i) {
            // Falls back to 1 when the entry is missing, so only a stored 0 switches to the
            // alternate name.
            int unit = PropertyBag2.Instance.GetIntOrDefault(StringDecoder.DecodeString2(417595513), 1);
            string name = StringDecoder.DecodeString3(1596659402);
            if (unit == 0)
                name = StringDecoder.DecryptString3(871140203);

            // Cases 0, 1, 2, 6 and 7 translate a template and substitute the unit name into it,
            // the other cases return fixed text, and any index outside 0 to 14 falls to the
            // default text.
            switch (i)
            {
                case 0:
                    return TextRendererBase.ReplaceText(DocumentManager.Instance.Translate(StringDecoder.DecodeText(1401822901)), StringDecoder.DecodeText(1401822902), name, 251, 136);
                case 1:
                    return TextRendererBase.ReplaceText(DocumentManager.Instance.Translate(StringDecoder.DecodeString3(1596659403)), StringDecoder.DecodeString3(1596659404), PageEnumerator.JoinText(name, StringDecoder.DecodeString4(978986817), 921, 913), 530, 609);
                case 2:
                    return TextRendererBase.ReplaceText(DocumentManager.Instance.Translate(StringDecoder.DecryptString2(920047103)), StringDecoder.DecryptString2(920047102), PageEnumerator.JoinText(name, StringDecoder.DecodeText(1401822903), 995, 1003), 267, 376);
                case 3:
                    return StringDecoder.DecryptString3(871140202);
                case 4:
                    return StringDecoder.DecodeString(1390533258);
                case 5:
                    return StringDecoder.DecryptString(428062787);
                case 6:
                    return TextRendererBase.ReplaceText(DocumentManager.Instance.Translate(StringDecoder.DecryptString4(1188681631)), StringDecoder.DecryptString4(1188681630), PageEnumerator.JoinText(name, StringDecoder.DecodeString2(417595512), 1010, 1018), 888, 779);
                case 7:
                    return TextRendererBase.ReplaceText(DocumentManager.Instance.Translate(StringDecoder.DecryptString3(871140201)), StringDecoder.DecryptString3(871140200), PageEnumerator.JoinText(name, StringDecoder.DecodeString(1390533253), 701, 693), 709, 694);
                case 8:
                    return StringDecoder.DecryptString(428062784);
                case 9:
                    return StringDecoder.DecryptString2(920047097);
                case 10:
                    return StringDecoder.DecodeText(1401822856);
                case 11:
                    return StringDecoder.DecryptString3(871140207);
                case 12:
                    return StringDecoder.DecodeString(1390533252);
                case 13:
                    return StringDecoder.DecryptString(428062785);
                case 14:
                    return StringDecoder.DecryptString2(920047096);
                default:
                    return StringDecoder.DecodeText(1401822842);
            }
        }


        /// <summary>
        /// Returns a boxed number or bool for scalar settings, a string array for choice settings,
        /// and null for indices outside 0 to 14.
        /// </summary>
        public object ReadSetting(int i) {
            switch (i) {
                case 0:
                    return settings.Scale;
                case 1:
                    return settings.InitialRatio;
                case 2:
                    // Shown divided by 3600 and multiplied back in Preferences case 2, so a stored
                    // 7200 appears as 2.
                    return settings.UpperBound / 3600d;
                case 3: {
                    // Two leading slots precede one entry per port: with 4 output ports and
                    // StartIndex 2 the result is ["3", fixed entry, "1", "2", "3", "4"].
                    string[] r = new string[device.GetOutputPortCount() + 2];
                    // StartIndex is zero-based but shown one-based; -1, or a value above the port
                    // count, shows a fixed string in place of a number.
                    if (settings.StartIndex != -1 && settings.StartIndex <= device.GetOutputPortCount())
                        r[0] = (settings.StartIndex + 1).ToString();
                    else
                        r[0] = StringDecoder.DecryptString3(871140242);
                    // The same string that Preferences case 3 compares against to store -1.
                    r[1] = StringDecoder.ResolveCachedString(1265196957);
                    for (int p = 0; p < device.GetOutputPortCount(); p++)
                        r[p + 2] = (p + 1).ToString();
                    return r;
                }
                case 4: {
                    string[] r = new string[3];
                    // Element 0 reflects the current Direction, and element 2 is the text that
                    // Preferences case 4 maps back to Direction 1.
                    if (settings.Direction == 1)
                        r[0] = DocumentManager.Instance.Translate(StringDecoder.DecryptString3(871140206));
                    else
                        r[0] = DocumentManager.Instance.Translate(StringDecoder.DecryptString3(871140205));
                    r[1] = DocumentManager.Instance.Translate(StringDecoder.DecryptString2(920047099));
                    r[2] = DocumentManager.Instance.Translate(StringDecoder.DecodeString(1390533255));
                    return r;
                }
                case 5:
                    return settings.Offset;
                case 6:
                    return settings.Spacing;
                case 7:
                    return settings.Padding;
                case 8: {
                    // Same layout as case 3, but sized by the input port count and driven by
                    // MinStep.
                    string[] r = new string[device.GetInputPortCount() + 2];
                    if (settings.MinStep != -1 && settings.MinStep <= device.GetInputPortCount())
                        r[0] = (settings.MinStep + 1).ToString();
                    else
                        r[0] = StringDecoder.DecodeString2(417595552);
                    r[1] = StringDecoder.DecodeText(1401822842);
                    for (int p = 0; p < device.GetInputPortCount(); p++)
                        r[p + 2] = (p + 1).ToString();
                    return r;
                }
                case 9: {
                    string[] r = new string[3];
                    // Same scheme as case 4 for MaxStep: element 2 is the text Preferences case 9
                    // maps to 1.
                    if (settings.MaxStep == 1)
                        r[0] = DocumentManager.Instance.Translate(StringDecoder.DecodeString4(978986816));
                    else
                        r[0] = DocumentManager.Instance.Translate(StringDecoder.DecryptString2(920047099));
                    r[1] = DocumentManager.Instance.Translate(StringDecoder.DecodeString4(978986823));
                    r[2] = DocumentManager.Instance.Translate(StringDecoder.DecodeString(1390533255));
                    return r;
                }
                case 10: {
                    string[] r = new string[3];
                    r[1] = DocumentManager.Instance.Translate(StringDecoder.DecodeString(1390533254));
                    r[2] = DocumentManager.Instance.Translate(StringDecoder.ResolveCachedString(1265197044));
                    // Element 0 copies one of the two options, a negative Cursor picking element
                    // 1, so Preferences case 10 can detect the choice by comparing elements 0 and
                    // 1.
                    r[0] = settings.Cursor < 0 ? r[1] : r[2];
                    return r;
                }
                case 11:
                    return settings.Bias;
                case 12:
                    return settings.IsEnabled;
                case 13: {
                    // Element 0 holds the current key's text and the rest list every name of the
                    // Key type, which Preferences parses back.
                    string[] w = CurveIntersector.GetEnumNames(ColorTextBox.ResolveType(typeof(Key).TypeHandle, 399, 471), 155, 187);
                    string[] r = new string[w.Length + 1];
                    r[0] = ChangeNotifyingCollection.ItemToString(settings.PrimaryKey, 372, 270);
                    for (int p = 0; p < w.Length; p++)
                        r[p + 1] = w[p];
                    return r;
                }
                case 14: {
                    string[] w = CurveIntersector.GetEnumNames(ColorTextBox.ResolveType(typeof(Key).TypeHandle, 371, 299), 576, 608);
                    string[] r = new string[w.Length + 1];
                    r[0] = ChangeNotifyingCollection.ItemToString(settings.SecondaryKey, 63, 69);
                    for (int p = 0; p < w.Length; p++)
                        r[p + 1] = w[p];
                    return r;
                }
                default:
                    return null;
            }
        }


        /// <summary>
        /// Applies an edited value to the setting at index i; indices outside 0 to 14 change
        /// nothing. Choice cases cast value to string[] and case 12 unboxes a bool, so a value of
        /// another type throws InvalidCastException.
        /// </summary>
        public bool Preferences(int i, object value) {
            double t;
            string sText;

            switch (i) {
                case 0:
                    // Numeric cases convert with the current value passed as the second argument
                    // and store the result only when it is above zero, so zero or negative results
                    // leave the setting unchanged.
                    t = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, settings.Scale), 343, 259);
                    if (t > 0d)
                        settings.Scale = t;
                    break;
                case 1:
                    t = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, settings.InitialRatio), 77, 25);
                    if (t > 0d)
                        settings.InitialRatio = t;
                    break;
                case 2:
                    // Reverses the division in ReadSetting: an entry of 1.5 is stored as 5400.
                    t = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, settings.UpperBound / 3600d), 683, 767);
                    if (t > 0d)
                        settings.UpperBound = t * 3600d;
                    break;
                case 3:
                    sText = ((string[])value)[0];
                    // Any text other than the fixed entry is parsed and reduced by one, so
                    // selecting "3" stores 2, while the fixed entry stores -1.
                    if (CrossShape.IsDifferent(sText, StringDecoder.ResolveCachedString(1265196957), 159, 249))
                        settings.StartIndex = BranchGenerator.ParseInt(sText, 860, 769) - 1;
                    else
                        settings.StartIndex = -1;
                    break;
                case 4:
                    sText = ((string[])value)[0];
                    // Only an exact match with the translated text sets 1; any other selection
                    // sets 0.
                    if (PolylineVisual3D.StringEquals(sText, DocumentManager.Instance.Translate(StringDecoder.DecodeString(1390533255)), 732, 694))
                        settings.Direction = 1;
                    else
                        settings.Direction = 0;
                    break;
                case 5:
                    // The cast truncates toward zero before the check, so 2.7 stores 2 and 0.9
                    // becomes 0 and is rejected.
                    t = (int)ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, settings.Offset), 437, 481);
                    if (t > 0d)
                        settings.Offset = t;
                    break;
                case 6:
                    t = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, settings.Spacing), 258, 342);
                    if (t > 0d)
                        settings.Spacing = t;
                    break;
                case 7:
                    t = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, settings.Padding), 598, 514);
                    if (t > 0d)
                        settings.Padding = t;
                    break;
                case 8:
                    sText = ((string[])value)[0];
                    if (CrossShape.IsDifferent(sText, StringDecoder.ResolveCachedString(1265196957), 915, 1013))
                        settings.MinStep = BranchGenerator.ParseInt(sText, 373, 296) - 1;
                    else
                        settings.MinStep = -1;
                    break;
                case 9:
                    sText = ((string[])value)[0];
                    if (PolylineVisual3D.StringEquals(sText, DocumentManager.Instance.Translate(StringDecoder.DecodeString(1390533255)), 208, 186))
                        settings.MaxStep = 1;
                    else
                        settings.MaxStep = 0;
                    break;
                case 10:
                    sText = ((string[])value)[0];
                    // Equality with element 1 stores -1, which ReadSetting case 10 shows again as
                    // element 1; any other selection stores 1.
                    if (PolylineVisual3D.StringEquals(sText, ((string[])value)[1], 892, 790))
                        settings.Cursor = -1;
                    else
                        settings.Cursor = 1;
                    break;
                case 11:
                    t = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, settings.Bias), 466, 390);
                    if (t > 0d)
                        settings.Bias = t;
                    break;
                case 12:
                    settings.IsEnabled = (bool)value;
                    break;
                case 13:
                    sText = ((string[])value)[0];
                    // Enum.Parse is case-sensitive here and throws ArgumentException for a name
                    // the Key type lacks.
                    settings.PrimaryKey = (Key)Enum.Parse(typeof(Key), sText);
                    break;
                case 14:
                    sText = ((string[])value)[0];
                    settings.SecondaryKey = (Key)Enum.Parse(typeof(Key), sText);
                    break;
            }
            // The result is false whatever index or value was given.
            return false;
        }


        public int GetPriority() {
            // Must match the indices 0 to 14 handled by the three switches.
            return 15;
        }


        public bool IsReadOnly() {
            return false;
        }


        /// <summary>
        /// Returns null for every index.
        /// </summary>
        public System.Windows.Media.FontFamily GetFontFamily(int i) {
            return null;
        }


        [System.Security.SecuritySafeCritical]
        static InputSettingsPage() {
            StringDecoder.Initialize();
        }

        /// <summary>
        /// Returns the event's full path; the two int parameters are not used.
        /// </summary>
        internal static string GetChangedPath(System.IO.FileSystemEventArgs args, int first, int second)
        {
            return args.FullPath;
        }

        /// <summary>
        /// Interface calls are forwarded: SetValue to Preferences, GetValue to ReadSetting,
        /// GetLabel to DescribeUnit, GetCount to GetPriority and IsModified to IsReadOnly.
        /// </summary>
        bool IFontProvider.SetValue(int index, object value) { return this.Preferences(index, value); }
        object IFontProvider.GetValue(int index) { return this.ReadSetting(index); }
        string IFontProvider.GetLabel(int index) { return this.DescribeUnit(index); }
        int IFontProvider.GetCount() { return this.GetPriority(); }
        bool IFontProvider.IsModified() { return this.IsReadOnly(); }
        /// <summary>
        /// Both members return a new empty array on each call.
        /// </summary>
        int[] IFontProvider.GetIndexList() { return new int[0]; }
        int[] IFontProvider.FormatHelper() { return new int[0]; }
    }
}
