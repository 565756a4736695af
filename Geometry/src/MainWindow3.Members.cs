namespace Geometry
{
	public partial class MainWindow3
	{
		internal static void SetContent(System.Windows.Controls.ContentControl control, object content, int key1, int key2)
		{
			control.Content = content;
		}
	}
}
