using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;

namespace Geometry
{
    public partial class ItemEventArgs : EventArgs
    {
        FolderNode node;
        Document3 item;

        // The other piece of this class (EntryStore.cs) declares a constructor with arguments,
        // so the parameterless one the tree's events use is declared here.
        public ItemEventArgs() { }

        public FolderNode Node {
            get { return node; }
            set { node = value; }
        }

        public Document3 Item {
            get { return item; }
            set { item = value; }
        }

        internal static object GetTag(System.Windows.FrameworkElement element, int key1, int key2)
        {
            return element.Tag;
        }

        /// <summary>Sets the shortcut text shown beside the menu item.</summary>
        internal static void SetShortcutText(System.Windows.Controls.MenuItem item, string text, int key1, int key2)
        {
            item.InputGestureText = text;
        }

        internal static System.Windows.Media.Media3D.Matrix3D ResolveMatrix(int key1, int key2)
        {
            return System.Windows.Media.Media3D.Matrix3D.Identity;
        }

        internal static PdfSharp.Drawing.XSize MeasureText(PdfSharp.Drawing.XGraphics graphics, string text, PdfSharp.Drawing.XFont font, int key1, int key2)
        {
            return graphics.MeasureString(text, font);
        }

        internal static void SetHighlighting(ICSharpCode.AvalonEdit.TextEditor editor, ICSharpCode.AvalonEdit.Highlighting.IHighlightingDefinition definition, int key1, int key2)
        {
            editor.SyntaxHighlighting = definition;
        }
    }

    //this class scans the project files from a given directory and buids a tree out of the structure
    public partial class FileTree
    {
        private string dataFolder;
        private FolderNode root;
        FolderNode current;
        LayoutBase layout;
        EventHandler changed;
        ItemEventHandler nodeUpdated;
        ItemEventHandler itemAdded;
        ItemEventHandler itemRemoved;

        public static FileTree Instance;

        /// <summary>
        /// notifies the listeners that the current node has changed
        /// </summary>
        public event EventHandler Changed {
            add {
                EventHandler initial, updated;
                do {
                    initial = changed;
                    updated = (EventHandler)System.Delegate.Combine(initial, value);
                } while (initial != System.Threading.Interlocked.CompareExchange(ref changed, updated, initial));
            }
            remove {
                EventHandler initial, updated;
                do {
                    initial = changed;
                    updated = (EventHandler)System.Delegate.Remove(initial, value);
                } while (initial != System.Threading.Interlocked.CompareExchange(ref changed, updated, initial));
            }
        }

        public event ItemEventHandler NodeUpdated {
            add {
                ItemEventHandler initial, updated;
                do {
                    initial = nodeUpdated;
                    updated = (ItemEventHandler)System.Delegate.Combine(initial, value);
                } while (initial != System.Threading.Interlocked.CompareExchange(ref nodeUpdated, updated, initial));
            }
            remove {
                ItemEventHandler initial, updated;
                do {
                    initial = nodeUpdated;
                    updated = (ItemEventHandler)System.Delegate.Remove(initial, value);
                } while (initial != System.Threading.Interlocked.CompareExchange(ref nodeUpdated, updated, initial));
            }
        }

        public event ItemEventHandler ItemAdded {
            add {
                ItemEventHandler initial, updated;
                do {
                    initial = itemAdded;
                    updated = (ItemEventHandler)System.Delegate.Combine(initial, value);
                } while (initial != System.Threading.Interlocked.CompareExchange(ref itemAdded, updated, initial));
            }
            remove {
                ItemEventHandler initial, updated;
                do {
                    initial = itemAdded;
                    updated = (ItemEventHandler)System.Delegate.Remove(initial, value);
                } while (initial != System.Threading.Interlocked.CompareExchange(ref itemAdded, updated, initial));
            }
        }

        /// <summary>
        /// A list with children nodes from the root node.  The root node itself does not get returned.  
        /// </summary>
        public List<object> Children {
            get { return root.Children; }
        }
        /// <summary>
        /// returns the currently selected node within the tree, returns the first child of the root node if no selected node 
        /// </summary>
        public FolderNode Current {
            get {
                // The fallback is cached, so later calls keep returning that child even if the
                // tree changes.
                if (current == null) { current = root.GetChild(0); }
                return current;
            }
        }

        public void UpdateCurrent(FolderNode node)
        {
            // The event fires only on a real change; selecting the same node again is silent.
            if (current != node) {
                current = node;
                //raise a changed event
                if (changed != null) {
                    // Subscribers read back through Current, so current is assigned before
                    // raising.
                    changed(this, EventArgs.Empty);
                }
            }
        }

        public FolderNode Root
        {
            get { return root; }
        }

        public FileTree(LayoutBase layout)
        {
            // Only the first tree built becomes Instance; later instances do not replace it.
            if (Instance == null) { Instance = this; }
            this.layout = layout;
            this.root = new FolderNode(layout);
            dataFolder = AppPaths.GetDataPath() + StringDecoder.ResolveString2(2082973942);
        }

        //adds the drawing to the current node
        public void AddItem(Document3 item)
        {
            ItemEventArgs eventdata = default(ItemEventArgs);
            //we add the drawing to the current node
            Current.Files.Add(item);
            if (itemAdded != null) {
                eventdata = new ItemEventArgs();
                eventdata.Item = item;
                eventdata.Node = Current;
                itemAdded(this, eventdata);
            }
        }

        public void CommitItem(Document3 item)
        {
            ItemEventArgs eventdata = default(ItemEventArgs);
            //we remove the drawing from the current node
            Current.RemoveFile(item);
            //broadcast a remove event
            if (itemRemoved != null) {
                eventdata = new ItemEventArgs();
                eventdata.Item = item;
                eventdata.Node = Current;
                itemRemoved(this, eventdata);
            }
        }

        public void ProcessNode(FolderNode node)
        {
            ItemEventArgs eventdata = default(ItemEventArgs);
            //we add the node as a child of the current node
            Current.AddChild(node);
            //give the node a folder path when it has none yet
            if (node.Path == null || string.Equals(node.Path, StringDecoder.DecodeString4(877434034))) {
                // The path can only be derived when the node has at least one setting; otherwise
                // it stays null or as given.
                if (node.Settings.Count > 0) {
                    node.Path = dataFolder + StringDecoder.DecodeString5(65597224) + PathHelper.ToFolderName(Encoder.Transform(node.Settings[0].Value, 740, 696));
                }
            }
            //if these handlers exist push out notifications
            if (nodeUpdated != null) {
                eventdata = new ItemEventArgs();
                eventdata.Node = node;
                nodeUpdated(this, eventdata);
            }
        }

        public void RemoveNode(FolderNode node)
        {
            //a top level node gets removed from the root
            if (root.Children.Contains(node)) {
                root.Children.Remove(node);
                FileHelper.Delete(node.Path, true);
                return;
            }
            //otherwise remove the node from the children
            foreach (object child in root.Children) {
                ((FolderNode)child).RemoveChild(node);
            }
        }

        public void ResetToRoot()
        {
            current = root;
        }

        //scans the local drive for files and builds the nodetree
        public void Refresh()
        {
            //temporary node
            FolderNode node = default(FolderNode);
            System.IO.DirectoryInfo[] directories;
            int i;

            // BeginUpdate and EndUpdate bracket the load so the layout is not redrawn per node. An
            // exception before EndUpdate leaves the layout in update mode.
            layout.BeginUpdate();

            //load all nodes within our datafolder
            if (System.IO.Directory.Exists(dataFolder) == true)
            {
                directories = new System.IO.DirectoryInfo(dataFolder).GetDirectories();

                //add the loaded nodes
                for (i = 0; i < directories.Length; i++)
                {
                    //create a temp node               
                    node = new FolderNode(layout);
                    //add the node to the tree
                    root.AddChild(node);
                    //load the children from this directory
                    node.LoadFromDirectory(directories[i].FullName);
                }
            }

            // The default selection depends on Files, not on Children, so loaded folders alone do
            // not set current.
            if (root.Files.Count > 0)
            {
                //select the first child as a default node
                current = root.GetChild(0);
            }

            layout.EndUpdate();
        }

        public void FlushAll()
        {
            try
            {
                // The first folder that fails to save stops the loop; later folders are not saved
                // and only the message is logged.
                foreach (object child in root.Children)
                {
                    ((FolderNode)child).SaveTree();
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new object[] { ex.Message });
            }
        }

        //refreshes the files for the current project 
        public void OpenPath(string path)
        {
            FolderNode n = default(FolderNode);
            layout.BeginUpdate();

            //add the node
            n = new FolderNode(layout);
            n.Load(path);

            //add as root
            if (Current == root)
            {
                //add node to the root
                ProcessNode(n);
                //refresh child nodes
                n.RebasePaths();
            }
            else
            {
                //search the node to update and refresh child nodes
                MergeNode(Current, n);
            }

            layout.EndUpdate();
            Logger.Log(new object[] { StringDecoder.Decode(1825513631) });
        }

        public void OpenInCurrent(string path)
        {
            FolderNode node = this.Current;
            // Despite the name, this writes the current node to the path rather than reading from
            // it.
            node.Save(path);
        }

        /// <summary>
        /// Recursively folds source into target: missing settings are copied, existing ones keep
        /// the target's values, unmatched child folders are attached and matched ones are merged
        /// one level deeper.
        /// </summary>
        void MergeNode(FolderNode target, FolderNode source)
        {
            FolderNode file1 = default(FolderNode), file2 = default(FolderNode);
            //make the target the current node
            UpdateCurrent(target);
            foreach (NamedValue setting in source.Settings)
            {
                //add the properties the target does not have yet
                if (target.Settings.ContainsName(setting.Name) == false)
                {
                    target.Settings.Add(setting.Name, setting.Value);
                }
            }
            foreach (object child in source.Children)
            {
                //search the embedded object in the target node
                file1 = (FolderNode)child;
                file2 = FindNode(target.Children, file1);
                //if the node is not found add the new node
                if (file2 == null) {
                    // ProcessNode attaches the node under Current and raises NodeUpdated before
                    // RebasePaths runs, so handlers see the paths from before the rebase.
                    ProcessNode(file1);
                    file1.RebasePaths();
                } else {
                    //refresh child nodes
                    MergeNode(file2, file1);
                    //make the target the current node again
                    UpdateCurrent(target);
                }
            }
            //add new drawings
            foreach (Document3 item in source.Files)
            {
                if (ContainsItem(target.Files, item) == false) {
                    // AddItem puts the drawing into Current, so this relies on Current still being
                    // the target.
                    AddItem(item);
                }
            }
        }

        FolderNode FindNode(List<object> nodes, FolderNode node)
        {
            FolderNode file1 = default(FolderNode);
            foreach (object child in nodes)
            {
                //search the embedded object in the sourcenode
                file1 = (FolderNode)child;
                // Nodes match by their name setting only, so two folders with the same name count
                // as one and the first match in list order wins.
                if (string.Equals(file1.Settings.GetValue(Localizer.ResourceLookup.NameKey()), node.Settings.GetValue(Localizer.ResourceLookup.NameKey())) == true)
                {
                    return file1;
                }
            }
            return null;
        }

        bool ContainsItem(List<Document3> items, Document3 item)
        {
            Document3 other = default(Document3);
            bool result = false;
            foreach (Document3 candidate in items)
            {
                other = candidate;
                // Drawings match by title only; a source drawing whose title is already in the
                // target is skipped even if its content differs.
                if (string.Equals(other.Title, item.Title) == true)
                {
                    result = true;
                    break;
                }
            }
            return result;
        }
    }
}
