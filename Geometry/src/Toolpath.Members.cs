using System.Collections.Generic;
using System.Windows.Media;

namespace Geometry
{
    /// <summary>
    /// The names the operations (Shape3D and its kinds) call their toolpath by. The project
    /// getters all give the owning Document2, the machine getters the DrawingDocument, and the
    /// parameter getters the parameter they read; the same parameter slots carry the meaning
    /// each operation kind gives them.
    /// </summary>
    public partial class Toolpath
    {
        public Document2 GetDocument() { return project; }
        public Document2 GetOwner() { return project; }
        public Document2 GetActiveDocument() { return project; }
        public Document2 GetWorkspace() { return project; }
        public Document2 GetHost() { return project; }
        public Document2 GetModel() { return project; }
        public Document2 GetProgress() { return project; }
        public Document2 GetView() { return project; }
        public Document2 GetProjectDocument() { return project; }

        public DrawingDocument GetProject() { return machine; }
        public DrawingDocument GetSettings() { return machine; }
        public DrawingDocument GetMachine() { return machine; }

        public List<ViewElement> GetViewElements() { return points; }
        public List<ViewElement> GetOverlays() { return points; }

        public int GetToolIndex() { return catalogIndex; }
        public int GetToolId() { return catalogIndex; }
        public int GetCurrentTool() { return catalogIndex; }
        public int GetOperationKey() { return catalogIndex; }
        public int GetCatalogIndex() { return catalogIndex; }

        public Color GetColor() { return color; }
        public Color GetDefaultColor() { return color; }
        public Color GetFillColor() { return color; }
        public Color GetLayerColor() { return color; }
        public Color GetPathColor() { return color; }

        public double GetStartDepth() { return topHeight; }
        public double GetStockTop() { return topHeight; }
        public double GetSurfaceZ() { return topHeight; }
        public double GetTopHeight() { return topHeight; }
        public double GetEndDepth() { return bottomHeight; }
        public double GetBottomHeight() { return bottomHeight; }
        public double GetStepDown() { return stepOver; }
        public double GetStepOver() { return stepOver; }
        public double GetAllowance() { return offset; }
        public double GetToolRadius() { return offset; }
        public double GetMinimumOffset() { return offset; }
        public double GetSecondaryAllowance() { return dwell; }
        public double GetMarkHeight() { return dwell; }
        public double GetFinishStepover() { return dwell; }
        public double GetMarkWidth() { return leadIn; }
        public double GetFinishDepth() { return leadIn; }

        public bool IsSpindleClockwise() { return autoRetract; }
        public bool IsInverted() { return autoRetract; }
        public bool GetAutoRetract() { return autoRetract; }

        // An operation that has lost its last input takes itself off its toolpath.
        public void RemoveShape(Shape3D item) { DeleteItem(item); }
        public void RemoveLayer(Shape3D item) { DeleteItem(item); }
        public void RemoveItem(Shape3D item) { DeleteItem(item); }
        public void RemoveOperation(Shape3D item) { DeleteItem(item); }
        public void DeleteShape(Shape3D item) { DeleteItem(item); }

        public void NotifyChanged(Shape3D item) { NotifyItemChanged(item); }
        public void MarkModified(Shape3D item) { NotifyItemChanged(item); }
        public void MarkLayerChanged(Shape3D item) { NotifyItemChanged(item); }
        public void RefreshShape(Shape3D item) { NotifyItemChanged(item); }
        public void RefreshOperation(Shape3D item) { NotifyItemChanged(item); }
        public void Regenerate(Shape3D item) { NotifyItemChanged(item); }

        public void Invalidate() { Refresh(); }

        // The property-source slots, under the names this class gives them.
        bool IFontProvider.SetValue(int index, object value) { return TrySetValue(index, value); }
        int IFontProvider.GetCount() { return ParameterCount(); }
        bool IFontProvider.IsModified() { return CanMerge(); }
        int[] IFontProvider.GetIndexList() { return GetParameterIds(); }
        int[] IFontProvider.FormatHelper() { return GetValueIndexes(); }
    }
}
