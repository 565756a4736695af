/*
 * Holds four private wrappers of SettingsPanel, each forwarding to one instance method with fixed
 * or no arguments, plus a static constructor that runs a one-time setup step for the type.
 */
namespace Geometry {
    public partial class SettingsPanel : System.Windows.Controls.ContentControl, System.Windows.Markup.IComponentConnector {
        
        private void InitializeLayout() {
            this.UpdateView();
        }
        
        private void ApplyDefaultState() {
            this.OnExportRequested(-1);
        }
        
        private void ClearHandlers() {
            this.ResetControls(null, null);
        }
        
        private void ReinitializeView() {
            this.ClearCurrent();
        }

        /// <summary>
        /// The runtime runs this once, before the first instance is created or any static member is
        /// used, so Bootstrap.Initialize runs before any other SettingsPanel code.
        /// </summary>
        [System.Security.SecuritySafeCritical()]
        static SettingsPanel() {
            Bootstrap.Initialize();
        }
    }
}
