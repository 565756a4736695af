/*
 * Sets up the canvas for editing and merges another drawing document's items into it. Initialize
 * prepares the active tool, selects a view mode, builds a fresh DrawingDocument2 bound to that
 * tool and requests an edit session. RebuildSelection clones each item of the incoming document,
 * shifts it by CameraTarget, and either spreads the copies over same-named layers or bundles them
 * into one group on the active layer. All additions reach the tool in a single AddItems call
 * between BeginUpdate and EndUpdate.
 */
using System.Collections.Generic;
using System.Windows;

namespace Geometry {
    public partial class SelectionCanvas : StyledTextControl, IEditable {
        public void Initialize() {
            this.ActiveTool.Prepare();
            this.CurrentViewMode = ViewState.Hp_PolyAndPolyLine;
            this.ViewCamera = new DrawingDocument2(this.ActiveTool);
            this.RequestEdit(StringDecoder.ResolveString(1017064747), true, false, false, true);
        }

        public void RebuildSelection(DrawingDocument2 document) {
            this.ActiveTool.BeginUpdate();
            List<DrawingItem> items = new List<DrawingItem>();
            // The document's file is reloaded first when it has none, before its layers are read.
            if (!document.HasFile) {
                document.ReloadFile();
            }
            bool separateLayers = true;
            // Only a single incoming layer with the active layer's zoom and the very same
            // selection object skips the prompt and goes straight to grouping.
            if ((document.Layers.Count == 1) && (document.Layers[0].GetZoom() == this.ActiveTool.GetActiveLayer().GetZoom()) && ReferenceEquals(document.Layers[0].GetSelection(), this.ActiveTool.GetActiveLayer().GetSelection())) {
                separateLayers = false;
            }
            // A No answer also falls through to the grouped branch.
            if (separateLayers && DialogService.ShowMessage(Localizer.Creator.Translate(StringDecoder.DecodeString3(1540053100)), StringDecoder.DecodeString3(1540053451), MessageBoxButton.YesNo, MessageBoxImage.Question, 0x295, 0x2cf) == MessageBoxResult.Yes) {
                foreach (ShapeGroup2 layer in document.Layers) {
                    // Layers are matched by name, and a clone of the incoming layer is added when
                    // no match exists.
                    ShapeGroup2 targetLayer = this.CursorState.FindByName(layer.GetName());
                    if (targetLayer == null) {
                        targetLayer = this.ActiveTool.AddLayer((ShapeGroup2) layer.Clone());
                    }
                    foreach (DrawingItem source in layer) {
                        // This reassigns Document on the incoming item itself before it is cloned.
                        source.Document = this.ActiveTool.GetDocument();
                        DrawingItem copy = (DrawingItem) source.Clone();
                        copy.Translate3(this.CameraTarget, true);
                        copy.Layer = targetLayer;
                        copy.Finish();
                        items.Add(copy);
                    }
                }
            } else {
                // The group's children are collected in NeedsRedraw, then Finish and SetPosition
                // place the group at CameraTarget.
                ItemGroup composite = new ItemGroup(StringDecoder.DecodeString4(1467998781), this.CaretPosition, true);
                foreach (ShapeGroup2 layer in document.Layers) {
                    foreach (DrawingItem source in layer) {
                        source.Document = this.ActiveTool.GetDocument();
                        DrawingItem copy = (DrawingItem) source.Clone();
                        copy.Translate3(this.CameraTarget, true);
                        composite.NeedsRedraw.Add(copy);
                    }
                }
                composite.Finish();
                composite.SetPosition(this.CameraTarget);
                composite.Layer = this.ActiveTool.GetActiveLayer();
                items.Add(composite);
            }
            this.ActiveTool.AddItems(items);
            // The refresh is requested while still inside the update bracket.
            this.RequestRefresh();
            this.ActiveTool.EndUpdate();
        }
    }
}
