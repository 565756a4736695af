using System;

namespace Geometry
{
    /// <summary>
    /// A view whose handlers the rendering host calls when it is loaded, initialized, resized,
    /// updated or closed.
    /// </summary>
    public interface IEditable
    {
        void OnLoaded(object sender, EventArgs e);

        void OnInitialized(object sender, EventArgs e);

        void OnResized(object sender, EventArgs e);

        void OnUpdated(object sender, EventArgs e);

        void OnClosed(object sender, EventArgs e);
    }
}
