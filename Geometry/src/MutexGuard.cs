using System.Windows;
using System.Windows.Controls;

namespace Geometry
{
    /// <summary>
    /// The program information dialog: title, version, details and licence status, with a
    /// panel of further details that some editions hide.
    /// </summary>
    public class MutexGuard : Window
    {
        public TextBlock TitleText;

        public TextBlock VersionText;

        public TextBlock DetailText;

        public TextBlock StatusText;

        public StackPanel ExtraPanel;

        public MutexGuard()
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            StackPanel panel = new StackPanel();
            panel.Margin = new Thickness(12);
            TitleText = new TextBlock();
            TitleText.FontWeight = FontWeights.Bold;
            panel.Children.Add(TitleText);
            VersionText = new TextBlock();
            panel.Children.Add(VersionText);
            ExtraPanel = new StackPanel();
            DetailText = new TextBlock();
            ExtraPanel.Children.Add(DetailText);
            panel.Children.Add(ExtraPanel);
            StatusText = new TextBlock();
            panel.Children.Add(StatusText);
            Button closeButton = new Button();
            closeButton.Content = "OK";
            closeButton.IsDefault = true;
            closeButton.IsCancel = true;
            closeButton.Margin = new Thickness(0, 12, 0, 0);
            closeButton.HorizontalAlignment = HorizontalAlignment.Right;
            closeButton.Click += delegate { Close(); };
            panel.Children.Add(closeButton);
            Content = panel;
        }
    }
}
