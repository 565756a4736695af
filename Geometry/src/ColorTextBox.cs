/*
 * Edits a WPF Color through a swatch, a text box and a browse button laid out in one three-column
 * grid that AttachToBorder puts into the host border. A value can change in two ways: pressing
 * Enter parses the typed text, and the browse button opens ColorPickerDialog. Both paths update
 * currentValue, repaint the swatch, raise OnValueChanged and then copy the value into
 * previousValue, which Escape restores. The browse button is shown only while the editor has focus
 * and is not read-only. Focus handlers coordinate through the isTextSelected and
 * browseButtonFocused flags.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;

namespace Geometry
{
    // Editor for a color value: a color swatch, a text box and a button that opens the color dialog.
    public class ColorTextBox : ValueEditor
    {
        private Border swatchBorder;
        private string displayText;
        private TextBox textBox;
        /// <summary>
        /// Makes sure the whole text is selected only once per focus visit. OnTextBoxLostFocus
        /// clears the flag so the next visit selects everything again.
        /// </summary>
        private bool isTextSelected = false;
        private Button browseButton;
        /// <summary>
        /// Lets OnTextBoxLostFocus keep the browse button visible while focus sits on the button
        /// itself.
        /// </summary>
        private bool browseButtonFocused = false;
        private Grid layoutGrid;

        public ColorTextBox(PageStrip strip) : base(strip)
        {
            this.textBox = new TextBox
            {
                Background = Brushes.Transparent,
                Padding = new Thickness(0),
                BorderThickness = new Thickness(0),
                VerticalAlignment = VerticalAlignment.Center
            };
            this.textBox.GotFocus += this.OnTextBoxGotFocus;
            this.textBox.LostFocus += this.OnTextBoxLostFocus;
            this.textBox.PreviewKeyDown += this.OnTextBoxPreviewKeyDown;
            this.textBox.HorizontalAlignment = HorizontalAlignment.Stretch;
            this.textBox.TextWrapping = TextWrapping.NoWrap;
            this.textBox.Margin = new Thickness(2, 0, 0, 0);
            // The text box spans columns 1 and 2, so it also lies under the browse button's
            // column.
            Grid.SetColumnSpan(this.textBox, 2);

            // The button starts hidden and is not a tab stop, so Tab skips it. Its width is half a
            // row height.
            this.browseButton = new Button
            {
                Content = (Canvas)strip.Resources["3_70"],
                Visibility = System.Windows.Visibility.Hidden,
                Width = strip.GetRowHeight() * 0.5,
                IsTabStop = false,
            };
            this.browseButton.Click += this.OnBrowseButtonClick;
            this.browseButton.GotFocus += this.OnBrowseButtonGotFocus;
            this.browseButton.LostFocus += this.OnBrowseButtonLostFocus;

            this.swatchBorder = new Border
            {
                BorderBrush = Brushes.White,
                BorderThickness = new Thickness(0.5),
                Width = strip.GetRowHeight(),
                Height = strip.GetRowHeight() - 6,
            };

            this.layoutGrid = new Grid
            {
                Margin = new Thickness(2, 0, 0, 0),
                Children = { this.swatchBorder, this.textBox, this.browseButton }
            };
            this.layoutGrid.ColumnDefinitions.Add(new ColumnDefinition());
            this.layoutGrid.ColumnDefinitions.Add(new ColumnDefinition());
            this.layoutGrid.ColumnDefinitions.Add(new ColumnDefinition());

            Grid.SetColumn(this.swatchBorder, 0);
            Grid.SetColumn(this.textBox, 1);
            Grid.SetColumn(this.browseButton, 2);

            // Size the columns.
            this.OnAttached();
        }

        // Resize the text box and the columns to the available width.
        public override void OnAttached()
        {
            // Width is GetContentHeight minus 4, minus the swatch and button widths, with a floor
            // of 1. With a content height of 200 and a row height of 20 (swatch 20, button 10),
            // the text box gets 166.
            this.textBox.Width = Math.Max(1d, this.context.GetContentHeight() - 4d - this.swatchBorder.Width - this.browseButton.Width);

            // Each column is fixed to its element's width, so column sizes follow whatever
            // OnAttached just computed.
            this.layoutGrid.ColumnDefinitions[0].Width = new GridLength(this.swatchBorder.Width);
            this.layoutGrid.ColumnDefinitions[1].Width = new GridLength(this.textBox.Width);
            this.layoutGrid.ColumnDefinitions[2].Width = new GridLength(this.browseButton.Width);
        }

        // Set the border when the item is added.
        public override void AttachToBorder(Border border)
        {
            base.AttachToBorder(border);
            border.Child = this.layoutGrid;
            // Widths are recomputed once the grid is placed in the border.
            this.OnAttached();
        }

        #region Events

        private void OnBrowseButtonLostFocus(object sender, RoutedEventArgs e)
        {
            this.browseButtonFocused = false;
        }

        private void OnBrowseButtonGotFocus(object sender, RoutedEventArgs e)
        {
            this.browseButtonFocused = true;
            this.browseButton.Visibility = System.Windows.Visibility.Visible;        
        }

        private void OnTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            this.isTextSelected = false;
            // Hides the button unless the button holds focus. OnBrowseButtonGotFocus also makes it
            // visible again whenever the button gains focus.
            if (!this.browseButtonFocused)
            {
                this.browseButton.Visibility = System.Windows.Visibility.Hidden;        
            }
            // Clears the selection and scrolls back to the start, so an unfocused box shows the
            // beginning of the text.
            this.textBox.SelectionStart = 0;
            this.textBox.SelectionLength = 0;
            this.textBox.ScrollToHome();
        }

        private void OnTextBoxGotFocus(object sender, RoutedEventArgs e)
        {
            // Select-all runs only on the first GotFocus of a visit.
            if (!this.isTextSelected)
            {
                this.isTextSelected = true;
                this.textBox.SelectionStart = 0;
                this.textBox.SelectionLength = this.textBox.Text.Length;
            }
            // Read-only editors never show the browse button when focused.
            if (!this.isReadOnly)
                this.browseButton.Visibility = System.Windows.Visibility.Visible;
        }

        // Show the name of a known color.
        private void ShowColorName()
        {
            // Compares the value with each named color by index and shows the matching name from
            // GetColorNames at the same index. If nothing matches, the ToString text set by
            // UpdateDisplay stays in the box.
            for (int i = 0; i < ObjectConverter.GetNamedColors().Length; i++)
            {
                if ((Color)this.currentValue == ObjectConverter.GetNamedColors()[i])
                {
                    this.textBox.Text = ObjectConverter.GetColorNames()[i];
                    return;
                }
            }
            return;
        }

        // Show the current value.
        protected override void UpdateDisplay()
        {
            this.displayText = this.currentValue.ToString();
            this.textBox.Text = this.displayText;

            // Sets the baseline that Escape in OnTextBoxPreviewKeyDown restores.
            this.previousValue = this.currentValue;
            this.swatchBorder.Background = new SolidColorBrush((Color)this.currentValue);
            this.ShowColorName();
        }

        public override void OnDetached()
        {
            if (this.browseButton.Visibility == System.Windows.Visibility.Visible)
            {
                this.browseButton.Visibility = System.Windows.Visibility.Hidden;
            }
            base.OnDetached();
        }

        // Change the Font.
        public override void ApplyFontFamily(FontFamily fontFamily)
        {
            base.ApplyFontFamily(fontFamily);
            this.textBox.FontFamily = fontFamily;
            this.textBox.InvalidateVisual();
        }

        // Enable / Disable
        protected override void UpdateEnabledState()
        {
            this.textBox.IsReadOnly = this.isReadOnly;

            // Leaving read-only state shows the button straight away, whatever the focus.
            this.browseButton.Visibility = this.isReadOnly ? System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible;
        }

        // Focus the text box.
        public override void FocusEditor()
        {
            this.textBox.Focus();
        }

        #endregion

        private void OnTextBoxPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape shows previousValue's ToString text, not the color name, and does not
                // change currentValue or raise OnValueChanged.
                this.displayText = this.previousValue.ToString();
                this.textBox.Text = this.displayText;
            }
            else
            {
                // Enter parses only when the text differs from currentValue.ToString(). If
                // ShowColorName has put a name in the box, the two differ, so pressing Enter
                // parses the name again.
                if (e.Key == Key.Enter && this.currentValue.ToString() != this.textBox.Text)
                {
                    this.displayText = this.textBox.Text;
                    // The current color is passed along with the typed text.
                    this.currentValue = ObjectConverter.ParseColor(this.displayText, (Color)this.currentValue);
                    this.swatchBorder.Background = new SolidColorBrush((Color)this.currentValue);
                    // The event is raised before previousValue is updated, so handlers run while
                    // previousValue still holds the old color.
                    this.OnValueChanged(EventArgs.Empty);
                    this.previousValue = this.currentValue;
                }
            }
        }

        private void OnBrowseButtonClick(object sender, RoutedEventArgs e)
        {
            var colordlg = new ColorPickerDialog();
            colordlg.SetSelectedColor((Color)this.currentValue);

            // The dialog opens at the border's top-left screen point.
            var pt = this.border.PointToScreen(new Point(0, 0));

            var dx = pt.X;
            var dy = pt.Y;
            // Shifts the dialog left or up so it stays inside the work area's right and bottom
            // edges. With pt.X of 1800, a dialog 300 wide and a work-area right edge of 1920, the
            // overshoot is 180, so Left becomes 1620.
            if (pt.X + colordlg.Width > SystemParameters.WorkArea.Right)
                dx -= pt.X + colordlg.Width - SystemParameters.WorkArea.Right;
            if (pt.Y + colordlg.Height > SystemParameters.WorkArea.Bottom)
                dy -= pt.Y + colordlg.Height - SystemParameters.WorkArea.Bottom;
            colordlg.Left = dx;
            colordlg.Top = dy;

            colordlg.ShowDialog();

            // A cancelled or closed dialog leaves the value, text and swatch untouched.
            if (colordlg.DialogResult == true)
            {
                this.currentValue = colordlg.GetSelectedColor();
                this.displayText = this.currentValue.ToString();
                this.textBox.Text = this.displayText;
                this.browseButton.Visibility = System.Windows.Visibility.Hidden;
                this.swatchBorder.Background = new SolidColorBrush((Color)this.currentValue);
                this.OnValueChanged(EventArgs.Empty);
                this.previousValue = this.currentValue;
            }
        }

        internal static Type ResolveType(RuntimeTypeHandle handle, int key1, int key2)
        {
            // Resolves the runtime handle through Type.GetTypeFromHandle.
            return Type.GetTypeFromHandle(handle);
        }

        /// <summary>
        /// key1 XOR key2 of 89 removes count characters at start; any other (88) takes them.
        /// </summary>
        internal static string SubstringOrRemove(string text, int start, int count, int key1, int key2)
        {
            // For "abcdef" with start 1 and count 2, keys whose XOR is 89 return "adef", and any
            // other keys return "bc".
            switch (key2 ^ key1)
            {
                case 89:
                    return text.Remove(start, count);
                default:
                    return text.Substring(start, count);
            }
        }
    }
}
