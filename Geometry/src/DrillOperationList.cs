/*
 * Holds an ordered list of SketchElement operations together with one set of drilling parameters:
 * heights, depths, dwell, speeds, coolant, offsets, highlight color and visibility. Editors reach
 * the parameters by integer index through GetFieldName, GetFieldValue and TrySetProperty. Indices
 * 0 to 16 are fixed, then come a label selector and its arguments, then a comment selector and its
 * arguments, and the last index is the highlight color. The list can be bound to an owner whose
 * values OnOwnerChanged copies in, and editing several fields breaks that binding through
 * SetOwner(null). ReadFrom and WriteTo store everything as a keyed stream ending in a terminator
 * key, followed by the child elements.
 */
namespace Geometry
{
    using TORVITRO.Cam;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Threading;
    using System.Windows.Media;
    using System.Windows.Media.Media3D;

    [DefaultMember("Item")]
    public partial class DrillOperationList : List<SketchElement>, ItemNode, IDisposable
    {
        /// <summary>
        /// Optional source of parameter values; while set, this list is subscribed to its Changed
        /// and Refreshed events, so assign it only through SetOwner to keep those subscriptions
        /// paired.
        /// </summary>
        private CameraState owner;
        private string name;
        private bool isEnabled;
        private string toolName;
        /// <summary>
        /// Position of the current tool in ToolLibrary.Instance; the setters and ReadFrom put it
        /// back to 0 when a lookup fails, so readers expect a non-negative value.
        /// </summary>
        private int selectedIndex;
        private double clearanceHeight;
        private double retractHeight;
        private double peckDepth;
        private double dwellTime;
        private double spindleSpeed;
        private double feedRate;
        private bool useCoolant;
        private CoolingType cooling;
        private double offset;
        private bool isActive;
        private Color highlightColor;
        private bool isVisible;
        private PageManager workspace;
        /// <summary>
        /// Handed out as the live list by Segments(); nothing shown here adds to it, and Clone does
        /// not carry it over.
        /// </summary>
        private List<ViewBase2> segments;
        private double tolerance;
        /// <summary>
        /// Stays false until the end of the first ReadFrom; InsertOperation relies on it to adjust
        /// tolerance only for elements inserted before loading completes.
        /// </summary>
        private bool isLoaded;
        private string label;
        private string comment;
        /// <summary>
        /// Values for the arguments of the item named by label, one slot per argument; null means
        /// "not built yet", and GetFieldValue then rebuilds it at the right length.
        /// </summary>
        protected object[] tags;
        /// <summary>
        /// Same role as tags, but for the item named by comment.
        /// </summary>
        protected object[] aliases;
        private double zOffset;
        private DrillDocument settings;
        private double finalDepth;
        private double startDepth;
        /// <summary>
        /// Multicast delegates behind the events; they are changed only through the CompareExchange
        /// loops below, so adding and removing handlers may happen from several threads.
        /// </summary>
        private EventHandler changed;
        private CountChangedHandler operationAdded;
        private CountChangedHandler operationRemoved;
        private CountChangedHandler operationUpdated;

        public DrillDocument Settings()
        {
            return this.settings;
        }

        public void Settings(DrillDocument value)
        {
            this.settings = value;
        }

        public PageManager Workspace()
        {
            return this.workspace;
        }

        public CameraState Owner()
        {
            return this.owner;
        }

        /// <summary>
        /// Goes through SetOwner with refresh on, so a non-null owner immediately overwrites this
        /// list's parameters with its own values.
        /// </summary>
        public void Owner(CameraState value)
        {
            this.SetOwner(value, true);
        }

        public string Name()
        {
            return this.name;
        }

        public void Name(string value)
        {
            this.name = value;
        }

        public bool IsEnabled()
        {
            return this.isEnabled;
        }

        public int SelectedIndex()
        {
            return this.selectedIndex;
        }

        public double ClearanceHeight()
        {
            return this.clearanceHeight;
        }

        public double RetractHeight()
        {
            return this.retractHeight;
        }

        public double StartDepth()
        {
            return this.startDepth;
        }

        public double FinalDepth()
        {
            return this.finalDepth;
        }

        public double PeckDepth()
        {
            return this.peckDepth;
        }

        public double DwellTime()
        {
            return this.dwellTime;
        }

        public double SpindleSpeed()
        {
            return this.spindleSpeed;
        }

        public double FeedRate()
        {
            return this.feedRate;
        }

        public bool UseCoolant()
        {
            return this.useCoolant;
        }

        public CoolingType Cooling()
        {
            return this.cooling;
        }

        public double Offset()
        {
            return this.offset;
        }

        public double Tolerance()
        {
            return this.tolerance;
        }

        public bool IsActive()
        {
            return this.isActive;
        }

        public Color HighlightColor()
        {
            return this.highlightColor;
        }

        public void HighlightColor(Color value)
        {
            this.highlightColor = value;
        }

        /// <summary>
        /// Returns the list instance itself, so callers that change it change this object's state.
        /// </summary>
        public List<ViewBase2> Segments()
        {
            return this.segments;
        }

        public bool IsVisible()
        {
            return this.isVisible;
        }

        /// <summary>
        /// Acts only on a real change: it pushes the new flag to every element and then invalidates
        /// the workspace once, rather than once per element.
        /// </summary>
        public void SetVisible(bool value)
        {
            if (this.isVisible != value)
            {
                this.isVisible = value;
                foreach (SketchElement element in this)
                {
                    element.IsVisible2(value);
                }
                this.workspace.Invalidate();
            }
        }

        public string Label()
        {
            return this.label;
        }

        public string Comment()
        {
            return this.comment;
        }

        /// <summary>
        /// Returns the live array; writing into it changes the values that WriteTo will save.
        /// </summary>
        public object[] Tags()
        {
            return this.tags;
        }

        public object[] Aliases()
        {
            return this.aliases;
        }

        public double ZOffset()
        {
            return this.zOffset;
        }

        public void ZOffset(double value)
        {
            this.zOffset = value;
        }

        public string ToolName()
        {
            return this.toolName;
        }

        /// <summary>
        /// Besides storing the name, this resolves the tool's position in the library and makes
        /// every element re-run OnRemoved so that it picks up the new tool.
        /// </summary>
        public void ToolName(string value)
        {
            this.toolName = value;
            this.selectedIndex = ToolLibrary.Instance.IndexOf(ToolLibrary.Instance.FindByName(this.toolName));
            // IndexOf reports -1 when FindByName found no matching tool; the index falls back to
            // the first library entry, while the stored name keeps the caller's value.
            if (this.selectedIndex == -1)
            {
                this.selectedIndex = 0;
            }
            foreach (SketchElement element in this)
            {
                element.OnRemoved();
            }
        }

        /// <summary>
        /// Lock-free subscribe: it reads the current delegate, combines it with the handler, and
        /// CompareExchange stores the result only if the field still holds what was read; otherwise
        /// it retries with the newer value. No handler added by another thread can be lost this
        /// way.
        /// </summary>
        public void AddChanged(EventHandler handler)
        {
            EventHandler previous;
            EventHandler current = this.changed;
            do
            {
                previous = current;
                current = Interlocked.CompareExchange<EventHandler>(ref this.changed, (EventHandler) Delegate.Combine(previous, handler), previous);
            }
            while (current != previous);
        }

        public void AddOperationAdded(CountChangedHandler handler)
        {
            CountChangedHandler previous;
            CountChangedHandler current = this.operationAdded;
            do
            {
                previous = current;
                current = Interlocked.CompareExchange<CountChangedHandler>(ref this.operationAdded, (CountChangedHandler) Delegate.Combine(previous, handler), previous);
            }
            while (current != previous);
        }

        /// <summary>
        /// Same retry loop as the add methods, but with Delegate.Remove; removing a handler that
        /// was never added leaves the delegate unchanged and the loop ends on its first pass.
        /// </summary>
        public void RemoveOperationAdded(CountChangedHandler handler)
        {
            CountChangedHandler previous;
            CountChangedHandler current = this.operationAdded;
            do
            {
                previous = current;
                current = Interlocked.CompareExchange<CountChangedHandler>(ref this.operationAdded, (CountChangedHandler) Delegate.Remove(previous, handler), previous);
            }
            while (current != previous);
        }

        public void AddOperationRemoved(CountChangedHandler handler)
        {
            CountChangedHandler previous;
            CountChangedHandler current = this.operationRemoved;
            do
            {
                previous = current;
                current = Interlocked.CompareExchange<CountChangedHandler>(ref this.operationRemoved, (CountChangedHandler) Delegate.Combine(previous, handler), previous);
            }
            while (current != previous);
        }

        public void RemoveOperationRemoved(CountChangedHandler handler)
        {
            CountChangedHandler previous;
            CountChangedHandler current = this.operationRemoved;
            do
            {
                previous = current;
                current = Interlocked.CompareExchange<CountChangedHandler>(ref this.operationRemoved, (CountChangedHandler) Delegate.Remove(previous, handler), previous);
            }
            while (current != previous);
        }

        public void AddOperationUpdated(CountChangedHandler handler)
        {
            CountChangedHandler previous;
            CountChangedHandler current = this.operationUpdated;
            do
            {
                previous = current;
                current = Interlocked.CompareExchange<CountChangedHandler>(ref this.operationUpdated, (CountChangedHandler) Delegate.Combine(previous, handler), previous);
            }
            while (current != previous);
        }

        public void RemoveOperationUpdated(CountChangedHandler handler)
        {
            CountChangedHandler previous;
            CountChangedHandler current = this.operationUpdated;
            do
            {
                previous = current;
                current = Interlocked.CompareExchange<CountChangedHandler>(ref this.operationUpdated, (CountChangedHandler) Delegate.Remove(previous, handler), previous);
            }
            while (current != previous);
        }

        /// <summary>
        /// Only invalidates the workspace; the elements and parameters are left as they are.
        /// </summary>
        public void ResetOperations()
        {
            this.workspace.Invalidate();
        }

        /// <summary>
        /// Every element is refreshed before the Changed handlers run, so subscribers already see
        /// the elements redrawn with the new parameters.
        /// </summary>
        protected virtual void OnChanged(EventArgs e)
        {
            foreach (SketchElement element in this)
            {
                element.Refresh();
            }
            if (this.changed != null)
            {
                this.changed(this, e);
            }
        }

        /// <summary>
        /// The delegate field is read twice here, once for the null check and once for the call.
        /// </summary>
        protected virtual void OnOperationAdded(ElementEventArgs2 e)
        {
            if (this.operationAdded != null)
            {
                this.operationAdded(this, e);
            }
        }

        protected virtual void OnOperationRemoved(ElementEventArgs2 e)
        {
            if (this.operationRemoved != null)
            {
                this.operationRemoved(this, e);
            }
        }

        protected virtual void OnOperationUpdated(ElementEventArgs2 e)
        {
            if (this.operationUpdated != null)
            {
                this.operationUpdated(this, e);
            }
        }

        /// <summary>
        /// Raises OperationUpdated for the element; the element is not added to the list.
        /// </summary>
        public void AddOperation(SketchElement element)
        {
            this.OnOperationUpdated(new ElementEventArgs2(this, element));
        }

        /// <summary>
        /// Sets default parameters: enabled, active and visible, clearance and retract at 1000,
        /// peck depth at -10, dwell at 1, no cooling mode while the coolant flag is on, and zero
        /// for every other number. The workspace is kept for invalidation, dirty marking and
        /// element templates.
        /// </summary>
        public DrillOperationList(PageManager workspace, string name)
        {
            this.workspace = workspace;
            this.owner = null;
            this.isEnabled = true;
            this.selectedIndex = 0;
            this.clearanceHeight = 1000.0;
            this.retractHeight = 1000.0;
            this.peckDepth = -10.0;
            this.dwellTime = 1.0;
            this.spindleSpeed = 0.0;
            this.feedRate = 0.0;
            this.useCoolant = true;
            this.cooling = CoolingType.None;
            this.offset = 0.0;
            this.isActive = true;
            this.highlightColor = ValueChangedEventArgs.MapColor(137, 234);
            this.name = name;
            this.isVisible = true;
            this.segments = new List<ViewBase2>();
            // toolName is assigned again further down from the first library entry, so only the
            // later value remains after construction.
            this.toolName = StringDecoder.DecodeString(1266591437);
            this.tolerance = 0.0;
            this.label = StringDecoder.ResolveString2(2082973737);
            this.comment = StringDecoder.DecodeString5(1122166639);
            this.zOffset = 0.0;
            // Reads entry 0 of ToolLibrary.Instance, so constructing a list needs a library that
            // holds at least one tool.
            this.toolName = ToolLibrary.Instance[0].Offset;
            this.finalDepth = 0.0;
            this.startDepth = 0.0;
        }

        public void Dispose()
        {
            foreach (SketchElement element in this)
            {
                element.Dispose();
            }
            base.Clear();
        }

        /// <summary>
        /// Copies the parameters into a new list under the given name. The elements, tags, aliases
        /// and segments are not copied. The owner is assigned straight to the field without
        /// SetOwner, so the copy does not subscribe to the owner's events.
        /// </summary>
        public DrillOperationList Clone(string name = "")
        {
            DrillOperationList copy = new DrillOperationList(this.workspace, name) {
                toolName = this.toolName,
                owner = this.owner,
                isEnabled = this.isEnabled,
                selectedIndex = this.selectedIndex,
                clearanceHeight = this.clearanceHeight,
                retractHeight = this.retractHeight,
                peckDepth = this.peckDepth,
                dwellTime = this.dwellTime,
                spindleSpeed = this.spindleSpeed,
                feedRate = this.feedRate,
                useCoolant = this.useCoolant,
                cooling = this.cooling,
                offset = this.offset,
                isActive = this.isActive,
                highlightColor = this.highlightColor,
                isVisible = this.isVisible,
                tolerance = this.tolerance,
                isLoaded = this.isLoaded,
                label = this.label,
                comment = this.comment,
                zOffset = this.zOffset,
                settings = this.settings,
                finalDepth = this.finalDepth,
                startDepth = this.startDepth
            };
            return copy;
        }

        /// <summary>
        /// Builds the index list returned through IFontProvider.GetIndexList. Index 6 is added when
        /// the final depth is zero, and a set of indices is added when the selected tool is a
        /// plasma-style MillTool. A drill element of one of five kinds makes the method return at
        /// once with what has been gathered so far. Otherwise 8 is added when every element is
        /// printable and none is a Toolpath, and 10 is always added. Example: no elements, final
        /// depth 0 and a tool that is not a MillTool give [6, 8, 10].
        /// </summary>
        public virtual int[] ToIntArray()
        {
            List<int> list = new List<int>();
            if (this.finalDepth == 0.0)
            {
                list.Add(6);
            }
            if (ToolLibrary.Instance.FindByName(this.ToolName()) is MillTool)
            {
                if ((ToolLibrary.Instance.FindByName(this.ToolName()) as MillTool).get_Style() == MillType.Plasma)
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
            bool printable = true;
            foreach (SketchElement element in this)
            {
                if (element.Page() == OperationKind.Drill)
                {
                    DrillPath drill = element as DrillPath;
                    // The early return skips the later checks, so neither 8 nor 10 is added once
                    // such a drill element is met, whatever elements follow it.
                    if ((drill.Page() == DrillOperation.Boring) || (drill.Page() == DrillOperation.Tapping) || (drill.Page() == DrillOperation.Manual) || (drill.Page() == DrillOperation.Drilling) || (drill.Page() == DrillOperation.PeckDrilling))
                    {
                        return list.ToArray();
                    }
                }
                if (!element.IsPrintable())
                {
                    printable = false;
                }
                if (element.Page() == OperationKind.Toolpath)
                {
                    printable = false;
                }
            }
            if (printable)
            {
                list.Add(8);
            }
            list.Add(10);
            return list.ToArray();
        }

        /// <summary>
        /// Lists the field indices of the label and comment arguments, skipping the two selector
        /// fields themselves, and adds 6 when the final depth is positive. Example: with 2 tags and
        /// 1 alias, position starts at 17, is moved to 18, and 18 and 19 are added; it is then
        /// moved past the comment selector at 20, and 21 is added, giving [18, 19, 21].
        /// </summary>
        public virtual int[] ToIntArrayFallback()
        {
            int position = (this.ItemCount() - this.ExtraFieldCount()) - 1;
            List<int> list = new List<int>();
            position++;
            if ((this.tags != null) && (this.tags.Length > 0))
            {
                for (int i = 0; i < this.tags.Length; i++)
                {
                    list.Add(position++);
                }
            }
            position++;
            if ((this.aliases != null) && (this.aliases.Length > 0))
            {
                for (int i = 0; i < this.aliases.Length; i++)
                {
                    list.Add(position++);
                }
            }
            if (this.finalDepth > 0.0)
            {
                list.Add(6);
            }
            return list.ToArray();
        }

        /// <summary>
        /// Returns the value behind a field index. For selectors the result is a string array whose
        /// entry 0 is the current choice and whose later entries are the options. Indices 17 and
        /// above are resolved by rebuilding the whole variable tail and picking one slot from it,
        /// so their layout always matches ItemCount and GetFieldName.
        /// </summary>
        public object GetFieldValue(int index)
        {
            if (ToolLibrary.Instance == null)
            {
                return null;
            }
            switch (index)
            {
                case 0:
                {
                    if (PageCollection.Instance.Count <= 0)
                    {
                        return null;
                    }
                    // Two leading slots: slot 0 holds the current choice, which is the owner's
                    // title when an owner is set, and slot 1 holds a fixed entry. Page titles
                    // start at slot 2. ReadFrom treats a saved page name equal to that fixed
                    // slot-1 string as "no owner".
                    string[] pages = new string[PageCollection.Instance.Count + 2];
                    pages[0] = StringDecoder.DecodeString3(1419167300);
                    pages[1] = StringDecoder.DecodeString4(877434034);
                    if (PageCollection.Instance.Count > 0)
                    {
                        if (this.owner != null)
                        {
                            pages[0] = this.owner.GetTitle();
                        }
                        for (int i = 0; i < PageCollection.Instance.Count; i++)
                        {
                            pages[i + 2] = PageCollection.Instance[i].GetTitle();
                        }
                    }
                    return pages;
                }
                case 1:
                    return this.isEnabled;

                case 2:
                {
                    if (ToolLibrary.Instance.Count <= 0)
                    {
                        return null;
                    }
                    string[] tools = new string[ToolLibrary.Instance.Count + 1];
                    tools[0] = StringDecoder.ResolveString2(2082973737);
                    if (ToolLibrary.Instance.Count > 0)
                    {
                        // A stale selectedIndex is corrected here as a side effect of reading: the
                        // index and the tool name are reset to the first library entry.
                        if ((this.selectedIndex >= 0) && (this.selectedIndex < ToolLibrary.Instance.Count))
                        {
                            tools[0] = ToolLibrary.Instance[this.selectedIndex].Offset;
                        }
                        else
                        {
                            this.selectedIndex = 0;
                            this.toolName = ToolLibrary.Instance[0].Offset;
                        }
                        for (int i = 0; i < ToolLibrary.Instance.Count; i++)
                        {
                            tools[i + 1] = ToolLibrary.Instance[i].Offset;
                        }
                    }
                    return tools;
                }
                case 3:
                    return this.clearanceHeight;

                case 4:
                    return this.retractHeight;

                case 5:
                    return this.finalDepth;

                case 6:
                    return this.startDepth;

                case 7:
                    return this.dwellTime;

                case 8:
                    return this.peckDepth;

                case 9:
                    return this.spindleSpeed;

                case 10:
                    return this.tolerance;

                case 11:
                    return this.feedRate;

                case 12:
                    return this.useCoolant;

                case 13:
                    // Four localized strings: the entry for the current cooling mode first, then
                    // the entries for None, Mist and Flood as the options to choose from.
                    return new string[] {
                        Localizer.ResourceLookup.GetString(CuboidModel.Concat(StringDecoder.ResolveString3(1195819728), TORVITRO.Motion.MotionScript.Format(ValueConverter.ToText(this.cooling, 994, 958), 70, 119), 271, 356)),
                        Localizer.ResourceLookup.GetString(CuboidModel.Concat(StringDecoder.DecryptString(65597361), TORVITRO.Motion.MotionScript.Format(ValueConverter.ToText(CoolingType.None, 882, 814), 678, 663), 594, 569)),
                        Localizer.ResourceLookup.GetString(CuboidModel.Concat(StringDecoder.DecryptString(65597361), TORVITRO.Motion.MotionScript.Format(ValueConverter.ToText(CoolingType.Mist, 522, 598), 128, 177), 707, 680)),
                        Localizer.ResourceLookup.GetString(CuboidModel.Concat(StringDecoder.DecryptString(65597361), TORVITRO.Motion.MotionScript.Format(ValueConverter.ToText(CoolingType.Flood, 667, 711), 372, 325), 989, 950))
                    };

                case 14:
                    return this.offset;

                case 15:
                    return this.isActive;

                case 16:
                    return this.zOffset;

                default:
                {
                    // The last index always holds the highlight color, whatever number of label
                    // and comment arguments sits before it.
                    if (index == (this.ItemCount() - 1))
                    {
                        return this.highlightColor;
                    }
                    string[] names = new string[ItemList.Instance.Count + 2];
                    for (int i = 0; i < (names.Length - 2); i++)
                    {
                        names[i + 2] = ItemList.Instance[i].Output;
                    }
                    names[1] = StringDecoder.DecodeString2(673209530);
                    // The label selector sits at ItemCount - ExtraFieldCount - 1, which is always
                    // 17. Its arguments follow it, then the comment selector, then the comment's
                    // arguments. Example: a label with 2 arguments and no comment item gives the
                    // label at 17, tags at 18 and 19, and the comment at 20.
                    int position = (this.ItemCount() - this.ExtraFieldCount()) - 1;
                    object[] values = new object[this.ItemCount()];
                    names[0] = this.label;
                    values[position++] = PririTra.Script.Face3D.CloneArray(names, 491, 448);
                    if (ItemList.Instance.FindByName(this.label) != null)
                    {
                        if (this.tags == null)
                        {
                            // Built lazily at the length of the label item's argument list, so
                            // after a label change, which sets tags to null in OnOwnerChanged, the
                            // slots match the new item.
                            this.tags = new object[ItemList.Instance.FindByName(this.label).Arguments.Length];
                            for (int i = 0; i < this.tags.Length; i++)
                            {
                                this.tags[i] = StringDecoder.DecodeString2(673209530);
                            }
                        }
                        for (int i = 0; i < this.tags.Length; i++)
                        {
                            values[position++] = this.tags[i];
                        }
                    }
                    names[0] = this.comment;
                    values[position++] = names;
                    if (ItemList.Instance.FindByName(this.comment) != null)
                    {
                        if (this.aliases == null)
                        {
                            this.aliases = new object[ItemList.Instance.FindByName(this.comment).Arguments.Length];
                            for (int i = 0; i < this.aliases.Length; i++)
                            {
                                this.aliases[i] = StringDecoder.ResolveString2(2082973737);
                            }
                        }
                        for (int i = 0; i < this.aliases.Length; i++)
                        {
                            values[position++] = this.aliases[i];
                        }
                    }
                    // values has ItemCount slots, and slots that were never filled read as null.
                    return values[index];
                }
            }
        }

        /// <summary>
        /// Returns display names by field index, in the same layout as GetFieldValue. In the
        /// variable tail the selector entries get fixed names, and the argument slots take their
        /// names from the Arguments of the items found under label and comment.
        /// </summary>
        public string GetFieldName(int index)
        {
            switch (index)
            {
                case 0:
                    return StringDecoder.ResolveString3(1195819731);

                case 1:
                    return StringDecoder.DecodeString2(673209385);

                case 2:
                    return StringDecoder.DecodeString4(877433915);

                case 3:
                    return StringDecoder.DecodeString5(1122166761);

                case 4:
                    return StringDecoder.DecodeString3(1419167424);

                case 5:
                    return StringDecoder.ResolveString3(1195819730);

                case 6:
                    return StringDecoder.DecodeString2(673209384);

                case 7:
                    return StringDecoder.DecodeString4(877433914);

                case 8:
                    return StringDecoder.DecodeString5(1122166762);

                case 9:
                    return StringDecoder.DecodeString3(1419167427);

                case 10:
                    return StringDecoder.ResolveString3(1195819733);

                case 11:
                    return StringDecoder.DecodeString2(673209387);

                case 12:
                    return StringDecoder.DecodeString4(877433913);

                case 13:
                    return StringDecoder.DecodeString5(1122166763);

                case 14:
                    return StringDecoder.DecodeString3(1419167426);

                case 15:
                    return StringDecoder.ResolveString3(1195819732);

                case 16:
                    return StringDecoder.DecodeString2(673209386);

                default:
                {
                    if (index == (this.ItemCount() - 1))
                    {
                        return StringDecoder.Decode(1825513685);
                    }
                    int position = (this.ItemCount() - this.ExtraFieldCount()) - 1;
                    string[] names = new string[this.ItemCount()];
                    names[position++] = StringDecoder.DecryptString(65597374);
                    if (ItemList.Instance.FindByName(this.label) != null)
                    {
                        for (int i = 0; i < ItemList.Instance.FindByName(this.label).Arguments.Length; i++)
                        {
                            names[position++] = ItemList.Instance.FindByName(this.label).Arguments[i];
                        }
                    }
                    names[position++] = StringDecoder.ResolveString(1296866934);
                    if (ItemList.Instance.FindByName(this.comment) != null)
                    {
                        for (int i = 0; i < ItemList.Instance.FindByName(this.comment).Arguments.Length; i++)
                        {
                            names[position++] = ItemList.Instance.FindByName(this.comment).Arguments[i];
                        }
                    }
                    return names[index];
                }
            }
        }

        /// <summary>
        /// Counts 18 slots for indices 0 to 16 plus the color, then adds the variable tail. With no
        /// label or comment item found the result is 20: label 17, comment 18, color 19.
        /// </summary>
        public int ItemCount()
        {
            return (18 + this.ExtraFieldCount());
        }

        /// <summary>
        /// Two selector slots, plus one slot per argument of the label item and of the comment
        /// item; the lookup runs each time, so changing label or comment changes the layout right
        /// away.
        /// </summary>
        private int ExtraFieldCount()
        {
            int count = 2;
            if (ItemList.Instance.FindByName(this.label) != null)
            {
                count += ItemList.Instance.FindByName(this.label).Arguments.Length;
            }
            if (ItemList.Instance.FindByName(this.comment) != null)
            {
                count += ItemList.Instance.FindByName(this.comment).Arguments.Length;
            }
            return count;
        }

        /// <summary>
        /// Writes a field by index. The result differs from case to case and is handed unchanged
        /// back through IFontProvider.SetValue. Several numeric cases fall back to the current
        /// value when the conversion fails. Editing clearance, retract, dwell, feed rate or coolant
        /// detaches the owner, so later owner events no longer overwrite the edit.
        /// </summary>
        public bool TrySetProperty(int index, object value)
        {
            switch (index)
            {
                case 0:
                {
                    // Selector values arrive as arrays, and element 0 carries the chosen text.
                    string pageName = (string) CurveGeometry.GetArrayValue((Array) value, 0, 841, 782);
                    // When the name passes the check, the owner becomes the page that
                    // PageCollection finds under that name, and SetOwner copies that page's values
                    // in; otherwise any existing owner link is dropped.
                    if ((pageName != null) && Drill2.MatchesName(pageName, "", 288, 263))
                    {
                        this.SetOwner(PageCollection.Instance.FindByName(pageName), true);
                    }
                    else
                    {
                        this.SetOwner(null, true);
                    }
                    return false;
                }
                case 1:
                    this.isEnabled = (bool) value;
                    this.OnChanged(EventArgs.Empty);
                    return true;

                case 2:
                {
                    string selected = (string) CurveGeometry.GetArrayValue((Array) value, 0, 484, 419);
                    for (int i = 0; i < ToolLibrary.Instance.Count; i++)
                    {
                        // Tools are matched by their Offset text. The first match switches tool
                        // and ends the method; if no tool matches, nothing changes.
                        if (MeshBuilder.StringEquals(ToolLibrary.Instance[i].Offset, selected, 460, 487))
                        {
                            this.SelectTool(i);
                            this.OnChanged(EventArgs.Empty);
                            return false;
                        }
                    }
                    return true;
                }
                case 3:
                {
                    double height = MeshBuilder.AbsoluteValue(ValueConverter2.ToDouble(value, this.clearanceHeight), 704, 730);
                    // The exact comparison skips everything when the value is unchanged, so the
                    // owner link survives re-entering the same height.
                    if (height != this.clearanceHeight)
                    {
                        this.clearanceHeight = height;
                        this.SetOwner(null, true);
                        this.OnChanged(EventArgs.Empty);
                    }
                    return false;
                }
                case 4:
                {
                    double height = MeshBuilder.AbsoluteValue(ValueConverter2.ToDouble(value, this.retractHeight), 480, 506);
                    if (height != this.retractHeight)
                    {
                        this.retractHeight = height;
                        this.SetOwner(null, true);
                        this.OnChanged(EventArgs.Empty);
                    }
                    return false;
                }
                case 5:
                {
                    // Start and final depth changes raise Changed but keep the owner link, unlike
                    // the height and dwell cases.
                    double depth = MeshBuilder.AbsoluteValue(ValueConverter2.ToDouble(value, this.finalDepth), 781, 791);
                    if (depth != this.finalDepth)
                    {
                        this.finalDepth = depth;
                        this.OnChanged(EventArgs.Empty);
                    }
                    return false;
                }
                case 6:
                {
                    double depth = MeshBuilder.AbsoluteValue(ValueConverter2.ToDouble(value, this.startDepth), 582, 604);
                    if (depth != this.startDepth)
                    {
                        this.startDepth = depth;
                        this.OnChanged(EventArgs.Empty);
                    }
                    return false;
                }
                case 7:
                {
                    double dwell = MeshBuilder.AbsoluteValue(ValueConverter2.ToDouble(value, this.dwellTime), 610, 632);
                    if (dwell != this.dwellTime)
                    {
                        this.dwellTime = dwell;
                        this.SetOwner(null, true);
                        this.OnChanged(EventArgs.Empty);
                    }
                    return false;
                }
                case 8:
                    // No change check and no MeshBuilder.AbsoluteValue here, so peck depth keeps a
                    // negative value such as the default -10 and raises Changed on every write.
                    this.peckDepth = ValueConverter2.ToDouble(value, this.peckDepth);
                    this.OnChanged(EventArgs.Empty);
                    return true;

                case 9:
                    this.spindleSpeed = ValueConverter2.ToDouble(value, this.spindleSpeed);
                    this.OnChanged(EventArgs.Empty);
                    return true;

                case 10:
                    this.tolerance = ValueConverter2.ToDouble(value, this.tolerance);
                    this.OnChanged(EventArgs.Empty);
                    return true;

                case 11:
                {
                    // Feed rate and coolant detach the owner on change but do not raise Changed.
                    double feed = MeshBuilder.AbsoluteValue(ValueConverter2.ToDouble(value, this.feedRate), 328, 338);
                    if (feed != this.feedRate)
                    {
                        this.feedRate = feed;
                        this.SetOwner(null, true);
                    }
                    return false;
                }
                case 12:
                {
                    bool coolant = ValueConverter2.ToBoolean(value, this.useCoolant);
                    if (coolant != this.useCoolant)
                    {
                        this.useCoolant = coolant;
                        this.SetOwner(null, true);
                    }
                    return false;
                }
                case 13:
                {
                    string coolingName = (string) CurveGeometry.GetArrayValue((Array) value, 0, 251, 188);
                    // The chosen text is compared with the localized name of each mode; text
                    // matching none of them leaves cooling unchanged, yet Changed is still raised.
                    if (MeshBuilder.StringEquals(coolingName, Localizer.ResourceLookup.GetString(CuboidModel.Concat("COOLING_", TORVITRO.Motion.MotionScript.Format(ValueConverter.ToText(CoolingType.None, 64, 28), 218, 235), 565, 606)), 248, 211))
                    {
                        this.cooling = CoolingType.None;
                    }
                    if (MeshBuilder.StringEquals(coolingName, Localizer.ResourceLookup.GetString(CuboidModel.Concat("COOLING_", TORVITRO.Motion.MotionScript.Format(ValueConverter.ToText(CoolingType.Mist, 78, 18), 850, 867), 531, 632)), 457, 482))
                    {
                        this.cooling = CoolingType.Mist;
                    }
                    if (MeshBuilder.StringEquals(coolingName, Localizer.ResourceLookup.GetString(CuboidModel.Concat("COOLING_", TORVITRO.Motion.MotionScript.Format(ValueConverter.ToText(CoolingType.Flood, 998, 954), 691, 642), 360, 259)), 283, 304))
                    {
                        this.cooling = CoolingType.Flood;
                    }
                    this.OnChanged(EventArgs.Empty);
                    return true;
                }
                case 14:
                    this.offset = ValueConverter2.ToDouble(value, this.offset);
                    this.OnChanged(EventArgs.Empty);
                    return true;

                case 15:
                    this.isActive = ValueConverter2.ToBoolean(value, this.isActive);
                    this.OnChanged(EventArgs.Empty);
                    return true;

                case 16:
                    // Only values from 0 up to but not including 90 are stored. For example, 45 is
                    // kept, while 90 or -1 leave zOffset unchanged; both cases return true.
                    if ((ValueConverter2.ToDouble(value, 0.0) >= 0.0) && (ValueConverter2.ToDouble(value, 0.0) < 90.0))
                    {
                        this.zOffset = ValueConverter2.ToDouble(value, 0.0);
                    }
                    return true;

                default:
                {
                    if (index == (this.ItemCount() - 1))
                    {
                        Color previous = this.highlightColor;
                        // Text is parsed into a color, and any other value must already be a
                        // Color, otherwise the cast throws InvalidCastException.
                        if (value is string)
                        {
                            this.HighlightColor(DelegateRemover.ParseColor((string)value));
                        }
                        else
                        {
                            this.HighlightColor((Color) value);
                        }
                        // Elements are recolored and Changed is raised only when the color really
                        // differs.
                        if (Validator.Differs(previous, this.highlightColor, 604, 579))
                        {
                            foreach (SketchElement element in this)
                            {
                                element.FillColor2(this.highlightColor);
                            }
                            this.OnChanged(EventArgs.Empty);
                        }
                        return true;
                    }
                    // The comment selector follows the label's argument slots, so its index moves
                    // with tags.Length. Example: 2 tags give label 17 and comment 20; with no
                    // label item the comment sits at 18.
                    int labelIndex = (this.ItemCount() - this.ExtraFieldCount()) - 1;
                    int commentIndex = labelIndex + 1;
                    if (ItemList.Instance.FindByName(this.label) != null)
                    {
                        commentIndex = (labelIndex + 1) + this.tags.Length;
                    }
                    if (index == labelIndex)
                    {
                        // A new label gives fresh tag slots filled with empty strings, sized to
                        // the item's argument count, or an empty array when no item has that name.
                        this.label = (string) CurveGeometry.GetArrayValue((Array) value, 0, 764, 699);
                        if (ItemList.Instance.FindByName(this.label) != null)
                        {
                            this.tags = new object[ItemList.Instance.FindByName(this.label).Arguments.Length];
                            for (int i = 0; i < this.tags.Length; i++)
                            {
                                this.tags[i] = "";
                            }
                        }
                        else
                        {
                            this.tags = new object[0];
                        }
                        return false;
                    }
                    if (index == commentIndex)
                    {
                        this.comment = (string) CurveGeometry.GetArrayValue((Array) value, 0, 372, 307);
                        if (ItemList.Instance.FindByName(this.comment) != null)
                        {
                            this.aliases = new object[ItemList.Instance.FindByName(this.comment).Arguments.Length];
                            for (int i = 0; i < this.aliases.Length; i++)
                            {
                                this.aliases[i] = "";
                            }
                        }
                        else
                        {
                            this.aliases = new object[0];
                        }
                        return false;
                    }
                    // Argument slots store their input as text through ToString and return false
                    // once written; an index matching no slot falls through and returns true.
                    int tagStart = labelIndex + 1;
                    if ((ItemList.Instance.FindByName(this.label) != null) && (index < (tagStart + this.tags.Length)) && (this.tags != null))
                    {
                        this.tags[index - tagStart] = value.ToString();
                        return false;
                    }
                    int aliasStart = commentIndex + 1;
                    if ((ItemList.Instance.FindByName(this.comment) != null) && (index < (aliasStart + this.aliases.Length)) && (this.aliases != null))
                    {
                        this.aliases[index - aliasStart] = value.ToString();
                        return false;
                    }
                    return true;
                }
            }
        }

        /// <summary>
        /// Backs IFontProvider.IsModified and always reports false.
        /// </summary>
        public bool IsValid()
        {
            return false;
        }

        public FontFamily GetFontFamily(int index)
        {
            return null;
        }

        /// <summary>
        /// Switches to library entry index. Applying the same index again does nothing. For a
        /// MillTool the list takes over that tool's heights, dwell, feed, coolant flag, depths and
        /// name. For any other kind of entry the name stays at a fixed decoded string and the other
        /// parameters are kept. Each element is then re-selected and rebuilt, and the owner link is
        /// dropped.
        /// </summary>
        private void SelectTool(int index)
        {
            if (this.selectedIndex == index)
            {
                return;
            }
            this.workspace.SetDirty(true);
            this.selectedIndex = index;
            this.toolName = StringDecoder.DecodeString5(1122166639);
            if ((this.selectedIndex >= 0) && (this.selectedIndex < ToolLibrary.Instance.Count) && (ToolLibrary.Instance[this.selectedIndex] is MillTool))
            {
                MillTool tool = (MillTool) ToolLibrary.Instance[this.selectedIndex];
                this.clearanceHeight = ((CamOperation) tool).Overlap;
                this.retractHeight = tool.Width;
                this.dwellTime = ((CamOperation) tool).Diameter;
                this.feedRate = ((CamOperation) tool).Clearance;
                this.useCoolant = ((CamOperation) tool).Thickness;
                this.toolName = tool.Offset;
                this.startDepth = tool.get_Offset();
                this.finalDepth = tool.get_Tolerance();
            }
            foreach (SketchElement element in this)
            {
                // The order Initialize, OnRemoved, UpdateLinks runs for each element in turn, with
                // that element made the workspace's selected element first.
                this.workspace.SetSelectedElement(element);
                element.Initialize();
                element.OnRemoved();
                element.UpdateLinks();
            }
            this.SetOwner(null, true);
        }

        /// <summary>
        /// Moves the subscriptions from the old owner to the new one. A fresh EventHandler over the
        /// same instance and method compares equal to the one added earlier, which lets the remove
        /// calls find it. A null value only unsubscribes; it neither marks the workspace dirty nor
        /// changes any parameter.
        /// </summary>
        private void SetOwner(CameraState value, bool refresh = true)
        {
            if (this.owner != null)
            {
                this.owner.RemoveChanged(new EventHandler(this.OnOwnerChanged));
                this.owner.RemoveRefreshed(new EventHandler(this.OnOwnerRefreshed));
            }
            this.owner = value;
            if (this.owner != null)
            {
                this.workspace.SetDirty(true);
                this.owner.AddChanged(new EventHandler(this.OnOwnerChanged));
                this.owner.AddRefreshed(new EventHandler(this.OnOwnerRefreshed));
                // With refresh on, the owner's values overwrite this list's parameters and every
                // element is rebuilt. ReadFrom passes false so that values already read from the
                // stream are kept.
                if (refresh)
                {
                    this.OnOwnerChanged(value, EventArgs.Empty);
                    foreach (SketchElement element in this)
                    {
                        element.OnRemoved();
                        element.UpdateLinks();
                    }
                }
            }
        }

        /// <summary>
        /// Copies every parameter from the owner, so it needs owner to be non-null. A particular
        /// owner key is swapped for another tool name, with the index looked up again, which can
        /// give -1 when that name is not in the library.
        /// </summary>
        private void OnOwnerChanged(object sender, EventArgs e)
        {
            this.workspace.SetDirty(true);
            this.toolName = this.owner.GetKey();
            this.selectedIndex = this.owner.GetIndex();
            if (MeshBuilder.StringEquals(this.toolName, StringDecoder.ResolveString3(1195819591), 974, 997))
            {
                this.toolName = StringDecoder.Decode(1825513684);
                this.selectedIndex = ToolLibrary.Instance.IndexOf(ToolLibrary.Instance.FindByName(this.toolName));
            }
            this.clearanceHeight = this.owner.GetPanAngle();
            this.retractHeight = this.owner.GetZoomLevel();
            this.peckDepth = this.owner.GetTiltAngle();
            this.dwellTime = this.owner.GetOffsetX();
            this.spindleSpeed = this.owner.GetOffsetY();
            this.feedRate = this.owner.GetDuration();
            this.useCoolant = this.owner.GetEnabled();
            this.cooling = this.owner.GetCooling();
            this.tolerance = this.owner.GetDelay();
            this.offset = this.owner.GetIntensity();
            this.isActive = this.owner.GetLooping();
            this.zOffset = this.owner.GetDistance();
            // The comparisons run before label and comment are overwritten, so argument arrays are
            // cleared only when the item name really changes. GetFieldValue then rebuilds them at
            // the new length.
            if (this.label != this.owner.GetLabel())
            {
                this.tags = null;
            }
            if (this.comment != this.owner.GetTag())
            {
                this.aliases = null;
            }
            this.label = this.owner.GetLabel();
            this.comment = this.owner.GetTag();
            this.finalDepth = this.owner.GetHeight();
            this.startDepth = this.owner.GetDepth();
            this.OnChanged(EventArgs.Empty);
        }

        /// <summary>
        /// A refresh from the owner ends the link: the list unsubscribes, keeps its current values
        /// and announces a change.
        /// </summary>
        private void OnOwnerRefreshed(object sender, EventArgs e)
        {
            this.SetOwner(null, true);
            this.OnChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Raises OperationAdded for an element without inserting it.
        /// </summary>
        public void AddOperationNotify(SketchElement element)
        {
            this.OnOperationAdded(new ElementEventArgs2(this, element));
        }

        /// <summary>
        /// Adds an element as a child of this list, after passing this list to Stroke2 and giving
        /// the element the list's highlight color. Until the first ReadFrom finishes, inserting a
        /// Boring, Tapping, Manual or Drilling drill sets tolerance to twice CurveMath.Epsilon.
        /// Elements inserted during that first load are therefore included.
        /// </summary>
        public void InsertOperation(SketchElement element, bool notify = true)
        {
            this.workspace.SetDirty(true);
            element.Stroke2(this);
            element.FillColor2(this.highlightColor);
            if (!this.isLoaded && (element.Page() == OperationKind.Drill))
            {
                DrillPath drill = element as DrillPath;
                if ((drill.Page() == DrillOperation.Boring) || (drill.Page() == DrillOperation.Tapping) || (drill.Page() == DrillOperation.Manual) || (drill.Page() == DrillOperation.Drilling))
                {
                    this.tolerance = CurveMath.Epsilon * 2.0;
                }
            }
            this.Add(element);
            if (notify)
            {
                this.OnOperationAdded(new ElementEventArgs2(this, element));
            }
        }

        /// <summary>
        /// Disposes the element before removing it and then raises OperationRemoved, so handlers
        /// receive an element that is already disposed.
        /// </summary>
        public void RemoveOperation(SketchElement element)
        {
            this.workspace.SetDirty(true);
            element.Dispose();
            this.Remove(element);
            this.OnOperationRemoved(new ElementEventArgs2(this, element));
        }

        /// <summary>
        /// Removes without disposing, but still marks the workspace dirty and raises
        /// OperationRemoved.
        /// </summary>
        public void RemoveOperationSilently(SketchElement element)
        {
            this.workspace.SetDirty(true);
            this.Remove(element);
            this.OnOperationRemoved(new ElementEventArgs2(this, element));
        }

        /// <summary>
        /// Empties the list from the front. Each element is captured before removal so it can be
        /// disposed after its OperationRemoved handlers have run.
        /// </summary>
        public void ClearOperations()
        {
            this.workspace.SetDirty(true);
            while (this.Count > 0)
            {
                SketchElement element = base[0];
                this.RemoveOperationSilently(base[0]);
                element.Dispose();
            }
        }

        /// <summary>
        /// Runs only while the list is visible: each element gets OnEditBegin, and also OnPrepare
        /// when the FontFactory flag is set, with the flag defaulting to true.
        /// </summary>
        public void DisposeOperations()
        {
            if (this.isVisible)
            {
                bool prepare = FontFactory.Api.GetFlag(StringDecoder.DecodeString5(1122166772), true);
                foreach (SketchElement element in this)
                {
                    element.OnEditBegin();
                    if (prepare)
                    {
                        element.OnPrepare();
                    }
                }
            }
        }

        /// <summary>
        /// The closing pass for OnEditBegin, and likewise skipped while the list is hidden.
        /// </summary>
        public void ResetAll()
        {
            if (this.isVisible)
            {
                foreach (SketchElement element in this)
                {
                    element.OnEditFinish();
                }
            }
        }

        /// <summary>
        /// Raises OperationAdded again for every existing element without changing the list.
        /// </summary>
        public void NotifyAll()
        {
            foreach (SketchElement element in this)
            {
                this.OnOperationAdded(new ElementEventArgs2(this, element));
            }
        }

        /// <summary>
        /// Builds an empty element of the given kind from the workspace template, ready for
        /// ReadFrom to fill in; any other kind yields null.
        /// </summary>
        private SketchElement CreateElement(OperationKind kind)
        {
            switch (kind)
            {
                case OperationKind.Section:
                    return new SectionModel(this.workspace.GetTemplate());

                case OperationKind.Sketch:
                case OperationKind.SketchGroup:
                    return new SketchLayer(this.workspace.GetTemplate());

                case OperationKind.ToolPath:
                    return new ToolPathSet(this.workspace.GetTemplate());

                case OperationKind.Plot:
                    return new PlotSeries(this.workspace.GetTemplate());

                case OperationKind.Drill:
                    return new DrillPath(this.workspace.GetTemplate());

                case OperationKind.Hatch:
                    return new HatchEntity(this.workspace.GetTemplate());

                case OperationKind.Cache:
                    return new PageCache(this.workspace.GetTemplate());

                case OperationKind.View:
                    return new ViewItem(this.workspace.GetTemplate());

                case OperationKind.Builder:
                    return new ToolpathBuilder(this.workspace.GetTemplate());

                case OperationKind.Script:
                    return new DrillScript(this.workspace.GetTemplate());

                case OperationKind.Contour:
                    return new ContourSeries(this.workspace.GetTemplate());

                case OperationKind.ColorScheme:
                    return new ColorSchemeUpdater(this.workspace.GetTemplate());

                case OperationKind.ContourMap:
                    return new ContourMapView(this.workspace.GetTemplate());

                case OperationKind.Toolpath:
                    return new ToolpathLayer(this.workspace.GetTemplate());

                case OperationKind.Drawing:
                    return new DrawingShape(this.workspace.GetTemplate());
            }
            return null;
        }

        /// <summary>
        /// Reads a keyed stream until the terminator key. Each recognized key is followed by its
        /// value, so keys can come in any order. A key matching no branch reads no value, and the
        /// next ReadString then takes whatever follows as the next key. The first key is read with
        /// Position3D.ReadText and the later ones with reader.ReadString. After the loop, the tool
        /// is resolved against the library and isLoaded becomes true.
        /// </summary>
        public void ReadFrom(BinaryReader reader, DrillDocument document)
        {
            this.settings = document;
            string key = Position3D.ReadText(reader, 518, 514);
            while (key != StringDecoder.DecodeString2(673209383))
            {
                if (key == StringDecoder.ResolveString2(2082973873))
                {
                    this.name = Position3D.ReadText(reader, 984, 988);
                }
                else if (key == StringDecoder.ResolveString(1296866933))
                {
                    this.isEnabled = PririTra.Script.Drill.ReadBoolean(reader, 938, 983);
                }
                else if (key == StringDecoder.DecodeString(1266591315))
                {
                    this.selectedIndex = SmoothingFilter.ReadInt(reader, 917, 1015);
                }
                else if (key == StringDecoder.Decode(1825513683))
                {
                    this.toolName = Position3D.ReadText(reader, 877, 873);
                }
                else if (key == StringDecoder.DecryptString(65597375))
                {
                    this.clearanceHeight = PageSettings2.ReadDoubleValue(reader, 258, 277);
                }
                else if (key == StringDecoder.ResolveString2(2082973872))
                {
                    this.retractHeight = PageSettings2.ReadDoubleValue(reader, 1005, 1018);
                }
                else if (key == StringDecoder.ResolveString(1296866932))
                {
                    this.peckDepth = PageSettings2.ReadDoubleValue(reader, 364, 379);
                }
                else if (key == StringDecoder.DecodeString(1266591314))
                {
                    this.dwellTime = PageSettings2.ReadDoubleValue(reader, 718, 729);
                }
                else if (key == StringDecoder.Decode(1825513682))
                {
                    this.spindleSpeed = PageSettings2.ReadDoubleValue(reader, 464, 455);
                }
                else if (key == StringDecoder.DecryptString(65597372))
                {
                    this.tolerance = PageSettings2.ReadDoubleValue(reader, 400, 391);
                }
                else if (key == StringDecoder.DecodeString5(1122166773))
                {
                    this.feedRate = PageSettings2.ReadDoubleValue(reader, 976, 967);
                }
                else if (key == StringDecoder.DecodeString(1266591313))
                {
                    this.useCoolant = PririTra.Script.Drill.ReadBoolean(reader, 396, 497);
                }
                else if (key == StringDecoder.DecodeString3(1419167453))
                {
                    this.cooling = (CoolingType) SmoothingFilter.ReadInt(reader, 105, 11);
                }
                else if (key == StringDecoder.ResolveString2(2082973879))
                {
                    this.offset = PageSettings2.ReadDoubleValue(reader, 579, 596);
                }
                else if (key == StringDecoder.ResolveString3(1195819735))
                {
                    this.isActive = PririTra.Script.Drill.ReadBoolean(reader, 384, 509);
                }
                else if (key == StringDecoder.Decode(1825513681))
                {
                    this.zOffset = PageSettings2.ReadDoubleValue(reader, 765, 746);
                }
                else if (key == StringDecoder.DecodeString2(673209381))
                {
                    this.highlightColor = PointSerializer.ReadColor(reader);
                }
                else if (key == StringDecoder.ResolveString(1296866939))
                {
                    this.isVisible = PririTra.Script.Drill.ReadBoolean(reader, 19, 110);
                }
                else if (key == StringDecoder.DecodeString4(877433912))
                {
                    this.finalDepth = PageSettings2.ReadDoubleValue(reader, 817, 806);
                }
                else if (key == StringDecoder.DecryptString(65597373))
                {
                    this.startDepth = PageSettings2.ReadDoubleValue(reader, 459, 476);
                }
                else if (key == StringDecoder.DecodeString5(1122166774))
                {
                    this.label = Position3D.ReadText(reader, 28, 24);
                }
                else if (key == StringDecoder.DecodeString(1266591312))
                {
                    this.comment = Position3D.ReadText(reader, 274, 278);
                }
                else if ((key == StringDecoder.DecodeString3(1419167452)) || (key == StringDecoder.ResolveString2(2082973878)))
                {
                    // Item definitions stored with the data are added to the shared ItemList only
                    // when none with the same path exists, so an item already present wins over
                    // the stored copy.
                    ScriptCommand command = new ScriptCommand();
                    command.Read(reader);
                    if (ItemList.Instance.FindByPath(command.Name) == null)
                    {
                        ItemList.Instance.Add(command);
                    }
                }
                else if (key == StringDecoder.ResolveString3(1195819734))
                {
                    // A count followed by that many strings, which replaces any existing tags
                    // array.
                    int count = SmoothingFilter.ReadInt(reader, 49, 83);
                    this.tags = new object[count];
                    for (int i = 0; i < count; i++)
                    {
                        this.tags[i] = Position3D.ReadText(reader, 881, 885);
                    }
                }
                else if (key == StringDecoder.Decode(1825513505))
                {
                    int count = SmoothingFilter.ReadInt(reader, 135, 229);
                    this.aliases = new object[count];
                    for (int i = 0; i < count; i++)
                    {
                        this.aliases[i] = Position3D.ReadText(reader, 938, 942);
                    }
                }
                else if (key == StringDecoder.DecodeString2(673209380))
                {
                    // Each element is stored as its kind number and then its own data. It is
                    // linked to this list and colored, and it is recalculated while flagged as
                    // loading. InsertOperation then adds it and raises OperationAdded for it.
                    int count = SmoothingFilter.ReadInt(reader, 1014, 916);
                    for (int i = 0; i < count; i++)
                    {
                        SketchElement element = this.CreateElement((OperationKind) SmoothingFilter.ReadInt(reader, 823, 853));
                        element.Stroke2(this);
                        element.ReadFrom(reader, document);
                        element.IsLoading2(true);
                        element.FillColor2(this.highlightColor);
                        element.Recalculate();
                        element.IsLoading2(false);
                        this.InsertOperation(element, true);
                        Initializer.Tick();
                    }
                }
                else if (key == StringDecoder.ResolveString(1296866938))
                {
                    string pageName = reader.ReadString();
                    if ((pageName != null) && (pageName != StringDecoder.DecodeString4(877434034)))
                    {
                        // refresh is false so that the parameters already read are not
                        // overwritten. The owner is still subscribed and the workspace marked
                        // dirty, and the tool is taken from the page's key only when the library
                        // knows it.
                        this.SetOwner(PageCollection.Instance.FindByName(pageName), false);
                        if ((PageCollection.Instance.FindByName(pageName) != null) && (ToolLibrary.Instance.FindByName(PageCollection.Instance.FindByName(pageName).GetKey()) != null))
                        {
                            this.toolName = PageCollection.Instance.FindByName(pageName).GetKey();
                            this.selectedIndex = PageCollection.Instance.FindByName(pageName).GetIndex();
                        }
                    }
                }
                key = reader.ReadString();
            }
            // A tool name still equal to the default decoded string, the same one the constructor
            // gives label, is replaced by the owner's key.
            if ((this.toolName == StringDecoder.ResolveString2(2082973737)) && (this.owner != null))
            {
                this.toolName = this.owner.GetKey();
            }
            CamOperation tool = ToolLibrary.Instance.FindByName(this.toolName);
            if (tool != null)
            {
                this.selectedIndex = ToolLibrary.Instance.IndexOf(tool);
            }
            else
            {
                // An unknown tool name falls back to the first library entry, which needs a
                // library that holds at least one tool.
                this.selectedIndex = 0;
                this.toolName = ToolLibrary.Instance[0].Offset;
            }
            this.isLoaded = true;
        }

        /// <summary>
        /// Writes the parameters as key and value pairs in a fixed order. After label and comment,
        /// the definitions of their items are written when they exist. Then come any non-empty tag
        /// and alias arrays, the owner's title when an owner is set, the element count with each
        /// element's kind and data, and finally the terminator key.
        /// </summary>
        public void WriteTo(BinaryWriter writer)
        {
            PointSerializer.WriteString(writer, StringDecoder.DecodeString(1266591327), this.name);
            PointSerializer.WriteBool(writer, StringDecoder.DecodeString5(1122166775), this.isEnabled);
            PointSerializer.WriteInt(writer, StringDecoder.DecryptString(65597370), this.selectedIndex);
            PointSerializer.WriteString(writer, StringDecoder.DecodeString4(877433919), this.toolName);
            PointSerializer.WriteDouble(writer, StringDecoder.ResolveString(1296866937), this.clearanceHeight);
            PointSerializer.WriteDouble(writer, StringDecoder.DecodeString2(673209382), this.retractHeight);
            PointSerializer.WriteDouble(writer, StringDecoder.Decode(1825513680), this.peckDepth);
            PointSerializer.WriteDouble(writer, StringDecoder.ResolveString3(1195819737), this.dwellTime);
            PointSerializer.WriteDouble(writer, StringDecoder.ResolveString2(2082973877), this.spindleSpeed);
            PointSerializer.WriteDouble(writer, StringDecoder.DecodeString3(1419167455), this.tolerance);
            PointSerializer.WriteDouble(writer, StringDecoder.DecodeString(1266591326), this.feedRate);
            PointSerializer.WriteBool(writer, StringDecoder.DecodeString5(1122166768), this.useCoolant);
            PointSerializer.WriteInt(writer, StringDecoder.DecryptString(65597371), (int) this.cooling);
            PointSerializer.WriteDouble(writer, StringDecoder.DecodeString4(877433918), this.offset);
            PointSerializer.WriteBool(writer, StringDecoder.ResolveString(1296866936), this.isActive);
            PointSerializer.WriteDouble(writer, StringDecoder.DecodeString2(673209377), this.zOffset);
            PointSerializer.WriteColor(writer, StringDecoder.Decode(1825513711), this.highlightColor);
            PointSerializer.WriteBool(writer, StringDecoder.ResolveString3(1195819736), this.isVisible);
            PointSerializer.WriteDouble(writer, StringDecoder.ResolveString2(2082973876), this.finalDepth);
            PointSerializer.WriteDouble(writer, StringDecoder.DecodeString3(1419167454), this.startDepth);
            PointSerializer.WriteString(writer, StringDecoder.DecodeString(1266591325), this.label);
            if (ItemList.Instance.FindByName(this.label) != null)
            {
                PageSettings2.WriteString(writer, StringDecoder.DecodeString2(673209376), 481, 429);
                ItemList.Instance.FindByName(this.label).Write(writer);
            }
            PointSerializer.WriteString(writer, StringDecoder.ResolveString(1296866943), this.comment);
            if (ItemList.Instance.FindByName(this.comment) != null)
            {
                PageSettings2.WriteString(writer, StringDecoder.DecodeString3(1419167449), 4, 72);
                ItemList.Instance.FindByName(this.comment).Write(writer);
            }
            // Empty or null arrays are left out entirely, and on reading a missing key leaves the
            // field as it was.
            if ((this.tags != null) && (this.tags.Length > 0))
            {
                PointSerializer.WriteInt(writer, StringDecoder.DecodeString2(673209379), this.tags.Length);
                for (int i = 0; i < this.tags.Length; i++)
                {
                    PageSettings2.WriteString(writer, ValueConverter.ToText(this.tags[i], 903, 987), 720, 668);
                }
            }
            if ((this.aliases != null) && (this.aliases.Length > 0))
            {
                PointSerializer.WriteInt(writer, StringDecoder.DecodeString4(877433917), this.aliases.Length);
                for (int i = 0; i < this.aliases.Length; i++)
                {
                    PageSettings2.WriteString(writer, ValueConverter.ToText(this.aliases[i], 331, 279), 530, 606);
                }
            }
            if (this.owner != null)
            {
                PointSerializer.WriteString(writer, StringDecoder.ResolveString2(2082973867), this.owner.GetTitle());
            }
            PointSerializer.WriteInt(writer, StringDecoder.ResolveString(1296866942), base.Count);
            foreach (SketchElement element in this)
            {
                writer.Write((int) element.Page());
                element.WriteTo(writer);
                Initializer.Tick();
            }
            writer.Write(StringDecoder.DecodeString4(877433916));
        }

        /// <summary>
        /// Reorders the elements greedily by distance, starting at the origin: each round takes the
        /// remaining element whose entry point lies nearest to the current point, then moves the
        /// current point to that element's exit. Example: from (0,0,0), holes at (5,0,0) and
        /// (1,0,0) give the (1,0,0) element first.
        /// </summary>
        public void SortOperations()
        {
            List<SketchElement> sorted = new List<SketchElement>();
            List<SketchElement> remaining = new List<SketchElement>(this);
            Point3D current = new Point3D();
            Point3D next = new Point3D();
            while (remaining.Count > 0)
            {
                int nearestIndex = 0;
                Point3D nearest = new Point3D(double.MaxValue, double.MaxValue, 0.0);
                for (int i = 0; i < remaining.Count; i++)
                {
                    SketchElement element = remaining[i];
                    // Script elements and drill elements of the listed kinds are measured by their
                    // center points, and entry and exit are the same center. Other elements are
                    // sliced into paths: the first path's start is the entry and the last path's
                    // end is the exit.
                    bool usesCenters = element.Page() == OperationKind.Script;
                    if (element.Page() == OperationKind.Drill)
                    {
                        DrillPath drill = element as DrillPath;
                        if ((drill.Page() == DrillOperation.Target) || (drill.Page() == DrillOperation.Manual) || (drill.Page() == DrillOperation.Drilling) || (drill.Page() == DrillOperation.PeckDrilling) || (drill.Page() == DrillOperation.Tapping) || (drill.Page() == DrillOperation.Boring))
                        {
                            usesCenters = true;
                        }
                    }
                    if (usesCenters)
                    {
                        List<Point3D> centers = null;
                        if (element is DrillScript)
                        {
                            centers = ((DrillScript) element).Clone();
                        }
                        if (element is DrillPath)
                        {
                            centers = ((DrillPath) element).GetCenterPoints();
                        }
                        foreach (Point3D center in centers)
                        {
                            if (PointMath.Distance(current, center) < PointMath.Distance(current, nearest))
                            {
                                nearest = center;
                                next = center;
                                nearestIndex = i;
                            }
                        }
                    }
                    else
                    {
                        List<SegmentPath> paths = element.Slice(0.0, -1.0, 0.0, 0.0);
                        // The first path is tested as non-empty before GetFirst is called; an
                        // element that yields no paths is never chosen here.
                        if ((paths.Count > 0) && (paths[0].Count > 0) && (PointMath.Distance(current, paths[0].GetFirst().StartPoint) < PointMath.Distance(current, nearest)))
                        {
                            nearest = paths[0].GetFirst().StartPoint;
                            next = paths[paths.Count - 1].GetLast().EndPoint;
                            nearestIndex = i;
                        }
                    }
                }
                // If no element offered a point this round, nearestIndex stays 0 and next keeps
                // its previous value, so the first remaining element is taken and the current
                // point does not move.
                sorted.Add(remaining[nearestIndex]);
                remaining.RemoveAt(nearestIndex);
                current = next;
            }
            // Uses the base List methods directly, so no OperationAdded or OperationRemoved events
            // are raised and the workspace is not marked dirty.
            this.Clear();
            this.AddRange(sorted);
        }

        /// <summary>
        /// The explicit interface members pass each call on unchanged to the public field and index
        /// methods above.
        /// </summary>
        bool IFontProvider.SetValue(int index, object value) { return this.TrySetProperty(index, value); }
        object IFontProvider.GetValue(int index) { return this.GetFieldValue(index); }
        string IFontProvider.GetLabel(int index) { return this.GetFieldName(index); }
        int IFontProvider.GetCount() { return this.ItemCount(); }
        bool IFontProvider.IsModified() { return this.IsValid(); }
        int[] IFontProvider.GetIndexList() { return this.ToIntArray(); }
        int[] IFontProvider.FormatHelper() { return this.ToIntArrayFallback(); }
    }
}
