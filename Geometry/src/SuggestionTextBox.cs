/*
 * A WPF value editor that edits an array value whose element 0 is the current value and whose
 * later elements are the offered choices. UpdateDisplay shows element 0 in a text box, and a
 * drop-down button overlaid on the text box's right end opens a modal popup window listing
 * elements 1 onward. Picking from that list, pressing Enter in the text box, or refocusing a
 * read-only box after the list selection moved writes the chosen object into element 0 in place
 * and raises OnValueChanged. The list box and initialIndex come from the most recent BuildPopup,
 * so the Enter and focus paths only act after the popup has been opened once.
 */
#pragma warning disable 1591

namespace Geometry
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    public class SuggestionTextBox : ValueEditor
    {
        /// <summary>
        /// Mirrors the text last shown or committed, kept in step with textBox.Text whenever
        /// element 0 is written or restored.
        /// </summary>
        private string text;
        
        private TextBox textBox;
        
        /// <summary>
        /// Set only on the first focus of an editable text box, so the select-all in
        /// OnTextBoxGotFocus runs once per focus visit; cleared on lost focus.
        /// </summary>
        private bool isFocused;
        
        private Button dropDownButton;
        
        /// <summary>
        /// Lets OnTextBoxLostFocus leave the drop-down button visible when the button already holds
        /// focus.
        /// </summary>
        private bool isButtonFocused;
        
        /// <summary>
        /// Found by name inside each popup built by BuildPopup; it stays null until the drop-down
        /// has been opened, and the Enter and focus commit paths test for that.
        /// </summary>
        private ListBox listBox;
        
        private Window popupWindow;
        
        private FrameworkElement popupContent;
        
        /// <summary>
        /// Index in the list of the text of element 0 when the popup was built, or -1 if no choice
        /// has that text; OnTextBoxGotFocus compares it with the current selection to detect a
        /// change.
        /// </summary>
        private int initialIndex;
        
        private Grid grid;
        
        public SuggestionTextBox(PageStrip owner) : 
                base(owner)
        {
            this.textBox = new TextBox();
            this.textBox.Background = ColorBrushList.CreateBrush(949, 908);
            this.textBox.Padding = new Thickness(0D);
            this.textBox.BorderThickness = new Thickness(0D);
            this.textBox.VerticalContentAlignment = VerticalAlignment.Center;
            this.textBox.GotFocus += new RoutedEventHandler(this.OnTextBoxGotFocus);
            this.textBox.LostFocus += new RoutedEventHandler(this.OnTextBoxLostFocus);
            this.textBox.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(this.OnTextBoxKeyDown);
            this.textBox.TextWrapping = TextWrapping.NoWrap;
            // The text box spans both columns, so the button in column 1 sits over its right end
            // instead of shrinking it.
            Grid.SetColumnSpan(this.textBox, 2);
            this.dropDownButton = new Button();
            // The icon is cloned from the owner's resource because a WPF element can have only one
            // parent, and each editor needs its own copy.
            Canvas icon = ((Canvas)(ElementSearch.CloneFromXaml(((Canvas)(owner.Resources[StringDecoder.DecodeString2(417595752)])))));
            this.dropDownButton.Content = icon;
            this.dropDownButton.Click += new RoutedEventHandler(this.OnDropDownClick);
            // Hidden until focus arrives; the focus handlers show it only when HasChoices is true.
            this.dropDownButton.Visibility = Visibility.Hidden;
            this.dropDownButton.GotFocus += new RoutedEventHandler(this.OnButtonGotFocus);
            this.dropDownButton.LostFocus += new RoutedEventHandler(this.OnButtonLostFocus);
            this.dropDownButton.Width = (owner.GetRowHeight() * 0.5D);
            // Keeps Tab moving between editors without stopping on the button.
            this.dropDownButton.IsTabStop = false;
            this.grid = new Grid();
            this.grid.Margin = new Thickness(2D, 0D, 0D, 0D);
            this.grid.Children.Add(this.textBox);
            this.grid.Children.Add(this.dropDownButton);
            this.grid.ColumnDefinitions.Add(new ColumnDefinition());
            this.grid.ColumnDefinitions.Add(new ColumnDefinition());
            Grid.SetColumn(this.textBox, 0);
            Grid.SetColumn(this.dropDownButton, 1);
            // Sizes the grid columns right away, because the button width is fixed only after it
            // has been set from the owner's row height.
            this.OnAttached();
        }

        public override void OnAttached()
        {
            this.textBox.HorizontalAlignment = HorizontalAlignment.Stretch;
            // Column 0 takes the content height less the button width less 4, but never under 1;
            // for example, 100 minus 10 minus 4 gives 86, while a content height of 8 would give
            // 1.
            this.grid.ColumnDefinitions[0].Width = new GridLength(Math.Max(1D, this.context.GetContentHeight() - this.dropDownButton.Width - 4D));
            this.grid.ColumnDefinitions[1].Width = new GridLength(this.dropDownButton.Width);
        }

        public override void AttachToBorder(Border border)
        {
            base.AttachToBorder(border);
            border.Child = this.grid;
        }

        private bool HasChoices()
        {
            // True only when the array holds element 0 plus at least two choices, for example
            // ["Red", "Red", "Green"] of length 3; a single choice gives no drop-down.
            return (((Array)(this.currentValue)).Length >= 3);
        }

        private void BuildPopup()
        {
            Array values = ((Array)(this.currentValue));
            if (!this.HasChoices())
            {
                return;
            }

            // The popup content is cloned afresh from the resource on every build, so each
            // drop-down click gets a new window and a new list.
            this.popupContent = ((FrameworkElement)(ElementSearch.CloneFromXaml(((FrameworkElement)(this.context.Resources[StringDecoder.DecryptString3(871139941)])))));
            this.popupWindow = new Window();
            this.popupWindow.Topmost = true;
            this.popupWindow.WindowStartupLocation = WindowStartupLocation.Manual;
            this.popupWindow.ShowInTaskbar = false;
            this.popupWindow.WindowStyle = System.Windows.WindowStyle.None;
            // On platforms whose name contains a particular marker, the popup uses a tool-window
            // frame instead of no frame.
            if (Metrics.GetPlatformName().ToUpper().Contains(StringDecoder.DecodeString2(417595507)))
            {
                this.popupWindow.WindowStyle = System.Windows.WindowStyle.ToolWindow;
            }

            MeasureRecord.SwapKeyHandler(this.popupWindow, new System.Windows.Input.KeyEventHandler(this.OnPopupKeyDown), 928, 995);
            this.popupWindow.Content = this.popupContent;
            this.listBox = ((ListBox)(ElementSearch.FindNamedElement(this.popupWindow, StringDecoder.DecryptString3(871139940))));
            this.listBox.Items.Clear();
            // Starts at 1 to skip element 0. Each item shows the choice's ToString text but keeps
            // the object itself in Tag, which GetTagAt later returns for storing back into the
            // array.
            for (int valueIndex = 1; valueIndex < values.Length; valueIndex++)
            {
                System.Windows.Controls.ListBoxItem ListBoxItem1 = new System.Windows.Controls.ListBoxItem();
                TextBlock tb = new TextBlock();
                tb.Text = values.GetValue(valueIndex).ToString();
                tb.Height = this.MeasureItemHeight();
                tb.VerticalAlignment = VerticalAlignment.Center;
                ListBoxItem1.Content = tb;
                this.listBox.Items.Add(ListBoxItem1);
                ListBoxItem1.Tag = values.GetValue(valueIndex);
            }

            // Matches by text, so with ["Red", "Red", "Green"] the list holds Red and Green and
            // the initial selection is index 0.
            this.initialIndex = this.IndexOfText(values.GetValue(0).ToString());
            this.listBox.SelectedIndex = this.initialIndex;
        }

        private void OnPopupKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Ctrl+Space toggles the popup between no frame and a tool-window frame, changing
            // Height by 20 in step with the frame; on platforms whose name contains the marker,
            // the frame is not removed.
            if (e.Key == Key.Space)
            {
                if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                {
                    if (this.popupWindow.WindowStyle == System.Windows.WindowStyle.None)
                    {
                        this.popupWindow.WindowStyle = System.Windows.WindowStyle.ToolWindow;
                        this.Height += 20D;
                    }
                    else if (!Metrics.GetPlatformName().ToUpper().Contains(StringDecoder.DecodeString4(978986940)))
                    {
                        this.popupWindow.WindowStyle = System.Windows.WindowStyle.None;
                        this.Height -= 20D;
                    }

                    e.Handled = true;
                }
            }
        }

        private void ClosePopup()
        {
            if (this.popupWindow != null)
            {
                // Clearing Content before Close detaches the cloned tree from the window. Closing
                // ends the ShowDialog call in OnDropDownClick, which then removes the list
                // handlers.
                this.popupWindow.Content = null;
                this.popupWindow.Close();
                this.dropDownButton.Visibility = Visibility.Hidden;
            }
        }

        private int IndexOfText(String text)
        {
            // The counter starts at -1 and is raised before each compare, so the first item
            // reports 0; when no item's text matches, -1 comes back, which leaves the list with no
            // selection.
            int a = -1;
            foreach (System.Windows.Controls.ListBoxItem b in this.listBox.Items)
            {
                a += 1;
                if (((System.Windows.Controls.TextBlock)(b.Content)).Text == text)
                {
                    return a;
                }
            }

            return -1;
        }

        private Object GetTagAt(int index)
        {
            // Expects a valid index into the current list; callers pass the list box's
            // SelectedIndex.
            System.Windows.Controls.ListBoxItem a = ((System.Windows.Controls.ListBoxItem)(this.listBox.Items[index]));
            return a.Tag;
        }

        private double MeasureItemHeight()
        {
            String sample = StringDecoder.DecryptString(428063049);
            // Measures a sample string at the editor's font with the size scaled by four thirds;
            // the item height is the text height plus 3 pixels.
            System.Windows.Media.FormattedText fmtTxt = new System.Windows.Media.FormattedText(sample, CultureInfo.GetCultureInfo(StringDecoder.DecodeString2(417595755)), System.Windows.FlowDirection.LeftToRight, new Typeface(this.FontFamily.Source), this.FontSize * 1.3333333333333333, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 180, 180, 180)));
            return fmtTxt.Height + 3;
        }

        private void OnButtonLostFocus(object sender, RoutedEventArgs e)
        {
            this.isButtonFocused = false;
        }

        private void OnButtonGotFocus(object sender, RoutedEventArgs e)
        {
            this.isButtonFocused = true;
            if (this.HasChoices())
            {
                this.dropDownButton.Visibility = Visibility.Visible;
            }
        }

        private void OnTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            this.isFocused = false;
            // Keeps the button shown when focus has just moved onto it; otherwise it hides again.
            if (!this.isButtonFocused)
            {
                this.dropDownButton.Visibility = Visibility.Hidden;
            }

            // Clears the selection and scrolls to the start so the unfocused box shows the
            // beginning of its text.
            this.textBox.SelectionStart = 0;
            this.textBox.SelectionLength = 0;
            this.textBox.ScrollToHome();
        }

        private void OnTextBoxGotFocus(object sender, RoutedEventArgs e)
        {
            if (!this.isFocused)
            {
                // An editable box selects all its text on entry, so typing replaces it.
                if (!this.textBox.IsReadOnly)
                {
                    this.isFocused = true;
                    this.textBox.SelectionStart = 0;
                    this.textBox.SelectionLength = this.textBox.Text.Length;
                }
                else if ((this.listBox != null)
                            && (this.initialIndex != this.listBox.SelectedIndex))
                {
                    this.text = this.textBox.Text;
                    Array arr = ((Array)(this.currentValue));
                    arr.SetValue(this.GetTagAt(this.listBox.SelectedIndex), 0);
                    this.OnValueChanged(EventArgs.Empty);
                    this.previousValue = this.currentValue;
                }
            }

            if (this.HasChoices())
            {
                this.dropDownButton.Visibility = Visibility.Visible;
            }
        }

        protected override void UpdateDisplay()
        {
            Array arr = ((Array)(this.currentValue));
            // Element 0 is the displayed value, whatever the choices are.
            this.text = arr.GetValue(0).ToString();
            this.textBox.Text = this.text;
            this.previousValue = this.currentValue;
            if (!this.HasChoices())
            {
                // With fewer than two choices the button is collapsed, not just hidden.
                this.dropDownButton.Visibility = Visibility.Collapsed;
            }
        }

        public override void OnDetached()
        {
            // A visible button is hidden before detaching so it does not stay shown on a detached
            // editor.
            if (this.dropDownButton.Visibility == Visibility.Visible)
            {
                this.dropDownButton.Visibility = Visibility.Hidden;
            }

            base.OnDetached();
        }

        public override void ApplyFontFamily(System.Windows.Media.FontFamily fontFamily)
        {
            base.ApplyFontFamily(fontFamily);
            this.textBox.FontFamily = fontFamily;
            // Forces a redraw so the new font shows at once.
            this.textBox.InvalidateVisual();
        }

        protected override void UpdateEnabledState()
        {
            // Read-only state also hides the button, so UpdateEnabledState and the focus handlers
            // both decide its visibility, whichever runs last.
            this.textBox.IsReadOnly = base.isReadOnly;
            this.dropDownButton.Visibility = (base.isReadOnly ? Visibility.Hidden : Visibility.Visible);
        }

        public override void FocusEditor()
        {
            this.textBox.Focus();
        }

        private void OnTextBoxKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Escape restores the text box to element 0 of previousValue, undoing typing that was
            // not yet committed.
            if (e.Key == Key.Escape)
            {
                Array arr = ((Array)(this.previousValue));
                this.text = arr.GetValue(0).ToString();
                this.textBox.Text = this.text;
            }
            else
            {
                if (e.Key == Key.Return)
                {
                    // Enter commits only when a popup list exists and the text differs from the
                    // previous element 0. What is stored is the Tag of the list's selected item,
                    // not the typed text.
                    if ((this.listBox != null)
                            && (Convert.ToString(((Array)(this.previousValue)).GetValue(0)) != this.textBox.Text))
                    {
                        this.text = this.textBox.Text;
                        Array arr = ((Array)(this.currentValue));
                        arr.SetValue(this.GetTagAt(this.listBox.SelectedIndex), 0);
                        this.OnValueChanged(EventArgs.Empty);
                        this.previousValue = this.currentValue;
                    }
                }
            }
        }

        private void OnDropDownClick(object sender, RoutedEventArgs e)
        {
            // A new popup is built on every click; when there are no choices, BuildPopup leaves
            // popupWindow unset and the click does nothing more.
            this.BuildPopup();
            if (!this.HasChoices() || (this.popupWindow == null))
            {
                return;
            }

            // Selection follows the text box's current text, which may differ from the
            // initialIndex found at build time.
            this.listBox.SelectedIndex = this.IndexOfText(this.textBox.Text);
            RegistryMeshList.ApplyDimension(this.popupWindow, 200D, 554, 615);
            RegistryMeshList.ApplyDimension(this.popupWindow, 200D, 832, 782);
            // For short lists the window is fitted to its items: item height times count plus 20,
            // plus the window's and the list's top and bottom borders. With 5 items of 19 pixels
            // that is 95 + 20 = 115 before borders, and one platform adds another 20.
            if ((this.listBox.Items.Count < 20) && this.listBox.HasItems)
            {
                System.Windows.Controls.ListBoxItem firstItem = ((System.Windows.Controls.ListBoxItem)(this.listBox.Items[0]));
                System.Windows.Controls.TextBlock firstBlock = ((System.Windows.Controls.TextBlock)(firstItem.Content));
                double size = (firstBlock.Height * this.listBox.Items.Count) + 20D;
                size = size + this.popupWindow.BorderThickness.Bottom;
                size = size + this.popupWindow.BorderThickness.Top;
                size = size + this.listBox.BorderThickness.Top;
                RegistryMeshList.ApplyDimension(this.popupWindow, (size + this.listBox.BorderThickness.Bottom), 462, 384);
                if (Metrics.GetPlatformName().ToUpper().Contains(StringDecoder.DecryptString(428062793)))
                {
                    RegistryMeshList.ApplyDimension(this.popupWindow, this.popupWindow.Height + 20D, 278, 344);
                }
            }

            double maxWidth = 0D;
            // Widths are measured over every element, element 0 included. The window gets the
            // widest label plus 50 but at least 100, so a widest label of 30 gives 100 and one of
            // 80 gives 130.
            foreach (object item in (this.currentValue as Array))
            {
                string label = item.ToString();
                System.Windows.Media.FormattedText measured = new System.Windows.Media.FormattedText(label, AppPaths.GetCulture(), System.Windows.FlowDirection.LeftToRight, new Typeface(this.popupWindow.FontFamily.Source), this.popupWindow.FontSize, this.popupWindow.Foreground);
                maxWidth = Math.Max(maxWidth, measured.Width);
            }

            RegistryMeshList.ApplyDimension(this.popupWindow, Math.Max(maxWidth + 50D, 100D), 781, 832);
            // The popup opens at the screen position of the editor's top-left corner and is
            // shifted left or up by however far it would pass the work area. For example, with X
            // at 1800, a width of 200 and a right edge of 1920, it moves left by 80 to 1720.
            System.Windows.Point origin = this.border.PointToScreen(new System.Windows.Point(0D, 0D));
            double left = origin.X;
            double a = origin.Y;
            if ((origin.X + this.popupWindow.Width) > System.Windows.SystemParameters.WorkArea.Right)
            {
                left = (left - ((origin.X + this.popupWindow.Width) - System.Windows.SystemParameters.WorkArea.Right));
            }

            if ((origin.Y + this.popupWindow.Height) > System.Windows.SystemParameters.WorkArea.Bottom)
            {
                a = (a - ((origin.Y + this.popupWindow.Height) - System.Windows.SystemParameters.WorkArea.Bottom));
            }

            // The handlers are attached just before the modal ShowDialog and removed after it
            // returns, so they only act while this popup is open.
            this.listBox.MouseUp += new System.Windows.Input.MouseButtonEventHandler(this.OnListMouseUp);
            this.listBox.KeyUp += new System.Windows.Input.KeyEventHandler(this.OnListKeyUp);
            this.listBox.PreviewMouseWheel += new System.Windows.Input.MouseWheelEventHandler(this.OnListMouseWheel);
            this.listBox.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnListMouseEnter);
            this.popupWindow.Left = left;
            this.popupWindow.Top = a;
            // Focusing the selected item lets arrow keys start from it; when the text matched
            // nothing, SelectedIndex is -1 and this is skipped.
            if ((this.listBox.SelectedIndex >= 0)
                        && (this.listBox.SelectedIndex < this.listBox.Items.Count))
            {
                ((System.Windows.Controls.ListBoxItem)(this.listBox.Items[this.listBox.SelectedIndex])).Focus();
                this.listBox.ScrollIntoView(this.listBox.Items[this.listBox.SelectedIndex]);
            }

            // Blocks until ClosePopup or the user closes the window.
            this.popupWindow.ShowDialog();
            this.listBox.MouseUp -= new System.Windows.Input.MouseButtonEventHandler(this.OnListMouseUp);
            this.listBox.KeyUp -= new System.Windows.Input.KeyEventHandler(this.OnListKeyUp);
            this.listBox.MouseWheel -= new System.Windows.Input.MouseWheelEventHandler(this.OnListMouseWheel);
            this.listBox.MouseEnter -= new System.Windows.Input.MouseEventHandler(this.OnListMouseEnter);
        }

        private void OnListMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Moving the pointer over the list gives it keyboard focus, so Enter reaches
            // OnListKeyUp.
            this.listBox.Focus();
        }

        private void OnListMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            // A negative delta (scrolling down) moves the selection to the next item and anything
            // else moves it back, stopping at either end.
            if (e.Delta < 0)
            {
                if (this.listBox.SelectedIndex < (this.listBox.Items.Count - 1))
                {
                    this.listBox.SelectedIndex = this.listBox.SelectedIndex + 1;
                    this.listBox.ScrollIntoView(this.listBox.Items[this.listBox.SelectedIndex]);
                }
            }
            else
            {
                if (this.listBox.SelectedIndex > 0)
                {
                    this.listBox.SelectedIndex = this.listBox.SelectedIndex - 1;
                    this.listBox.ScrollIntoView(this.listBox.Items[this.listBox.SelectedIndex]);
                }
            }
        }

        private void OnListKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Both Enter and Escape call CommitSelection, so each one stores the highlighted
            // choice and closes the popup.
            if (e.Key == Key.Return)
            {
                this.CommitSelection();
            }
            else
            {
                if (e.Key == Key.Escape)
                {
                    this.CommitSelection();
                }
            }
        }

        private void OnListMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.CommitSelection();
        }

        private void CommitSelection()
        {
            // Does nothing when no item is selected, leaving the popup open.
            if (this.listBox.SelectedIndex != -1)
            {
                Object selected = this.GetTagAt(this.listBox.SelectedIndex);
                // Logs the array before element 0 is overwritten, together with the chosen object.
                object[] logEntry = new Object[] {
                                this.currentValue,
                                selected};
                FileLogger.LogAll(logEntry);
                Array arr = ((Array)(this.currentValue));
                arr.SetValue(selected, 0);
                String label = arr.GetValue(0).ToString();
                this.text = label;
                this.textBox.Text = label;
                // The popup is closed before focus returns to the text box and before the change
                // event is raised.
                this.ClosePopup();
                if (!this.IsReadOnly())
                {
                    this.textBox.Focus();
                }

                this.OnValueChanged(EventArgs.Empty);
            }
        }

        internal static double RectTop(ref Rect rect, int key1, int key2)
        {
            return rect.Top;
        }
    }
}
