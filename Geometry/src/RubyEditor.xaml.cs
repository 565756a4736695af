/*
 * Shows the application's log in a text box, appending each line the file logger reports and
 * scrolling to the end. Toolbar handlers toggle wrapping, open the log file in its associated
 * program, or delete it and reset the text, and the button tooltips are re-translated whenever the
 * catalog's language changes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace Geometry {

    public partial class LogPanel : UserControl {

        public LogPanel() {
            this.InitializeComponent();
            // Both handlers below depend on these subscriptions to the shared logger and the
            // translation catalog.
            FileLogger.LineLogged += new EventHandler(this.OnLineLogged);
            DocumentManager.Catalog.AddLanguageChanged(new EventHandler(this.OnLanguageChanged));
        }

        private void OnLineLogged(object sender, EventArgs e) {
            // The sender carries the logged text itself, and it is appended with no separator, so
            // any line break must already be part of it.
            this.logTextBox.Text = this.logTextBox.Text + (string)sender;
            this.logTextBox.ScrollToEnd();
        }

        private void OnLanguageChanged(object sender, EventArgs e) {
            // Tooltips are set only here, when the catalog raises its language-changed event.
            this.saveButton.ToolTip = DocumentManager.Catalog.Translate(StringDecoder.DecodeString(1390533295));
            this.clearButton.ToolTip = DocumentManager.Catalog.Translate(StringDecoder.DecryptString(428062832));
            this.wrapButton.ToolTip = DocumentManager.Catalog.Translate(StringDecoder.DecryptString2(920047062));
        }

        private void OnWrapClick(object sender, RoutedEventArgs e) {
            if (this.logTextBox.TextWrapping == TextWrapping.Wrap) {
                this.logTextBox.TextWrapping = TextWrapping.NoWrap;
            }
            else {
                this.logTextBox.TextWrapping = TextWrapping.Wrap;
            }
        }

        private void OnOpenLogClick(object sender, RoutedEventArgs e) {
            // Opens the file with its shell-associated program. Nothing happens if the log file
            // does not exist.
            if (File.Exists(FileLogger.LogPath)) {
                Process.Start(FileLogger.LogPath);
            }
        }

        private void OnDeleteLogClick(object sender, RoutedEventArgs e) {
            // The existence check skips a missing file, but the text box is reset either way.
            if (File.Exists(FileLogger.LogPath)) {
                File.Delete(FileLogger.LogPath);
            }
            this.logTextBox.Text = StringDecoder.DecodeString(1390533207);
        }
    }
}
