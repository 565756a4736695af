using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Geometry
{
    /// <summary>The hand-written members of CalibrationWindow; its markup is CalibrationWindow.xaml.</summary>
    public partial class CalibrationWindow : Window
    {
        private bool accepted;
        private bool isMetric;
        private bool isUpdating;
        private bool isCalculating;

        public double ReadWidth()
        {
            return NumberParser.ToDouble(this.widthInput.Text, 0.0);
        }

        public double ReadHeight()
        {
            return NumberParser.ToDouble(this.heightInput.Text, 0.0);
        }

        public double ReadPixelSize()
        {
            return NumberParser.ToDouble(this.pixelSizeInput.Text, 0.0);
        }

        public int ReadDpi()
        {
            return NumberParser.ToInteger(this.dpiInput.Text, 0);
        }

        public double ReadRatio()
        {
            return NumberParser.ToDouble(this.ratioInput.Text, 0.0);
        }

        public string ReadPath()
        {
            return this.pathInput.Text;
        }

        public bool IsFixedAspectChecked()
        {
            return this.fixedAspectBox.IsChecked == true;
        }

        public CalibrationWindow(bool isMetric)
        {
            this.isMetric = isMetric;
            this.InitializeComponent();
            if (ArcSegment.StringContains(ConfigReader.GetValue(AppSettings.GetCurrent(), 507, 429), StringDecoder.ResolveString(1017064572), 688, 682))
            {
                this.WindowStyle = WindowStyle.ToolWindow;
            }
            this.ApplyTranslations();
            this.LoadSettings();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Space && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                if (this.WindowStyle == WindowStyle.None)
                {
                    this.WindowStyle = WindowStyle.ToolWindow;
                    this.Height += 20.0;
                }
                else if (!ArcSegment.StringContains(ConfigReader.GetValue(AppSettings.GetCurrent(), 92, 10), StringDecoder.DecryptString(1890623601), 917, 911))
                {
                    this.WindowStyle = WindowStyle.None;
                    this.Height = this.Height - 20.0;
                }
                e.Handled = true;
            }
            base.OnKeyDown(e);
        }

        private void LoadSettings()
        {
            AppInfo.BeginUpdate(false);
            this.pixelSizeInput.Text = SettingsBase.Store.GetDouble(StringDecoder.ResolveString(1017064575), SettingsBase.Store.GetDouble(StringDecoder.ResolveString(1017064574), 0.008)).ToString();
            this.dpiInput.Text = SettingsBase.Store.GetInteger(StringDecoder.DecodeString4(1467998945), 2).ToString();
            this.pathInput.Text = SettingsBase.Store.GetString(StringDecoder.DecodeString5(1434660504), StringDecoder.DecodeString4(1467998781));
            this.ratioInput.Text = SettingsBase.Store.GetDouble(StringDecoder.DecodeString3(1540053274), this.isMetric ? 5.0 : 0.2).ToString();
            this.fixedAspectBox.IsChecked = new bool?(SettingsBase.Store.GetBoolean(StringDecoder.DecodeString6(224054078), true));
            AppInfo.EndUpdate(false);
            string filename = this.pathInput.Text;
            if (!File.Exists(filename))
            {
                return;
            }
            this.previewImage.Source = new BitmapImage(new Uri(this.pathInput.Text));
            this.LoadImageDimensions();
        }

        private void SaveSettings()
        {
            AppInfo.BeginUpdate(false);
            SettingsBase.Store.SetValue(StringDecoder.DecodeString(540081948), this.ReadPixelSize());
            SettingsBase.Store.SetValue(StringDecoder.DecryptString(1890623598), this.ReadDpi());
            SettingsBase.Store.SetValue(StringDecoder.Decrypt(957506257), this.pathInput.Text);
            SettingsBase.Store.SetValue(StringDecoder.DecodeString5(1434660505), this.ReadRatio());
            SettingsBase.Store.SetValue(StringDecoder.DecryptString2(687115737), this.fixedAspectBox.IsChecked == true);
            AppInfo.EndUpdate(false);
        }

        private void ApplyTranslations()
        {
            string unit = this.isMetric ? StringDecoder.DecodeString(540081947) : StringDecoder.DecryptString2(687115736);
            this.okButton.Content = Localizer.Creator.Translate(StringDecoder.DecodeString6(224054260));
            this.cancelButton.Content = Localizer.Creator.Translate(StringDecoder.DecodeString2(1906432578));
            this.titleLabel.Content = Localizer.Creator.Translate(StringDecoder.DecodeString4(1467998944));
            this.widthLabel.Content = SplineShape.SelectString(Localizer.Creator.Translate(StringDecoder.DecodeString3(1540053275)), StringDecoder.DecodeString3(1540053258), unit, 251, 135);
            this.heightLabel.Content = SplineShape.SelectString(Localizer.Creator.Translate(StringDecoder.DecryptString(1890623599)), StringDecoder.DecryptString(1890623613), unit, 132, 248);
            this.pixelSizeLabel.Content = SplineShape.SelectString(Localizer.Creator.Translate(StringDecoder.DecodeString4(1467998943)), StringDecoder.DecodeString4(1467998954), unit, 222, 162);
            this.pathLabel.Content = Localizer.Creator.Translate(StringDecoder.DecodeString(540081946));
            this.lockWidthBox.Content = Localizer.Creator.Translate(StringDecoder.DecryptString(1890623596));
            this.ratioLabel.Content = Localizer.Creator.Translate(StringDecoder.Decrypt(957506256)).Replace(StringDecoder.Decrypt(957506259), unit);
            this.fixedAspectBox.Content = Localizer.Creator.Translate(StringDecoder.DecodeString3(1540053268));
        }

        /// <summary>
        /// Handles the <see cref="E:System.Windows.UIElement.KeyDown" /> event.
        /// </summary>
        /// <param name="e">The KeyEventArgs instance containing the event data.</param>
        private void PathInput_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.accepted = false;
                CrossMarker.CloseWindow(this, 884, 863);
            }
            if (e.Key == Key.Return)
            {
                this.accepted = true;
                this.Close();
            }
        }

        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.Visibility == Visibility.Visible)
            {
                this.Height = BinaryWriteHelper.GetHeight(this.pathInput, 989, 1021);
                this.pathInput.Focus();
            }
        }

        /// <summary>
        /// Handles the <see cref="E:System.Windows.Controls.Button.Click" /> event.
        /// </summary>
        /// <param name="e">The RoutedEventArgs instance containing the event data.</param>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.accepted = true;
            CrossMarker.CloseWindow(this, 605, 630);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.accepted = false;
            CrossMarker.CloseWindow(this, 702, 661);
        }

        public void FocusPathInput()
        {
            PathImporter.SetCaret(this.pathInput, 0, 529, 546);
            this.pathInput.SelectionLength = this.pathInput.Text.Length;
            this.pathInput.Focus();
        }

        /// <summary>
        /// Handles the <see cref="E:System.Windows.FrameworkElement.Loaded" /> event.
        /// </summary>
        /// <param name="e">The RoutedEventArgs instance containing the event data.</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.FocusPathInput();
            ViewRefresher.Refresh();
            if (ArcSegment.StringContains(ConfigReader.GetValue(AppSettings.GetCurrent(), 132, 210), StringDecoder.DecodeString2(1906432681), 496, 490))
            {
                this.Height += 20.0;
            }
        }

        /// <summary>
        /// Handles the <see cref="E:System.Windows.Window.Closing" /> event.
        /// </summary>
        /// <param name="e">The CancelEventArgs instance containing the event data.</param>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            this.SaveSettings();
            DialogResult = new bool?(this.accepted);
        }

        /// <summary>
        /// Handles the <see cref="E:System.Windows.Controls.Button.Click" /> event.
        /// </summary>
        /// <param name="e">The RoutedEventArgs instance containing the event data.</param>
        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            ShapeGroup.SetFilter(openFileDialog, StringDecoder.ResolveString(1017064545), 99, 23);
            bool? flag = openFileDialog.ShowDialog();
            if (flag == true)
            {
                this.pathInput.Text = openFileDialog.FileName;
                this.previewImage.Source = new BitmapImage(new Uri(openFileDialog.FileName));
                this.LoadImageDimensions();
            }
        }

        /// <summary>
        /// Handles the <see cref="E:System.Windows.FrameworkElement.SizeChanged" /> event.
        /// </summary>
        /// <param name="e">The SizeChangedEventArgs instance containing the event data.</param>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.previewBorder.Width = RectDialog.GetElementDimension(this.rootGrid, 942, 926) - 20.0;
        }

        private void LoadImageDimensions()
        {
            this.isUpdating = true;
            AppInfo.BeginUpdate(false);
            BitmapImage bitmapImage = (BitmapImage)this.previewImage.Source;
            if (this.isMetric)
            {
                this.widthInput.Text = Math.Round(bitmapImage.PixelWidth / bitmapImage.DpiX * 25.4, 2).ToString();
                double value2 = Math.Round(bitmapImage.PixelHeight / bitmapImage.DpiY * 25.4, 2);
                this.heightInput.Text = value2.ToString();
            }
            else
            {
                this.widthInput.Text = Math.Round(bitmapImage.PixelWidth / bitmapImage.DpiX, 4).ToString();
                this.heightInput.Text = Math.Round(bitmapImage.PixelHeight / bitmapImage.DpiY, 4).ToString();
            }
            AppInfo.EndUpdate(false);
            this.isUpdating = false;
            this.UpdateResult(true);
        }

        /// <summary>
        /// Handles the <see cref="E:System.Windows.Controls.TextBox.TextChanged" /> event.
        /// </summary>
        /// <param name="e">The TextChangedEventArgs instance containing the event data.</param>
        private void RatioInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.ratioInput.Text.Replace(StringDecoder.Decrypt(957506093), StringDecoder.DecodeString2(1906432551));
        }

        /// <summary>
        /// Handles the <see cref="E:System.Windows.Controls.TextBox.TextChanged" /> event.
        /// </summary>
        /// <param name="e">The TextChangedEventArgs instance containing the event data.</param>
        private void DpiInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            SplineShape.SelectString(this.dpiInput.Text, StringDecoder.DecodeString4(1467998942), StringDecoder.DecodeString5(1434660477), 724, 680);
            this.UpdateResult(false);
        }

        private void PixelSizeInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            SplineShape.SelectString(this.pixelSizeInput.Text, StringDecoder.DecryptString2(687115739), StringDecoder.DecodeString3(1540053443), 457, 437);
            this.UpdateResult(false);
        }

        /// <summary>
        /// Handles the <see cref="E:System.Windows.Controls.TextBox.TextChanged" /> event.
        /// </summary>
        /// <param name="e">The TextChangedEventArgs instance containing the event data.</param>
        private void HeightInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            SplineShape.SelectString(this.heightInput.Text, StringDecoder.ResolveString(1017064544), StringDecoder.DecodeString(540081945), 864, 796);
            if (!this.isUpdating && this.lockWidthBox.IsChecked == true && this.previewImage.Source != null)
            {
                double widthPerHeight = this.previewImage.Source.Width / this.previewImage.Source.Height;
                AppInfo.BeginUpdate(false);
                this.isUpdating = true;
                this.widthInput.Text = (widthPerHeight * this.ReadHeight()).ToString();
                this.isUpdating = false;
                AppInfo.EndUpdate(false);
            }
            this.UpdateResult(false);
        }

        private void WidthInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            SplineShape.SelectString(this.widthInput.Text, StringDecoder.DecryptString(1890623597), StringDecoder.DecodeString6(224054221), 699, 711);
            if (!this.isUpdating && this.lockWidthBox.IsChecked == true && this.previewImage.Source != null)
            {
                double heightPerWidth = this.previewImage.Source.Height / this.previewImage.Source.Width;
                AppInfo.BeginUpdate(false);
                this.isUpdating = true;
                this.heightInput.Text = (heightPerWidth * this.ReadWidth()).ToString();
                this.isUpdating = false;
                AppInfo.EndUpdate(false);
            }
            this.UpdateResult(false);
        }

        private void UpdateResult(bool silent = false)
        {
            if (this.isCalculating)
            {
                return;
            }
            this.isCalculating = true;
            if (this.previewImage != null && this.previewImage.Source != null && this.ReadPixelSize() > 0.0 && this.ReadWidth() > 0.0 && this.ReadHeight() > 0.0)
            {
                int pixelCount = 500001;
                try
                {
                    bool warnUser = false;
                    while (pixelCount > 500000)
                    {
                        double horizontalScale = this.ReadWidth() / this.previewImage.Source.Width;
                        double verticalScale = this.ReadHeight() / this.previewImage.Source.Height;
                        double horizontalStep = this.ReadPixelSize() / horizontalScale;
                        double verticalStep = this.ReadPixelSize() / verticalScale;
                        pixelCount = (int)Math.Min(this.previewImage.Source.Width / horizontalStep * (this.previewImage.Source.Height / verticalStep), int.MaxValue);
                        if (pixelCount > 500000)
                        {
                            AppInfo.BeginUpdate(false);
                            this.pixelSizeInput.Text = (this.ReadPixelSize() * 1.001).ToString();
                            warnUser = !silent;
                            AppInfo.EndUpdate(false);
                        }
                    }
                    if (warnUser)
                    {
                        MessageBox.Show(Localizer.Creator.Translate(StringDecoder.DecodeString4(1467998941)), Localizer.Creator.Translate(StringDecoder.DecodeString5(1434660506)), MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
                catch
                {
                }
                this.resultLabel.Content = Localizer.Creator.Translate(StringDecoder.DecodeString4(1467998940)).Replace(StringDecoder.DecodeString4(1467998954), pixelCount.ToString());
            }
            this.isCalculating = false;
        }

        internal static string GetFontSource(FontFamily family, int key1, int key2)
        {
            return family.Source;
        }
    }
}
