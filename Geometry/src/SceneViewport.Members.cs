namespace Geometry
{
    using System;

    /// <summary>
    /// The names the 3D viewer (ViewerControl2) calls the viewport's members by.
    /// </summary>
    public partial class SceneViewport
    {
        public void AddColorChangedHandler(EventHandler handler)
        {
            this.ColorChanged += handler;
        }

        public void AddDismissedHandler(EventHandler handler)
        {
            this.Dismissed += handler;
        }

        public void AddStateChangedHandler(ColorChangedHandler handler)
        {
            this.StateChanged += handler;
        }

        public void EnterSelectMode()
        {
            this.SetModeSelect();
        }

        public void RefreshView(bool force)
        {
            this.RefreshDisplay(force);
        }
    }
}
