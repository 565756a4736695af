/*
 * A base chart element that holds a color, a list of 3D points, a bounds rectangle and several
 * state flags, and exposes virtual hooks for derived types to override. Changes funnel into one
 * hook: SetColor calls Invalidate, Invalidate calls Refresh, and Refresh calls OnInvalidated,
 * while SetContext and Activate reach the same hook through RaiseChanged. ValidateBounds and
 * UpdateBounds skip hidden elements and otherwise call OnBoundsChanged. Resize forwards to
 * OnResize.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;



namespace Geometry
{
    public class ChartElement : IDisposable
    {
        protected BufferManager context;

        protected Color color;

        protected Polyline3D points;

        protected BufferSlice resources;

        protected bool isActive;

        protected bool isEnabled;

        protected bool isDirty;

        protected Rect bounds;

        protected bool isVisible;

        protected bool isSuspended;

        protected object tag;

        public static double DefaultScale;

        public Color GetColor()
        {
            return color;
        }

        public void SetColor(Color value)
        {
            // The equality check skips the invalidation chain when the same color is set again.
            if (color != value)
            {
                color = value;
                Invalidate();
            }
        }

        public bool IsActive()
        {
            return isActive;
        }

        public void SetDirty(bool value)
        {
            isDirty = value;
        }

        public void SetEnabled(bool value)
        {
            isEnabled = value;
        }

        public void SetContext(BufferManager value)
        {
            context = value;
            // Replacing the context notifies through RaiseChanged, which by default ends in
            // OnInvalidated.
            RaiseChanged();
        }

        public bool IsVisible()
        {
            return isVisible;
        }

        public void SetVisible(bool value)
        {
            isVisible = value;
        }

        public object GetTag()
        {
            return tag;
        }

        public void SetTag(object value)
        {
            tag = value;
        }

        /// <summary>
        /// Overrides here also change which rectangle ValidateBounds tests.
        /// </summary>
        public virtual Rect GetBounds()
        {
            return bounds;
        }

        public ChartElement(BufferManager value)
        {
            context = value;
            // The list is created here so AddPoint works right after construction; the element
            // starts inactive, visible and not suspended.
            points = new Polyline3D();
            color = StrokeRenderer.SelectNamedColor(535, 548);
            isActive = false;
            isVisible = true;
            isSuspended = false;
        }

        public virtual void Dispose()
        {
            resources.Reset();
        }

        public void ValidateBounds()
        {
            // Passing a local copy by ref means the comparisons cannot alter the static value
            // itself.
            Rect reference = PathNode.DefaultBounds;
            // Hidden elements never reach OnBoundsChanged, even while suspended.
            if (!isVisible)
            {
                return;
            }
            // The checks short-circuit, so a suspended element calls OnBoundsChanged without
            // running either comparison.
            if (isSuspended
                || Route.RectContains(ref reference, GetBounds(), 615, 618)
                || RectComparer.Matches(ref reference, GetBounds(), 566, 637))
            {
                OnBoundsChanged();
            }
        }

        /// <summary>
        /// This tests the caller's rectangle instead of GetBounds and does not store it into
        /// bounds.
        /// </summary>
        public void UpdateBounds(Rect value)
        {
            Rect reference = PathNode.DefaultBounds;
            if (!isVisible)
            {
                return;
            }
            if (isSuspended
                || Route.RectContains(ref reference, value, 328, 325)
                || RectComparer.Matches(ref reference, value, 81, 26))
            {
                OnBoundsChanged();
            }
        }

        public void Resize(double width, double height)
        {
            OnResize(width, height);
        }

        protected virtual void OnBoundsChanged()
        {
        }

        protected virtual void OnResize(double width, double height)
        {
        }

        public void AddPoint(Point3D point)
        {
            points.Add(point);
        }

        /// <summary>
        /// The base always succeeds and returns true.
        /// </summary>
        public virtual bool Activate()
        {
            isActive = true;
            RaiseChanged();
            return true;
        }

        /// <summary>
        /// This returns a new empty list, not the points gathered by AddPoint.
        /// </summary>
        public virtual Polyline3D CreatePoints()
        {
            return new Polyline3D();
        }

        protected virtual void RaiseChanged()
        {
            OnInvalidated();
        }

        public virtual void Refresh()
        {
            OnInvalidated();
        }

        /// <summary>
        /// Overriding Refresh also changes what Invalidate, and so SetColor, ends up doing.
        /// </summary>
        public virtual void Invalidate()
        {
            Refresh();
        }

        protected virtual void OnInvalidated()
        {
        }

        public virtual bool ContainsPoint(Point3D point)
        {
            return false;
        }

        public virtual void OnPointerMoved(Point3D point)
        {
        }

        /// <summary>
        /// The static constructor gives DefaultScale 1.0 before the type is first used.
        /// </summary>
        static ChartElement()
        {
            DefaultScale = 1.0;
        }
    }
}
