/*
 * Holds a WPF options dialog whose captions come from resolved string keys passed through
 * DocumentManager.Catalog.Translate. An OS version check adjusts the window chrome at construction
 * and the height once loaded. OK and Cancel set DialogResult, then close through
 * MillTool.CloseWindow. The static constructor prepares StringDecoder before any instance resolves
 * a string. Three static helpers adjust a Forms control, seek a stream or read a printer margin.
 */
namespace Geometry {
    
    
    /// <summary>
    /// OptionsDialog
    /// </summary>
    public partial class OptionsDialog : global::System.Windows.Window {
        
        public OptionsDialog() {
            this.InitializeComponent();
            // Uppercased OS version text is searched for a resolved string; on a match the window
            // takes tool window chrome.
            if (global::Geometry.SortedCollection.ContainsText(Facet.ToUpperText(global::Geometry.SystemInfo.GetOsVersion(), 415, 506), StringDecoder.ResolveCachedString(1265196865), 46, 100)) {
                WindowStyle = System.Windows.WindowStyle.ToolWindow;
            }
            // Runs after InitializeComponent, because the named controls are only assigned there.
            this.ApplyTexts();
        }
        
        private void ApplyTexts() {
            // The last two captions are assigned to Content directly instead of through
            // ShapeGroup.SetContent.
            ShapeGroup.SetContent(this.OkButton, DocumentManager.Catalog.Translate((object)StringDecoder.ResolveCachedString(1265196977)), 120, 42);
            ShapeGroup.SetContent(this.CancelButton, DocumentManager.Catalog.Translate((object)StringDecoder.DecodeString3(1596659399)), 373, 295);
            ShapeGroup.SetContent(this.TitleLabel, DocumentManager.Catalog.Translate((object)StringDecoder.DecodeString4(978986849)), 361, 315);
            ShapeGroup.SetContent(this.FirstOptionRadio, DocumentManager.Catalog.Translate((object)StringDecoder.DecryptString4(1188681604)), 547, 625);
            ShapeGroup.SetContent(this.SecondOptionRadio, DocumentManager.Catalog.Translate((object)StringDecoder.DecodeString2(417595470)), 963, 913);
            ShapeGroup.SetContent(this.FirstCheckBox, DocumentManager.Catalog.Translate((object)StringDecoder.ResolveCachedString(1265196916)), 701, 751);
            this.SecondCheckBox.Content = DocumentManager.Catalog.Translate((object)StringDecoder.DecodeString3(1596659440));
            this.StatusLabel.Content = DocumentManager.Catalog.Translate((object)StringDecoder.DecodeString4(978986848));
        }
        
        private void OkButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            // A caller of ShowDialog receives true here and false from Cancel.
            this.DialogResult = true;
            MillTool.CloseWindow(this, 447, 403);
        }
        
        private void CancelButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            this.DialogResult = false;
            MillTool.CloseWindow(this, 931, 911);
        }
        
        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e) {
            // Runs on Loaded; a matching OS version shrinks the window by 20 units.
            if (global::Geometry.SortedCollection.ContainsText(Facet.ToUpperText(global::Geometry.SystemInfo.GetOsVersion(), 983, 946), StringDecoder.DecodeString4(978986940), 241, 187)) {
                this.Height -= 20;
            }
        }
        
        [global::System.Security.SecuritySafeCritical()]
        static OptionsDialog() {
            // Runs before the first instance or static member use, so string resolution in the
            // constructor finds the decoder initialized.
            StringDecoder.Initialize();
        }

        internal static void SetControlLayout(System.Windows.Forms.Control control, int value, int key, int check) {
            // The XOR of check and key picks the property: key 100 with check 9 gives 109 and sets
            // Top, 108 sets Width, anything else changes nothing.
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

        internal static void SeekStream(System.IO.Stream stream, long position, int key, int check) {
            // Only an XOR of 115 moves the position; other pairs leave the stream untouched.
            switch (check ^ key)
            {
                case 115:
                    stream.Position = position;
                    break;
            }
        }

        internal static float GetHardMarginY(System.Drawing.Printing.PageSettings settings, int key, int check) {
            // Key and check are ignored; the margin is returned as read.
            return settings.HardMarginY;
        }
    }
}
