using System;
using System.Windows;
using System.Windows.Controls;

namespace Geometry
{
    /// <summary>
    /// A dialog that offers a list to choose from (templates or parts) under a prompt text. It is
    /// built in code. The static members are helpers the obfuscator moved here; their two
    /// trailing ints are ignored.
    /// </summary>
    public class DigitChecker : Window
    {
        public TextBlock PromptText = new TextBlock();
        public ListBox TemplateList = new ListBox();
        public ListBox LayerList = new ListBox();

        public DigitChecker()
        {
            Width = 320;
            Height = 360;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            DockPanel panel = new DockPanel();
            panel.Margin = new Thickness(8);
            PromptText.TextWrapping = TextWrapping.Wrap;
            PromptText.Margin = new Thickness(0, 0, 0, 6);
            DockPanel.SetDock(PromptText, Dock.Top);
            panel.Children.Add(PromptText);
            StackPanel buttons = new StackPanel();
            buttons.Orientation = Orientation.Horizontal;
            buttons.HorizontalAlignment = HorizontalAlignment.Right;
            buttons.Margin = new Thickness(0, 6, 0, 0);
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
            DockPanel.SetDock(buttons, Dock.Bottom);
            panel.Children.Add(buttons);
            Grid lists = new Grid();
            lists.Children.Add(TemplateList);
            lists.Children.Add(LayerList);
            panel.Children.Add(lists);
            Content = panel;
            // Only the list the caller fills is shown.
            TemplateList.Visibility = Visibility.Collapsed;
            LayerList.Visibility = Visibility.Collapsed;
            Loaded += delegate
            {
                TemplateList.Visibility = TemplateList.Items.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
                LayerList.Visibility = LayerList.Items.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            };
        }

        /// <summary>Starts a new figure in the PDF path.</summary>
        internal static void StartFigure(PdfSharp.Drawing.XGraphicsPath path, int key1, int key2)
        {
            path.StartFigure();
        }

        /// <summary>The text converted to the given type.</summary>
        internal static object ConvertValue(string text, Type type, int key1, int key2)
        {
            return Convert.ChangeType(text, type);
        }
    }
}
