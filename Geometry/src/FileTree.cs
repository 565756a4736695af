/*
 * Keeps a tree of Folder nodes under one root and tracks a current node that item additions, node
 * loads and merges act on. LoadSubdirectories fills the root from the subdirectories of a data
 * path, while AddPath reads a folder from a file and either attaches it under the current node or
 * merges it into that node. Merge depends on setting CurrentNode to the folder being merged into,
 * so that AddItem and LoadNode place content there. Events tell listeners when the current node
 * changes, a node loads, or a document is added or removed.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Geometry
{
    #region FileTree

    public class FileTree
    {
        private Folder root;
        private string path;
        private Folder currentNode;
        private CadObject owner;

        /// <summary>
        /// Set only by the first FileTree constructed; later instances leave it unchanged.
        /// </summary>
        public static FileTree Instance;

        public event EventHandler CurrentNodeChanged;
        public event NodeEventHandler NodeLoaded;
        public event NodeEventHandler ItemAdded;
        public event NodeEventHandler ItemRemoved;

        #region Properties

        public List<object> Children
        {
            get { return root.Folders(); }
        }

        public Folder Root
        {
            get { return root; }
        }

        public Folder CurrentNode
        {
            set
            {
                // Assigning the node already current returns early, so CurrentNodeChanged fires
                // only on a real change.
                if (currentNode == value)
                    return;

                currentNode = value;
                if (CurrentNodeChanged != null)
                    CurrentNodeChanged(this, EventArgs.Empty);
            }
            get
            {
                // Lazily falls back to the root's first folder when nothing is current; after
                // ResetCurrentNode the field is root, so root is returned instead.
                if (currentNode == null)
                    currentNode = root.GetFolder(0);

                return currentNode;
            }
        }

        #endregion
        //Constructor
        public FileTree(CadObject owner)
        {
            if (Instance == null) Instance = this;

            this.owner = owner;
            root = new Folder(owner);
            // Base directory under which LoadSubdirectories looks for folders and from which
            // LoadNode derives missing folder paths.
            path = AppPaths.GetDataDirectory() + StringDecoder.DecodeText(1401822908);
        }

        #region Methods

        public void AddItem(DiagramDocument item)
        {
            // No duplicate check here; Merge filters documents by title before calling this.
            CurrentNode.Files().Add(item);
            if (ItemAdded != null)
            {
                NodeEventArgs args = new NodeEventArgs();
                args.Item = item;
                args.Node = CurrentNode;
                ItemAdded(this, args);
            }
        }

        public void InsertItem(DiagramDocument item)
        {
            // Removes the document from the current node and reports that same node in
            // ItemRemoved.
            CurrentNode.RemoveFile(item);
            if (ItemRemoved != null)
            {
                NodeEventArgs args = new NodeEventArgs();
                args.Item = item;
                args.Node = CurrentNode;
                ItemRemoved(this, args);
            }
        }

        public void LoadNode(Folder folder)
        {
            // The folder is attached under the current node before its path is resolved and
            // NodeLoaded is raised.
            CurrentNode.AttachChild(folder);
            if (folder.Path() == null || folder.Path() == StringDecoder.DecodeString2(417595552))
            {
                // A folder whose path is null or equals the fixed string gets one built from the
                // base path plus its first metadata value, lowercased and sanitized; with no
                // metadata its path stays as it was.
                if (folder.Metadata().Count > 0)
                    folder.SetPath(path + StringDecoder.DecryptString(428062868) + StringExtensions2.Sanitize(folder.Metadata()[0].Value.ToLower()));
            }

            if (NodeLoaded != null)
            {
                NodeEventArgs args = new NodeEventArgs();
                args.Node = folder;
                NodeLoaded(this, args);
            }
        }

        public void RemoveNode(Folder folder)
        {
            // A top-level folder is removed from the root and its directory deleted; deeper
            // folders are removed by asking each top-level folder, and their directories are not
            // deleted here.
            if (root.Folders().Contains(folder))
            {
                root.Folders().Remove(folder);
                FileUtilities.TryDeleteDirectory(folder.Path(), true);
                return;
            }

            foreach (Folder child in root.Folders())
                child.RemoveFolder(folder);
        }

        public void ResetCurrentNode()
        {
            currentNode = root;
        }

        public void LoadSubdirectories()
        {
            owner.ResumeUpdates();
            if (Directory.Exists(path))
            {
                // Each subdirectory becomes a Folder attached to the root before its contents are
                // loaded.
                foreach (DirectoryInfo directory in new DirectoryInfo(path).GetDirectories())
                {
                    Folder folder = new Folder(owner);
                    root.AttachChild(folder);
                    folder.LoadFromDirectory(directory.FullName);
                }
            }

            if (root.Files().Count > 0)
                currentNode = root.GetFolder(0);

            owner.SuspendUpdates();
        }

        public void RefreshChildren()
        {
            try
            {
                // The first exception stops saving the remaining folders, and only its message is
                // logged.
                foreach (Folder folder in root.Folders())
                    folder.SaveIndex();
            }
            catch (Exception ex)
            {
                object[] args = new object[1];
                args[0] = ex.Message;
                FileLogger.Write(args);
            }
        }

        public void AddPath(string file)
        {
            owner.ResumeUpdates();
            Folder folder = new Folder(owner);
            folder.LoadFromFile(file);

            // Reading CurrentNode here may first set it to the root's first folder.
            if (CurrentNode != Root)
            {
                Merge(CurrentNode, folder);
            }
            else
            {
                LoadNode(folder);
                folder.ResolveChildPaths();
            }

            owner.SuspendUpdates();

            object[] args = new object[1];
            args[0] = StringDecoder.DecryptString3(871140179);
            FileLogger.Write(args);
        }

        public void AddPathToCurrent(string file)
        {
            Folder folder = CurrentNode;
            folder.SaveToFile(file);
        }

        #endregion

        #region FileTree utilities

        private void Merge(Folder target, Folder source)
        {
            // Raises CurrentNodeChanged when target differs, so later LoadNode and AddItem calls
            // go into target.
            CurrentNode = target;

            foreach (NamedItem item in source.Metadata())
            {
                // Existing keys in target keep their values; only missing keys are copied.
                if (!target.Metadata().HasKey(item.Name))
                    target.Metadata().SetValue(item.Name, item.Value);
            }

            foreach (Folder folder in source.Folders())
            {
                Folder match = FindFolder(target.Folders(), folder);
                if (match == null)
                {
                    LoadNode(folder);
                    folder.ResolveChildPaths();
                }
                else
                {
                    Merge(match, folder);
                    // The recursive merge left CurrentNode on match, so it is restored before the
                    // next sibling is handled.
                    CurrentNode = target;
                }
            }

            foreach (DiagramDocument document in source.Files())
            {
                // Documents whose title already exists in target are skipped.
                if (!ContainsFile(target.Files(), document))
                    AddItem(document);
            }
        }

        private Folder FindFolder(List<object> folders, Folder folder)
        {
            foreach (Folder candidate in folders)
            {
                // Folders match when their metadata values under DocumentManager's file-path key
                // are equal; the first match wins, and null is returned when none match or the
                // list is empty.
                if (candidate.Metadata().GetValue(DocumentManager.Instance.FilePath()) == folder.Metadata().GetValue(DocumentManager.Instance.FilePath()))
                    return candidate;
            }

            return null;
        }

        private bool ContainsFile(List<DiagramDocument> files, DiagramDocument document)
        {
            foreach (DiagramDocument file in files)
            {
                if (file.Title == document.Title)
                    return true;
            }

            return false;
        }
        #endregion
    }
    #endregion
}
