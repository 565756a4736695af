/*
 * Handles commands on the navigation tree's selected items: duplicating pages and shapes,
 * re-rendering them, regenerating a page's child entries, and renaming one tree item in place.
 * Each handler first copies the current selection into a list, then works on the Toolpath pages
 * and Shape3D shapes in it. SyncSelection clears the active page's dirty flag before changes, and
 * UpdatePageState sets it again and refreshes the views afterwards. Both act only when currentTree
 * and activePage are the same object.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Geometry
{
    public partial class MainWindow : Window, System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// Duplicates each selected page together with its shapes, then duplicates each directly
        /// selected shape onto the canvas it already belongs to.
        /// </summary>
        private void RebuildPageTree(object sender, EventArgs e)
        {
            // The selection is copied before SyncSelection runs and before any page or shape is
            // added.
            List<TreeViewItem> selected = new List<TreeViewItem>(documentModel2.NavigationTree.GetSelectedItems());
            List<Shape3D> shapes = new List<Shape3D>();
            List<Toolpath> pages = new List<Toolpath>();
            SyncSelection();
            foreach (TreeViewItem item in selected)
            {
                if (item as Shape3D != null)
                {
                    shapes.Add(item as Shape3D);
                }
                if (item as Toolpath != null)
                {
                    pages.Add(item as Toolpath);
                }
            }
            foreach (Toolpath page in pages)
            {
                // The suffix starts at 1 and grows until no sheet has that name; if sheets ending
                // in 1 and 2 exist, the copy gets suffix 3.
                int index = 1;
                string name = Localizer.Creator.Localize(StringDecoder.Decrypt(957506144)) + StringDecoder.Decrypt(957506067) + index.ToString();
                while (currentTree.GetSheets().ContainsName(name))
                {
                    name = Localizer.Creator.Localize(StringDecoder.DecodeString5(1434660691)) + StringDecoder.DecodeString5(1434660462) + (index = index + 1).ToString();
                }
                Toolpath copy = page.Clone(name);
                // With ten or more sheets a fixed color is used. Otherwise the settings store is
                // asked for a color keyed by the next sheet number (Count + 1), with a fixed
                // default. Without a store, a fixed RGB color is used.
                if (currentTree.GetSheets().Count >= 10)
                {
                    copy.Color = SubmitEventArgs.GetColor(727, 677);
                }
                else if (SettingsStore2.FieldAccessor != null)
                {
                    copy.Color = SettingsStore2.FieldAccessor.GetColor(StringDecoder.DecryptString2(687115282) + (currentTree.GetSheets().Count + 1).ToString(), SubmitEventArgs.GetColor(397, 511));
                }
                else
                {
                    copy.Color = ColorFactory.FromRgb(112, 48, 160, 644, 643);
                }
                // The page is added before its shapes so each clone can take the new page as its
                // canvas and copy its color.
                currentTree.AddPage(copy);
                foreach (Shape3D shape in page)
                {
                    // Each clone is rebuilt while flagged dirty, then marked clean and added to
                    // the copied page.
                    Shape3D clone = shape.GetSegmentGroups();
                    clone.SetCanvas(copy);
                    clone.SetDirty(true);
                    clone.SetColor(copy.Color);
                    clone.Rebuild();
                    clone.SetDirty(false);
                    copy.AddItem(clone, true);
                }
            }
            // Selected shapes are cloned onto their own canvas and take that canvas's color, so
            // they stay on the original page.
            foreach (Shape3D shape in shapes)
            {
                Shape3D clone = shape.GetSegmentGroups();
                clone.SetCanvas(shape.GetCanvas());
                clone.SetDirty(true);
                clone.SetColor(shape.GetCanvas().Color);
                clone.Rebuild();
                clone.SetDirty(false);
                shape.GetCanvas().AddItem(clone, true);
            }
            UpdatePageState();
        }

        /// <summary>
        /// Re-renders the selected shapes and the shapes of the selected pages. The work is wrapped
        /// in isBusy and a status bar update bracket, and the page session is reset first.
        /// </summary>
        void RefreshPageList(object sender, EventArgs e)
        {
            Shape3D lastShape = null;
            List<TreeViewItem> selected = new List<TreeViewItem>(documentModel2.NavigationTree.GetSelectedItems());
            SyncSelection();
            isBusy = true;
            statusBar.BeginUpdate();
            Shape3D.ResetPageSession();
            foreach (TreeViewItem item in selected)
            {
                if (item as Shape3D != null)
                {
                    lastShape = (Shape3D)item;
                    if (lastShape != null)
                    {
                        // Shapes that cannot render only get their layout updated.
                        if (lastShape.CanRender())
                        {
                            lastShape.Rebuild();
                        }
                        else
                        {
                            lastShape.UpdateLayout();
                        }
                    }
                }
                // Items that are not pages need no further work here.
                if (item as Toolpath == null)
                {
                    continue;
                }
                foreach (Shape3D shape in (Toolpath)item)
                {
                    if (shape == null)
                    {
                        continue;
                    }
                    if (shape.CanRender())
                    {
                        shape.Rebuild();
                    }
                    else
                    {
                        shape.UpdateLayout();
                    }
                    // Iteration of this page stops once Shape3D.IsInitialized reports true, so the
                    // remaining shapes may be left as they are.
                    if (Shape3D.IsInitialized())
                    {
                        break;
                    }
                }
            }
            // The editor is refreshed for the last shape in selection order, not for shapes
            // reached through pages.
            if (lastShape != null)
            {
                RefreshEditorState(lastShape, false);
            }
            UpdatePageState();
            statusBar.EndUpdate();
            statusBar.GetView().Invalidate(true);
            statusBar.Refresh();
            isBusy = false;
        }

        void OnEditorRequested(object sender, EventArgs e)
        {
            WireUpPageEditor();
        }

        /// <summary>
        /// Clears the dirty flag only when the current tree is the active page.
        /// </summary>
        public void SyncSelection()
        {
            if ((object)currentTree == activePage)
            {
                activePage.SetIsDirty(false);
            }
        }

        /// <summary>
        /// Marks the active page dirty and re-initializes the document view, layer panel and status
        /// bar, again only when currentTree is activePage.
        /// </summary>
        public void UpdatePageState()
        {
            if ((object)currentTree == activePage)
            {
                activePage.SetIsDirty(true);
                activePage.GetSheets();
                documentController.InitializeView();
                layerPanel.Invalidate(true);
                statusBar.Refresh();
            }
        }

        /// <summary>
        /// Optimizes the selected pages and rebuilds their tree children. If no page is selected,
        /// it uses the active page, if there is one.
        /// </summary>
        void BuildPageEntries()
        {
            List<Toolpath> pages = new List<Toolpath>();
            List<TreeViewItem> selected = new List<TreeViewItem>(documentModel2.NavigationTree.GetSelectedItems());
            foreach (TreeViewItem item in selected)
            {
                if (item as Toolpath != null)
                {
                    pages.Add(item as Toolpath);
                }
            }
            if (pages.Count == 0)
            {
                if (activePage.GetActivePage() != null)
                {
                    pages.Add(activePage.GetActivePage());
                }
            }
            dialogService.SetBusy(true);
            foreach (Toolpath page in pages)
            {
                page.OptimizePath();
                foreach (TreeViewItem node in documentModel2.GetNavigationItems())
                {
                    // Nodes are matched to the page by reference. The node's children are cleared
                    // and rebuilt with one operation entry per shape.
                    if ((object)node != page)
                        continue;
                    node.Items.Clear();
                    foreach (Shape3D shape in page)
                    {
                        AddOperationItem(page, new CacheEntryEventArgs(page, shape));
                    }
                }
            }
            dialogService.SetBusy(false);
            UpdatePageState();
        }

        /// <summary>
        /// F2 starts in-place renaming of the selected tree item.
        /// </summary>
        private void ItemPathResolver(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F2)
            {
                WireUpPageEditor();
            }
        }

        /// <summary>
        /// Renaming runs only with exactly one item selected. The item's header must contain a
        /// TextBox and a TextBlock, since the first of each is taken by index.
        /// </summary>
        private void WireUpPageEditor()
        {
            TextBox textBox;
            TextBlock textBlock;
            if (documentModel2.NavigationTree.GetSelectedItems().Count == 1)
            {
                selectedTreeItem = documentModel2.NavigationTree.GetSelectedItems()[0];
                textBox = (TextBox)CanvasHelper.FindChildren((FrameworkElement)selectedTreeItem.Header, typeof(TextBox))[0];
                textBlock = (TextBlock)CanvasHelper.FindChildren((FrameworkElement)selectedTreeItem.Header, typeof(TextBlock))[0];
                textBox.LostFocus += SwitchToDisplayMode;
                textBox.PreviewKeyDown += EditorKeyDown;
                // The box takes the block's text and background, then replaces it on screen until
                // SwitchToDisplayMode runs on lost focus.
                textBox.Text = textBlock.Text;
                textBox.Background = textBlock.Background;
                textBox.Visibility = System.Windows.Visibility.Visible;
                textBlock.Visibility = System.Windows.Visibility.Collapsed;
                textBox.Focus();
                // The whole text is selected so typing replaces the old name.
                textBox.SelectionStart = 0;
                textBox.SelectionLength = textBox.Text.Length;
            }
        }
    }
}
