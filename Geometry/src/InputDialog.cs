/*
 * Shows a dialog that reports whether the user accepted or cancelled. The OK and Cancel handlers
 * set a flag and close the window, and the Closing handler turns that flag into DialogResult. The
 * constructor sets the button captions. A Control+Space key press switches between a borderless
 * frame and a tool-window frame, and the height changes by 20 each way. Several of the frame and
 * height choices depend on configuration checks.
 */
namespace Geometry {
    
    
    public partial class InputDialog : System.Windows.Window {
        
        /// <summary>
        /// Starts false and only the OK handler sets it to true, so closing from the title bar or
        /// by any other route gives a DialogResult of false.
        /// </summary>
        private bool accepted;
        
        public InputDialog() {
            this.InitializeComponent();
            if (ConfigCheck.Matches(TORVITRO.Motion.MotionScript.Evaluate(AppSettings.Current(), 516, 565), StringDecoder.DecodeString5(1122166706), 390, 510)) {
                this.WindowStyle = System.Windows.WindowStyle.ToolWindow;
            }
            // This must run after InitializeComponent, because the buttons it labels are created
            // there.
            this.LocalizeButtons();
        }
        
        protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e) {
            if (ViewportNode.GetKey(e, 134, 138) == System.Windows.Input.Key.Space
                && (CommandOptions.GetModifierKeys(38, 127) & System.Windows.Input.ModifierKeys.Control) == System.Windows.Input.ModifierKeys.Control) {
                // Adding 20 here and taking 20 away below keeps the two branches balanced, so a
                // height of 300 goes to 320 and then back to 300.
                if (ArcShape2.GetWindowStyle(this, 85, 19) == System.Windows.WindowStyle.None) {
                    MeshBody.SetWindowStyle(this, System.Windows.WindowStyle.ToolWindow, 10, 77);
                    this.Height = (this.Height + 20);
                }
                else if (!ConfigCheck.Matches(TORVITRO.Motion.MotionScript.Evaluate(AppSettings.Current(), 197, 244), StringDecoder.DecodeString2(673209447), 292, 348)) {
                    this.WindowStyle = System.Windows.WindowStyle.None;
                    this.Height = (this.Height - 20);
                }
                // Marking the event handled means handlers further along the route see it as
                // already processed.
                e.Handled = true;
            }
            base.OnKeyDown(e);
        }
        
        private void LocalizeButtons() {
            PageSelectionWindow.SetContent(this.okButton, Localizer.ResourceLookup.Get(StringDecoder.ResolveString(1296866868)), 48, 25);
            this.cancelButton.Content = Localizer.ResourceLookup.Get(StringDecoder.DecryptString(65597427));
        }
        
        private void Window_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e) {
            if (CameraList.GetVisibility(this, 889, 838) == System.Windows.Visibility.Visible) {
                this.Height = ColorSchemeUpdater.GetElementSize(this.firstBox, 238, 191);
                // Putting focus in the first box lets the user start typing as soon as the window
                // appears.
                this.firstBox.Focus();
            }
        }
        
        private void OkButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            this.accepted = true;
            SplineCurve2.CloseWindow(this, 868, 800);
        }
        
        private void CancelButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            this.accepted = false;
            SplineCurve2.CloseWindow(this, 859, 799);
        }
        
        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e) {
            BoundsMath.Update();
            if (ConfigCheck.Matches(TORVITRO.Motion.MotionScript.Evaluate(AppSettings.Current(), 936, 921), StringDecoder.ResolveString2(2082973905), 891, 771)) {
                this.Height = (this.Height + 20);
            }
        }
        
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            // The flag is copied here rather than in the button handlers, so every close path sets
            // a result.
            this.DialogResult = this.accepted;
        }

        [System.Security.SecuritySafeCritical()]
        static InputDialog() {
            // Runs once, before the first instance is created or any static member is used.
            Bootstrap.Initialize();
        }
    }
}
