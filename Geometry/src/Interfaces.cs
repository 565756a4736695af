namespace Geometry
{
    /// <summary>
    /// A settings page or document whose entries may be links to files or groups of entries.
    /// </summary>
    public interface IFileBacked
    {
        bool IsLinkItem(int index);

        bool IsGroupItem(int index);

        bool IsEnabled(int index);

        bool IsVisible(int index);
    }

    /// <summary>
    /// An element holding other elements, whose changes can be batched.
    /// </summary>
    public interface IEntityContainer
    {
        void BeginBatch();

        void EndBatch();
    }

    /// <summary>
    /// An element shown as a node of the project tree.
    /// </summary>
    public interface ContainerNode
    {
        void BeginBatch();

        void RefreshSelection();
    }
}
