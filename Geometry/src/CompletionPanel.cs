/*
 * A text-box editor whose value is an array: slot 0 holds the current value and the later slots
 * hold candidates that can be picked from a popup list. The confirm button is shown only when
 * there are at least two candidates, and clicking it builds a fresh popup window each time and
 * shows it modally. A pick from the list, or Enter in the text box, writes the chosen item's Tag
 * back into slot 0 of currentValue and raises ValueChanged. previousValue records the last applied
 * array, and Escape restores the text from its slot 0.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Geometry
{
    public class CompletionPanel : EditorBase
    {
        /// <summary>
        /// Text last written to the box from slot 0 of the value.
        /// </summary>
        string oldText;
        TextBox textBox;
        /// <summary>
        /// Set only when an editable box gets focus, so select-all runs once per focus visit rather
        /// than on every GotFocus.
        /// </summary>
        bool focused;
        Button confirmButton;
        /// <summary>
        /// Lets textBox_LostFocus leave the button visible when focus moves from the text box onto
        /// the button itself.
        /// </summary>
        bool buttonFocused;
        ListBox listBox;
        Window autoComplete;
        FrameworkElement autoCompletePanel;
        /// <summary>
        /// Index of the list item matching slot 0 when the list was built, or -1 if none matched;
        /// textBox_GotFocus compares it with the current selection to detect a changed pick.
        /// </summary>
        int selected;

        // This grid contains text box and confirm button.
        Grid grid;

        public CompletionPanel(OutlinePanel owner)
            : base(owner)
        {
            // A transparent border and zero padding let the text box sit flush inside the host
            // border.
            textBox = new TextBox();
            textBox.BorderBrush = Brushes.Transparent;
            textBox.Margin = new Thickness(0);
            textBox.Padding = new Thickness(0);
            textBox.VerticalAlignment = VerticalAlignment.Center;
            textBox.GotFocus += new RoutedEventHandler(textBox_GotFocus);
            textBox.LostFocus += new RoutedEventHandler(textBox_LostFocus);
            textBox.PreviewKeyUp += new KeyEventHandler(textBox_PreviewKeyUp);
            textBox.TextWrapping = TextWrapping.NoWrap;
            Grid.SetColumnSpan(textBox, 2);

            confirmButton = new Button();
            Canvas canvas = (Canvas)ElementFinder.Clone((Canvas)owner.Resources["ButtonImage"]);
            confirmButton.Content = canvas;
            confirmButton.Click += new RoutedEventHandler(confirmButton_Click);
            confirmButton.Visibility = Visibility.Hidden;
            confirmButton.GotFocus += new RoutedEventHandler(confirmButton_GotFocus);
            confirmButton.LostFocus += new RoutedEventHandler(confirmButton_LostFocus);
            // The button is half a row high in width; for example, a row height of 20 gives a
            // width of 10.
            confirmButton.Width = owner.GetRowHeight() * 0.5;

            grid = new Grid();
            grid.Margin = new Thickness(2, 0, 0, 0);
            grid.Children.Add(textBox);
            grid.Children.Add(confirmButton);
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            Grid.SetColumn(textBox, 0);
            Grid.SetColumn(confirmButton, 1);

            Initialize();
        }

        public override void Initialize()
        {
            textBox.HorizontalAlignment = HorizontalAlignment.Stretch;
            // The text column gets whatever the second column leaves after the button and a 4-unit
            // gap, but never less than 1; for example, 150 - 10 - 4 = 136.
            grid.ColumnDefinitions[0].Width = new GridLength(Math.Max(1, viewContext.GetSecondColumnWidth() - confirmButton.Width - 4));
            grid.ColumnDefinitions[1].Width = new GridLength(confirmButton.Width);
        }

        public override void AttachBorder(Border border)
        {
            base.AttachBorder(border);
            // The grid replaces whatever the border held, so this editor's text box and button
            // become the border's content.
            border.Child = grid;
        }

        /// <summary>
        /// Whether the current value holds candidates besides the value itself.
        /// </summary>
        private bool hasCandidates()
        {
            Array a = (Array)currentValue;
            // Slot 0 is the value itself, so a length of 3 means at least two candidates; for
            // example, {"b","a","b"} qualifies, while {"a","a"} does not.
            return a.Length >= 3;
        }

        void createListBox()
        {
            // Each call replaces autoComplete and listBox with new instances built from the
            // current candidates.
            Array values = (Array)currentValue;
            if (!hasCandidates()) return;

            autoCompletePanel = (FrameworkElement)ElementFinder.Clone((FrameworkElement)viewContext.Resources[StringDecoder.Decode(1825513866)]);
            autoComplete = new Window();
            autoComplete.Topmost = true;
            autoComplete.WindowStartupLocation = WindowStartupLocation.Manual;
            autoComplete.ShowInTaskbar = false;
            autoComplete.WindowStyle = WindowStyle.None;
            if (AppSettings.GetCurrent().ToString() == StringDecoder.DecodeString4(877433982))
                autoComplete.WindowStyle = WindowStyle.ToolWindow;
            autoComplete.PreviewKeyDown += new KeyEventHandler(autoCompleteWindow_PreviewKeyDown);
            autoComplete.Content = autoCompletePanel;

            listBox = (ListBox)ElementFinder.FindByName(autoComplete, StringDecoder.Decode(1825513865));
            listBox.Items.Clear();
            // Starts at 1 to skip slot 0. The item text is the string form, and the Tag keeps the
            // original object that is written back on selection.
            for (int i = 1; i < values.Length; i++)
            {
                ListBoxItem lbi = new ListBoxItem();
                TextBlock tb = new TextBlock();
                tb.Text = Convert.ToString(values.GetValue(i));
                tb.Height = getTextlength();
                tb.VerticalAlignment = VerticalAlignment.Center;
                lbi.Content = tb;
                listBox.Items.Add(lbi);
                lbi.Tag = values.GetValue(i);
            }

            // Matching is done on display text, so two candidates with equal strings resolve to
            // the first one.
            selected = getListBoxItemIndex(values.GetValue(0).ToString());
            listBox.SelectedIndex = selected;
        }

        private void autoCompleteWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Space:
                    // Only Ctrl+Space is handled; other keys pass through untouched.
                    if ((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control) return;
                    // Toggles the popup between chromeless and tool-window style, adding or
                    // removing 20 units of height for the title bar. The switch back to chromeless
                    // is skipped for one settings value.
                    if (autoComplete.WindowStyle == WindowStyle.None)
                    {
                        autoComplete.WindowStyle = WindowStyle.ToolWindow;
                        autoComplete.Height += 20;
                    }
                    else if (AppSettings.GetCurrent().ToString() != StringDecoder.ResolveString3(1195819628))
                    {
                        autoComplete.WindowStyle = WindowStyle.None;
                        autoComplete.Height -= 20;
                    }
                    e.Handled = true;
                    break;
            }
        }

        void closeListBox()
        {
            // Returns early when no popup has ever been built.
            if (autoComplete == null) return;

            autoComplete.Content = null;
            autoComplete.Close();
            confirmButton.Visibility = Visibility.Hidden;
        }

        int getListBoxItemIndex(string str)
        {
            // Starts at -1 so the first item, after the increment, is index 0.
            int i = -1;
            foreach (ListBoxItem item in listBox.Items)
            {
                i++;
                if (((TextBlock)item.Content).Text == str) return i;
            }
            return -1;
        }

        object getListBoxItemTag(int n)
        {
            // Throws for an out-of-range index, including -1, so callers must pass a valid
            // selection.
            var item = ((ListBoxItem)(listBox.Items[n]));
            return item.Tag;
        }

        double getTextlength()
        {
            // Ten digits are measured only for their line height. The font size is scaled by 4/3
            // and 3 units are added for spacing, and the result becomes each list row's height.
            string text = "0123456789";
            FormattedText ftext = new FormattedText(text, CultureInfo.GetCultureInfo(StringDecoder.DecodeString4(877434162)), FlowDirection.LeftToRight, new Typeface(this.FontFamily.Source), this.FontSize * 4.0 / 3.0, new SolidColorBrush(Color.FromArgb(255, 180, 180, 180)));
            return ftext.Height + 3;
        }

        void confirmButton_LostFocus(object sender, RoutedEventArgs e)
        {
            buttonFocused = false;
        }

        void confirmButton_GotFocus(object sender, RoutedEventArgs e)
        {
            buttonFocused = true;
            if (hasCandidates())
                confirmButton.Visibility = Visibility.Visible;
        }

        void textBox_LostFocus(object sender, RoutedEventArgs e)
        {
            focused = false;
            // Keeps the button visible when focus has moved to it, so it can still be clicked.
            if (!buttonFocused)
                confirmButton.Visibility = Visibility.Hidden;
            // Clears the selection and scrolls back to the start, so an unfocused box shows the
            // beginning of the text.
            textBox.SelectionStart = 0;
            textBox.SelectionLength = 0;
            textBox.ScrollToHome();
        }

        void textBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // In read-only mode, regaining focus after the popup closes commits a list selection
            // that differs from the one made when the list was built.
            if (!focused)
            {
                if (!textBox.IsReadOnly)
                {
                    focused = true;
                    textBox.SelectionStart = 0;
                    textBox.SelectionLength = textBox.Text.Length;
                }
                else if (listBox != null && selected != listBox.SelectedIndex)
                {
                    oldText = textBox.Text;
                    Array values = (Array)currentValue;
                    values.SetValue(getListBoxItemTag(listBox.SelectedIndex), 0);
                    RaiseValueChanged(EventArgs.Empty);
                    // previousValue is updated after the event, so Escape later restores this
                    // committed value.
                    previousValue = currentValue;
                }
            }
            if (hasCandidates())
                confirmButton.Visibility = Visibility.Visible;
        }

        protected override void ApplyValue()
        {
            Array values = (Array)currentValue;
            oldText = Convert.ToString(values.GetValue(0));
            textBox.Text = oldText;
            previousValue = currentValue;
            // Collapsed rather than Hidden, so the button gives up its layout space when there is
            // nothing to pick.
            if (!hasCandidates())
                confirmButton.Visibility = Visibility.Collapsed;
        }

        public override void Refresh()
        {
            // Hides only a visible button, so a Collapsed one keeps its lack of layout space.
            if (confirmButton.Visibility == Visibility.Visible)
                confirmButton.Visibility = Visibility.Hidden;
            base.Refresh();
        }

        public override void SetFontFamily(FontFamily fontFamily)
        {
            base.SetFontFamily(fontFamily);
            textBox.FontFamily = fontFamily;
            textBox.InvalidateVisual();
        }

        protected override void ApplyEnabled()
        {
            textBox.IsReadOnly = enabled;
            confirmButton.Visibility = enabled ? Visibility.Hidden : Visibility.Visible;
        }

        void textBox_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape reverts only the displayed text to the last applied value. currentValue
                // is not changed.
                Array values = (Array)previousValue;
                oldText = Convert.ToString(values.GetValue(0));
                textBox.Text = oldText;
            }
            // Enter commits the list's selected item only when the text still equals the last
            // applied value, that is, when the user has not typed anything new.
            if (e.Key == Key.Return && listBox != null && string.Equals(Convert.ToString(((Array)previousValue).GetValue(0)), textBox.Text))
            {
                oldText = textBox.Text;
                Array values = (Array)currentValue;
                values.SetValue(getListBoxItemTag(listBox.SelectedIndex), 0);
                RaiseValueChanged(EventArgs.Empty);
                previousValue = currentValue;
            }
        }

        void confirmButton_Click(object sender, RoutedEventArgs e)
        {
            // A new list and window are built on every click. Without candidates, no window is
            // created.
            createListBox();
            if (!hasCandidates()) return;
            if (autoComplete == null) return;

            listBox.SelectedIndex = getListBoxItemIndex(textBox.Text);
            autoComplete.Width = 200;
            autoComplete.Height = 200;
            // Lists under 20 items are sized to fit. For example, 5 rows of height 20 give 100 +
            // 20 plus the margin terms. Longer lists keep 200 and scroll.
            if (listBox.Items.Count < 20 && listBox.HasItems)
            {
                ListBoxItem first = (ListBoxItem)listBox.Items[0];
                TextBlock tb = (TextBlock)first.Content;
                autoComplete.Height = tb.Height * listBox.Items.Count + 20
                    + autoComplete.Margin.Top + autoComplete.Margin.Top
                    + listBox.Margin.Top + listBox.Margin.Top;
                if (AppSettings.GetCurrent().ToString() == StringDecoder.DecodeString3(1419167337))
                    autoComplete.Height = autoComplete.Height + 20;
            }

            double width = 0;
            // Includes slot 0 as well as the candidates. The widest string plus 50 sets the width,
            // with a floor of 100.
            foreach (object value in (Array)currentValue)
            {
                string str = Convert.ToString(value);
                FormattedText ftext = new FormattedText(str, AppPaths.GetCulture(), FlowDirection.LeftToRight, new Typeface(autoComplete.FontFamily.Source), autoComplete.FontSize, autoComplete.Foreground);
                width = Math.Max(width, ftext.Width);
            }
            autoComplete.Width = Math.Max(width + 50, 100);

            Point origin = borderHost.PointToScreen(new Point(0, 0));
            double left = origin.X;
            double top = origin.Y;
            // Shifts the popup left and up so it stays inside the work area. For example, X 1800,
            // width 200 and right edge 1920 give left = 1720.
            if (origin.X + autoComplete.Width > SystemParameters.WorkArea.Right)
                left -= origin.X + autoComplete.Width - SystemParameters.WorkArea.Right;
            if (origin.Y + autoComplete.Height > SystemParameters.WorkArea.Bottom)
                top -= origin.Y + autoComplete.Height - SystemParameters.WorkArea.Bottom;

            // Handlers are attached just before the modal ShowDialog, which blocks until the
            // window closes, and are detached after it returns.
            listBox.MouseUp += new MouseButtonEventHandler(cs_MouseUp);
            listBox.KeyUp += new KeyEventHandler(cs_KeyUp);
            listBox.PreviewMouseWheel += new MouseWheelEventHandler(listBox_PreviewMouseWheel);
            listBox.MouseEnter += new MouseEventHandler(listBox_MouseEnter);
            autoComplete.Left = left;
            autoComplete.Top = top;
            // Focusing the selected item lets arrow keys start from the current value.
            if (listBox.SelectedIndex >= 0 && listBox.SelectedIndex < listBox.Items.Count)
            {
                ((ListBoxItem)listBox.Items[listBox.SelectedIndex]).Focus();
                listBox.ScrollIntoView(listBox.Items[listBox.SelectedIndex]);
            }
            autoComplete.ShowDialog();
            listBox.MouseUp -= new MouseButtonEventHandler(cs_MouseUp);
            listBox.KeyUp -= new KeyEventHandler(cs_KeyUp);
            listBox.MouseWheel -= new MouseWheelEventHandler(listBox_PreviewMouseWheel);
            listBox.MouseEnter -= new MouseEventHandler(listBox_MouseEnter);
        }

        private void listBox_MouseEnter(object sender, MouseEventArgs e)
        {
            listBox.Focus();
        }

        private void listBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // A negative delta, wheeling down, moves the selection down one item and a positive
            // delta moves it up one. Both stop at the ends of the list rather than wrapping.
            if (e.Delta < 0)
            {
                if (listBox.SelectedIndex >= listBox.Items.Count - 1) return;
                listBox.SelectedIndex = listBox.SelectedIndex + 1;
                listBox.ScrollIntoView(listBox.Items[listBox.SelectedIndex]);
            }
            else
            {
                if (listBox.SelectedIndex <= 0) return;
                listBox.SelectedIndex -= 1;
                listBox.ScrollIntoView(listBox.Items[listBox.SelectedIndex]);
            }
        }

        private void cs_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Enter:
                // Escape also commits the highlighted item, just as Enter does.
                case Key.Escape:
                    selectAutoCompleteItem();
                    break;
            }
        }

        private void cs_MouseUp(object sender, MouseButtonEventArgs e)
        {
            selectAutoCompleteItem();
        }

        private void selectAutoCompleteItem()
        {
            // With nothing selected the popup stays open and nothing changes.
            if (listBox.SelectedIndex == -1) return;

            object tag = getListBoxItemTag(listBox.SelectedIndex);
            object[] entry = new object[2];
            entry[0] = currentValue;
            entry[1] = tag;
            // The log entry pairs the value array with the chosen tag before slot 0 is
            // overwritten.
            Logger.Log(entry);
            Array values = (Array)currentValue;
            values.SetValue(tag, 0);
            oldText = Convert.ToString(values.GetValue(0));
            textBox.Text = oldText;

            // The window is closed before ValueChanged is raised, and the text box takes focus
            // again only when GetIsEnabled() is false.
            closeListBox();
            if (!GetIsEnabled())
                textBox.Focus();
            RaiseValueChanged(EventArgs.Empty);
        }
    }
}
