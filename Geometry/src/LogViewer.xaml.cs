/*
 * Shows log messages in a text box as they are written and offers buttons to toggle wrapping, open
 * the log file and clear the log. Handlers are attached in the constructor to a logger event and a
 * language-change event. Clearing removes both the file on disk and the displayed text.
 */
using System;
using System.Windows.Media;
using System.Diagnostics;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.IO;

namespace Geometry
{
    public partial class LogViewer : UserControl
    {
        public LogViewer()
        {
            InitializeComponent();

            // Static events keep references to this control for as long as those subscriptions
            // stay attached.
            Logger.MessageWritten += new EventHandler(OnMessageWritten);
            Localizer.ResourceLookup.LanguageChanged += new EventHandler(OnLanguageChanged);
        }

        void OnMessageWritten(object sender, EventArgs e)
        {
            // The message text arrives as the event sender and is appended as it is, so any line
            // breaks must already be in it.
            logTextBox.Text += (string)sender;
            logTextBox.ScrollToEnd();
        }

        void OnLanguageChanged(object sender, EventArgs e)
        {
            // Tooltips are refreshed only when the language-change event fires.
            clearButton.ToolTip = Localizer.ResourceLookup.GetString("comutoru_menu_print");
            copyButton.ToolTip = Localizer.ResourceLookup.GetString("comutoru_menu_print_setting");
            wrapButton.ToolTip = Localizer.ResourceLookup.GetString("log_wrap");
        }

        void WrapButton_Click(object sender, RoutedEventArgs e)
        {
            if (logTextBox.TextWrapping == TextWrapping.Wrap)
                logTextBox.TextWrapping = TextWrapping.NoWrap;
            else
                logTextBox.TextWrapping = TextWrapping.Wrap;
        }

        void CopyButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens the log file with whatever program the shell associates with it; nothing
            // happens if the file is absent.
            if (File.Exists(Logger.GetLogFilePath()))
                Process.Start(Logger.GetLogFilePath());
        }

        void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            // Deletes the log file first and then empties the view.
            if (File.Exists(Logger.GetLogFilePath()))
                File.Delete(Logger.GetLogFilePath());
            logTextBox.Text = string.Empty;
        }
    }
}
