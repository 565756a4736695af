/*
 * Handles tree-panel commands in the main window: duplicating selected groups and elements,
 * recomputing them, re-sorting groups, and renaming one tree item in place. Each batch command
 * collects the selected TreeViewItems by the type of their Tag and does its work before a closing
 * RefreshView, which acts only when drawingPages is the active node. Renaming takes two steps that
 * share rootItem: ShowEditor swaps the item's header TextBlock for a TextBox and stores the item,
 * and HandleEditorKeyDown later reads rootItem to apply or abandon the typed name.
 */
namespace Geometry
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    public partial class MainWindow4
    {
        /// <summary>
        /// Duplicates the selection. Each selected group becomes a new page holding clones of all
        /// its elements, and each selected element is cloned into its own group. A Tag that is
        /// neither type is ignored.
        /// </summary>
        private void ReloadTreeItems(object sender, System.EventArgs e)
        {
            // The selection is copied into a new list, so the loops work on a snapshot taken
            // before any page is added.
            List<TreeViewItem> selection = new List<TreeViewItem>(this.errorPanel.Tree.GetSelectedItems());
            List<SketchElement> elements = new List<SketchElement>();
            List<DrillOperationList> lists = new List<DrillOperationList>();

            // ResetView and RefreshView act only while the active node is drawingPages; they
            // bracket the whole batch so the view is updated once rather than per clone.
            this.ResetView();

            foreach (TreeViewItem item in selection)
            {
                if (item.Tag is SketchElement)
                {
                    elements.Add(item.Tag as SketchElement);
                }
                else if (item.Tag is DrillOperationList)
                {
                    lists.Add(item.Tag as DrillOperationList);
                }
            }

            foreach (DrillOperationList list in lists)
            {
                // The counter restarts at 1 for each group and rises until the generated name is
                // not already a page name. For example, if the names for 1 and 2 both exist, the
                // loop runs twice and ends with the name for 3.
                int counter = 1;
                string pageName = SyntaxColorizer.JoinThree(Localizer.ResourceLookup.GetString(StringDecoder.ResolveString(1296866944)), StringDecoder.ResolveString(1296866841), counter.ToString(), 855, 843);

                while (this.activeNode.GetPages().ContainsName(pageName)) pageName = SyntaxColorizer.JoinThree(Localizer.ResourceLookup.GetString(StringDecoder.DecryptString(65596984)), StringDecoder.DecryptString(65597236), (++counter).ToString(), 75, 87);

                DrillOperationList copy = list.Clone(pageName);

                // The colour depends on the page count before the copy is added. With 3 existing
                // pages, the key is built from 4 and looked up through FontFactory.Api when it
                // exists, or else a fixed colour from DrawingImporter.MakeColor is used. Ten or
                // more pages all get the same named colour.
                if (this.activeNode.GetPages().Count < 10)
                {
                    if (FontFactory.Api != null)
                    {
                        copy.HighlightColor(FontFactory.Api.GetColor(CuboidModel.Concat(StringDecoder.DecodeString(1266591405), (this.activeNode.GetPages().Count + 1).ToString(), 94, 53), TerrainRenderer.PickNamedColor(396, 478)));
                    }
                    else
                    {
                        copy.HighlightColor(DrawingImporter.MakeColor(112, 48, 160, 476, 424));
                    }
                }
                else
                {
                    copy.HighlightColor(TerrainRenderer.PickNamedColor(878, 828));
                }

                // The page is added to the active node before its clones are inserted into it.
                this.activeNode.AddPage(copy);

                foreach (SketchElement element in list)
                {
                    // Each clone is pointed at the new page and takes its highlight colour.
                    // IsLoading2 is set around the colour change and the recalculation, and it is
                    // cleared again before the clone is inserted.
                    SketchElement clone = element.Clone();
                    clone.Stroke2(copy);
                    clone.IsLoading2(true);
                    clone.FillColor2(copy.HighlightColor());
                    clone.Recalculate();
                    clone.IsLoading2(false);
                    copy.InsertOperation(clone, true);
                }
            }

            // Loose elements are cloned back into the group they came from and take that group's
            // highlight colour, so no new page is created for them.
            foreach (SketchElement element in elements)
            {
                SketchElement clone = element.Clone();
                clone.Stroke2(element.Stroke2());
                clone.IsLoading2(true);
                clone.FillColor2(element.Stroke2().HighlightColor());
                clone.Recalculate();
                clone.IsLoading2(false);
                element.Stroke2().InsertOperation(clone, true);
            }

            this.RefreshView();
        }

        /// <summary>
        /// Recomputes the selected elements and every element of each selected group. Printable
        /// elements are recalculated, and the others only have their links updated. The variable
        /// element keeps the last directly selected SketchElement, because elements reached through
        /// groups never change it, so ShowScriptTarget is skipped when no element was selected
        /// directly.
        /// </summary>
        private void ResetEditState(object sender, System.EventArgs e)
        {
            SketchElement element = null;
            List<TreeViewItem> selection = new List<TreeViewItem>(this.errorPanel.Tree.GetSelectedItems());

            this.ResetView();

            foreach (TreeViewItem item in selection)
            {
                if (item.Tag is SketchElement)
                {
                    element = (SketchElement)item.Tag;
                    if (element != null)
                    {
                        if (element.IsPrintable())
                        {
                            element.Recalculate();
                        }
                        else
                        {
                            element.UpdateLinks();
                        }
                    }
                }
                else if (item.Tag is DrillOperationList)
                {
                    foreach (SketchElement child in ((DrillOperationList)item.Tag))
                    {
                        // Null entries inside a group are skipped.
                        if (child == null) continue;
                        if (child.IsPrintable())
                        {
                            child.Recalculate();
                        }
                        else
                        {
                            child.UpdateLinks();
                        }
                    }
                }
            }

            if (element != null)
            {
                this.ShowScriptTarget(element, false);
            }

            this.RefreshView();
            // The document view is enabled and refreshed whichever node is active, unlike the
            // refresh inside RefreshView.
            this.activeDocument.GetView().SetEnabled(true);
            this.activeDocument.Refresh();
        }

        private void OnEditRequested(object sender, System.EventArgs e)
        {
            this.ShowEditor();
        }
        /// <summary>
        /// Has no effect unless drawingPages is the active node. The batch handlers pair it with
        /// RefreshView, so the camera service is unfrozen again.
        /// </summary>
        public void ResetView()
        {
            if (this.activeNode == this.drawingPages)
            {
                this.drawingPages.SetDirty(false);
                this.cameraService.Freeze();
            }
        }

        /// <summary>
        /// Outside drawingPages this does nothing. Otherwise it marks the pages dirty, calls
        /// GetCatalog, unfreezes the camera, sets commandRouter.IsInitialized and then refreshes
        /// the document.
        /// </summary>
        public void RefreshView()
        {
            if (this.activeNode == this.drawingPages)
            {
                this.drawingPages.SetDirty(true);
                this.drawingPages.GetCatalog();
                this.cameraService.Unfreeze();
                this.commandRouter.IsInitialized = true;

                this.activeDocument.Refresh();
            }
        }

        /// <summary>
        /// Re-sorts the selected groups, or the page selected in drawingPages when no group is
        /// selected, and rebuilds each group's child items in the tree.
        /// </summary>
        private void MoveSelectedItems()
        {
            List<DrillOperationList> lists = new List<DrillOperationList>();
            List<TreeViewItem> selection = new List<TreeViewItem>(this.errorPanel.Tree.GetSelectedItems());

            foreach (TreeViewItem item in selection)
            {
                if (item.Tag is DrillOperationList)
                {
                    lists.Add(item.Tag as DrillOperationList);
                }
            }

            // With no group selected, the page selected in drawingPages is used even if another
            // node is active. If that is null too, only the tracker toggle and the refresh run.
            if (lists.Count == 0) if (this.drawingPages.GetSelectedPage() != null) lists.Add(this.drawingPages.GetSelectedPage());

            // Change tracking is suspended while the tree items are cleared and rebuilt, and it is
            // resumed before the view refresh.
            this.changeTracker.SetSuspended(true);

            foreach (DrillOperationList list in lists)
            {
                list.SortOperations();
                // Every tree item whose Tag is this group has its children cleared. Then
                // OnOperationChanged is raised for each operation in the new sorted order to
                // rebuild them.
                foreach (TreeViewItem item in this.errorPanel.GetAllItems())
                {
                    if (item.Tag != list) continue;
                    ItemSection.ClearItems(MainWindow.GetItems(item, 511, 433), 969, 984);
                    foreach (SketchElement operation in list) this.OnOperationChanged(list, new ElementEventArgs2(list, operation));
                }
            }

            this.changeTracker.SetSuspended(false);
            this.RefreshView();
        }

        /// <summary>
        /// F2 opens the same in-place editor as OnEditRequested.
        /// </summary>
        private void HandleEditKey(object sender, KeyEventArgs e)
        {
            if (ViewportNode.GetKey(e, 474, 470) == Key.F2) this.ShowEditor();
        }
        /// <summary>
        /// Acts only when exactly one item is selected. It takes the first TextBox and TextBlock in
        /// the item's header and copies the label's text and background into the box. It then shows
        /// the box, hides the label and selects all the text, so typing replaces the name. The
        /// focus and key handlers are attached again each time the editor opens.
        /// </summary>
        private void ShowEditor()
        {
            if (this.errorPanel.Tree.GetSelectedItems().Count == 1)
            {
                this.rootItem = this.errorPanel.Tree.GetSelectedItems()[0];
                TextBox editBox = (TextBox)ElementFinder.FindChildren((FrameworkElement)SpriteRenderer.GetHeaderContent(this.rootItem, 884, 850), typeof(TextBox))[0];
                TextBlock label = (TextBlock)ElementFinder.FindChildren((FrameworkElement)SpriteRenderer.GetHeaderContent(this.rootItem, 477, 507), typeof(TextBlock))[0];

                DepthComparer.ToggleFocusHandler(editBox, this.OnPlaceholderLoaded, 612, 519);
                KeyBinder.AddKeyDownHandler(editBox, this.HandleEditorKeyDown, 272, 317);
                GalleryWindow.SetText(editBox, TextRenderer.GetText(label, 832, 775), 209, 173);
                editBox.Background = label.Background;
                editBox.Visibility = Visibility.Visible;
                label.Visibility = Visibility.Collapsed;

                editBox.Focus();
                editBox.SelectionStart = 0;
                editBox.SelectionLength = editBox.Text.Length;
            }
        }
        /// <summary>
        /// Return applies the typed name and Escape cancels the edit. Other keys are ignored, and
        /// each exit path ends with EndEdit.
        /// </summary>
        private void HandleEditorKeyDown(object sender, KeyEventArgs e)
        {
            TextBox editBox = (TextBox)sender;
            TextBlock label = (TextBlock)ElementFinder.FindChildren((FrameworkElement)SpriteRenderer.GetHeaderContent(this.rootItem, 959, 921), typeof(TextBlock))[0];

            if (ViewportNode.GetKey(e, 522, 518) == Key.Return)
            {
                if (this.rootItem.Tag is SketchElement)
                {
                    SketchElement element = (SketchElement)this.rootItem.Tag;
                    // When Drill2.MatchesName returns false for the current title and the typed
                    // text, editing ends and the title is left unchanged.
                    if (!Drill2.MatchesName(element.Title(), ImageMeasureWindow.GetText(editBox, 96, 15), 814, 777))
                    {
                        this.EndEdit(sender, new RoutedEventArgs());
                        return;
                    }

                    element.Title(ImageMeasureWindow.GetText(editBox, 985, 950));
                    SplineCurve2.SetText(label, ImageMeasureWindow.GetText(editBox, 81, 62), 322, 346);
                }
                else
                {
                    DrillOperationList list = (DrillOperationList)this.rootItem.Tag;
                    if (!Drill2.MatchesName(list.Name(), ImageMeasureWindow.GetText(editBox, 855, 824), 398, 425))
                    {
                        this.EndEdit(sender, new RoutedEventArgs());
                        return;
                    }

                    // A group cannot take a name already used by a page in the active node. The
                    // error message has the typed text substituted into it, and the old name is
                    // kept.
                    if (this.activeNode.GetPages().ContainsName(ImageMeasureWindow.GetText(editBox, 363, 260)))
                    {
                        MessageBox.Show(
                            this.documentManager.GetString(StringDecoder.DecodeString3(1419167552))
                            .Replace(StringDecoder.DecodeString3(1419167367), editBox.Text),
                            this.applicationTitle, MessageBoxButton.OK, MessageBoxImage.Error);

                        this.EndEdit(sender, new RoutedEventArgs());
                        return;
                    }

                    ((DrillOperationList)this.rootItem.Tag).Name(editBox.Text);
                    label.Text = editBox.Text;
                }

                this.EndEdit(sender, new RoutedEventArgs());
            }
            else if (e.Key == Key.Escape)
            {
                // Escape ends editing without touching the title or the name.
                this.EndEdit(sender, new RoutedEventArgs());
            }
        }
    }
}
