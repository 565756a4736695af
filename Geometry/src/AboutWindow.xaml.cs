/*
 * A WPF dialog that takes a key typed into PathTextBox and records, as an integer result code,
 * which button closed it. Callers read the code through GetResultCode once the window has closed.
 * The constructor localizes the button labels, info texts and title, and the title shows
 * LicenseState.DaysLeft. Activate and OK check the typed text before closing; Close and Cancel
 * close at once. Browse fills FilePathTextBox, and each change to that box decides whether Close
 * and Cancel are enabled.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace Geometry
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Stays 0 until a handler sets it: 1 for Activate, 2 for OK, 3 for Close, 4 for Cancel.
        /// </summary>
        private int resultCode;

        /// <summary>
        /// Returns the trimmed text, so surrounding spaces never count toward the checks in
        /// OnActivateClick and OnOkClick; a null Text gives a StringDecoder string instead.
        /// </summary>
        public string GetPathText()
        {
            if (PathTextBox.Text != null)
            {
                return PathTextBox.Text.Trim();
            }
            return StringDecoder.DecodeString2(673209530);
        }

        public void SetPathText(string value)
        {
            PathTextBox.Text = value;
        }

        public int GetResultCode()
        {
            return resultCode;
        }

        public void SetResultCode(int value)
        {
            resultCode = value;
        }

        /// <summary>
        /// Works like GetPathText, but for FilePathTextBox and with its own fallback string.
        /// </summary>
        public string GetFilePathText()
        {
            if (FilePathTextBox.Text != null)
            {
                return FilePathTextBox.Text.Trim();
            }
            return StringDecoder.ResolveString3(1195819591);
        }

        /// <summary>
        /// ApplyLanguage must run after InitializeComponent, because it writes to named controls
        /// that exist only once the XAML has loaded.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            ApplyLanguage();
        }

        /// <summary>
        /// Chooses one of three label sets by comparing the current language with two strings; a
        /// null or unmatched language takes the last set. In that last set the day count leads the
        /// title, while the other two put text before it.
        /// </summary>
        private void ApplyLanguage()
        {
            string language = Localizer.ResourceLookup.GetLanguage();
            if (language != null && language.Equals(StringDecoder.ResolveString3(1195819869)))
            {
                CloseButton.Content = StringDecoder.ResolveString(1296867265);
                OkButton.Content = StringDecoder.DecryptString(65596983);
                ActivateButton.Content = StringDecoder.DecodeString(1266591711);
                CancelButton.Content = StringDecoder.ResolveString2(2082973992);
                HelpButton.Content = StringDecoder.Decode(1825513819);
                InfoText.Text = StringDecoder.ResolveString(1296867264);
                HintText.Text = StringDecoder.DecryptString(65596980);
                Title = StringDecoder.DecodeString2(673209773) + LicenseState.DaysLeft.ToString() + StringDecoder.DecodeString(1266591710);
            }
            else if (language != null && language.Equals(StringDecoder.Decode(1825513820)))
            {
                CloseButton.Content = StringDecoder.Decode(1825513817);
                OkButton.Content = StringDecoder.ResolveString(1296867269);
                ActivateButton.Content = StringDecoder.DecryptString(65596978);
                CancelButton.Content = StringDecoder.DecodeString(1266591709);
                HelpButton.Content = StringDecoder.ResolveString2(2082973997);
                InfoText.Text = StringDecoder.Decode(1825513816);
                HintText.Text = StringDecoder.ResolveString(1296867268);
                Title = StringDecoder.ResolveString3(1195819871) + LicenseState.DaysLeft.ToString() + StringDecoder.DecryptString(65596979);
            }
            else
            {
                CloseButton.Content = StringDecoder.ResolveString2(2082973996);
                OkButton.Content = StringDecoder.Decode(1825513815);
                ActivateButton.Content = StringDecoder.ResolveString(1296867275);
                CancelButton.Content = StringDecoder.DecryptString(65596976);
                HelpButton.Content = StringDecoder.DecodeString(1266591708);
                InfoText.Text = StringDecoder.ResolveString2(2082973987);
                HintText.Text = StringDecoder.Decode(1825513814);
                Title = LicenseState.DaysLeft.ToString() + StringDecoder.DecodeString3(1419167564);
            }
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            SetResultCode(3);
            Close();
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            SetResultCode(4);
            Close();
        }

        private void OnHelpClick(object sender, RoutedEventArgs e)
        {
            // The static string.Equals accepts a null language, which then falls through to the
            // final Process.Start.
            if (string.Equals(Localizer.ResourceLookup.GetLanguage(), StringDecoder.DecryptString(65596977)))
            {
                Process.Start(StringDecoder.ResolveString2(2082973986));
            }
            else if (string.Equals(Localizer.ResourceLookup.GetLanguage(), StringDecoder.ResolveString(1296867274)))
            {
                Process.Start(StringDecoder.DecodeString(1266591707));
            }
            else
            {
                Process.Start(StringDecoder.Decode(1825513813));
            }
        }

        private void OnActivateClick(object sender, RoutedEventArgs e)
        {
            // Checks only the length and the dash positions. For example,
            // "ABCD-EFGH-IJKL-MNOP-QRST" has 24 characters with '-' at indexes 4, 9, 14 and 19, so
            // it closes with code 1; the other characters are not checked.
            if (GetPathText().Length == 24 && GetPathText()[4] == '-' && GetPathText()[9] == '-' && GetPathText()[14] == '-' && GetPathText()[19] == '-')
            {
                SetResultCode(1);
                Close();
            }
            else
            {
                MessageBox.Show(Localizer.ResourceLookup.Translate((object)StringDecoder.ResolveString2(2082973985)), Localizer.ResourceLookup.Translate((object)StringDecoder.DecodeString4(877433857)), MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            // Trimmed text must be non-empty, so input made only of whitespace shows the error box
            // instead of closing.
            if (GetPathText().Length > 0)
            {
                SetResultCode(2);
                Close();
            }
            else
            {
                MessageBox.Show(Localizer.ResourceLookup.Translate((object)StringDecoder.ResolveString3(1195819870)), Localizer.ResourceLookup.Translate((object)StringDecoder.DecryptString(65597386)), MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void OnBrowseClick(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.FileName = StringDecoder.DecryptString(65596990);
            openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            // ShowDialog returns bool?, so comparing it with true treats both false and null as
            // cancelled.
            if (openFileDialog.ShowDialog() == true)
            {
                FilePathTextBox.Text = openFileDialog.FileName;
            }
        }

        private void OnFilePathChanged(object sender, TextChangedEventArgs e)
        {
            // Close and Cancel are enabled only when the text is non-null and Drill2.MatchesName
            // returns false. This handler runs on every edit, including the one made by
            // OnBrowseClick.
            bool flag = FilePathTextBox.Text != null && !Drill2.MatchesName(FilePathTextBox.Text, StringDecoder.Decode(1825513560), 248, 223);
            CloseButton.IsEnabled = flag;
            CancelButton.IsEnabled = flag;
        }
    }
}
