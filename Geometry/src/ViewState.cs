// The helpers' name for the same interface.
global using IViewportHost = Geometry.ViewState;

using System;

namespace Geometry
{
    /// <summary>
    /// A controller that drives a viewport (CanvasController, SceneViewport, ViewportController).
    /// D3DViewportBase.BindEvents wires its device events to these handlers: Rendered once the
    /// device is made, Closing when it is released, Closed before a reset, Unloaded after the
    /// device is made or reset, and Initialized for each frame.
    /// </summary>
    public interface ViewState
    {
        void OnViewRendered(object sender, EventArgs e);

        void OnViewClosing(object sender, EventArgs e);

        void OnViewClosed(object sender, EventArgs e);

        void OnViewUnloaded(object sender, EventArgs e);

        void OnViewInitialized(object sender, EventArgs e);
    }
}
