#pragma warning disable 1591

namespace Geometry {
    
    
    /// <summary>
    /// SettingsPanel
    /// </summary>
    public partial class SettingsPanel : global::System.Windows.Controls.ContentControl, global::System.Windows.Markup.IComponentConnector {
    }
}

#pragma warning restore 1591
