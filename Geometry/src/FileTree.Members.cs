namespace Geometry
{
    public partial class FileTree
    {
        // The project tree's names for the current node, its reset, refresh and the path commands.
        public FolderNode CurrentNode
        {
            get { return this.Current; }
        }

        public void ResetCurrentNode()
        {
            this.ResetToRoot();
        }

        public void RefreshChildren()
        {
            this.Refresh();
        }

        public void AddPath(string path)
        {
            this.OpenPath(path);
        }

        public void AddPathToCurrent(string path)
        {
            this.OpenInCurrent(path);
        }

        public event System.EventHandler CurrentNodeChanged
        {
            add { this.Changed += value; }
            remove { this.Changed -= value; }
        }
    }
}
