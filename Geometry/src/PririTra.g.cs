namespace Geometry {

    public partial class MainWindow4 : System.Windows.Window {

        private void BindActiveDrawing() {
            if (this.activeDocument != null && (object)this.activeDocument == (object)this.drawing) {
                return;
            }
            this.WireCommandHandlers();
            this.activeDocument = this.drawing;
            this.activeNode = this.drawingPages;
            this.cadScriptInterface.Draft = true;
            this.ApplyViewSettings();
            PageSelectionWindow.SetContent(this.documentPane, this.cameraService, 46, 7);
            ListDialogWindow.ActivateContent(this.documentPane, 630, 528);
            this.commandRouter.SyncModel();
            this.drawing.ClearSelection();
            this.drawingPages.DeselectAllElements();
            this.drawing.RefreshView();
            this.commandRouter.Palette = this.drawingPages;
            this.RebuildLayerTree();
            ScriptItemsWindow.SetVisibility(this.pasteMenuItem, global::System.Windows.Visibility.Visible, 304, 295);
            ScriptItemsWindow.SetVisibility(this.filletItem, global::System.Windows.Visibility.Collapsed, 251, 236);
            ScriptItemsWindow.SetVisibility(this.breakpointsMenuItem, global::System.Windows.Visibility.Collapsed, 371, 356);
            ScriptItemsWindow.SetVisibility(this.settingsItem, global::System.Windows.Visibility.Visible, 1021, 1002);
            ScriptItemsWindow.SetVisibility(this.alignRightMenuItem, global::System.Windows.Visibility.Visible, 365, 378);
            ScriptItemsWindow.SetVisibility(this.alignTopMenuItem, global::System.Windows.Visibility.Visible, 565, 546);
            ScriptItemsWindow.SetVisibility(this.saveAsMenuItem, global::System.Windows.Visibility.Visible, 180, 163);
            ScriptItemsWindow.SetVisibility(this.saveAsMenuItem2, global::System.Windows.Visibility.Visible, 184, 175);
            ScriptItemsWindow.SetVisibility(this.openMenuItem, global::System.Windows.Visibility.Visible, 25, 14);
            ScriptItemsWindow.SetVisibility(this.menuSeparator, global::System.Windows.Visibility.Visible, 517, 530);
            ScriptItemsWindow.SetVisibility(this.newFileMenuItem, global::System.Windows.Visibility.Visible, 708, 723);
            if (this.model != null) {
                this.cadScriptInterface.Cad3D = this.model;
                this.model.GetGroups().RemoveItemRemovedHandler(new ChangeCallback(this.SubscribeNodeHandlers));
                this.model.GetGroups().RemoveItemAddedHandler(new ChangeCallback(this.UnsubscribeNodeHandlers));
                foreach (ElementGroup group in this.model.GetGroups()) {
                    this.SubscribeNodeHandlers(this.model, group);
                }
            }
            this.drawing.GetGroups().AddItemRemovedHandler(new ChangeCallback(this.SubscribeNodeHandlers));
            this.drawing.GetGroups().AddItemAddedHandler(new ChangeCallback(this.UnsubscribeNodeHandlers));
            foreach (ElementGroup group in this.drawing.GetGroups()) {
                this.UnsubscribeNodeHandlers(this.drawing, group);
            }
        }

        private void SwitchActiveDrawing() {
            if (this.activeDocument != null && (object)this.activeDocument == (object)this.model) {
                return;
            }
            this.BuildConsoleOutput();
            this.WireCommandHandlers();
            this.activeDocument = this.model;
            this.activeNode = this.modelPages;
            this.ApplyViewSettings();
            if (this.pageIndex == 16) {
                PageSelectionWindow.SetContent(this.documentPane, this.modelViewer, 258, 299);
            }
            ListDialogWindow.ActivateContent(this.documentPane, 918, 1008);
            this.modelViewport.SyncModel();
            this.model.ClearSelection();
            this.modelPages.DeselectAllElements();
            this.model.RefreshView();
            this.modelViewport.Palette = this.modelPages;
            this.RebuildLayerTree();
            ScriptItemsWindow.SetVisibility(this.pasteMenuItem, global::System.Windows.Visibility.Collapsed, 28, 11);
            ScriptItemsWindow.SetVisibility(this.filletItem, global::System.Windows.Visibility.Visible, 170, 189);
            ScriptItemsWindow.SetVisibility(this.breakpointsMenuItem, global::System.Windows.Visibility.Visible, 696, 687);
            ScriptItemsWindow.SetVisibility(this.settingsItem, global::System.Windows.Visibility.Collapsed, 974, 985);
            ScriptItemsWindow.SetVisibility(this.alignRightMenuItem, global::System.Windows.Visibility.Collapsed, 820, 803);
            ScriptItemsWindow.SetVisibility(this.alignTopMenuItem, global::System.Windows.Visibility.Collapsed, 281, 270);
            ScriptItemsWindow.SetVisibility(this.saveAsMenuItem, global::System.Windows.Visibility.Collapsed, 388, 403);
            ScriptItemsWindow.SetVisibility(this.saveAsMenuItem2, global::System.Windows.Visibility.Collapsed, 461, 474);
            ScriptItemsWindow.SetVisibility(this.openMenuItem, global::System.Windows.Visibility.Collapsed, 137, 158);
            ScriptItemsWindow.SetVisibility(this.menuSeparator, global::System.Windows.Visibility.Collapsed, 363, 380);
            ScriptItemsWindow.SetVisibility(this.newFileMenuItem, global::System.Windows.Visibility.Collapsed, 638, 617);
            this.drawing.GetGroups().RemoveItemRemovedHandler(new ChangeCallback(this.SubscribeNodeHandlers));
            this.drawing.GetGroups().RemoveItemAddedHandler(new ChangeCallback(this.UnsubscribeNodeHandlers));
            foreach (ElementGroup group in this.drawing.GetGroups()) {
                this.SubscribeNodeHandlers(this.drawing, group);
            }
            if (this.model == null) {
                return;
            }
            this.cadScriptInterface.Cad3D = this.model;
            this.cadScriptInterface.Draft = false;
            this.model.GetGroups().AddItemRemovedHandler(new ChangeCallback(this.SubscribeNodeHandlers));
            this.model.GetGroups().AddItemAddedHandler(new ChangeCallback(this.UnsubscribeNodeHandlers));
            foreach (ElementGroup group in this.model.GetGroups()) {
                this.UnsubscribeNodeHandlers(this.model, group);
            }
            if (this.modelPages != null) {
                this.modelPages.AddModified(new global::System.EventHandler(this.EmphasizeCurrentNode));
            }
        }

        private void WireCommandHandlers() {
            this.WireTreeHandlers();
            this.WireViewEvents();
            if (this.activeNode != null) {
                this.activeNode.RemovePageRemoved(new PageArgsHandler(this.BuildTreeItem));
                this.activeNode.RemovePageChanged(new PageArgsHandler(FocusSelectedItem));
                this.activeNode.RemovePageAdded(new PageArgsHandler(this.OnRemoveTreeItemClicked));
            }
        }

        private void ApplyViewSettings() {
            this.changeTracker.ResetDocument(false);
            this.InitializeServices();
            if (this.activeNode != null) {
                this.activeNode.AddPageRemoved(new PageArgsHandler(this.BuildTreeItem));
                this.activeNode.AddPageChanged(new PageArgsHandler(FocusSelectedItem));
                this.activeNode.AddPageAdded(new PageArgsHandler(this.OnRemoveTreeItemClicked));
            }
        }

        private void RebuildLayerTree() {
            ItemSection.ClearItems(this.clipboard.ListItems, 949, 932);
            ItemSection.ClearItems(this.errorPanel.TreeItems, 532, 517);
            ItemSection.ClearItems(this.treeHost.Items, 924, 909);
            foreach (ElementGroup group in this.activeDocument.GetGroups()) {
                this.BuildListItem(this.activeDocument, group);
                // The tree panel, when it is the one wired, gets its rows as its own ItemAdded and
                // Added handlers build them; the group's tree handlers are dropped first, as
                // WireTreeHandlers does, so none is hooked twice.
                if (this.dataContext == (object)this.treeHost) {
                    group.RemoveAddedHandler(new ChangeHandler(this.CreateTreeItem));
                    group.RemoveModifiedHandler(new ChangeHandler(this.RemoveNode));
                    this.AddNodeItem(this.activeDocument, group);
                    foreach (Shape2 shape in group) {
                        this.CreateTreeItem(this.activeDocument, new EntityEventArgs(group, shape, false));
                    }
                }
            }
            foreach (DrillOperationList page in this.activeNode.GetPages()) {
                StateChangedEventArgs args = new StateChangedEventArgs();
                args.Tag = page;
                this.BuildTreeItem(this.activeNode, args);
                foreach (SketchElement operation in page) {
                    this.OnOperationChanged(this.activeNode, new ElementEventArgs2(page, operation));
                }
            }
            this.activeDocument.ClearSelection();
            this.activeNode.DeselectAllElements();
        }

        private void InitializeServices() {
            if (this.treeHost == null) {
                this.treeHost = new NavigatorPanel();
            }
            if (this.clipboard == null) {
                this.clipboard = new ItemListControl();
            }
            if (this.appController.GetBool(StringDecoder.DecodeString4(877434262), true)) {
                if (this.dataContext == (object)this.clipboard) {
                    this.WireViewEvents();
                }
                this.WireMenuHandlers();
                this.dataContext = this.treeHost;
                return;
            }
            if (this.dataContext == (object)this.treeHost) {
                this.WireTreeHandlers();
            }
            this.WireDocumentEvents();
            this.dataContext = this.clipboard;
        }

        private void OnIdleTick(object sender, global::System.EventArgs e) {
            if (this.isBusy2) {
                this.idleTimer.Disconnect();
            }
            this.isBusy2 = false;
        }

        private bool TryInitializeScripting() {
            bool result = true;
            this.ShowDocument(this.documentContent);
            if (this.documentPanel == null) {
                try {
                    this.documentPanel = new SettingsPanel();
                    this.documentPanel.SetViewModel(this.canvas);
                    this.documentPanel.LoadFormValues();
                    this.documentPanel.SetPlaying(false);
                    RectangleAnnotation.SetLayoutTransform(this.documentPanel.clipBorder, new global::System.Windows.Media.ScaleTransform(this.appController.GetDouble(StringDecoder.DecodeString(1266591653), 0.9), this.appController.GetDouble(StringDecoder.DecodeString2(673209834), 0.9)), 386, 438);
                    GridHelper.SetHeight(this.documentPanel.headerRow, new System.Windows.GridLength(this.appController.GetDouble(StringDecoder.DecodeString4(877434293), 0.9) * 40), 5, 58);
                    PageSelectionWindow.SetContent(this.documentContent, this.documentPanel, 524, 549);
                    this.SubscribeEvents();
                    this.documentPanel.InitializeLabels();
                    object[] args = new object[1];
                    args[0] = StringDecoder.DecodeString3(1419167491);
                    Logger.Write(args);
                    ListDialogWindow.ActivateContent(this.documentContent, 515, 613);
                    SectionParser.RefreshVisual(this.documentPanel, 539, 599);
                    this.documentPanel.InitializeHandlers();
                    this.UpdateViewMenuState();
                    this.documentPanel.SetPlaying(true);
                    if (this.changeTracker != null && this.changeTracker.GetActiveItem() != null) {
                        this.canvas.Tracker.Attach(this.changeTracker.GetActiveItem());
                        this.documentPanel.SetPlaying(false);
                    }
                    result = false;
                }
                catch {
                    global::System.Windows.MessageBox.Show(this.documentManager.GetText(StringDecoder.DecodeString5(1122166328)), this.applicationTitle, global::System.Windows.MessageBoxButton.OK, global::System.Windows.MessageBoxImage.Error);
                    this.Close();
                }
            }
            return result;
        }

        private void OnDocumentActivated(object sender, global::System.EventArgs e) {
            ListDialogWindow.ActivateContent(this.documentPane, 545, 583);
        }
    }
}
