using System.Windows;
using System.Windows.Controls;

namespace Geometry
{
    /// <summary>
    /// A panel of the calculator window: a check box with a caption above a content area.
    /// </summary>
    public class ItemCollector : UserControl
    {
        private CheckBox checkBox;

        public ContentControl ContentHost;

        public ItemCollector()
        {
            DockPanel panel = new DockPanel();
            checkBox = new CheckBox();
            DockPanel.SetDock(checkBox, Dock.Top);
            panel.Children.Add(checkBox);
            ContentHost = new ContentControl();
            panel.Children.Add(ContentHost);
            Content = panel;
        }

        public string Caption
        {
            get { return checkBox.Content as string; }
            set { checkBox.Content = value; }
        }

        public bool GetChecked()
        {
            return checkBox.IsChecked == true;
        }

        public void SetChecked(bool value)
        {
            checkBox.IsChecked = value;
        }
    }
}
