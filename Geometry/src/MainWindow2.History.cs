/*
 * Implements the main window's edit history. Handlers wired to each layer's Added, Removed,
 * Changed, Replaced and Moved events write numbered records into colorThemeManager.
 * ReadElementTree and ReadGroupTree each interpret one PlacementInfo record by its RowIndex, and
 * they collect the items they touch in closedDocuments and changedNodes. LoadDocument clears those
 * lists, calls Undo, and then tidies up whatever the lists hold. documentIndex keeps a clone of an
 * item taken before it changes, so that a later replace can record the prior state. The file also
 * holds the layer list dialog and a PDF export that opens the written file and waits for it to
 * close.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media.Media3D;
using PdfSharp.Forms;

namespace Geometry
{
    public partial class MainWindow2
    {
        /// <summary>
        /// Returns at once when CanUndo is false. Otherwise it sets isApplying and switches off
        /// rendering and tree events while Undo runs, so the changes made meanwhile are not drawn
        /// one by one or raised through documentTree. The earlier event flag is saved and restored
        /// rather than forced on.
        /// </summary>
        public void LoadDocument()
        {
            if (!colorThemeManager.CanUndo())
                return;

            isApplying = true;
            activeTask.GetViewport().SetRenderingEnabled(false);
            bool eventsEnabled = documentTree.GetEventsEnabled();
            documentTree.SetEventsEnabled(false);
            // Both lists are emptied so that afterwards they hold only what was added while this
            // Undo ran.
            changedNodes.Clear();
            closedDocuments.Clear();
            colorThemeManager.Undo();
            RefreshMenuState();
            activeTask.ClearSelection();
            // Group, block and insert nodes attached by a code-2 record are queued in changedNodes
            // and have their children rebuilt here.
            foreach (PathNode node in changedNodes)
                RebuildNodeChildren(node);

            List<PathNode> visibleNodes = new List<PathNode>();
            // The list can contain null, because code 0 adds the FindById result even when no item
            // was found. Every item is hidden, uninitialized ones are finished first, and those
            // that were visible are remembered for selection.
            foreach (PathNode item in closedDocuments)
            {
                if (item == null)
                    continue;

                if (item.GetIsVisible())
                    visibleNodes.Add(item);

                if (!item.IsInitialized())
                    item.Finish();
                item.SetIsVisible(false);
            }

            activeTask.ClearHighlights();
            // After highlights are cleared, the items that were visible before hiding become the
            // selection.
            activeTask.SelectItems(visibleNodes);
            documentTree.SetEventsEnabled(eventsEnabled);
            // EndUpdate runs every time here, while BeginUpdate is called only by a 555555556
            // record whose count is above ten.
            activeTask.EndUpdate();
            activeTask.GetViewport().SetRenderingEnabled(true);
            activeTask.Redraw();
            documentTree.Refresh();
            isApplying = false;

            // After isApplying is cleared, the last item collected gets RefreshDocument with
            // false; an empty list skips this.
            if (closedDocuments.Count > 0)
                RefreshDocument(closedDocuments[closedDocuments.Count - 1], false);

        }

        /// <summary>
        /// Applies one history record. RowIndex picks the action, and ColumnIndex carries an item
        /// id or z-order. Target holds the item, layer, snapshot or matrix, and Extra holds the
        /// owning layer or an item count. Any exception is swallowed, and ControlHelpers.Initialize
        /// runs in either case.
        /// </summary>
        private void ReadElementTree(PlacementInfo record)
        {
            PathNode newItem = null, newGroupItem = null;
            Layer3 parentItem = null;
            try
            {
                switch (record.RowIndex)
                {
                    // Code 0, recorded by the Added handler: the item is looked up by id in its
                    // layer and its host canvas set to null.
                    case 0:
                        parentItem = (Layer3)record.Extra;
                        newItem = parentItem.FindById(record.ColumnIndex, true);
                        if (newItem != null)
                            newItem.ApplyHostCanvas(null);
                        closedDocuments.Add(newItem);
                        break;
                    // Code 1, recorded when a layer's events are hooked up: the layer is removed
                    // by its name.
                    case 1:
                        activeTask.RemoveLayer(((Layer3)record.Target).Name);
                        break;
                    // Code 2, recorded for removed or reordered items: the stored item gets its
                    // z-order back and is attached to its layer with tree events off, then the
                    // previous event flag is restored.
                    case 2:
                        newItem = (PathNode)record.Target;
                        parentItem = (Layer3)record.Extra;
                        newItem.SetZOrder(record.ColumnIndex);
                        bool eventsEnabled = documentTree.GetEventsEnabled();
                        documentTree.SetEventsEnabled(false);
                        newItem.Attach(parentItem);
                        documentTree.SetEventsEnabled(eventsEnabled);
                        // Container kinds are queued so LoadDocument rebuilds their children.
                        if (newItem.GetAnchor() == ShapeKind.Group || newItem.GetAnchor() == ShapeKind.Block || newItem.GetAnchor() == ShapeKind.Insert)
                            changedNodes.Add(newItem);
                        closedDocuments.Add(newItem);
                        break;
                    // Code 3, recorded when a layer's events are unhooked: the layer is added back
                    // and the layer panel refreshed.
                    case 3:
                        activeTask.AddLayer((Layer3)record.Target);
                        contentHost.LayerPanel.RefreshItems();
                        break;
                    // Code 4 holds a clone of an item's earlier state. RegisterParent first
                    // snapshots the live item, and CopyFrom then copies the stored state in.
                    // MoveItemToGroup records a new code-4 step with that snapshot and drops it
                    // from documentIndex, so the overwritten state is kept in history too.
                    case 4:
                        parentItem = (Layer3)record.Extra;
                        newItem = parentItem.FindById(record.ColumnIndex, true);
                        if (newItem == null)
                            break;

                        newGroupItem = (PathNode)record.Target;
                        RegisterParent(newItem);
                        newItem.CopyFrom(newGroupItem);
                        MoveItemToGroup(newItem, newItem.GetHostCanvas());
                        // For composite shapes the list returned by IsInitialized is cleared and
                        // refilled from the stored copy, and the item is then invalidated.
                        if (newItem.GetAnchor() == ShapeKind.Composite)
                        {
                            ((CompositeShape)(object)newItem).IsInitialized().Clear();
                            ((CompositeShape)(object)newItem).IsInitialized().AddRange(((CompositeShape)(object)newGroupItem).IsInitialized());
                            newItem.Invalidate();
                        }
                        closedDocuments.Add(newItem);
                        break;
                    case 5:
                        parentItem = (Layer3)record.Extra;
                        newItem = parentItem.FindById(record.ColumnIndex, true);
                        if (newItem == null)
                            break;
                        // Code 5: the stored matrix is passed by reference to
                        // LockHelper.InvertMatrix, and the resulting matrix is applied to the
                        // found item.
                        Matrix3D transform = (Matrix3D)record.Target;
                        LockHelper.InvertMatrix(ref transform, 458, 455);
                        newItem.ApplyTransform(transform);
                        break;
                    // Marks a batch whose item count is in Extra. A count of 11 suspends view
                    // updates with BeginUpdate before redrawing, while a count of 10 only redraws.
                    case 555555556:
                        int itemCount;
                        itemCount = (int)record.Extra;
                        if (itemCount > 10)
                            activeTask.BeginUpdate();

                        activeTask.Redraw();

                        break;
                }
            }
            catch { }
            ControlHelpers.Initialize();
        }

        /// <summary>
        /// Reads the same record format as ReadElementTree, with three differences. Codes 1 and 3
        /// act the other way round: 1 adds the layer and 3 removes it. A code-2 item is finished
        /// before it is attached and invalidated after. Code 4 does not copy composite contents.
        /// </summary>
        private void ReadGroupTree(PlacementInfo record)
        {
            PathNode newItem = null, sourceItem = null;
            Layer3 parentItem = null;
            try
            {
                switch (record.RowIndex)
                {
                    case 0:
                        parentItem = (Layer3)record.Extra;
                        newItem = parentItem.FindById(record.ColumnIndex, true);
                        if (newItem != null)
                            newItem.ApplyHostCanvas(null);
                        closedDocuments.Add(newItem);
                        break;
                    case 1:
                        activeTask.AddLayer((Layer3)record.Target);
                        contentHost.LayerPanel.RefreshItems();
                        break;
                    case 2:
                        newItem = (PathNode)record.Target;
                        parentItem = (Layer3)record.Extra;
                        newItem.SetZOrder(record.ColumnIndex);
                        newItem.Finish();
                        bool eventsEnabled = documentTree.GetEventsEnabled();
                        documentTree.SetEventsEnabled(false);
                        newItem.Attach(parentItem);
                        newItem.Invalidate();
                        documentTree.SetEventsEnabled(eventsEnabled);
                        if (newItem.GetAnchor() == ShapeKind.Group || newItem.GetAnchor() == ShapeKind.Block || newItem.GetAnchor() == ShapeKind.Insert)
                            changedNodes.Add(newItem);
                        closedDocuments.Add(newItem);
                        break;
                    case 3:
                        activeTask.RemoveLayer(((Layer3)record.Target).Name);
                        break;
                    case 4:
                        parentItem = (Layer3)record.Extra;
                        newItem = parentItem.FindById(record.ColumnIndex, true);
                        if (newItem == null)
                            break;

                        sourceItem = (PathNode)record.Target;
                        RegisterParent(newItem);
                        newItem.CopyFrom(sourceItem);
                        MoveItemToGroup(newItem, newItem.GetHostCanvas());
                        closedDocuments.Add(newItem);
                        break;
                    case 5:
                        parentItem = (Layer3)record.Extra;
                        newItem = parentItem.FindById(record.ColumnIndex, true);
                        if (newItem == null)
                            break;
                        Matrix3D transform = (Matrix3D)record.Target;
                        LockHelper.InvertMatrix(ref transform, 566, 571);
                        newItem.ApplyTransform(transform);
                        break;
                    case 555555556:
                        int itemCount;
                        itemCount = (int)record.Extra;
                        if (itemCount > 10)
                            activeTask.BeginUpdate();
                        activeTask.Redraw();

                        break;
                }
            }
            catch { }
            ControlHelpers.Initialize();
        }

        /// <summary>
        /// Unhooks the five shape handlers from a layer and records a code-3 step holding that
        /// layer, which ReadElementTree answers by adding the layer back.
        /// </summary>
        private void SubscribeDocumentEvents(object sender, Layer3 layer)
        {
            layer.Added -= new ShapeEventHandler(OnEditCommitted);
            layer.Removed -= new ShapeEventHandler(OnSelectionChanged);
            layer.Changed -= new ShapeEventHandler(OnListReordered);
            layer.Replaced -= new ShapeEventHandler(OnItemMoved);
            layer.Moved -= new ShapeEventHandler(OnItemAdded);
            this.colorThemeManager.BeginRecord();
            this.colorThemeManager.AddLayerRecord(3, layer);
            this.colorThemeManager.CloseStep(null);
            this.colorThemeManager.EndRecord();
            RefreshMenuState();
        }

        /// <summary>
        /// Hooks the five shape handlers into a layer and records a code-1 step, which
        /// ReadElementTree answers by removing the layer by name.
        /// </summary>
        private void SubscribeEditEvents(object sender, Layer3 layer)
        {
            layer.Added += new ShapeEventHandler(OnEditCommitted);
            layer.Removed += new ShapeEventHandler(OnSelectionChanged);
            layer.Changed += new ShapeEventHandler(OnListReordered);
            layer.Replaced += new ShapeEventHandler(OnItemMoved);
            layer.Moved += new ShapeEventHandler(OnItemAdded);
            this.colorThemeManager.BeginRecord();
            this.colorThemeManager.AddLayerRecord(1, layer);
            this.colorThemeManager.CloseStep(null);
            this.colorThemeManager.EndRecord();
            RefreshMenuState();
        }

        /// <summary>
        /// Wired to layer.Moved; it only snapshots the shape, so a later replace can record the
        /// prior state.
        /// </summary>
        private void OnItemAdded(object sender, ShapeEventArgs e)
        {
            RegisterParent(e.GetShape());
        }

        /// <summary>
        /// Null is ignored, and an already indexed item keeps its first clone until MoveItemToGroup
        /// removes it.
        /// </summary>
        private void RegisterParent(PathNode item)
        {
            if (item != null && !this.documentIndex.ContainsKey(item))
                documentIndex[item] = (PathNode)item.Clone2();
        }

        /// <summary>
        /// Wired to layer.Replaced; passes the shape and its context layer on.
        /// </summary>
        private void OnItemMoved(object sender, ShapeEventArgs e)
        {
            MoveItemToGroup(e.GetShape(), e.GetContext());
        }

        /// <summary>
        /// Records a code-4 step only when a snapshot exists, using the snapshot, the given layer
        /// and the item's current z-order. It then forgets the snapshot, so the next change takes a
        /// fresh one.
        /// </summary>
        private void MoveItemToGroup(PathNode item, Layer3 layer)
        {
            if (this.documentIndex.ContainsKey(item))
            {
                this.colorThemeManager.BeginRecord();
                this.colorThemeManager.AddRecord(4, this.documentIndex[item], layer, item.GetZOrder());
                this.colorThemeManager.CloseStep(null);
                this.colorThemeManager.EndRecord();
                RefreshMenuState();
                this.documentIndex.Remove(item);
            }
        }

        /// <summary>
        /// Wired to layer.Removed; records code 2 with the shape, its layer and its z-order, so the
        /// shape can be attached again at that position.
        /// </summary>
        private void OnSelectionChanged(object sender, ShapeEventArgs e)
        {
            this.colorThemeManager.BeginRecord();
            this.colorThemeManager.AddRecord(2, e.GetShape(), e.GetContext(), e.GetShape().GetZOrder());
            this.colorThemeManager.CloseStep(null);
            this.colorThemeManager.EndRecord();
            RefreshMenuState();
        }

        /// <summary>
        /// Wired to layer.Added and skipped while isDirty3 is set. It records code 0, so the item
        /// can later be found by id and taken off its canvas.
        /// </summary>
        private void OnEditCommitted(object sender, ShapeEventArgs e)
        {
            if (this.isDirty3)
                return;

            this.colorThemeManager.BeginRecord();
            this.colorThemeManager.AddRecord(0, e.GetShape(), e.GetContext(), e.GetShape().GetZOrder());
            this.colorThemeManager.CloseStep(null);
            this.colorThemeManager.EndRecord();
            RefreshMenuState();
        }

        /// <summary>
        /// Wired to layer.Changed, and the sender must be a Layer3. All shapes go into one record,
        /// with one code-2 step each, walked from last to first: with three shapes the steps cover
        /// indexes 2, 1 and 0.
        /// </summary>
        private void OnListReordered(object sender, ShapeEventArgs e)
        {
            int index;
            this.colorThemeManager.BeginRecord();
            for (index = e.GetShapes().Count - 1; index >= 0; --index)
            {
                PathNode item = e.GetShapes()[index];
                this.colorThemeManager.AddRecord(2, item, (Layer3)sender, item.GetZOrder());
                this.colorThemeManager.CloseStep(null);
            }
            this.colorThemeManager.EndRecord();
            RefreshMenuState();
        }

        /// <summary>
        /// Discards the whole history through Reset and updates the menu.
        /// </summary>
        private void OnCancelRequested()
        {
            this.colorThemeManager.Reset();
            RefreshMenuState();
        }

        /// <summary>
        /// Only in the full version does this show the layers in a modal list window; otherwise
        /// nothing happens.
        /// </summary>
        private void OnPreviewClicked(object sender, RoutedEventArgs e)
        {

            if (!dockHost.IsFullVersion())
            {
                return;
            }
            else
            {
                ItemListWindow itemListWindow = new ItemListWindow(documentTree.GetLayers());
                itemListWindow.Title = ChangeNotifyingCollection.ItemToString(NumericComparer.GetHeader(this.closeMenuItem2, 219, 222), 186, 192);
                itemListWindow.ShowDialog();
            }
        }

        /// <summary>
        /// 打印预览窗口
        /// </summary>
        private void OnExportClicked(object sender, RoutedEventArgs e)
        {

            if (!dockHost.IsFullVersion())
            {
                return;
            }
            else
            {
                // With no layers, an error message is shown and the layer list window opened
                // instead of exporting.
                if (documentTree.GetLayers().Count <= 0)
                {
                    MessageBox.Show(this.localizer.Translate((object)StringDecoder.DecryptString3(871139868)), appTitle2, MessageBoxButton.OK, MessageBoxImage.Hand);
                    OnPreviewClicked(null, null);
                    return;
                }


                // View updates are held while the PDF is written. The file name joins the temp
                // folder, a prefix, the upper-cased text of a new Guid and a suffix, so each
                // export gets its own file.
                activeTask.BeginUpdate();
                string fileName = AppPaths.GetTempDirectory();
                FileUtilities.TryRunCommandLine(fileName);
                string folder = fileName;
                string fileType = StringDecoder.DecryptString2(920046893);
                Guid id = ClearableTextBox.CreateId(144, 150);

                fileName = SlideGroup.Concatenate(folder, fileType, Facet.ToUpperText(id.ToString(), 933, 960), StringDecoder.DecodeString4(978986731), 350, 337);

                if (this.pagePreview == null)
                    this.pagePreview = new PagePreview();
                ExportToPdf(fileName);
                activeTask.EndUpdate();
                try
                {
                    // If the file exists, it is started in a separate process and this method
                    // polls every 2000 ms until that process exits. Any exception here shows an
                    // error message instead.
                    if (ViewportController.FileExists(fileName, 185, 235))
                    {
                        Process process = SpiralPlotter.StartProcess(fileName, 702, 675);
                        while (!AssetFolder.HasProcessExited(process, 774, 846))
                            DispatcherPump.SleepFor(2000);
                    }
                }
                catch (System.Exception)
                {
                    UiHelpers.ShowMessage(this.localizer.Translate((object)StringDecoder.DecodeString2(417595852)), appTitle2, MessageBoxButton.OK, MessageBoxImage.Hand, 753, 679);
                }
                // The window takes focus back after the viewer closes or the error is shown.
                this.Focus();
            }
        }

    }
}
