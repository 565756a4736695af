/*
 * Edits a single-line text value inside a border: a borderless TextBox spans a two-column grid,
 * and a small button over its right end opens a modal, top-most window with a larger TextBox.
 * There are three commit paths: losing focus, Return in the inline box, and Ctrl+Return in the
 * popup. Each writes the text to currentValue, calls OnValueChanged only when the text differs,
 * and then records it as previousValue so Escape can restore it. The popup's OK button only copies
 * text into the inline box, so the value is committed later by one of those paths. The popup
 * window and its controls are rebuilt on every button click and torn down by ClosePopupWindow.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Geometry
{
    public class PopupTextEditor : ValueEditor
    {
        /// <summary>
        /// Holds the text last written by a commit, OK, Escape or UpdateDisplay, and is copied into
        /// previousValue after OnValueChanged returns.
        /// </summary>
        private string editedText;

        private TextBox textBox;

        /// <summary>
        /// Set on the first GotFocus and cleared on LostFocus, so select-all happens once per focus
        /// session rather than on every repeated GotFocus.
        /// </summary>
        private bool isFocused;

        private Button popupButton;

        /// <summary>
        /// While true, LostFocus on the inline box skips both hiding the button and committing the
        /// text.
        /// </summary>
        private bool popupButtonFocused;

        private TextBox popupTextBox;

        /// <summary>
        /// True between a LeftCtrl/RightCtrl key-down and key-up in the popup TextBox, and it
        /// decides whether Return commits or inserts text.
        /// </summary>
        private bool modifierHeld;

        private Window popupWindow;

        private FrameworkElement popupContent;

        private Button popupOkButton;

        private Button popupCancelButton;

        private Grid layoutGrid;

        public PopupTextEditor(PageStrip strip) : base(strip)
        {
            this.textBox = new TextBox();
            this.textBox.Background = ColorBrushList.CreateBrush(638, 583);
            this.textBox.Padding = new Thickness(0);
            this.textBox.BorderThickness = new Thickness(0);
            this.textBox.VerticalContentAlignment = VerticalAlignment.Center;
            this.textBox.GotFocus += new RoutedEventHandler(this.OnTextBoxGotFocus);
            this.textBox.LostFocus += new RoutedEventHandler(this.OnTextBoxLostFocus);
            this.textBox.PreviewKeyUp += new KeyEventHandler(this.OnTextBoxPreviewKeyUp);
            this.textBox.TextWrapping = TextWrapping.NoWrap;
            // Spanning both columns makes the button overlap the box's right end instead of
            // narrowing it.
            Grid.SetColumnSpan(this.textBox, 2);
            this.popupButton = new Button();
            Canvas buttonImage = (Canvas)ElementSearch.CloneFromXaml((Canvas)ToolpathSimulator.GetResourceItem(ScriptBlock.GetResources(strip, 670, 746), StringDecoder.DecodeString2(417595752), 865, 831));
            this.popupButton.Content = buttonImage;
            this.popupButton.Click += new RoutedEventHandler(this.OnPopupButtonClick);
            // The button starts hidden and is shown when the inline box gets focus, unless the
            // editor is read-only.
            this.popupButton.Visibility = Visibility.Hidden;
            this.popupButton.GotFocus += new RoutedEventHandler(this.OnPopupButtonGotFocus);
            this.popupButton.LostFocus += new RoutedEventHandler(this.OnPopupButtonLostFocus);
            // Half the strip's row height, and OnAttached reuses this width to size both grid
            // columns.
            this.popupButton.Width = strip.GetRowHeight() * 0.5;
            // Keeps Tab moving between editors without stopping on the button.
            this.popupButton.IsTabStop = false;
            this.layoutGrid = new Grid();
            this.layoutGrid.Margin = new Thickness(2, 0, 0, 0);
            this.layoutGrid.Children.Add(this.textBox);
            this.layoutGrid.Children.Add(this.popupButton);
            this.layoutGrid.ColumnDefinitions.Add(new ColumnDefinition());
            this.layoutGrid.ColumnDefinitions.Add(new ColumnDefinition());
            Grid.SetColumn(this.textBox, 0);
            Grid.SetColumn(this.popupButton, 1);
            // Called last because the column sizing reads popupButton.Width, which is assigned
            // above.
            this.OnAttached();
        }

        public override void OnAttached()
        {
            this.textBox.HorizontalAlignment = HorizontalAlignment.Stretch;
            // Example: a content height of 100 and a button width of 10 give 100 - 10 - 4 = 86 for
            // the first column, and Math.Max keeps it at 1 or more when the content height is
            // smaller than the button plus margin.
            this.layoutGrid.ColumnDefinitions[0].Width = new GridLength(Math.Max(1.0, this.context.GetContentHeight() - this.popupButton.Width - 4.0));
            this.layoutGrid.ColumnDefinitions[1].Width = new GridLength(this.popupButton.Width);
        }

        public override void AttachToBorder(Border border)
        {
            base.AttachToBorder(border);
            // The grid replaces whatever child the border held.
            border.Child = this.layoutGrid;
        }

        private void CreatePopupWindow()
        {
            // The content is cloned from a resource template on each call, so every popup gets
            // fresh controls, and the named TextBox, OK and Cancel buttons are then looked up
            // inside this clone.
            this.popupContent = (FrameworkElement)ElementSearch.CloneFromXaml((FrameworkElement)ToolpathSimulator.GetResourceItem(ScriptBlock.GetResources(this.context, 656, 740), StringDecoder.DecryptString2(920046825), 958, 992));
            this.popupWindow = new Window();
            this.popupWindow.Topmost = true;
            this.popupWindow.WindowStartupLocation = WindowStartupLocation.Manual;
            this.popupWindow.ShowInTaskbar = false;
            // The window style is picked from a substring test on the upper-cased system
            // description: ToolWindow on a match, borderless otherwise.
            if (SystemInfo.GetDescription().ToUpper().Contains(StringDecoder.DecodeString4(978986940)))
            {
                this.popupWindow.WindowStyle = WindowStyle.ToolWindow;
            }
            else
            {
                this.popupWindow.WindowStyle = WindowStyle.None;
            }
            this.popupWindow.KeyDown += new KeyEventHandler(this.OnPopupWindowKeyDown);
            this.popupWindow.Content = this.popupContent;
            this.popupTextBox = (TextBox)ElementSearch.FindNamedElement(this.popupWindow, StringDecoder.DecryptString2(920046824));
            this.popupTextBox.KeyDown += new KeyEventHandler(this.OnPopupTextBoxKeyDown);
            this.popupTextBox.PreviewKeyUp += new KeyEventHandler(this.OnPopupTextBoxPreviewKeyUp);
            this.popupOkButton = (Button)ElementSearch.FindNamedElement(this.popupWindow, StringDecoder.DecodeString3(1596659622));
            this.popupCancelButton = (Button)ElementSearch.FindNamedElement(this.popupWindow, StringDecoder.DecryptString2(920046827));
            this.popupOkButton.Click += new RoutedEventHandler(this.OnPopupOkClick);
            this.popupCancelButton.Click += new RoutedEventHandler(this.OnPopupCancelClick);
            string okText = DocumentManager.Instance.Lookup(StringDecoder.DecodeString2(417595468));
            // A looked-up caption replaces the template's button content only when it differs from
            // the compared string, and otherwise the template's own content stays.
            if (okText != StringDecoder.DecodeString3(1596659444))
            {
                this.popupOkButton.Content = okText;
            }
            string cancelText = DocumentManager.Instance.Lookup(StringDecoder.DecryptString3(871139942));
            if (cancelText != StringDecoder.DecryptString(428062797))
            {
                this.popupCancelButton.Content = cancelText;
            }
        }

        private void OnPopupWindowKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                // Ctrl+Space toggles between borderless and tool-window style and changes
                // this.Height by 20 each way, and it only marks the key handled when Ctrl is held.
                if ((System.Windows.Input.Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                {
                    if (this.popupWindow.WindowStyle == WindowStyle.None)
                    {
                        this.popupWindow.WindowStyle = WindowStyle.ToolWindow;
                        this.Height += 20;
                    }
                    else if (!SystemInfo.GetDescription().ToUpper().Contains(StringDecoder.DecodeString(1390533296)))
                    {
                        this.popupWindow.WindowStyle = WindowStyle.None;
                        this.Height -= 20;
                    }
                    e.Handled = true;
                }
            }
        }

        private void ClosePopupWindow()
        {
            // Handlers are detached before closing so the discarded controls no longer call into
            // this editor, and clearing Content releases the cloned tree from the window.
            this.popupOkButton.Click -= new RoutedEventHandler(this.OnPopupOkClick);
            this.popupCancelButton.Click -= new RoutedEventHandler(this.OnPopupCancelClick);
            this.popupTextBox.KeyDown -= new KeyEventHandler(this.OnPopupTextBoxKeyDown);
            this.popupTextBox.PreviewKeyUp -= new KeyEventHandler(this.OnPopupTextBoxPreviewKeyUp);
            this.popupWindow.Content = null;
            this.popupWindow.Close();
        }

        private void OnPopupButtonLostFocus(object sender, RoutedEventArgs e)
        {
            this.popupButtonFocused = false;
        }

        private void OnPopupButtonGotFocus(object sender, RoutedEventArgs e)
        {
            this.popupButtonFocused = true;
            this.popupButton.Visibility = Visibility.Visible;
        }

        private void OnTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            string text;
            this.isFocused = false;
            // If the popup button has focus, the edit stays pending and the button stays visible.
            if (!this.popupButtonFocused)
            {
                this.popupButton.Visibility = Visibility.Hidden;
                // This is a string content comparison, so retyping the same text does not count as
                // a change. The order matters: OnValueChanged runs before previousValue is
                // updated, so handlers still see the old previousValue.
                if ((string)this.currentValue != this.textBox.Text)
                {
                    this.editedText = (text = this.textBox.Text);
                    this.currentValue = text;
                    this.OnValueChanged(EventArgs.Empty);
                    this.previousValue = this.editedText;
                }
            }
            // The caret and scroll are reset so an unfocused box shows the start of long text.
            this.textBox.SelectionStart = 0;
            this.textBox.SelectionLength = 0;
            this.textBox.ScrollToHome();
        }

        private void OnTextBoxGotFocus(object sender, RoutedEventArgs e)
        {
            if (!this.isFocused)
            {
                this.isFocused = true;
                this.textBox.SelectionStart = 0;
                this.textBox.SelectionLength = this.textBox.Text.Length;
            }
            if (!this.isReadOnly)
            {
                this.popupButton.Visibility = Visibility.Visible;
            }
        }

        protected override void UpdateDisplay()
        {
            // Pushes currentValue into the box and also resets previousValue, so Escape then
            // reverts to the value last displayed.
            this.editedText = (string)this.currentValue;
            this.textBox.Text = this.editedText;
            this.previousValue = this.editedText;
        }

        public override void ApplyFontFamily(FontFamily fontFamily)
        {
            base.ApplyFontFamily(fontFamily);
            this.textBox.FontFamily = fontFamily;
            this.textBox.InvalidateVisual();
        }

        protected override void UpdateEnabledState()
        {
            this.textBox.IsReadOnly = this.isReadOnly;
            // Unlike the focus handlers, this shows the button whenever the editor is editable,
            // even without focus.
            this.popupButton.Visibility = this.isReadOnly ? Visibility.Hidden : Visibility.Visible;
        }

        public override void FocusEditor()
        {
            this.textBox.Focus();
        }

        private void OnTextBoxPreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Escape reverts the text and currentValue to previousValue without calling
            // OnValueChanged, so listeners are not told about the revert.
            if (e.Key == Key.Escape)
            {
                string previous;
                this.textBox.Text = previous = (string)this.previousValue;
                this.editedText = previous;
                this.currentValue = previous;
                return;
            }
            // Return commits exactly as LostFocus does but leaves focus, selection and button
            // visibility unchanged.
            if (e.Key == Key.Return)
            {
                if ((string)this.currentValue != this.textBox.Text)
                {
                    string text;
                    this.currentValue = text = this.textBox.Text;
                    this.editedText = text;
                    this.OnValueChanged(EventArgs.Empty);
                    this.previousValue = this.editedText;
                }
                return;
            }
        }

        private void OnPopupButtonClick(object sender, RoutedEventArgs e)
        {
            this.CreatePopupWindow();
            // The popup starts from the inline box's current, possibly uncommitted, text.
            this.popupTextBox.Text = this.textBox.Text;
            RegistryMeshList.ApplyDimension(this.popupWindow, 200d, 692, 761);
            RegistryMeshList.ApplyDimension(this.popupWindow, 200d, 998, 936);
            // The popup is placed at the border's top-left in screen coordinates, then shifted
            // left or up by any overflow past the work area. Example: X 1800, width 200 and right
            // edge 1920 overflow by 80, which gives Left 1720.
            Point origin = this.border.PointToScreen(new Point(0, 0));
            double left = origin.X;
            double top = origin.Y;
            if (origin.X + this.popupWindow.Width > System.Windows.SystemParameters.WorkArea.Right)
            {
                left = left - (origin.X + this.popupWindow.Width - System.Windows.SystemParameters.WorkArea.Right);
            }
            if (origin.Y + this.popupWindow.Height > System.Windows.SystemParameters.WorkArea.Bottom)
            {
                top = top - (origin.Y + this.popupWindow.Height - System.Windows.SystemParameters.WorkArea.Bottom);
            }
            this.popupWindow.Left = left;
            this.popupWindow.Top = top;
            // Blocks until ClosePopupWindow closes the window from Escape, Ctrl+Return, OK or
            // Cancel.
            this.popupWindow.ShowDialog();
        }

        private void OnPopupTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape discards the popup text and leaves the inline box and value as they were.
                this.ClosePopupWindow();
                this.textBox.Focus();
            }
            if (e.Key == Key.Return)
            {
                if (this.modifierHeld)
                {
                    string text;
                    // Unlike OK, this path also commits currentValue directly, raising
                    // OnValueChanged when the text differs.
                    bool changed = (string)this.currentValue != this.popupTextBox.Text;
                    this.textBox.Text = text = this.popupTextBox.Text;
                    this.editedText = text;
                    this.currentValue = text;
                    if (changed)
                    {
                        this.OnValueChanged(EventArgs.Empty);
                        this.previousValue = this.editedText;
                    }
                    this.ClosePopupWindow();
                    this.textBox.Focus();
                }
                else
                {
                    // Without Ctrl, Return splices the decoded string in at the caret and moves
                    // the caret two positions forward. Example: caret 3 in "abcdef" gives "abc"
                    // plus the inserted string plus "def", with the caret at 5.
                    int caret = this.popupTextBox.SelectionStart;
                    string text = this.popupTextBox.Text.Substring(0, this.popupTextBox.SelectionStart) + StringDecoder.DecodeString4(978986911) + this.popupTextBox.Text.Substring(this.popupTextBox.SelectionStart);
                    this.popupTextBox.Text = text;
                    this.popupTextBox.SelectionStart = caret + 2;
                }
            }
            // Both LeftCtrl and RightCtrl set the flag, and the preview key-up handler clears it for
            // the same two keys. The flag therefore tracks only those keys, not
            // Keyboard.Modifiers.
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                this.modifierHeld = true;
            }
        }

        private void OnPopupTextBoxPreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LeftCtrl)
            {
                this.modifierHeld = false;
                return;
            }
            if (e.Key == Key.RightCtrl)
            {
                this.modifierHeld = false;
                return;
            }
        }

        private void OnPopupCancelClick(object sender, RoutedEventArgs e)
        {
            // Cancel leaves both the inline text and the value untouched.
            this.ClosePopupWindow();
            this.textBox.Focus();
        }

        private void OnPopupOkClick(object sender, RoutedEventArgs e)
        {
            string text;
            // OK updates the inline box and editedText but not currentValue, so a later Return or
            // LostFocus sees a difference and commits it.
            this.textBox.Text = text = this.popupTextBox.Text;
            this.editedText = text;
            this.ClosePopupWindow();
            this.textBox.Focus();
        }

        internal static void SetWindowLeft(Window window, double left, int unused1, int unused2)
        {
            // Assigns the window's Left position directly from the given value.
            window.Left = left;
        }
    }
}
