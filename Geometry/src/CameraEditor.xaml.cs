/*
 * Modal WPF dialog that builds its choices from a Rect3D given at construction and reports whether
 * the user confirmed. The constructor stores the box, then captions four options, three of them
 * with numbers computed from it. After the window closes, callers read ComputeResult and the
 * Get*Value accessors, which parse the text boxes. OK/Enter and Cancel/Escape set a shared flag
 * and close, and the Closing handler copies that flag into DialogResult.
 */
namespace Geometry {
    public partial class Rect3DDialog : System.Windows.Window {

        /// <summary>
        /// Carries the outcome from the button and key handlers to the Closing handler. It stays
        /// false if the window is closed any other way, such as from the title bar.
        /// </summary>
        bool flag;
        /// <summary>
        /// Box from the constructor, read by setCtrlEnv and ComputeResult and passed by ref to the
        /// depth helpers.
        /// </summary>
        System.Windows.Media.Media3D.Rect3D rect;


        /// <summary>
        /// Tests the options in a fixed order (Fourth, First, Second, Third) and returns on the
        /// first checked one, or 0 if none is checked. For Third, rect.Z of 2 and WidthBox text "3"
        /// give 5.
        /// </summary>
        public double ComputeResult() {
            if (FourthOption.IsChecked == true)
                return ValueConverter2.ToDouble(ScaleBox.Text, 0);
            if (FirstOption.IsChecked == true)
                return MeshBuilder.GetDepth(ref rect, 471, 417) + StateChangedEventArgs.GetDepth(ref rect, 1012, 998);
            if (SecondOption.IsChecked == true)
                return MeshBuilder.GetDepth(ref rect, 941, 987) + StateChangedEventArgs.GetDepth(ref rect, 298, 312) / 2 + ValueConverter2.ToDouble(WidthBox.Text, 0) / 2;
            if (ThirdOption.IsChecked == true)
                return rect.Z + ValueConverter2.ToDouble(WidthBox.Text, 0);
            return 0;
        }

        public int GetCountValue() {
            return ValueConverter2.ToInt(CountBox.Text, 0);
        }

        public double GetWidthValue() {
            return ValueConverter2.ToDouble(WidthBox.Text, 0);
        }

        public double GetHeightValue() {
            return ValueConverter2.ToDouble(HeightBox.Text, 0);
        }

        public double GetDepthValue() {
            return ValueConverter2.ToDouble(DepthBox.Text, 0);
        }


        public Rect3DDialog(System.Windows.Media.Media3D.Rect3D bounds) {
            InitializeComponent();
            if (ConfigCheck.Matches(TORVITRO.Motion.MotionScript.GetValue(AppSettings.Current(), 355, 338), StringDecoder.Decode(1825513643), 817, 841))
                this.WindowStyle = System.Windows.WindowStyle.ToolWindow;

            // Must be stored before setCtrlEnv, because the option captions are computed from it.
            rect = bounds;
            CountBox.Text = StringDecoder.DecryptString(65597384);
            setCtrlEnv();
        }


        protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e) {
            base.OnKeyDown(e);
        }


        private void setCtrlEnv() {
            OkButton.Content = Localizer.ResourceLookup.Get(StringDecoder.DecodeString3(1419167404));
            CancelButton.Content = Localizer.ResourceLookup.Get(StringDecoder.ResolveString3(1195819702));

            // Caption numbers are formatted once, with the current culture, so they don't follow
            // later edits. Unlike ComputeResult's Second branch, the middle value adds no width.
            double top = MeshBuilder.GetDepth(ref rect, 278, 352) + StateChangedEventArgs.GetDepth(ref rect, 783, 797);
            FirstOption.Content = TextFormatter.Format(Localizer.ResourceLookup.Get(StringDecoder.DecodeString2(673209421)), StringDecoder.DecodeString2(673209455), top.ToString(), 686, 710);

            double middle = MeshBuilder.GetDepth(ref rect, 613, 531) + StateChangedEventArgs.GetDepth(ref rect, 929, 947) / 2;
            SecondOption.Content = TextFormatter.Format(Localizer.ResourceLookup.Get(StringDecoder.Decode(1825513660)), StringDecoder.Decode(1825513623), middle.ToString(), 271, 359);

            double bottom = MeshBuilder.GetDepth(ref rect, 97, 23);
            ThirdOption.Content = TextFormatter.Format(Localizer.ResourceLookup.Get(StringDecoder.ResolveString3(1195819705)), StringDecoder.ResolveString3(1195819672), bottom.ToString(), 841, 801);

            FourthOption.Content = Localizer.ResourceLookup.Get(StringDecoder.DecryptString(65597385));
            OptionLabel.Content  = Localizer.ResourceLookup.Get(StringDecoder.DecodeString(1266591281));
            CountLabel.Content   = Localizer.ResourceLookup.Get(StringDecoder.ResolveString2(2082973898));
            WidthLabel.Content   = Localizer.ResourceLookup.Get(StringDecoder.Decode(1825513659));
            HeightLabel.Content  = Localizer.ResourceLookup.Get(StringDecoder.ResolveString(1296866845));
            DepthLabel.Content   = Localizer.ResourceLookup.Get(StringDecoder.DecryptString(65597398));
        }


        /// <summary>
        /// Escape and Enter mirror the Cancel and OK buttons. Close then raises Closing, where the
        /// flag becomes DialogResult.
        /// </summary>
        private void keyUp(object sender, System.Windows.Input.KeyEventArgs e) {
            if (e.Key == System.Windows.Input.Key.Escape) {
                flag = false;
                this.Close();
            }
            if (e.Key == System.Windows.Input.Key.Enter) {
                flag = true;
                this.Close();
            }
        }


        private void chageSettings(object sender, System.Windows.DependencyPropertyChangedEventArgs e) {
            CameraList.GetVisibility(this, 638, 577);
        }


        private void btn1_Click(object sender, System.Windows.RoutedEventArgs e) {
            flag = true;
            this.Close();
        }


        private void btn2_Click(object sender, System.Windows.RoutedEventArgs e) {
            flag = false;
            this.Close();
        }


        public void OnReady() {
        }


        private void OnMin(object sender, System.Windows.RoutedEventArgs e) {
            OnReady();
            BoundsMath.Refresh();
            // Shrinks the window by 15 device-independent units only when the configured setting
            // matches.
            if (ConfigCheck.Matches(TORVITRO.Motion.MotionScript.GetValue(AppSettings.Current(), 575, 526), StringDecoder.ResolveString3(1195819628), 131, 251))
                this.Height -= 15;
        }

        private void whenUnknown(object sender, System.ComponentModel.CancelEventArgs e) {
            // WPF accepts this only for a window opened with ShowDialog, which then returns this
            // value.
            DialogResult = flag;
        }
    }
}
