/*
 * A WPF dialog for choosing a color through preset swatches, four ARGB sliders, four ARGB text
 * boxes and a hex text box. Every input route writes the SelectedColor property, whose setter
 * stores the color and calls UpdateFields to push it back into all the controls. Because those
 * pushes raise the controls' own change events, the updating flag stops the re-entry from
 * recursing. The hexEdited flag records whether the last edit came from the hex box, so that OK
 * can apply hex text that was typed but never confirmed with Return.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Geometry
{
    public partial class ColorPickerDialog : Window
    {
        /// <summary>
        /// Single source of truth for the dialog; the controls only mirror it.
        /// </summary>
        private Color color;
        /// <summary>
        /// True while UpdateFields is writing to the controls, so the events those writes raise do
        /// not start a nested refresh.
        /// </summary>
        private bool updating;
        /// <summary>
        /// Set by any key in the hex box and cleared by any slider or channel-box edit, so it is
        /// true only when the hex box was edited last.
        /// </summary>
        private bool hexEdited;

        public Color SelectedColor
        {
            get { return this.color; }
            // The value is stored before UpdateFields runs, so events raised during the refresh
            // still see the new color.
            set
            {
                this.color = value;
                this.UpdateFields();
            }
        }

        public ColorPickerDialog()
        {
            InitializeComponent();
            if (Localizer.ResourceLookup != null)
            {
                this.OkButton.Content = Localizer.ResourceLookup.Lookup("ColorPicker_Ok");
                this.CancelButton.Content = Localizer.ResourceLookup.Lookup("ColorPicker_Cancel");
                this.PreviewLabel.Content = Localizer.ResourceLookup.Lookup("ColorPicker_Hex");
            }

            // The presets and their names are read as parallel arrays; presetNames must be at
            // least as long as presetColors or indexing it will throw.
            Color[] presetColors = DelegateRemover.PresetColors();
            string[] presetNames = DelegateRemover.PresetNames();
            for (int i = 0; i < presetColors.Length; i++)
            {
                ComboBoxItem item = new ComboBoxItem();
                Grid grid = new Grid();

                ColumnDefinition swatchColumn = new ColumnDefinition();
                swatchColumn.Width = GridLength.Auto;
                grid.ColumnDefinitions.Add(swatchColumn);

                ColumnDefinition nameColumn = new ColumnDefinition();
                nameColumn.Width = GridLength.Auto;
                grid.ColumnDefinitions.Add(nameColumn);

                Border swatch = new Border();
                swatch.Width = 15d;
                swatch.Height = swatch.Width;
                swatch.Margin = new Thickness(2d, 2d, 2d, 2d);
                swatch.BorderBrush = Brushes.Black;
                swatch.BorderThickness = new Thickness(1d);
                swatch.Background = new SolidColorBrush(presetColors[i]);
                grid.Children.Add(swatch);
                Grid.SetColumn(swatch, 0);

                Label name = new Label();
                name.Content = presetNames[i];
                grid.Children.Add(name);
                Grid.SetColumn(name, 1);

                item.Content = grid;
                // The Color is kept in Tag so OnPresetSelectionChanged can read it back without a
                // separate lookup.
                item.Tag = presetColors[i];
                this.PresetCombo.Items.Add(item);
            }
            // Index 1, the second preset, is the starting selection, so at least two presets are
            // needed.
            this.PresetCombo.SelectedIndex = 1;
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            // Hex text is applied only if it was the last thing edited; otherwise it would
            // overwrite a later slider or channel change.
            if (this.hexEdited)
            {
                // A parse failure is swallowed, so the dialog still closes with OK and keeps the
                // color it already had.
                try
                {
                    Color parsed = DelegateRemover.ParseColor("#" + this.HexText.Text, this.color);
                    this.SelectedColor = parsed;
                }
                catch
                {
                }
            }
            this.Close();
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void OnPresetSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, and there is then no item to read a
            // color from.
            if (this.PresetCombo.SelectedIndex != -1)
            {
                this.SelectedColor = (Color)((ComboBoxItem)this.PresetCombo.Items[this.PresetCombo.SelectedIndex]).Tag;
            }
        }

        private void UpdateFields()
        {
            // Re-entered when the writes below fire slider, combo or text events that set
            // SelectedColor again; the color is still stored by the setter, and only the refresh
            // is skipped.
            if (this.updating)
            {
                return;
            }
            this.updating = true;

            this.RedText.Text = this.color.R.ToString();
            this.GreenText.Text = this.color.G.ToString();
            this.BlueText.Text = this.color.B.ToString();
            this.AlphaText.Text = this.color.A.ToString();
            this.HexText.Text = PathHelper.FormatHex(this.color.ToString());

            this.PreviewBorder.Background = new SolidColorBrush(this.color);
            // Each slider write raises its value-changed handler, which rebuilds the same color
            // from current channels, so the stored color stays unchanged.
            this.RedSlider.Value = this.color.R;
            this.GreenSlider.Value = this.color.G;
            this.BlueSlider.Value = this.color.B;
            this.AlphaSlider.Value = this.color.A;

            Color[] presetColors = DelegateRemover.PresetColors();
            // Exact equality of Color values is required; if no preset matches, the combo keeps
            // its previous selection. For example, a red of 255 matches a preset only when A, G
            // and B match too.
            for (int i = 0; i < presetColors.Length; i++)
            {
                if (this.color == presetColors[i])
                {
                    this.PresetCombo.SelectedIndex = i;
                    break;
                }
            }

            this.updating = false;
        }

        private void OnRedSliderChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The slider value is cast to byte, so any fractional part is dropped.
            this.SelectedColor = Color.FromArgb(this.color.A, (byte)e.NewValue, this.color.G, this.color.B);
            // A slider edit supersedes any pending hex text.
            this.hexEdited = false;
        }

        private void OnGreenSliderChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            this.SelectedColor = Color.FromArgb(this.color.A, this.color.R, (byte)e.NewValue, this.color.B);
            this.hexEdited = false;
        }

        private void OnBlueSliderChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            this.SelectedColor = Color.FromArgb(this.color.A, this.color.R, this.color.G, (byte)e.NewValue);
            this.hexEdited = false;
        }

        private void OnAlphaSliderChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            this.SelectedColor = Color.FromArgb((byte)e.NewValue, this.color.R, this.color.G, this.color.B);
            this.hexEdited = false;
        }

        private void OnHexKeyDown(object sender, KeyEventArgs e)
        {
            // Return applies the hex text at once, and invalid text is ignored and leaves the
            // color as it was.
            if (e.Key == Key.Return)
            {
                try
                {
                    Color parsed = DelegateRemover.ParseColor("#" + this.HexText.Text, this.color);
                    this.SelectedColor = parsed;
                }
                catch
                {
                }
            }
            // Set after the Return handling as well, because the slider events raised by the
            // refresh clear the flag.
            this.hexEdited = true;
        }

        private void OnRedKeyDown(object sender, KeyEventArgs e)
        {
            // An empty box is skipped without clearing hexEdited, so a pending hex edit survives.
            if (this.RedText.Text.Length == 0)
            {
                return;
            }
            try
            {
                // Only the red channel changes; the other three are taken from the current color.
                Color parsed = Color.FromArgb(this.color.A, ValueConverter2.ToByte(this.RedText.Text, this.color.R), this.color.G, this.color.B);
                this.SelectedColor = parsed;
            }
            catch
            {
            }
            this.hexEdited = false;
        }

        private void OnGreenKeyDown(object sender, KeyEventArgs e)
        {
            if (this.GreenText.Text.Length == 0)
            {
                return;
            }
            try
            {
                // Only the green channel changes; the other three are taken from the current
                // color.
                Color parsed = Color.FromArgb(this.color.A, this.color.R, ValueConverter2.ToByte(this.GreenText.Text, this.color.G), this.color.B);
                this.SelectedColor = parsed;
            }
            catch
            {
            }
            this.hexEdited = false;
        }

        private void OnBlueKeyDown(object sender, KeyEventArgs e)
        {
            if (this.BlueText.Text.Length == 0)
            {
                return;
            }
            try
            {
                // Only the blue channel changes; the other three are taken from the current color.
                Color parsed = Color.FromArgb(this.color.A, this.color.R, this.color.G, ValueConverter2.ToByte(this.BlueText.Text, this.color.B));
                this.SelectedColor = parsed;
            }
            catch
            {
            }
            this.hexEdited = false;
        }

        private void OnAlphaKeyDown(object sender, KeyEventArgs e)
        {
            if (this.AlphaText.Text.Length == 0)
            {
                return;
            }
            try
            {
                // Only alpha changes; the color channels are taken from the current color.
                Color parsed = Color.FromArgb(ValueConverter2.ToByte(this.AlphaText.Text, this.color.A), this.color.R, this.color.G, this.color.B);
                this.SelectedColor = parsed;
            }
            catch
            {
            }
            this.hexEdited = false;
        }
    }
}
