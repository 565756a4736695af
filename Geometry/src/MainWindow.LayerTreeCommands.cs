/*
 * Handlers for the layer tree in the main window, each reading the selected tree items' tags to
 * tell drawing items from groups and then acting on the status bar's group list. Deleting removes
 * the selected items and groups after the user confirms. Creating and duplicating pick the first
 * free numbered group name. Renaming swaps a header's label for a text box, and the key handler
 * and the hide handler both rely on the tree item stored by ShowInlineEditor. Highlighting bolds
 * the tree item whose tag is the active group.
 */
namespace Geometry {
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media;
    
    public partial class MainWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        
        private void ConfirmAndLoadTree(object sender, System.EventArgs e) {
            // Nothing is removed unless the message box returns OK; Cancel or closing the box ends
            // the handler here.
            if (global::Geometry.DialogService.ShowMessage(this.localizer.GetString(global::Geometry.StringDecoder.DecryptString2(687115717)), this.captionText, System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Question, ((int)(985)), ((int)(899))) != System.Windows.MessageBoxResult.OK) {
                return;
            }
            // The selection is copied into a new list, so the loops below do not depend on the
            // tree's live selection.
            System.Collections.Generic.List<System.Windows.Controls.TreeViewItem> selectedItems = new System.Collections.Generic.List<System.Windows.Controls.TreeViewItem>(this.bookmarkPanel.Tree.GetSelectedItems());
            System.Collections.Generic.List<global::Geometry.DrawingItem> drawingItems = new System.Collections.Generic.List<global::Geometry.DrawingItem>();
            System.Collections.Generic.List<global::Geometry.ShapeGroup2> groups = new System.Collections.Generic.List<global::Geometry.ShapeGroup2>();
            foreach (System.Windows.Controls.TreeViewItem treeItem in selectedItems) {
                // A tree item with a null tag fails both type checks and is skipped, but a
                // non-null tag that is not an IPathElement makes this cast throw.
                global::Geometry.IPathElement element = ((global::Geometry.IPathElement)(global::Geometry.ReferenceHelper.GetTag(treeItem, ((int)(140)), ((int)(204)))));
                if ((element is global::Geometry.ShapeGroup2)) {
                    groups.Add((element as global::Geometry.ShapeGroup2));
                }
                if ((element is global::Geometry.DrawingItem)) {
                    drawingItems.Add((element as global::Geometry.DrawingItem));
                    continue;
                }
            }
            // Everything up to EndUpdate runs inside one BeginUpdate/EndUpdate bracket on the
            // breakpoint manager.
            this.breakpointManager.BeginUpdate();
            foreach (global::Geometry.ShapeGroup2 group in groups) {
                // Each selected group's own items are merged into the removal list. The Contains
                // check stops an item from being listed twice when it was selected on its own and
                // also sits in a selected group.
                foreach (global::Geometry.DrawingItem item in group) {
                    if ((drawingItems.Contains(item) == false)) {
                        drawingItems.Add(item);
                    }
                }
            }
            // Items are removed first and their groups afterwards, each group by its title.
            this.statusBar.RemoveItems(drawingItems);
            foreach (global::Geometry.ShapeGroup2 group in groups) {
                this.statusBar.RemoveGroup(group.GetTitle());
            }
            this.breakpointManager.EndUpdate();
            // Passing null clears the selected node, since the removed items no longer exist.
            this.SelectNode(null);
        }
        
        private void PromptNewItem(object sender, System.EventArgs e) {
            global::Geometry.InputDialog dialog = new global::Geometry.InputDialog();
            // The dialog's minimum height, minimum width and maximum height are each derived from
            // its current height or width before it is shown.
            global::Geometry.BoundsComparer.SetMinHeight(dialog, global::Geometry.BinaryHelper.GetHeight(dialog, ((int)(599)), ((int)(631))), ((int)(793)), ((int)(780)));
            global::Geometry.LineRenderer.SetMinWidth(dialog, global::Geometry.BindingHelper.GetWidth(dialog, ((int)(255)), ((int)(196))), ((int)(457)), ((int)(443)));
            global::Geometry.CurveTracer.SetMaxHeight(dialog, global::Geometry.BinaryHelper.GetHeight(dialog, ((int)(857)), ((int)(889))), ((int)(758)), ((int)(745)));
            dialog.SetCaption(global::Geometry.SyntaxColorizer.ConcatStrings(this.localizer.GetString(global::Geometry.StringDecoder.DecodeString5(1434660685)), global::Geometry.StringDecoder.DecodeString5(1434660427), ((int)(523)), ((int)(531))));
            // The name is built from a counter starting at 1 and raised until the status bar has
            // no group with that name. For example, if the names for 1 and 2 are taken, the loop
            // stops at 3.
            int number = 1;
            string name = global::Geometry.SplineShape.SelectString(global::Geometry.Localizer.Creator.GetString(global::Geometry.StringDecoder.DecodeString(540081871)), global::Geometry.StringDecoder.DecodeString(540082069), number.ToString(), ((int)(911)), ((int)(1012)));
            while (this.statusBar.GetGroups().Contains(name)) {
                name = global::Geometry.SplineShape.SelectString(global::Geometry.Localizer.Creator.GetString(global::Geometry.StringDecoder.ResolveString(1017064594)), global::Geometry.StringDecoder.ResolveString(1017064589), (++number).ToString(), ((int)(247)), ((int)(140)));
            }
            dialog.SetValue(name);
            dialog.FocusAndSelectText();
            // ShowDialog returns a nullable bool, so comparing with true treats both false and
            // null as cancelled.
            if ((dialog.ShowDialog() == true) 
                        && (dialog.GetValue() != null)) {
                // The new group is created only when the entered value differs from this fixed
                // string.
                if ((dialog.GetValue() != global::Geometry.StringDecoder.DecryptString2(687115555))) {
                    this.statusBar.DeselectAll();
                    // The new group is made active before GetActiveGroup is read, so
                    // RemoveMatchingItems receives the group just created.
                    this.statusBar.SetActiveGroup(this.statusBar.CreateGroup(dialog.GetValue()));
                    this.RemoveMatchingItems(this.statusBar.GetActiveGroup());
                }
            }
        }
        
        /// <summary>
        /// Duplicates every selected group and every selected drawing item.
        /// </summary>
        private void CollectSelectedNodes(object sender, System.EventArgs e) {
            System.Collections.Generic.List<System.Windows.Controls.TreeViewItem> selectedItems = new System.Collections.Generic.List<System.Windows.Controls.TreeViewItem>(this.bookmarkPanel.Tree.GetSelectedItems());
            System.Collections.Generic.List<global::Geometry.DrawingItem> drawingItems = new System.Collections.Generic.List<global::Geometry.DrawingItem>();
            System.Collections.Generic.List<global::Geometry.ShapeGroup2> groups = new System.Collections.Generic.List<global::Geometry.ShapeGroup2>();
            foreach (System.Windows.Controls.TreeViewItem treeItem in selectedItems) {
                // documents
                if ((global::Geometry.ReferenceHelper.GetTag(treeItem, ((int)(364)), ((int)(300))) is global::Geometry.DrawingItem)) {
                    drawingItems.Add((global::Geometry.ReferenceHelper.GetTag(treeItem, ((int)(938)), ((int)(1002))) as global::Geometry.DrawingItem));
                }
                // folders
                if ((global::Geometry.ReferenceHelper.GetTag(treeItem, ((int)(573)), ((int)(637))) is global::Geometry.ShapeGroup2)) {
                    groups.Add((global::Geometry.ReferenceHelper.GetTag(treeItem, ((int)(140)), ((int)(204))) as global::Geometry.ShapeGroup2));
                }
            }
            // Each selected group gets a copy named with the first free counter value, found by
            // the same search as a new group.
            foreach (global::Geometry.ShapeGroup2 group in groups) {
                int number = 1;
                string name = global::Geometry.SplineShape.SelectString(global::Geometry.Localizer.Creator.GetString(global::Geometry.StringDecoder.DecodeString2(1906432682)), global::Geometry.StringDecoder.DecodeString2(1906432659), number.ToString(), ((int)(958)), ((int)(965)));
                while (this.statusBar.GetGroups().Contains(name)) {
                    name = global::Geometry.SplineShape.SelectString(global::Geometry.Localizer.Creator.GetString(global::Geometry.StringDecoder.DecodeString4(1467998987)), global::Geometry.StringDecoder.DecodeString4(1467998816), (++number).ToString(), ((int)(613)), ((int)(542)));
                }
                global::Geometry.ShapeGroup2 copyGroup = ((global::Geometry.ShapeGroup2)(group.CloneWithTitle(name)));
                // The count is read before the copy is added. With fewer than 10 groups the tint
                // is either a fixed color, when no settings accessor exists, or a stored color. At
                // 10 or more groups a single fallback color is used.
                if ((this.statusBar.GetGroups().Count < ((int)(10)))) {
                    if ((global::Geometry.SettingsStore2.FieldAccessor == null)) {
                        copyGroup.SetTint(global::Geometry.ColorFactory.FromComponents(((int)(112)), ((int)(48)), ((int)(160)), ((int)(128)), ((int)(135))));
                    }
                    else {
                        // The settings key ends with the number the copy will have among the
                        // groups. With 3 existing groups the suffix is "4". The second argument is
                        // passed to ReadColor alongside the key.
                        copyGroup.SetTint(global::Geometry.SettingsStore2.FieldAccessor.ReadColor(global::Geometry.SyntaxColorizer.ConcatStrings(global::Geometry.StringDecoder.DecryptString2(687115287), (this.statusBar.GetGroups().Count + 1).ToString(), ((int)(453)), ((int)(477))), global::Geometry.SubmitEventArgs.GetColor(((int)(65)), ((int)(51)))));
                    }
                }
                else {
                    copyGroup.SetTint(global::Geometry.SubmitEventArgs.GetColor(((int)(764)), ((int)(654))));
                }
                // The copied group is added before its items are copied, so every item copy is
                // given a group that is already in the status bar.
                this.statusBar.AddGroup(copyGroup);
                // Each original item in the group is deep-copied, finished, then assigned to the
                // new group as its layer, so the originals stay in the source group.
                foreach (global::Geometry.DrawingItem item in group) {
                    global::Geometry.DrawingItem copy = item.DeepCopy();
                    copy.Finish();
                    copy.Layer = copyGroup;
                }
            }
            // Items selected on their own are copied into the same layer as their original. An
            // item selected both alone and through its group is copied once here and once in the
            // group loop above.
            foreach (global::Geometry.DrawingItem item in drawingItems) {
                global::Geometry.DrawingItem copy = item.DeepCopy();
                copy.Finish();
                copy.Layer = item.Layer;
            }
        }
        
        private void OnEditRequested(object sender, System.EventArgs e) {
            this.ShowInlineEditor();
        }
        
        /// <summary>
        /// Inline renaming runs only when exactly one tree item is selected. The item is kept in
        /// selectedTreeItem because the key and hide handlers find their controls through it, not
        /// through their sender.
        /// </summary>
        private void ShowInlineEditor() {
            System.Collections.Generic.List<System.Windows.Controls.TreeViewItem> selectedItems = new System.Collections.Generic.List<System.Windows.Controls.TreeViewItem>(this.bookmarkPanel.Tree.GetSelectedItems());
            if ((selectedItems.Count == 1)) {
                this.selectedTreeItem = selectedItems[0];
                // Each header is expected to contain a TextBox and a TextBlock. The first of each
                // is taken, and indexing throws if one is missing.
                System.Windows.Controls.TextBox editor = ((System.Windows.Controls.TextBox)(global::Geometry.CanvasHelper.FindChildren(((System.Windows.FrameworkElement)(global::Geometry.SampleEntries.GetHeader(this.selectedTreeItem, ((int)(80)), ((int)(117))))), typeof(System.Windows.Controls.TextBox))[0]));
                System.Windows.Controls.TextBlock label = ((System.Windows.Controls.TextBlock)(global::Geometry.CanvasHelper.FindChildren(((System.Windows.FrameworkElement)(global::Geometry.SampleEntries.GetHeader(this.selectedTreeItem, ((int)(951)), ((int)(914))))), typeof(System.Windows.Controls.TextBlock))[0]));
                // Losing focus hides the editor, and key-up events go to OnRenameKeyUp.
                // HideInlineEditor detaches both handlers, so showing the editor again does not
                // stack them.
                global::Geometry.MainWindow2.SubscribeLostFocus(editor, new System.Windows.RoutedEventHandler(this.HideInlineEditor), ((int)(605)), ((int)(540)));
                global::Geometry.DrillToolpath.HookKeyEvents(editor, new System.Windows.Input.KeyEventHandler(this.OnRenameKeyUp), ((int)(840)), ((int)(771)));
                // The editor starts with the label's current text and background, so the swap does
                // not change what the header shows.
                global::Geometry.ColorPickerControl2.SetTextValue(editor, global::Geometry.KeyboardToolWindow.GetTextValue(label, ((int)(737)), ((int)(745))), ((int)(730)), ((int)(691)));
                editor.Background = label.Background;
                editor.Visibility = System.Windows.Visibility.Visible;
                label.Visibility = System.Windows.Visibility.Collapsed;
                // The editor is focused and all its text selected, so typing replaces the old
                // name.
                editor.Focus();
                editor.SelectionStart = 0;
                editor.SelectionLength = editor.Text.Length;
            }
        }
        
        private void OnKeyDownToEdit(object sender, System.Windows.Input.KeyEventArgs e) {
            if (e.Key == System.Windows.Input.Key.F2) {
                this.ShowInlineEditor();
            }
        }
        
        /// <summary>
        /// Return commits the typed name and Escape discards it. Both end by hiding the editor, and
        /// any other key leaves the editor open.
        /// </summary>
        private void OnRenameKeyUp(object sender, System.Windows.Input.KeyEventArgs e) {
            System.Windows.Controls.TextBox editor = ((System.Windows.Controls.TextBox)(sender));
            System.Windows.Controls.TextBlock label = ((System.Windows.Controls.TextBlock)(global::Geometry.CanvasHelper.FindChildren(((System.Windows.FrameworkElement)(global::Geometry.SampleEntries.GetHeader(this.selectedTreeItem, ((int)(16)), ((int)(53))))), typeof(System.Windows.Controls.TextBlock))[0]));
            if ((e.Key == System.Windows.Input.Key.Return)) {
                // The tag is tested for DrawingItem. Any other tag is cast to ShapeGroup2, which
                // throws for a tag of a different type.
                if ((global::Geometry.ReferenceHelper.GetTag(this.selectedTreeItem, ((int)(570)), ((int)(634))) is global::Geometry.DrawingItem)) {
                    global::Geometry.DrawingItem drawingItem = ((global::Geometry.DrawingItem)(global::Geometry.ReferenceHelper.GetTag(this.selectedTreeItem, ((int)(359)), ((int)(295)))));
                    // The item's name and the label change only when the typed text differs from
                    // the current name.
                    if (global::Geometry.Gauge.NotEquals(drawingItem.Name, global::Geometry.ViewBase.GetText(editor, ((int)(843)), ((int)(774))), ((int)(369)), ((int)(281)))) {
                        drawingItem.Name = global::Geometry.ViewBase.GetText(editor, ((int)(199)), ((int)(138)));
                        global::Geometry.LanguageProvider.SetTextValue(label, global::Geometry.ViewBase.GetText(editor, ((int)(406)), ((int)(475))), ((int)(332)), ((int)(362)));
                    }
                }
                else {
                    global::Geometry.ShapeGroup2 group = ((global::Geometry.ShapeGroup2)(global::Geometry.ReferenceHelper.GetTag(this.selectedTreeItem, ((int)(929)), ((int)(993)))));
                    // The duplicate check runs only when the text differs from the group's current
                    // title, so confirming an unchanged title never reports a clash.
                    if (global::Geometry.Gauge.NotEquals(group.GetTitle(), global::Geometry.ViewBase.GetText(editor, ((int)(640)), ((int)(717))), ((int)(407)), ((int)(511)))) {
                        if (this.statusBar.GetGroups().Contains(global::Geometry.ViewBase.GetText(editor, ((int)(141)), ((int)(192))))) {
                            // When another group already has the typed title, a message built from
                            // a localized string, with a placeholder replaced by the typed text,
                            // is shown. The title and label stay unchanged, but the editor is
                            // still hidden below.
                            System.Windows.MessageBox.Show(this.localizer.GetString(global::Geometry.StringDecoder.DecryptString2(687115286)).Replace(global::Geometry.StringDecoder.DecryptString2(687115723), editor.Text), this.captionText, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                        }
                        else {
                            group.SetTitle(editor.Text);
                            label.Text = editor.Text;
                        }
                    }
                }
                this.HideInlineEditor(sender, new System.Windows.RoutedEventArgs());
            }
            else {
                if (e.Key == System.Windows.Input.Key.Escape) {
                    this.HideInlineEditor(sender, new System.Windows.RoutedEventArgs());
                }
            }
        }
        
        /// <summary>
        /// Controls are looked up through selectedTreeItem, so this works whether it is called by
        /// LostFocus or directly by the key handler.
        /// </summary>
        private void HideInlineEditor(object sender, System.Windows.RoutedEventArgs e) {
            System.Windows.Controls.TextBox editor = ((System.Windows.Controls.TextBox)(global::Geometry.CanvasHelper.FindChildren(((System.Windows.FrameworkElement)(global::Geometry.SampleEntries.GetHeader(this.selectedTreeItem, ((int)(716)), ((int)(745))))), typeof(System.Windows.Controls.TextBox))[0]));
            System.Windows.Controls.TextBlock label = ((System.Windows.Controls.TextBlock)(global::Geometry.CanvasHelper.FindChildren(((System.Windows.FrameworkElement)(global::Geometry.SampleEntries.GetHeader(this.selectedTreeItem, ((int)(770)), ((int)(807))))), typeof(System.Windows.Controls.TextBlock))[0]));
            // Both handlers are removed before the editor is hidden, so any focus change that
            // hiding causes does not run this method again. Removing works with a new delegate
            // because delegates compare equal by target and method.
            global::Geometry.DrillToolpath2.UnsubscribeLostFocus(editor, new System.Windows.RoutedEventHandler(this.HideInlineEditor), ((int)(459)), ((int)(392)));
            editor.KeyUp -= new System.Windows.Input.KeyEventHandler(this.OnRenameKeyUp);
            editor.Visibility = System.Windows.Visibility.Collapsed;
            label.Visibility = System.Windows.Visibility.Visible;
        }
        
        /// <summary>
        /// Every tree item is reset to normal weight unless its tag is the active group, so only
        /// the active group's item ends up bold.
        /// </summary>
        private void HighlightSelectedItem(object sender, System.EventArgs e) {
            System.Collections.IEnumerator enumerator = ((System.Collections.IEnumerable)(this.bookmarkPanel.GetAllItems())).GetEnumerator();
            try {
                while (enumerator.MoveNext()) {
                    System.Windows.FontWeight weight = System.Windows.FontWeights.Normal;
                    System.Windows.Controls.TreeViewItem treeItem = ((System.Windows.Controls.TreeViewItem)(enumerator.Current));
                    // The cast to object makes this a reference comparison. If there is no active
                    // group, items whose tag is null are the ones made bold.
                    if ((global::Geometry.ReferenceHelper.GetTag(treeItem, ((int)(921)), ((int)(985))) == (object)this.statusBar.GetActiveGroup())) {
                        weight = System.Windows.FontWeights.Bold;
                    }
                    System.Windows.Controls.TextBlock label = ((System.Windows.Controls.TextBlock)(global::Geometry.CanvasHelper.FindChildren(((System.Windows.FrameworkElement)(global::Geometry.SampleEntries.GetHeader(treeItem, ((int)(99)), ((int)(70))))), typeof(System.Windows.Controls.TextBlock))[0]));
                    label.FontWeight = weight;
                }
            }
            finally {
                // The enumerator is disposed in finally when it implements IDisposable, the same
                // cleanup a foreach loop would do.
                System.IDisposable disposable = (enumerator as System.IDisposable);
                if ((disposable != null)) {
                    disposable.Dispose();
                }
            }
        }
    }
}
