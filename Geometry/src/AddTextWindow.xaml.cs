/*
 * A WPF dialog with Apply and Cancel buttons that records whether Apply was pressed and returns
 * that as DialogResult on closing. Setup builds the XAML content, may pick tool-window chrome from
 * a text check, and sets localized button labels. Ctrl+Space toggles between borderless and
 * tool-window chrome, and height changes by 20 to match. Once loaded, height is computed from the
 * root grid's rows. Three static helpers wrap a matrix product, an item lookup and an event
 * unsubscription.
 */
#pragma warning disable 1591

namespace Geometry {
    
    
    public partial class OverlayWindow : System.Windows.Window {
        /// <summary>
        /// Stays false unless Apply is clicked, so Cancel or any other close yields a false
        /// DialogResult.
        /// </summary>
        private bool accepted;
        
        public OverlayWindow() : 
                base() {
            this.InitializeComponent();
            if (SortedCollection.ContainsText(Facet.ToUpperText(Metrics.Ⴅ(), 986, 959), StringDecoder.ResolveCachedString(1265196865), 296, 354)) {
                this.WindowStyle = System.Windows.WindowStyle.ToolWindow;
            }
            Localize();
        }
        
        [System.Security.SecuritySafeCritical]
        static OverlayWindow() {
            StringDecoder.ႣႷ();
        }
        
        protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e) {
             if ((SimulatedPortB.GetPressedKey(e, 906, 957) == System.Windows.Input.Key.Space)) 
             {
                  if (((PointCloudReader.ResolveModifiers(210, 171) & System.Windows.Input.ModifierKeys.Control) 
                              == System.Windows.Input.ModifierKeys.Control)) 
                  {
                       // Each branch pairs a chrome change with a 20-unit height change, so
                       // toggling twice restores the original height.
                       if ((WindowHelpers.GetWindowStyle(this, 744, 752) == System.Windows.WindowStyle.None)) 
                       {
                        SceneBuilder.SetWindowStyle(this, System.Windows.WindowStyle.ToolWindow, 354, 311);
                        this.Height = (this.Height + 20);
                       }
                       else if (!SortedCollection.ContainsText(Facet.ToUpperText(Metrics.Ⴅ(), 370, 279), StringDecoder.DecryptString4(1188681609), 216, 146)) 
                       {
                        this.WindowStyle = System.Windows.WindowStyle.None;
                        this.Height = (this.Height - 20);
                       }
                   // Marked handled for every Ctrl+Space, even when neither branch changes the
                   // style.
                   e.Handled = true;
                  }
             }
          // Base handling still runs for every key, handled or not.
          base.OnKeyDown(e);
        }
        
        private void Localize() {
            ShapeGroup.SetContent(this.ApplyButton, DocumentManager.Catalog.Ⴄ(((object)(StringDecoder.DecodeString(1390533262)))), 472, 394);
             // Falls back to a fixed label when the lookup gives null or a specific value.
             if ((global::PririTra.Script.Arc.GetContent(this.ApplyButton, 327, 258) == null) 
                 || PolylineVisual3D.StringEquals(((string)(global::PririTra.Script.Arc.GetContent(this.ApplyButton, 539, 606))), StringDecoder.DecryptString3(871140242), 519, 621)) 
             {
              this.ApplyButton.Content = StringDecoder.DecryptString2(920047041);
             }
            this.CancelButton.Content = DocumentManager.Catalog.Ⴄ(((object)(StringDecoder.DecodeString2(417595519))));
        }
        
        private void OnApplyClick(object sender, System.Windows.RoutedEventArgs e) {
            this.accepted = true;
            MillTool.CloseWindow(this, 22, 58);
        }
        
        private void OnCancelClick(object sender, System.Windows.RoutedEventArgs e) {
            MillTool.CloseWindow(this, 236, 192);
        }
        
        private void OnLoaded(object sender, System.Windows.RoutedEventArgs e) {
            ControlHelpers.Initialize();
            // Called from Loaded because ActualHeight is only meaningful after layout.
            AdjustHeight();
        }
        
        private void AdjustHeight() {
            // Sums rows 0, 2 and 3, skipping row 1, plus 15; with rows of 30, 40 and 25 the height
            // is 110.
            Height = StringDecoder.ႣႤ(GridRowList.GetRow(CircleMeshBuilder.GetRowDefinitions(this.RootGrid, 990, 917), 0, 284, 381), 676, 745) + StringDecoder.ႣႤ(GridRowList.GetRow(CircleMeshBuilder.GetRowDefinitions(this.RootGrid, 781, 838), 2, 30, 127), 968, 901) + CircleMeshBuilder.GetRowDefinitions(this.RootGrid, 733, 662)[3].ActualHeight + 15;
             // Adds the same 20 units the Ctrl+Space toggle uses.
             if (Metrics.Ⴅ().ToUpper().Contains(StringDecoder.DecryptString4(1188681609))) 
             {
             Height = (Height + 20);
             }
        }
        
        private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e) {
            DialogResult = new System.Nullable<bool>(this.accepted);
        }
        
        internal static System.Windows.Media.Media3D.Matrix3D MultiplyMatrix(System.Windows.Media.Media3D.Matrix3D first, System.Windows.Media.Media3D.Matrix3D second, int key1, int key2) {
            // Order matters since Matrix3D multiplication is not commutative.
            return first * second;
        }
        
        internal static object GetItemAt(System.Windows.Controls.ItemCollection items, int index, int key1, int key2) {
            return items[index];
        }
        
        internal static void DetachCreatedHandler(System.IO.FileSystemWatcher watcher, System.IO.FileSystemEventHandler handler, int key1, int key2) {
            // Removing a handler that was never attached has no effect.
            watcher.Created -= handler;
        }
    }
}

#pragma warning restore 1591
