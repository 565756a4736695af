using System;

namespace Geometry
{
    /// <summary>
    /// The viewport's device events, handed to SceneViewport's own handlers.
    /// </summary>
    public partial class SceneViewport
    {
        void ViewState.OnViewRendered(object sender, EventArgs e) { this.HandleHostLoaded(sender, e); }

        void ViewState.OnViewClosing(object sender, EventArgs e) { this.HandleHostUnloaded(sender, e); }

        void ViewState.OnViewClosed(object sender, EventArgs e) { this.HandleDeactivated(sender, e); }

        void ViewState.OnViewUnloaded(object sender, EventArgs e) { this.HandleReset(sender, e); }

        void ViewState.OnViewInitialized(object sender, EventArgs e) { this.HandleRefresh(sender, e); }
    }
}
