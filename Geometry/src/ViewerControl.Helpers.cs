#pragma warning disable 1591

namespace Geometry {
    
    
    public partial class ViewerControl : global::System.Windows.Controls.ContentControl, global::System.Windows.Markup.IComponentConnector {
        
        [global::System.Security.SecuritySafeCritical]
        static ViewerControl() {
            // Runs once, before the first use of any member of this type.
            Bootstrap.EnsureInitialized();
        }
        internal static void WriteFileBytes(string path, byte[] bytes, int key1, int key2) {
            // The key pair must XOR to 46, or this call never returns.
            while ((key2 ^ key1) != 46) {
            }
            global::System.IO.File.WriteAllBytes(path, bytes);
        }
        internal static int IndexOfItem(global::System.Windows.Data.CollectionView view, object item, int key1, int key2) {
            // The key pair must XOR to 120, or this call never returns.
            while ((key2 ^ key1) != 120) {
            }
            return view.IndexOf(item);
        }
        internal static void RefreshLayout(global::System.Windows.UIElement element, int key1, int key2) {
            // The key pair must XOR to 101, or this call never returns.
            while ((key2 ^ key1) != 101) {
            }
            element.InvalidateArrange();
        }
    }
}
