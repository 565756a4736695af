/*
 * Exposes fifteen indexed settings of a ShapeState as an editable table, with a caption, a current
 * value and a write-back path for each index. GetLabel builds each caption, inserting a
 * length-unit name read from FontFactory.Api into localized templates. GetValues returns either a
 * plain number or bool, or a string array whose element 0 is the current pick and whose later
 * elements are the choices. SetValue takes those same shapes back and updates the shared
 * ShapeState. Port lists are sized from the device taken from state.Context, and the IFontProvider
 * members forward to these methods.
 */
using System;
using System.IO;
using System.Windows.Input;
using TORVITRO;

namespace Geometry {
   public partial class PageSettings2 : ItemNode {

      private ShapeState state;
      private Allocator allocator;
      private MotionDeviceBase device;

      /// <summary>
      /// Stores the state that every getter and setter reads and writes, and takes the device
      /// reference from state.Context once, so port counts always come from that device.
      /// </summary>
      public PageSettings2(ShapeState state, Allocator allocator) {
         this.state = state;
         this.allocator = allocator;
         this.device = state.Context;
      }

      /// <summary>
      /// Indices 0, 1, 2, 6 and 7 get a localized template with the unit text put in; indices 1, 2,
      /// 6 and 7 also append a suffix to it. Indices 3 to 5 and 8 to 14 return fixed strings, and
      /// any other index falls through to a fixed default.
      /// </summary>
      public string GetLabel(int index) {
         // The stored unit defaults to Millimeter when the setting is absent, and only Inch
         // switches the unit text away from its default.
         GraphicsUnit unit = (GraphicsUnit)FontFactory.Api.GetInt(StringDecoder.DecodeString4(877433856), (int)GraphicsUnit.Millimeter);
         string unitText = StringDecoder.DecodeString3(1419167365);
         if (unit == GraphicsUnit.Inch) {
            unitText = StringDecoder.Decode(1825513626);
         }
         switch (index) {
            case 0: {
               return TextFormatter.Replace(Localizer.ResourceLookup.GetString(StringDecoder.ResolveString2(2082973928)), StringDecoder.ResolveString2(2082973935), unitText, 519, 623);
            }
            case 1: {
               return TextFormatter.Replace(Localizer.ResourceLookup.GetString(StringDecoder.DecodeString3(1419167364)), StringDecoder.DecodeString3(1419167367), CuboidModel.Concat(unitText, StringDecoder.ResolveString3(1195819666), 855, 828), 47, 71);
            }
            case 2: {
               return TextFormatter.Replace(Localizer.ResourceLookup.GetString(StringDecoder.DecodeString(1266591248)), StringDecoder.DecodeString(1266591263), CuboidModel.Concat(unitText, StringDecoder.ResolveString2(2082973934), 454, 429), 225, 137);
            }
            case 3: {
               return StringDecoder.Decode(1825513625);
            }
            case 4: {
               return StringDecoder.ResolveString(1296866873);
            }
            case 5: {
               return StringDecoder.DecryptString(65597425);
            }
            case 6: {
               return TextFormatter.Replace(Localizer.ResourceLookup.GetString(StringDecoder.DecodeString2(673209452)), StringDecoder.DecodeString2(673209455), CuboidModel.Concat(unitText, StringDecoder.DecodeString4(877433863), 362, 257), 408, 496);
            }
            case 7: {
               return TextFormatter.Replace(Localizer.ResourceLookup.GetString(StringDecoder.Decode(1825513624)), StringDecoder.Decode(1825513623), CuboidModel.Concat(unitText, StringDecoder.ResolveString(1296866872), 778, 865), 458, 418);
            }
            case 8: {
               return StringDecoder.DecryptString(65597438);
            }
            case 9: {
               return StringDecoder.DecodeString(1266591262);
            }
            case 10: {
               return StringDecoder.ResolveString2(2082973933);
            }
            case 11: {
               return StringDecoder.Decode(1825513622);
            }
            case 12: {
               return StringDecoder.ResolveString(1296866879);
            }
            case 13: {
               return StringDecoder.DecryptString(65597439);
            }
            case 14: {
               return StringDecoder.DecodeString(1266591261);
            }
         }
         // This is the same string that GetValues puts at element 1 of the read-port list.
         return StringDecoder.ResolveString2(2082973737);
      }

      /// <summary>
      /// Indices without a case, such as 15 or negative values, return null, and the table has no
      /// entry for them.
      /// </summary>
      public object GetValues(int index) {
         switch (index) {
            case 0: {
               return this.state.Scale;
            }
            case 1: {
               return this.state.BaseZoom;
            }
            case 2: {
               // MaxSize is shown divided by 3600, so a stored 7200 appears as 2.0, and SetValue
               // multiplies it back.
               return this.state.MaxSize / 3600.0;
            }
            case 3: {
               // The array is laid out as the current pick, one fixed entry, then the ports
               // numbered from 1. For example, with 3 write ports and MinIndex 1 the result is
               // ["2", fixed, "1", "2", "3"].
               string[] ports = new string[this.device.GetWritePortCount() + 2];
               // A MinIndex of -1 or above the port count is shown as a fixed string instead of a
               // number, and any other value is shown 1-based.
               ports[0] = ((this.state.MinIndex == -1 || this.state.MinIndex > this.device.GetWritePortCount()) ? StringDecoder.Decode(1825513560) : (this.state.MinIndex + 1).ToString());
               ports[1] = StringDecoder.DecodeString5(1122166639);
               for (int i = 0; i < this.device.GetWritePortCount(); i++) {
                  ports[i + 2] = (i + 1).ToString();
               }
               return ports;
            }
            case 4: {
               string[] directions = new string[3];
               // Element 0 reflects Direction, with one resource for 1 and another for any other
               // value. Element 2's resource key is the one SetValue compares against to choose 1.
               directions[0] = (this.state.Direction != 1 ? Localizer.ResourceLookup.GetString(StringDecoder.Decode(1825513620)) : Localizer.ResourceLookup.GetString(StringDecoder.Decode(1825513621)));
               directions[1] = Localizer.ResourceLookup.GetString(StringDecoder.DecodeString(1266591260));
               directions[2] = Localizer.ResourceLookup.GetString(StringDecoder.ResolveString(1296866878));
               return directions;
            }
            case 5: {
               return this.state.OffsetX;
            }
            case 6: {
               return this.state.Rotation;
            }
            case 7: {
               return this.state.Opacity;
            }
            case 8: {
               // This mirrors case 3 but uses the read-port count and MinLevel.
               string[] ports = new string[this.device.GetReadPortCount() + 2];
               ports[0] = ((this.state.MinLevel == -1 || this.state.MinLevel > this.device.GetReadPortCount()) ? StringDecoder.DecodeString4(877434034) : (this.state.MinLevel + 1).ToString());
               ports[1] = StringDecoder.ResolveString2(2082973737);
               for (int i = 0; i < this.device.GetReadPortCount(); i++) {
                  ports[i + 2] = (i + 1).ToString();
               }
               return ports;
            }
            case 9: {
               string[] levels = new string[3];
               // MaxLevel is shown as in case 4, and element 2 uses the same resource key that
               // SetValue checks for the value 1.
               levels[0] = (this.state.MaxLevel != 1 ? Localizer.ResourceLookup.GetString(StringDecoder.DecodeString(1266591260)) : Localizer.ResourceLookup.GetString(StringDecoder.ResolveString3(1195819669)));
               levels[1] = Localizer.ResourceLookup.GetString(StringDecoder.ResolveString3(1195819668));
               levels[2] = Localizer.ResourceLookup.GetString(StringDecoder.ResolveString(1296866878));
               return levels;
            }
            case 10: {
               string[] selections = new string[3];
               selections[0] = (this.state.Selection < 0 ? Localizer.ResourceLookup.GetString(StringDecoder.ResolveString(1296866877)) : Localizer.ResourceLookup.GetString(StringDecoder.DecodeString5(1122166541)));
               selections[1] = Localizer.ResourceLookup.GetString(StringDecoder.ResolveString(1296866877));
               selections[2] = Localizer.ResourceLookup.GetString(StringDecoder.DecodeString5(1122166541));
               return selections;
            }
            case 11: {
               return this.state.Progress;
            }
            case 12: {
               return this.state.Enabled;
            }
            case 13: {
               // The list is element 0, holding the current key as text, followed by every name of
               // the Key enum, so its length is the name count plus one.
               string[] keyNames = ParticleRenderNode.GetEnumNames(PathOutline.ResolveType(typeof(Key).TypeHandle, 950, 899), 353, 318);
               string[] keys = new string[(keyNames.Length + 1)];
               keys[0] = ValueConverter.ToText(this.state.PrimaryKey, 937, 1013);
               for (int i = 0; i < keyNames.Length; i++) {
                  keys[i + 1] = keyNames[i];
               }
               return keys;
            }
            case 14: {
               string[] keyNames = ParticleRenderNode.GetEnumNames(PathOutline.ResolveType(typeof(Key).TypeHandle, 392, 445), 935, 1016);
               string[] keys = new string[(keyNames.Length + 1)];
               keys[0] = ValueConverter.ToText(this.state.SecondaryKey, 468, 392);
               for (int i = 0; i < keyNames.Length; i++) {
                  keys[i + 1] = keyNames[i];
               }
               return keys;
            }
         }
         return null;
      }

      /// <summary>
      /// Every path returns false. Numeric indices keep the old value unless the converted result
      /// is above zero, and list indices read the picked text from element 0 of a string array. A
      /// value of another type makes the cast throw.
      /// </summary>
      public bool SetValue(int index, object value) {
         double scale;
         double zoom;
         double rate;
         string port;
         string direction;
         double offset;
         double rotation;
         double opacity;
         string level;
         string maxLevel;
         string selection;
         double progress;
         string primaryKey;
         string secondaryKey;
         switch (index) {
            case 0: {
               // The current Scale is passed as the second argument to the conversion. Because of
               // the check below, a result of zero or less leaves Scale unchanged.
               scale = MeshBuilder.AbsoluteValue(ValueConverter2.ToDouble(value, this.state.Scale), 1012, 1006);
               if (scale > 0.0) {
                  this.state.Scale = scale;
               }
               return false;
            }
            case 1: {
               zoom = MeshBuilder.AbsoluteValue(ValueConverter2.ToDouble(value, this.state.BaseZoom), 780, 790);
               if (zoom > 0.0) {
                  this.state.BaseZoom = zoom;
               }
               return false;
            }
            case 2: {
               // The rate is converted back to MaxSize by multiplying by 3600, so entering 1.5
               // stores 5400.
               rate = MeshBuilder.AbsoluteValue(ValueConverter2.ToDouble(value, this.state.MaxSize / 3600.0), 440, 418);
               if (rate > 0.0) {
                  this.state.MaxSize = rate * 3600.0;
               }
               return false;
            }
            case 3: {
               port = ((string[])value)[0];
               // Text that passes this check is parsed and changed from 1-based to 0-based, so "2"
               // stores 1. All other text stores -1, which GetValues shows with its fixed string.
               if (Drill2.MatchesName(port, StringDecoder.ResolveString(1296867048), 39, 0)) {
                  this.state.MinIndex = AssimpModel.ParseIntValue(port, 596, 619) - 1;
               } else {
                  this.state.MinIndex = -1;
               }
               return false;
            }
            case 4: {
               direction = ((string[])value)[0];
               // Picking the text of the resource at element 2 of the GetValues list stores 1, and
               // any other pick stores 0.
               this.state.Direction = (MeshBuilder.StringEquals(direction, Localizer.ResourceLookup.GetString(StringDecoder.ResolveString(1296866878)), 870, 845) ? 1 : 0);
               return false;
            }
            case 5: {
               // The int cast truncates before the positive check, so 12.7 stores 12 while 0.4
               // becomes 0 and is rejected.
               offset = (int)MeshBuilder.AbsoluteValue(ValueConverter2.ToDouble(value, this.state.OffsetX), 381, 359);
               if (offset > 0.0) {
                  this.state.OffsetX = offset;
               }
               return false;
            }
            case 6: {
               rotation = MeshBuilder.AbsoluteValue(ValueConverter2.ToDouble(value, this.state.Rotation), 603, 577);
               if (rotation > 0.0) {
                  this.state.Rotation = rotation;
               }
               return false;
            }
            case 7: {
               opacity = MeshBuilder.AbsoluteValue(ValueConverter2.ToDouble(value, this.state.Opacity), 195, 217);
               if (opacity > 0.0) {
                  this.state.Opacity = opacity;
               }
               return false;
            }
            case 8: {
               level = ((string[])value)[0];
               // This repeats the case 3 parsing for MinLevel, checked against the fixed string
               // that GetValues puts at element 1 of the port list.
               if (Drill2.MatchesName(level, StringDecoder.DecodeString5(1122166639), 536, 575)) {
                  this.state.MinLevel = AssimpModel.ParseIntValue(level, 371, 332) - 1;
               } else {
                  this.state.MinLevel = -1;
               }
               return false;
            }
            case 9: {
               maxLevel = ((string[])value)[0];
               // The result is 1 only when the pick equals the element 2 resource text, otherwise
               // 0.
               this.state.MaxLevel = (MeshBuilder.StringEquals(maxLevel, Localizer.ResourceLookup.GetString(StringDecoder.ResolveString(1296866878)), 730, 753) ? 1 : 0);
               return false;
            }
            case 10: {
               selection = ((string[])value)[0];
               // Element 1 is the list's own first fixed entry, so picking it gives -1 and anything
               // else gives 1; GetValues shows a negative Selection with that same entry.
               this.state.Selection = (MeshBuilder.StringEquals(selection, ((string[])value)[1], 906, 929) ? -1 : 1);
               return false;
            }
            case 11: {
               progress = MeshBuilder.AbsoluteValue(ValueConverter2.ToDouble(value, this.state.Progress), 196, 222);
               if (progress > 0.0) {
                  this.state.Progress = progress;
               }
               return false;
            }
            case 12: {
               // Unboxing needs an actual bool. A null value throws NullReferenceException and any
               // other type throws InvalidCastException.
               this.state.Enabled = (bool) value;
               return false;
            }
            case 13: {
               primaryKey = ((string[])value)[0];
               // Enum.Parse throws ArgumentException when the text is not a Key name. Element 0 as
               // produced by GetValues comes from ValueConverter.ToText.
               this.state.PrimaryKey = (Key) System.Enum.Parse(typeof(Key), primaryKey);
               return false;
            }
            case 14: {
               secondaryKey = ((string[])value)[0];
               this.state.SecondaryKey = (Key) System.Enum.Parse(typeof(Key), secondaryKey);
               return false;
            }
         }
         return false;
      }

      public int GetColumnCount() {
         // Fifteen matches indices 0 to 14 handled by GetLabel, GetValues and SetValue.
         return 15;
      }

      public bool IsReadOnly() {
         // IFontProvider.IsModified returns this value, so it reports false.
         return false;
      }

      public System.Windows.Media.FontFamily GetFontFamily(int index) {
         // Returns null for every index.
         return null;
      }

      [System.Security.SecuritySafeCritical]
      static PageSettings2() {
         // The static constructor runs Bootstrap.Initialize once, before the first instance is
         // created or any static member is used.
         Bootstrap.Initialize();
      }

      /// <summary>
      /// The two int parameters are ignored and the reader is used directly, here and in the two
      /// helpers below.
      /// </summary>
      internal static double ReadDoubleValue(System.IO.BinaryReader reader, int key1, int key2) {
         return reader.ReadDouble();
      }

      internal static void WriteString(System.IO.BinaryWriter writer, string text, int key1, int key2) {
         writer.Write(text);
      }

      internal static System.Windows.Forms.Keys GetKeyCode(System.Windows.Forms.KeyEventArgs args, int key1, int key2) {
         return args.KeyCode;
      }

       /// <summary>
       /// The explicit IFontProvider members forward to the public methods above, and both
       /// index-list members return empty arrays.
       /// </summary>
       object IFontProvider.GetValue(int index) { return this.GetValues(index); }
       int IFontProvider.GetCount() { return this.GetColumnCount(); }
       bool IFontProvider.IsModified() { return this.IsReadOnly(); }
       int[] IFontProvider.GetIndexList() { return new int[0]; }
       int[] IFontProvider.FormatHelper() { return new int[0]; }
   }
}
