/*
 * Copies the first base edge's color into color and sets each segment whose base color differs
 * from LastColor to LastColor. Bounds updates do this under a lock after refreshing segments, then
 * rebuild if dirty and request a viewport redraw.
 */
using System.Windows.Media;

namespace Geometry
{
    public partial class ColorSchemeUpdater : SketchElement
    {
        protected override void UpdateBounds()
        {
            // While isBusy is set, the whole update is skipped, including the redraw.
            if (!isBusy)
            {
                bool lockTaken = false;
                try
                {
                    // The finally block releases the lock only if lockTaken was set here.
                    SyncHelper.Enter(this, ref lockTaken, 938, 1012);
                    // isEnabled is set while segments are refreshed, recolored and rebuilt.
                    isEnabled = true;
                    UpdateSegments();
                    if (baseEdges != null)
                        if (baseEdges.Count > 0)
                            color = baseEdges[0].Color();

                    foreach (VoxelGrid lineObj in segments)
                        if (Validator.IsDifferentColor(lineObj.GetBaseColor(), LastColor, 917, 906))
                            lineObj.SetBaseColor(LastColor);

                    if (dirty)
                        Rebuild();
                    isEnabled = false;
                }
                finally
                {
                    if (lockTaken)
                        PageSelectionWindow.ReleaseLock(this, 877, 819);
                }
                // The redraw is requested after the lock has been released.
                Material.GetViewport().RequestRedraw();
            }
        }
        protected override void UpdateTransform()
        {
            if (baseEdges != null)
                if (baseEdges.Count > 0)
                    color = baseEdges[0].Color();

            foreach (VoxelGrid lineObj in segments)
                if (Validator.IsDifferentColor(lineObj.GetBaseColor(), LastColor, 258, 285))
                    lineObj.SetBaseColor(LastColor);

            // The base transform update runs after recoloring, with no lock or isBusy check.
            base.UpdateTransform();
        }
        private void Reset2()
        {
            // Refreshes segments without recoloring them or taking the lock.
            UpdateSegments();
            Material.GetViewport().RequestRedraw();
        }
    }
}
