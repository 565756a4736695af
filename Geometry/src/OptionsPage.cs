/*
 * A settings page exposes thirteen indexed entries (0 to 12) through a get, set and label
 * protocol. The constructor copies each entry's starting value from the shared
 * SettingsStore2.FieldAccessor into this object, giving a literal default with each key.
 * ApplySetting writes an edited value back by index, GetFontChoices returns the current value or,
 * for indices 1 and 2, an array of choices, and GetLabel returns a label per index. The explicit
 * interface members at the end route IFontProvider and IFileBacked calls to these public methods.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Threading;

using TORVITRO;
using SlimDX.Direct3D9;


namespace Geometry {

  public class OptionsPage : SettingsStore2, IPathElement, IFileBacked {

    // setup default settings
    public OptionsPage() {

      SettingsStore2 d = SettingsStore2.FieldAccessor;

      SetValue(StringDecoder.Decrypt(957506449),           d.GetBool(StringDecoder.DecodeString5(1434660832), true));
      // ApplySetting case 1 stores 1 when the millimeter name is picked and 0 for inch, so the
      // default of 1 matches the millimeter choice.
      SetValue(StringDecoder.DecodeString(540081798),      d.GetInt(StringDecoder.DecryptString(1890623973), 1));
      SetValue(StringDecoder.DecodeString5(1434660833),    d.GetArg(StringDecoder.DecryptString2(687115401), StringDecoder.DecodeString3(1540053168)));
      // The defaults 12, 0.9 and 0.7 fill the numeric entries; ApplySetting cases 3 to 5 later
      // accept only positive replacements.
      SetValue(StringDecoder.ResolveString(1017064910),    d.GetLength(StringDecoder.DecodeString6(224053849), 12d));
      SetValue(StringDecoder.DecodeString6(224053990),     d.GetLength(StringDecoder.DecodeString2(1906432936), 0.9));
      SetValue(StringDecoder.DecodeString2(1906433021),    d.GetLength(StringDecoder.DecodeString4(1467999144), 0.7));
      SetValue(StringDecoder.DecodeString4(1467999143),    d.GetBool(StringDecoder.DecodeString3(1540053170), true));
      SetValue(StringDecoder.DecodeString6(224053847),     d.GetBool(StringDecoder.DecodeString2(1906433023), true));
      SetValue(StringDecoder.DecodeString3(1540053171),    d.GetBool(StringDecoder.ResolveString(1017064897), false));
      SetValue(StringDecoder.DecodeString2(1906433017),    d.GetArg(StringDecoder.DecodeString4(1467999141), StringDecoder.DecodeString5(1434660460)));
      SetValue(StringDecoder.DecryptString2(687115402),    d.GetArg(StringDecoder.DecodeString(540081894), StringDecoder.ResolveString(1017064632)));
      SetValue(StringDecoder.DecodeString6(224053846),     d.GetArg(StringDecoder.DecodeString2(1906432630), StringDecoder.Decrypt(957506102)));
      SetValue(StringDecoder.DecodeString5(1434660834),    d.GetArg(StringDecoder.DecryptString2(687115404), AppInfo.GetDefaultPath()));
      SetValue(StringDecoder.ResolveString(1017064852),    d.GetArg(StringDecoder.DecodeString6(224053855),
        SyntaxColorizer.ConcatStrings(AppInfo.GetDataFolder(), StringDecoder.DecodeString6(224053845), 570, 546)));
    }

    /// <summary>
    /// Always false; the IFileBacked members IsLinkItem and IsEnabled both return this result.
    /// </summary>
    public bool IsAvailable(int key) {
      return false;
    }

    /// <summary>
    /// True only for index 12; the IFileBacked members IsGroupItem and IsVisible both return this
    /// result.
    /// </summary>
    public bool IsDefaultSize(int key) {
      return key == 12;
    }

    // store an edited settings value
    public virtual bool ApplySetting(int key, object value) {
      // Every handled index except 8 falls through to return true, and an index outside 0 to 12
      // also returns true without storing anything.
      switch( key) {
      case 0:
        SetValue(StringDecoder.Decrypt(957506449), (bool)value);
        break;
      case 1: {
        // The unit is read before the comparisons below, so the check further down can tell
        // whether this edit changed the stored unit.
        GraphicsUnit u = (GraphicsUnit)GetValue(StringDecoder.DecodeString3(1540053218), 1);
        // The value is an array whose element 0 holds the picked text; it is matched against the
        // translated unit names, and if neither matches, nothing is stored.
        string s = (string)SplashWindow.GetElement((Array)value, 0, 652, 702);
        if( ArcSegment.StringsEqual(s, Localizer.Creator.Translate(ImageAsset.ObjectToString(GraphicsUnit.Millimeter, 118, 19)), 913, 995))
          SetValue(StringDecoder.DecodeString3(1540053218), 1);
        if( ArcSegment.StringsEqual(s, Localizer.Creator.Translate(ImageAsset.ObjectToString(GraphicsUnit.Inch, 577, 548)), 519, 629))
          SetValue(StringDecoder.ResolveString(1017064562), 0);
        // Only a real change of unit switches Tolerances and rescales; picking the unit that is
        // already set does nothing more.
        if( u != (GraphicsUnit)GetValue(StringDecoder.DecodeString4(1467998973), 1)) {
          if( (GraphicsUnit)GetValue(StringDecoder.DecodeString(540081798), 1) == GraphicsUnit.Millimeter)
            Tolerances.UseMillimeters();
          else
            Tolerances.UseInches();
          // Both shared values are fixed base numbers times the new Tolerances.Scale; with a scale
          // of 2, for example, they become 594 and 420.
          SettingsStore2.FieldAccessor.SetValue(StringDecoder.DecodeString6(224053844), 297d * Tolerances.Scale);
          SettingsStore2.FieldAccessor.SetValue(StringDecoder.DecryptString(1890623938), 210d * Tolerances.Scale);
          // Change notices go out only after both shared values are written, so listeners read the
          // rescaled numbers.
          RaiseChanged(StringDecoder.DecodeString2(1906433001));
          RaiseChanged(StringDecoder.DecodeString5(1434660850));
        }
        break;
      }
      case 2:
        // The `as` cast stores null when element 0 is not a string, whereas case 1 casts directly
        // and would throw.
        SetValue(StringDecoder.DecryptString2(687115401), SplashWindow.GetElement((Array)value, 0, 58, 8) as string);
        break;
      case 3:
        // Values of zero or below leave the entry unchanged; for example -3 and 0 are dropped and
        // 2.5 is stored.
        if( ValueConverter2.ToDouble(value, 0d) > 0d)
          SetValue(StringDecoder.DecryptString(1890623747), ValueConverter2.ToDouble(value, 0d));
        break;
      case 4:
        if( ValueConverter2.ToDouble(value, 0d) > 0d)
          SetValue(StringDecoder.DecodeString6(224053990), ValueConverter2.ToDouble(value, 0d));
        break;
      case 5:
        if( ValueConverter2.ToDouble(value, 0d) > 0d)
          SetValue(StringDecoder.DecryptString(1890623744), ValueConverter2.ToDouble(value, 0d));
        break;
      case 6:
        // The direct cast throws InvalidCastException unless the value is a boxed bool; cases 0, 7
        // and 8 behave the same way.
        SetValue(StringDecoder.Decrypt(957506444), (bool)value);
        break;
      case 7:
        SetValue(StringDecoder.DecodeString3(1540053068), (bool)value);
        break;
      case 8:
        SetValue(StringDecoder.DecryptString(1890623745), (bool)value);
        // Index 8 stores its value and then returns false, the only index that does not return
        // true.
        return false;
      case 9:
        SetValue(StringDecoder.DecodeString(540081774), ImageAsset.ObjectToString(value, 483, 390));
        break;
      case 10:
        SetValue(StringDecoder.Decrypt(957506447), ImageAsset.ObjectToString(value, 660, 753));
        break;
      case 11:
        SetValue(StringDecoder.DecryptString2(687115407), ImageAsset.ObjectToString(value, 497, 404));
        break;
      case 12: {
        // The old path is read before the store below, so the comparison uses the previous value.
        string oldPath = GetString(StringDecoder.DecryptString(1890623806));
        string newPath = ImageAsset.ObjectToString(value, 431, 458);
        SetValue(StringDecoder.ResolveString(1017064895), ImageAsset.ObjectToString(value, 61, 88));
        if( Gauge.NotEquals(oldPath, newPath, 782, 870)) {
          // The target is the new path with a fixed suffix appended; it is offered to the user
          // instead of being applied at once.
          string target = SyntaxColorizer.ConcatStrings(newPath, StringDecoder.DecodeString6(224053843), 931, 955);
          string current = GetString(StringDecoder.DecryptString2(687115445));
          // The translated message template has two placeholders, replaced with the proposed
          // target and the current value.
          string question = Localizer.Creator.Translate(StringDecoder.DecodeString6(224053842))
            .Replace(StringDecoder.DecodeString6(224054023), target)
            .Replace(StringDecoder.DecodeString4(1467999139), current);
          // Only a Yes answer stores the target, both here and in the shared accessor, and raises
          // a change notice; on No, only the path stored above changes.
          if( MessageBox.Show(question, StringDecoder.ResolveString(1017064632), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes) {
            SetValue(StringDecoder.Decrypt(957506446), target);
            SettingsStore2.FieldAccessor.SetValue(StringDecoder.DecodeString3(1540053151), target);
            RaiseChanged(StringDecoder.Decrypt(957506446));
          }
        }
        break;
      }
      }
      return true;
    }

    // get settings value or its choices
    public virtual object GetFontChoices(int key) {
      switch( key) {
      case 0: return GetFlag(StringDecoder.DecodeString4(1467999138));
      case 1: {
        // Slot 0 holds the current unit's translated name, followed by both choices, so the
        // current unit appears twice.
        string[] units = new string[3];
        units[0] = Localizer.Creator.Translate(ImageAsset.ObjectToString((GraphicsUnit)GetInt(StringDecoder.DecryptString(1890623973)), 96, 5));
        units[1] = Localizer.Creator.Translate(ImageAsset.ObjectToString(GraphicsUnit.Millimeter, 557, 584));
        units[2] = Localizer.Creator.Translate(ImageAsset.ObjectToString(GraphicsUnit.Inch, 420, 449));
        return units;
      }
      case 2: {
        // Slot 0 stays null while the family names are filled in.
        string[] fonts = new string[Fonts.SystemFontFamilies.Count + 1];
        int n = 1;
        foreach( FontFamily family in Fonts.SystemFontFamilies)
          fonts[n++] = CalibrationWindow.GetFontSource(family, 590, 556);
        List<string> sorted = new List<string>(fonts);
        // The default string comparer sorts null first, so the empty slot ends up back at index 0;
        // for example [null,"B","A"] sorts to [null,"A","B"].
        sorted.Sort();
        n = 0;
        foreach( string name in sorted)
          fonts[n++] = name;
        // Overwriting slot 0 with the current font setting gives [current,"A","B"] for the example
        // above.
        fonts[0] = GetString(StringDecoder.DecryptString2(687115401));
        return fonts;
      }
      case 3: return GetNumber(StringDecoder.DecodeString5(1434660828));
      case 4: return GetNumber(StringDecoder.ResolveString(1017064932));
      case 5: return GetNumber(StringDecoder.Decrypt(957506441));
      case 6: return GetFlag(StringDecoder.DecodeString3(1540053170));
      case 7: return GetFlag(StringDecoder.DecryptString(1890623807));
      case 8: return GetFlag(StringDecoder.DecodeString4(1467999030));
      case 9: return GetString(StringDecoder.DecodeString(540081774));
      case 10: return GetString(StringDecoder.Decrypt(957506447));
      case 11: return GetString(StringDecoder.DecryptString2(687115407));
      case 12: return GetString(StringDecoder.DecryptString(1890623806));
      }
      // An index outside 0 to 12 has no value and returns null.
      return null;
    }

    // get settings label
    public virtual string GetLabel(int key) {
      switch( key) {
      case 0: return StringDecoder.DecodeString5(1434660829);
      case 1: return StringDecoder.DecryptString2(687115406);
      case 2: return StringDecoder.DecodeString(540081773);
      case 3: return StringDecoder.DecryptString(1890623804);
      case 4: return StringDecoder.Decrypt(957506440);
      case 5: return StringDecoder.DecodeString5(1434660830);
      case 6: return StringDecoder.DecryptString2(687115393);
      case 7: return StringDecoder.DecodeString(540081772);
      case 8: return StringDecoder.DecryptString(1890623805);
      case 9: return StringDecoder.Decrypt(957506443);
      case 10: return StringDecoder.DecodeString5(1434660831);
      case 11: return StringDecoder.DecryptString2(687115392);
      case 12: return StringDecoder.DecodeString(540081771);
      }
      // This fallback label is returned for any index the switch does not handle.
      return StringDecoder.DecryptString(1890623625);
    }

    public virtual int GetDefaultCount() {
      // The count of 13 matches the indices 0 to 12 handled by the switches above.
      return 13;
    }

    public virtual bool IsReadOnly() {
      return false;
    }

    public virtual FontFamily GetFontFamily(int key) {
      return null;
    }

    /// <summary>
    /// BeginInvoke queues the delegate on the dispatcher and returns without waiting; the integer
    /// arguments a and b are not used here or in the wrappers below.
    /// </summary>
    internal static DispatcherOperation PostToDispatcher(Dispatcher dispatcher, DispatcherPriority priority, Delegate method, object arg, int a, int b) {
      return dispatcher.BeginInvoke(priority, method, arg);
    }

    internal static double ReadMatrixM13(ref Matrix3D matrix, int a, int b) {
      return matrix.M13;
    }

    internal static void InsertItem(ItemCollection items, int index, object item, int a, int b) {
      items.Insert(index, item);
    }

    internal static void SetDeviceWindow(PresentParameters parameters, IntPtr handle, int a, int b) {
      parameters.DeviceWindowHandle = handle;
    }

      /// <summary>
      /// IFontProvider reads and writes entries through ApplySetting and GetFontChoices, so index
      /// handling is the same on both paths.
      /// </summary>
      bool IFontProvider.SetValue(int index, object value) { return this.ApplySetting(index, value); }
      object IFontProvider.GetValue(int index) { return this.GetFontChoices(index); }
      int IFontProvider.GetCount() { return this.GetDefaultCount(); }
      /// <summary>
      /// IsModified returns IsReadOnly, which is always false.
      /// </summary>
      bool IFontProvider.IsModified() { return this.IsReadOnly(); }
      /// <summary>
      /// Both list members return empty arrays, so callers get no index entries from this page.
      /// </summary>
      int[] IFontProvider.GetIndexList() { return new int[0]; }
      int[] IFontProvider.FormatHelper() { return new int[0]; }
      bool IFileBacked.IsLinkItem(int index) { return this.IsAvailable(index); }
      bool IFileBacked.IsGroupItem(int index) { return this.IsDefaultSize(index); }
      bool IFileBacked.IsEnabled(int index) { return this.IsAvailable(index); }
      bool IFileBacked.IsVisible(int index) { return this.IsDefaultSize(index); }
  }

}
