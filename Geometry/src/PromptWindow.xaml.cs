/*
 * A text-prompt dialog: callers set the prompt and default input, show the window, then read the
 * entered text and the dialog result. OK, the second button, Enter and Escape each set a private
 * result flag and close, and the closing handler copies that flag into DialogResult. Ctrl+Space
 * switches the chrome between borderless and a tool window, adjusting the height by 20 each time.
 * Option flags can choose the starting style, block the switch to borderless, and add extra height
 * on load.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Geometry
{
    /// <summary>
    /// Interaction logic for PromptWindow.xaml
    /// </summary>
    public partial class InputDialog2 : Window
    {
        /// <summary>
        /// Stays false unless OK or Enter sets it; Window_Closing copies it into DialogResult.
        /// </summary>
        bool result = false;

        public void SetPromptText(string value)
        {
            PromptLabel.Content = value;
        }

        public string GetInputText()
        {
            return InputBox.Text;
        }

        public void SetInputText(string value)
        {
            InputBox.Text = value;
        }

        public InputDialog2()
        {
            InitializeComponent();

            // The flags are upper-cased before the substring check, so their case does not matter.
            if (AppOptions.GetFlags().ToUpper().Contains(StringDecoder.DecryptString2(920046831)))
            {
                this.WindowStyle = WindowStyle.ToolWindow;
            }

            LocalizeButtons();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Space && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                // A borderless window gets its tool-window frame back; any other style becomes
                // borderless unless a flag blocks it.
                if (this.WindowStyle == WindowStyle.None)
                {
                    this.MakeFrame();
                }
                else if (!AppOptions.GetFlags().ToUpper().Contains(StringDecoder.DecodeString(1390533296)))
                {
                    this.MakeToolWindow();
                }
                e.Handled = true;
            }
            base.OnKeyDown(e);
        }

        void LocalizeButtons()
        {            
            OkButton.Content = DocumentManager.Catalog.GetString("命令パレットウィンドウの「OK」ボタン");
            CancelButton.Content = DocumentManager.Catalog.GetString("命令パレットウィンドウの「継続」ボタン");
        }

        private void tbInput_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                result = false;
                this.Close();
            }

            if (e.Key == Key.Return)
            {
                result = true;
                this.Close();
            }
        }

        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.Visibility == Visibility.Visible)
            {
                // Sizes the window to the input box alone.
                this.Height = InputBox.Height;
                InputBox.Focus();
            }
        }

        private void MakeToolWindow()
        {
            // Subtracts the same 20 that MakeFrame adds, so repeated toggles return to the
            // starting height.
            Height -= 20;
            WindowStyle = WindowStyle.None;
        }

        private void MakeFrame()
        {
            Height += 20;
            WindowStyle = WindowStyle.ToolWindow;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            result = true;
            this.Close();
        }

        private void btnContinue_Click(object sender, RoutedEventArgs e)
        {
            // The second button closes with a false result, just as Escape does.
            result = false;
            this.Close();
        }        

        public void FocusInput()
        {
            // Selects all the existing text, so typing replaces the default value.
            InputBox.SelectionStart = 0;
            InputBox.SelectionLength = InputBox.Text.Length;
            InputBox.Focus();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            FocusInput();
            ControlHelpers.Initialize();
            if (AppOptions.GetFlags().ToUpper().Contains(StringDecoder.ResolveCachedString(1265196865)))
            {
                this.Height += 20;
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Runs on any close, including the frame's close button, which leaves result false.
            DialogResult = result;
        }
    }
}
