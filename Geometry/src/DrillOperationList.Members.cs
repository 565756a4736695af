namespace Geometry
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Media;

    /// <summary>
    /// The names the operations and windows read the list's settings by. By field slot (the
    /// GetFieldValue numbering, as PostGenerator reads them): 3 the feed, 4 the plunge feed,
    /// 5 the finishing allowance, 6 the finishing feed, 7 the step down, 8 the bottom Z,
    /// 9 the top Z, 10 the retract level, 11 the spindle speed, 12 the spindle direction,
    /// 14 the dwell and 16 the Z offset of every depth.
    /// </summary>
    public partial class DrillOperationList
    {
        // Depths
        public double GetTopZ()
        {
            return this.SpindleSpeed();
        }

        public double GetSurfaceZ()
        {
            return this.SpindleSpeed();
        }

        public double TopZ()
        {
            return this.SpindleSpeed();
        }

        public double Style
        {
            get { return this.SpindleSpeed(); }
        }

        public double GetBottomZ()
        {
            return this.PeckDepth();
        }

        public double GetDepth()
        {
            return this.PeckDepth();
        }

        public double Height
        {
            get { return this.PeckDepth(); }
        }

        public double GetStepDown()
        {
            return this.DwellTime();
        }

        public double Feed
        {
            get { return this.DwellTime(); }
        }

        public double GetClearance()
        {
            return this.FinalDepth();
        }

        public double GetFinishingAllowance()
        {
            return this.FinalDepth();
        }

        public double GetAllowance()
        {
            return this.StartDepth();
        }

        public double ႨႷႷ()
        {
            return this.StartDepth();
        }

        public double GetOffset()
        {
            return this.ZOffset();
        }

        public bool IsMirrored()
        {
            return this.UseCoolant();
        }

        public bool IsReversed()
        {
            return this.UseCoolant();
        }

        public bool GetSpindleDirection()
        {
            return this.UseCoolant();
        }

        // Tool
        public int ToolIndex()
        {
            return this.SelectedIndex();
        }

        public int GetToolIndex()
        {
            return this.SelectedIndex();
        }

        public int GetToolKey()
        {
            return this.SelectedIndex();
        }

        public int GetSelectedToolIndex()
        {
            return this.SelectedIndex();
        }

        public string GetToolName()
        {
            return this.ToolName();
        }

        public string CurrentToolName()
        {
            return this.ToolName();
        }

        public void SetToolName(string value)
        {
            this.ToolName(value);
        }

        public void RefreshTool(string value)
        {
            this.ToolName(value);
        }

        // Colour
        public Color GetColor()
        {
            return this.HighlightColor();
        }

        public Color GetHighlightColor()
        {
            return this.HighlightColor();
        }

        public Color GetDefaultColor()
        {
            return this.HighlightColor();
        }

        public Color GetBaseColor()
        {
            return this.HighlightColor();
        }

        // Owners
        public PageManager GetPageManager()
        {
            return this.Workspace();
        }

        public PageManager GetManager()
        {
            return this.Workspace();
        }

        public PageManager Manager()
        {
            return this.Workspace();
        }

        public PageManager Pages()
        {
            return this.Workspace();
        }

        public PageManager GetHost()
        {
            return this.Workspace();
        }

        public PageManager GetViewport()
        {
            return this.Workspace();
        }

        public PageManager GetStatusBar()
        {
            return this.Workspace();
        }

        public PageManager GetProgress()
        {
            return this.Workspace();
        }

        public PageManager GetView()
        {
            return this.Workspace();
        }

        public PageManager GetScene()
        {
            return this.Workspace();
        }

        public PageManager GetWorkspace()
        {
            return this.Workspace();
        }

        public DrillDocument Document()
        {
            return this.Settings();
        }

        public DrillDocument GetDocument()
        {
            return this.Settings();
        }

        public DrillDocument GetSettings()
        {
            return this.Settings();
        }

        public DrillDocument GetDrillDocument()
        {
            return this.Settings();
        }

        public List<ViewBase2> Overlays()
        {
            return this.Segments();
        }

        public List<ViewBase2> GetViews()
        {
            return this.Segments();
        }

        public List<ViewBase2> GetSegments()
        {
            return this.Segments();
        }

        // An element tells its list that it changed
        public void NotifyChanged(SketchElement element)
        {
            this.AddOperation(element);
        }

        public void MarkChanged(SketchElement element)
        {
            this.AddOperation(element);
        }

        public void RequestRefresh(SketchElement element)
        {
            this.AddOperation(element);
        }

        public void ElementChanged(SketchElement element)
        {
            this.AddOperation(element);
        }

        public void Invalidate(SketchElement element)
        {
            this.AddOperation(element);
        }

        public void NotifyElementUpdated(SketchElement element)
        {
            this.AddOperation(element);
        }

        public void InvalidateWorkspace()
        {
            this.ResetOperations();
        }

        // An element with nothing left to cut takes itself out of the list
        public void RemoveElement(SketchElement element)
        {
            this.RemoveOperation(element);
        }

        public void UpdateElement(SketchElement element)
        {
            this.RemoveOperation(element);
        }

        public void OnRefreshed(SketchElement element)
        {
            this.RemoveOperation(element);
        }

        public void DeleteElement(SketchElement element)
        {
            this.RemoveOperation(element);
        }

        // Events
        public void AddVisibilityChangedHandler(EventHandler handler)
        {
            this.AddChanged(handler);
        }

        public void AddCountIncreasedHandler(CountChangedHandler handler)
        {
            this.AddOperationAdded(handler);
        }

        public void AddOperationChangedHandler(CountChangedHandler handler)
        {
            this.AddOperationAdded(handler);
        }

        public void AddItemAdded(CountChangedHandler handler)
        {
            this.AddOperationAdded(handler);
        }

        public void RemoveCountChangedHandler(CountChangedHandler handler)
        {
            this.RemoveOperationAdded(handler);
            this.RemoveOperationRemoved(handler);
        }

        public void AddCountDecreasedHandler(CountChangedHandler handler)
        {
            this.AddOperationRemoved(handler);
        }

        public void AddFocusRequestedHandler(CountChangedHandler handler)
        {
            this.AddOperationRemoved(handler);
        }

        public void AddItemRemoved(CountChangedHandler handler)
        {
            this.AddOperationRemoved(handler);
        }

        public void AddIconChangedHandler(CountChangedHandler handler)
        {
            this.AddOperationUpdated(handler);
        }

        public void AddItemChanged(CountChangedHandler handler)
        {
            this.AddOperationUpdated(handler);
        }

        // Helpers
        internal static bool IsInvalid(double value, int key1, int key2)
        {
            return double.IsNaN(value);
        }

        internal static bool IsNaN(double value, int key1, int key2)
        {
            return double.IsNaN(value);
        }

        internal static bool IsNaNValue(double value, int key1, int key2)
        {
            return double.IsNaN(value);
        }
    }
}
