/*
 * Exposes a viewport settings object as a fixed list of indexed option rows for a generic property
 * editor. Each index from 0 to 14 maps to a label in GetTitle, a current value or choice list in
 * GetOptionValues, and a write-back in SetOptionValue, so all three switches must keep the same
 * numbering. Choice rows use a string array whose slot 0 holds the current selection and whose
 * later slots hold the choices; the setter reads slot 0 back. The explicit interface members route
 * the editor's calls to these methods, and the static helpers wrap single framework calls.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Geometry
{
    public class SettingsPage : IPathElement
    {
        /// <summary>
        /// Read by every getter and written by every setter; it is the only place edited values are
        /// stored.
        /// </summary>
        private ViewportSettings settings;
        private BeamSolver solver;
        /// <summary>
        /// Supplies the X and Y axis counts for the direction choice lists. It is captured once
        /// from settings.Host in the constructor, so a later reassignment of Host is not seen here.
        /// </summary>
        private MotionDevice device;

        public SettingsPage(ViewportSettings settings, BeamSolver solver)
        {
            this.settings = settings;            
            this.solver = solver;            
            device = settings.Host;            
        }

        /// <summary>
        /// Indices outside 0–14 fall through to a default string rather than throwing, so the
        /// editor can ask for any index.
        /// </summary>
        public string GetTitle(int index)
        {
            // The stored graphics unit is read with a default of 1; only when it equals the enum's
            // zero value is the alternate unit text used. Rows 0, 1, 2, 6 and 7 append that unit
            // text to their translated labels.
            TORVITRO.GraphicsUnit unit = (TORVITRO.GraphicsUnit)SettingsStore2.FieldAccessor.GetValue(StringDecoder.ResolveString(1017064562), 1);
            string unitText = StringDecoder.DecodeString2(1906432591);
            if (unit == 0)
                unitText = StringDecoder.DecryptString(1890623614);

            switch (index)
            {
                case 0: return SplineShape.SelectString(Localizer.Creator.Translate((object)StringDecoder.DecodeString(540081964)), StringDecoder.DecodeString(540081963), unitText, 500, 392);
                case 1: return SplineShape.SelectString(Localizer.Creator.Translate((object)StringDecoder.DecodeString2(1906432590)), StringDecoder.DecodeString2(1906432585), SyntaxColorizer.ConcatStrings(unitText, StringDecoder.DecodeString4(1467998960), 795, 771), 369, 269);
                case 2: return SplineShape.SelectString(Localizer.Creator.Translate((object)StringDecoder.DecryptString2(687115720)), StringDecoder.DecryptString2(687115723), SyntaxColorizer.ConcatStrings(unitText, StringDecoder.DecodeString(540081962), 454, 478), 321, 317);
                case 3: return StringDecoder.DecryptString(1890623615);
                case 4: return StringDecoder.Decrypt(957506272);
                case 5: return StringDecoder.DecodeString5(1434660512);
                case 6: return SplineShape.SelectString(Localizer.Creator.Translate((object)StringDecoder.DecodeString3(1540053257)), StringDecoder.DecodeString3(1540053258), SyntaxColorizer.ConcatStrings(unitText, StringDecoder.ResolveString(1017064565), 892, 868), 944, 972);
                case 7: return SplineShape.SelectString(Localizer.Creator.Translate((object)StringDecoder.DecryptString(1890623612)), StringDecoder.DecryptString(1890623613), SyntaxColorizer.ConcatStrings(unitText, StringDecoder.Decrypt(957506275), 43, 51), 238, 146);
                case 8: return StringDecoder.DecodeString5(1434660513);
                case 9: return StringDecoder.DecryptString2(687115722);
                case 10: return StringDecoder.DecodeString(540081961);
                case 11: return StringDecoder.DecryptString(1890623610);
                case 12: return StringDecoder.Decrypt(957506274);
                case 13: return StringDecoder.DecodeString5(1434660514);
                case 14: return StringDecoder.DecryptString2(687115725);

                default: return StringDecoder.DecodeString(540082149);
            }
        }

        /// <summary>
        /// Numeric and boolean rows return the setting directly; rows 3, 4, 8, 9, 10, 13 and 14
        /// return string arrays in the slot-0-is-current shape. Unknown indices return null.
        /// </summary>
        public object GetOptionValues(int index)
        {
            switch (index)
            {
                case 0: return settings.Scale;
                case 1: return settings.ResetScale;
                // MaxScale is kept 3600 times larger than the value shown, so a stored 7200 is
                // displayed as 2; SetOptionValue multiplies back.
                case 2: return settings.MaxScale / 3600d;

                case 3:
                    // The length is the axis count plus two: slot 0 is the current choice, slot 1
                    // the "no axis" entry, and slots 2 onward the one-based axis numbers. With 3
                    // axes and XDirection 1 the result is the current value "2", the no-axis
                    // entry, then "1", "2", "3".
                    string[] retVal = new string[device.GetXAxisCount() + 2];
                    // XDirection is zero-based and -1 means no axis, so -1 or a value above the
                    // axis count shows the no-axis text; otherwise one is added for display.
                    retVal[0] = (settings.XDirection == -1 || settings.XDirection > device.GetXAxisCount()) ? StringDecoder.DecryptString(1890623625) : (settings.XDirection + 1).ToString();
                    retVal[1] = StringDecoder.DecodeString6(224054228);

                    for (int i0 = 0; i0 < device.GetXAxisCount(); ++i0)
                        retVal[i0 + 2] = (i0 + 1).ToString();
                    return retVal;                
                case 4:
                    string[] retVal1 = new string[3];
                    // Slot 0 repeats whichever text matches XStep == 1, and slots 1 and 2 are the
                    // two offered choices.
                    retVal1[0] = (settings.XStep == 1) ? Localizer.Creator.Translate((object)StringDecoder.DecryptString(1890623611)) : Localizer.Creator.Translate((object)StringDecoder.DecryptString(1890623608));
                    retVal1[1] = Localizer.Creator.Translate((object)StringDecoder.DecryptString2(687115724));
                    retVal1[2] = Localizer.Creator.Translate((object)StringDecoder.Decrypt(957506269)); 
                    return retVal1;

                case 5: return settings.OffsetX;
                case 6: return settings.OffsetY;
                case 7: return settings.Skew;

                case 8:
                    string[] retVal5 = new string[device.GetYAxisCount() + 2];
                    retVal5[0] = (settings.YDirection == -1 || settings.YDirection > device.GetYAxisCount()) ? StringDecoder.ResolveString(1017064632) : (settings.YDirection + 1).ToString();
                    retVal5[1] = StringDecoder.DecodeString(540082149);

                    for (int i0 = 0; i0 < device.GetYAxisCount(); ++i0)
                        retVal5[i0 + 2] = (i0 + 1).ToString();
                    return retVal5;
                case 9:
                    string[] retVal6 = new string[3];
                    retVal6[0] = (settings.YStep == 1) ? Localizer.Creator.Translate((object)StringDecoder.DecodeString4(1467998959)) : Localizer.Creator.Translate((object)StringDecoder.DecryptString2(687115724));
                    retVal6[1] = Localizer.Creator.Translate((object)StringDecoder.DecodeString4(1467998958));
                    retVal6[2] = Localizer.Creator.Translate((object)StringDecoder.Decrypt(957506269));
                    return retVal6;
                case 10:
                    string[] retVal2 = new string[3];                    
                    retVal2[1] = Localizer.Creator.Translate((object)StringDecoder.Decrypt(957506268));
                    retVal2[2] = Localizer.Creator.Translate((object)StringDecoder.DecodeString6(224054191));
                    // Slot 0 copies slot 1 when Modifier is negative and slot 2 otherwise,
                    // matching how the setter maps the selection back to -1 or 1.
                    retVal2[0] = (settings.Modifier < 0) ? retVal2[1] : retVal2[2];
                    return retVal2;
                
                case 11: return settings.Opacity;
                case 12: return settings.IsEnabled;

                case 13:
                    // The choices are the names of the WPF Key enum, with the current key's name
                    // placed in slot 0 ahead of them.
                    string[] _array1 = ClusterBuilder.GetEnumNames(KeyboardToolWindow.ResolveType(typeof(System.Windows.Input.Key).TypeHandle, 210, 173), 74, 22);

                    string[] retVal3 = new string[_array1.Length + 1];
                    retVal3[0] = ImageAsset.ObjectToString((object)settings.PrimaryKey, 106, 15);

                    for (int i0 = 0; i0 < _array1.Length; ++i0)
                        retVal3[i0 + 1] = _array1[i0];

                    return retVal3;

                case 14:
                    string[] _array2 = ClusterBuilder.GetEnumNames(KeyboardToolWindow.ResolveType(typeof(System.Windows.Input.Key).TypeHandle, 1007, 912), 328, 276);

                    string[] retVal4 = new string[_array2.Length + 1];
                    retVal4[0] = ImageAsset.ObjectToString((object)settings.SecondaryKey, 278, 371);

                    for (int i0 = 0; i0 < _array2.Length; ++i0)
                        retVal4[i0 + 1] = _array2[i0];

                    return retVal4;

                default: return null;
            }
        }

        /// <summary>
        /// Numeric rows accept only a strictly positive converted result, so zero, negative or
        /// failed-to-convert input leaves the old value in place. Choice rows read slot 0 of the
        /// string array the getter produced.
        /// </summary>
        public bool SetOptionValue(int index, object value)
        {
            switch (index)
            {
                case 0:
                    double abs = DrillToolpath2.ToDouble(ValueConverter2.ToValue(value, settings.Scale), 1022, 995);                    

                    if (abs > 0d)
                        settings.Scale = abs;
                    break;

                case 1:
                    double angle = DrillToolpath2.ToDouble(ValueConverter2.ToValue(value, settings.ResetScale), 773, 792);                    

                    if (angle > 0d)
                        settings.ResetScale = angle;
                    break;

                case 2:
                    // The shown value is scaled back up for storage: entering 2 stores 7200.
                    double vect = DrillToolpath2.ToDouble(ValueConverter2.ToValue(value, settings.MaxScale / 3600d), 1010, 1007);

                    if (vect > 0d)
                        settings.MaxScale = vect * 3600d;
                    break;

                case 3:
                    string deg = ((string[])value)[0];

                    // Any entry other than the no-axis text is parsed as a one-based number and
                    // stored zero-based, so "3" becomes 2; the no-axis entry stores -1.
                    if (Gauge.NotEquals(deg, StringDecoder.Decrypt(957506102), 526, 614))
                        settings.XDirection = StatusIndicator.ParseInt(deg, 496, 487) - 1;
                    else
                        settings.XDirection = -1;
                    break;

                case 4:
                    string status = ((string[])value)[0];

                    // XStep becomes 1 only when the selection equals the translated text that the
                    // getter also offers as the third choice; any other selection stores 0.
                    if (ArcSegment.StringsEqual(status, Localizer.Creator.Translate((object)StringDecoder.Decrypt(957506269)), 439, 453))
                        settings.XStep = 1;
                    else
                        settings.XStep = 0;
                    break;

                case 5:
                    // The cast to int truncates before the positivity test, so 2.7 stores 2 and
                    // 0.5 becomes 0 and is rejected.
                    double offsetX = (int)DrillToolpath2.ToDouble(ValueConverter2.ToValue(value, settings.OffsetX), 761, 740);

                    if (offsetX > 0d)
                        settings.OffsetX = offsetX;
                    break;

                case 6:
                    double offsetY = DrillToolpath2.ToDouble(ValueConverter2.ToValue(value, settings.OffsetY), 396, 401);

                    if (offsetY > 0d)
                        settings.OffsetY = offsetY;
                    break;

                case 7:
                    double skew = DrillToolpath2.ToDouble(ValueConverter2.ToValue(value, settings.Skew), 604, 577);

                    if (skew > 0d)
                        settings.Skew = skew;
                    break;

                case 8:
                    string yDirection = ((string[])value)[0];

                    if (Gauge.NotEquals(yDirection, StringDecoder.DecodeString6(224054228), 901, 1005))
                        settings.YDirection = StatusIndicator.ParseInt(yDirection, 592, 583) - 1;
                    else
                        settings.YDirection = -1;
                    break;

                case 9:
                    string yStep = ((string[])value)[0];

                    if (ArcSegment.StringsEqual(yStep, Localizer.Creator.Translate((object)StringDecoder.Decrypt(957506269)), 1022, 908))
                        settings.YStep = 1;
                    else
                        settings.YStep = 0;
                    break;

                case 10:
                    string messageLevel = ((string[])value)[0];

                    // Matching the array's own slot 1 stores -1 and anything else stores 1, the
                    // inverse of the getter's slot-0 rule.
                    if (ArcSegment.StringsEqual(messageLevel, ((string[])value)[1], 495, 413))
                        settings.Modifier = -1;
                    else
                        settings.Modifier = 1;
                    break;

                case 11:
                    double re = DrillToolpath2.ToDouble(ValueConverter2.ToValue(value, settings.Opacity), 12, 17);

                    if (re > 0d)
                        settings.Opacity = re;
                    break;

                case 12:
                    // A direct cast, so a value that is not a boxed bool throws
                    // InvalidCastException instead of being ignored.
                    settings.IsEnabled = (bool)value;
                    break;

                case 13:
                    string heightKeyPress = ((string[])value)[0];
                    // Enum.Parse throws ArgumentException for a name that is not a Key member; the
                    // getter offers only valid names.
                    settings.PrimaryKey = (System.Windows.Input.Key)System.Enum.Parse(typeof(System.Windows.Input.Key), heightKeyPress);
                    break;

                case 14:
                    string leftWindowKeyPress = ((string[])value)[0];
                    settings.SecondaryKey = (System.Windows.Input.Key)System.Enum.Parse(typeof(System.Windows.Input.Key), leftWindowKeyPress);
                    break;
            }

            // Reached for every index, including ones that changed a setting, so the result never
            // signals a change.
            return false;
        }
                
        /// <summary>
        /// Returns 15, which the interface also reports as the row count, matching indices 0
        /// through 14.
        /// </summary>
        public int GetRowHeight()
        {
            return 15;
        }

        public bool IsReadOnly()
        {
            return false;
        }

        public FontFamily GetFontFamily(int index)
        {
            return null;
        }

        internal static double ConvertToDouble(object value, IFormatProvider provider, int key1, int key2)
        {
            return Convert.ToDouble(value, provider);
        }

        /// <summary>
        /// key1 and key2 are ignored; the handler is attached to Checked only, not Unchecked.
        /// </summary>
        internal static void AddCheckedHandler(ToggleButton button, RoutedEventHandler handler, int key1, int key2)
        {
            button.Checked += handler;
        }

        internal static SolidColorBrush GetStatusBrush(int key1, int key2)
        {
            // The brush is chosen by the XOR of the two keys, so keys 3 and 4 give 7 and Green;
            // any XOR outside 7–9 returns null.
            switch (key2 ^ key1)
            {
                case 7: return Brushes.Green;
                case 8: return SystemColors.HighlightTextBrush;
                case 9: return Brushes.WhiteSmoke;
                default: return null;
            }
        }

        /// <summary>
        /// key1 and key2 are ignored; the element's current Visibility is returned unchanged.
        /// </summary>
        internal static Visibility GetVisibility(UIElement element, int key1, int key2)
        {
            return element.Visibility;
        }

        // The property-source slots, filled by the page's own members: fifteen rows of options, none
        // of them hidden or preselected.

        bool IFontProvider.SetValue(int index, object value) { return this.SetOptionValue(index, value); }

        object IFontProvider.GetValue(int index) { return this.GetOptionValues(index); }

        string IFontProvider.GetLabel(int index) { return this.GetTitle(index); }

        /// <summary>
        /// The row count comes from GetRowHeight's fixed value, so adding a row means changing that
        /// return value and all three switches.
        /// </summary>
        int IFontProvider.GetCount() { return this.GetRowHeight(); }

        bool IFontProvider.IsModified() { return this.IsReadOnly(); }

        /// <summary>
        /// Both index lists are empty arrays rather than null, so callers can iterate them without
        /// a null check.
        /// </summary>
        int[] IFontProvider.GetIndexList() { return new int[0]; }

        int[] IFontProvider.FormatHelper() { return new int[0]; }
    }
}
