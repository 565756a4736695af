/*
 * Holds one machining pass as a list of Shape3D items, together with the feed, height, cooling and
 * function settings that apply to all of them. Those settings are filled in three ways: copied
 * from an attached ToolSettings preset through its change handlers, copied from a MillCutter
 * catalog entry, or edited one row at a time through ParameterCount, GetLabel, GetValue and
 * TrySetValue. In that row interface, rows 0 to 16 are fixed, and the later rows depend on the two
 * selected functions. Most setting changes end in OnChanged, which updates every shape and then
 * raises Changed. Read and Write store the settings as keyed entries followed by the shapes, and
 * OptimizePath reorders the shapes by nearest entry point.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using TORVITRO.Cam;

namespace Geometry
{
    [DefaultMember("Item")]
    public partial class Toolpath : List<Shape3D>, IPathElement, IDisposable
    {
        /// <summary>
        /// Maps each key string of the stored format to a case number used by Read. It is built on
        /// the first key Read meets and is then shared by all instances. These case numbers belong
        /// to Read alone and differ from the row numbers used by GetValue and TrySetValue.
        /// </summary>
        private static Dictionary<string, int> readKeys;

        /// <summary>
        /// Preset this toolpath follows, or null. Only AttachTool replaces it, while Clone copies
        /// the reference directly. While it is set, OnToolChanged and OnToolUpdated are subscribed
        /// to it.
        /// </summary>
        private ToolSettings tool;
        private string name;
        private bool visible;
        /// <summary>
        /// Name and position of the selected entry in ItemCollection2.Instance. CatalogName,
        /// SelectCatalogItem, OnToolChanged and the end of Read all set both together. GetValue row
        /// 2 resets them to entry 0 when the index is out of range.
        /// </summary>
        private string catalogName;
        private int catalogIndex;
        private double feedRate;
        private double plungeRate;
        private double retractHeight;
        private double stepOver;
        private double offset;
        private double leadIn;
        private bool autoRetract;
        private CoolingType cooling;
        private double angle;
        private bool showPath;
        private Color color;
        private bool isActive;
        /// <summary>
        /// Owning document. It is marked dirty on tool, catalog and item changes, and activated
        /// when IsActive changes or Refresh is called.
        /// </summary>
        private Document2 project;
        /// <summary>
        /// Created empty in the constructor and exposed through Points; no method here adds to it,
        /// and Clone does not copy it.
        /// </summary>
        private List<ViewElement> points;
        private double dwell;
        /// <summary>
        /// Becomes true only at the end of Read. Until then, AddItem may replace dwell for some
        /// drilling shapes.
        /// </summary>
        private bool isLoaded;
        /// <summary>
        /// Names of the two functions looked up in ThemeList.Instance. A key that matches no
        /// function still has its selector row but adds no argument rows.
        /// </summary>
        private string primaryKey;
        private string secondaryKey;
        /// <summary>
        /// Argument values for the function named by primaryKey (and, below, secondaryKey), one per
        /// argument, stored as text. Each may be null until GetValue, a selector edit or Read fills
        /// it. OnToolChanged sets it back to null when the preset names a different function.
        /// </summary>
        protected object[] primaryValues;
        protected object[] secondaryValues;
        private double zOffset;
        /// <summary>
        /// Set by Read and passed to each shape's Load; Clone copies it.
        /// </summary>
        private DrawingDocument machine;
        /// <summary>
        /// A topHeight of exactly 0 puts id 6 into GetParameterIds, and a positive one appends row
        /// 6 to GetValueIndexes.
        /// </summary>
        private double topHeight;
        private double bottomHeight;

        /// <summary>
        /// Raised from OnChanged, only after every shape has been updated.
        /// </summary>
        public event EventHandler Changed;

        /// <summary>
        /// Raised by AddItem when notify is true, by NotifyItemAdded, and once per shape by
        /// RaiseItemsAdded.
        /// </summary>
        public event CacheEntryEventHandler ItemAdded;

        /// <summary>
        /// Raised after DeleteItem or DetachItem takes the shape out of the list; DeleteItem has
        /// already disposed it by then.
        /// </summary>
        public event CacheEntryEventHandler ItemRemoved;

        public event CacheEntryEventHandler ItemChanged;

        public DrawingDocument Machine
        {
            get { return machine; }
            set { machine = value; }
        }

        public Document2 Project
        {
            get { return project; }
        }

        public ToolSettings Tool
        {
            get { return tool; }
            // Goes through AttachTool with refresh, so assigning a preset at once copies all its
            // settings and updates each shape. Assigning null only unsubscribes and clears the
            // tool.
            set { AttachTool(value, true); }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public bool Visible
        {
            get { return visible; }
        }

        public int CatalogIndex
        {
            get { return catalogIndex; }
        }

        public double FeedRate
        {
            get { return feedRate; }
        }

        public double PlungeRate
        {
            get { return plungeRate; }
        }

        public double BottomHeight
        {
            get { return bottomHeight; }
        }

        public double TopHeight
        {
            get { return topHeight; }
        }

        public double RetractHeight
        {
            get { return retractHeight; }
        }

        public double StepOver
        {
            get { return stepOver; }
        }

        public double Offset
        {
            get { return offset; }
        }

        public double LeadIn
        {
            get { return leadIn; }
        }

        public bool AutoRetract
        {
            get { return autoRetract; }
        }

        public CoolingType Cooling
        {
            get { return cooling; }
        }

        public double Angle
        {
            get { return angle; }
        }

        public double Dwell
        {
            get { return dwell; }
        }

        public bool ShowPath
        {
            get { return showPath; }
        }

        public Color Color
        {
            get { return color; }
            set { color = value; }
        }

        public List<ViewElement> Points
        {
            get { return points; }
        }

        public bool IsActive
        {
            get { return isActive; }
            set
            {
                // Only a real change passes the new value to each shape's SetLocked and activates
                // the project; setting the same value again does nothing.
                if (isActive != value)
                {
                    isActive = value;
                    foreach (Shape3D item in this)
                    {
                        item.SetLocked(value);
                    }

                    project.Activate();
                }
            }
        }

        public string PrimaryKey
        {
            get { return primaryKey; }
        }

        public string SecondaryKey
        {
            get { return secondaryKey; }
        }

        public object[] PrimaryValues
        {
            get { return primaryValues; }
        }

        public object[] SecondaryValues
        {
            get { return secondaryValues; }
        }

        public double ZOffset
        {
            get { return zOffset; }
            set { zOffset = value; }
        }

        public string CatalogName
        {
            get { return catalogName; }
            set
            {
                catalogName = value;
                // An unknown name gives -1, which is stored as index 0, while catalogName keeps
                // the text that was given.
                catalogIndex = ItemCollection2.Instance.IndexOf(ItemCollection2.Instance.FindByName(catalogName));
                if (catalogIndex == -1)
                {
                    catalogIndex = 0;
                }

                // Each shape re-reads its tool state after the catalog choice changes, whether or
                // not the name was found.
                foreach (Shape3D item in this)
                {
                    item.UpdateToolState();
                }
            }
        }

        /// <summary>
        /// Only activates the owning project; the shapes are not touched.
        /// </summary>
        public void Refresh()
        {
            project.Activate();
        }

        /// <summary>
        /// Shapes are updated before listeners hear Changed, so a handler sees shapes that already
        /// reflect the new settings. Each call costs one Update per shape.
        /// </summary>
        protected virtual void OnChanged(EventArgs e)
        {
            foreach (Shape3D item in this)
            {
                item.Update();
            }

            if (this.Changed != null)
            {
                SettingsStore.RaiseEvent(this.Changed, this, e, 990, 956);
            }
        }

        protected virtual void OnItemAdded(CacheEntryEventArgs e)
        {
            this.ItemAdded?.Invoke(this, e);
        }

        protected virtual void OnItemRemoved(CacheEntryEventArgs e)
        {
            this.ItemRemoved?.Invoke(this, e);
        }

        protected virtual void OnItemChanged(CacheEntryEventArgs e)
        {
            this.ItemChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Lets a shape report its own change through this toolpath's ItemChanged event; this
        /// method is the only place here that raises ItemChanged.
        /// </summary>
        public void NotifyItemChanged(Shape3D item)
        {
            OnItemChanged(new CacheEntryEventArgs(this, item));
        }

        /// <summary>
        /// Starts with fixed defaults and no tool, so no preset handlers are subscribed yet.
        /// </summary>
        public Toolpath(Document2 project, string name)
        {
            this.project = project;
            this.tool = null;
            visible = true;
            catalogIndex = 0;
            feedRate = 1000.0;
            plungeRate = 1000.0;
            retractHeight = -10.0;
            stepOver = 1.0;
            offset = 0.0;
            leadIn = 0.0;
            autoRetract = true;
            cooling = CoolingType.None;
            angle = 0.0;
            showPath = true;
            color = DocumentExporter.GetNamedColor(833, 876);
            this.name = name;
            isActive = true;
            points = new List<ViewElement>();
            // This value is replaced a few lines down by the label of catalog entry 0, so only
            // that later name remains, matching catalogIndex 0.
            catalogName = StringDecoder.DecryptString2(687115555);
            dwell = 0.0;
            // Both function keys start as fixed texts. While primaryValues and secondaryValues are
            // null, GetValue creates placeholders for a key that names an existing function.
            primaryKey = StringDecoder.DecodeString(540082149);
            secondaryKey = StringDecoder.DecodeString6(224054228);
            zOffset = 0.0;
            catalogName = ItemCollection2.Instance[0].GetLabel();
            topHeight = 0.0;
            bottomHeight = 0.0;
        }

        /// <summary>
        /// Disposes each shape and then empties the list with the base Clear, so no ItemRemoved
        /// events are raised.
        /// </summary>
        public void Dispose()
        {
            foreach (Shape3D item in this)
            {
                item.Dispose();
            }

            Clear();
        }

        /// <summary>
        /// Copies the settings only. The result has no shapes, an empty Points list, and null
        /// primaryValues and secondaryValues, which GetValue refills with placeholders when first
        /// asked. The tool reference is copied without AttachTool, so the copy is not subscribed to
        /// the preset, and preset changes reach only this instance. The name defaults to an empty
        /// string.
        /// </summary>
        public Toolpath Clone(string name = "")
        {
            Toolpath copy = new Toolpath(project, name);
            copy.catalogName = catalogName;
            copy.tool = tool;
            copy.visible = visible;
            copy.catalogIndex = catalogIndex;
            copy.feedRate = feedRate;
            copy.plungeRate = plungeRate;
            copy.retractHeight = retractHeight;
            copy.stepOver = stepOver;
            copy.offset = offset;
            copy.leadIn = leadIn;
            copy.autoRetract = autoRetract;
            copy.cooling = cooling;
            copy.angle = angle;
            copy.showPath = showPath;
            copy.color = color;
            copy.isActive = isActive;
            copy.dwell = dwell;
            copy.isLoaded = isLoaded;
            copy.primaryKey = primaryKey;
            copy.secondaryKey = secondaryKey;
            copy.zOffset = zOffset;
            copy.machine = machine;
            copy.topHeight = topHeight;
            copy.bottomHeight = bottomHeight;
            return copy;
        }

        /// <summary>
        /// Collects parameter ids from the settings and the shapes. Id 6 is added when topHeight is
        /// exactly 0, a plasma MillCutter catalog entry adds ten more, and then each shape is
        /// checked in list order. The list can hold the same id twice: 6 when both of the first
        /// conditions hold, and 10 from the plasma set and again from the final step.
        /// </summary>
        public virtual int[] GetParameterIds()
        {
            List<int> list = new List<int>();
            if (topHeight == 0.0)
            {
                list.Add(6);
            }

            // When the catalog name is not found, or the entry is not a MillCutter, the plasma ids
            // are skipped.
            if (ItemCollection2.Instance.FindByName(CatalogName) is MillCutter)
            {
                if ((ItemCollection2.Instance.FindByName(CatalogName) as MillCutter).GetShapeType() == MillType.Plasma)
                {
                    list.Add(5);
                    list.Add(6);
                    list.Add(7);
                    list.Add(9);
                    list.Add(10);
                    list.Add(11);
                    list.Add(12);
                    list.Add(13);
                    list.Add(14);
                    list.Add(16);
                }
            }

            bool allShapesRenderable = true;
            foreach (Shape3D item in this)
            {
                if (item.GetModel() == OperationKind.Drilling)
                {
                    DrillToolpath2 drill = item as DrillToolpath2;
                    // The first drilling shape with one of these five operations ends the method
                    // early. The ids gathered so far are returned, so neither 8 nor the final 10
                    // is added.
                    DrillOperation operation = drill.IsInitialized();
                    if (operation == DrillOperation.Boring
                        || operation == DrillOperation.Tapping
                        || operation == DrillOperation.Manual
                        || operation == 0
                        || operation == DrillOperation.PeckDrilling)
                    {
                        return list.ToArray();
                    }
                }

                // Any shape that cannot render, and any section element, keeps id 8 out of the
                // result; the loop still continues to look for early-return drilling shapes.
                if (!item.CanRender())
                {
                    allShapesRenderable = false;
                }

                if (item.GetModel() == OperationKind.SectionElement)
                {
                    allShapesRenderable = false;
                }
            }

            // An empty toolpath passes this test, so it gets id 8 and then id 10.
            if (allShapesRenderable)
            {
                list.Add(8);
            }

            list.Add(10);
            return list.ToArray();
        }

        /// <summary>
        /// Lists the rows that hold function argument values, using the same layout as GetValue.
        /// Example: with two primary values and one secondary value, row 17 is the primary
        /// selector, rows 18 and 19 are its values, row 20 is the secondary selector and row 21 its
        /// value. The result is then 18, 19, 21, followed by 6 when topHeight is above 0.
        /// </summary>
        public virtual int[] GetValueIndexes()
        {
            // ParameterCount() is 18 plus GetExtraCount(), so this is always 17, the primary
            // selector row.
            int row = ParameterCount() - GetExtraCount() - 1;
            List<int> list = new List<int>();
            row++;
            // The counts come from the stored arrays, not from the function definitions, and a
            // null or empty array adds no rows.
            if (primaryValues != null && primaryValues.Length > 0)
            {
                for (int i = 0; i < primaryValues.Length; i++)
                {
                    list.Add(row++);
                }
            }

            // Steps over the secondary selector row.
            row++;
            if (secondaryValues != null && secondaryValues.Length > 0)
            {
                for (int j = 0; j < secondaryValues.Length; j++)
                {
                    list.Add(row++);
                }
            }

            if (topHeight > 0.0)
            {
                list.Add(6);
            }

            return list.ToArray();
        }

        /// <summary>
        /// Returns the display value for one row. Scalar rows give the plain value. List rows (0,
        /// 2, 13 and the two selectors) give a string array whose element 0 is the current choice
        /// and whose other elements are the options. Rows from 17 up are built together as one
        /// array, and the requested entry is returned.
        /// </summary>
        public object GetValue(int index)
        {
            // When the catalog instance is null, every row answers null, the scalar rows included.
            if (ItemCollection2.Instance == null)
            {
                return null;
            }

            switch (index)
            {
                case 0:
                    {
                        if (ToolSettingsList.Instance.Count <= 0)
                        {
                            return null;
                        }

                        // Element 0 is the current choice, either the preset's label or a fixed
                        // default text. Element 1 is a fixed entry, and every preset in ToolSettingsList
                        // follows. An empty cache yields null instead of a list.
                        string[] presetChoices = new string[ToolSettingsList.Instance.Count + 2];
                        presetChoices[0] = StringDecoder.DecodeString2(1906432652);
                        presetChoices[1] = StringDecoder.ResolveString(1017064632);
                        if (tool != null)
                        {
                            presetChoices[0] = tool.GetLabel();
                        }

                        for (int i = 0; i < ToolSettingsList.Instance.Count; i++)
                        {
                            presetChoices[i + 2] = ToolSettingsList.Instance[i].GetLabel();
                        }

                        return presetChoices;
                    }
                case 1:
                    return visible;
                case 2:
                    {
                        if (ItemCollection2.Instance.Count <= 0)
                        {
                            return null;
                        }

                        // Element 0 holds the current entry's label, and the other elements hold
                        // every catalog label in order, so three entries give a four-element
                        // array.
                        string[] catalogChoices = new string[ItemCollection2.Instance.Count + 1];
                        catalogChoices[0] = StringDecoder.DecodeString(540082149);
                        // Reading this row also resets an out-of-range index: index and name move
                        // to entry 0, while element 0 keeps the fixed text instead of that entry's
                        // label.
                        if (catalogIndex < 0 || catalogIndex >= ItemCollection2.Instance.Count)
                        {
                            catalogIndex = 0;
                            catalogName = ItemCollection2.Instance[0].GetLabel();
                        }
                        else
                        {
                            catalogChoices[0] = ItemCollection2.Instance[catalogIndex].GetLabel();
                        }

                        for (int j = 0; j < ItemCollection2.Instance.Count; j++)
                        {
                            catalogChoices[j + 1] = ItemCollection2.Instance[j].GetLabel();
                        }

                        return catalogChoices;
                    }
                case 3:
                    return feedRate;
                case 4:
                    return plungeRate;
                case 5:
                    return topHeight;
                case 6:
                    return bottomHeight;
                case 7:
                    return stepOver;
                case 8:
                    return retractHeight;
                case 9:
                    return offset;
                case 10:
                    return dwell;
                case 11:
                    return leadIn;
                case 12:
                    return autoRetract;
                case 13:
                    {
                        // Element 0 is the localized text of the current cooling mode, and
                        // elements 1 to 3 are the texts for None, Mist and Flood. TrySetValue row
                        // 13 compares the chosen text with localized texts built from each mode
                        // name.
                        string[] coolingChoices = new string[4];
                        coolingChoices[0] = Localizer.Creator.GetString(SyntaxColorizer.ConcatStrings(StringDecoder.DecodeString4(1467998898), TextFormatter.Normalize(ImageAsset.ObjectToString(cooling, 925, 1016), 430, 504), 270, 278));
                        coolingChoices[1] = Localizer.Creator.GetString(SyntaxColorizer.ConcatStrings(StringDecoder.DecodeString5(1434660582), TextFormatter.Normalize(ImageAsset.ObjectToString(CoolingType.None, 45, 72), 375, 289), 928, 952));
                        coolingChoices[2] = Localizer.Creator.GetString(SyntaxColorizer.ConcatStrings(StringDecoder.DecodeString5(1434660582), TextFormatter.Normalize(ImageAsset.ObjectToString(CoolingType.Mist, 602, 575), 894, 808), 151, 143));
                        coolingChoices[3] = Localizer.Creator.GetString(SyntaxColorizer.ConcatStrings(StringDecoder.DecodeString5(1434660582), TextFormatter.Normalize(ImageAsset.ObjectToString(CoolingType.Flood, 167, 194), 458, 412), 750, 758));
                        return coolingChoices;
                    }
                case 14:
                    return angle;
                case 15:
                    return showPath;
                case 16:
                    return zOffset;
                default:
                    {
                        // The last row is always the color, whatever the function argument counts
                        // are.
                        if (index == ParameterCount() - 1)
                        {
                            return color;
                        }

                        // Option list for both selectors: element 0 is set to the current key
                        // below, element 1 is a fixed entry, and the display name of each
                        // ThemeList function follows from element 2 on.
                        string[] functionChoices = new string[ThemeList.Instance.Count + 2];
                        for (int i = 0; i < functionChoices.Length - 2; i++)
                        {
                            functionChoices[i + 2] = ThemeList.Instance[i].DisplayName();
                        }

                        functionChoices[1] = StringDecoder.DecodeString3(1540053451);
                        // row starts at the primary selector row, 17. Lower entries of rowValues stay
                        // null because the switch above answers those rows.
                        int row = ParameterCount() - GetExtraCount() - 1;
                        int rowCount = ParameterCount();
                        object[] rowValues = new object[rowCount];
                        functionChoices[0] = primaryKey;
                        // functionChoices is reused for the secondary selector below, so the primary row
                        // gets a copy. Without the copy, both selector rows would show
                        // secondaryKey as their current choice.
                        rowValues[row++] = ArrayCloner.CloneArray(functionChoices, 501, 421);
                        if (ThemeList.Instance.FindByName(primaryKey) != null)
                        {
                            // The first read of a selected function's rows creates one placeholder
                            // per argument. From then on the array exists, and Write saves it.
                            if (primaryValues == null)
                            {
                                primaryValues = new object[ThemeList.Instance.FindByName(primaryKey).Arguments().Length];
                                for (int j = 0; j < primaryValues.Length; j++)
                                {
                                    primaryValues[j] = StringDecoder.DecodeString3(1540053451);
                                }
                            }

                            for (int j = 0; j < primaryValues.Length; j++)
                            {
                                rowValues[row++] = primaryValues[j];
                            }
                        }

                        functionChoices[0] = secondaryKey;
                        rowValues[row++] = functionChoices;
                        if (ThemeList.Instance.FindByName(secondaryKey) != null)
                        {
                            if (secondaryValues == null)
                            {
                                secondaryValues = new object[ThemeList.Instance.FindByName(secondaryKey).Arguments().Length];
                                for (int j = 0; j < secondaryValues.Length; j++)
                                {
                                    secondaryValues[j] = StringDecoder.DecodeString(540082149);
                                }
                            }

                            for (int j = 0; j < secondaryValues.Length; j++)
                            {
                                rowValues[row++] = secondaryValues[j];
                            }
                        }

                        // An index that is negative, or at least ParameterCount(), falls outside
                        // rowValues and throws IndexOutOfRangeException.
                        return rowValues[index];
                    }
            }
        }

        /// <summary>
        /// Returns the caption for each row in GetValue's layout: fixed captions for rows 0 to 16
        /// and the last row, a fixed caption for each selector row, and the function's own argument
        /// names for the argument rows.
        /// </summary>
        public string GetLabel(int index)
        {
            switch (index)
            {
                case 0:
                    return StringDecoder.DecodeString4(1467998897);
                case 1:
                    return StringDecoder.DecodeString3(1540053317);
                case 2:
                    return StringDecoder.ResolveString(1017064502);
                case 3:
                    return StringDecoder.DecodeString6(224054095);
                case 4:
                    return StringDecoder.DecodeString2(1906432516);
                case 5:
                    return StringDecoder.DecodeString4(1467998896);
                case 6:
                    return StringDecoder.DecodeString3(1540053318);
                case 7:
                    return StringDecoder.ResolveString(1017064505);
                case 8:
                    return StringDecoder.DecodeString6(224054094);
                case 9:
                    return StringDecoder.DecodeString2(1906432519);
                case 10:
                    return StringDecoder.DecodeString4(1467998895);
                case 11:
                    return StringDecoder.DecodeString3(1540053319);
                case 12:
                    return StringDecoder.ResolveString(1017064504);
                case 13:
                    return StringDecoder.DecodeString6(224054093);
                case 14:
                    return StringDecoder.DecodeString2(1906432518);
                case 15:
                    return StringDecoder.DecodeString4(1467998894);
                case 16:
                    return StringDecoder.DecodeString3(1540053312);
                default:
                    {
                        if (index == ParameterCount() - 1)
                        {
                            return StringDecoder.DecryptString(1890623546);
                        }

                        int row = ParameterCount() - GetExtraCount() - 1;
                        int rowCount = ParameterCount();
                        string[] rowLabels = new string[rowCount];
                        // This is the caption of row 17. The argument captions that follow come
                        // from the function definition, not from the stored values.
                        rowLabels[row++] = StringDecoder.DecodeString5(1434660583);
                        if (ThemeList.Instance.FindByName(primaryKey) != null)
                        {
                            for (int j = 0; j < ThemeList.Instance.FindByName(primaryKey).Arguments().Length; j++)
                            {
                                rowLabels[row++] = ThemeList.Instance.FindByName(primaryKey).Arguments()[j];
                            }
                        }

                        rowLabels[row++] = StringDecoder.Decrypt(957506213);
                        if (ThemeList.Instance.FindByName(secondaryKey) != null)
                        {
                            for (int j = 0; j < ThemeList.Instance.FindByName(secondaryKey).Arguments().Length; j++)
                            {
                                rowLabels[row++] = ThemeList.Instance.FindByName(secondaryKey).Arguments()[j];
                            }
                        }

                        // Has the same bounds as GetValue: an index outside the array throws.
                        return rowLabels[index];
                    }
            }
        }

        /// <summary>
        /// Seventeen fixed rows plus the color row make 18, and GetExtraCount adds the two selector
        /// rows and all argument rows. Example: a primary function with three arguments and no
        /// matching secondary function gives 18 + 5 = 23 rows, with the color at row 22.
        /// </summary>
        public int ParameterCount()
        {
            return 18 + GetExtraCount();
        }

        /// <summary>
        /// Counts from the function definitions in ThemeList, not from primaryValues or
        /// secondaryValues. A key with no matching function adds only its selector row.
        /// </summary>
        private int GetExtraCount()
        {
            int extraCount = 2;
            if (ThemeList.Instance.FindByName(primaryKey) != null)
            {
                extraCount += ThemeList.Instance.FindByName(primaryKey).Arguments().Length;
            }

            if (ThemeList.Instance.FindByName(secondaryKey) != null)
            {
                extraCount += ThemeList.Instance.FindByName(secondaryKey).Arguments().Length;
            }

            return extraCount;
        }

        /// <summary>
        /// Writes one row's edited value back into the settings. List rows expect an Array and use
        /// its element 0. Rows 3, 4, 7, 11 and 12 drop the attached preset when the value really
        /// changes, so later preset edits no longer overwrite it. The result is false for rows 0, 3
        /// to 7, 11 and 12, for the selectors, for argument rows and for a matched catalog label;
        /// it is true for the rest.
        /// </summary>
        public bool TrySetValue(int index, object value)
        {
            switch (index)
            {
                case 0:
                    {
                        // A null or empty choice detaches the current preset. Any other name is
                        // looked up and attached with refresh; when a preset is attached,
                        // OnChanged is reached through OnToolChanged rather than called here.
                        string text = (string)SplashWindow.GetElement((Array)value, 0, 176, 130);
                        if (text != null && Gauge.NotEquals(text, "", 200, 160))
                        {
                            AttachTool(ToolSettingsList.Instance.FindByName(text), true);
                        }
                        else
                        {
                            AttachTool(null, true);
                        }

                        return false;
                    }
                case 1:
                    visible = (bool)value;
                    OnChanged(EventArgs.Empty);
                    return true;
                case 2:
                    {
                        string catalogLabel = (string)SplashWindow.GetElement((Array)value, 0, 141, 191);
                        // Each catalog label is compared in order, and the first match wins. A
                        // label that matches nothing changes nothing and returns true.
                        for (int i = 0; i < ItemCollection2.Instance.Count; i++)
                        {
                            if (ArcSegment.StringsEqual(ItemCollection2.Instance[i].GetLabel(), catalogLabel, 181, 199))
                            {
                                SelectCatalogItem(i);
                                OnChanged(EventArgs.Empty);
                                return false;
                            }
                        }

                        return true;
                    }
                case 3:
                    {
                        // The parsed value is adjusted before the comparison. Only a real change
                        // stores it, drops the preset and raises Changed.
                        double value1 = DrillToolpath2.AdjustValue(ValueConverter2.ToDouble(value, feedRate), 786, 783);
                        if (value1 != feedRate)
                        {
                            feedRate = value1;
                            AttachTool(null, true);
                            OnChanged(EventArgs.Empty);
                        }

                        return false;
                    }
                case 4:
                    {
                        double value2 = DrillToolpath2.AdjustValue(ValueConverter2.ToDouble(value, plungeRate), 130, 159);
                        if (value2 != plungeRate)
                        {
                            plungeRate = value2;
                            AttachTool(null, true);
                            OnChanged(EventArgs.Empty);
                        }

                        return false;
                    }
                case 5:
                    {
                        // Top and bottom heights change without dropping the preset, so a later
                        // preset change overwrites them again.
                        double newTopHeight = DrillToolpath2.AdjustValue(ValueConverter2.ToDouble(value, topHeight), 734, 707);
                        if (newTopHeight != topHeight)
                        {
                            topHeight = newTopHeight;
                            OnChanged(EventArgs.Empty);
                        }

                        return false;
                    }
                case 6:
                    {
                        double newBottomHeight = DrillToolpath2.AdjustValue(ValueConverter2.ToDouble(value, bottomHeight), 381, 352);
                        if (newBottomHeight != bottomHeight)
                        {
                            bottomHeight = newBottomHeight;
                            OnChanged(EventArgs.Empty);
                        }

                        return false;
                    }
                case 7:
                    {
                        double value3 = DrillToolpath2.AdjustValue(ValueConverter2.ToDouble(value, stepOver), 987, 966);
                        if (value3 != stepOver)
                        {
                            stepOver = value3;
                            AttachTool(null, true);
                            OnChanged(EventArgs.Empty);
                        }

                        return false;
                    }
                case 8:
                    // Rows 8, 9, 10, 14 and 15 store the value and raise Changed even when it is
                    // unchanged, and they keep the preset attached.
                    retractHeight = ValueConverter2.ToDouble(value, retractHeight);
                    OnChanged(EventArgs.Empty);
                    return true;
                case 9:
                    offset = ValueConverter2.ToDouble(value, offset);
                    OnChanged(EventArgs.Empty);
                    return true;
                case 10:
                    dwell = ValueConverter2.ToDouble(value, dwell);
                    OnChanged(EventArgs.Empty);
                    return true;
                case 11:
                    {
                        // Lead-in and auto-retract drop the preset on a real change but do not
                        // call OnChanged, so the shapes are not updated and Changed is not raised.
                        double value4 = DrillToolpath2.AdjustValue(ValueConverter2.ToDouble(value, leadIn), 818, 815);
                        if (value4 != leadIn)
                        {
                            leadIn = value4;
                            AttachTool(null, true);
                        }

                        return false;
                    }
                case 12:
                    {
                        bool newAutoRetract = ValueConverter2.ToBool(value, autoRetract);
                        if (newAutoRetract != autoRetract)
                        {
                            autoRetract = newAutoRetract;
                            AttachTool(null, true);
                        }

                        return false;
                    }
                case 13:
                    {
                        // All three comparisons run. A text that matches none of them leaves
                        // cooling as it was, but Changed is still raised.
                        string coolingLabel = (string)SplashWindow.GetElement((Array)value, 0, 896, 946);
                        if (ArcSegment.StringsEqual(coolingLabel, Localizer.Creator.GetString(SyntaxColorizer.ConcatStrings("COOLING_", TextFormatter.Normalize(ImageAsset.ObjectToString(CoolingType.None, 277, 368), 42, 124), 127, 103)), 95, 45))
                        {
                            cooling = CoolingType.None;
                        }

                        if (ArcSegment.StringsEqual(coolingLabel, Localizer.Creator.GetString(SyntaxColorizer.ConcatStrings("COOLING_", TextFormatter.Normalize(ImageAsset.ObjectToString(CoolingType.Mist, 590, 555), 224, 182), 75, 83)), 688, 706))
                        {
                            cooling = CoolingType.Mist;
                        }

                        if (ArcSegment.StringsEqual(coolingLabel, Localizer.Creator.GetString(SyntaxColorizer.ConcatStrings("COOLING_", TextFormatter.Normalize(ImageAsset.ObjectToString(CoolingType.Flood, 513, 612), 190, 232), 981, 973)), 675, 721))
                        {
                            cooling = CoolingType.Flood;
                        }

                        OnChanged(EventArgs.Empty);
                        return true;
                    }
                case 14:
                    angle = ValueConverter2.ToDouble(value, angle);
                    OnChanged(EventArgs.Empty);
                    return true;
                case 15:
                    showPath = ValueConverter2.ToBool(value, showPath);
                    OnChanged(EventArgs.Empty);
                    return true;
                case 16:
                    // Accepts only values from 0 up to, but not including, 90: 45 is stored, while
                    // 90 or -5 are ignored. Nothing is raised either way, and the result is true.
                    if (ValueConverter2.ToDouble(value, 0.0) >= 0.0 && ValueConverter2.ToDouble(value, 0.0) < 90.0)
                    {
                        zOffset = ValueConverter2.ToDouble(value, 0.0);
                    }

                    return true;
                default:
                    {
                        if (index == ParameterCount() - 1)
                        {
                            // Keeps the old color so that shapes are recolored, and Changed
                            // raised, only when the new color differs. A string is parsed, and any
                            // other value is cast, so it must already be a Color.
                            Color color2 = color;
                            if (value is string)
                            {
                                Color = ValueConverter.ToColor(value);
                            }
                            else
                            {
                                Color = (Color)value;
                            }

                            if (ColorPickerControl2.ColorsDiffer(color2, color, 214, 179))
                            {
                                foreach (Shape3D item2 in this)
                                {
                                    item2.SetColor(color);
                                }

                                OnChanged(EventArgs.Empty);
                            }

                            return true;
                        }

                        // primarySlot is 17. secondarySlot comes after the primary argument rows,
                        // counted from primaryValues when present and otherwise from the function
                        // definition. It is 18 when primaryKey names no function.
                        int primarySlot = ParameterCount() - GetExtraCount() - 1;
                        int secondarySlot = primarySlot + 1;
                        if (ThemeList.Instance.FindByName(primaryKey) != null)
                        {
                            secondarySlot = primarySlot + 1 + (primaryValues != null ? primaryValues.Length : ThemeList.Instance.FindByName(primaryKey).Arguments().Length);
                        }

                        if (index == primarySlot)
                        {
                            // A new primary choice replaces the key and resets the values to one
                            // empty string per argument, or to an empty array when the key names
                            // no function. This also moves every later row, including the color
                            // row.
                            primaryKey = (string)SplashWindow.GetElement((Array)value, 0, 168, 154);
                            if (ThemeList.Instance.FindByName(primaryKey) != null)
                            {
                                primaryValues = new object[ThemeList.Instance.FindByName(primaryKey).Arguments().Length];
                                for (int j = 0; j < primaryValues.Length; j++)
                                {
                                    primaryValues[j] = "";
                                }
                            }
                            else
                            {
                                primaryValues = new object[0];
                            }

                            return false;
                        }

                        if (index == secondarySlot)
                        {
                            secondaryKey = (string)SplashWindow.GetElement((Array)value, 0, 945, 899);
                            if (ThemeList.Instance.FindByName(secondaryKey) != null)
                            {
                                secondaryValues = new object[ThemeList.Instance.FindByName(secondaryKey).Arguments().Length];
                                for (int j = 0; j < secondaryValues.Length; j++)
                                {
                                    secondaryValues[j] = "";
                                }
                            }
                            else
                            {
                                secondaryValues = new object[0];
                            }

                            return false;
                        }

                        // Argument rows store the text form of the value at its position. Example:
                        // with primarySlot 17, firstPrimary is 18, so an edit to row 19 writes
                        // primaryValues[1].
                        int firstPrimary = primarySlot + 1;
                        if (ThemeList.Instance.FindByName(primaryKey) != null && primaryValues != null && index < firstPrimary + primaryValues.Length)
                        {
                            primaryValues[index - firstPrimary] = value.ToString();
                            return false;
                        }

                        int firstSecondary = secondarySlot + 1;
                        if (ThemeList.Instance.FindByName(secondaryKey) != null && secondaryValues != null && index < firstSecondary + secondaryValues.Length)
                        {
                            secondaryValues[index - firstSecondary] = value.ToString();
                            return false;
                        }

                        // Any other index changes nothing and returns true.
                        return true;
                    }
            }
        }

        /// <summary>
        /// Always false for a toolpath.
        /// </summary>
        public bool CanMerge()
        {
            return false;
        }

        /// <summary>
        /// Returns null for every row.
        /// </summary>
        public FontFamily GetFontFamily(int index)
        {
            return null;
        }

        /// <summary>
        /// Switches to a catalog entry chosen by position, and does nothing when that index is
        /// already selected. For a MillCutter entry, the feed, plunge, step-over, lead-in,
        /// auto-retract, height and name values are copied from the cutter; for any other entry,
        /// catalogName stays at the fixed text set just below. Each shape is then selected in the
        /// project, activated and laid out again. The preset is dropped last, so later preset edits
        /// do not overwrite the catalog values.
        /// </summary>
        private void SelectCatalogItem(int index)
        {
            if (catalogIndex != index)
            {
                project.SetIsDirty(true);
                catalogIndex = index;
                catalogName = StringDecoder.DecodeString6(224054228);
                if (catalogIndex >= 0 && catalogIndex < ItemCollection2.Instance.Count && ItemCollection2.Instance[catalogIndex] is MillCutter)
                {
                    MillCutter cutter = (MillCutter)ItemCollection2.Instance[catalogIndex];
                    feedRate = cutter.GetDepth();
                    plungeRate = cutter.GetOrder();
                    stepOver = ((CamOperation)cutter).GetTolerance();
                    leadIn = cutter.GetStepover();
                    autoRetract = cutter.GetEnabled();
                    catalogName = ((CamOperation)cutter).GetLabel();
                    bottomHeight = cutter.GetLabel();
                    topHeight = cutter.GetToolKind();
                }

                foreach (Shape3D item in this)
                {
                    project.SetSelectedItem(item);
                    item.Activate();
                    item.UpdateToolState();
                    item.UpdateLayout();
                }

                AttachTool(null, true);
            }
        }

        /// <summary>
        /// Moves the change subscriptions from the old preset to the new one. Because removal comes
        /// before adding, re-attaching the same preset leaves one subscription of each handler. A
        /// null value only unsubscribes and clears tool, without marking the project dirty. With
        /// refresh false, as Read uses it, the preset is subscribed but the values already held are
        /// kept.
        /// </summary>
        private void AttachTool(ToolSettings value, bool refresh = true)
        {
            if (this.tool != null)
            {
                this.tool.RemoveChangedHandler(OnToolChanged);
                this.tool.RemoveUpdatedHandler(OnToolUpdated);
            }

            this.tool = value;
            if (this.tool != null)
            {
                project.SetIsDirty(true);
                this.tool.AddChangedHandler(OnToolChanged);
                this.tool.AddUpdatedHandler(OnToolUpdated);
                if (refresh)
                {
                    // Copies every setting from the preset and raises Changed, then brings each
                    // shape's tool state and layout up to date.
                    OnToolChanged(value, EventArgs.Empty);
                    foreach (Shape3D item in this)
                    {
                        item.UpdateToolState();
                        item.UpdateLayout();
                    }
                }
            }
        }

        /// <summary>
        /// Overwrites the settings with the preset's values each time the preset reports a change,
        /// and on every attach with refresh.
        /// </summary>
        private void OnToolChanged(object sender, EventArgs e)
        {
            project.SetIsDirty(true);
            catalogName = this.tool.GetTarget();
            catalogIndex = this.tool.GetIndex();
            // When the preset's target equals this fixed text, it is swapped for another fixed
            // catalog name, and the index is looked up again.
            if (ArcSegment.StringsEqual(catalogName, StringDecoder.DecodeString4(1467998781), 238, 156))
            {
                catalogName = StringDecoder.DecryptString(1890623547);
                catalogIndex = ItemCollection2.Instance.IndexOf(ItemCollection2.Instance.FindByName(catalogName));
            }

            feedRate = this.tool.GetFlow();
            plungeRate = this.tool.GetTemperature();
            retractHeight = this.tool.GetPressure();
            stepOver = this.tool.GetMass();
            offset = this.tool.GetDensity();
            leadIn = this.tool.GetSpeed();
            autoRetract = this.tool.GetIsActive();
            cooling = this.tool.GetCooling();
            dwell = this.tool.GetHumidity();
            angle = this.tool.GetVolume();
            showPath = this.tool.GetIsEnabled();
            zOffset = this.tool.GetAngle();
            // Stored argument values are dropped only when the preset names a different function,
            // so values entered for an unchanged function are kept. GetValue recreates
            // placeholders for a dropped array when the function exists.
            if (primaryKey != this.tool.GetCode())
            {
                primaryValues = null;
            }
            if (secondaryKey != this.tool.GetTag())
            {
                secondaryValues = null;
            }
            primaryKey = this.tool.GetCode();
            secondaryKey = this.tool.GetTag();
            topHeight = this.tool.GetOffset();
            bottomHeight = this.tool.GetDepth();
            OnChanged(EventArgs.Empty);
        }

        /// <summary>
        /// When the preset signals an update, the toolpath detaches from it, keeps the values
        /// already copied, and raises Changed.
        /// </summary>
        private void OnToolUpdated(object sender, EventArgs e)
        {
            AttachTool(null, true);
            OnChanged(EventArgs.Empty);
        }

        public void NotifyItemAdded(Shape3D item)
        {
            OnItemAdded(new CacheEntryEventArgs(this, item));
        }

        /// <summary>
        /// Binds the shape to this toolpath and gives it the toolpath color before it joins the
        /// list, so ItemAdded listeners see it already set up.
        /// </summary>
        public void AddItem(Shape3D item, bool notify = true)
        {
            project.SetIsDirty(true);
            item.SetCanvas(this);
            item.SetColor(color);
            // A drilling shape whose operation is boring, tapping, manual or 0 sets dwell to twice
            // Tolerances.Epsilon. Read sets isLoaded only after its loop, so shapes added while
            // reading also take this branch and overwrite a dwell read earlier in the same stream.
            if (!isLoaded && item.GetModel() == OperationKind.Drilling)
            {
                DrillToolpath2 drill = item as DrillToolpath2;
                if (drill.IsInitialized() == DrillOperation.Boring)
                {
                    dwell = Tolerances.Epsilon * 2.0;
                }
                else if (drill.IsInitialized() == DrillOperation.Tapping)
                {
                    dwell = Tolerances.Epsilon * 2.0;
                }
                else if (drill.IsInitialized() == DrillOperation.Manual)
                {
                    dwell = Tolerances.Epsilon * 2.0;
                }
                else if (drill.IsInitialized() == 0)
                {
                    dwell = Tolerances.Epsilon * 2.0;
                }
            }

            Add(item);
            if (notify)
            {
                OnItemAdded(new CacheEntryEventArgs(this, item));
            }
        }

        /// <summary>
        /// Disposes the shape before removing it, so ItemRemoved handlers receive a shape that is
        /// already disposed; DetachItem removes without disposing.
        /// </summary>
        public void DeleteItem(Shape3D item)
        {
            project.SetIsDirty(true);
            item.Dispose();
            Remove(item);
            OnItemRemoved(new CacheEntryEventArgs(this, item));
        }

        public void DetachItem(Shape3D item)
        {
            project.SetIsDirty(true);
            Remove(item);
            OnItemRemoved(new CacheEntryEventArgs(this, item));
        }

        /// <summary>
        /// Empties the list from the front. Each shape is detached, which raises ItemRemoved, and
        /// is disposed afterwards, so handlers still see it undisposed. The loop stops when Count
        /// reaches 0.
        /// </summary>
        public void DisposeItems()
        {
            project.SetIsDirty(true);
            while (Count > 0)
            {
                // The reference is taken first because DetachItem takes the shape out of the list.
                Shape3D item = base[0];
                DetachItem(base[0]);
                item.Dispose();
            }
        }

        /// <summary>
        /// Does nothing for an inactive toolpath. A stored boolean setting, read once per call with
        /// a default of true, decides whether each shape also runs Apply after PositionLayers.
        /// </summary>
        public void Recalculate()
        {
            if (isActive)
            {
                bool applyEnabled = SettingsStore2.FieldAccessor.GetBool(StringDecoder.DecodeString6(224054092), true);
                foreach (Shape3D item in this)
                {
                    item.PositionLayers();
                    if (applyEnabled)
                    {
                        item.Apply();
                    }
                }
            }
        }

        /// <summary>
        /// Resets each shape's toolpath, but only while the toolpath is active.
        /// </summary>
        public void ResetItems()
        {
            if (isActive)
            {
                foreach (Shape3D item in this)
                {
                    item.ResetToolpath();
                }
            }
        }

        /// <summary>
        /// Raises ItemAdded once per shape in list order without changing the list. AddItem with
        /// notify false is the path that skips these events.
        /// </summary>
        public void RaiseItemsAdded()
        {
            foreach (Shape3D item in this)
            {
                OnItemAdded(new CacheEntryEventArgs(this, item));
            }
        }

        /// <summary>
        /// Maps a stored shape kind to a new empty shape built on the project's data source. Both
        /// outline kinds produce an OutlinePath, and the surface-plot kind produces a
        /// SliceOperation. An unknown kind gives null, which Read turns into InvalidDataException.
        /// </summary>
        private Shape3D CreateShape(OperationKind kind)
        {
            switch (kind)
            {
                case OperationKind.ContourLayer:
                    return new ContourLayer(project.GetDataSource());
                case OperationKind.OutlinePath:
                case OperationKind.OutlinePathAlt:
                    return new OutlinePath(project.GetDataSource());
                case OperationKind.DockingGroup:
                    return new DockingGroup(project.GetDataSource());
                case OperationKind.TimelineTrackGroup:
                    return new TimelineTrackGroup(project.GetDataSource());
                case OperationKind.Drilling:
                    return new DrillToolpath2(project.GetDataSource());
                case OperationKind.ExtrudedSolid:
                    return new ExtrudedSolid(project.GetDataSource());
                case OperationKind.NodeCollection:
                    return new NodeCollection(project.GetDataSource());
                case OperationKind.ThemeVariant:
                    return new ThemeVariant(project.GetDataSource());
                case OperationKind.ToolpathGenerator:
                    return new ToolpathGenerator(project.GetDataSource());
                case OperationKind.DrillToolpath:
                    return new DrillToolpath(project.GetDataSource());
                case OperationKind.SurfacePlot:
                    return new SliceOperation(project.GetDataSource());
                case OperationKind.AnimatedPanel:
                    return new AnimatedPanel(project.GetDataSource());
                case OperationKind.ChartSeries3D:
                    return new ChartSeries3D(project.GetDataSource());
                case OperationKind.SectionElement:
                    return new SectionElement(project.GetDataSource());
                case OperationKind.Bar3DSeries:
                    return new Bar3DSeries(project.GetDataSource());
                default:
                    return null;
            }
        }

        /// <summary>
        /// Reads keyed entries until the end marker. Each key decides what follows: a scalar, a
        /// function definition, a value list, the shapes or a preset name, so the entries may come
        /// in any order. A key not in the table reads nothing more, and the next key is read right
        /// after it. After the loop, the catalog name is resolved to an index.
        /// </summary>
        public void Read(BinaryReader reader, DrawingDocument machine)
        {
            this.machine = machine;
            // The first key is read with LineRenderer.ReadText and later keys with
            // BinaryReader.ReadString, which throws EndOfStreamException if the stream ends before
            // the end marker. A null key is skipped.
            string text = LineRenderer.ReadText(reader, 225, 245);
            while (text != StringDecoder.DecryptString(1890623733))
            {
                if (text != null)
                {
                    if (readKeys == null)
                    {
                        readKeys = new Dictionary<string, int>(28)
                        {
                            { StringDecoder.DecodeString(540082021), 0 },
                            { StringDecoder.Decrypt(957506212), 1 },
                            { StringDecoder.DecryptString2(687115702), 2 },
                            { StringDecoder.DecryptString(1890623544), 3 },
                            { StringDecoder.DecodeString5(1434660576), 4 },
                            { StringDecoder.DecodeString(540082020), 5 },
                            { StringDecoder.Decrypt(957506215), 6 },
                            { StringDecoder.DecryptString2(687115657), 7 },
                            { StringDecoder.DecryptString(1890623545), 8 },
                            { StringDecoder.DecodeString5(1434660577), 9 },
                            { StringDecoder.DecodeString6(224054091), 10 },
                            { StringDecoder.DecryptString2(687115656), 11 },
                            { StringDecoder.DecodeString2(1906432513), 12 },
                            { StringDecoder.DecodeString(540082019), 13 },
                            { StringDecoder.DecodeString4(1467998893), 14 },
                            { StringDecoder.DecryptString(1890623542), 15 },
                            { StringDecoder.DecodeString3(1540053313), 16 },
                            { StringDecoder.Decrypt(957506214), 17 },
                            { StringDecoder.ResolveString(1017064507), 18 },
                            { StringDecoder.DecodeString5(1434660578), 19 },
                            { StringDecoder.DecodeString6(224054090), 20 },
                            { StringDecoder.DecryptString2(687115659), 21 },
                            { StringDecoder.DecodeString2(1906432512), 22 },
                            { StringDecoder.DecodeString(540082018), 23 },
                            { StringDecoder.DecodeString4(1467998892), 24 },
                            { StringDecoder.DecryptString(1890623543), 25 },
                            { StringDecoder.DecodeString3(1540053314), 26 },
                            { StringDecoder.Decrypt(957506209), 27 }
                        };
                    }

                    int value;
                    if (readKeys.TryGetValue(text, out value))
                    {
                        switch (value)
                        {
                            case 0:
                                name = LineRenderer.ReadText(reader, 525, 537);
                                break;
                            case 1:
                                visible = ElementList.ReadFlag(reader, 773, 813);
                                break;
                            case 2:
                                // The index read here is computed again from catalogName after the
                                // loop.
                                catalogIndex = Polyline3D.ReadInteger(reader, 658, 646);
                                break;
                            case 3:
                                catalogName = LineRenderer.ReadText(reader, 41, 61);
                                break;
                            case 4:
                                feedRate = BinaryHelpers.ReadBinaryDouble(reader, 931, 991);
                                break;
                            case 5:
                                plungeRate = BinaryHelpers.ReadBinaryDouble(reader, 380, 256);
                                break;
                            case 6:
                                retractHeight = BinaryHelpers.ReadBinaryDouble(reader, 114, 14);
                                break;
                            case 7:
                                stepOver = BinaryHelpers.ReadBinaryDouble(reader, 12, 112);
                                break;
                            case 8:
                                offset = BinaryHelpers.ReadBinaryDouble(reader, 352, 284);
                                break;
                            case 9:
                                dwell = BinaryHelpers.ReadBinaryDouble(reader, 927, 995);
                                break;
                            case 10:
                                leadIn = BinaryHelpers.ReadBinaryDouble(reader, 472, 420);
                                break;
                            case 11:
                                autoRetract = ElementList.ReadFlag(reader, 808, 768);
                                break;
                            case 12:
                                cooling = (CoolingType)Polyline3D.ReadInteger(reader, 255, 235);
                                break;
                            case 13:
                                angle = BinaryHelpers.ReadBinaryDouble(reader, 451, 447);
                                break;
                            case 14:
                                showPath = ElementList.ReadFlag(reader, 961, 1001);
                                break;
                            case 15:
                                zOffset = BinaryHelpers.ReadBinaryDouble(reader, 636, 512);
                                break;
                            case 16:
                                color = BinaryHelper.ReadColor(reader);
                                break;
                            case 17:
                                isActive = ElementList.ReadFlag(reader, 397, 421);
                                break;
                            case 18:
                                topHeight = BinaryHelpers.ReadBinaryDouble(reader, 791, 875);
                                break;
                            case 19:
                                bottomHeight = BinaryHelpers.ReadBinaryDouble(reader, 333, 305);
                                break;
                            case 20:
                                primaryKey = LineRenderer.ReadText(reader, 800, 820);
                                break;
                            case 21:
                                secondaryKey = LineRenderer.ReadText(reader, 506, 494);
                                break;
                            case 22:
                                {
                                    // A function definition from the file is added to ThemeList
                                    // only when FindByValue finds none by that name. Otherwise the
                                    // existing definition is kept, and the one just read is
                                    // dropped after its bytes are consumed.
                                    ScriptFunction function = new ScriptFunction();
                                    function.Read(reader);
                                    if (ThemeList.Instance.FindByValue(function.Name()) == null)
                                    {
                                        ThemeList.Instance.Add(function);
                                    }

                                    break;
                                }
                            case 23:
                                {
                                    ScriptFunction function2 = new ScriptFunction();
                                    function2.Read(reader);
                                    if (ThemeList.Instance.FindByValue(function2.Name()) == null)
                                    {
                                        ThemeList.Instance.Add(function2);
                                    }

                                    break;
                                }
                            case 24:
                                {
                                    // A negative count throws InvalidDataException, and zero gives
                                    // an empty array. Each value is read back as text.
                                    int primaryCount = Polyline3D.ReadInteger(reader, 303, 315);
                                    if (primaryCount < 0)
                                    {
                                        throw new InvalidDataException();
                                    }

                                    List<object> readPrimary = new List<object>();
                                    for (int j = 0; j < primaryCount; j++)
                                    {
                                        readPrimary.Add(LineRenderer.ReadText(reader, 950, 930));
                                    }

                                    primaryValues = readPrimary.ToArray();
                                    break;
                                }
                            case 25:
                                {
                                    int secondaryCount = Polyline3D.ReadInteger(reader, 91, 79);
                                    if (secondaryCount < 0)
                                    {
                                        throw new InvalidDataException();
                                    }

                                    List<object> readSecondary = new List<object>();
                                    for (int i = 0; i < secondaryCount; i++)
                                    {
                                        readSecondary.Add(LineRenderer.ReadText(reader, 794, 782));
                                    }

                                    secondaryValues = readSecondary.ToArray();
                                    break;
                                }
                            case 26:
                                {
                                    // Each shape is stored as its kind number followed by its own
                                    // data. After Load, the shape generates its toolpaths between
                                    // SetDirty(true) and SetDirty(false). It is then added with an
                                    // ItemAdded event and the dwell rule of AddItem, and
                                    // ThreadHelper.ProcessEvents is called before the next shape.
                                    int shapeCount = Polyline3D.ReadInteger(reader, 237, 249);
                                    for (int j = 0; j < shapeCount; j++)
                                    {
                                        Shape3D shape = CreateShape((OperationKind)Polyline3D.ReadInteger(reader, 310, 290));
                                        if (shape == null)
                                        {
                                            throw new InvalidDataException();
                                        }

                                        shape.SetCanvas(this);
                                        shape.Load(reader, machine);
                                        shape.SetDirty(true);
                                        shape.SetColor(color);
                                        shape.GenerateToolpaths();
                                        shape.SetDirty(false);
                                        AddItem(shape, true);
                                        ThreadHelper.ProcessEvents();
                                    }

                                    break;
                                }
                            case 27:
                                {
                                    string presetName = LineRenderer.ReadText(reader, 219, 207);
                                    if (presetName != null && presetName != StringDecoder.DecodeString5(1434660460))
                                    {
                                        // Attaches without refresh, so the values just read are
                                        // not overwritten by the preset. Only the catalog entry is
                                        // taken from the preset, and only when its target exists
                                        // in the catalog.
                                        AttachTool(ToolSettingsList.Instance.FindByName(presetName), false);
                                        if (ToolSettingsList.Instance.FindByName(presetName) != null)
                                        {
                                            if (ItemCollection2.Instance.FindByName(ToolSettingsList.Instance.FindByName(presetName).GetTarget()) != null)
                                            {
                                                catalogName = ToolSettingsList.Instance.FindByName(presetName).GetTarget();
                                                catalogIndex = ToolSettingsList.Instance.FindByName(presetName).GetIndex();
                                            }
                                        }
                                    }

                                    break;
                                }
                        }
                    }
                }

                text = reader.ReadString();
            }

            // A catalog name still equal to this fixed text is replaced by the attached preset's
            // target.
            if (catalogName == StringDecoder.DecodeString2(1906432652) && tool != null)
            {
                catalogName = tool.GetTarget();
            }

            // An unknown catalog name falls back to entry 0 and its label, so after Read the name
            // and index refer to the same entry.
            CamOperation catalogItem = ItemCollection2.Instance.FindByName(catalogName);
            if (catalogItem != null)
            {
                catalogIndex = ItemCollection2.Instance.IndexOf(catalogItem);
            }
            else
            {
                catalogIndex = 0;
                catalogName = ItemCollection2.Instance[0].GetLabel();
            }

            // From here on, AddItem no longer changes dwell for drilling shapes.
            isLoaded = true;
        }

        /// <summary>
        /// Writes every setting as a keyed entry, then the shapes, then the end marker that Read
        /// loops until. A function definition is written right after its key only when the key
        /// names a function. Value lists are written only when non-empty, and the preset name only
        /// when a preset is attached.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            BinaryHelper.WriteString(writer, StringDecoder.DecryptString2(687115658), name);
            BinaryHelper.WriteBool(writer, StringDecoder.DecodeString6(224054089), visible);
            BinaryHelper.WriteInt(writer, StringDecoder.DecodeString5(1434660579), catalogIndex);
            BinaryHelper.WriteString(writer, StringDecoder.ResolveString(1017064506), catalogName);
            BinaryHelper.WriteDouble(writer, StringDecoder.Decrypt(957506208), feedRate);
            BinaryHelper.WriteDouble(writer, StringDecoder.DecodeString3(1540053315), plungeRate);
            BinaryHelper.WriteDouble(writer, StringDecoder.DecryptString(1890623540), retractHeight);
            BinaryHelper.WriteDouble(writer, StringDecoder.DecodeString4(1467998891), stepOver);
            BinaryHelper.WriteDouble(writer, StringDecoder.DecodeString(540082017), offset);
            BinaryHelper.WriteDouble(writer, StringDecoder.DecodeString2(1906432515), dwell);
            BinaryHelper.WriteDouble(writer, StringDecoder.DecryptString2(687115661), leadIn);
            BinaryHelper.WriteBool(writer, StringDecoder.DecodeString6(224054088), autoRetract);
            BinaryHelper.WriteInt(writer, StringDecoder.DecodeString5(1434660572), (int)cooling);
            BinaryHelper.WriteDouble(writer, StringDecoder.ResolveString(1017064509), angle);
            BinaryHelper.WriteBool(writer, StringDecoder.Decrypt(957506211), showPath);
            BinaryHelper.WriteDouble(writer, StringDecoder.DecodeString3(1540053340), zOffset);
            BinaryHelper.WriteColor(writer, StringDecoder.DecryptString(1890623541), color);
            BinaryHelper.WriteBool(writer, StringDecoder.DecodeString4(1467998890), isActive);
            BinaryHelper.WriteDouble(writer, StringDecoder.DecodeString(540082016), topHeight);
            BinaryHelper.WriteDouble(writer, StringDecoder.DecodeString2(1906432514), bottomHeight);
            BinaryHelper.WriteString(writer, StringDecoder.DecryptString2(687115660), primaryKey);
            // The definition is stored with the file, so Read can add it to ThemeList when no
            // function of that name is there.
            if (ThemeList.Instance.FindByName(primaryKey) != null)
            {
                RouteGenerator.WriteLabel(writer, StringDecoder.DecodeString3(1540053341), 549, 553);
                ThemeList.Instance.FindByName(primaryKey).Write(writer);
            }

            BinaryHelper.WriteString(writer, StringDecoder.Decrypt(957506210), secondaryKey);
            if (ThemeList.Instance.FindByName(secondaryKey) != null)
            {
                RouteGenerator.WriteLabel(writer, StringDecoder.DecodeString2(1906432724), 950, 954);
                ThemeList.Instance.FindByName(secondaryKey).Write(writer);
            }

            // Null or empty value arrays are not written. Read then leaves the array unchanged,
            // which is null for a newly built toolpath, and GetValue creates placeholders.
            if (primaryValues != null && primaryValues.Length > 0)
            {
                BinaryHelper.WriteInt(writer, StringDecoder.DecodeString3(1540053398), primaryValues.Length);
                for (int i = 0; i < primaryValues.Length; i++)
                {
                    RouteGenerator.WriteLabel(writer, ImageAsset.ObjectToString(primaryValues[i], 13, 104), 865, 877);
                }
            }

            if (secondaryValues != null && secondaryValues.Length > 0)
            {
                BinaryHelper.WriteInt(writer, StringDecoder.ResolveString(1017064508), secondaryValues.Length);
                for (int i = 0; i < secondaryValues.Length; i++)
                {
                    RouteGenerator.WriteLabel(writer, ImageAsset.ObjectToString(secondaryValues[i], 915, 1014), 509, 497);
                }
            }

            if (tool != null)
            {
                BinaryHelper.WriteString(writer, StringDecoder.DecodeString(540082031), tool.GetLabel());
            }

            // The count comes first because Read's shape entry loops exactly that many times. Each
            // shape writes its kind as a raw int, which Read passes to CreateShape.
            BinaryHelper.WriteInt(writer, StringDecoder.Decrypt(957506205), Count);
            foreach (Shape3D item in this)
            {
                writer.Write((int)item.GetModel());
                item.Save(writer);
                ThreadHelper.ProcessEvents();
            }

            writer.Write(StringDecoder.ResolveString(1017064511));
        }

        /// <summary>
        /// Reorders the shapes greedily. Starting from the origin, it takes the remaining shape
        /// whose entry point is nearest to the current position, then moves the position to that
        /// shape's exit point. Example: from (0,0,0), with shape A entering at (10,0,0) and shape B
        /// entering at (3,4,0) and leaving at (20,0,0), B is taken first at distance 5, and the
        /// next search starts from (20,0,0). The list is replaced at the end without item events.
        /// </summary>
        public void OptimizePath()
        {
            List<Shape3D> list = new List<Shape3D>();
            List<Shape3D> remaining = new List<Shape3D>(this);
            Point3D current = default(Point3D);
            Point3D point = default(Point3D);
            // A point at double.MaxValue gives a starting distance that any real candidate point
            // beats.
            Point3D nearest = new Point3D(double.MaxValue, double.MaxValue, 0.0);
            int nearestIndex = 0;
            while (remaining.Count > 0)
            {
                // Reset each round. When no shape offers a point, the first remaining shape is
                // taken, and the position stays where it was.
                nearestIndex = 0;
                nearest = new Point3D(double.MaxValue, double.MaxValue, 0.0);
                for (int i = 0; i < remaining.Count; i++)
                {
                    Shape3D shape = remaining[i];
                    // Drill-style shapes are those of the DrillToolpath kind, plus drilling shapes
                    // with one of six operations; they are judged by their single drill points.
                    bool isDrillStyle = shape.GetModel() == OperationKind.DrillToolpath;
                    if (shape.GetModel() == OperationKind.Drilling)
                    {
                        DrillToolpath2 drill = shape as DrillToolpath2;
                        if (drill.IsInitialized() == DrillOperation.Target)
                        {
                            isDrillStyle = true;
                        }
                        else if (drill.IsInitialized() == DrillOperation.Manual)
                        {
                            isDrillStyle = true;
                        }
                        else if (drill.IsInitialized() == 0)
                        {
                            isDrillStyle = true;
                        }
                        else if (drill.IsInitialized() == DrillOperation.PeckDrilling)
                        {
                            isDrillStyle = true;
                        }
                        else if (drill.IsInitialized() == DrillOperation.Tapping)
                        {
                            isDrillStyle = true;
                        }
                        else if (drill.IsInitialized() == DrillOperation.Boring)
                        {
                            isDrillStyle = true;
                        }
                    }

                    if (isDrillStyle)
                    {
                        List<Point3D> drillPoints = null;
                        if (shape is DrillToolpath2)
                        {
                            // Only a DrillToolpath2 supplies points here; any other drill-style
                            // shape offers none in this search.
                            drillPoints = (shape as DrillToolpath2).Reset();
                        }

                        if (drillPoints != null)
                        {
                            foreach (Point3D item in drillPoints)
                            {
                                // For drill shapes, the nearest hole is both the entry and the
                                // exit, so the next search starts from that hole.
                                if (VectorMath.Distance(current, item) < VectorMath.Distance(current, nearest))
                                {
                                    nearest = item;
                                    point = item;
                                    nearestIndex = i;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Other shapes enter at the first point of their first contour and leave
                        // at the last point of their last contour. A shape with no contours, or
                        // with an empty first contour, offers no point this round.
                        List<Contour> shapeContours = shape.Tessellate(0.0, -1.0, 0.0, 0.0);
                        if (shapeContours.Count > 0 && shapeContours[0].Count > 0 && VectorMath.Distance(current, shapeContours[0].GetFirst().GetFirst()) < VectorMath.Distance(current, nearest))
                        {
                            nearest = shapeContours[0].GetFirst().GetFirst();
                            point = shapeContours[shapeContours.Count - 1].GetLast().GetLast();
                            nearestIndex = i;
                        }
                    }
                }

                list.Add(remaining[nearestIndex]);
                remaining.RemoveAt(nearestIndex);
                current = point;
            }

            Clear();
            AddRange(list);
        }

        /// <summary>
        /// Runs StringDecoder.Initialize once, before the first instance is created or any static
        /// member is used.
        /// </summary>
        [System.Security.SecuritySafeCritical]
        static Toolpath()
        {
            StringDecoder.Initialize();
        }

        /// <summary>
        /// The handle comes from Bitmap.GetHicon, and releasing it is left to the caller.
        /// </summary>
        internal static IntPtr ToIconHandle(System.Drawing.Bitmap bitmap, int key1, int key2)
        {
            return bitmap.GetHicon();
        }

        /// <summary>
        /// Assigns the brush as the outline stroke of the given shape.
        /// </summary>
        internal static void SetStroke(System.Windows.Shapes.Shape shape, Brush brush, int key1, int key2)
        {
            shape.Stroke = brush;
        }
    }
}
