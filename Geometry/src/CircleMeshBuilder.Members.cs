namespace Geometry
{
    public partial class CircleMeshBuilder
    {
        internal static System.Windows.Controls.RowDefinitionCollection GetRowDefinitions(System.Windows.Controls.Grid grid, int key1, int key2)
        {
            return grid.RowDefinitions;
        }
    }
}
