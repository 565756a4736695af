/*
 * Shows a modal dialog for choosing a Z level of a 3D box (its top, middle, bottom or a typed
 * value) along with several numeric inputs. The constructor stores the box, and LocalizeTexts
 * labels the radio buttons with the levels computed from it. After the dialog closes, callers read
 * CalculateWidth and the Read methods. The buttons and the Return and Escape keys set the accepted
 * flag and close the window, and Window_Closing turns that flag into DialogResult.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class RectDialog : Window
    {
        /// <summary>
        /// Set by OK or Return and cleared by Cancel or Escape. It stays false when the window is
        /// closed any other way, so those closes count as a cancel.
        /// </summary>
        private bool accepted;
        /// <summary>
        /// Box passed to the constructor. Its Z and SizeZ give the levels offered by the first
        /// three radio buttons.
        /// </summary>
        private Rect3D bounds;

        /// <summary>
        /// Returns a Z coordinate chosen by the checked radio button. FourthRadio is tested first,
        /// so it wins if several are checked. With Z 10, SizeZ 20 and a second value of 4, the
        /// first option gives 30, the second 20 + 2 = 22 and the third 14. With no button checked
        /// the result is 0.
        /// </summary>
        public double CalculateWidth()
        {
            if (FourthRadio.IsChecked == true)
                return ValueConverter2.ToDouble(ResultTextBox.Text, 0d);
            if (FirstRadio.IsChecked == true)
                return bounds.Z + bounds.SizeZ;
            if (SecondRadio.IsChecked == true)
                return bounds.Z + bounds.SizeZ / 2d + ValueConverter2.ToDouble(SecondTextBox.Text, 0d) / 2d;
            if (ThirdRadio.IsChecked == true)
                return bounds.Z + ValueConverter2.ToDouble(SecondTextBox.Text, 0d);
            return 0d;
        }

        public int ReadCount()
        {
            // The text box this parses is pre-filled by the constructor.
            return ValueConverter2.ToInt32(TopTextBox.Text, 0);
        }

        public double ReadSecondValue()
        {
            return ValueConverter2.ToDouble(SecondTextBox.Text, 0d);
        }

        public double ReadThirdValue()
        {
            return ValueConverter2.ToDouble(ThirdTextBox.Text, 0d);
        }

        public double ReadFourthValue()
        {
            return ValueConverter2.ToDouble(FourthTextBox.Text, 0d);
        }

        public RectDialog(Rect3D rect)
        {
            InitializeComponent();
            if (TextFormatter.Format(AppSettings.GetCurrent()).Contains(StringDecoder.DecryptString(1890623601)))
                WindowStyle = WindowStyle.ToolWindow;
            // bounds must be set before LocalizeTexts runs, because that method writes levels
            // computed from it into the radio captions.
            bounds = rect;
            TopTextBox.Text = StringDecoder.DecodeString5(1434660495);
            LocalizeTexts();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
        }

        private void LocalizeTexts()
        {
            OkButton.Content = Localizer.Creator.Translate(StringDecoder.DecodeString2(1906432598));
            CancelButton.Content = Localizer.Creator.Translate(StringDecoder.DecodeString4(1467998924));

            // Each caption appends the level its radio button selects, matching the arithmetic in
            // CalculateWidth. With Z 10 and SizeZ 20, the captions show 30, 20 and 10.
            double top = bounds.Z + bounds.SizeZ;
            FirstRadio.Content = Localizer.Creator.Translate(StringDecoder.DecodeString3(1540053288))
                + StringDecoder.DecodeString3(1540053258) + top.ToString();

            double middle = bounds.Z + bounds.SizeZ / 2d;
            SecondRadio.Content = Localizer.Creator.Translate(StringDecoder.DecryptString(1890623584))
                + StringDecoder.DecryptString(1890623613) + middle.ToString();

            double bottom = bounds.Z;
            ThirdRadio.Content = Localizer.Creator.Translate(StringDecoder.DecodeString4(1467998923))
                + StringDecoder.DecodeString4(1467998954) + bottom.ToString();

            FourthRadio.Content = Localizer.Creator.Translate(StringDecoder.DecodeString5(1434660488));
            FifthLabel.Content = Localizer.Creator.Translate(StringDecoder.DecryptString2(687115305));
            TopLabel.Content = Localizer.Creator.Translate(StringDecoder.DecodeString(540081934));
            SecondLabel.Content = Localizer.Creator.Translate(StringDecoder.DecryptString(1890623585));
            ThirdLabel.Content = Localizer.Creator.Translate(StringDecoder.Decrypt(957506242));
            FourthLabel.Content = Localizer.Creator.Translate(StringDecoder.DecodeString5(1434660489));
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                accepted = false;
                Close();
            }
            // The two checks are independent, but each event carries a single key, so at most one
            // branch runs.
            if (e.Key == Key.Return)
            {
                accepted = true;
                Close();
            }
        }

        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Takes focus whenever visibility changes, so that key presses reach the window.
            Focus();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            accepted = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            accepted = false;
            Close();
        }

        public void RefreshLayout()
        {
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshLayout();
            Diagnostics2.Update();
            // The height trim runs on each load, after the layout refresh and the diagnostics
            // update.
            if (TextFormatter.Format(AppSettings.GetCurrent()).Contains(StringDecoder.DecodeString4(1467998738)))
                Height -= 15d;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Runs on every close path, so DialogResult always mirrors the accepted flag.
            DialogResult = new bool?(accepted);
        }

        /// <summary>The key pair selects the value: ActualWidth when key1 XOR key2 is 48, ActualHeight otherwise.</summary>
        internal static double GetElementDimension(FrameworkElement element, int key1, int key2)
        {
            if ((key2 ^ key1) == 48)
            {
                return element.ActualWidth;
            }
            return element.ActualHeight;
        }
    }
}
