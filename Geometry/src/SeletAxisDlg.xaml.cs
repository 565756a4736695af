/*
 * A list-picking dialog that sizes itself to its items when loaded and reports whether OK was
 * pressed. OK raises a flag before closing, and every close path runs OnClosing, which copies that
 * flag into DialogResult, so Cancel or the close box yields false. Ctrl+Space toggles between the
 * tool-window frame and no frame, and the constructor may start framed depending on the OS name.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Geometry {

    public partial class ItemPickerWindow : Window {

        /// <summary>
        /// Set only by OK and read in OnClosing to produce DialogResult.
        /// </summary>
        private bool confirmed;

        public ItemPickerWindow() {
            this.InitializeComponent();
            if (SystemInfo.GetOsName().ToUpper().Contains(StringDecoder.ResolveCachedString(1265196865))) {
                this.WindowStyle = WindowStyle.ToolWindow;
            }
            this.ApplyLocalization();
        }

        protected override void OnKeyDown(KeyEventArgs e) {
            if (e.Key == Key.Space) {
                if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control) {
                    // Adding the frame adds 20 to the height and removing it subtracts 20, keeping
                    // the content area about the same. Removal is skipped for OS names containing
                    // a given string.
                    if (this.WindowStyle == WindowStyle.None) {
                        this.WindowStyle = WindowStyle.ToolWindow;
                        this.Height += 20;
                    }
                    else if (!SystemInfo.GetOsName().ToUpper().Contains(StringDecoder.DecryptString4(1188681609))) {
                        this.WindowStyle = WindowStyle.None;
                        this.Height -= 20;
                    }
                    e.Handled = true;
                }
            }
            base.OnKeyDown(e);
        }

        private void ApplyLocalization() {
            this.okButton.Content = DocumentManager.Catalog.Translate(StringDecoder.DecodeString(1390533262));
            this.cancelButton.Content = DocumentManager.Catalog.Translate(StringDecoder.DecryptString(428062797));
        }

        private void OnOkClick(object sender, RoutedEventArgs e) {
            this.confirmed = true;
            this.Close();
        }

        private void OnCancelClick(object sender, RoutedEventArgs e) {
            this.Close();
        }

        private void OnLoaded(object sender, RoutedEventArgs e) {
            if (this.hintText.Text == null || this.hintText.Text == StringDecoder.DecryptString(428062858)) {
                this.hintText.Visibility = Visibility.Collapsed;
            }
            this.InvalidateMeasure();
            // Everything but the first grid row; that row's share is rebuilt from the items, so
            // the list cast below requires ListBoxItem entries.
            double baseHeight = this.ActualHeight - this.mainGrid.RowDefinitions[0].ActualHeight;
            double itemHeight = 23;
            if (this.itemList.Items.Count > 0) {
                itemHeight = ((ListBoxItem)this.itemList.Items.GetItemAt(0)).ActualHeight;
            }
            // Example: 4 items measured at 20 with margins 2 and 2 give a list area of 4*20+2+2+3
            // = 87 on top of baseHeight.
            this.Height = baseHeight + itemHeight * this.itemList.Items.Count + this.itemList.Margin.Top + this.itemList.Margin.Bottom + 3;
            // Top moves up by half of Height minus baseHeight, so an 87 list area shifts the
            // window up 43.5.
            if (this.Height != baseHeight) {
                this.Top -= Math.Abs(this.Height - baseHeight) / 2;
            }
        }

        private void OnClosing(object sender, CancelEventArgs e) {
            this.DialogResult = this.confirmed;
        }
    }
}
