/*
 * Builds a dialog that collects a product key and a file path and reports which button closed it
 * through ResultCode. The constructor builds the controls, then ApplyLanguage fills in button
 * captions, the two text blocks and a title that includes TrialManager.RemainingDays, choosing one
 * of three string sets from Localizer.Creator.GetLanguage(). Each button handler sets ResultCode
 * before the window closes, so a caller reads ResultCode after the dialog returns. Editing
 * PathTextBox turns the Later and Trial buttons on or off, and BrowseButton fills that box from a
 * file dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Geometry
{
    public partial class ActivationWindow : Window
    {
        /// <summary>
        /// InitializeComponent must run first, because ApplyLanguage writes to LaterButton,
        /// HintText and the other named controls, which exist only after it has run.
        /// </summary>
        public ActivationWindow()
        {
            InitializeComponent();
            ApplyLanguage();
        }

        /// <summary>
        /// The getter trims the text that ViewBase.GetText returns and falls back to a
        /// StringDecoder value only when GetText yields null. The setter writes straight into
        /// KeyTextBox through ColorPickerControl2.SetTextValue.
        /// </summary>
        public string KeyText
        {
            get => ViewBase.GetText(KeyTextBox, 680, 741)?.Trim() ?? StringDecoder.DecodeString3(1540053451);
            set => ColorPickerControl2.SetTextValue(KeyTextBox, value, 548, 589);
        }

        /// <summary>
        /// Set by the handlers below: 1 for Activate, 2 for Confirm, 3 for Later and 4 for Trial.
        /// It keeps its default of 0 if the window is closed some other way.
        /// </summary>
        public int ResultCode { get; set; }

        /// <summary>
        /// Read-only and trimmed like KeyText. It has no backing field, so it always reflects
        /// PathTextBox at the moment it is read.
        /// </summary>
        public string FilePath => ViewBase.GetText(PathTextBox, 640, 717)?.Trim() ?? StringDecoder.DecodeString4(1467998781);

        /// <summary>
        /// A null language skips both comparisons and lands in the last branch, so that branch is
        /// the default caption set.
        /// </summary>
        void ApplyLanguage()
        {
            string language = Localizer.Creator.GetLanguage();

            if (language != null && ArcSegment.StringsEqual(language, StringDecoder.DecodeString4(1467999006), 921, 1003))
            {
                MainWindow3.SetContent(LaterButton, StringDecoder.Decrypt(957506318), 765, 646);
                MainWindow3.SetContent(ConfirmButton, StringDecoder.DecodeString5(1434660702), 681, 722);
                MainWindow3.SetContent(ActivateButton, StringDecoder.DecryptString2(687115268), 960, 955);
                MainWindow3.SetContent(TrialButton, StringDecoder.DecodeString(540081872), 72, 51);
                MainWindow3.SetContent(PurchaseButton, StringDecoder.DecryptString(1890623925), 823, 844);
                LanguageProvider.SetTextValue(HintText, StringDecoder.Decrypt(957506313), 208, 246);
                LanguageProvider.SetTextValue(InfoText, StringDecoder.DecodeString5(1434660703), 375, 337);
                // The title is built from two fixed strings with the remaining trial days placed
                // between them through SplineShape.SelectString. The other branches build it with
                // plain concatenation.
                Title = SplineShape.SelectString(StringDecoder.DecodeString3(1540053212), TrialManager.RemainingDays.ToString(), StringDecoder.DecryptString2(687115271), 326, 317);
            }
            else if (language != null && ArcSegment.StringsEqual(language, StringDecoder.DecryptString(1890623924), 587, 569))
            {
                MainWindow3.SetContent(LaterButton, StringDecoder.DecryptString(1890623922), 472, 419);
                MainWindow3.SetContent(ConfirmButton, StringDecoder.Decrypt(957506312), 715, 688);
                MainWindow3.SetContent(ActivateButton, StringDecoder.DecodeString5(1434660696), 866, 793);
                MainWindow3.SetContent(TrialButton, StringDecoder.DecryptString2(687115270), 29, 102);
                MainWindow3.SetContent(PurchaseButton, StringDecoder.DecodeString(540081887), 343, 300);
                LanguageProvider.SetTextValue(HintText, StringDecoder.DecryptString(1890623923), 288, 262);
                LanguageProvider.SetTextValue(InfoText, StringDecoder.Decrypt(957506315), 634, 604);
                Title = StringDecoder.DecodeString4(1467999005) + TrialManager.RemainingDays.ToString() + StringDecoder.DecodeString5(1434660697);
            }
            else
            {
                // This branch assigns Content and Text directly instead of going through the
                // helper methods the other two branches use.
                LaterButton.Content = StringDecoder.DecodeString(540081886);
                ConfirmButton.Content = StringDecoder.DecryptString(1890623920);
                ActivateButton.Content = StringDecoder.Decrypt(957506314);
                TrialButton.Content = StringDecoder.DecodeString5(1434660698);
                PurchaseButton.Content = StringDecoder.DecryptString2(687115289);
                HintText.Text = StringDecoder.DecodeString(540081885);
                InfoText.Text = StringDecoder.DecryptString(1890623921);
                Title = TrialManager.RemainingDays.ToString() + StringDecoder.DecodeString2(1906432900);
            }
        }

        /// <summary>
        /// CrossMarker.CloseWindow receives the window along with two integers that differ in each
        /// handler.
        /// </summary>
        private void LaterButton_Click(object sender, RoutedEventArgs e)
        {
            ResultCode = 3;
            CrossMarker.CloseWindow(this, 3, 40);
        }

        /// <summary>
        /// ResultCode 4 is set even though the integers passed to CloseWindow here are unrelated to
        /// it.
        /// </summary>
        private void TrialButton_Click(object sender, RoutedEventArgs e)
        {
            ResultCode = 4;
            CrossMarker.CloseWindow(this, 404, 447);
        }

        /// <summary>
        /// Opens one of three external targets chosen by language. The first goes through
        /// ItemComparer.StartProcess and the other two call Process.Start directly. ResultCode is
        /// left unchanged and the window stays open.
        /// </summary>
        private void PurchaseButton_Click(object sender, RoutedEventArgs e)
        {
            if (ArcSegment.StringsEqual(Localizer.Creator.GetLanguage(), StringDecoder.DecodeString5(1434660699), 394, 504))
                ItemComparer.StartProcess(StringDecoder.DecodeString(540081884), 569, 531);
            else if (ArcSegment.StringsEqual(Localizer.Creator.GetLanguage(), StringDecoder.Decrypt(957506309), 134, 244))
                System.Diagnostics.Process.Start(StringDecoder.DecryptString2(687115288));
            else
                System.Diagnostics.Process.Start(StringDecoder.DecryptString(1890623918));
        }

        /// <summary>
        /// Only the key's shape is checked: 24 characters with '-' at indexes 4, 9, 14 and 19. That
        /// gives five groups of four, for example "ABCD-EFGH-JKLM-NPQR-STUV". Checking GetLength
        /// first keeps the character reads within range.
        /// </summary>
        private void ActivateButton_Click(object sender, RoutedEventArgs e)
        {
            if (SuggestionBox.GetLength(KeyText, 612, 577) == 24
                && PropertyEditorWindow.GetCharAt(KeyText, 4, 661, 759) == '-'
                && PropertyEditorWindow.GetCharAt(KeyText, 9, 179, 209) == '-'
                && PropertyEditorWindow.GetCharAt(KeyText, 14, 344, 314) == '-'
                && PropertyEditorWindow.GetCharAt(KeyText, 19, 593, 563) == '-')
            {
                // Unlike the other handlers, this one closes with Window.Close directly.
                ResultCode = 1;
                Close();
            }
            else
                System.Windows.MessageBox.Show(Localizer.Creator.Translate(StringDecoder.DecodeString(540081883)), Localizer.Creator.Translate(StringDecoder.ResolveString(1017064563)), MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        /// <summary>
        /// Accepts any non-empty trimmed key, with no format check. A key made only of spaces trims
        /// to length 0 and shows the error box.
        /// </summary>
        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            if (SuggestionBox.GetLength(KeyText, 547, 518) > 0)
            {
                ResultCode = 2;
                CrossMarker.CloseWindow(this, 888, 851);
            }
            else
                System.Windows.MessageBox.Show(Localizer.Creator.Translate(StringDecoder.DecodeString4(1467999004)), Localizer.Creator.Translate(StringDecoder.DecodeString5(1434660493)), MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        /// <summary>
        /// The dialog opens on the desktop folder, and a name is preset through
        /// ColorPickerControl.SetFileName.
        /// </summary>
        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog();
            ColorPickerControl.SetFileName(dialog, StringDecoder.DecodeString5(1434660692), 733, 739);
            D3DIndexBuffer.SetInitialDirectory(dialog, PathGrouper.GetSpecialFolderPath(Environment.SpecialFolder.Desktop, 1013, 962), 991, 992);

            // ShowDialog returns a nullable bool, and null is treated the same as a cancel, which
            // leaves PathTextBox untouched. Setting Text here also triggers
            // PathTextBox_TextChanged.
            if (dialog.ShowDialog() ?? false)
                PathTextBox.Text = dialog.FileName;
        }

        /// <summary>
        /// Later and Trial are enabled only when the text is non-null and Gauge.NotEquals reports
        /// it as not different from the StringDecoder value. Otherwise both buttons are disabled.
        /// </summary>
        private void PathTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            bool enabled;

            if (ViewBase.GetText(PathTextBox, 77, 0) == null)
                enabled = false;
            else
                enabled = !Gauge.NotEquals(ViewBase.GetText(PathTextBox, 96, 45), StringDecoder.DecryptString(1890623625), 140, 228);

            LaterButton.IsEnabled = enabled;
            TrialButton.IsEnabled = enabled;
        }

        /// <summary>
        /// These static helpers each ignore their two integer arguments and simply return the named
        /// property or lookup result.
        /// </summary>
        internal static MouseButtonState GetRightButtonState(MouseEventArgs args, int key1, int key2) => args.RightButton;

        internal static int GetErrorColumn(Microsoft.Scripting.SyntaxErrorException exception, int key1, int key2) => exception.Column;

        internal static System.Globalization.CultureInfo GetCulture(string name, int key1, int key2) => System.Globalization.CultureInfo.GetCultureInfo(name);

        internal static System.Drawing.FontFamily GetFontFamily(System.Drawing.Font font, int key1, int key2) => font.FontFamily;
    }
}
