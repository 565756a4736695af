/*
 * Implements a WPF color-picker window whose chosen color lives in selectedColor and is edited
 * through preset combo items, RGBA sliders, RGBA text boxes and a hex text box. Every edit path
 * builds a new Color from the current one and passes it to SetSelectedColor, which stores it and
 * calls UpdateControls to push it back into every control. Because that push changes slider values
 * and the combo selection, the updating flag keeps the resulting handler calls from re-entering
 * the refresh. Hex input is applied on Return, or on OK if the box was typed in since the last
 * other edit. The class also carries small static helpers that take two integer keys.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace Geometry {
	public partial class ColorPickerDialog : System.Windows.Window {
		
		/// <summary>
		/// Holds the color being edited; all controls are refreshed from this value.
		/// </summary>
		private System.Windows.Media.Color selectedColor;
		
		/// <summary>
		/// Guard set while UpdateControls writes into sliders and the combo box, whose change
		/// handlers call SetSelectedColor again; the nested UpdateControls then returns at once.
		/// </summary>
		private bool updating;
		
		/// <summary>
		/// True after any key-up in the hex box and cleared by slider or RGBA text edits, so OK
		/// applies hex text that was typed but not confirmed with Return.
		/// </summary>
		private bool hexEdited;
		
		public System.Windows.Media.Color GetSelectedColor() {
			return this.selectedColor;
		}
		
		/// <summary>
		/// Stores the color and then calls UpdateControls, so every control shows the new value.
		/// </summary>
		public void SetSelectedColor(System.Windows.Media.Color color) {
			this.selectedColor = color;
			this.UpdateControls();
		}
		
		public ColorPickerDialog() {
			InitializeComponent();

			// Labels are translated only when a DocumentManager instance exists; otherwise the
			// captions from the markup stay.
			if (DocumentManager.Instance != null) {
				this.okButton.Content = DocumentManager.Instance.Translate("Ok");
				this.cancelButton.Content = DocumentManager.Instance.Translate("Cancel");
				this.colorNameLabel.Content = DocumentManager.Instance.Translate("Color");
			}
			
			// Builds one combo item per preset: a 15-by-15 bordered swatch beside the color name,
			// with the Color itself in Tag for PresetComboBox_SelectionChanged to read back.
			for (int index = 0; index < ObjectConverter.GetColors().Length; index++) {
				System.Windows.Controls.ComboBoxItem item = new System.Windows.Controls.ComboBoxItem();
				System.Windows.Controls.Grid grid = new System.Windows.Controls.Grid();
				System.Windows.Controls.ColumnDefinition swatchColumn = new System.Windows.Controls.ColumnDefinition();
				swatchColumn.Width = System.Windows.GridLength.Auto;
				grid.ColumnDefinitions.Add(swatchColumn);
				System.Windows.Controls.ColumnDefinition nameColumn = new System.Windows.Controls.ColumnDefinition();
				nameColumn.Width = System.Windows.GridLength.Auto;
				grid.ColumnDefinitions.Add(nameColumn);
				System.Windows.Controls.Border swatch = new System.Windows.Controls.Border();
				swatch.Width = 15;
				swatch.Height = swatch.Width;
				swatch.Margin = new System.Windows.Thickness(2, 2, 2, 2);
				swatch.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 100, 50, 50));
				swatch.BorderThickness = new System.Windows.Thickness(1);
				swatch.Background = new System.Windows.Media.SolidColorBrush(ObjectConverter.GetColors()[index]);
				grid.Children.Add(swatch);
				System.Windows.Controls.Grid.SetColumn(swatch, 0);
				System.Windows.Controls.Label nameLabel = new System.Windows.Controls.Label();
				nameLabel.Content = ObjectConverter.GetColorNames()[index];
				grid.Children.Add(nameLabel);
				System.Windows.Controls.Grid.SetColumn(nameLabel, 1);
				item.Content = grid;
				item.Tag = ObjectConverter.GetColors()[index];
				this.presetComboBox.Items.Add(item);
			}
			// Starts on the second preset; if SelectionChanged reaches
			// PresetComboBox_SelectionChanged, that preset also becomes selectedColor.
			this.presetComboBox.SelectedIndex = 1;
		}
		
		private void OkButton_Click(object sender, RoutedEventArgs e) {
			System.Windows.Media.Color color;
			DialogResult = true;
			
			// Parses the hex text before the dialog closes so a typed value reaches the caller;
			// text that fails to parse is ignored and the previous color stays.
			if (this.hexEdited) {
				try {
					color = ObjectConverter.ToColor("#" + this.hexTextBox.Text, this.selectedColor);
					
					this.SetSelectedColor(color);
				} catch {
				}
			}
			
			this.Close();
		}
		
		private void CancelButton_Click(object sender, RoutedEventArgs e) {
			DialogResult = false;
			this.Close();
		}
		
		private void PresetComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
			// Index -1 means nothing is selected, so there is no Tag to read.
			if (this.presetComboBox.SelectedIndex == -1) {
				return;
			}
			
			this.SetSelectedColor(((System.Windows.Media.Color)((System.Windows.Controls.ComboBoxItem)(this.presetComboBox.Items[this.presetComboBox.SelectedIndex])).Tag));
		}
		
		private void UpdateControls() {
			int index;
			
			if (this.updating) {
				return;
			}
			
			this.updating = true;
			this.redTextBox.Text = this.selectedColor.R.ToString();
			this.greenTextBox.Text = this.selectedColor.G.ToString();
			this.blueTextBox.Text = this.selectedColor.B.ToString();
			this.alphaTextBox.Text = this.selectedColor.A.ToString();
			// Color.ToString gives "#AARRGGBB", for example opaque red "#FFFF0000"; with its first
			// character trimmed the box shows "FFFF0000", and the parsers put "#" back.
			this.hexTextBox.Text = StringExtensions2.TrimFirstChar(this.selectedColor.ToString());
			this.previewBorder.BorderBrush = new System.Windows.Media.SolidColorBrush(this.selectedColor);
			this.redSlider.Value = this.selectedColor.R;
			this.greenSlider.Value = this.selectedColor.G;
			this.blueSlider.Value = this.selectedColor.B;
			this.alphaSlider.Value = this.selectedColor.A;
			
			// Selects the first preset whose color matches exactly, alpha included; with no match
			// the combo keeps its earlier selection.
			for (index = 0; index < ObjectConverter.GetColors().Length; index++) {
				if (this.selectedColor == ObjectConverter.GetColors()[index]) {
					this.presetComboBox.SelectedIndex = index;
					break;
				}
			}
			
			this.updating = false;
		}
		
		private void RedSlider_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e) {
			// The cast truncates the slider value, so 127.8 becomes 127.
			this.SetSelectedColor(System.Windows.Media.Color.FromArgb(this.selectedColor.A, (byte)e.NewValue, this.selectedColor.G, this.selectedColor.B));
			this.hexEdited = false;
		}
		
		private void GreenSlider_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e) {
			this.SetSelectedColor(System.Windows.Media.Color.FromArgb(this.selectedColor.A, this.selectedColor.R, (byte)e.NewValue, this.selectedColor.B));
			this.hexEdited = false;
		}
		
		private void BlueSlider_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e) {
			this.SetSelectedColor(System.Windows.Media.Color.FromArgb(this.selectedColor.A, this.selectedColor.R, this.selectedColor.G, (byte)e.NewValue));
			this.hexEdited = false;
		}
		
		private void AlphaSlider_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e) {
			this.SetSelectedColor(System.Windows.Media.Color.FromArgb((byte)e.NewValue, this.selectedColor.R, this.selectedColor.G, this.selectedColor.B));
			this.hexEdited = false;
		}
		
		private void HexTextBox_KeyUp(object sender, System.Windows.Input.KeyEventArgs e) {
			System.Windows.Media.Color color;
			
			// Only Return applies the hex text; any other key marks it as edited, leaving OK to
			// apply it.
			if (e.Key == System.Windows.Input.Key.Return) {
				try {
					color = ObjectConverter.ToColor("#" + this.hexTextBox.Text, this.selectedColor);
					
					this.SetSelectedColor(color);
				} catch {
				}
			}
			
			this.hexEdited = true;
		}

		private void RedTextBox_KeyUp(object sender, System.Windows.Input.KeyEventArgs e) {
			System.Windows.Media.Color color;

			// Empty text is skipped so that clearing a box to retype does not change the color;
			// hexEdited is left as it was.
			if (this.redTextBox.Text.Length == 0) {
				return;
			}
			
			try {
				// Only the red channel is replaced; ToByte receives the current red value, and a
				// parse exception leaves the color unchanged.
				color = System.Windows.Media.Color.FromArgb(this.selectedColor.A, ValueConverter.ToByte(this.redTextBox.Text, this.selectedColor.R), this.selectedColor.G, this.selectedColor.B);
				this.SetSelectedColor(color);
			} catch {
			}
			
			this.hexEdited = false;
		}
		
		private void GreenTextBox_KeyUp(object sender, System.Windows.Input.KeyEventArgs e) {
			System.Windows.Media.Color color;

			if (this.greenTextBox.Text.Length == 0) {
				return;
			}
			
			try {
				// Same pattern for the green channel.
				color = System.Windows.Media.Color.FromArgb(this.selectedColor.A, this.selectedColor.R, ValueConverter.ToByte(this.greenTextBox.Text, this.selectedColor.G), this.selectedColor.B);
				this.SetSelectedColor(color);
			} catch {
			}
			
			this.hexEdited = false;
		}
		
		private void BlueTextBox_KeyUp(object sender, System.Windows.Input.KeyEventArgs e) {
			System.Windows.Media.Color color;

			if (this.blueTextBox.Text.Length == 0) {
				return;
			}
			
			try {
				// Same pattern for the blue channel.
				color = System.Windows.Media.Color.FromArgb(this.selectedColor.A, this.selectedColor.R, this.selectedColor.G, ValueConverter.ToByte(this.blueTextBox.Text, this.selectedColor.B));
				this.SetSelectedColor(color);
			} catch {
			}
			
			this.hexEdited = false;
		}
		
		private void AlphaTextBox_KeyUp(object sender, System.Windows.Input.KeyEventArgs e) {
			System.Windows.Media.Color color;

			if (this.alphaTextBox.Text.Length == 0) {
				return;
			}
			
			try {
				// Same pattern for alpha, which is the first argument of FromArgb.
				color = System.Windows.Media.Color.FromArgb(ValueConverter.ToByte(this.alphaTextBox.Text, this.selectedColor.A), this.selectedColor.R, this.selectedColor.G, this.selectedColor.B);
				this.SetSelectedColor(color);
			} catch {
			}
			
			this.hexEdited = false;
		}

        internal static bool AreTypesEqual(System.Type first, System.Type second, int key1, int key2)
        {
            // The two keys play no part; the result is plain reference equality of the Type
            // objects.
            return first == second;
        }

        /// <summary>The brush plain text is drawn with in the code views.</summary>
        internal static System.Windows.Media.Brush GetDefaultBrush(int key1, int key2)
        {
            // Both keys are ignored and the brush is always black.
            return System.Windows.Media.Brushes.Black;
        }

        internal static double GetHeight(System.Windows.FrameworkElement element, int key1, int key2)
        {
            // ActualHeight is the height after layout, so it is 0 for an element that has not been
            // laid out yet.
            return element.ActualHeight;
        }

        internal static void SetPrinterSettings(System.Windows.Forms.PrintDialog dialog, System.Drawing.Printing.PrinterSettings settings, int key1, int key2)
        {
            // Both keys are ignored; the settings are assigned to the dialog unchanged.
            dialog.PrinterSettings = settings;
        }

        /// <summary>The key pair selects the action: Start when key1 XOR key2 is 64, Stop otherwise.</summary>
        internal static void SetTimerState(System.Windows.Threading.DispatcherTimer timer, int key1, int key2)
        {
            // For example, key1 3 and key2 67 give 3 XOR 67 = 64, which starts the timer; equal
            // keys give 0 and stop it.
            if ((key2 ^ key1) == 64)
            {
                timer.Start();
                return;
            }
            timer.Stop();
        }

        /// <summary>
        /// Goes through SetSelectedColor, so assigning the property also refreshes every control.
        /// </summary>
        public System.Windows.Media.Color SelectedColor {
            get { return this.GetSelectedColor(); }
            set { this.SetSelectedColor(value); }
        }
    }
}
