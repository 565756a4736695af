using System;
using System.Windows.Media.Media3D;

namespace Geometry
{
    /// <summary>
    /// The model a viewport controller shows, with its state read through methods. ModelView
    /// implements it.
    /// </summary>
    public interface EngineOptions
    {
        void Attach(D3DViewportBase viewport);

        void Render();

        void Dispose();

        bool IsAnimating();

        Rect3D Bounds();

        Rect3D GetBounds();

        D3DViewportBase Session();

        CamOperation Style();

        bool IsReady();

        bool IsTransparent();

        bool IsVisible();

        bool IsClosed();

        bool IsSorted();

        Point3D Origin();

        double ModelWidth();

        TimeSpan ElapsedTime();
    }
}
