using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace Geometry
{
    /// <summary>
    /// The registration dialog: the licence key and its owner, an option text and two extra
    /// fields that are stored with the option. It is built in code. SetPath is a helper the
    /// obfuscator moved here; its two trailing ints are ignored.
    /// </summary>
    public class WatcherConfigurer : Window
    {
        private readonly TextBox firstKeyBox = new TextBox();
        private readonly TextBox secondKeyBox = new TextBox();
        public TextBox optionBox = new TextBox();
        public TextBox firstExtraBox = new TextBox();
        public TextBox secondExtraBox = new TextBox();

        public WatcherConfigurer()
        {
            Width = 360;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            StackPanel panel = new StackPanel();
            panel.Margin = new Thickness(8);
            foreach (TextBox box in new TextBox[] { firstKeyBox, secondKeyBox, optionBox, firstExtraBox, secondExtraBox })
            {
                box.Margin = new Thickness(0, 0, 0, 6);
                panel.Children.Add(box);
            }
            StackPanel buttons = new StackPanel();
            buttons.Orientation = Orientation.Horizontal;
            buttons.HorizontalAlignment = HorizontalAlignment.Right;
            Button ok = new Button();
            ok.Content = "OK";
            ok.IsDefault = true;
            ok.MinWidth = 75;
            ok.Margin = new Thickness(0, 0, 6, 0);
            ok.Click += delegate { DialogResult = true; };
            Button cancel = new Button();
            cancel.Content = "Cancel";
            cancel.IsCancel = true;
            cancel.MinWidth = 75;
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);
            panel.Children.Add(buttons);
            Content = panel;
        }

        public string GetFirstKey()
        {
            return firstKeyBox.Text;
        }

        public string GetSecondKey()
        {
            return secondKeyBox.Text;
        }

        internal static void SetPath(FileSystemWatcher watcher, string path, int key1, int key2)
        {
            watcher.Path = path;
        }
    }
}
