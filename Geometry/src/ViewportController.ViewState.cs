using System;

namespace Geometry
{
    /// <summary>
    /// The viewport's device events, handed to ViewportController's own handlers.
    /// </summary>
    public partial class ViewportController
    {
        void ViewState.OnViewRendered(object sender, EventArgs e) { this.HandleLoaded(sender, e); }

        void ViewState.OnViewClosing(object sender, EventArgs e) { this.HandleDetached(sender, e); }

        void ViewState.OnViewClosed(object sender, EventArgs e) { this.HandleReset(sender, e); }

        void ViewState.OnViewUnloaded(object sender, EventArgs e) { this.HandleStop(sender, e); }

        void ViewState.OnViewInitialized(object sender, EventArgs e) { this.HandleRendering(sender, e); }
    }
}
