using System;
using System.Windows.Media.Media3D;

namespace Geometry
{
    /// <summary>
    /// A simulation shown in the 3-D view (SurfacePlot, ToolpathSimulator): its state, the
    /// switches the tool page sets, and the hooks the view drives it with.
    /// </summary>
    public interface FilterOptions
    {
        void Initialize(SceneRenderer renderer);

        SceneRenderer Scene();

        Rect3D Bounds();

        Point3D Origin();

        CamOperation Axis();

        TimeSpan Elapsed();

        double DataScale();

        bool HasData();

        bool HasLabel();

        bool IsReady();

        bool IsLocked();

        bool IsVisible();

        bool IsAnimating();

        void IsActive(bool value);

        void IsPaused(bool value);

        void IsEnabled(bool value);

        void IsInteractive(bool value);

        void ShowGrid(bool value);

        void Priority(int value);

        void ScaleFactor(double value);

        void SetNeedsRebuild(bool value);

        void AddInvalidated(EventHandler value);

        void AddRendered(EventHandler value);

        void LoadColors();

        void OnUpdate();

        void CommitBuffers();

        void Dispose();
    }
}
