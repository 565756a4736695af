/*
 * Switches the main window between two views: one built on documentModel with activePage as its
 * tree, the other on activeDrawing with menuView as its tree. The statusBar field records which
 * model is current, and both switch methods return early when it already matches. Each switch runs
 * in a fixed order: it detaches the tree handlers, swaps statusBar and currentTree, reattaches,
 * shows the content, rebuilds the tree, flips the same eleven menu items and moves the
 * group-collection handlers from one model to the other. SetupCommands picks one of two lazily
 * created panels from a script setting, and TryLoadDrawing builds the preview panel the first time
 * it runs.
 */
namespace Geometry {
    using System;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using System.Windows.Media.Media3D;
    using System.Windows.Media.TextFormatting;
    
    
    /// <summary>
    /// MainWindow
    /// </summary>
    public partial class MainWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        
        private void RefreshMenuState() {
            // The guard makes a repeat call do nothing, so the handlers added below are never
            // subscribed twice to the same collection.
            if ((this.statusBar != null)
                        && (this.statusBar == this.documentModel)) {
                return;
            }
            // This has to run while currentTree still holds the old tree, because BindPanelEvents
            // removes the handlers from whatever currentTree is at that moment.
            this.BindPanelEvents();
            this.statusBar = this.documentModel;
            this.currentTree = this.activePage;
            this.cadScript.Draft = true;
            // The parameterless overload clears the dirty flag, runs SetupCommands and subscribes
            // the three tree handlers to the activePage just stored in currentTree.
            this.BindDocumentEvents();
            global::Geometry.MainWindow3.SetContent(this.documentContent2, this.documentController, 899, 1016);
            global::Geometry.DockingGroup.ActivateContent(this.documentContent2, 807, 833);
            this.layerPanel.RefreshSurface();
            this.documentModel.Refresh();
            this.activePage.ClearItems();
            this.documentModel.Activate();
            this.layerPanel.SetBorderBrush(this.activePage);
            this.RebuildTree();
            // Every visibility set here is the opposite of the one UpdateViewState sets, so the
            // two methods always leave the eleven items in opposite states.
            global::Geometry.ItemComparer.SetVisibility(this.hatchMenuItem, System.Windows.Visibility.Visible, 930, 922);
            global::Geometry.ItemComparer.SetVisibility(this.menuItem58, System.Windows.Visibility.Collapsed, 728, 736);
            global::Geometry.ItemComparer.SetVisibility(this.menuItem129, System.Windows.Visibility.Collapsed, 694, 654);
            global::Geometry.ItemComparer.SetVisibility(this.exportPdfMenuItem3, System.Windows.Visibility.Visible, 276, 300);
            global::Geometry.ItemComparer.SetVisibility(this.menuItem114, System.Windows.Visibility.Visible, 598, 622);
            global::Geometry.ItemComparer.SetVisibility(this.menuItem115, System.Windows.Visibility.Visible, 611, 603);
            global::Geometry.ItemComparer.SetVisibility(this.pasteMenuItem, System.Windows.Visibility.Visible, 527, 567);
            global::Geometry.ItemComparer.SetVisibility(this.closeMenuItem, System.Windows.Visibility.Visible, 777, 817);
            global::Geometry.ItemComparer.SetVisibility(this.cutMenuItem, System.Windows.Visibility.Visible, 523, 563);
            global::Geometry.ItemComparer.SetVisibility(this.firstSeparator, System.Windows.Visibility.Visible, 460, 500);
            global::Geometry.ItemComparer.SetVisibility(this.saveMenuItem2, System.Windows.Visibility.Visible, 818, 778);
            // This undoes what UpdateViewState attached to activeDrawing. Removal matches because
            // delegates made from the same instance method and target compare equal. Each existing
            // group is then passed to the two-argument BindDocumentEvents.
            if ((this.activeDrawing != null)) {
                this.cadScript.Cad3D = this.activeDrawing;
                this.activeDrawing.GetGroups().RemoveItemAddedHandler(new ElementEventHandler(this.UnbindDocumentEvents));
                this.activeDrawing.GetGroups().RemoveItemRemovedHandler(new ElementEventHandler(this.BindDocumentEvents));
                foreach (ShapeGroup2 group in this.activeDrawing.GetGroups()) {
                    this.BindDocumentEvents(this.activeDrawing, group);
                }
            }
            // The handlers cover groups added or removed later, and the loop applies
            // UnbindDocumentEvents to the groups already in documentModel.
            this.documentModel.GetGroups().AddItemAddedHandler(new ElementEventHandler(this.UnbindDocumentEvents));
            this.documentModel.GetGroups().AddItemRemovedHandler(new ElementEventHandler(this.BindDocumentEvents));
            foreach (ShapeGroup2 group in this.documentModel.GetGroups()) {
                this.UnbindDocumentEvents(this.documentModel, group);
            }
        }
        
        /// <summary>
        /// Mirror of RefreshMenuState for the drawing view. It also attaches toolbar panels, sets
        /// content only in one layout mode, turns Draft off and hooks menuView selection changes.
        /// </summary>
        private void UpdateViewState() {
            if ((this.statusBar != null)
                        && (this.statusBar == this.activeDrawing)) {
                return;
            }
            this.AttachToolbarPanels();
            // As in RefreshMenuState, the old tree's handlers are removed before currentTree is
            // switched to menuView.
            this.BindPanelEvents();
            this.statusBar = this.activeDrawing;
            this.currentTree = this.menuView;
            this.BindDocumentEvents();
            // documentContent2 is given sourceList only when layoutMode is 16. In any other mode
            // SetContent is not called, and ActivateContent acts on the content the host already
            // holds.
            if ((this.layoutMode == 16)) {
                global::Geometry.MainWindow3.SetContent(this.documentContent2, this.sourceList, 455, 444);
            }
            global::Geometry.DockingGroup.ActivateContent(this.documentContent2, 61, 91);
            this.layoutInfo.RefreshSurface();
            this.activeDrawing.Refresh();
            this.menuView.ClearItems();
            this.activeDrawing.Activate();
            this.layoutInfo.SetBorderBrush(this.menuView);
            this.RebuildTree();
            global::Geometry.ItemComparer.SetVisibility(this.hatchMenuItem, System.Windows.Visibility.Collapsed, 200, 240);
            global::Geometry.ItemComparer.SetVisibility(this.menuItem58, System.Windows.Visibility.Visible, 148, 172);
            global::Geometry.ItemComparer.SetVisibility(this.menuItem129, System.Windows.Visibility.Visible, 398, 438);
            global::Geometry.ItemComparer.SetVisibility(this.exportPdfMenuItem3, System.Windows.Visibility.Collapsed, 1021, 965);
            global::Geometry.ItemComparer.SetVisibility(this.menuItem114, System.Windows.Visibility.Collapsed, 610, 602);
            global::Geometry.ItemComparer.SetVisibility(this.menuItem115, System.Windows.Visibility.Collapsed, 580, 636);
            global::Geometry.ItemComparer.SetVisibility(this.pasteMenuItem, System.Windows.Visibility.Collapsed, 809, 785);
            global::Geometry.ItemComparer.SetVisibility(this.closeMenuItem, System.Windows.Visibility.Collapsed, 401, 425);
            global::Geometry.ItemComparer.SetVisibility(this.cutMenuItem, System.Windows.Visibility.Collapsed, 551, 543);
            global::Geometry.ItemComparer.SetVisibility(this.firstSeparator, System.Windows.Visibility.Collapsed, 315, 259);
            global::Geometry.ItemComparer.SetVisibility(this.saveMenuItem2, System.Windows.Visibility.Collapsed, 942, 918);
            // These removals and the loop below are the reverse of the subscription step in
            // RefreshMenuState, so documentModel's groups get the two-argument BindDocumentEvents
            // on the way out.
            this.documentModel.GetGroups().RemoveItemAddedHandler(new ElementEventHandler(this.UnbindDocumentEvents));
            this.documentModel.GetGroups().RemoveItemRemovedHandler(new ElementEventHandler(this.BindDocumentEvents));
            foreach (ShapeGroup2 group in this.documentModel.GetGroups()) {
                this.BindDocumentEvents(this.documentModel, group);
            }
            // Draft is set to false only here, and only when activeDrawing is non-null.
            // RefreshMenuState always sets it to true.
            if ((this.activeDrawing != null)) {
                this.cadScript.Cad3D = this.activeDrawing;
                this.cadScript.Draft = false;
                this.activeDrawing.GetGroups().AddItemAddedHandler(new ElementEventHandler(this.UnbindDocumentEvents));
                this.activeDrawing.GetGroups().AddItemRemovedHandler(new ElementEventHandler(this.BindDocumentEvents));
                foreach (ShapeGroup2 group in this.activeDrawing.GetGroups()) {
                    this.UnbindDocumentEvents(this.activeDrawing, group);
                }
                // Only this switch subscribes OnTreeSelectionChanged to menuView.
                if ((this.menuView != null)) {
                    this.menuView.AddModified(new System.EventHandler(this.OnTreeSelectionChanged));
                }
            }
        }
        
        /// <summary>
        /// Despite its name, this removes the three tree handlers that the parameterless
        /// BindDocumentEvents adds, after first calling WireNodeEvents and HookListEvents. With no
        /// tree set yet, only those two calls run.
        /// </summary>
        private void BindPanelEvents() {
            this.WireNodeEvents();
            this.HookListEvents();
            if ((this.currentTree != null)) {
                this.currentTree.RemovePageAdded(new ItemEventHandler(this.AddTreeNode));
                this.currentTree.RemovePageRemoved(new ItemEventHandler(this.InitializeOperations));
                this.currentTree.RemoveSelectionChanged(new ItemEventHandler(this.SelectEntryInTree));
            }
        }
        
        /// <summary>
        /// Counterpart of BindPanelEvents. It must follow the reassignment of currentTree so the
        /// handlers land on the new tree.
        /// </summary>
        private void BindDocumentEvents() {
            this.dialogService.SetDirty(false);
            this.SetupCommands();
            if ((this.currentTree != null)) {
                this.currentTree.AddPageAdded(new ItemEventHandler(this.AddTreeNode));
                this.currentTree.AddPageRemoved(new ItemEventHandler(this.InitializeOperations));
                this.currentTree.AddSelectionChanged(new ItemEventHandler(this.SelectEntryInTree));
            }
        }
        
        /// <summary>
        /// Clears three item collections, then refills them from statusBar's groups and
        /// currentTree's sheets. Both fields are dereferenced without a null check, so callers set
        /// them first.
        /// </summary>
        private void RebuildTree() {
            global::Geometry.ValueStore.ClearItems(this.RoutedEventBinder.GetItems(), 112, 79);
            global::Geometry.ValueStore.ClearItems(this.documentModel2.GetNavigationItems(), 523, 564);
            global::Geometry.ValueStore.ClearItems(this.bookmarkPanel.GetTreeItems(), 441, 390);
            foreach (ShapeGroup2 group in this.statusBar.GetGroups()) {
                this.BuildListItem(this.statusBar, group);
            }
            // Each sheet goes through AddTreeNode, the same handler used for PageAdded events,
            // wrapped in an ObjectEventArgs. Then each Shape3D in that sheet goes through
            // AddOperationItem. For example, a sheet holding three shapes gives one AddTreeNode
            // call and three AddOperationItem calls.
            foreach (Toolpath sheet in this.currentTree.GetSheets()) {
                ObjectEventArgs args = new ObjectEventArgs();
                args.Payload = sheet;
                this.AddTreeNode(this.currentTree, args);
                foreach (Shape3D item in sheet) {
                    this.AddOperationItem(this.currentTree, new CacheEntryEventArgs(sheet, item));
                }
            }
            this.statusBar.Refresh();
            this.currentTree.ClearItems();
        }
        
        /// <summary>
        /// Both panels are created on first use. A script setting, true by default, selects
        /// bookmarkPanel, and lastModel remembers which panel is selected.
        /// </summary>
        private void SetupCommands() {
            if ((this.bookmarkPanel == null)) {
                this.bookmarkPanel = new ItemTreePanel();
            }
            if ((this.RoutedEventBinder == null)) {
                this.RoutedEventBinder = new ItemPickerView();
            }
            if (this.activeScript.GetBool(global::Geometry.StringDecoder.DecryptString2(687115348), true)) {
                // HookListEvents runs only on a switch away from RoutedEventBinder. If the setting
                // stays true on the next call, lastModel is already bookmarkPanel and only
                // WireEvents runs.
                if ((this.lastModel == this.RoutedEventBinder)) {
                    this.HookListEvents();
                }
                this.WireEvents();
                this.lastModel = this.bookmarkPanel;
                return;
            }
            // In the same way, WireNodeEvents runs only when the previous choice was
            // bookmarkPanel.
            if ((this.lastModel == this.bookmarkPanel)) {
                this.WireNodeEvents();
            }
            this.SetupPanelEvents();
            this.lastModel = this.RoutedEventBinder;
        }
        
        /// <summary>
        /// The pending flag is cleared on every tick, so Disconnect runs at most once per time the
        /// flag is set.
        /// </summary>
        private void OnRefreshTick(object sender, System.EventArgs e) {
            if (this.isRefreshPending) {
                this.VisualTreeSearch.Disconnect();
            }
            this.isRefreshPending = false;
        }
        
        /// <summary>
        /// Returns true when documentRouter already exists or when building it throws. Returns
        /// false after a successful first build. previewDocument is shown in every case.
        /// </summary>
        private bool TryLoadDrawing() {
            bool result = default(bool);
            object[] args = default(object[]);
            this.ShowDocument(this.previewDocument);
            if ((this.documentRouter == null)) {
                // documentRouter is assigned before the rest of the setup. If a later step throws,
                // the field stays set, so the next call returns true without rebuilding.
                try {
                    this.documentRouter = new FilterPanel();
                    this.documentRouter.SetDataSource(this.documentView2);
                    this.documentRouter.LoadSettingsIntoView();
                    // The router is kept inactive while it is configured and is activated at the
                    // end of the block.
                    this.documentRouter.SetIsActive(false);
                    // Both scale factors come from the script and fall back to 0.9 when unset.
                    global::Geometry.CurveAnnotation.SetLayoutTransform(this.documentRouter.balanceBorder, new System.Windows.Media.ScaleTransform(this.activeScript.GetDouble(global::Geometry.StringDecoder.DecodeString4(1467999102), 0.9), this.activeScript.GetDouble(global::Geometry.StringDecoder.DecodeString5(1434660662), 0.9)), 155, 162);
                    // The row height is the script value times 40, so the default of 0.9 gives a
                    // row 36 units high.
                    global::Geometry.GradientSeries.SetRowHeight(this.documentRouter.contentRow, new System.Windows.GridLength((this.activeScript.GetDouble(global::Geometry.StringDecoder.DecryptString2(687115380), 0.9) * 40)), 643, 733);
                    global::Geometry.MainWindow3.SetContent(this.previewDocument, this.documentRouter, 384, 507);
                    this.WireToolbarEvents();
                    this.documentRouter.RefreshStatusLabels();
                    args = new object[1];
                    args[0] = global::Geometry.StringDecoder.DecryptString(1890623971);
                    global::Geometry.Logger2.Write(args);
                    global::Geometry.DockingGroup.ActivateContent(this.previewDocument, 162, 196);
                    global::Geometry.RenderHost.InvalidateElement(this.documentRouter, 100, 24);
                    this.documentRouter.InitializeHandlers();
                    this.RefreshPanelVisibility();
                    this.documentRouter.SetIsActive(true);
                    // When the dialog service has a start point, the pointer moves there and the
                    // router goes back to inactive.
                    if ((this.dialogService != null)
                                && (this.dialogService.GetStartPoint() != null)) {
                        this.documentView2.Pointer().MoveTo(this.dialogService.GetStartPoint());
                        this.documentRouter.SetIsActive(false);
                    }
                    result = false;
                }
                catch {
                    System.Windows.MessageBox.Show(this.localizer.Translate(global::Geometry.StringDecoder.DecodeString(540081795)), this.captionText, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                    this.Close();
                    return true;
                }
                return result;
            }
            return true;
        }
        
        /// <summary>
        /// Runs only the activation step, with no content assignment, on the content
        /// documentContent2 already holds.
        /// </summary>
        private void OnWindowLoaded2(object sender, System.EventArgs e) {
            global::Geometry.DockingGroup.ActivateContent(this.documentContent2, 121, 31);
        }
    }
}
