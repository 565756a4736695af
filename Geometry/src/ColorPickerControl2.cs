/*
 * Edits a Color value in a track row using a swatch, a text box and a drop-down button laid out in
 * a three-column grid, which SetContainer places into the row's border. RefreshDisplay copies
 * propertyTagValue into the swatch and the text, and shows a known color name instead when one
 * matches. Pressing Enter parses the typed text, and the button opens ColorPickerDialog. Both
 * paths set propertyTagValue, repaint the swatch, raise OnValueChanged and then store oldValue,
 * which Escape restores. Reset must run after the swatch and button widths are set, because it
 * sizes the text column from them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Geometry
{
    public class ColorPickerControl2 : ValueEditorBase
    {
        Border colorSample;
        /// <summary>
        /// Last text committed or restored for the value; it is rewritten on refresh, Escape, Enter
        /// and dialog confirmation.
        /// </summary>
        string color;
        TextBox colorText;
        /// <summary>
        /// Set on the first GotFocus so select-all happens once per focus session, and cleared on
        /// LostFocus.
        /// </summary>
        bool mouseMove;
        Button comboButton;
        /// <summary>
        /// True while the drop-down button holds focus, so that the text box losing focus does not
        /// hide the button.
        /// </summary>
        bool popupShowing;
        Grid grid;

        public ColorPickerControl2(TrackView pb)
            : base(pb)
        {
            colorText = new TextBox()
            {
                Background = Brushes.Transparent,
                Padding = new Thickness(0),
                BorderThickness = new Thickness(0),
                VerticalAlignment = VerticalAlignment.Center
            };
            colorText.GotFocus += new RoutedEventHandler(colorText_GotFocus);
            colorText.LostFocus += new RoutedEventHandler(colorText_LostFocus);
            colorText.KeyDown += new KeyEventHandler(colorText_KeyDown);
            colorText.HorizontalAlignment = HorizontalAlignment.Stretch;
            colorText.TextWrapping = TextWrapping.NoWrap;
            colorText.Margin = new Thickness(2, 0, 0, 0);
            comboButton = new Button();
            Canvas dropDownIcon = (Canvas)pb.Resources[StringDecoder.DecodeString3(1540053106)];
            comboButton.Content = dropDownIcon;
            comboButton.Click += new RoutedEventHandler(comboButton_Click);
            comboButton.Visibility = Visibility.Hidden;
            comboButton.GotFocus += new RoutedEventHandler(comboButton_GotFocus);
            comboButton.LostFocus += new RoutedEventHandler(comboButton_LostFocus);
            // These widths must be set before the Reset call at the end, because Reset subtracts
            // them from the track width.
            comboButton.Width = pb.RowHeight * 0.5;
            colorSample = new Border()
            {
                BorderBrush = Brushes.Black,
                BorderThickness = new Thickness(0.5),
                Width = pb.RowHeight
            };
            // The swatch is 6 units shorter than the row, which leaves a small vertical gap inside
            // it.
            colorSample.Height = pb.RowHeight - 6;
            grid = new Grid()
            {
                Margin = new Thickness(2, 0, 0, 0)
            };
            grid.Children.Add(colorSample);
            grid.Children.Add(colorText);
            grid.Children.Add(comboButton);
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            Grid.SetColumn(colorSample, 0);
            Grid.SetColumn(colorText, 1);
            Grid.SetColumn(comboButton, 2);
            Reset();
        }

        public override void Reset()
        {
            // The text column takes what is left of the track. For example, a TrackWidth of 200
            // and a RowHeight of 20 give 200 - 4 - 20 - 10 = 166. Math.Max keeps the width at 1 or
            // more when the track is narrower than the fixed parts.
            colorText.Width = Math.Max(1, page.TrackWidth - 4 - colorSample.Width - comboButton.Width);
            grid.ColumnDefinitions[0].Width = new GridLength(colorSample.Width);
            grid.ColumnDefinitions[1].Width = new GridLength(colorText.Width);
            grid.ColumnDefinitions[2].Width = new GridLength(comboButton.Width);
        }

        public override void SetContainer(Border border)
        {
            base.SetContainer(border);
            border.Child = grid;
            // The layout is recomputed after attaching, since the track width may have changed
            // since construction.
            Reset();
        }

        void comboButton_LostFocus(object sender, RoutedEventArgs e)
        {
            popupShowing = false;
        }

        void comboButton_GotFocus(object sender, RoutedEventArgs e)
        {
            popupShowing = true;
            comboButton.Visibility = Visibility.Visible;
        }

        void colorText_LostFocus(object sender, RoutedEventArgs e)
        {
            mouseMove = false;
            if (!popupShowing)
                comboButton.Visibility = Visibility.Hidden;
            // The caret is put back to the start and the text scrolled home, so that a long value
            // shows its beginning when the box is not focused.
            colorText.CaretIndex = 0;
            colorText.SelectionLength = 0;
            colorText.ScrollToHome();
        }

        void colorText_GotFocus(object sender, RoutedEventArgs e)
        {
            if (!mouseMove)
            {
                mouseMove = true;
                colorText.CaretIndex = 0;
                colorText.SelectionLength = colorText.Text.Length;
            }
            // The button appears only for unlocked editors, which matches UpdateEnabledState.
            if (!isLocked)
                comboButton.Visibility = Visibility.Visible;
        }

        void UpdateColorName()
        {
            // This relies on KnownColors and KnownColorNames sharing index order, so a match at
            // index i selects the name at i. If nothing matches, the text keeps the ToString form.
            Color[] colors = ValueConverter.KnownColors();
            for (int i = 0; i < colors.Length; i++)
            {
                // The cast throws if propertyTagValue is not a Color.
                if (colors[i] == (Color)propertyTagValue)
                {
                    colorText.Text = ValueConverter.KnownColorNames()[i];
                    return;
                }
            }
        }

        protected override void RefreshDisplay()
        {
            color = propertyTagValue.ToString();
            colorText.Text = color;
            oldValue = propertyTagValue;
            colorSample.Background = new SolidColorBrush((Color)propertyTagValue);
            // This runs after the text is set, so a known color's name overwrites the ToString
            // text.
            UpdateColorName();
        }

        public override void Validate()
        {
            if (comboButton.Visibility == Visibility.Visible)
                comboButton.Visibility = Visibility.Hidden;
            base.Validate();
        }

        public override void ApplyFontFamily(FontFamily fontFamily)
        {
            base.ApplyFontFamily(fontFamily);
            colorText.FontFamily = fontFamily;
            colorText.InvalidateVisual();
        }

        protected override void UpdateEnabledState()
        {
            colorText.IsReadOnly = isLocked;
            comboButton.Visibility = isLocked ? Visibility.Hidden : Visibility.Visible;
        }

        void colorText_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                string s;
                // Escape only restores the text. The Return check below then exits, so no value
                // change is raised.
                colorText.Text = s = oldValue.ToString();
                color = s;
            }
            if (e.Key != Key.Return)
                return;
            // This compares string forms. When the box shows a known color name, the text differs
            // from ToString, so Enter still sends it through ParseColor.
            if (propertyTagValue.ToString() == colorText.Text)
                return;
            color = colorText.Text;
            // The current color is passed to ParseColor as its second argument, next to the typed
            // text.
            propertyTagValue = ValueConverter.ParseColor(color, (Color)propertyTagValue);
            colorSample.Background = new SolidColorBrush((Color)propertyTagValue);
            OnValueChanged(EventArgs.Empty);
            // oldValue is updated only after OnValueChanged, so handlers can still compare against
            // the previous value.
            oldValue = propertyTagValue;
        }

        void comboButton_Click(object sender, RoutedEventArgs e)
        {
            ColorPickerDialog cd = new ColorPickerDialog();
            cd.SetSelectedColor((Color)propertyTagValue);
            Point scrnPos = containerBorder.PointToScreen(new Point(0, 0));
            double left = scrnPos.X;
            double top = scrnPos.Y;
            Rect workArea = SystemParameters.WorkArea;
            // The dialog is shifted left by its overflow past the work area's right edge. For
            // example, X 1800, width 300 and right edge 1920 give a left of 1620. The left and top
            // edges are not clamped.
            if (scrnPos.X + cd.Width > workArea.Right)
                left = left - (scrnPos.X + cd.Width - workArea.Right);
            workArea = SystemParameters.WorkArea;
            if (scrnPos.Y + cd.Height > workArea.Bottom)
                top = top - (scrnPos.Y + cd.Height - workArea.Bottom);
            cd.Left = left;
            cd.Top = top;
            cd.ShowDialog();
            bool? result = cd.DialogResult;
            // The dialog's result counts only when it is true. Cancel or a null result leaves the
            // value unchanged.
            if (!result.GetValueOrDefault() || !result.HasValue)
                return;
            propertyTagValue = cd.GetSelectedColor();
            color = propertyTagValue.ToString();
            colorText.Text = color;
            comboButton.Visibility = Visibility.Hidden;
            colorSample.Background = new SolidColorBrush((Color)propertyTagValue);
            OnValueChanged(EventArgs.Empty);
            oldValue = propertyTagValue;
        }

        /// <summary>
        /// The static helpers below each return or assign the single member they wrap. The key1 and
        /// key2 arguments do not affect the result.
        /// </summary>
        internal static int GetControlHeight(System.Windows.Forms.Control control, int key1, int key2)
        {
            return control.Height;
        }

        internal static void SetTextValue(TextBox textBox, string text, int key1, int key2)
        {
            textBox.Text = text;
        }

        internal static bool ColorsDiffer(Color first, Color second, int key1, int key2)
        {
            return first != second;
        }

        internal static SlimDX.Result BindTexture(SlimDX.Direct3D9.Device device, int sampler, SlimDX.Direct3D9.BaseTexture texture, int key1, int key2)
        {
            return device.SetTexture(sampler, texture);
        }

        internal static string GetFileExtension(System.IO.FileSystemInfo info, int key1, int key2)
        {
            return info.Extension;
        }
    }
}
