/*
 * Edits a string value inside an OutlinePanel row: a TextBox shares a two-column Grid with a small
 * button that opens a modal window for longer text. The inline box writes its text into
 * currentValue and raises ValueChanged on Return, or on focus loss when focus did not move to the
 * button, but only when Drill2.MatchesName returns true for the stored value and the box text.
 * Escape restores previousValue. Each button click builds a new popup from a cloned resource;
 * ClosePopup detaches its handlers before closing it. The trailing static helpers only pass values
 * to or from SlimDX and script objects.
 */
namespace Geometry
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    public class InlineEditor : EditorBase
    {
        /// <summary>
        /// Last text taken from the inline box or the popup; it is copied into currentValue and
        /// previousValue after each commit.
        /// </summary>
        private string editText;
        private TextBox textBox;
        /// <summary>
        /// Set on the first focus so the whole text is selected only once per focus; cleared again
        /// when focus is lost.
        /// </summary>
        private bool isTextSelected;
        private Button popupButton;
        /// <summary>
        /// Tracks focus on the popup button so that moving focus from the text box to the button
        /// neither hides the button nor commits the text.
        /// </summary>
        private bool isButtonFocused;
        private TextBox popupTextBox;
        /// <summary>
        /// Set and cleared by Ctrl key down and up inside the popup text box; it decides whether
        /// Return commits or inserts text.
        /// </summary>
        private bool isControlDown;
        private Window popup;
        private FrameworkElement popupContent;
        private Button okButton;
        private Button cancelButton;
        private Grid grid;

        public InlineEditor(OutlinePanel panel) : base(panel)
        {
            this.textBox = new TextBox();
            LayoutHelper.ApplyBrush(this.textBox, Camera.PickAlertBrush(178, 203), 79, 125);
            this.textBox.Margin = new Thickness(0.0);
            this.textBox.BorderThickness = new Thickness(0.0);
            this.textBox.VerticalAlignment = VerticalAlignment.Center;
            this.textBox.GotFocus += new RoutedEventHandler(this.OnTextGotFocus);
            this.textBox.LostFocus += new RoutedEventHandler(this.OnTextLostFocus);
            this.textBox.PreviewKeyUp += new KeyEventHandler(this.OnTextPreviewKeyUp);
            this.textBox.TextWrapping = TextWrapping.NoWrap;
            // The text box spans both columns, so the popup button in column 1 sits on top of its
            // right end.
            Grid.SetColumnSpan(this.textBox, 2);
            this.popupButton = new Button();
            Canvas icon = (Canvas)ElementFinder.CloneElement((Canvas)panel.Resources[StringDecoder.DecodeString4(877434163)]);
            this.popupButton.Content = icon;
            this.popupButton.Click += new RoutedEventHandler(this.OnPopupButtonClick);
            // Hidden rather than collapsed, so the column keeps its width while the button is not
            // shown.
            this.popupButton.Visibility = Visibility.Hidden;
            this.popupButton.GotFocus += new RoutedEventHandler(this.OnButtonGotFocus);
            this.popupButton.LostFocus += new RoutedEventHandler(this.OnButtonLostFocus);
            // Width is half the row height; for a row height of 20 the button is 10 wide.
            this.popupButton.Width = panel.GetRowHeight() * 0.5;
            this.grid = new Grid();
            this.grid.Margin = new Thickness(2.0, 0.0, 0.0, 0.0);
            this.grid.Children.Add(this.textBox);
            this.grid.Children.Add(this.popupButton);
            this.grid.ColumnDefinitions.Add(new ColumnDefinition());
            this.grid.ColumnDefinitions.Add(new ColumnDefinition());
            Grid.SetColumn(this.textBox, 0);
            Grid.SetColumn(this.popupButton, 1);
            // Column widths depend on the button width, so Initialize must run after the button
            // width is set.
            this.Initialize();
        }

        public override void Initialize()
        {
            this.textBox.HorizontalAlignment = HorizontalAlignment.Stretch;
            // Leaves room for the button plus 4 units; for example, a second column of 150 and a
            // button of 10 give 150 - 10 - 4 = 136. Math.Max keeps the width at least 1 when the
            // column is too narrow.
            this.grid.ColumnDefinitions[0].Width = new GridLength(Math.Max(1.0, this.viewContext.GetSecondColumnWidth() - this.popupButton.Width - 4.0));
            this.grid.ColumnDefinitions[1].Width = new GridLength(this.popupButton.Width);
        }

        public override void AttachBorder(Border border)
        {
            base.AttachBorder(border);
            // Puts the grid into the border, so the editor shows up only after a border is
            // attached.
            border.Child = this.grid;
        }

        /// <summary>
        /// Builds a new window each time it is called, and its fields replace those of any earlier
        /// popup; the named text box and buttons are looked up inside the cloned content.
        /// </summary>
        private void CreatePopup()
        {
            this.popupContent = (FrameworkElement)ElementFinder.CloneElement((FrameworkElement)this.viewContext.Resources[StringDecoder.DecodeString(1266591592)]);
            this.popup = new Window();
            this.popup.Topmost = true;
            this.popup.WindowStartupLocation = WindowStartupLocation.Manual;
            this.popup.ShowInTaskbar = false;
            this.popup.WindowStyle = WindowStyle.None;
            // Starts with a tool-window frame instead of no frame when ConfigCheck.Matches returns
            // true for the current settings value.
            if (ConfigCheck.Matches(TORVITRO.Motion.MotionScript.GetValue(AppSettings.GetCurrent(), 896, 945), StringDecoder.ResolveString3(1195819628), 834, 826))
            {
                this.popup.WindowStyle = WindowStyle.ToolWindow;
            }
            this.popup.PreviewKeyDown += new KeyEventHandler(this.OnPopupPreviewKeyDown);
            this.popup.Content = this.popupContent;
            this.popupTextBox = (TextBox)ElementFinder.FindElement(this.popup, StringDecoder.DecodeString(1266591607));
            this.popupTextBox.PreviewKeyDown += new KeyEventHandler(this.OnPopupTextPreviewKeyDown);
            this.popupTextBox.PreviewKeyUp += new KeyEventHandler(this.OnPopupTextPreviewKeyUp);
            this.okButton = (Button)ElementFinder.FindElement(this.popup, StringDecoder.DecodeString3(1419167722));
            this.cancelButton = (Button)ElementFinder.FindElement(this.popup, StringDecoder.DecodeString(1266591606));
            this.okButton.Click += new RoutedEventHandler(this.OnOkClick);
            this.cancelButton.Click += new RoutedEventHandler(this.OnCancelClick);
            // Button captions are replaced only when the localized text differs from the compared
            // string, so the captions in the cloned content are kept otherwise.
            string okText = Localizer.ResourceLookup.GetString(StringDecoder.DecodeString4(877433973));
            if (okText != StringDecoder.DecodeString3(1419167404))
            {
                this.okButton.Content = okText;
            }
            string cancelText = Localizer.ResourceLookup.GetString(StringDecoder.Decode(1825513867));
            if (cancelText != StringDecoder.DecryptString(65597427))
            {
                this.cancelButton.Content = cancelText;
            }
        }

        /// <summary>
        /// Ctrl+Space switches the popup between no frame and a tool-window frame and changes the
        /// editor's Height by 20. The switch back to no frame also depends on a ConfigCheck.Matches
        /// result. Any other key passes through unhandled.
        /// </summary>
        private void OnPopupPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Space)
            {
                return;
            }
            if ((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control)
            {
                return;
            }
            if (this.popup.WindowStyle == WindowStyle.None)
            {
                this.popup.WindowStyle = WindowStyle.ToolWindow;
                this.Height += 20.0;
            }
            else if (!ConfigCheck.Matches(TORVITRO.Motion.MotionScript.GetValue(AppSettings.GetCurrent(), 892, 845), StringDecoder.ResolveString(1296866828), 771, 891))
            {
                this.popup.WindowStyle = WindowStyle.None;
                this.Height -= 20.0;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Detaches the handlers attached in CreatePopup and clears the content before closing, so
        /// the window no longer holds the cloned content or these callbacks.
        /// </summary>
        private void ClosePopup()
        {
            this.okButton.Click -= new RoutedEventHandler(this.OnOkClick);
            this.cancelButton.Click -= new RoutedEventHandler(this.OnCancelClick);
            this.popupTextBox.PreviewKeyDown -= new KeyEventHandler(this.OnPopupTextPreviewKeyDown);
            this.popupTextBox.PreviewKeyUp -= new KeyEventHandler(this.OnPopupTextPreviewKeyUp);
            this.popup.Content = null;
            this.popup.Close();
        }

        private void OnButtonLostFocus(object sender, RoutedEventArgs e)
        {
            this.isButtonFocused = false;
        }

        private void OnButtonGotFocus(object sender, RoutedEventArgs e)
        {
            this.isButtonFocused = true;
            this.popupButton.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// If focus left for the popup button, the button stays visible and nothing is committed.
        /// In every case the selection is cleared and the view scrolls back to the start.
        /// </summary>
        private void OnTextLostFocus(object sender, RoutedEventArgs e)
        {
            this.isTextSelected = false;
            if (!this.isButtonFocused)
            {
                this.popupButton.Visibility = Visibility.Hidden;
                if (Drill2.MatchesName((string)this.currentValue, this.textBox.Text, 101, 66))
                {
                    string text;
                    this.editText = text = this.textBox.Text;
                    this.currentValue = text;
                    // previousValue is updated only after listeners are notified, so it is the
                    // value that Escape will later restore.
                    this.RaiseValueChanged(EventArgs.Empty);
                    this.previousValue = this.editText;
                }
            }
            this.textBox.SelectionStart = 0;
            this.textBox.SelectionLength = 0;
            this.textBox.ScrollToHome();
        }

        private void OnTextGotFocus(object sender, RoutedEventArgs e)
        {
            if (!this.isTextSelected)
            {
                this.isTextSelected = true;
                this.textBox.SelectionStart = 0;
                this.textBox.SelectionLength = this.textBox.Text.Length;
            }
            // The button is shown on focus only when enabled is false, which matches the
            // visibility ApplyEnabled sets.
            if (!this.enabled)
            {
                this.popupButton.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Pushes currentValue into the text box and makes it the value Escape restores; it raises
        /// no change event.
        /// </summary>
        protected override void ApplyValue()
        {
            this.editText = (string)this.currentValue;
            this.textBox.Text = this.editText;
            this.previousValue = this.editText;
        }

        public override void SetFontFamily(FontFamily fontFamily)
        {
            base.SetFontFamily(fontFamily);
            this.textBox.FontFamily = fontFamily;
            this.textBox.InvalidateVisual();
        }

        /// <summary>
        /// The read-only state and the button visibility both follow enabled: when enabled is true
        /// the box is read-only and the button is hidden, and when it is false the box is editable
        /// and the button is visible.
        /// </summary>
        protected override void ApplyEnabled()
        {
            this.textBox.IsReadOnly = this.enabled;
            this.popupButton.Visibility = this.enabled ? Visibility.Hidden : Visibility.Visible;
        }

        private void OnTextPreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Escape reverts the box and currentValue to previousValue without raising a change
            // event; a later commit then compares against the reverted value.
            if (e.Key == Key.Escape)
            {
                string text;
                this.textBox.Text = text = (string)this.previousValue;
                this.editText = text;
                this.currentValue = this.editText;
            }
            if (e.Key != Key.Return)
            {
                return;
            }
            if (Drill2.MatchesName((string)this.currentValue, this.textBox.Text, 511, 472))
            {
                string text;
                this.editText = text = this.textBox.Text;
                this.currentValue = text;
                this.RaiseValueChanged(EventArgs.Empty);
                this.previousValue = this.editText;
            }
        }

        /// <summary>
        /// ShowDialog blocks until the popup closes through OK, Cancel or Escape, each of which
        /// calls ClosePopup and returns focus to the text box.
        /// </summary>
        private void OnPopupButtonClick(object sender, RoutedEventArgs e)
        {
            this.CreatePopup();
            this.popupTextBox.Text = this.textBox.Text;
            this.popup.Width = 200.0;
            this.popup.Height = 200.0;
            Point location = this.borderHost.PointToScreen(new Point(0.0, 0.0));
            double left = location.X;
            double top = location.Y;
            // Moves the 200x200 window back inside the work area. For example, X = 1800 with a
            // right edge at 1920 overflows by 2000 - 1920 = 80, so left becomes 1720. The same
            // happens vertically. An overflow at the left or top edge is not corrected.
            if (location.X + this.popup.Width > SystemParameters.WorkArea.Right)
            {
                left -= location.X + this.popup.Width - SystemParameters.WorkArea.Right;
            }
            if (location.Y + this.popup.Height > SystemParameters.WorkArea.Bottom)
            {
                top -= location.Y + this.popup.Height - SystemParameters.WorkArea.Bottom;
            }
            this.popup.Left = left;
            this.popup.Top = top;
            this.popup.ShowDialog();
        }

        private void OnPopupTextPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.ClosePopup();
                this.textBox.Focus();
            }
            // Ctrl+Return copies the popup text back and raises ValueChanged only if it differs
            // from currentValue; plain Return inserts text at the caret instead.
            if (e.Key == Key.Return)
            {
                if (this.isControlDown)
                {
                    string text;
                    bool changed = (string)this.currentValue != this.popupTextBox.Text;
                    this.textBox.Text = text = this.popupTextBox.Text;
                    this.editText = text;
                    this.currentValue = this.editText;
                    if (changed)
                    {
                        this.RaiseValueChanged(EventArgs.Empty);
                        this.previousValue = this.editText;
                    }
                    this.ClosePopup();
                    this.textBox.Focus();
                }
                else
                {
                    // Inserts the string at the caret position (any selection is kept, not
                    // replaced), then puts the caret two characters past its old position.
                    int caret = this.popupTextBox.SelectionStart;
                    string text = this.popupTextBox.Text.Substring(0, this.popupTextBox.SelectionStart)
                        + StringDecoder.ResolveString(1296867313)
                        + this.popupTextBox.Text.Substring(this.popupTextBox.SelectionStart);
                    this.popupTextBox.Text = text;
                    this.popupTextBox.SelectionStart = caret + 2;
                }
            }
            // Checked after the Return handling, so Ctrl must already be held down when Return
            // arrives.
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                this.isControlDown = true;
            }
        }

        private void OnPopupTextPreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                this.isControlDown = false;
            }
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            this.ClosePopup();
            this.textBox.Focus();
        }

        /// <summary>
        /// Copies the popup text into the box and editText but leaves currentValue and
        /// previousValue unchanged and raises no event; the text is committed only by a later
        /// Return or focus loss in the inline box.
        /// </summary>
        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            string text;
            this.textBox.Text = text = this.popupTextBox.Text;
            this.editText = text;
            this.ClosePopup();
            this.textBox.Focus();
        }

        /// <summary>
        /// Static pass-through that sets a SlimDX Direct3D9 line's width; it touches no instance
        /// state of the editor.
        /// </summary>
        internal static void SetLineWidth(SlimDX.Direct3D9.Line line, float width, int key1, int key2)
        {
            line.Width = width;
        }

        /// <summary>
        /// Returns the Entete property of the given script object as is.
        /// </summary>
        internal static string GetScriptHeader(TORVITRO.Script.Script script, int key1, int key2)
        {
            return script.Entete;
        }

        /// <summary>
        /// Returns the adapter collection exposed by the given Direct3D object.
        /// </summary>
        internal static SlimDX.Direct3D9.AdapterCollection GetAdapters(SlimDX.Direct3D9.Direct3D direct3D, int key1, int key2)
        {
            return direct3D.Adapters;
        }
    }
}
