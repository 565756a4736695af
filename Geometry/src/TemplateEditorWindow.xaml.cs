/*
 * A log panel that appends each logged message to a text box and keeps it scrolled to the end, and
 * refreshes its button tooltips when the culture changes. The constructor subscribes to both
 * events. The logger passes the message text as the sender, which OnLogged casts to string. The
 * buttons toggle wrapping, open the log file, or delete the file and reset the text box.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace Geometry {
    /// <summary>
    /// Interaction logic for TemplateEditorWindow.xaml
    /// </summary>
    public partial class LogViewer : UserControl {
        public LogViewer() {
            InitializeComponent();
            Logger2.AddLogged(new EventHandler(this.OnLogged));
            // Tooltips are set only from this event, not during construction.
            Localizer.Creator.AddCultureChanged(new EventHandler(this.OnCultureChanged));
        }

        private void OnLogged(object sender, EventArgs e) {
            TextBox textBox = this.LogTextBox;
            textBox.Text = textBox.Text + (string)sender;
            this.LogTextBox.ScrollToEnd();
        }

        private void OnCultureChanged(object sender, EventArgs e) {
            this.ResetButton.ToolTip = Localizer.Creator.Translate(StringDecoder.Decrypt(957506250));
            this.CopyButton.ToolTip = Localizer.Creator.Translate(StringDecoder.DecodeString5(1434660497));
            this.WrapButton.ToolTip = Localizer.Creator.Translate(StringDecoder.DecryptString2(687115729));
        }

        void OnWrapClick(object sender, RoutedEventArgs e) {
            if (this.LogTextBox.TextWrapping != TextWrapping.Wrap) {
                this.LogTextBox.TextWrapping = TextWrapping.Wrap;
            } else {
                this.LogTextBox.TextWrapping = TextWrapping.NoWrap;
            }
        }

        void OnOpenClick(object sender, RoutedEventArgs e) {
            if (FileChecker.FileExists(Logger2.GetLogFilePath())) {
                Process.Start(Logger2.GetLogFilePath());
            }
        }

        void OnResetClick(object sender, RoutedEventArgs e) {
            if (FileChecker.FileExists(Logger2.GetLogFilePath())) {
                FileHelper.DeleteFile(Logger2.GetLogFilePath());
            }

            // The text box is reset even when no log file existed.
            this.LogTextBox.Text = StringDecoder.Decrypt(957506102);
        }
    }
}
