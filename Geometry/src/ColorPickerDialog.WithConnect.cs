using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace Geometry {
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    public class ColorPickerDialog : Window, IComponentConnector {
        private System.Windows.Media.Color selectedColor;
        private bool isUpdating;
        private bool hexEdited;
        internal ComboBox colorCombo;
        internal Slider redSlider;
        internal TextBox redTextBox;
        internal Slider greenSlider;
        internal TextBox greenTextBox;
        internal Slider blueSlider;
        internal TextBox blueTextBox;
        internal Slider alphaSlider;
        internal TextBox alphaTextBox;
        internal Border previewBorder;
        internal Label captionLabel;
        internal TextBox hexTextBox;
        internal Button okButton;
        internal Button cancelButton;
        private bool contentLoaded;

        public System.Windows.Media.Color GetSelectedColor() {
            return this.selectedColor;
        }

        public void SetSelectedColor(System.Windows.Media.Color value) {
            this.selectedColor = value;
            this.UpdateControls();
        }

        public ColorPickerDialog() {
            this.InitializeComponent();
            if (Localizer.Creator != null) {
                this.okButton.Content = Localizer.Creator.Translate((object)StringDecoder.DecodeString6(224054260));
                this.cancelButton.Content = Localizer.Creator.Translate((object)StringDecoder.DecodeString2(1906432578));
                this.captionLabel.Content = Localizer.Creator.Translate((object)StringDecoder.DecodeString4(1467999213));
            }
            for (int index = 0; index < ValueConverter.GetColors().Length; index++) {
                ComboBoxItem item = new ComboBoxItem();
                Grid grid = new Grid();
                ColumnDefinition swatchColumn = new ColumnDefinition();
                swatchColumn.Width = GridLength.Auto;
                grid.ColumnDefinitions.Add(swatchColumn);
                ColumnDefinition labelColumn = new ColumnDefinition();
                labelColumn.Width = GridLength.Auto;
                grid.ColumnDefinitions.Add(labelColumn);
                Border swatch = new Border();
                swatch.Width = 15.0;
                swatch.Height = swatch.Width;
                swatch.Margin = new Thickness(2.0, 2.0, 2.0, 2.0);
                swatch.BorderBrush = System.Windows.Media.Brushes.Black;
                swatch.BorderThickness = new Thickness(1.0);
                swatch.Background = new SolidColorBrush(ValueConverter.GetColors()[index]);
                grid.Children.Add(swatch);
                Grid.SetColumn(swatch, 0);
                Label label = new Label();
                label.Content = ValueConverter.GetColorNames()[index];
                grid.Children.Add(label);
                Grid.SetColumn(label, 1);
                item.Content = grid;
                item.Tag = ValueConverter.GetColors()[index];
                this.colorCombo.Items.Add(item);
            }
            this.colorCombo.SelectedIndex = 1;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e) {
            base.DialogResult = true;
            if (this.hexEdited) {
                try {
                    System.Windows.Media.Color color = ValueConverter.ParseColor(StringDecoder.Decrypt(957506084) + this.hexTextBox.Text, this.selectedColor);
                    this.SetSelectedColor(color);
                }
                catch {
                }
            }
            base.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e) {
            base.DialogResult = false;
            base.Close();
        }

        private void ColorCombo_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (this.colorCombo.SelectedIndex != -1) {
                this.SetSelectedColor((System.Windows.Media.Color)((ComboBoxItem)this.colorCombo.Items[this.colorCombo.SelectedIndex]).Tag);
            }
        }

        private void UpdateControls() {
            if (!this.isUpdating) {
                this.isUpdating = true;
                this.redTextBox.Text = this.selectedColor.R.ToString();
                this.greenTextBox.Text = this.selectedColor.G.ToString();
                this.blueTextBox.Text = this.selectedColor.B.ToString();
                this.alphaTextBox.Text = this.selectedColor.A.ToString();
                this.hexTextBox.Text = PathHelper2.StripPrefix(this.selectedColor.ToString());
                this.previewBorder.Background = new SolidColorBrush(this.selectedColor);
                this.redSlider.Value = (double)this.selectedColor.R;
                this.greenSlider.Value = (double)this.selectedColor.G;
                this.blueSlider.Value = (double)this.selectedColor.B;
                this.alphaSlider.Value = (double)this.selectedColor.A;
                for (int index = 0; index < ValueConverter.GetColors().Length; index++) {
                    if (this.selectedColor == ValueConverter.GetColors()[index]) {
                        this.colorCombo.SelectedIndex = index;
                        break;
                    }
                }
                this.isUpdating = false;
            }
        }

        private void RedSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            this.SetSelectedColor(System.Windows.Media.Color.FromArgb(this.selectedColor.A, (byte)e.NewValue, this.selectedColor.G, this.selectedColor.B));
            this.hexEdited = false;
        }

        private void GreenSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            this.SetSelectedColor(System.Windows.Media.Color.FromArgb(this.selectedColor.A, this.selectedColor.R, (byte)e.NewValue, this.selectedColor.B));
            this.hexEdited = false;
        }

        private void BlueSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            this.SetSelectedColor(System.Windows.Media.Color.FromArgb(this.selectedColor.A, this.selectedColor.R, this.selectedColor.G, (byte)e.NewValue));
            this.hexEdited = false;
        }

        private void AlphaSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            this.SetSelectedColor(System.Windows.Media.Color.FromArgb((byte)e.NewValue, this.selectedColor.R, this.selectedColor.G, this.selectedColor.B));
            this.hexEdited = false;
        }

        private void HexTextBox_KeyUp(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                try {
                    System.Windows.Media.Color color = ValueConverter.ParseColor(StringDecoder.DecodeString3(1540053480) + this.hexTextBox.Text, this.selectedColor);
                    this.SetSelectedColor(color);
                }
                catch {
                }
            }
            this.hexEdited = true;
        }

        private void RedTextBox_KeyUp(object sender, KeyEventArgs e) {
            if (this.redTextBox.Text.Length == 0) {
                return;
            }
            try {
                this.SetSelectedColor(System.Windows.Media.Color.FromArgb(this.selectedColor.A, ValueConverter2.ParseByte((object)this.redTextBox.Text, this.selectedColor.R), this.selectedColor.G, this.selectedColor.B));
            }
            catch {
            }
            this.hexEdited = false;
        }

        private void GreenTextBox_KeyUp(object sender, KeyEventArgs e) {
            if (this.greenTextBox.Text.Length == 0) {
                return;
            }
            try {
                this.SetSelectedColor(System.Windows.Media.Color.FromArgb(this.selectedColor.A, this.selectedColor.R, ValueConverter2.ParseByte((object)this.greenTextBox.Text, this.selectedColor.G), this.selectedColor.B));
            }
            catch {
            }
            this.hexEdited = false;
        }

        private void BlueTextBox_KeyUp(object sender, KeyEventArgs e) {
            if (this.blueTextBox.Text.Length == 0) {
                return;
            }
            try {
                this.SetSelectedColor(System.Windows.Media.Color.FromArgb(this.selectedColor.A, this.selectedColor.R, this.selectedColor.G, ValueConverter2.ParseByte((object)this.blueTextBox.Text, this.selectedColor.B)));
            }
            catch {
            }
            this.hexEdited = false;
        }

        private void AlphaTextBox_KeyUp(object sender, KeyEventArgs e) {
            if (this.alphaTextBox.Text.Length == 0) {
                return;
            }
            try {
                this.SetSelectedColor(System.Windows.Media.Color.FromArgb(ValueConverter2.ParseByte((object)this.alphaTextBox.Text, this.selectedColor.A), this.selectedColor.R, this.selectedColor.G, this.selectedColor.B));
            }
            catch {
            }
            this.hexEdited = false;
        }

        public void InitializeComponent() {
            if (!this.contentLoaded) {
                this.contentLoaded = true;
                Uri resourceLocater = new Uri(StringDecoder.DecodeString6(224053863), UriKind.Relative);
                Application.LoadComponent(this, resourceLocater);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId) {
            case 1:
                this.colorCombo = (ComboBox)target;
                this.colorCombo.SelectionChanged += new SelectionChangedEventHandler(this.ColorCombo_SelectionChanged);
                return;
            case 2:
                this.redSlider = (Slider)target;
                this.redSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(this.RedSlider_ValueChanged);
                return;
            case 3:
                this.redTextBox = (TextBox)target;
                this.redTextBox.KeyUp += new KeyEventHandler(this.RedTextBox_KeyUp);
                return;
            case 4:
                this.greenSlider = (Slider)target;
                this.greenSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(this.GreenSlider_ValueChanged);
                return;
            case 5:
                this.greenTextBox = (TextBox)target;
                this.greenTextBox.KeyUp += new KeyEventHandler(this.GreenTextBox_KeyUp);
                return;
            case 6:
                this.blueSlider = (Slider)target;
                this.blueSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(this.BlueSlider_ValueChanged);
                return;
            case 7:
                this.blueTextBox = (TextBox)target;
                this.blueTextBox.KeyUp += new KeyEventHandler(this.BlueTextBox_KeyUp);
                return;
            case 8:
                this.alphaSlider = (Slider)target;
                this.alphaSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(this.AlphaSlider_ValueChanged);
                return;
            case 9:
                this.alphaTextBox = (TextBox)target;
                this.alphaTextBox.KeyUp += new KeyEventHandler(this.AlphaTextBox_KeyUp);
                return;
            case 10:
                this.previewBorder = (Border)target;
                return;
            case 11:
                this.captionLabel = (Label)target;
                return;
            case 12:
                this.hexTextBox = (TextBox)target;
                this.hexTextBox.KeyUp += new KeyEventHandler(this.HexTextBox_KeyUp);
                return;
            case 13:
                this.okButton = (Button)target;
                this.okButton.Click += new RoutedEventHandler(this.OkButton_Click);
                return;
            case 14:
                this.cancelButton = (Button)target;
                this.cancelButton.Click += new RoutedEventHandler(this.CancelButton_Click);
                return;
            default:
                this.contentLoaded = true;
                return;
            }
        }

        [SecuritySafeCritical]
        static ColorPickerDialog() {
            StringDecoder.Initialize();
        }
    }
}
