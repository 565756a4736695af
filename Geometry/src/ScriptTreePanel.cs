/*
 * A WPF user control that shows the FileManager singleton's folder and document hierarchy as a
 * tree of TreeViewItems, each tagged with its DocumentFolder or DrawingDocument2. Reload rebuilds
 * the tree from the manager and subscribes to the manager's callbacks on its first call only, so
 * later additions appear under the folder the manager treats as current. Selection also drives the
 * manager: selecting a single folder makes it current, and a manager change reselects that folder,
 * with isSelecting stopping re-entry. Toolbar handlers delete, add, open, save and refresh, F2
 * edits a node's names, and dragging a selected document starts a copy/move drag.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;

namespace Geometry
{
    public partial class ScriptTreePanel : UserControl
    {
        /// <summary>
        /// Stays null until the first LoadTree call, and LoadTree uses that null to subscribe its
        /// handlers only once; most handlers dereference it, so Reload must run before the user
        /// interacts with the panel.
        /// </summary>
        private FileManager fileManager;

        /// <summary>
        /// Set while SelectFolder changes the selection, so a nested SelectFolder call arriving
        /// during that change returns at once instead of recursing.
        /// </summary>
        private bool isSelecting;

        /// <summary>
        /// Supplies the foreground brush for new folders and is reinitialized by the refresh
        /// button.
        /// </summary>
        private SelectionCanvas canvas;

        /// <summary>
        /// Raised after every tree selection change, forwarding the sender that the tree's
        /// SelectionChanged event passed in.
        /// </summary>
        public event EventHandler ItemsChanged;

        public TreeViewItem SelectedNode
        {
            // Meaningful only when something is selected; OnKeyUp checks for exactly one selected
            // item before using it.
            get { return treeView.SelectedItems[0]; }
        }

        public ItemCollection RootItems
        {
            get { return treeView.Items; }
        }

        private void OnTreeSelectionChanged(object sender, EventArgs e)
        {
            // Only a single selected folder updates the manager; a multi-selection or a selected
            // document leaves its current folder unchanged.
            if (treeView.SelectedItems.Count == 1 && treeView.SelectedItems[0].Tag is DocumentFolder)
            {
                fileManager.SetCurrent(treeView.SelectedItems[0].Tag as DocumentFolder);
            }

            if (ItemsChanged != null)
            {
                ItemsChanged(sender, EventArgs.Empty);
            }
        }

        public ScriptTreePanel(SelectionCanvas canvas)
        {
            InitializeComponent();
            // The handler sets every toolbar tooltip, so the tooltips follow the active language.
            Localizer.Creator.AddLanguageChanged(OnLanguageChanged);
            treeView.SelectionChanged += OnTreeSelectionChanged;
            this.canvas = canvas;
        }

        private void OnFileManagerChanged(object sender, EventArgs e)
        {
            SelectFolder(fileManager.GetCurrent());
        }

        public void Reload()
        {
            LoadTree();
        }

        private void OnLanguageChanged(object sender, EventArgs e)
        {
            editButton.ToolTip = Localizer.Creator.Translate(StringDecoder.DecodeString2(1906432577));
            refreshButton.ToolTip = Localizer.Creator.Translate(StringDecoder.DecodeString4(1467998951));
            deleteButton.ToolTip = Localizer.Creator.Translate(StringDecoder.DecodeString3(1540053276));
            openButton.ToolTip = Localizer.Creator.Translate(StringDecoder.ResolveString(1017064571));
            saveButton.ToolTip = Localizer.Creator.Translate(StringDecoder.DecodeString6(224054021));
        }

        private void OnDeleteClick(object sender, RoutedEventArgs e)
        {
            if (treeView.SelectedItems.Count <= 0)
            {
                return;
            }

            // Deletion continues only on OK; Cancel or closing the box leaves both the tree and
            // the manager untouched.
            if (MessageBox.Show(Localizer.Creator.Translate(StringDecoder.DecryptString2(687115717)), StringDecoder.DecryptString2(687115555), MessageBoxButton.OKCancel, MessageBoxImage.Question) != MessageBoxResult.OK)
            {
                return;
            }

            // Selected items are split by Tag type, and documents are removed before folders, so
            // each document is detached while its parent folder node still exists.
            List<TreeViewItem> folders = new List<TreeViewItem>();
            List<TreeViewItem> documents = new List<TreeViewItem>();
            foreach (TreeViewItem item in treeView.SelectedItems)
            {
                if (item.Tag is DocumentFolder)
                {
                    folders.Add(item);
                }
                else
                {
                    documents.Add(item);
                }
            }

            foreach (TreeViewItem item in documents)
            {
                // A document node always sits under a folder node, so its parent is cast straight
                // to TreeViewItem.
                fileManager.RemoveItem(item.Tag as DrawingDocument2);
                ((TreeViewItem)item.Parent).Items.Remove(item);
            }

            foreach (TreeViewItem item in folders)
            {
                fileManager.RemoveNode(item.Tag as DocumentFolder);
                // Top-level folder nodes have the tree view itself as parent, so they are removed
                // from treeView.Items instead of through a TreeViewItem cast.
                if (item.Parent != treeView)
                {
                    ((TreeViewItem)item.Parent).Items.Remove(item);
                }
                else
                {
                    treeView.Items.Remove(item);
                }
            }
        }

        private void OnAddFolderClick(object sender, RoutedEventArgs e)
        {
            // The new folder takes the canvas's current foreground brush; it reaches the manager
            // only if the editor dialog returns true, otherwise it is discarded.
            DocumentFolder folder = new DocumentFolder(canvas.GetForegroundBrush());
            ParameterEditorWindow editor = new ParameterEditorWindow(folder);
            if (editor.ShowDialog() == true)
            {
                fileManager.RenameItem(folder);
                FileManager.Instance.RefreshAll();
            }
        }

        private void OnOpenClick(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = StringDecoder.DecryptString(1890623603);
            if (dialog.ShowDialog() == true)
            {
                // Nothing happens when the dialog is cancelled; otherwise the chosen path goes to
                // the manager.
                fileManager.OpenPath(dialog.FileName);
            }
        }

        private void OnSaveClick(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = StringDecoder.DecodeString2(1906432576);
            if (dialog.ShowDialog() == true)
            {
                // The chosen save path is handed to the manager together with its current folder
                // state.
                fileManager.OpenCurrentPath(dialog.FileName);
            }
        }

        private void LoadTree()
        {
            bool firstLoad = fileManager == null;
            fileManager = FileManager.Instance;
            if (firstLoad)
            {
                fileManager.AddChanged(OnFileManagerChanged);
            }

            // The tree is rebuilt from scratch on every call, and each top-level manager item is
            // cast to DocumentFolder.
            treeView.Items.Clear();
            foreach (object folder in fileManager.GetItems())
            {
                AddFolderNode((DocumentFolder)folder, treeView.Items);
            }

            // After a rebuild nothing is selected and the manager's current folder is reset.
            treeView.DeselectAll();
            fileManager.ResetCurrent();
            if (firstLoad)
            {
                // Item-added events go to OnDocumentAdded and item-changed events go to
                // OnFolderAdded; registering them only on the first load keeps repeated Reloads
                // from stacking duplicate handlers.
                fileManager.AddItemAdded(new ItemHandler(OnDocumentAdded));
                fileManager.AddItemChanged(new ItemHandler(OnFolderAdded));
            }
            // Collapses the whole tree, since SetExpanded collapses every descendant.
            foreach (TreeViewItem item in treeView.Items)
            {
                SetExpanded(item, false);
            }
        }

        private void SetExpanded(TreeViewItem item, bool expanded)
        {
            // Only this node takes the given value; every descendant below it is collapsed
            // regardless.
            item.IsExpanded = expanded;
            foreach (TreeViewItem child in item.Items)
            {
                SetExpanded(child, false);
            }
        }

        private void OnFolderAdded(object sender, ItemEventArgs2 e)
        {
            FindItem(RootItems, fileManager.GetCurrent());
            // When the current folder is the root or the tree is empty, the new folder becomes a
            // top-level node; otherwise it goes under the node of the current folder.
            if (fileManager.GetCurrent() == fileManager.GetRoot() || RootItems.Count == 0)
            {
                AddFolderNode(e.GetItem(), treeView.Items);
                return;
            }

            AddFolderNode(e.GetItem(), FindItem(RootItems, fileManager.GetCurrent()).Items);
        }

        private void OnDocumentAdded(object sender, ItemEventArgs2 e)
        {
            // The event's item names the folder that receives the document; if that folder has no
            // node in the tree, the document is not shown.
            TreeViewItem item = FindItem(RootItems, e.GetItem());
            if (item != null)
            {
                AddDocumentNode(item, e.GetSource());
            }
        }

        /// <summary>
        /// The node is attached before its header is built, then subfolders are added recursively
        /// before documents, so folders list ahead of files at every level.
        /// </summary>
        private void AddFolderNode(DocumentFolder folder, ItemCollection items)
        {
            TreeViewItem item = new TreeViewItem();
            item.Tag = folder;
            items.Add(item);
            Border header = new Border();
            header.Height = 20;
            WrapPanel panel = new WrapPanel();
            panel.Orientation = Orientation.Horizontal;
            // The icon comes from a Button resource's content through CanvasHelper.CloneElement
            // rather than being reused directly; a WPF element can have only one visual parent at
            // a time.
            UIElement icon = CanvasHelper.CloneElement((UIElement)((Button)this.Resources[StringDecoder.DecodeString6(224054020)]).Content);
            TransformGroup transforms = new TransformGroup();
            // Scale is applied before the translation, so a 20-unit icon becomes 15 units and
            // spans 9 to 24 horizontally and 8 to 23 vertically.
            transforms.Children.Add(new ScaleTransform(0.75, 0.75));
            transforms.Children.Add(new TranslateTransform(9, 8));
            icon.RenderTransform = transforms;
            Border iconBorder = new Border();
            iconBorder.Width = 20;
            iconBorder.Height = 20;
            iconBorder.VerticalAlignment = VerticalAlignment.Center;
            iconBorder.Child = icon;
            panel.Children.Add(iconBorder);
            TextBlock label = new TextBlock();
            // OnKeyUp later finds the header's TextBlock by name with CanvasHelper.FindChild to
            // update its text after an edit.
            label.Name = StringDecoder.ResolveString(1017064570);
            label.Text = GetDisplayName(folder);
            label.Foreground = treeView.Foreground;
            label.Margin = new Thickness(0, 0, 5, 0);
            label.VerticalAlignment = VerticalAlignment.Center;
            panel.Children.Add(label);
            header.Child = panel;
            item.Header = header;
            foreach (object child in folder.GetChildren())
            {
                AddFolderNode((DocumentFolder)child, item.Items);
            }

            foreach (DrawingDocument2 document in folder.GetFiles2())
            {
                AddDocumentNode(item, document);
            }
        }

        private string GetDisplayName(DocumentBase document)
        {
            // Uses the name for the current language first, then the first name in the list, then
            // a fixed fallback string when the list is empty.
            string name = document.GetNames().Find(Localizer.Creator.GetLanguage());
            if (name != null)
            {
                return name;
            }

            return document.GetNames().Count > 0 ? document.GetNames()[0].GetText() : StringDecoder.DecodeString4(1467998950);
        }

        private void SelectFolder(DocumentFolder folder)
        {
            if (isSelecting)
            {
                return;
            }

            isSelecting = true;
            // The selection is cleared first, so if the folder has no node the tree ends with
            // nothing selected.
            treeView.DeselectAll();
            TreeViewItem item = FindItem(RootItems, folder);
            if (item != null)
            {
                treeView.SelectSingle(item);
            }

            isSelecting = false;
        }

        private TreeViewItem FindItem(ItemCollection items, DocumentFolder folder)
        {
            foreach (TreeViewItem item in items)
            {
                // Matches by reference, not by value, so only the exact DocumentFolder instance is
                // found.
                if (item.Tag == folder)
                {
                    return item;
                }

                if (item.Items.Count > 0)
                {
                    // The search is depth-first in display order and returns the first match.
                    TreeViewItem found = FindItem(item.Items, folder);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }

            return null;
        }

        private void OnRefreshClick(object sender, RoutedEventArgs e)
        {
            canvas.Initialize();
        }

        /// <summary>
        /// The new node becomes the sole selection straight away, so each document added, including
        /// during a full load, moves the selection; LoadTree clears it again afterwards.
        /// </summary>
        private void AddDocumentNode(TreeViewItem parent, DrawingDocument2 document)
        {
            TreeViewItem item = new TreeViewItem();
            Border header = new Border();
            header.Height = 20;
            WrapPanel panel = new WrapPanel();
            panel.Orientation = Orientation.Horizontal;
            UIElement icon = CanvasHelper.CloneElement((UIElement)((Button)this.Resources[StringDecoder.DecodeString6(224054019)]).Content);
            TransformGroup transforms = new TransformGroup();
            // A 20-unit icon is scaled to 12 units and then shifted, spanning 9 to 21 horizontally
            // and 11.5 to 23.5 vertically.
            transforms.Children.Add(new ScaleTransform(0.6, 0.6));
            transforms.Children.Add(new TranslateTransform(9, 11.5));
            icon.RenderTransform = transforms;
            Border iconBorder = new Border();
            iconBorder.Width = 20;
            iconBorder.Height = 20;
            iconBorder.VerticalAlignment = VerticalAlignment.Center;
            iconBorder.Child = icon;
            panel.Children.Add(iconBorder);
            TextBlock label = new TextBlock();
            label.Name = StringDecoder.ResolveString(1017064570);
            label.Text = GetDisplayName(document);
            label.Foreground = treeView.Foreground;
            label.Margin = new Thickness(0, 0, 5, 0);
            label.VerticalAlignment = VerticalAlignment.Center;
            panel.Children.Add(label);
            header.Child = panel;
            item.Header = header;
            item.Tag = document;
            parent.Items.Add(item);
            treeView.DeselectAll();
            treeView.SelectSingle(item);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // A drag starts only while the left button is held and exactly one document is
            // selected; the drop target reads the document using its type as the data format.
            if (treeView.SelectedItems.Count == 1 && treeView.SelectedItems[0].Tag is DrawingDocument2 && e.LeftButton == MouseButtonState.Pressed)
            {
                DrawingDocument2 document = (DrawingDocument2)treeView.SelectedItems[0].Tag;
                DataObject data = new DataObject();
                data.SetData(typeof(DrawingDocument2), document);
                // DoDragDrop blocks until the drop completes or is cancelled.
                DragDrop.DoDragDrop(this, data, DragDropEffects.Copy | DragDropEffects.Move);
            }

            base.OnMouseMove(e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            // F2 opens the editor for the single selected node; its label text is refreshed only
            // when the dialog is confirmed.
            if (e.Key == Key.F2 && treeView.SelectedItems.Count == 1)
            {
                ParameterEditorWindow editor = new ParameterEditorWindow(SelectedNode.Tag as DocumentBase);
                if (editor.ShowDialog() == true)
                {
                    TextBlock label = (TextBlock)CanvasHelper.FindChild((FrameworkElement)SelectedNode.Header, StringDecoder.DecodeString4(1467998949));
                    label.Text = GetDisplayName(SelectedNode.Tag as DocumentBase);
                    // Only documents are flagged dirty after an edit; a renamed folder gets no
                    // such flag.
                    if (SelectedNode.Tag is DrawingDocument2)
                    {
                        (SelectedNode.Tag as DrawingDocument2).IsDirty = true;
                    }
                }
            }

            base.OnKeyUp(e);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // When the topmost visual under the pointer is a Grid, the click clears the selection
            // and resets the manager's current folder.
            HitTestResult result = VisualTreeHelper.HitTest(treeView, e.GetPosition(treeView));
            if (result != null && result.VisualHit is Grid)
            {
                treeView.DeselectAll();
                fileManager.ResetCurrent();
            }

            base.OnMouseLeftButtonUp(e);
        }
    }
}
