/*
 * Runs a modal dialog that picks an image file, works out the image's physical width and height
 * from its pixel size and DPI, and keeps a step-size cap large enough that the number of cap-sized
 * cells over that area stays at or below 500000. Init reads stored settings into the text boxes at
 * construction, and SaveSettings writes them back whenever the window closes. Loading an image
 * goes through LoadPic, which fills the size boxes and then calls GetAll; edits to the size, cap
 * or DPI boxes also lead into GetAll. Two flags stop the handlers from feeding back into each
 * other: _updating stops the width and height boxes from mirroring a write made by code, and
 * _updating2 stops GetAll from re-entering when it rewrites the cap box.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

using Microsoft.Win32;

using TORVITRO.Motion;
namespace Geometry
{
    /// <summary>
    /// Interaction logic for ImageMeasureWindow.xaml
    /// </summary>
    public partial class ImageMeasureWindow : Window
    {
        /// <summary>
        /// Becomes DialogResult in Window_Closing; OK or Return set it true, Cancel or Escape set
        /// it false.
        /// </summary>
        bool _resul;
        /// <summary>
        /// Mode chosen by the caller: true converts pixels to millimetres at 2 decimals and
        /// defaults scale to 5, false keeps pixels divided by DPI at 4 decimals and defaults scale
        /// to 0.2; it also picks the unit text placed into captions.
        /// </summary>
        bool _pic;
        /// <summary>
        /// Set while code writes a size box, so the width and height handlers skip aspect-ratio
        /// mirroring instead of bouncing back.
        /// </summary>
        bool _updating;
        /// <summary>
        /// Guards GetAll, which rewrites sizeCapBox and would otherwise re-enter itself through
        /// SizeCapBox_TextChanged.
        /// </summary>
        bool _updating2;

        /// <summary>
        /// Each numeric property re-parses its box on every read and falls back to 0 on unparsable
        /// text, so an empty or invalid size or cap fails GetAll's positive checks and skips the
        /// count.
        /// </summary>
        public double WidthMm
        {
            get { return ValueConverter2.ToDouble(this.widthMmBox.Text, 0d); }
        }

        public double HeightMm
        {
            get { return ValueConverter2.ToDouble(this.heightMmBox.Text, 0d); }
        }

        public double SizeCapMm
        {
            get { return ValueConverter2.ToDouble(this.sizeCapBox.Text, 0d); }
        }

        public int Dpi
        {
            get { return ValueConverter2.ToInt32(this.dpiBox.Text, 0); }
        }

        public double Scale
        {
            get { return ValueConverter2.ToDouble(this.scaleBox.Text, 0d); }
        }

        public string FilePath
        {
            get { return this.pathTextBox.Text; }
        }

        public bool IsDpiLocked
        {
            // A null IsChecked counts as unlocked.
            get { return this.dpiLockCheck.IsChecked == true; }
        }

        public ImageMeasureWindow(bool pic)
        {
            // _pic is stored before UpdateButtons and Init because both read it, and
            // InitializeComponent must run before them because they write to named controls.
            _pic = pic;
            InitializeComponent();
            if (ConfigCheck.Matches(MotionScript.GetName(AppSettings.Current(), 423, 406), StringDecoder.DecodeString4(877433982), 185, 193))
                this.WindowStyle = WindowStyle.ToolWindow;
            UpdateButtons();
            Init();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Ctrl+Space switches between a bare window and the tool-window style, adding 20 to
            // the height when the title bar comes back and removing 20 when it goes; the switch to
            // bare happens only when the ConfigCheck call returns false.
            if (e.Key == Key.Space && (System.Windows.Input.Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                if (WindowStyle == System.Windows.WindowStyle.None)
                {
                    WindowStyle = System.Windows.WindowStyle.ToolWindow;
                    this.Height += 20;
                }
                else if (!ConfigCheck.Matches(MotionScript.GetName(AppSettings.Current(), 252, 205), StringDecoder.Decode(1825513643), 1000, 912))
                {
                    WindowStyle = System.Windows.WindowStyle.None;
                    this.Height -= 20;
                }
                e.Handled = true;
            }
            base.OnKeyDown(e);
        }
        void Init()
        {
            AppPaths.BeginUpdate(false);
            // The stored cap falls back to a second stored value, then to 0.008; the DPI falls
            // back to 2 and the DPI lock to checked.
            this.sizeCapBox.Text = FontFactory.Api.GetDouble(StringDecoder.DecodeString4(877433981), FontFactory.Api.GetDouble(StringDecoder.DecodeString4(877433980), 0.008)).ToString();
            this.dpiBox.Text = FontFactory.Api.GetInt(StringDecoder.ResolveString3(1195819683), 2).ToString();
            this.pathTextBox.Text = FontFactory.Api.GetString(StringDecoder.DecryptString(65597433), StringDecoder.ResolveString3(1195819591));
            this.scaleBox.Text = FontFactory.Api.GetDouble(StringDecoder.DecodeString2(673209436), _pic ? 5 : 0.2).ToString();
            this.dpiLockCheck.IsChecked = FontFactory.Api.GetBool(StringDecoder.DecodeString5(1122166714), true);
            AppPaths.EndUpdate(false);

            // Writing the boxes above fires their TextChanged handlers while the preview still has
            // no source, so GetAll does nothing until LoadPic runs here; a stored path to a
            // missing file leaves the preview empty.
            if (System.IO.File.Exists(this.pathTextBox.Text))
            {
                this.previewImage.Source = new BitmapImage(new Uri(this.pathTextBox.Text));
                LoadPic();
            }
        }
        void SaveSettings()
        {
            // Called from Window_Closing, so every way of closing stores the current values;
            // unparsable DPI or scale text is stored as 0.
            AppPaths.BeginUpdate(false);
            FontFactory.Api.Set(StringDecoder.ResolveString2(2082973912), SizeCapMm);
            FontFactory.Api.Set(StringDecoder.Decode(1825513642), Dpi);
            FontFactory.Api.Set(StringDecoder.ResolveString(1296866826), this.pathTextBox.Text);
            FontFactory.Api.Set(StringDecoder.DecryptString(65597382), Scale);
            FontFactory.Api.Set(StringDecoder.DecodeString(1266591265), this.dpiLockCheck.IsChecked == true);
            AppPaths.EndUpdate(false);
        }
        void UpdateButtons()
        {
            // The unit text bd is chosen by mode and replaces a placeholder in the width, height,
            // DPI and scale captions.
            string bd = StringDecoder.ResolveString2(2082973919);
            if (!_pic)
                bd = StringDecoder.DecodeString(1266591264);
            this.okButton.Content = Localizer.ResourceLookup.Get(StringDecoder.DecodeString5(1122166607));
            this.cancelButton.Content = Localizer.ResourceLookup.Get(StringDecoder.DecodeString3(1419167384));
            this.titleLabel.Content = Localizer.ResourceLookup.Get(StringDecoder.ResolveString3(1195819682));
            this.widthCaption.Content = Localizer.ResourceLookup.Get(StringDecoder.DecodeString2(673209439)).Replace(StringDecoder.DecodeString2(673209455), bd);
            this.heightCaption.Content = Localizer.ResourceLookup.Get(StringDecoder.Decode(1825513641)).Replace(StringDecoder.Decode(1825513623), bd);
            this.dpiCaption.Content = Localizer.ResourceLookup.Get(StringDecoder.ResolveString3(1195819685)).Replace(StringDecoder.ResolveString3(1195819672), bd);
            this.pathCaption.Content = Localizer.ResourceLookup.Get(StringDecoder.ResolveString2(2082973918));
            this.widthLockCheck.Content = Localizer.ResourceLookup.Get(StringDecoder.Decode(1825513640));
            this.scaleCaption.Content = Localizer.ResourceLookup.Get(StringDecoder.ResolveString(1296866825)).Replace(StringDecoder.ResolveString(1296866824), bd);
            this.dpiLockCheck.Content = Localizer.ResourceLookup.Get(StringDecoder.DecodeString2(673209438));
        }
        void PathTextBox_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Both keys close the window; Window_Closing then copies _resul into DialogResult.
            if (e.Key == Key.Escape)
            {
                _resul = false;
                this.Close();
            }
            if (e.Key == Key.Return)
            {
                _resul = true;
                this.Close();
            }
        }
        void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.Visibility == Visibility.Visible)
            {
                // On becoming visible, the height is recomputed from the path box's measured size
                // and the path box takes focus.
                this.Height = ColorSchemeUpdater.GetElementSize(this.pathTextBox, 65, 16);
                this.pathTextBox.Focus();
            }
        }
        void FinishOk(object sender, RoutedEventArgs e)
        {
            _resul = true;
            this.Close();
        }
        void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            _resul = false;
            this.Close();
        }
        public void FocusPathBox()
        {
            // Selecting the whole path means typing replaces it outright.
            this.pathTextBox.SelectionStart = 0;
            this.pathTextBox.SelectionLength = this.pathTextBox.Text.Length;
            this.pathTextBox.Focus();
        }
        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            FocusPathBox();
            BoundsMath.Update();
            if (ConfigCheck.Matches(MotionScript.GetName(AppSettings.Current(), 898, 947), StringDecoder.DecodeString3(1419167337), 235, 147))
                this.Height += 20;
        }
        void Window_Closing(object sender, CancelEventArgs e)
        {
            SaveSettings();
            // Setting DialogResult is valid only for a window opened with ShowDialog; WPF throws
            // for a window shown without it.
            DialogResult = _resul;
        }
        void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog();
            Dialogs2.SetFilter(dialog, StringDecoder.DecodeString4(877433971), 113, 20);
            if (dialog.ShowDialog() == true)
            {
                // The helper's string goes into the box, but the preview loads from
                // dialog.FileName directly.
                this.pathTextBox.Text = Document3.GetDialogString(dialog, 40, 114);
                this.previewImage.Source = new BitmapImage(new Uri(dialog.FileName));
                LoadPic();
            }
        }
        void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The preview border tracks the root grid's measured width less 20 on every resize.
            this.previewBorder.Width = ColorSchemeUpdater.GetElementSize(this.rootGrid, 241, 161) - 20;
        }
        void LoadPic()
        {
            _updating = true;
            AppPaths.BeginUpdate(false);
            // The cast needs a BitmapImage source, which both callers set just before calling.
            var source = (BitmapImage)this.previewImage.Source;
            if (_pic)
            {
                // Example: 600 pixels at 300 DPI is 2 inches, shown as 50.8 in picture mode and as
                // 2 otherwise.
                this.widthMmBox.Text = Math.Round(source.PixelWidth / source.DpiX * 25.4, 2).ToString();
                this.heightMmBox.Text = Math.Round(source.PixelHeight / source.DpiY * 25.4, 2).ToString();
            }
            else
            {
                this.widthMmBox.Text = Math.Round(source.PixelWidth / source.DpiX, 4).ToString();
                this.heightMmBox.Text = Math.Round(source.PixelHeight / source.DpiY, 4).ToString();
            }
            AppPaths.EndUpdate(false);
            _updating = false;
            // Passing true means any cap increase made for the freshly loaded size happens without
            // a message.
            GetAll(true);
        }
        private void ScaleBox_TextChanged(object sender, TextChangedEventArgs e)
        {
        }
        private void DpiBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Recomputes the count on each edit, with a message if the cap has to grow.
            GetAll(false);
        }
        private void SizeCapBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            GetAll(false);
        }
        private void HeightMmBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!_updating && this.widthLockCheck.IsChecked == true && this.previewImage.Source != null)
            {
                // The ratio comes from the source's width over height, so with a 200 by 100 source
                // a height of 30 gives a width of 60; _updating keeps the width handler from
                // writing the height back.
                double ratio = this.previewImage.Source.Width / this.previewImage.Source.Height;
                AppPaths.BeginUpdate(false);
                _updating = true;
                this.widthMmBox.Text = (ratio * HeightMm).ToString();
                _updating = false;
                AppPaths.EndUpdate(false);
            }
            GetAll(false);
        }
        private void WidthMmBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!_updating && this.widthLockCheck.IsChecked == true && this.previewImage.Source != null)
            {
                double ratio = this.previewImage.Source.Width / this.previewImage.Source.Height;
                AppPaths.BeginUpdate(false);
                _updating = true;
                // Mirror of the height handler: with a ratio of 2, a width of 60 gives a height of
                // 30.
                this.heightMmBox.Text = (WidthMm / ratio).ToString();
                _updating = false;
                AppPaths.EndUpdate(false);
            }
            GetAll(false);
        }

        void GetAll(bool second = false)
        {
            if (_updating2)
                return;
            _updating2 = true;
            // previewImage is checked for null because text handlers can fire while
            // InitializeComponent is still building controls.
            if (this.previewImage != null && this.previewImage.Source != null && SizeCapMm > 0 && WidthMm > 0 && HeightMm > 0)
            {
                // Starting above the limit forces at least one pass through the loop.
                int count = 500001;
                try
                {
                    bool enlarged = false;
                    while (count > 500000)
                    {
                        double mmPerPixelX = WidthMm / this.previewImage.Source.Width;
                        double mmPerPixelY = HeightMm / this.previewImage.Source.Height;
                        double pixelsPerStepX = SizeCapMm / mmPerPixelX;
                        double pixelsPerStepY = SizeCapMm / mmPerPixelY;
                        // The product reduces to (WidthMm / cap) * (HeightMm / cap); 100 by 50 mm
                        // with cap 0.08 gives 1250 * 625 = 781250, over the limit, while cap 0.1
                        // gives exactly 500000, which passes. Min keeps the cast to int from
                        // overflowing.
                        count = (int)Math.Min(this.previewImage.Source.Width / pixelsPerStepX * (this.previewImage.Source.Height / pixelsPerStepY), int.MaxValue);
                        if (count > 500000)
                        {
                            AppPaths.BeginUpdate(false);
                            // Each pass grows the cap by 0.1 percent and rereads it from the box,
                            // so the loop ends once the cell count falls to 500000 or below.
                            this.sizeCapBox.Text = (SizeCapMm * 1.001).ToString();
                            // Only calls from edits, not from LoadPic, lead to the warning
                            // message.
                            enlarged = !second;
                            AppPaths.EndUpdate(false);
                        }
                    }
                    if (enlarged)
                        System.Windows.MessageBox.Show(Localizer.ResourceLookup.Get(StringDecoder.ResolveString3(1195819687)), Localizer.ResourceLookup.Get(StringDecoder.DecryptString(65597383)), MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                catch
                { }
                // The status shows the last computed count, even after an exception inside the try
                // block.
                this.statusLabel.Content = Localizer.ResourceLookup.Get(StringDecoder.ResolveString3(1195819686)).Replace(StringDecoder.ResolveString3(1195819672), count.ToString());
            }
            _updating2 = false;
        }

        /// <summary>
        /// Each of these static helpers does one member access or call on its first argument; the
        /// two integer arguments do not change the result.
        /// </summary>
        internal static string GetText(TextBox textBox, int key1, int key2)
        {
            return textBox.Text;
        }

        internal static SlimDX.Matrix GetTopMatrix(SlimDX.Direct3D9.MatrixStack stack, int key1, int key2)
        {
            return stack.Top;
        }

        internal static void SetMaterial(SlimDX.Direct3D9.Device device, SlimDX.Direct3D9.Material material, int key1, int key2)
        {
            device.Material = material;
        }

        internal static void ShowWindow(Window window, int key1, int key2)
        {
            window.Show();
        }
    }
}
