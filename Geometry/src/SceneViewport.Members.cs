namespace Geometry
{
    using System;

    /// <summary>
    /// The names the 3D viewer (ViewerControl2) calls the viewport's members by.
    /// </summary>
    public partial class SceneViewport
    {
        public void ႨႥ(EventHandler handler)
        {
            this.ColorChanged += handler;
        }

        public void ႨႣ(EventHandler handler)
        {
            this.Dismissed += handler;
        }

        public void ႨႭ(ColorChangedHandler handler)
        {
            this.StateChanged += handler;
        }

        public void ႨႼ()
        {
            this.SetModeSelect();
        }

        public void ႤႥ(bool force)
        {
            this.RefreshDisplay(force);
        }
    }
}
