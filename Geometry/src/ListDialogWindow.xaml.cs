/*
 * Shows a modal list dialog with OK and Cancel and sizes its height to the number of list items
 * when loaded. OK sets a result flag that the closing handler copies into DialogResult, so every
 * other way of closing reports false. A settings value decides whether the title bar starts
 * visible, and Ctrl+Space toggles it unless that setting forces it on.
 */
using System;
using System.Text;
using System.Windows.Input;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Geometry
{
    public partial class ListDialogWindow : Window
    {
        public ListDialogWindow()
        {
            InitializeComponent();
            // A DialogStyle of "ω" starts the window with a tool-window title bar; otherwise it
            // keeps the style set in the markup.
            if (ScriptHost2.GetSettings().DialogStyle == "ω")
                this.WindowStyle = WindowStyle.ToolWindow;
            ApplyTexts();
        }
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // The 20-pixel height change roughly offsets the title bar that is added or removed.
            // When DialogStyle is "ω", the bar cannot be hidden.
            if (e.Key == Key.Space && (System.Windows.Input.Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                if (this.WindowStyle == WindowStyle.None)
                {
                    this.WindowStyle = WindowStyle.ToolWindow;
                    this.Height = this.Height + 20;
                }
                else if (ScriptHost2.GetSettings().DialogStyle != "ω")
                {
                    this.WindowStyle = WindowStyle.None;
                    this.Height = this.Height - 20;
                }
                e.Handled = true;
            }
            base.OnKeyDown(e);
        }

        void ApplyTexts()
        {
            okButton.Content = Localizer.ResourceLookup.GetString("dialog_ok");
            cancelButton.Content = Localizer.ResourceLookup.GetString("dialog_cancel");
        }

        /// <summary>
        /// Stays false unless OK was pressed, so Cancel or the close box both give a false
        /// DialogResult.
        /// </summary>
        bool result = false;
        /// <summary>
        /// OKボタンが押されたとき
        /// </summary>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.result = true;
            this.Close();
        }

        /// <summary>
        /// キャンセルが押されたとき
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// ウィンドウが読み込まれた時
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //テキストブロック
            if (messageText.Text == null || messageText.Text == "")
                messageText.Visibility = Visibility.Collapsed;

            // Forces a layout pass so that the ActualHeight values read below already reflect the
            // collapsed message text.
            UpdateLayout();
            // y is the height of everything except the first grid row. If ActualHeight is 300 and
            // row 0 is 200, y is 100.
            double y = ActualHeight - rootGrid.RowDefinitions[0].ActualHeight;
            double itemHeight = 23;
            // Uses the first item's height, so items must be ListBoxItem objects. An empty list
            // falls back to 23.
            if (itemList.Items.Count > 0)
                itemHeight = ((ListBoxItem)itemList.Items[0]).ActualHeight;
            // With y = 100, five 23-pixel items and margins of 5 and 5, Height = 100 + 115 + 10 +
            // 3 = 228.
            Height = y + itemList.Items.Count * itemHeight + itemList.Margin.Top + itemList.Margin.Bottom + 3;

            // Moves the window up by half the difference, here (228 − 100) / 2 = 64, so the growth
            // is spread above and below.
            if (Height != y)
                Top = Top - Math.Abs(Height - y) / 2;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Setting DialogResult requires the window to have been opened with ShowDialog.
            DialogResult = this.result;
        }

        internal static void ActivateContent(AvalonDock.ManagedContent content, int key1, int key2)
        {
            content.Activate();
        }
    }
}
