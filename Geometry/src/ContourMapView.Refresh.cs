/*
 * Keeps the contour view's colors and layout in step with its shapes and strokes, then redraws its
 * viewport.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using SlimDX.Direct3D9;
using MediaColor = System.Windows.Media.Color;

namespace Geometry
{
    public partial class ContourMapView : SketchElement
    {
        #region メソッド

        protected override void UpdateBounds()
        {
            // While isActive is set, nothing is updated and the viewport is not refreshed.
            if (isActive) return;
            lock (this)
            {
                // isBusy is true only while the lock is held.
                isBusy = true;
                ApplyLayoutSettings();
                if (Shapes != null)
                {
                    if (Shapes.Count > 0)
                    {
                        // Only the first shape's color is used for the fill; an empty or null
                        // Shapes leaves FillColor3 unchanged.
                        FillColor3 = Shapes[0].Color();
                    }
                }
                foreach (var polyline in Strokes)
                {
                    // SetBaseColor is called only for strokes whose color differs from LastColor.
                    if (polyline.GetBaseColor() == base.LastColor) continue;
                    polyline.SetBaseColor(base.LastColor);
                }
                if (IsDirty3)
                {
                    RebuildLayout();
                }
                isBusy = false;
            }
            // The viewport refresh runs after the lock is released.
            Stroke.GetViewport().Refresh();
        }

        protected override void UpdateTransform()
        {
            if (Shapes != null)
            {
                if (Shapes.Count > 0)
                {
                    FillColor3 = Shapes[0].Color();
                }
            }
            foreach (var polyline in Strokes)
            {
                if (polyline.GetBaseColor() == base.LastColor) continue;
                polyline.SetBaseColor(base.LastColor);
            }
            // The same color sync runs here, but without the lock or isBusy.
            base.UpdateTransform();
        }

        private void Restart()
        {
            ApplyLayoutSettings();
            Stroke.GetViewport().Refresh();
        }

        #endregion
    }


}
