using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Media3D;

namespace Geometry {
    /// <summary>The hand-written members of OptionsDialog; its markup is OptionsDialog.xaml.</summary>
    public partial class OptionsDialog : Window {
        public OptionsDialog() {
            this.InitializeComponent();

            if (ConfigCheck.AreEqual(TORVITRO.Motion.MotionScript.GetValue(AppSettings.GetInstance(), 59, 10), StringDecoder.DecodeString5(1122166706), 176, 200)) {
                WindowStyle = System.Windows.WindowStyle.ToolWindow;
            }

            this.Localize();
        }

        private void Localize() {
			PageSelectionWindow.SetContent(this.OkButton, Localizer.ResourceLookup.Translate(StringDecoder.DecodeString5(1122166607)), 1006, 967);
			PageSelectionWindow.SetContent(this.HeaderLabel, Localizer.ResourceLookup.Translate(StringDecoder.ResolveString3(1195819696)), 311, 286);
			PageSelectionWindow.SetContent(this.FirstRadio, Localizer.ResourceLookup.Translate(StringDecoder.DecodeString2(673209428)), 85, 124);
			PageSelectionWindow.SetContent(this.SecondRadio, Localizer.ResourceLookup.Translate(StringDecoder.DecodeString4(877433963)), 257, 296);
			PageSelectionWindow.SetContent(this.FirstCheck, Localizer.ResourceLookup.Translate(StringDecoder.DecodeString5(1122166668)), 885, 860);
			this.SecondCheck.Content = Localizer.ResourceLookup.Translate(StringDecoder.DecodeString3(1419167376));
			this.StatusLabel.Content = Localizer.ResourceLookup.Translate(StringDecoder.ResolveString3(1195819699));
			PageSelectionWindow.SetContent(this.CancelButton, Localizer.ResourceLookup.Translate(StringDecoder.DecodeString3(1419167384)), 71, 110);
        }

        private void OkButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            this.DialogResult = true;
			SplineCurve2.CloseWindow(this, 882, 822);
        }

        private void CancelButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            this.DialogResult = false;
			SplineCurve2.CloseWindow(this, 317, 377);
        }

        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e) {
            if (ConfigCheck.AreEqual(TORVITRO.Motion.MotionScript.GetValue(AppSettings.GetInstance(), 851, 866), StringDecoder.ResolveString3(1195819628), 196, 188)) {
                this.Height -= 20;
            }
        }

        [System.Security.SecuritySafeCritical]
        static OptionsDialog() {
            Bootstrap.Initialize();
        }

        internal static double SelectMatrixValue(ref Matrix3D matrix, int first, int second) {
            switch (second ^ first) {
                case 13:
                    return matrix.M44;
                case 14:
                    return matrix.M32;
                case 15:
                    return matrix.OffsetY;
                default:
                    throw new ArgumentOutOfRangeException("second");
            }
        }

        internal static void SetMinHeight(FrameworkElement element, double value, int first, int second) {
            if ((second ^ first) != 107) {
                throw new ArgumentOutOfRangeException("second");
            }
            element.MinHeight = value;
        }

        internal static void SetMinWidth(FrameworkElement element, double value, int first, int second) {
            if ((second ^ first) != 2) {
                throw new ArgumentOutOfRangeException("second");
            }
            element.MinWidth = value;
        }

        /// <summary>
        /// Applies value to exactly one property, chosen by check ^ key: 109 sets Top, 108 sets
        /// Width, and any other result leaves the control unchanged.
        /// </summary>
        internal static void SetControlLayout(System.Windows.Forms.Control control, int value, int key, int check) {
            switch (check ^ key)
            {
                case 109:
                    control.Top = value;
                    break;
                case 108:
                    control.Width = value;
                    break;
            }
        }
    }
}
