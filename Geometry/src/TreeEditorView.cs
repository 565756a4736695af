using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using SlimDX;

namespace Geometry
{
    /// <summary>
    /// The tree panel of the main window's drawer pane: the folders and drawings of the library
    /// (FileTree), which the window reads just before it refreshes this panel, as the other
    /// version's tree panel shows its file manager. It tells its listeners when it has been
    /// refreshed. The static members are helpers the obfuscator moved here; their two trailing
    /// ints are ignored.
    /// </summary>
    public class TreeEditorView : TreeView
    {
        private EventHandler changed;

        public void UpdateChangeHandler(EventHandler handler)
        {
            changed += handler;
        }

        public void Refresh()
        {
            Items.Clear();
            if (FileTree.Instance != null)
            {
                foreach (object folder in FileTree.Instance.Root.Children)
                    AddFolder((FolderNode)folder, Items);
            }
            if (changed != null)
                changed(this, EventArgs.Empty);
        }

        private static void AddFolder(FolderNode folder, ItemCollection items)
        {
            TreeViewItem item = new TreeViewItem();
            item.Tag = folder;
            item.Header = System.IO.Path.GetFileName(folder.Path);
            items.Add(item);
            foreach (object child in folder.Children)
                AddFolder((FolderNode)child, item.Items);
            foreach (Document3 file in folder.Files)
                item.Items.Add(new TreeViewItem { Tag = file, Header = file.Title });
        }

        internal static double SignOf(double value, int key1, int key2)
        {
            return Math.Sign(value);
        }

        internal static double GetMaximum(RangeBase range, int key1, int key2)
        {
            return range.Maximum;
        }

        internal static Matrix CreateLookAt(Vector3 eye, Vector3 target, Vector3 up, int key1, int key2)
        {
            return Matrix.LookAtLH(eye, target, up);
        }
    }
}
