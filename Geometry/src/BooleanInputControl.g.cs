namespace Geometry {
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    
    
    public partial class SettingsDialog2 : System.Windows.Window {
        
        private bool dialogAccepted;
        
        public SettingsDialog2() {
            this.InitializeComponent();
            if (ArcSegment.StringContains(TextFormatter.ToText(AppSettings.GetCurrent(), 807, 881), StringDecoder.DecodeString6(224054022), 0, 26)) {
                this.WindowStyle = System.Windows.WindowStyle.ToolWindow;
            }
            this.LocalizeButtons();
        }

        protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e) {
            if (PririTra.Script.Dot.GetKey(e, 838, 841) == System.Windows.Input.Key.Space
                && (ZigzagPattern.ReadModifierKeys(735, 733) & System.Windows.Input.ModifierKeys.Control) 
                        == System.Windows.Input.ModifierKeys.Control) {
                if (ViewManipulator.GetWindowStyle(this, 627, 540) == System.Windows.WindowStyle.None) {
                    CrossMarker.SetWindowStyle(this, System.Windows.WindowStyle.ToolWindow, 783, 805);
                    this.Height = (this.Height + 20);
                }
                else if (!ArcSegment.StringContains(TextFormatter.ToText(AppSettings.GetCurrent(), 740, 690), StringDecoder.DecodeString3(1540053251), 285, 263)) {
                    this.WindowStyle = System.Windows.WindowStyle.None;
                    this.Height = (this.Height - 20);
                }
                e.Handled = true;
            }
            base.OnKeyDown(e);
        }
        
        private void LocalizeButtons() {
            MainWindow3.SetContent(this.saveButton, Localizer.Creator.Translate(((object)(StringDecoder.Decrypt(957506279)))), 303, 340);
            this.cancelButton.Content = Localizer.Creator.Translate(((object)(StringDecoder.DecodeString5(1434660518))));
        }
        
        private void OnIsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e) {
            if (PathBuilder2.GetVisibility(this, 357, 268) == System.Windows.Visibility.Visible) {
                this.Height = BinaryHelper.GetHeight(this.nameTextBox, 24, 56);
                this.nameTextBox.Focus();
            }
        }

        private void OnSaveClick(object sender, System.Windows.RoutedEventArgs e) {
            this.dialogAccepted = true;
            CrossMarker.CloseWindow(this, 283, 304);
        }
        
        private void OnCancelClick(object sender, System.Windows.RoutedEventArgs e) {
            this.dialogAccepted = false;
            CrossMarker.CloseWindow(this, 409, 434);
        }
        
        private void OnLoaded(object sender, System.Windows.RoutedEventArgs e) {
            Diagnostics2.Refresh();
            if (ArcSegment.StringContains(TextFormatter.ToText(AppSettings.GetCurrent(), 688, 742), StringDecoder.DecodeString(540081925), 163, 185)) {
                this.Height = (this.Height + 20);
            }
        }
        
        private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e) {
            DialogResult = this.dialogAccepted;
        }

        internal static int GetSelectionStart(System.Windows.Controls.TextBox textBox, int key1, int key2) {
            return textBox.SelectionStart;
        }

        internal static void SetWindowState(System.Windows.Window window, System.Windows.WindowState state, int key1, int key2) {
            window.WindowState = state;
        }
    }
}
