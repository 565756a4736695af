using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Globalization;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using TORVITRO.Motion;

namespace Geometry
{
    /// <summary>The hand-written members of InputDialog2; its markup is PromptWindow.xaml.</summary>
    public partial class InputDialog2 : Window
    {
        bool accepted;

        public void SetPromptText(string text)
        {
            promptLabel.Content = text;
        }

        public string GetInputText()
        {
            return inputBox.Text;
        }

        public void SetInputText(string text)
        {
            inputBox.Text = text;
        }

        public InputDialog2()
        {
            InitializeComponent();
            if (ConfigCheck.IsMatch(MotionScript.GetSetting(AppSettings.GetCurrent(), 234, 219), StringDecoder.DecodeString(1266591593), 356, 284))
            {
                WindowStyle = WindowStyle.ToolWindow;
            }
            ApplyLocalizedText();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Space && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                if (WindowStyle == WindowStyle.None)
                {
                    WindowStyle = WindowStyle.ToolWindow;
                    Height += 20;
                }
                else if (!ConfigCheck.IsMatch(MotionScript.GetSetting(AppSettings.GetCurrent(), 678, 663), StringDecoder.ResolveString(1296866828), 870, 798))
                {
                    WindowStyle = WindowStyle.None;
                    Height -= 20;
                }
                e.Handled = true;
            }
            base.OnKeyDown(e);
        }

        void ApplyLocalizedText()
        {
            okButton.Content = Localizer.ResourceLookup.GetString(StringDecoder.DecodeString4(877433973));
            cancelButton.Content = Localizer.ResourceLookup.GetString(StringDecoder.DecodeString5(1122166656));
        }

        void OnInputKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                accepted = false;
                Close();
            }
            if (e.Key == Key.Return)
            {
                accepted = true;
                Close();
            }
        }

        void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (Visibility == Visibility.Visible)
            {
                Height = ColorSchemeUpdater.GetElementSize(inputBox, 753, 672);
                inputBox.Focus();
            }
        }

        void OnOkClick(object sender, RoutedEventArgs e)
        {
            accepted = true;
            Close();
        }

        void OnCancelClick(object sender, RoutedEventArgs e)
        {
            accepted = false;
            Close();
        }

        public void SelectAllInputText()
        {
            inputBox.SelectionStart = 0;
            inputBox.SelectionLength = inputBox.Text.Length;
            inputBox.Focus();
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            SelectAllInputText();
            BoundsMath.Reset();
            if (ConfigCheck.IsMatch(MotionScript.GetSetting(AppSettings.GetCurrent(), 377, 328), StringDecoder.DecodeString5(1122166706), 591, 567))
            {
                Height += 20;
            }
        }

        void OnClosing(object sender, CancelEventArgs e)
        {
            DialogResult = new bool?(accepted);
        }

        [SecuritySafeCritical]
        static InputDialog2()
        {
            Bootstrap.Initialize();
        }

        internal static float LargerOf(float a, float b, int c, int d)
        {
            return Math.Max(a, b);
        }

        internal static int ParseInt(string text, NumberStyles styles, int c, int d)
        {
            return int.Parse(text, styles);
        }

        internal static System.Windows.Media.Brush GetAccentBrush(int key1, int key2)
        {
            return System.Windows.Media.Brushes.LightPink;
        }
    }
}
