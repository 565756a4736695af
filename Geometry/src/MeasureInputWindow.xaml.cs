/*
 * Shows a dialog that asks for a Z value relative to a given 3D box, plus count and size figures,
 * and returns them through read-only properties. The constructor stores the box, and Init fills
 * the labels from translated text; three of the options show Z values computed from the box. Enter
 * or the OK button records acceptance and closes the window, while Escape or Cancel records
 * refusal. Window_Closing then copies that flag into DialogResult, so callers read the properties
 * once ShowDialog returns true.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class MeasureInputWindow : Window
    {
        /// <summary>
        /// Only Ok and Cancel set this flag. Closing the window any other way leaves it false, so
        /// DialogResult becomes false.
        /// </summary>
        private bool okPressed;
        /// <summary>
        /// This is the box passed to the constructor. Init and ComputedValue read only its Z and
        /// SizeZ.
        /// </summary>
        private Rect3D rect;

        public MeasureInputWindow(Rect3D rect)
        {
            InitializeComponent();

            // The system description is upper-cased before the substring test, so its own casing
            // does not matter.
            if (SystemInfo.GetDescription().ToUpper().Contains(StringDecoder.DecryptString3(871140196)))
                WindowStyle = WindowStyle.ToolWindow;

            this.rect = rect;
            this.WidthBox.Text = StringDecoder.DecryptString(428062824);
            Init();
        }

        public double ComputedValue
        {
            get
            {
                // The options are tested in a fixed order, so the first checked one wins, and 0 is
                // returned when none is checked. For example, with Z 10, SizeZ 4 and HeightBox 2,
                // the first option gives 14, the second gives 10 + 2 + 1 = 13 and the third gives
                // 12.
                if (FourthOption.IsChecked == true)
                    return ValueConverter.ToDouble(NameBox.Text, 0);
                if (FirstOption.IsChecked == true)
                    return rect.Z + rect.SizeZ;
                if (SecondOption.IsChecked == true)
                    return rect.Z + rect.SizeZ / 2 + ValueConverter.ToDouble(HeightBox.Text, 0) / 2;
                if (ThirdOption.IsChecked == true)
                    return rect.Z + ValueConverter.ToDouble(HeightBox.Text, 0);
                return 0;
            }
        }
        public int CountInput
        {
            get
            {
                return ValueConverter.ToInt32(WidthBox.Text, 0);
            }
        }
        public double WidthInput
        {
            get
            {
                return ValueConverter.ToDouble(HeightBox.Text, 0);
            }
        }
        public double HeightInput
        {
            get
            {
                return ValueConverter.ToDouble(DepthBox.Text, 0);
            }
        }
        public double DepthInput
        {
            get
            {
                return ValueConverter.ToDouble(CountBox.Text, 0);
            }
        }

        void Init()
        {
            OkButton.Content = DocumentManager.Instance.Translate("Ok");
            CancelButton.Content = DocumentManager.Instance.Translate("Cancel");

            // Each translated template has a placeholder that is replaced with a value formatted
            // by ToString under the current culture. The second label shows the box midpoint
            // without the half-height offset that ComputedValue adds.
            FirstOption.Content = DocumentManager.Instance.Translate(StringDecoder.DecryptString4(1188681661))
                .Replace(StringDecoder.DecryptString4(1188681630), (rect.Z + rect.SizeZ).ToString());
            SecondOption.Content = DocumentManager.Instance.Translate(StringDecoder.DecryptString3(871140212))
                .Replace(StringDecoder.DecryptString3(871140200), (rect.Z + rect.SizeZ / 2).ToString());
            ThirdOption.Content = DocumentManager.Instance.Translate(StringDecoder.DecodeString4(978986858))
                .Replace(StringDecoder.DecodeString4(978986827), rect.Z.ToString());

            FourthOption.Content = DocumentManager.Instance.Translate(StringDecoder.DecryptString(428062825));
            UnitLabel.Content = DocumentManager.Instance.Translate(StringDecoder.DecryptString2(920047070));
            WidthLabel.Content = DocumentManager.Instance.Translate(StringDecoder.DecodeText(1401822866));
            HeightLabel.Content = DocumentManager.Instance.Translate(StringDecoder.DecryptString3(871139979));
            DepthLabel.Content = DocumentManager.Instance.Translate(StringDecoder.DecodeString(1390533287));
            CountLabel.Content = DocumentManager.Instance.Translate(StringDecoder.DecryptString(428062830));
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Enter and Escape in a text box act like the OK and Cancel buttons.
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Enter:
                    Ok();
                    break;
                case Key.Escape:
                    Cancel();
                    break;
            }
        }

        void Cancel()
        {
            okPressed = false;
            Close();
        }

        void Ok()
        {
            okPressed = true;

            Close();
        }

        /// <summary>
        /// The window takes keyboard focus again on every visibility change.
        /// </summary>
        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Focus();
        }

        private void Button_Ok_Click(object sender, RoutedEventArgs e)
        {
            Ok();
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            Cancel();
        }

        public void Reset()
        {
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Reset();
            ControlHelpers.Initialize();
            // This runs after Reset and ControlHelpers.Initialize. It shrinks the window by 15
            // units when the description matches.
            if (SystemInfo.GetDescription().ToUpper().Contains(StringDecoder.DecodeString4(978986940)))
            {
                Height -= 15;
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Setting DialogResult here makes ShowDialog return true only after Ok.
            DialogResult = okPressed;
        }

        /// <summary>
        /// BinaryWriter writes the bool as a single byte.
        /// </summary>
        internal static void WriteFlag(System.IO.BinaryWriter writer, bool value, int key1, int key2)
        {
            writer.Write(value);
        }
    }
}
