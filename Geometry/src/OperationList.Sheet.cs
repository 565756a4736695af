using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;
using TORVITRO.Cam;

namespace Geometry
{
    /// <summary>
    /// A sheet of the workbook: the machining elements cut with one tool, with the sheet's cutting
    /// values (heights and depths, feeds, spindle and coolant, allowances, climb or conventional
    /// cutting), the grid of copies it is repeated on, the scripts run before and after it, and
    /// the handles shown for it. It is DrillOperationList of the drill-document version (a
    /// PageManager's pages of SketchElements) for the workbook's ShapeElements; the callers name
    /// several values under more than one name, and each name here reads the one value.
    /// </summary>
    public partial class OperationList : IDisposable
    {
        private Workbook workbook;
        private Document2 context;
        private string name;
        private bool enabled;
        private bool selected;
        private Color displayColor;
        private ToolOperation tool;
        private CoolingProfile toolHolder;
        private string toolKey;
        private string pageName;
        private double clearance;
        private double retract;
        private double bottom;
        private double top;
        private double spindleSpeed;
        private double feedRate;
        private bool spindleClockwise;
        private TORVITRO.Cam.CoolingType coolingType;
        private double stepDown;
        private bool climb;
        private double plungeFeed;
        private double offset;
        private string startScript;
        private string endScript;
        private double allowance;
        private double finishAllowance;
        private double finishStepOver;
        private bool useCompensation;
        private int copiesX;
        private int copiesY;
        private double spacingX;
        private double spacingY;
        private object[] startArguments;
        private object[] endArguments;
        private List<ChartElement> segments;
        private PageLoadedEventHandler itemAdded;
        private PageLoadedEventHandler itemRemoved;

        public OperationList(Workbook workbook, string name)
        {
            this.workbook = workbook;
            this.name = name;
            this.enabled = true;
            this.selected = true;
            this.displayColor = Colors.Black;
            this.spindleClockwise = true;
            this.coolingType = TORVITRO.Cam.CoolingType.None;
            this.climb = true;
            this.copiesX = 1;
            this.copiesY = 1;
            this.startScript = string.Empty;
            this.endScript = string.Empty;
            this.startArguments = new object[0];
            this.endArguments = new object[0];
            this.segments = new List<ChartElement>();
        }

        // The sheet

        public Workbook GetWorkbook()
        {
            return this.workbook;
        }

        /// <summary>
        /// The document the sheet belongs to.
        /// </summary>
        public Document2 Context
        {
            set { this.context = value; }
        }

        public Document2 GetSettings()
        {
            return this.context;
        }

        public string Name()
        {
            return this.name;
        }

        public void Name(string value)
        {
            this.name = value;
        }

        public bool Enabled()
        {
            return this.enabled;
        }

        public void Enabled(bool value)
        {
            this.enabled = value;
        }

        /// <summary>
        /// A selected sheet is shown and searched by the views, and gives its elements its own
        /// selection state.
        /// </summary>
        public bool Selected()
        {
            return this.selected;
        }

        public void Selected(bool value)
        {
            this.selected = value;
        }

        public Color DisplayColor()
        {
            return this.displayColor;
        }

        /// <summary>
        /// Every element takes the sheet colour.
        /// </summary>
        public void DisplayColor(Color value)
        {
            this.displayColor = value;
            foreach (ShapeElement element in this)
            {
                element.SetColor(value);
            }
        }

        // The tool

        public ToolOperation Tool()
        {
            return this.tool;
        }

        public void Tool(ToolOperation value)
        {
            this.tool = value;
            this.workbook.IsDirty(true);
        }

        public ToolOperation GetTool()
        {
            return this.tool;
        }

        public ToolOperation CurrentTool()
        {
            return this.tool;
        }

        // The tool holder: the stored preset the sheet takes its values from, with the names of
        // the tool and of its library group that the preset named when the sheet took it.

        public CoolingProfile ToolHolder()
        {
            return this.toolHolder;
        }

        public CoolingProfile GetToolHolder()
        {
            return this.toolHolder;
        }

        public void ToolHolder(CoolingProfile profile)
        {
            this.toolHolder = profile;
            this.toolKey = profile.DisplayName;
            this.pageName = profile.GroupName;
            this.CopyFrom(profile);
        }

        public string ToolKey()
        {
            return this.toolKey;
        }

        public string PageName()
        {
            return this.pageName;
        }

        // Heights and depths. The cut starts at the top and goes down by the step to the bottom;
        // the tool moves at the clearance height and retracts to the retract height.

        public double DwellTime()
        {
            return this.top;
        }

        public double GetTop()
        {
            return this.top;
        }

        public double GetStartDepth()
        {
            return this.top;
        }

        public double TopHeight()
        {
            return this.top;
        }

        public double SurfaceHeight()
        {
            return this.top;
        }

        public double PlungeRate()
        {
            return this.bottom;
        }

        public double GetBottom()
        {
            return this.bottom;
        }

        public double GetFinalDepth()
        {
            return this.bottom;
        }

        public double GetThreshold()
        {
            return this.bottom;
        }

        public double GetMinimumStep()
        {
            return this.bottom;
        }

        public double RetractHeight()
        {
            return this.stepDown;
        }

        public double GetStepDown()
        {
            return this.stepDown;
        }

        public double GetDepthStep()
        {
            return this.stepDown;
        }

        public double FeedRate()
        {
            return this.clearance;
        }

        public double Clearance()
        {
            return this.retract;
        }

        // Feeds, spindle and coolant

        public double Stepover()
        {
            return this.feedRate;
        }

        public double LeadIn()
        {
            return this.plungeFeed;
        }

        public double SpindleSpeed()
        {
            return this.spindleSpeed;
        }

        public bool IsSpindleClockwise()
        {
            return this.spindleClockwise;
        }

        public bool CoolantOn()
        {
            return this.spindleClockwise;
        }

        public TORVITRO.Cam.CoolingType CoolingType()
        {
            return this.coolingType;
        }

        // How the elements are cut

        public double Offset()
        {
            return this.offset;
        }

        public void Offset(double value)
        {
            this.offset = value;
        }

        public bool UseCompensation()
        {
            return this.useCompensation;
        }

        public bool IsClimbMilling()
        {
            return this.climb;
        }

        public bool IsClimb()
        {
            return this.climb;
        }

        public double GetAllowance()
        {
            return this.allowance;
        }

        public double GetFinishAllowance()
        {
            return this.finishAllowance;
        }

        public double GetFinishStepOver()
        {
            return this.finishStepOver;
        }

        // The grid of copies the sheet is cut on: columns along X, rows along Y

        public int GetCopiesX() { return this.copiesX; }

        public int GetColumnCount() { return this.copiesX; }

        public int ColumnCount() { return this.copiesX; }

        public int GetArrayColumns() { return this.copiesX; }

        public int RepeatCountX() { return this.copiesX; }

        public int PassCount() { return this.copiesX; }

        public int GetCopiesY() { return this.copiesY; }

        public int GetRowCount() { return this.copiesY; }

        public int RowCount() { return this.copiesY; }

        public int GetArrayRows() { return this.copiesY; }

        public int RepeatCountY() { return this.copiesY; }

        public int Direction() { return this.copiesY; }

        public double GetSpacingX() { return this.spacingX; }

        public double GetColumnSpacing() { return this.spacingX; }

        public double ColumnSpacing() { return this.spacingX; }

        public double GetArraySpacingX() { return this.spacingX; }

        public double RepeatSpacingX() { return this.spacingX; }

        public double Pitch() { return this.spacingX; }

        public double GetSpacingY() { return this.spacingY; }

        public double GetRowSpacing() { return this.spacingY; }

        public double RowSpacing() { return this.spacingY; }

        public double GetArraySpacingY() { return this.spacingY; }

        public double RepeatSpacingY() { return this.spacingY; }

        public double Angle() { return this.spacingY; }

        // The scripts run before (with the start arguments) and after (with the end arguments)

        public string ToolName()
        {
            return this.startScript;
        }

        public object[] ParamValues()
        {
            return this.startArguments;
        }

        public string HolderName()
        {
            return this.endScript;
        }

        public object[] ParamNames()
        {
            return this.endArguments;
        }

        /// <summary>
        /// Takes the values of a stored preset, in the order the preset keeps them, as the drill
        /// pages take theirs from their owner.
        /// </summary>
        public void CopyFrom(CoolingProfile profile)
        {
            if (profile == null)
                return;
            this.clearance = profile.FlowRate;
            this.retract = profile.Pressure;
            this.bottom = profile.DropletSize;
            this.top = profile.CoolingTime;
            this.spindleSpeed = profile.PauseTime;
            this.feedRate = profile.Delay;
            this.spindleClockwise = profile.Enabled;
            this.coolingType = profile.CoolingType;
            this.stepDown = profile.SpreadAngle;
            this.climb = profile.IsLocked;
            this.plungeFeed = profile.MaxAngle;
            this.offset = profile.Offset;
            this.allowance = profile.Temperature;
            this.finishAllowance = profile.Humidity;
            this.workbook.IsDirty(true);
            foreach (ShapeElement element in this)
            {
                element.Refresh();
            }
        }

        // The handles shown for the sheet

        public List<ChartElement> Segments()
        {
            return this.segments;
        }

        public List<ChartElement> GetElements()
        {
            return this.segments;
        }

        public List<ChartElement> ChartElements()
        {
            return this.segments;
        }

        // Events

        public void AddItemAddedHandler(PageLoadedEventHandler handler) { this.itemAdded += handler; }

        public void RemoveItemAddedHandler(PageLoadedEventHandler handler) { this.itemAdded -= handler; }

        public void AddItemRemovedHandler(PageLoadedEventHandler handler) { this.itemRemoved += handler; }

        public void RemoveItemRemovedHandler(PageLoadedEventHandler handler) { this.itemRemoved -= handler; }

        protected virtual void OnItemAdded(ShapeElement element)
        {
            if (this.itemAdded != null)
                this.itemAdded(this, new PageLoadedEventArgs(this, element));
        }

        protected virtual void OnItemRemoved(ShapeElement element)
        {
            if (this.itemRemoved != null)
                this.itemRemoved(this, new PageLoadedEventArgs(this, element));
        }

        // The elements

        /// <summary>
        /// Marks the workbook dirty, takes ownership of the element and applies the sheet colour.
        /// </summary>
        public void AddOperation(ShapeElement element, bool notify = true)
        {
            this.workbook.IsDirty(true);
            element.SetOwnerList(this);
            element.SetColor(this.displayColor);
            this.Add(element);
            if (notify)
                this.OnItemAdded(element);
        }

        public void NotifyItemAdded(ShapeElement element)
        {
            this.OnItemAdded(element);
        }

        /// <summary>
        /// Raises an added event for every existing element, for example so a new listener can
        /// catch up.
        /// </summary>
        public void NotifyAll()
        {
            foreach (ShapeElement element in this)
                this.OnItemAdded(element);
        }

        /// <summary>
        /// Disposes the element before removing it, so removal handlers receive an element that
        /// has already been disposed.
        /// </summary>
        public void RemoveOperation(ShapeElement element)
        {
            this.workbook.IsDirty(true);
            element.Dispose();
            this.Remove(element);
            this.OnItemRemoved(element);
        }

        /// <summary>
        /// An element whose sources are all gone takes itself off the sheet.
        /// </summary>
        public void RemoveElement(ShapeElement element)
        {
            this.RemoveOperation(element);
        }

        public void ElementEmptied(ShapeElement element)
        {
            this.RemoveOperation(element);
        }

        /// <summary>
        /// An element's sources changed: the workbook has unsaved changes and is drawn again.
        /// </summary>
        public void ElementChanged(ShapeElement element)
        {
            this.workbook.IsDirty(true);
            this.workbook.NotifyModified();
        }

        public void NotifyChanged(ShapeElement element)
        {
            this.ElementChanged(element);
        }

        public void MarkChanged(ShapeElement element)
        {
            this.ElementChanged(element);
        }

        public void OnShapeChanged(ShapeElement element)
        {
            this.ElementChanged(element);
        }

        public void Update(ShapeElement element)
        {
            this.ElementChanged(element);
        }

        public void Redraw()
        {
            this.workbook.NotifyModified();
        }

        /// <summary>
        /// Removes the head element each time and disposes it after the removal event, so handlers
        /// still see a live element.
        /// </summary>
        public void ClearOperations()
        {
            this.workbook.IsDirty(true);
            while (this.Count > 0)
            {
                ShapeElement element = base[0];
                this.Remove(element);
                this.OnItemRemoved(element);
                element.Dispose();
            }
        }

        /// <summary>
        /// Disposes every element and handle and then empties the list, without raising removal
        /// events.
        /// </summary>
        public void Dispose()
        {
            foreach (ShapeElement element in this)
                element.Dispose();
            base.Clear();
            foreach (ChartElement segment in this.segments)
                segment.Dispose();
            this.segments.Clear();
        }

        /// <summary>
        /// Builds every element again, as after the values changed.
        /// </summary>
        public void RefreshAll()
        {
            foreach (ShapeElement element in this)
                element.Rebuild();
        }

        /// <summary>
        /// Drops the results of every element, as before the document is closed.
        /// </summary>
        public void ResetItems()
        {
            foreach (ShapeElement element in this)
                element.ReleaseResults();
        }

        // Files. The values are written in one fixed order and read back in the same order; the
        // elements are not stored here, as ShapeElement reads and writes no data of its own.

        public void Save(BinaryWriter writer)
        {
            writer.Write(this.name ?? string.Empty);
            writer.Write(this.enabled);
            writer.Write(this.selected);
            writer.Write(this.displayColor.A);
            writer.Write(this.displayColor.R);
            writer.Write(this.displayColor.G);
            writer.Write(this.displayColor.B);
            writer.Write(this.clearance);
            writer.Write(this.retract);
            writer.Write(this.bottom);
            writer.Write(this.top);
            writer.Write(this.spindleSpeed);
            writer.Write(this.feedRate);
            writer.Write(this.spindleClockwise);
            writer.Write((int)this.coolingType);
            writer.Write(this.stepDown);
            writer.Write(this.climb);
            writer.Write(this.plungeFeed);
            writer.Write(this.offset);
            writer.Write(this.allowance);
            writer.Write(this.finishAllowance);
            writer.Write(this.finishStepOver);
            writer.Write(this.useCompensation);
            writer.Write(this.copiesX);
            writer.Write(this.copiesY);
            writer.Write(this.spacingX);
            writer.Write(this.spacingY);
            writer.Write(this.startScript ?? string.Empty);
            WriteArguments(writer, this.startArguments);
            writer.Write(this.endScript ?? string.Empty);
            WriteArguments(writer, this.endArguments);
        }

        public void Load(BinaryReader reader, Document2 document)
        {
            this.context = document;
            this.name = reader.ReadString();
            this.enabled = reader.ReadBoolean();
            this.selected = reader.ReadBoolean();
            byte a = reader.ReadByte();
            byte r = reader.ReadByte();
            byte g = reader.ReadByte();
            byte b = reader.ReadByte();
            this.displayColor = Color.FromArgb(a, r, g, b);
            this.clearance = reader.ReadDouble();
            this.retract = reader.ReadDouble();
            this.bottom = reader.ReadDouble();
            this.top = reader.ReadDouble();
            this.spindleSpeed = reader.ReadDouble();
            this.feedRate = reader.ReadDouble();
            this.spindleClockwise = reader.ReadBoolean();
            this.coolingType = (TORVITRO.Cam.CoolingType)reader.ReadInt32();
            this.stepDown = reader.ReadDouble();
            this.climb = reader.ReadBoolean();
            this.plungeFeed = reader.ReadDouble();
            this.offset = reader.ReadDouble();
            this.allowance = reader.ReadDouble();
            this.finishAllowance = reader.ReadDouble();
            this.finishStepOver = reader.ReadDouble();
            this.useCompensation = reader.ReadBoolean();
            this.copiesX = reader.ReadInt32();
            this.copiesY = reader.ReadInt32();
            this.spacingX = reader.ReadDouble();
            this.spacingY = reader.ReadDouble();
            this.startScript = reader.ReadString();
            this.startArguments = ReadArguments(reader);
            this.endScript = reader.ReadString();
            this.endArguments = ReadArguments(reader);
        }

        private static void WriteArguments(BinaryWriter writer, object[] arguments)
        {
            writer.Write(arguments.Length);
            foreach (object argument in arguments)
                writer.Write(argument == null ? string.Empty : argument.ToString());
        }

        private static object[] ReadArguments(BinaryReader reader)
        {
            object[] arguments = new object[reader.ReadInt32()];
            for (int i = 0; i < arguments.Length; i++)
                arguments[i] = reader.ReadString();
            return arguments;
        }
    }
}
