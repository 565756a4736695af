/*
 * Settings dialog that gathers a key and a file path, labels its controls by the string from
 * DocumentManager.Instance.FilePath(), and reports which button closed it through ResultCode. ok,
 * exit and apply each set a different code and then Close(). Before closing, exit checks the shape
 * of PrimaryValue and apply checks that it is non-empty. search fills FileInput, and each change
 * to FileInput runs update, which toggles CancelButton.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Geometry {
    /// <summary>
    /// Interaction logic for Settings.xaml
    /// </summary>
    public partial class MainWindow : Window 
    {
      public string PrimaryValue{
        // Text is trimmed, so surrounding spaces never count toward the length checks in exit and
        // apply.
        get { return PrimaryInput.Text == null ? StringDecoder.DecryptString4(1188681552) : PrimaryInput.Text.Trim();    }
        set { PrimaryInput.Text = value;   }
        }
      /// <summary>
      /// Stays 0 if the window closes without ok, exit or apply; otherwise it is 3, 1 or 2
      /// respectively.
      /// </summary>
      public int ResultCode { get; set; }

      public string SecondaryValue{
        get { return FileInput.Text == null ? StringDecoder.DecodeString4(978986909) : FileInput.Text.Trim();    }
        }

      public MainWindow() {
        InitializeComponent();
        // Runs after InitializeComponent so the named controls exist before their content is
        // replaced.
        ApplyLanguage();
        }

      void ApplyLanguage() {
        // The same comparison picks three branches here and in help; any value matching neither
        // falls to the else branch.
        string language = DocumentManager.Instance.FilePath();
        if (language == StringDecoder.DecodeString4(978986687)) {
          CancelButton.Content = StringDecoder.DecodeString(1390533486);
          ConfirmButton.Content = StringDecoder.DecryptString(428063163);
          SubmitButton.Content = StringDecoder.DecryptString2(920046600);
          HelpButton.Content = StringDecoder.DecodeText(1401823066);
          FirstLabel.Text = StringDecoder.DecryptString3(871140026);
          SecondLabel.Text = StringDecoder.DecodeString(1390533481);
          // The title embeds TrialManager.DaysRemaining between two strings; the else branch
          // places the number first.
          Title = string.Concat(StringDecoder.DecodeString4(978986686), TrialManager.DaysRemaining.ToString(), StringDecoder.DecryptString(428063160));
          }
        else if (language == StringDecoder.DecryptString3(871140027)) {
          CancelButton.Content = StringDecoder.DecodeText(1401823067);
          ConfirmButton.Content = StringDecoder.DecryptString3(871140025);
          SubmitButton.Content = StringDecoder.DecodeString(1390533480);
          HelpButton.Content = StringDecoder.DecryptString(428063161);
          FirstLabel.Text = StringDecoder.DecryptString2(920046603);
          SecondLabel.Text = StringDecoder.DecodeText(1401823068);
          Title = StringDecoder.ResolveCachedString(1265196677) + TrialManager.DaysRemaining.ToString() + StringDecoder.DecryptString3(871140024);
          }
        else {
          CancelButton.Content = StringDecoder.DecryptString(428063166);
          ConfirmButton.Content = StringDecoder.DecryptString2(920046602);
          SubmitButton.Content = StringDecoder.DecodeText(1401823069);
          HelpButton.Content = StringDecoder.DecryptString3(871140031);
          FirstLabel.Text = StringDecoder.DecodeString(1390533483);
          SecondLabel.Text = StringDecoder.DecryptString(428063167);
          Title = TrialManager.DaysRemaining.ToString() + StringDecoder.DecryptString4(1188681289);
          }
        }


      void ok(object sender, RoutedEventArgs e) {
        // Closes with no check on either input.
        ResultCode = 3; Close();
        }

      void help(object sender, RoutedEventArgs e) {
        string language = DocumentManager.Instance.FilePath();
        if (language == StringDecoder.DecodeString3(1596659461)) {
          Process.Start(StringDecoder.DecryptString4(1188681288));
          }
        else if (language == StringDecoder.ResolveCachedString(1265196885)) {
          Process.Start(StringDecoder.DecodeString4(978986685));
          }
        else {
          Process.Start(StringDecoder.DecodeString2(417595835));
          }
        }

      void exit(object sender, RoutedEventArgs e) {
        string key = PrimaryValue;
        // Accepts only 24 characters with dashes at indexes 4, 9, 14 and 19, i.e. five groups of
        // four such as "ABCD-EFGH-IJKL-MNOP-QRST"; group characters are not checked.
        if (key.Length == 24 && key[4] == '-' && key[9] == '-' && key[14] == '-' && key[19] == '-') {
           ResultCode = 1;
           Close();
           }
       else {
       // A wrong shape leaves the window open and ResultCode unchanged.
       System.Windows.MessageBox.Show(DocumentManager.Instance.Translate(StringDecoder.DecryptString4(1188681291)),DocumentManager.Instance.Translate(StringDecoder.DecryptString2(920047067)),System.Windows.MessageBoxButton.OK,System.Windows.MessageBoxImage.Hand) ;
          }
        }

      void apply(object sender, RoutedEventArgs e) {
        // Rejects an empty or all-whitespace key, since PrimaryValue is trimmed.
        if (PrimaryValue.Length <= 0) {
        System.Windows.MessageBox.Show(DocumentManager.Instance.Translate(StringDecoder.DecodeString(1390533482)),DocumentManager.Instance.Translate(StringDecoder.DecodeString3(1596659395)),System.Windows.MessageBoxButton.OK,System.Windows.MessageBoxImage.Hand);
        return;
        }
        else {
        ResultCode = 2;
        Close();
        }
      }

      void search(object sender, RoutedEventArgs e){
        Microsoft.Win32.OpenFileDialog od=new Microsoft.Win32.OpenFileDialog();
        od.Filter=StringDecoder.DecodeString3(1596659462);
        // The dialog starts on the user's Desktop folder.
        od.InitialDirectory=Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        // ShowDialog returns a nullable bool, so cancelling leaves FileInput unchanged.
        if (od.ShowDialog()==true) FileInput.Text=od.FileName;
        }

      void update(object sender, TextChangedEventArgs e) {
        // CancelButton is enabled only while FileInput holds exactly one fixed string; any other
        // text, including a path chosen via search, disables it.
        CancelButton.IsEnabled=(FileInput.Text!=null && FileInput.Text==StringDecoder.DecodeString2(417595552));
        }

      }
 }
