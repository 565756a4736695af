/*
 * A dialog for choosing from a list that sizes itself to its items and reports whether the user
 * confirmed. The Confirm button sets a flag before closing, and the Closing handler copies that
 * flag into DialogResult, so closing any other way gives false. On load the window measures the
 * first item, resizes around the list, and moves up by half the change so it stays centred.
 * Ctrl+Space switches between a borderless frame and a tool-window frame, depending on a check
 * against the current settings text.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Geometry {
    /// <summary>
    /// A dialog window which lets the user pick an entry from a list.
    /// </summary>
    public partial class SelectionDialog : Window {
        private bool confirmed;

        public SelectionDialog() {
            InitializeComponent();

            // Starts with a tool-window frame when the settings text contains the decoded marker;
            // otherwise the frame from XAML is kept.
            if (TextFormatter.ToText(AppSettings.GetCurrent()).Contains(StringDecoder.DecodeString6(224054022))) {
                WindowStyle = WindowStyle.ToolWindow;
            }

            this.ApplyTexts();
        }

        protected override void OnKeyDown(KeyEventArgs e) {
            if (e.Key == Key.Space) {
                if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control) {
                    if (this.WindowStyle == WindowStyle.None) {
                        this.WindowStyle = WindowStyle.ToolWindow;
                        // Height changes by 20 in step with the frame, so the two branches undo
                        // each other.
                        this.Height += 20;
                    } else if (!TextFormatter.ToText(AppSettings.GetCurrent()).Contains(StringDecoder.DecodeString3(1540053251))) {
                        WindowStyle = WindowStyle.None;
                        this.Height -= 20;
                    }

                    e.Handled = true;
                }
            }

            base.OnKeyDown(e);
        }

        private void ApplyTexts() {
            this.ConfirmButton.Content = Localizer.Creator.Translate(StringDecoder.Decrypt(957506279));
            this.CancelButton.Content = Localizer.Creator.Translate(StringDecoder.DecodeString5(1434660518));
        }

        void OnConfirmClick(object sender, RoutedEventArgs e) {
            this.confirmed = true;
            this.Close();
        }

        void OnCancelClick(object sender, RoutedEventArgs e) {
            this.Close();
        }

        void OnLoaded(object sender, RoutedEventArgs e) {
            if (this.TitleBlock.Text != null) {
                if (this.TitleBlock.Text == StringDecoder.DecodeString5(1434660460)) {
                    this.TitleBlock.Visibility = Visibility.Collapsed;
                }
            }

            // Forces a layout pass so the ActualHeight values read below are current.
            this.UpdateLayout();

            double baseHeight = this.ActualHeight - this.MainGrid.RowDefinitions[0].ActualHeight;

            // This is the fallback row height when the list is empty, in which case total is 0
            // anyway. For example, 5 items of height 20 give a total of 100 plus the margins and
            // 3.
            double height = 23;

            if (this.ItemList.Items.Count > 0) {
                height = ((ListBoxItem)this.ItemList.Items[0]).ActualHeight;
            }

            double total = height * this.ItemList.Items.Count;

            this.Height = baseHeight + total + this.ItemList.Margin.Top + this.ItemList.Margin.Bottom + 3;

            if (this.Height != baseHeight) {
                Top -= Math.Abs(this.Height - baseHeight) / 2;
            }
        }

        void OnClosing(object sender, CancelEventArgs e) {
            DialogResult = this.confirmed;
        }
    }
}
