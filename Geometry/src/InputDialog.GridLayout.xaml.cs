/*
 * A WPF dialog that records whether the user confirmed and returns that choice as DialogResult
 * when it closes. OK and Cancel set a flag and close the window, and the closing handler copies
 * that flag into DialogResult, so a close by any other route reports false. Window chrome and
 * height depend on the application edition. Ctrl+Space switches between borderless and tool-window
 * styles, changing the height by 20 to match.
 */
namespace Geometry
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Input;

    public partial class InputDialog : Window
    {
        /// <summary>
        /// Starts false, so only OnOkClick can make the dialog report acceptance.
        /// </summary>
        private bool accepted;

        public InputDialog()
        {
            this.InitializeComponent();
            // If the upper-cased edition contains the decoded marker, the window opens with
            // tool-window chrome instead of the style from the markup.
            if (AppInfo.GetEdition().ToUpper().Contains(StringDecoder.ResolveCachedString(1265196865)))
            {
                base.WindowStyle = WindowStyle.ToolWindow;
            }
            this.LocalizeButtons();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // The height goes up 20 when the title bar is added and down 20 when it is removed, so
            // toggling twice returns to the starting height.
            if (e.Key == Key.Space && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                if (base.WindowStyle == WindowStyle.None)
                {
                    base.WindowStyle = WindowStyle.ToolWindow;
                    this.Height += 20.0;
                }
                else if (!AppInfo.GetEdition().ToUpper().Contains(StringDecoder.DecryptString4(1188681609)))
                {
                    base.WindowStyle = WindowStyle.None;
                    this.Height -= 20.0;
                }
                e.Handled = true;
            }
            base.OnKeyDown(e);
        }

        private void LocalizeButtons()
        {
            this.OkButton.Content = DocumentManager.Catalog.GetString(StringDecoder.DecodeString(1390533262));
            this.CancelButton.Content = DocumentManager.Catalog.GetString(StringDecoder.DecryptString(428062797));
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (base.Visibility == Visibility.Visible)
            {
                // The height is reset to the text box height each time the dialog becomes visible.
                this.Height = this.FirstTextBox.Height;
                this.FirstTextBox.Focus();
            }
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            this.accepted = true;
            this.Close();
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            this.accepted = false;
            this.Close();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            ControlHelpers.Initialize();
            if (AppInfo.GetEdition().ToUpper().Contains(StringDecoder.DecodeText(1401822875)))
            {
                this.Height += 20.0;
            }
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            // This runs on every close, turning the flag into the value that ShowDialog returns.
            base.DialogResult = new bool?(this.accepted);
        }
    }
}
