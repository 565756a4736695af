/*
 * Edits a color value as a row in an outline panel, using a swatch, a text box and a hidden pick
 * button laid out in a three-column grid. The text box shows the color as text or as a preset
 * name, and Return parses the typed text back into a color. The pick button, shown while the
 * editor's enabled flag is false, opens a color dialog beside the row. Each accepted change
 * updates the swatch, raises the value-changed event and copies editedValue into previousValue,
 * which Escape restores the text from.
 */
#pragma warning disable
#region

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
#endregion

namespace Geometry
{
    public class HexColorEditor : EditorBase
    {
        /// <summary>
        /// Fill shows the current color; it is set again after every accepted change.
        /// </summary>
        private Border colorSwatch;
        /// <summary>
        /// Last text committed to the box, from typing, ToString or the dialog.
        /// </summary>
        private string text;
        private TextBox textBox;
        private bool isEditing;
        private Button pickButton;
        /// <summary>
        /// Lets the text box's lost-focus handler leave the pick button visible while the button
        /// itself has focus.
        /// </summary>
        private bool pickButtonFocused;
        private Grid layoutGrid;
        

        public HexColorEditor(OutlinePanel panel)
        : base(panel)
        {
            
            textBox = new System.Windows.Controls.TextBox
            {
                Padding = new Thickness(0),
                BorderThickness = new Thickness(0),
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                Margin = new Thickness(2, 0, 0, 0),
            };
            textBox.GotFocus += OnTextGotFocus;
            textBox.LostFocus += OnTextLostFocus;
            textBox.PreviewKeyUp += OnTextKeyUp;
            textBox.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            textBox.TextWrapping = System.Windows.TextWrapping.NoWrap;
            textBox.BorderBrush = System.Windows.Media.Brushes.Transparent;
            // Spanning columns 1 and 2 places the pick button, in column 2, over the right end of
            // the text box.
            Grid.SetColumnSpan(textBox, 2);

            System.Windows.Controls.Canvas icon = (System.Windows.Controls.Canvas)panel.Resources["ColorDialog"];

            pickButton = new System.Windows.Controls.Button
            {
                Content = icon
            };
            pickButton.Click += OnPickClick;
            pickButton.Visibility = System.Windows.Visibility.Hidden;
            pickButton.GotFocus += OnPickButtonGotFocus;
            pickButton.LostFocus += OnPickButtonLostFocus;
            // Button and swatch sizes follow the panel's row height, so Initialize can compute the
            // text width from them.
            pickButton.Width = panel.GetRowHeight() * 0.5;

            colorSwatch = new System.Windows.Controls.Border
            {
                BorderBrush = null,
                BorderThickness = new Thickness(0.5)
            };

            colorSwatch.Width = panel.GetRowHeight();
            colorSwatch.Height = panel.GetRowHeight() - 6;
            layoutGrid = new System.Windows.Controls.Grid();
            layoutGrid.Margin = new Thickness(2, 0, 0, 0);
            layoutGrid.Children.Add(colorSwatch);
            layoutGrid.Children.Add(textBox);
            layoutGrid.Children.Add(pickButton);
            layoutGrid.ColumnDefinitions.Add(new ColumnDefinition());
            layoutGrid.ColumnDefinitions.Add(new ColumnDefinition());
            layoutGrid.ColumnDefinitions.Add(new ColumnDefinition());
            Grid.SetColumn(colorSwatch, 0);
            Grid.SetColumn(textBox, 1);
            Grid.SetColumn(pickButton, 2);

            // The grid is built before this call because Initialize sizes its columns.
            Initialize();
        }

        
        public override void Initialize()
        {
            // Text width is what is left of the panel's second column. For a 200 column and a row
            // height of 20, the result is 200 - 4 - 20 - 10 = 166; Max keeps it at least 1 on
            // narrow columns.
            textBox.Width = Math.Max(1, viewContext.GetSecondColumnWidth() - 4 - colorSwatch.Width - pickButton.Width);
            this.layoutGrid.ColumnDefinitions[0].Width = new System.Windows.GridLength(colorSwatch.Width);
            layoutGrid.ColumnDefinitions[1].Width = new GridLength(textBox.Width);
            layoutGrid.ColumnDefinitions[2].Width = new GridLength(pickButton.Width);
        }
        public override void AttachBorder(Border border)
        {
            base.AttachBorder(border);
            border.Child = layoutGrid;
            // Recomputes the widths after the grid is placed in the border.
            Initialize();
        }
        

        private void OnPickButtonLostFocus(object sender, RoutedEventArgs e)
        {
            pickButtonFocused = false;
        }

        private void OnPickButtonGotFocus(object sender, RoutedEventArgs e)
        {
            pickButtonFocused = true;
            pickButton.Visibility = System.Windows.Visibility.Visible;
        }
        private void OnTextLostFocus(object sender, RoutedEventArgs e)
        {
            isEditing = false;
            if (!pickButtonFocused)
            {
                pickButton.Visibility = System.Windows.Visibility.Hidden;
            }
            // Resetting caret, selection and scroll shows the start of the text once editing ends.
            textBox.CaretIndex = 0;
            textBox.SelectionLength = 0;

            textBox.ScrollToHome();
        }
        private void OnTextGotFocus(object sender, RoutedEventArgs e)
        {
            // Selects all text only on the first focus of an edit session; isEditing is cleared
            // again on lost focus.
            if (!isEditing)
            {
                isEditing = true;
                textBox.CaretIndex = 0;
                textBox.SelectionLength = textBox.Text.Length;
            }
            if (!enabled)
            {
                pickButton.Visibility = System.Windows.Visibility.Visible;
            }
        }
        private void UpdateNamedColorText()
        {
            int i;
            // Linear search with the first match winning; names and colors are paired by index. If
            // there is no match, the text from ApplyValue stays.
            for (i = 0; i < DelegateRemover.GetPresetColors().Length; i++)
            {
                if ((Color)editedValue == DelegateRemover.GetPresetColors()[i])
                {
                    textBox.Text = DelegateRemover.GetPresetNames()[i];
                    return;
                }
            }
        }
        protected override void ApplyValue()
        {
            // Color.ToString gives the #AARRGGBB form, which is also what OnTextKeyUp compares
            // against.
            this.text = editedValue.ToString();
            textBox.Text = text;
            previousValue = editedValue;
            this.colorSwatch.Background = new SolidColorBrush((Color)editedValue);
            UpdateNamedColorText();
        }
        public override void Refresh()
        {
            // Keeps the button while the mouse is over it, so a pending click still lands.
            if (!pickButton.IsMouseOver)
                pickButton.Visibility = Visibility.Hidden;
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
            // The button is visible exactly when enabled is false, the same condition
            // OnTextGotFocus uses.
            pickButton.Visibility = enabled ? System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible;
        }
        private void OnTextKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Restores only the text; editedValue and the swatch keep their value.
                textBox.Text = (text = previousValue.ToString());
            }

            else if (e.Key == Key.Return)
            {
                // Nothing happens if the text still equals the value's ToString. A preset name
                // from UpdateNamedColorText differs from that form, so Return parses it.
                if (editedValue.ToString() != this.textBox.Text)
                {
                    this.text = this.textBox.Text;
                    // The current color is passed as the second argument, and the result replaces
                    // editedValue.
                    editedValue = DelegateRemover.ParseColorOrDefault(this.text, (Color)editedValue);
                    this.colorSwatch.Background = new SolidColorBrush((Color)editedValue);
                    this.RaiseValueChanged(EventArgs.Empty);
                    // Updating previousValue after raising the event makes Escape return to this
                    // newly committed color.
                    previousValue = editedValue;
                }
            }
        }
        private void OnPickClick(object sender, RoutedEventArgs e)
        {
            ColorPickerDialog dialog = new ColorPickerDialog();

            dialog.SelectedColor = (Color)editedValue;

            // Opens the dialog at the row's top-left screen point, shifted back inside the work
            // area. With origin.X 1800, dialog width 300 and work-area right 1920, the overflow is
            // 180, so left becomes 1620; the bottom edge is handled the same way.
            Point origin = borderHost.PointToScreen(new Point(0, 0));
            double left = origin.X;
            double top = origin.Y;
            double a = origin.X + dialog.Width;
            if (a > SystemParameters.WorkArea.Right)
            {
                left = left - (a - SystemParameters.WorkArea.Right);
            }
            double b = origin.Y + dialog.Height;
            if (b > SystemParameters.WorkArea.Bottom)
            {
                top = top - (b - SystemParameters.WorkArea.Bottom);
            }
            dialog.Left = left;
            dialog.Top = top;

            dialog.ShowDialog();
            // Only an accepted dialog commits; cancelling leaves the value and text unchanged.
            if (dialog.DialogResult  == true)
            {
                editedValue = dialog.SelectedColor;
                this.text = editedValue.ToString();
                this.textBox.Text = this.text;
                this.pickButton.Visibility = System.Windows.Visibility.Hidden;
                this.colorSwatch.Background = new SolidColorBrush((Color)editedValue);
                this.RaiseValueChanged(EventArgs.Empty);
                previousValue = editedValue;
            }
        }
    }
}
