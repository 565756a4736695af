namespace Geometry
{
    public partial class GraphNode
    {
        internal static System.Windows.Controls.ColumnDefinitionCollection GetColumns(System.Windows.Controls.Grid grid, int key1, int key2)
        {
            return grid.ColumnDefinitions;
        }

        internal static object[] ToObjectArray(System.Collections.ArrayList list, int key1, int key2)
        {
            return list.ToArray();
        }

        internal static void InitializeComponent(object component, System.Uri resourceLocator, int key1, int key2)
        {
            System.Windows.Application.LoadComponent(component, resourceLocator);
        }
    }
}
