namespace Geometry
{
    public partial class ItemList
    {
        /// <summary>
        /// Called as the main window closes: the command list is written back to its file.
        /// </summary>
        public void Shutdown()
        {
            Save();
        }
    }
}
