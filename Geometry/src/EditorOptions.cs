/*
 * Keeps nineteen editor settings, numbered 0 to 18, under string keys. The constructor seeds each
 * setting from the store in FontFactory.Api, falling back to a built-in default when the store has
 * no value. Callers then read, write and label settings by number through matching switch blocks
 * in GetFontFamilies, TrySetValue and GetLabel. A setting's number must mean the same in all three
 * switches and stay below GetDefaultSize. The explicit interface members at the end forward to
 * these public virtual methods, so an override changes what the interfaces return.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Windows;
using System.Windows.Media;

namespace Geometry
{
public class EditorOptions : FontFactory, ItemNode, IValueProvider
{
/// <summary>
/// Runs Bootstrap.Initialize once, before the first instance is built or any static member is used.
/// </summary>
[SecuritySafeCritical]
static EditorOptions()
{
Bootstrap.Initialize();
}

/// <summary>
/// Each line stores a value read from the store under one key, or the second argument when the
/// store has none. For example, the two page-size defaults are 297 and 210 multiplied by
/// CurveMath.MillimeterScale.
/// </summary>
public EditorOptions()
{
FontFactory store = FontFactory.Api;
this.SetValue(StringDecoder.ResolveString(1296867231), store.ReadDouble(StringDecoder.DecryptString(65597011), 5));
this.SetValue(StringDecoder.DecryptString(65597008), store.ReadValue(StringDecoder.DecodeString(1266591667), DrawingImporter.MakeColor(170, 170, 170, 613, 529)));
this.SetValue(StringDecoder.DecodeString4(877434355), store.ReadValue(StringDecoder.DecodeString5(1122166301), DrawingImporter.MakeColor(200, 200, 200, 153, 237)));
this.SetValue(StringDecoder.ResolveString(1296867230), store.ReadValue(StringDecoder.DecryptString(65597009), PlotSeries.PickColor(176, 166)));
this.SetValue(StringDecoder.DecodeString(1266591666), store.ReadValue(StringDecoder.ResolveString2(2082974028), PageCache.ColorFor(489, 458)));
this.SetValue(StringDecoder.Decode(1825513779), store.ReadDouble(StringDecoder.ResolveString(1296867229), 297 * CurveMath.MillimeterScale));
this.SetValue(StringDecoder.DecryptString(65597022), store.ReadDouble(StringDecoder.DecodeString(1266591623), 210 * CurveMath.MillimeterScale));
this.SetValue(StringDecoder.ResolveString2(2082973964), store.ReadInt(StringDecoder.Decode(1825513778), 2));
this.SetValue(StringDecoder.DecryptString(65597023), store.ReadInt(StringDecoder.DecodeString(1266591740), 4));
this.SetValue(StringDecoder.Decode(1825513777), store.ReadDouble(StringDecoder.ResolveString(1296867228), 0.2));
this.SetValue(StringDecoder.ResolveString(1296867171), store.ReadDouble(StringDecoder.DecryptString(65597020), 0.008));
this.SetValue(StringDecoder.DecryptString(65597021), store.ReadDouble(StringDecoder.DecodeString(1266591665), 0));
this.SetValue(StringDecoder.DecodeString(1266591737), store.ReadBool(StringDecoder.ResolveString2(2082974019), true));
this.SetValue(StringDecoder.ResolveString(1296867170), store.ReadInt(StringDecoder.DecryptString(65597018), 1));
this.SetValue(StringDecoder.ResolveString2(2082974018), store.ReadBool(StringDecoder.Decode(1825513776), false));
this.SetValue(StringDecoder.DecryptString(65597019), store.ReadObject(StringDecoder.DecodeString(1266591386), StringDecoder.DecodeString2(673209594)));
this.SetValue(StringDecoder.DecodeString4(877434354), store.ReadDouble(StringDecoder.DecodeString5(1122166302), 2.5));
this.SetValue(StringDecoder.DecodeString5(1122166303), store.ReadBool(StringDecoder.DecodeString3(1419167356), false));
this.SetValue(StringDecoder.DecodeString2(673209811), store.ReadBool(StringDecoder.DecodeString4(877434006), false));
}
/// <summary>
/// When the name matches either of two keys, a new value is read from the store (with the same
/// millimetre-based fallback as the constructor) and set before the base class handles the name.
/// Any other name goes straight to the base.
/// </summary>
public override void ApplySetting(string name)
{
FontFactory store = FontFactory.Api;
if (MeshBuilder.StringEquals(name, StringDecoder.DecodeString3(1419167525), 1001, 962))
{
this.SetValue(StringDecoder.ResolveString2(2082974017), store.ReadDouble(StringDecoder.Decode(1825513779), 297 * CurveMath.MillimeterScale));
}
if (MeshBuilder.StringEquals(name, StringDecoder.ResolveString(1296867169), 800, 779))
{
this.SetValue(StringDecoder.DecodeString4(877434353), store.ReadDouble(StringDecoder.DecodeString5(1122166296), 210 * CurveMath.MillimeterScale));
}
base.ApplySetting(name);
}
public virtual int[] GetHiddenColumns()
{
return new int[0];
}
public virtual int[] GetColumnOrder()
{
return new int[0];
}
/// <summary>
/// Through IValueProvider.IsHidden, every setting number reports false.
/// </summary>
public bool IsVisible(int index)
{
return false;
}
/// <summary>
/// Through IValueProvider.IsReadOnly, every setting number reports false.
/// </summary>
public bool IsEnabled(int index)
{
return false;
}
/// <summary>
/// Returns true for every index, including numbers outside 0 to 18 and values it ignores. A numeric
/// setting guarded by the "&gt; 0" test keeps its old value when the input converts to zero or
/// less: passing -3 at index 5 changes nothing but still returns true.
/// </summary>
public virtual bool TrySetValue(int index, object value)
{
switch (index)
{
case 0:
if (ValueConverter2.ToDouble(value, 0.0) > 0.0)
{
this.SetValue(StringDecoder.DecodeString(1266591664), ValueConverter2.ToDouble(value, 0.0));
}
break;
case 1:
this.SetValue(StringDecoder.ResolveString2(2082974016), DelegateRemover.ToColor(value));
break;
case 2:
this.SetValue(StringDecoder.DecodeString3(1419167524), DelegateRemover.ToColor(value));
break;
case 3:
this.SetValue(StringDecoder.DecodeString(1266591679), DelegateRemover.ToColor(value));
break;
case 4:
this.SetValue(StringDecoder.DecodeString5(1122166348), DelegateRemover.ToColor(value));
break;
case 5:
if (ValueConverter2.ToDouble(value, 0.0) > 0.0)
{
this.SetValue(StringDecoder.DecodeString3(1419167525), ValueConverter2.ToDouble(value, 0.0));
}
break;
case 6:
if (ValueConverter2.ToDouble(value, 0.0) > 0.0)
{
this.SetValue(StringDecoder.ResolveString(1296867169), ValueConverter2.ToDouble(value, 0.0));
}
break;
// The value is tested as a double but stored as an int converted by ToInt, and cases 7 and 8 both
// work this way.
case 7:
if (ValueConverter2.ToDouble(value, 0.0) > 0.0)
{
this.SetValue(StringDecoder.DecodeString3(1419167527), ValueConverter2.ToInt(value, 0));
}
break;
case 8:
if (ValueConverter2.ToDouble(value, 0.0) > 0.0)
{
this.SetValue(StringDecoder.DecodeString(1266591740), ValueConverter2.ToInt(value, 0));
}
break;
case 9:
if (ValueConverter2.ToDouble(value, 0.0) > 0.0)
{
this.SetValue(StringDecoder.DecodeString5(1122166297), ValueConverter2.ToDouble(value, 0.0));
}
break;
case 10:
if (ValueConverter2.ToDouble(value, 0.0) > 0.0)
{
this.SetValue(StringDecoder.Decode(1825513594), ValueConverter2.ToDouble(value, 0.0));
}
break;
// This setting has no positivity guard, so zero and negative values are stored.
case 11:
this.SetValue(StringDecoder.ResolveString(1296867168), ValueConverter2.ToDouble(value, 0.0));
break;
// The value must be a boxed bool, because the cast throws for any other type and for null; cases
// 16 to 18 use the same cast.
case 12:
this.SetValue(StringDecoder.DecryptString(65597016), (bool)value);
break;
// Expects the array shape that GetFontFamilies returns for index 13, with the chosen text in
// element 0. That text is turned back into an alignment and stored as its int value.
case 13:
string text = CurveGeometry.GetArrayValue((Array)value, 0, 496, 439) as string;
this.SetValue(StringDecoder.ResolveString3(1195819976), (int)this.ParseAlignment(text));
break;
// Takes element 0 of the array; if that element is not a string, the "as" cast stores null.
case 14:
this.SetValue(StringDecoder.DecodeString5(1122166564), CurveGeometry.GetArrayValue((Array)value, 0, 558, 617) as string);
break;
case 15:
if (ValueConverter2.ToDouble(value, 0.0) > 0.0)
{
this.SetValue(StringDecoder.ResolveString2(2082973809), ValueConverter2.ToDouble(value, 0.0));
}
break;
case 16:
this.SetValue(StringDecoder.ResolveString3(1195819979), (bool)value);
break;
case 17:
this.SetValue(StringDecoder.DecodeString3(1419167526), (bool)value);
break;
case 18:
this.SetValue(StringDecoder.DecodeString5(1122166344), (bool)value);
break;
}
return true;
}
/// <summary>
/// Returns the current value for a setting number as a double, colour, int, bool or string array,
/// depending on the index, and null for unknown numbers. Indexes 13 and 14 return choice arrays
/// whose element 0 is the current selection, which is the slot TrySetValue reads back.
/// </summary>
public virtual object GetFontFamilies(int index)
{
switch (index)
{
case 0:
return this.GetValue(StringDecoder.DecryptString(65597011));
case 1:
return this.GetColor(StringDecoder.DecodeString4(877434352));
case 2:
return this.GetColor(StringDecoder.ResolveString(1296867242));
case 3:
return this.GetColor(StringDecoder.DecodeString2(673209810));
case 4:
return this.GetColor(StringDecoder.Decode(1825513935));
case 5:
return this.GetValue(StringDecoder.ResolveString3(1195819785));
case 6:
return this.GetValue(StringDecoder.ResolveString2(2082974023));
case 7:
return this.GetInt(StringDecoder.DecodeString3(1419167527));
case 8:
return this.GetInt(StringDecoder.DecodeString(1266591740));
case 9:
return this.GetValue(StringDecoder.DecodeString5(1122166297));
case 10:
return this.GetValue(StringDecoder.DecryptString(65597020));
case 11:
return this.GetValue(StringDecoder.DecodeString4(877434251));
case 12:
return this.GetBool(StringDecoder.ResolveString(1296867243));
case 13:
// Element 0 is the translated name of the stored alignment, and elements 1 to 3 are fixed
// translated choices.
string[] alignmentChoices = new string[4];
alignmentChoices[0] = Localizer.ResourceLookup.Translate(this.AlignmentName((HorizontalAlignment)this.GetInt(StringDecoder.DecodeString(1266591678))));
alignmentChoices[1] = Localizer.ResourceLookup.Translate(StringDecoder.ResolveString(1296867175));
alignmentChoices[2] = Localizer.ResourceLookup.Translate(StringDecoder.ResolveString2(2082974022));
alignmentChoices[3] = Localizer.ResourceLookup.Translate(StringDecoder.DecryptString(65597309));
return alignmentChoices;
case 14:
// Slot 0 starts as null and the family names fill slots 1 and up. The default string comparer
// sorts null first, so after the copy-back slot 0 is free again for the current value. Example:
// families B and A give [null,B,A], which sorts to [null,A,B]; slot 0 then becomes the stored
// name.
string[] names = new string[Fonts.SystemFontFamilies.Count + 1];
int i = 1;
foreach (FontFamily family in Fonts.SystemFontFamilies)
{
names[i++] = GridRenderer.GetFontSource(family, 76, 24);
}
List<string> list = new List<string>(names);
list.Sort();
i = 0;
foreach (string name in list)
{
names[i++] = name;
}
names[0] = this.GetString(StringDecoder.ResolveString3(1195819978));
return names;
case 15:
return this.GetValue(StringDecoder.DecodeString3(1419167521));
case 16:
return this.GetBool(StringDecoder.DecodeString(1266591677));
case 17:
return this.GetBool(StringDecoder.DecodeString5(1122166298));
case 18:
return this.GetBool(StringDecoder.DecryptString(65597017));
default:
return null;
}
}
/// <summary>
/// Returns the label key for each setting number and a fallback key for any other number; callers
/// pass these keys on as they are.
/// </summary>
public virtual string GetLabel(int index)
{
switch (index)
{
case 0:
return StringDecoder.ResolveString3(1195819981);
case 1:
return StringDecoder.DecodeString2(673209805);
case 2:
return StringDecoder.DecodeString4(877434359);
case 3:
return StringDecoder.DecodeString5(1122166299);
case 4:
return StringDecoder.DecodeString3(1419167520);
case 5:
return StringDecoder.ResolveString3(1195819980);
case 6:
return StringDecoder.DecodeString2(673209804);
case 7:
return StringDecoder.DecodeString4(877434358);
case 8:
return StringDecoder.DecodeString5(1122166500);
case 9:
return StringDecoder.DecodeString3(1419167523);
case 10:
return StringDecoder.ResolveString3(1195819983);
case 11:
return StringDecoder.DecodeString2(673209807);
case 12:
return StringDecoder.DecodeString4(877434357);
case 13:
return StringDecoder.DecodeString5(1122166501);
case 14:
return StringDecoder.DecodeString3(1419167522);
case 15:
return StringDecoder.ResolveString3(1195819982);
case 16:
return StringDecoder.DecodeString2(673209806);
case 17:
return StringDecoder.DecodeString4(877434356);
case 18:
return StringDecoder.DecodeString5(1122166502);
default:
return StringDecoder.DecodeString3(1419167300);
}
}
/// <summary>
/// This count must match the nineteen cases, 0 to 18, in the switches above, because the
/// interface's GetCount reports it.
/// </summary>
public virtual int GetDefaultSize()
{
return 19;
}
public virtual bool IsItalicByDefault()
{
return false;
}
public virtual FontFamily GetFontFamily(int index)
{
return null;
}
/// <summary>
/// Stretch and any value outside the three named ones go to the default branch.
/// </summary>
private string AlignmentName(HorizontalAlignment alignment)
{
switch (alignment)
{
case HorizontalAlignment.Left:
return StringDecoder.ResolveString3(1195819985);
case HorizontalAlignment.Center:
return StringDecoder.DecodeString2(673209801);
case HorizontalAlignment.Right:
return StringDecoder.DecodeString4(877434104);
default:
return StringDecoder.DecodeString5(1122166639);
}
}
/// <summary>
/// Compares the text with the translated names of the choices. Text that matches none of them,
/// including null, is read as Left, so a setting never ends up unparsed.
/// </summary>
private HorizontalAlignment ParseAlignment(string text)
{
if (MeshBuilder.StringEquals(text, Localizer.ResourceLookup.Translate(StringDecoder.DecryptString(65597308)), 863, 884))
{
return HorizontalAlignment.Left;
}
if (MeshBuilder.StringEquals(text, Localizer.ResourceLookup.Translate(StringDecoder.ResolveString3(1195819537)), 918, 957))
{
return HorizontalAlignment.Center;
}
if (text == Localizer.ResourceLookup.Translate(StringDecoder.DecryptString(65597309)))
{
return HorizontalAlignment.Right;
}
return HorizontalAlignment.Left;
}
/// <summary>
/// Picks a channel from key1 XOR key2. For example, 10 and 88 give 82, which returns alpha, and 83
/// returns green. The loop has no other exit, so the caller must pass a pair whose XOR is 82 or 83.
/// </summary>
internal static byte GetColorChannel(ref Color color, int key1, int key2)
{
while (true)
{
switch (key2 ^ key1)
{
case 82:
return color.A;
case 83:
return color.G;
}
}
}
/// <summary>
/// Reads a line only when key1 XOR key2 equals 82; with any other pair the loop never returns.
/// </summary>
internal static string ReadTextLine(TextReader reader, int key1, int key2)
{
while (true)
{
if ((key2 ^ key1) == 82)
{
return reader.ReadLine();
}
}
}
/// <summary>
/// Sets Top when key1 XOR key2 is 76 (for example 1 and 77) and Left when it is 75. Other pairs
/// never return.
/// </summary>
internal static void SetPosition(System.Windows.Forms.Control control, int value, int key1, int key2)
{
while (true)
{
switch (key2 ^ key1)
{
case 76:
control.Top = value;
return;
case 75:
control.Left = value;
return;
}
}
}

    /// <summary>
    /// These members add no logic of their own. Because each one calls the virtual method of the
    /// matching name, a subclass that overrides, for example, GetDefaultSize or IsItalicByDefault
    /// changes GetCount or IsModified as well.
    /// </summary>
    bool IFontProvider.SetValue(int index, object value) { return this.TrySetValue(index, value); }
    object IFontProvider.GetValue(int index) { return this.GetFontFamilies(index); }
    int IFontProvider.GetCount() { return this.GetDefaultSize(); }
    bool IFontProvider.IsModified() { return this.IsItalicByDefault(); }
    int[] IFontProvider.GetIndexList() { return this.GetHiddenColumns(); }
    int[] IFontProvider.FormatHelper() { return this.GetColumnOrder(); }
    bool IValueProvider.IsHidden(int index) { return this.IsVisible(index); }
    bool IValueProvider.IsReadOnly(int index) { return this.IsEnabled(index); }
}
}
