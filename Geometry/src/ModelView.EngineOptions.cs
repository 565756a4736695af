using System;
using System.Windows.Media.Media3D;

namespace Geometry
{
    /// <summary>
    /// The view's state under the method names of EngineOptions. It counts as animating while it
    /// is loading, so camera input waits until then.
    /// </summary>
    public partial class ModelView
    {
        void EngineOptions.Attach(D3DViewportBase viewport) { this.AttachSession(viewport); }

        bool EngineOptions.IsAnimating() { return this.IsLoading; }

        Rect3D EngineOptions.Bounds() { return this.Bounds; }

        Rect3D EngineOptions.GetBounds() { return this.Bounds; }

        D3DViewportBase EngineOptions.Session() { return this.Session; }

        CamOperation EngineOptions.Style() { return this.Style; }

        bool EngineOptions.IsReady() { return this.IsReady; }

        bool EngineOptions.IsTransparent() { return this.IsTransparent; }

        bool EngineOptions.IsVisible() { return this.IsVisible; }

        bool EngineOptions.IsClosed() { return this.IsClosed; }

        bool EngineOptions.IsSorted() { return this.IsSorted; }

        Point3D EngineOptions.Origin() { return this.Origin; }

        double EngineOptions.ModelWidth() { return this.ModelWidth; }

        TimeSpan EngineOptions.ElapsedTime() { return this.ElapsedTime; }
    }
}
