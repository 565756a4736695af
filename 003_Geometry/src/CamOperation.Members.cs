namespace Geometry
{
    public partial class CamOperation
    {
        internal static System.Windows.Controls.RowDefinitionCollection GetRowDefinitions(System.Windows.Controls.Grid grid, int key1, int key2)
        {
            return grid.RowDefinitions;
        }

        internal static void SetBackground(System.Windows.Controls.Panel panel, System.Windows.Media.Brush brush, int key1, int key2)
        {
            panel.Background = brush;
        }

        internal static void Ⴜ(System.Windows.Controls.Panel panel, System.Windows.Media.Brush brush, int key1, int key2)
        {
            panel.Background = brush;
        }
    }
}
