using System;

namespace Geometry
{
    /// <summary>
    /// The viewport's device events, handed to CanvasController's own handlers.
    /// </summary>
    public partial class CanvasController
    {
        void ViewState.OnViewRendered(object sender, EventArgs e) { this.OnHostAttached(sender, e); }

        void ViewState.OnViewClosing(object sender, EventArgs e) { this.OnViewportChanged(sender, e); }

        void ViewState.OnViewClosed(object sender, EventArgs e) { this.OnContentRefresh(sender, e); }

        void ViewState.OnViewUnloaded(object sender, EventArgs e) { this.OnContentReset(sender, e); }

        void ViewState.OnViewInitialized(object sender, EventArgs e) { this.RefreshSelection(sender, e); }
    }
}
