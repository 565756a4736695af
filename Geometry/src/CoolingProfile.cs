/*
 * Holds one set of coolant settings (flow rate, pressure, droplet size, timing, cooling type,
 * angles, temperature, humidity) and exposes them to callers by integer property index 0–18.
 * ApplyProperty writes a value, GetPropertyValue reads it or builds a choice list, and
 * GetPropertyName supplies its label; the explicit IFontProvider members at the end route to these
 * three. Group and tool choices are resolved against the shared EntityList, PropertyBag2 and
 * DocumentManager singletons, so results depend on their state at call time. Persistence comes in
 * two pairs: ReadFrom/WriteTo for a keyed binary stream closed by a terminator key, and
 * Deserialize/Serialize for a grouped entry file.
 */
using System;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows;
using System.IO;
using System.Collections.Generic;

namespace Geometry
{
  /// <summary>
  /// Every field declared below is copied by Clone and CopyFrom, and all but index, groupName,
  /// temperature, humidity and visible take part in ValueEquals.
  /// </summary>
  public class CoolingProfile : BaseRecordSource
  {
    #region Variables

    private string name;
    private string title;
    /// <summary>
    /// Written only through the Index setter, CopyFrom and the loaders; it is saved by WriteTo but
    /// is not part of the entry-file format.
    /// </summary>
    private int index;

    private string displayName;
    /// <summary>
    /// Name of the tool library the selected tool belongs to; ApplyProperty cases 1 and 2 change it
    /// and then resolve displayName against it.
    /// </summary>
    private string groupName;

    private double flowRate;
    private double pressure;
    private double dropletSize;
    private double coolingTime;
    private double pauseTime;
    private double delay;
    private bool enabled;
    /// <summary>
    /// Saved as its integer value in the binary stream and as one of three texts in the entry file.
    /// </summary>
    private TORVITRO.Cam.CoolingType coolingType;
    private double spreadAngle;
    private bool isLocked;

    private double maxAngle;
    private double offset;
    /// <summary>
    /// The current choice for property 17; GetPropertyValue places it in slot 0 of the list it
    /// offers, and ApplyProperty reads slot 0 back.
    /// </summary>
    private string unitLabel;
    private string iconPath;

    /// <summary>
    /// Decides GetLevelIndices and GetModeIndices: exactly 0.0 lists index 5 in the first, above
    /// 0.0 lists it in the second.
    /// </summary>
    private double temperature;
    private double humidity;
    private bool visible;
    #endregion // Variables

    #region Varios
    public string Name {
      get { return this.name; }
      set { this.name = value; }
    }
    /// <summary>
    /// Write-only here; callers read the title back through GetPropertyValue(0).
    /// </summary>
    public string Title {
      set { this.title = value; }
    }
    public int Index {
      set { index = value; }
    }
    /// <summary>
    /// Read-only to callers; it changes through ApplyProperty cases 1 and 2, CopyFrom and the
    /// loaders.
    /// </summary>
    public string DisplayName {
      get { return this.displayName; }
    }
    public string GroupName {
      get { return this.groupName; }
    }
    public double FlowRate {
      get { return flowRate; }
      set { flowRate = value; }
    }
    public double Pressure {
      get { return pressure; }
      set { pressure = value; }
    }
    public double DropletSize {
      get { return dropletSize; }
      set { dropletSize = value; }
    }
    public double CoolingTime {
      get { return coolingTime; }
      set { coolingTime = value; }
    }
    public double PauseTime {
      get { return this.pauseTime; }
      set { this.pauseTime = value; }
    }
    public double Delay {
      get { return delay; }
      set { delay = value; }
    }
    public bool Enabled {
      get { return enabled; }
      set { enabled = value; }
    }
    public TORVITRO.Cam.CoolingType CoolingType {
      get { return coolingType; }
      set { coolingType = value; }
    }
    public double SpreadAngle {
      get { return this.spreadAngle; }
      set { this.spreadAngle = value; }
    }
    public bool IsLocked {
      get { return isLocked; }
      set { isLocked = value; }
    }
    public double MaxAngle {
      get { return this.maxAngle; }
      set { this.maxAngle = value; }
    }
    public string UnitLabel {
      get { return unitLabel; }
    }
    public string IconPath {
      get { return iconPath; }
    }
    /// <summary>
    /// Only ApplyProperty case 16, CopyFrom and the loaders change it, and case 16 keeps it in the
    /// range 0 up to but not including 90.
    /// </summary>
    public double Offset {
      get { return this.offset; }
    }
    public double Humidity {
      get { return this.humidity; }
    }
    public double Temperature {
      get { return this.temperature; }
    }
    public bool Visible {
      get { return visible; }
      set { visible = value; }
    }
    #endregion // Varios

    #region Events
    public event EventHandler Changed;
    /// <summary>
    /// Raised only through Invalidate; no method here raises it on its own when a property changes.
    /// </summary>
    public event EventHandler Invalidated;

    protected virtual void OnChanged()
    {
      // The delegate is copied to a local first, so a handler removed between the null check and
      // the call cannot turn the call into a null dereference.
      EventHandler handler = Changed;
      EventArgs args = EventArgs.Empty;
      if(handler != null) {handler (this, args);};
    }
    protected virtual void OnInvalidated()
    {
      EventHandler handler = Invalidated;
      EventArgs args = EventArgs.Empty;
      if(handler != null) {handler (this, args);};
    }

    /// <summary>
    /// Lets outside code raise Invalidated without deriving from this class.
    /// </summary>
    public void Invalidate()
    {
      OnInvalidated();
    }
    #endregion // Events

    /// <summary>
    /// Numeric settings start at 0.0 and visible starts true; the strings come from StringDecoder.
    /// The value given to name is the same StringDecoder call that ApplyProperty case 2 uses as its
    /// fallback library and tool name.
    /// </summary>
    public CoolingProfile()
      : base()
    {
      this.name = StringDecoder.DecryptString(428062858);
      this.title = StringDecoder.DecryptString4(1188681552);
      this.maxAngle = 0.0;
      unitLabel = StringDecoder.DecodeString2(417595552);
      iconPath = StringDecoder.DecryptString3(871140242);
      this.displayName = StringDecoder.DecodeString3(1596659218);
      this.offset = 0.0;
      this.temperature = 0.0;
      this.humidity = 0.0;
      this.groupName = StringDecoder.DecodeString4(978986909);
      visible = true;
    }

    /// <summary>
    /// Builds the copy through the constructor and then overwrites every field declared here, so
    /// the constructor defaults do not survive. Subscribers to Changed and Invalidated stay with
    /// the original, not the copy.
    /// </summary>
    public CoolingProfile Clone()
    {
      CoolingProfile copy = new CoolingProfile();
      copy.name = this.name;
      copy.title = this.title;
      copy.index = index;
      copy.displayName = this.displayName;
      copy.groupName = this.groupName;
      copy.flowRate = flowRate;
      copy.pressure = pressure;
      copy.dropletSize = dropletSize;
      copy.coolingTime = coolingTime;
      copy.pauseTime = this.pauseTime;
      copy.delay = delay;
      copy.enabled = enabled;
      copy.coolingType = coolingType;
      copy.spreadAngle = this.spreadAngle;
      copy.isLocked = isLocked;
      copy.maxAngle = this.maxAngle;
      copy.offset = this.offset;
      copy.unitLabel = unitLabel;
      copy.iconPath = iconPath;
      copy.temperature = this.temperature;
      copy.humidity = this.humidity;
      copy.visible = visible;
      return copy;
    }

    /// <summary>
    /// Copies the same fields Clone does, in place; no event is raised, so listeners learn of the
    /// change only if the caller calls Invalidate. A null other throws on the first assignment.
    /// </summary>
    public void CopyFrom(CoolingProfile other)
    {
      this.name = other.name;
      this.title = other.title;
      index = other.index;
      this.displayName = other.displayName;
      this.groupName = other.groupName;
      flowRate = other.flowRate;
      pressure = other.pressure;
      dropletSize = other.dropletSize;
      coolingTime = other.coolingTime;
      this.pauseTime = other.pauseTime;
      delay = other.delay;
      enabled = other.enabled;
      coolingType = other.coolingType;
      this.spreadAngle = other.spreadAngle;
      isLocked = other.isLocked;
      this.maxAngle = other.maxAngle;
      this.offset = other.offset;
      unitLabel = other.unitLabel;
      iconPath = other.iconPath;
      this.temperature = other.temperature;
      this.humidity = other.humidity;
      visible = other.visible;
    }

    /// <summary>
    /// Lists property indices by state: 5 (temperature) when temperature is exactly 0.0, then 1
    /// (group) when EntityList holds exactly one entry. With temperature 0.0 and one entry the
    /// result is {5, 1}; with 2.5 and three entries it is empty.
    /// </summary>
    public virtual int[] GetLevelIndices()
    {
      List<int> indices = new List<int>();

      if (temperature == 0.0)
        indices.Add(5);

      if (EntityList.Instance.Count == 1)
        indices.Add(1);

      return indices.ToArray();
    }

    /// <summary>
    /// Lists index 5 only when temperature is above 0.0. A negative temperature such as -1.0 leaves
    /// index 5 out of both this list and GetLevelIndices.
    /// </summary>
    public virtual int[] GetModeIndices()
    {
      List<int> indices = new List<int>();

      if (temperature > 0.0)
        indices.Add(5);

      return indices.ToArray();
    }

    /// <summary>
    /// Set a new property value.
    /// </summary>
    public bool ApplyProperty(int propertyIndex, object value)
    {
      // Indices match GetPropertyValue and GetPropertyName. An index outside 0–18 changes nothing,
      // and every path returns false, including the unchanged-group early exit in case 1.
      switch (propertyIndex) {
        case 0:
          // Hard cast: a value that is not a string throws InvalidCastException.
          this.title = (string)value;
          break;
        case 1: {
          // Choice properties arrive as an array whose element 0 is the selected text, matching
          // the layout GetPropertyValue returns with the current choice first.
          string group = (string)((Array)value).GetValue(0);
          // The translated display label is mapped back to a stored group name before the
          // comparison below.
          if (group == DocumentManager.Instance.Translate(StringDecoder.DecryptString(428062782))) {
            group = StringDecoder.DecodeString2(417595552);
          }
          // Selecting the current group again leaves displayName untouched.
          if (group == this.groupName)
            return false;
          this.groupName = group;
          // With the flag set, the new group's first tool becomes the selection. Otherwise the
          // current tool is kept when the new group has one by that name, and a fixed library and
          // tool pair is used when it does not.
          if (PropertyBag2.Instance.GetBool(StringDecoder.DecodeString3(1596659348))) {
            this.displayName = EntityList.Instance.FindByName(group)[0].GetProgramName();
          }
          else if (EntityList.Instance.FindByName(group).FindByName(this.displayName) == null) {
            this.displayName = EntityList.Instance.FindByName(StringDecoder.DecryptString4(1188681552)).FindByName(StringDecoder.DecryptString4(1188681552)).GetProgramName();
          }
          break;
        }
        case 2: {
          // Defaults to the first tool of the current group, in case the search below finds no
          // match.
          MillTool tool = (MillTool)EntityList.Instance.FindByName(this.groupName)[0];
          string toolName = (string)((Array)value).GetValue(0);
          if (PropertyBag2.Instance.GetBool(StringDecoder.DecodeString(1390533325))) {
            // Scans the current group by program name; the loop does not stop early, so when names
            // repeat the last match wins.
            for (int i = 0; i < EntityList.Instance.FindByName(this.groupName).Count; i++) {
              if (EntityList.Instance.FindByName(this.groupName)[i].GetProgramName() == toolName)
                tool = (MillTool)EntityList.Instance.FindByName(this.groupName)[i];
            }
          }
          else {
            // Collects the description of every library that holds a tool with the chosen name;
            // groupName is then taken from this list or set to a fixed value.
            List<string> groups = new List<string>();
            for (int i = 0; i < EntityList.Instance.Count; i++) {
              if (EntityList.Instance[i].FindByName(toolName) != null)
                groups.Add(EntityList.Instance[i].Description());
            }
            if (groups.Contains(this.groupName))
              this.groupName = StringDecoder.DecodeString(1390533207);
            else if (groups.Count > 0)
              this.groupName = groups[0];
            else
              this.groupName = StringDecoder.DecodeString(1390533207);

            // Falls back twice: first the same tool name in a fixed library, then a fixed tool in
            // that library.
            tool = (MillTool)EntityList.Instance.FindByName(this.groupName).FindByName(toolName);
            if (tool == null)
              tool = (MillTool)EntityList.Instance.FindByName(StringDecoder.DecryptString(428062858)).FindByName(toolName);
            if (tool == null)
              tool = (MillTool)EntityList.Instance.FindByName(StringDecoder.DecryptString(428062858)).FindByName(StringDecoder.DecryptString(428062858));
          }
          // Copies the tool's values into this profile: depth into flowRate, passes into
          // dropletSize, tolerance into coolingTime and stepover into delay, plus its enabled
          // flag. The cast to CamOperation requires the tool to be one.
          this.displayName = tool.GetProgramName();
          flowRate = tool.GetDepth();
          dropletSize = tool.GetPasses();
          coolingTime = tool.GetTolerance();
          delay = tool.GetStepover();
          enabled = ((CamOperation)tool).GetEnabled();
          break;
        }
        case 3:
          // Cases 3, 4, 5, 6, 7 and 11 pass the converted number through ArcSegment.ApplyTrig with
          // a fixed pair of arguments before storing it. Cases 8, 9 and 10 store the converted
          // number as is.
          flowRate = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, 0.0), 485, 433);
          break;
        case 4:
          dropletSize = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, 0.0), 193, 149);
          break;
        case 5:
          this.temperature = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, this.temperature), 711, 659);
          break;
        case 6:
          this.humidity = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, this.humidity), 583, 531);
          break;
        case 7:
          coolingTime = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, 0.0), 857, 781);
          break;
        case 8:
          pressure = ValueConverter.ToDouble(value, 0.0);
          break;
        case 9:
          this.pauseTime = ValueConverter.ToDouble(value, 0.0);
          break;
        case 10:
          this.maxAngle = ValueConverter.ToDouble(value, 0.0);
          break;
        case 11:
          delay = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, 0.0), 696, 748);
          break;
        case 12:
          enabled = ValueConverter.ToBoolean(value, false);
          break;
        case 13: {
          string text = (string)((Array)value).GetValue(0);
          // The three checks are separate ifs rather than else-ifs, so if two labels translated to
          // the same text the later one would win. Text that matches none leaves coolingType as it
          // was.
          if (text == DocumentManager.Instance.Translate(StringDecoder.DecryptString2(920046977) + TORVITRO.Cam.CoolingType.None.ToString().ToUpper())) {
            coolingType = TORVITRO.Cam.CoolingType.None;
          }
          if (text == DocumentManager.Instance.Translate(StringDecoder.DecryptString3(871140141) + TORVITRO.Cam.CoolingType.Mist.ToString().ToUpper())) {
            coolingType = TORVITRO.Cam.CoolingType.Mist;
          }
          if (text == DocumentManager.Instance.Translate(StringDecoder.DecryptString(428062783) + TORVITRO.Cam.CoolingType.Flood.ToString().ToUpper())) {
            coolingType = TORVITRO.Cam.CoolingType.Flood;
          }
          break;
        }
        case 14:
          // Stored as a magnitude, so -30 becomes 30.
          this.spreadAngle = Math.Abs(ValueConverter.ToDouble(value, 0.0));
          break;
        case 15:
          isLocked = ValueConverter.ToBoolean(value, false);
          break;
        case 16:
          // Values outside 0 up to but not including 90 are dropped silently: 45 is stored, while
          // 90 or -1 keep the previous offset.
          if (ValueConverter.ToDouble(value, 0.0) >= 0.0 && ValueConverter.ToDouble(value, 0.0) < 90.0)
            this.offset = ValueConverter.ToDouble(value, 0.0);
          break;
        case 17:
          // Cases 17 and 18 take slot 0 of the array, the slot GetPropertyValue fills with the
          // current value.
          unitLabel = (string)((Array)value).GetValue(0);
          break;
        case 18:
          iconPath = (string)((Array)value).GetValue(0);
          break;
      }
      return false;
    }

    /// <summary>
    /// Get a property value.
    /// </summary>
    public object GetPropertyValue(int propertyIndex)
    {
      // Plain values are returned boxed. Choice properties return a string array with the current
      // choice in slot 0 and the options after it; indices outside 0–18 return null.
      switch (propertyIndex) {
        case 0:
          return this.title;
        case 1: {
          // A library is listed when the first flag is set, or when the second flag is clear and
          // the library holds the current displayName. One description is shown as a translated
          // label instead of its raw text.
          List<string> groups = new List<string>();
          for (int i = 0; i < EntityList.Instance.Count; i++) {
            if (PropertyBag2.Instance.GetBool(StringDecoder.DecodeString4(978986813)) ||
                (!PropertyBag2.Instance.GetBool(StringDecoder.DecodeText(1401822925)) &&
                 EntityList.Instance[i].FindByName(this.displayName) != null)) {
              if (EntityList.Instance[i].Description() == StringDecoder.DecodeString(1390533207))
                groups.Add(DocumentManager.Instance.Translate(StringDecoder.DecodeText(1401822926)));
              else
                groups.Add(EntityList.Instance[i].Description());
            }
          }
          string current;
          // The current entry is the group's description, or a translated default when groupName
          // equals a fixed value or is not found.
          if (this.groupName != StringDecoder.ResolveCachedString(1265196957) &&
              EntityList.Instance.FindByName(this.groupName) != null)
            current = EntityList.Instance.FindByName(this.groupName).Description();
          else
            current = DocumentManager.Instance.Translate(StringDecoder.DecryptString3(871140142));
          // Keeps the current entry among the options: it is replaced by the first option when
          // missing, or becomes the only option when the list is empty. Options {A, B} with
          // current B give {B, A, B}; no options gives {C, C}.
          if (!groups.Contains(current) && groups.Count > 0)
            current = groups[0];
          if (groups.Count == 0)
            groups.Add(current);
          groups.Insert(0, current);
          return groups.ToArray();
        }
        case 2:
          // With the flag set, lists only the current group's tools, giving count + 1 slots with
          // displayName first; an empty group yields null instead of an array.
          if (PropertyBag2.Instance.GetBool(StringDecoder.DecodeString(1390533325))) {
            ToolLibrary library = EntityList.Instance.FindByName(this.groupName);
            if (library.Count <= 0)
              return null;
            string[] names = new string[library.Count + 1];
            names[0] = this.displayName;
            for (int i = 0; i < library.Count; i++)
              names[i + 1] = library[i].GetProgramName();
            return names;
          }
          else {
            // Otherwise merges the tools of every library without duplicates, sorts them, shows
            // one fixed name as a translated label, and puts displayName in front. It may appear
            // twice, for example {B, A, B, C}.
            List<string> names = new List<string>();
            foreach (ToolLibrary library in EntityList.Instance) {
              foreach (CamOperation tool in library) {
                string toolName = tool.GetProgramName() == StringDecoder.DecryptString(428062858)
                  ? DocumentManager.Instance.Translate(StringDecoder.DecryptString2(920047024))
                  : tool.GetProgramName();
                if (!names.Contains(toolName))
                  names.Add(toolName);
              }
            }
            names.Sort();
            names.Insert(0, this.displayName);
            return names.ToArray();
          }
        case 3: return flowRate;
        case 4: return dropletSize;
        case 5: return this.temperature;
        case 6: return this.humidity;
        case 7: return coolingTime;
        case 8: return pressure;
        case 9: return this.pauseTime;
        case 10: return this.maxAngle;
        case 11: return delay;
        case 12: return enabled;
        case 13:
          // Slot 0 is the translated label of the current type, followed by the three translated
          // choices None, Mist and Flood, built in the same prefix-plus-upper-case-name form
          // ApplyProperty case 13 compares against.
          return new string[] {
            DocumentManager.Instance.Translate(StringDecoder.ResolveCachedString(1265196823) + coolingType.ToString().ToUpper()),
            DocumentManager.Instance.Translate(StringDecoder.DecryptString3(871140141) + TORVITRO.Cam.CoolingType.None.ToString().ToUpper()),
            DocumentManager.Instance.Translate(StringDecoder.DecryptString3(871140141) + TORVITRO.Cam.CoolingType.Mist.ToString().ToUpper()),
            DocumentManager.Instance.Translate(StringDecoder.DecryptString3(871140141) + TORVITRO.Cam.CoolingType.Flood.ToString().ToUpper())
          };
        case 14: return this.spreadAngle;
        case 15: return isLocked;
        case 16: return this.offset;
        case 17: {
          // Length is the settings count plus two: slot 0 holds the current value, slot 1 a fixed
          // entry, and slots 2 onward the setting names. With 3 settings the array has 5 entries.
          string[] labels = new string[SettingsCollection.Instance.Count + 2];
          for (int i = 0; i < labels.Length - 2; i++)
            labels[i + 2] = SettingsCollection.Instance[i].Name;
          labels[1] = StringDecoder.DecryptString2(920046895);
          labels[0] = unitLabel;
          return labels;
        }
        case 18: {
          // Same layout as case 17, with iconPath in slot 0 and a different fixed entry in slot 1.
          string[] labels = new string[SettingsCollection.Instance.Count + 2];
          for (int i = 0; i < labels.Length - 2; i++)
            labels[i + 2] = SettingsCollection.Instance[i].Name;
          labels[1] = StringDecoder.DecodeText(1401822842);
          labels[0] = iconPath;
          return labels;
        }
        default:
          return null;
      }
    }

    /// <summary>
    /// Labels for indices 0–18; any other index returns the same StringDecoder value the
    /// constructor gives to name.
    /// </summary>
    public string GetPropertyName(int propertyIndex)
    {
      switch (propertyIndex) {
        case 0:
          return StringDecoder.DecryptString2(920046976);
        case 1:
          return StringDecoder.DecodeText(1401822927);
        case 2:
          return StringDecoder.DecryptString3(871140152);
        case 3:
          return StringDecoder.DecodeString(1390533312);
        case 4:
          return StringDecoder.DecryptString(428062780);
        case 5:
          return StringDecoder.DecryptString2(920046979);
        case 6:
          return StringDecoder.DecodeText(1401822912);
        case 7:
          return StringDecoder.DecryptString3(871140159);
        case 8:
          return StringDecoder.DecodeString(1390533315);
        case 9:
          return StringDecoder.DecryptString(428062781);
        case 10:
          return StringDecoder.DecryptString2(920046978);
        case 11:
          return StringDecoder.DecodeText(1401822913);
        case 12:
          return StringDecoder.DecryptString3(871140158);
        case 13:
          return StringDecoder.DecodeString(1390533314);
        case 14:
          return StringDecoder.DecryptString(428062770);
        case 15:
          return StringDecoder.DecryptString2(920046989);
        case 16:
          return StringDecoder.DecodeText(1401822914);
        case 17:
          return StringDecoder.DecryptString3(871140140);
        case 18:
          return StringDecoder.DecodeString(1390533373);
        default:
          return StringDecoder.DecryptString(428062858);
      }
    }

    /// <summary>
    /// 19 is the number of property indices, 0 to 18; IFontProvider.GetCount returns it.
    /// </summary>
    public int GetFormatVersion()
    {
      return 19;
    }

    /// <summary>
    /// Constant false, reported through IFontProvider.IsModified.
    /// </summary>
    public bool IsTemporary()
    {
      return false;
    }

    /// <summary>
    /// Returns null for any index.
    /// </summary>
    public FontFamily GetFontFamily(int propertyIndex)
    {
      return null;
    }

    #region File loading/saving

    public void ReadFrom(BinaryReader reader, int version)
    {
      // Version 1000 is a fixed positional layout of thirteen fields in this exact order. The
      // fields it does not cover keep their current values, and no terminator is read.
      if (version == 1000) {
        this.name = reader.ReadString();
        this.title = reader.ReadString();
        index = reader.ReadInt32();
        flowRate = reader.ReadDouble();
        pressure = reader.ReadDouble();
        dropletSize = reader.ReadDouble();
        coolingTime = reader.ReadDouble();
        this.pauseTime = reader.ReadDouble();
        delay = reader.ReadDouble();
        enabled = reader.ReadBoolean();
        coolingType = (TORVITRO.Cam.CoolingType)reader.ReadInt32();
        this.spreadAngle = reader.ReadDouble();
        isLocked = reader.ReadBoolean();
        return;
      }

      // Other versions read key/value pairs until the terminator key, so field order does not
      // matter. A key with no branch here consumes no value, so every key a writer emits needs a
      // matching branch. A stream that ends before the terminator makes BinaryReader throw
      // EndOfStreamException.
      string key = reader.ReadString();
      while (key != StringDecoder.DecodeString3(1596659390)) {
        if (key == StringDecoder.DecodeText(1401822961))
          this.name = reader.ReadString();
        else if (key == StringDecoder.DecodeString(1390533372))
          this.title = reader.ReadString();
        else if (key == StringDecoder.DecryptString2(920046988))
          index = reader.ReadInt32();
        else if (key == StringDecoder.DecryptString3(871140157))
          this.displayName = reader.ReadString();
        else if (key == StringDecoder.DecryptString(428062771))
          flowRate = reader.ReadDouble();
        else if (key == StringDecoder.DecodeText(1401822915))
          pressure = reader.ReadDouble();
        else if (key == StringDecoder.DecodeString(1390533375))
          dropletSize = reader.ReadDouble();
        else if (key == StringDecoder.DecryptString2(920046991))
          coolingTime = reader.ReadDouble();
        else if (key == StringDecoder.DecryptString3(871140156))
          this.pauseTime = reader.ReadDouble();
        else if (key == StringDecoder.DecryptString(428062723))
          delay = reader.ReadDouble();
        else if (key == StringDecoder.ResolveCachedString(1265196851))
          enabled = reader.ReadBoolean();
        else if (key == StringDecoder.DecryptString2(920046990))
          coolingType = (TORVITRO.Cam.CoolingType)reader.ReadInt32();
        else if (key == StringDecoder.DecodeString3(1596659389))
          this.spreadAngle = reader.ReadDouble();
        else if (key == StringDecoder.DecodeText(1401822916))
          isLocked = reader.ReadBoolean();
        else if (key == StringDecoder.DecodeString4(978986812))
          this.maxAngle = reader.ReadDouble();
        else if (key == StringDecoder.DecryptString3(871140147))
          unitLabel = reader.ReadString();
        else if (key == StringDecoder.DecryptString4(1188681671))
          iconPath = reader.ReadString();
        else if (key == StringDecoder.DecodeString(1390533326))
          this.offset = reader.ReadDouble();
        else if (key == StringDecoder.DecodeString2(417595407))
          this.temperature = reader.ReadDouble();
        else if (key == StringDecoder.DecryptString(428062768))
          this.humidity = reader.ReadDouble();
        else if (key == StringDecoder.ResolveCachedString(1265196848))
          this.groupName = reader.ReadString();
        else if (key == StringDecoder.DecryptString2(920046985)) {
          // Only tool type 0 has a payload read here, and it is read into a MillTool that is not
          // stored on this profile, so later keys start at the right position; other tool types
          // read no further bytes.
          TORVITRO.Cam.ToolType toolType = (TORVITRO.Cam.ToolType)reader.ReadInt32();
          if (toolType == 0) {
            MillTool tool = new MillTool();
            tool.ReadBinary(reader);
          }
        }
        key = reader.ReadString();
      }
    }

    public void WriteTo(BinaryWriter writer)
    {
      // Writes each field as a named entry, so ReadFrom can take them in any order. The bare
      // string written last is what ends ReadFrom's loop, and this method never writes the
      // version-1000 positional layout.
      BinaryExtensions.WriteNamedString(writer, StringDecoder.DecryptString2(920046984), this.name);
      BinaryExtensions.WriteNamedString(writer, StringDecoder.ResolveCachedString(1265196849), this.title);
      BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecryptString(428062769), index);
      BinaryExtensions.WriteNamedString(writer, StringDecoder.DecodeString2(417595406), this.displayName);
      BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeString(1390533374), flowRate);
      BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecryptString4(1188681670), pressure);
      BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecryptString3(871140146), dropletSize);
      BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeString4(978986787), coolingTime);
      BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeText(1401822917), this.pauseTime);
      BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeString3(1596659338), delay);
      BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecryptString2(920046987), enabled);
      BinaryExtensions.WriteNamedInt(writer, StringDecoder.ResolveCachedString(1265196854), (int)coolingType);
      BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecryptString(428062774), this.spreadAngle);
      BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecodeString2(417595393), isLocked);
      BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeString(1390533369), this.maxAngle);
      BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecryptString4(1188681721), this.offset);
      BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecryptString3(871140145), this.temperature);
      BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeString4(978986786), this.humidity);
      BinaryExtensions.WriteNamedString(writer, StringDecoder.DecodeText(1401822918), this.groupName);
      BinaryExtensions.WriteNamedString(writer, StringDecoder.DecodeString3(1596659391), unitLabel);
      BinaryExtensions.WriteNamedString(writer, StringDecoder.DecryptString2(920046986), iconPath);
      writer.Write(StringDecoder.ResolveCachedString(1265196855));
    }

    public void Deserialize(string path, int version)
    {
      // Reads from a single named group of the entry file. Missing entries fall back to the
      // defaults given; for displayName that default is its current value.
      EntryStore store = new EntryStore(path);
      
      store.SelectGroup(StringDecoder.DecodeString(1390533368));

      this.name = store.GetValue(StringDecoder.DecryptString2(920046997));
      this.title = store.GetValueOrDefault(StringDecoder.ResolveCachedString(1265196852), StringDecoder.DecryptString3(871140242));
      this.displayName = store.GetValueOrDefault(StringDecoder.DecodeString4(978986785), this.displayName);
      flowRate = store.GetDouble(StringDecoder.DecryptString3(871140144), 0.0);
      pressure = store.GetDouble(StringDecoder.DecodeString(1390533371), 0.0);
      dropletSize = store.GetDouble(StringDecoder.DecryptString(428062775), 0.0);
      coolingTime = store.GetDouble(StringDecoder.DecryptString2(920046996), 0.0);
      this.groupName = store.GetValueOrDefault(StringDecoder.DecodeText(1401822919), StringDecoder.DecodeString2(417595552));
      this.pauseTime = store.GetDouble(StringDecoder.DecodeString(1390533370), 0.0);
      delay = store.GetDouble(StringDecoder.DecryptString(428062772), 0.0);
      enabled = store.GetBool(StringDecoder.DecryptString2(920046999), true);
      // Cooling text is compared after upper-casing, so case in the file does not matter. Anything
      // other than the two recognised texts becomes None.
      string cooling = store.GetValueOrDefault(StringDecoder.ResolveCachedString(1265196853), StringDecoder.DecryptString3(871140151));
      string upper = cooling.ToUpper();
      if (upper == StringDecoder.DecryptString(428062773)) {
        coolingType = TORVITRO.Cam.CoolingType.Mist;
      }
      else if (upper == StringDecoder.ResolveCachedString(1265196842)) {
        coolingType = TORVITRO.Cam.CoolingType.Flood;
      }
      else {
        coolingType = TORVITRO.Cam.CoolingType.None;
      }
      this.spreadAngle = store.GetDouble(StringDecoder.DecodeString(1390533365), 0.0);
      isLocked = store.GetBool(StringDecoder.DecryptString(428062762), true);
      this.maxAngle = store.GetDouble(StringDecoder.DecryptString3(871140150), 0.0);
      this.offset = store.GetDouble(StringDecoder.DecodeString(1390533364), 0.0);
      this.temperature = store.GetDouble(StringDecoder.DecryptString(428062763), 0.0);
      this.humidity = store.GetDouble(StringDecoder.DecryptString2(920046998), 0.0);
      this.offset = store.GetDouble(StringDecoder.DecodeText(1401822936), 0.0);
      unitLabel = store.GetValueOrDefault(StringDecoder.DecryptString3(871140149), StringDecoder.ResolveCachedString(1265196957));
      iconPath = store.GetValueOrDefault(StringDecoder.DecryptString(428062760), StringDecoder.DecodeString4(978986909));

      MillTool tool = new MillTool();
      tool.LoadFromFile(path);
    }

    public void Serialize(string path)
    {
      // Writes the same settings as Deserialize reads, except index and visible. The cooling type
      // goes out as one of three texts, and Save at the end writes the entries out.
      EntryStore store = new EntryStore(path);
      
      store.SelectGroup(StringDecoder.DecodeString4(978986784));

      store.AddEntry(StringDecoder.DecryptString2(920046997), this.name);
      store.AddEntry(StringDecoder.ResolveCachedString(1265196852), this.title);
      store.AddEntry(StringDecoder.DecryptString(428062761), this.displayName);
      store.AddEntry(StringDecoder.DecodeString2(417595392), flowRate);
      store.AddEntry(StringDecoder.DecodeString3(1596659376), pressure);
      store.AddEntry(StringDecoder.DecryptString4(1188681720), dropletSize);
      store.AddEntry(StringDecoder.ResolveCachedString(1265196843), coolingTime);
      store.AddEntry(StringDecoder.DecodeString4(978986791), this.groupName);
      store.AddEntry(StringDecoder.DecodeText(1401822937), this.pauseTime);
      store.AddEntry(StringDecoder.DecodeString(1390533367), delay);
      store.AddEntry(StringDecoder.DecryptString2(920046999), enabled);
      switch (coolingType) {
        case TORVITRO.Cam.CoolingType.Flood:
          store.AddEntry(StringDecoder.DecryptString4(1188681723), StringDecoder.DecryptString2(920046993));
          break;
        case TORVITRO.Cam.CoolingType.Mist:
          store.AddEntry(StringDecoder.ResolveCachedString(1265196853), StringDecoder.DecryptString3(871140148));
          break;
        default:
          store.AddEntry(StringDecoder.DecodeString3(1596659377), StringDecoder.DecodeString(1390533366));
          break;
      }
      store.AddEntry(StringDecoder.DecodeString4(978986790), this.spreadAngle);
      store.AddEntry(StringDecoder.DecodeString2(417595395), isLocked);
      store.AddEntry(StringDecoder.DecodeString3(1596659378), this.maxAngle);
      store.AddEntry(StringDecoder.DecryptString4(1188681722), this.offset);
      store.AddEntry(StringDecoder.ResolveCachedString(1265196840), this.temperature);
      store.AddEntry(StringDecoder.DecodeString4(978986789), this.humidity);
      store.AddEntry(StringDecoder.DecodeString2(417595394), unitLabel);
      store.AddEntry(StringDecoder.DecodeString(1390533361), iconPath);

      store.Save();
    }
    #endregion // File loading/saving

    #region Properties comparison

    /// <summary>
    /// Exact comparison of the same fields Clone copies, except index, groupName, temperature,
    /// humidity and visible; profiles that differ only in those compare equal. A null other throws,
    /// and a NaN setting makes a profile unequal even to a copy of itself.
    /// </summary>
    public bool ValueEquals(CoolingProfile other)
    {
      if (other.name != this.name) return false;
      if (other.title != this.title) return false;
      if (other.displayName != this.displayName) return false;
      if (other.flowRate != flowRate) return false;
      if (other.pressure != pressure) return false;
      if (other.dropletSize != dropletSize) return false;
      if (other.coolingTime != coolingTime) return false;
      if (other.pauseTime != this.pauseTime) return false;
      if (other.delay != delay) return false;
      if (other.enabled != enabled) return false;
      if (other.coolingType != coolingType) return false;
      if (other.spreadAngle != this.spreadAngle) return false;
      if (other.isLocked != isLocked) return false;
      if (other.maxAngle != this.maxAngle) return false;
      if (other.offset != this.offset) return false;
      if (other.unitLabel != unitLabel) return false;
      if (other.iconPath != iconPath) return false;

      return true;
    }
    #endregion // Properties comparison

    /// <summary>
    /// Indexes the collection directly, so an out-of-range columnIndex throws
    /// ArgumentOutOfRangeException; keyA and keyB do not affect the result.
    /// </summary>
    internal static ColumnDefinition GetColumnAt(ColumnDefinitionCollection columns, int columnIndex, int keyA, int keyB)
    {
      return columns[columnIndex];
    }

    /// <summary>
    /// Subscribes without ever removing the handler, so the element keeps a reference to it for as
    /// long as the element lives.
    /// </summary>
    internal static void AddSizeChangedHandler(FrameworkElement element, SizeChangedEventHandler handler, int keyA, int keyB)
    {
      element.SizeChanged += handler;
    }

    internal static void SaveText(string path, string contents, int keyA, int keyB)
    {
      // File.WriteAllText creates or overwrites the file and writes UTF-8 without a byte order
      // mark.
      File.WriteAllText(path, contents);
    }

      /// <summary>
      /// The IFontProvider members pass straight through: SetValue, GetValue and GetLabel to the
      /// indexed property methods, GetCount to the 19 indices, IsModified to IsTemporary, and the
      /// two index lists to GetLevelIndices and GetModeIndices.
      /// </summary>
      bool IFontProvider.SetValue(int index, object value) { return this.ApplyProperty(index, value); }
      object IFontProvider.GetValue(int index) { return this.GetPropertyValue(index); }
      string IFontProvider.GetLabel(int index) { return this.GetPropertyName(index); }
      int IFontProvider.GetCount() { return this.GetFormatVersion(); }
      bool IFontProvider.IsModified() { return this.IsTemporary(); }
      int[] IFontProvider.GetIndexList() { return this.GetLevelIndices(); }
      int[] IFontProvider.FormatHelper() { return this.GetModeIndices(); }
  }
}
