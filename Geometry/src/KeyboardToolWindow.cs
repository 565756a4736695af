namespace Geometry {
    using System;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    public class KeyboardToolWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        
        private bool confirmed;
        
        internal System.Windows.Controls.Grid MainGrid;
        
        internal System.Windows.Controls.Label TitleLabel;
        
        internal System.Windows.Controls.ComboBox SelectionBox;
        
        internal System.Windows.Controls.Button ConfirmButton;
        
        internal System.Windows.Controls.Button CancelButton;
        
        private bool _contentLoaded;
        
        [System.Security.SecuritySafeCritical]
        static KeyboardToolWindow() {
            StringDecoder.Initialize();
        }
        
        public KeyboardToolWindow() {
            this.InitializeComponent();
            if (ArcSegment.StringContains(TextFormatter.ToUpper(global::Geometry.AppSettings.GetEnvironmentName(), 611, 565), StringDecoder.DecodeString6(224054022), 366, 372)) {
                this.WindowStyle = System.Windows.WindowStyle.ToolWindow;
            }
            this.LocalizeButtons();
        }
        
        protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e) {
            if ((PririTra.Script.Dot.GetKey(e, 67, 76) == System.Windows.Input.Key.Space)) {
                if (((ZigzagPattern.ReadModifierKeys(40, 42) & System.Windows.Input.ModifierKeys.Control) 
                            == System.Windows.Input.ModifierKeys.Control)) {
                    if ((ViewManipulator.GetWindowStyle(this, 333, 290) == System.Windows.WindowStyle.None)) {
                        CrossMarker.SetWindowStyle(this, System.Windows.WindowStyle.ToolWindow, 503, 477);
                        this.Height = (this.Height + 20);
                    }
                    else {
                        if (!ArcSegment.StringContains(TextFormatter.ToUpper(global::Geometry.AppSettings.GetEnvironmentName(), 619, 573), StringDecoder.DecodeString3(1540053251), 230, 252)) {
                            this.WindowStyle = System.Windows.WindowStyle.None;
                            this.Height = (this.Height - 20);
                        }
                    }
                    e.Handled = true;
                }
            }
            base.OnKeyDown(e);
        }
        
        private void LocalizeButtons() {
            MainWindow3.SetContent(this.ConfirmButton, Localizer.Creator.Translate((object)StringDecoder.Decrypt(957506279)), 71, 60);
            if ((NavigationPanel.GetContent(this.ConfirmButton, 720, 715) == null)) {
                this.ConfirmButton.Content = StringDecoder.DecryptString2(687115714);
            }
            else {
                if (ArcSegment.StringsEqual(((string)(NavigationPanel.GetContent(this.ConfirmButton, 276, 271))), StringDecoder.DecryptString(1890623625), 273, 355)) {
                    this.ConfirmButton.Content = StringDecoder.DecryptString2(687115714);
                }
            }
            this.CancelButton.Content = Localizer.Creator.Translate((object)StringDecoder.ResolveString(1017064568));
        }
        
        private void ConfirmButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            this.confirmed = true;
            CrossMarker.CloseWindow(this, 60, 23);
        }
        
        private void CancelButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            CrossMarker.CloseWindow(this, 902, 941);
        }
        
        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e) {
            Diagnostics2.Update();
            this.UpdateHeight();
        }
        
        private void UpdateHeight() {
            this.Height = ((Vector3Extensions.GetActualHeight(PolylineComparer.GetRow(BezierPath.GetRowDefinitions(this.MainGrid, 941, 974), 0, 825, 808), 279, 298) 
                        + (Vector3Extensions.GetActualHeight(PolylineComparer.GetRow(BezierPath.GetRowDefinitions(this.MainGrid, 438, 469), 2, 95, 78), 39, 26) 
                        + BezierPath.GetRowDefinitions(this.MainGrid, 836, 807)[3].ActualHeight)) 
                        + 15);
            if (global::Geometry.AppSettings.GetEnvironmentName().ToUpper().Contains(StringDecoder.DecodeString3(1540053251))) {
                this.Height = (this.Height + 20);
            }
        }
        
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            this.DialogResult = this.confirmed;
        }
        
        public void InitializeComponent() {
            if (this._contentLoaded) {
                return;
            }
            this._contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(StringDecoder.DecodeString4(1467998952), System.UriKind.Relative);
            GraphNode.InitializeComponent(this, resourceLocater, 744, 682);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId) {
                case 1:
                    RecordCollection.AttachLoaded(((KeyboardToolWindow)(target)), new System.Windows.RoutedEventHandler(this.Window_Loaded), 999, 944);
                    KeyValueList.SubscribeClosing(((KeyboardToolWindow)(target)), new System.ComponentModel.CancelEventHandler(this.Window_Closing), 286, 270);
                    return;
                case 2:
                    this.MainGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 3:
                    this.TitleLabel = ((System.Windows.Controls.Label)(target));
                    return;
                case 4:
                    this.SelectionBox = ((System.Windows.Controls.ComboBox)(target));
                    return;
                case 5:
                    this.ConfirmButton = ((System.Windows.Controls.Button)(target));
                    PointList.AddClick(this.ConfirmButton, new System.Windows.RoutedEventHandler(this.ConfirmButton_Click), 505, 408);
                    return;
                case 6:
                    this.CancelButton = ((System.Windows.Controls.Button)(target));
                    this.CancelButton.Click += new System.Windows.RoutedEventHandler(this.CancelButton_Click);
                    return;
            }
            this._contentLoaded = true;
        }
        
        internal static System.Type ResolveType(System.RuntimeTypeHandle handle, int key1, int key2) {
            return System.Type.GetTypeFromHandle(handle);
        }
        
        internal static System.Windows.Forms.Control.ControlCollection GetControls(System.Windows.Forms.Control control, int key1, int key2) {
            return control.Controls;
        }
        
        internal static int GetReadTimeout(System.IO.Ports.SerialPort port, int key1, int key2) {
            return port.ReadTimeout;
        }
        
        internal static void SetVectorZ(ref System.Windows.Media.Media3D.Vector3D vector, double z, int key1, int key2) {
            vector.Z = z;
        }
        
        internal static double GetRectWidth(ref System.Windows.Rect rect, int key1, int key2) {
            return rect.Width;
        }
        
        internal static string GetTextValue(System.Windows.Controls.TextBlock textBlock, int key1, int key2) {
            return textBlock.Text;
        }
        
        internal static void RemoveElement(System.Windows.Controls.UIElementCollection collection, System.Windows.UIElement element, int key1, int key2) {
            collection.Remove(element);
        }
    }
}
