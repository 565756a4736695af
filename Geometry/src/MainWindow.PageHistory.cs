/*
 * Records changes to shape groups as numbered entries in breakpointManager and applies such
 * entries back to the model. Handlers on a group's item events each log one entry inside a
 * BeginGroup/EndGroup pair and then refresh the menu. fontMap holds a clone of an item taken
 * before it changes, so the later change event can log that earlier state. The two Read methods
 * take one entry and apply it, collecting touched items in closedTabs and openDocuments. The click
 * handlers open the list editor, export the root group to a PDF and open it in an external
 * process, or print it through a Windows Forms print dialog.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Geometry {
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        /// <summary>
        /// Applies one recorded entry by switching on entry.GetIndex(). Depending on the case, the
        /// flags hold an item id or a z-order, and the payload and value hold the group, an item, a
        /// snapshot or a matrix. Any exception inside the switch is swallowed, and Diagnostics2.Ⴄ()
        /// runs after every entry, whether or not it failed.
        /// </summary>
        private void ReadPageItems(RenderStateEntry entry) {
            DrawingItem item = null;
            ShapeGroup2 group = null;
            try {
                int index = entry.GetIndex();
                switch (index) {
                    // Case 0 looks the item up by id in the payload group and clears its Layer;
                    // the lookup result is added to closedTabs whether or not an item was found.
                    case 0: group = (ShapeGroup2)entry.GetPayload();
                            item = group.FindItemById(entry.GetFlags(), true);
                            if (item != null) {
                                item.Layer = null;
                            }
                            this.closedTabs.Add(item);
                            break;
                    // Case 1 passes the value group's ႤႠႤ() result to the status bar;
                    // ReadPageItemsDetailed does this under case 3 instead.
                    case 1: this.statusBar.ႳႷ(((ShapeGroup2)entry.GetValue()).ႤႠႤ());
                            break;
                    // Case 2 takes the item from the value and the target group from the payload,
                    // and sets the z-order stored in the flags before attaching.
                    case 2: item = (DrawingItem)entry.GetValue();
                            group = (ShapeGroup2)entry.GetPayload();
                            item.ZOrder = entry.GetFlags();
                            // Refresh suppression is forced off only around Attach, and the
                            // earlier setting is put back right after, so a model that was
                            // suppressing refresh is still suppressing it once the entry is
                            // applied.
                            bool suppress = this.documentModel.GetSuppressRefresh();
                            this.documentModel.SetSuppressRefresh(false);
                            item.Attach(group);
                            this.documentModel.SetSuppressRefresh(suppress);
                            // Image, Texture and Model items are also collected in openDocuments;
                            // an item has a single Transform value, so at most one of these three
                            // checks adds it.
                            if (item.Transform == ElementKind.Image) {
                                this.openDocuments.Add(item);
                            }
                            if (item.Transform == ElementKind.Texture) {
                                this.openDocuments.Add(item);
                            }
                            if (item.Transform == ElementKind.Model) {
                                this.openDocuments.Add(item);
                            }
                            this.closedTabs.Add(item);
                            break;
                    // Case 3 hands the group to the status bar and then refreshes the bookmark
                    // panel's item tree.
                    case 3: this.statusBar.ႣႼ((ShapeGroup2)entry.GetValue());
                            this.bookmarkPanel.itemTree.ႤႠႰ();
                            break;
                    // Case 4 restores a snapshot. The current state is cloned into fontMap first,
                    // CopyFrom applies the entry's copy, and UpdatePageMapping then logs the
                    // pre-copy clone as a new kind 4 entry. For example, if the item is in state A
                    // and the entry holds B, the item ends in state B and the log gains an entry
                    // holding A.
                    case 4: group = (ShapeGroup2)entry.GetPayload();
                            item = group.FindItemById(entry.GetFlags(), true);
                            if (item != null) {
                                DrawingItem source = (DrawingItem)entry.GetValue();
                                RegisterPageItem(item);
                                item.CopyFrom(source);
                                UpdatePageMapping(item, item.Layer);
                                // Composite items also take the source's NeedsRedraw contents;
                                // Clear followed by AddRange keeps the item's own list instance,
                                // and Reset2 then runs on the updated item.
                                if (item.Transform == ElementKind.Composite) {
                                    ((CompositeShape)item).NeedsRedraw.Clear();
                                    ((CompositeShape)item).NeedsRedraw.AddRange(((CompositeShape)source).NeedsRedraw);
                                    item.Reset2();
                                }
                                this.closedTabs.Add(item);
                            }
                            break;
                    // Case 5 reads a Matrix3D from the value; EnableHelper.Ⴃ receives it by ref,
                    // so ApplyTransform gets the matrix as that call leaves it.
                    case 5: group = (ShapeGroup2)entry.GetPayload();
                            item = group.FindItemById(entry.GetFlags(), true);
                            if (item != null) {
                                System.Windows.Media.Media3D.Matrix3D transform = (System.Windows.Media.Media3D.Matrix3D)entry.GetValue();
                                EnableHelper.Ⴃ(ref transform, 474, 439);
                                item.ApplyTransform(transform);
                            }
                            break;
                    // The default branch acts only on index 555555556, whose payload must be an
                    // int. A level above 10 adds a ႥႨ() call before ႣႭ(); otherwise only ႣႭ()
                    // runs.
                    default: if (index == 555555556) {
                                int level = (int)entry.GetPayload();
                                if (level > 10) {
                                    this.statusBar.ႥႨ();
                                }
                                this.statusBar.ႣႭ();
                            }
                            break;
                }
            } catch {
            }
            Diagnostics2.Ⴄ();
        }

        /// <summary>
        /// Applies an entry like ReadPageItems, with these differences: cases 1 and 3 swap their
        /// handling, and case 2 calls Finish before Attach and Reset2 while suppression is still
        /// off. Case 4 does not copy NeedsRedraw for composite items, and case 5 passes different
        /// numbers to EnableHelper.Ⴃ.
        /// </summary>
        private void ReadPageItemsDetailed(RenderStateEntry entry) {
            DrawingItem item = null;
            ShapeGroup2 group = null;
            try {
                int index = entry.GetIndex();
                switch (index) {
                    case 0: group = (ShapeGroup2)entry.GetPayload();
                            item = group.FindItemById(entry.GetFlags(), true);
                            if (item != null) {
                                item.Layer = null;
                            }
                            this.closedTabs.Add(item);
                            break;
                    case 1: this.statusBar.ႣႼ((ShapeGroup2)entry.GetValue());
                            this.bookmarkPanel.itemTree.ႤႠႰ();
                            break;
                    case 2: item = (DrawingItem)entry.GetValue();
                            group = (ShapeGroup2)entry.GetPayload();
                            item.ZOrder = entry.GetFlags();
                            item.Finish();
                            bool suppress = this.documentModel.GetSuppressRefresh();
                            this.documentModel.SetSuppressRefresh(false);
                            item.Attach(group);
                            item.Reset2();
                            this.documentModel.SetSuppressRefresh(suppress);
                            if (item.Transform == ElementKind.Image) {
                                this.openDocuments.Add(item);
                            }
                            if (item.Transform == ElementKind.Texture) {
                                this.openDocuments.Add(item);
                            }
                            if (item.Transform == ElementKind.Model) {
                                this.openDocuments.Add(item);
                            }
                            this.closedTabs.Add(item);
                            break;
                    case 3: this.statusBar.ႳႷ(((ShapeGroup2)entry.GetValue()).ႤႠႤ());
                            break;
                    case 4: group = (ShapeGroup2)entry.GetPayload();
                            item = group.FindItemById(entry.GetFlags(), true);
                            if (item != null) {
                                DrawingItem source = (DrawingItem)entry.GetValue();
                                RegisterPageItem(item);
                                item.CopyFrom(source);
                                UpdatePageMapping(item, item.Layer);
                                this.closedTabs.Add(item);
                            }
                            break;
                    case 5: group = (ShapeGroup2)entry.GetPayload();
                            item = group.FindItemById(entry.GetFlags(), true);
                            if (item != null) {
                                System.Windows.Media.Media3D.Matrix3D transform = (System.Windows.Media.Media3D.Matrix3D)entry.GetValue();
                                EnableHelper.Ⴃ(ref transform, 305, 348);
                                item.ApplyTransform(transform);
                            }
                            break;
                    default: if (index == 555555556) {
                                int level = (int)entry.GetPayload();
                                if (level > 10) {
                                    this.statusBar.ႥႨ();
                                }
                                this.statusBar.ႣႭ();
                            }
                            break;
                }
            } catch {
            }
            Diagnostics2.Ⴄ();
        }

        /// <summary>
        /// Removes the five item-change handlers from the group, so its later changes are not
        /// logged, then records a single kind 3 entry holding the group.
        /// </summary>
        private void BindDocumentEvents(object sender, ShapeGroup2 group) {
            group.RemoveItemAddingHandler(new ChangeHandler(OnDocumentLoading));
            group.RemoveItemRemovingHandler(new ChangeHandler(OnDocumentUpdated));
            group.RemoveItemSortedHandler(new ChangeHandler(OnItemsRemoved));
            group.RemoveItemReplacedHandler(new ChangeHandler(OnItemChanged));
            group.RemoveItemMovingHandler(new ChangeHandler(OnItemRegistered));
            this.breakpointManager.BeginGroup();
            this.breakpointManager.PrepareEntry(3, group);
            this.breakpointManager.CommitEntry(null);
            this.breakpointManager.EndGroup();
            UpdateMenuState();
        }

        /// <summary>
        /// Adds the same five handlers that BindDocumentEvents removes, then records a kind 1 entry
        /// holding the group.
        /// </summary>
        private void UnbindDocumentEvents(object sender, ShapeGroup2 group) {
            group.AddItemAddingHandler(new ChangeHandler(OnDocumentLoading));
            group.AddItemRemovingHandler(new ChangeHandler(OnDocumentUpdated));
            group.AddItemSortedHandler(new ChangeHandler(OnItemsRemoved));
            group.AddItemReplacedHandler(new ChangeHandler(OnItemChanged));
            group.AddItemMovingHandler(new ChangeHandler(OnItemRegistered));
            this.breakpointManager.BeginGroup();
            this.breakpointManager.PrepareEntry(1, group);
            this.breakpointManager.CommitEntry(null);
            this.breakpointManager.EndGroup();
            UpdateMenuState();
        }

        /// <summary>
        /// Runs on the group's item-moving event and takes the before-change snapshot that
        /// OnItemChanged later records.
        /// </summary>
        private void OnItemRegistered(object sender, ArcEventArgs e) {
            RegisterPageItem(e.GetElement());
        }

        /// <summary>
        /// Stores a clone keyed by the item itself, but only if none is held yet, so repeated calls
        /// keep the earliest state until UpdatePageMapping uses it; a null item is ignored.
        /// </summary>
        private void RegisterPageItem(DrawingItem item) {
            if (item != null) {
                if (!this.fontMap.ContainsKey(item)) {
                    this.fontMap[item] = (DrawingItem)item.Clone2();
                }
            }
        }

        /// <summary>
        /// Runs on the item-replaced event; nothing is logged unless a snapshot of the same item is
        /// already held.
        /// </summary>
        private void OnItemChanged(object sender, ArcEventArgs e) {
            UpdatePageMapping(e.GetElement(), e.GetContext());
        }

        /// <summary>
        /// Logs the stored clone as a kind 4 entry with the group and the item's current z-order,
        /// then drops the clone so the next change starts a fresh snapshot. An item without a clone
        /// produces no entry and no menu update.
        /// </summary>
        private void UpdatePageMapping(DrawingItem item, ShapeGroup2 group) {
            if (this.fontMap.ContainsKey(item)) {
                this.breakpointManager.BeginGroup();
                this.breakpointManager.PrepareEntry(4, this.fontMap[item], group, item.ZOrder);
                this.breakpointManager.CommitEntry(null);
                this.breakpointManager.EndGroup();
                UpdateMenuState();
                this.fontMap.Remove(item);
            }
        }

        /// <summary>
        /// Runs on the item-removing event and logs a kind 2 entry with the element, its group and
        /// its z-order, which is the data the readers' case 2 uses to attach an item again.
        /// </summary>
        private void OnDocumentUpdated(object sender, ArcEventArgs e) {
            this.breakpointManager.BeginGroup();
            this.breakpointManager.PrepareEntry(2, e.GetElement(), e.GetContext(), e.GetElement().ZOrder);
            this.breakpointManager.CommitEntry(null);
            this.breakpointManager.EndGroup();
            UpdateMenuState();
        }

        /// <summary>
        /// Runs on the item-adding event. While isCancelled is set, additions are not logged at
        /// all; otherwise the handler logs a kind 0 entry with the element, its group and its
        /// z-order.
        /// </summary>
        private void OnDocumentLoading(object sender, ArcEventArgs e) {
            if (this.isCancelled) {
                return;
            }
            this.breakpointManager.BeginGroup();
            this.breakpointManager.PrepareEntry(0, e.GetElement(), e.GetContext(), e.GetElement().ZOrder);
            this.breakpointManager.CommitEntry(null);
            this.breakpointManager.EndGroup();
            UpdateMenuState();
        }

        /// <summary>
        /// Runs on the item-sorted event and logs one kind 2 entry per element, from last to first,
        /// inside one BeginGroup/EndGroup pair; for elements [a, b, c] the order is c, b, a. The
        /// sender must be the ShapeGroup2 raising the event, and an empty list still opens and
        /// closes an empty group.
        /// </summary>
        private void OnItemsRemoved(object sender, ArcEventArgs e) {
            this.breakpointManager.BeginGroup();
            int index = e.GetElements().Count - 1;
            while (index >= 0) {
                DrawingItem element = e.GetElements()[index];
                this.breakpointManager.PrepareEntry(2, element, (ShapeGroup2)sender, element.ZOrder);
                this.breakpointManager.CommitEntry(null);
                index--;
            }
            this.breakpointManager.EndGroup();
            UpdateMenuState();
        }

        /// <summary>
        /// Clears every recorded entry and refreshes the menu state to match.
        /// </summary>
        private void ResetView() {
            this.breakpointManager.Clear();
            UpdateMenuState();
        }

        /// <summary>
        /// Opens the list editor on the root group only when dialogService.ႨႭႥ() returns true;
        /// ShowDialog blocks until the editor closes.
        /// </summary>
        private void OnOptionsClicked(object sender, System.Windows.RoutedEventArgs e) {
            ListEditorWindow editor;
            if (this.dialogService.ႨႭႥ()) {
                editor = new ListEditorWindow(this.documentModel.GetRootGroup());
                editor.Title = ImageAsset.ObjectToString(SampleEntries.GetHeader(this.cutMenuItem, 838, 867), 474, 447);
                editor.ShowDialog();
            }
        }

        /// <summary>
        /// Exports the root group to a PDF and opens it in an external process, returning only
        /// after that process has exited.
        /// </summary>
        private void OnOpenInViewerClicked(object sender, System.Windows.RoutedEventArgs e) {
            string path;
            System.Diagnostics.Process process = null;
            if (this.dialogService.ႨႭႥ()) {
                // An empty root group shows a message and opens the options editor instead of
                // exporting.
                if (this.documentModel.GetRootGroup().Count > 0) {
                    this.statusBar.ႥႨ();
                    path = AppInfo.Ⴀ();
                    FileHelper.Ⴈ(path);
                    // A fresh Guid for each export gives each run a distinct file name.
                    System.Guid id = ChartSeries3D.NewIdentifier(640, 647);
                    path = PathBuilder.ႣႭ(path, StringDecoder.DecodeString(540082168), TextFormatter.Ⴓ(id.ToString(), 381, 299), StringDecoder.DecodeString3(1540053143), 714, 660);
                    if (this.pagePreview == null) {
                        this.pagePreview = new PdfSharp.Forms.PagePreview();
                    }
                    // SavePdf sits outside the try, so its exceptions do not reach the message box
                    // below.
                    SavePdf(path);
                    this.statusBar.ႥႤ();
                    try {
                        // The viewer starts only when FileChecker.ႤႷ accepts the path. The loop
                        // then polls HasProcessExited, calling ThreadHelper.Ⴅ(2000) between
                        // checks, so this handler does not return while the viewer stays open.
                        if (FileChecker.ႤႷ(path, 458, 488)) {
                            process = ItemComparer.StartProcess(path, 938, 896);
                            while (!Profile.HasProcessExited(process, 805, 774)) {
                                ThreadHelper.Ⴅ(2000);
                            }
                        }
                    } catch {
                        // If starting or waiting on the process fails, an error message is shown
                        // and execution continues to Focus.
                        DialogService.Ⴓ(this.localizer.Ⴄ(StringDecoder.DecodeString6(224053889)), this.captionText, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand, 993, 955);
                    }
                    this.Focus();
                } else {
                    System.Windows.MessageBox.Show(this.localizer.Ⴄ(StringDecoder.Decrypt(957506480)), this.captionText, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                    OnOptionsClicked(null, null);
                }
            }
        }

        /// <summary>
        /// Prints the root group through a print dialog seeded with the last accepted printer
        /// settings. Cancelling the dialog does nothing, and any exception in the dialog or print
        /// path shows one error message.
        /// </summary>
        private void OnPrintClicked(object sender, System.Windows.RoutedEventArgs e) {
            System.Windows.Forms.PrintDialog dialog;
            System.Drawing.Printing.PrintDocument document;
            if (this.dialogService.ႨႭႥ()) {
                if (this.documentModel.GetRootGroup().Count > 0) {
                    try {
                        dialog = new System.Windows.Forms.PrintDialog();
                        RectDialog.ApplyPrinterSettings(dialog, this.printerSettings, 391, 407);
                        if (CylinderSurface.ShowDialogResult(dialog, 829, 771) == System.Windows.Forms.DialogResult.OK) {
                            this.statusBar.ႥႨ();
                            // The accepted settings are kept for the next print job.
                            this.printerSettings = ExtrudedSolid.GetPrinterSettings(dialog, 987, 942);
                            // currentPageIndex is reset to the root group's item count for each
                            // job, for example 7 for seven items, before OnPrintPage is attached.
                            this.currentPageIndex = this.documentModel.GetRootGroup().Count;
                            document = new System.Drawing.Printing.PrintDocument();
                            TextureAsset.SetPrinterSettings(document, this.printerSettings, 846, 840);
                            ThemedControl.AttachPrintPage(document, new System.Drawing.Printing.PrintPageEventHandler(OnPrintPage), 213, 146);
                            ValueEditorBase.SetDocumentName(document, Converter.Ⴅ(this.dialogService.ႨႰႤ()), 104, 48);
                            SurfaceModel.PrintModel(document, 843, 769);
                            this.statusBar.ႥႤ();
                        }
                    } catch {
                        System.Windows.MessageBox.Show(this.localizer.Ⴄ(StringDecoder.Decrypt(957506483)), this.captionText, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                    }
                } else {
                    // With an empty root group, a message is shown and the options editor opens,
                    // as in the PDF export.
                    System.Windows.MessageBox.Show(this.localizer.Ⴄ(StringDecoder.ResolveString(1017064938)), this.captionText, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                    OnOptionsClicked(null, null);
                }
            }
        }
    }
}
