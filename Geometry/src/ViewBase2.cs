/*
 * Base class for a drawn geometry view that keeps a tint, a point list, bounds and closed,
 * visible, locked, active and highlighted flags. Changes reach one hook: SetTint goes through
 * Invalidate and Refresh to OnInvalidated, while Close and SetContext reach it through
 * OnStateChanged. Measure calls OnUpdated for visible views that are locked or pass a bounds test.
 * Subclasses override the empty virtual hooks to add behaviour.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
	public class ViewBase2 : IDisposable
	{
		protected GeometryManager Context;
		protected Color Tint;
		protected PointList Points;
		protected BufferSlot Resources;
		protected bool IsClosed;
		protected bool IsHighlighted;
		protected bool IsActive;
		protected Rect Bounds;
		protected bool IsVisible;
		protected bool IsLocked;
		protected object Tag;
		public static double DefaultScale;

		public ViewBase2(GeometryManager context)
		{
			Context = context;
			Points = new PointList();
			Tint = TerrainRenderer.PickNamedColor(577, 531);
			IsClosed = false;
			IsVisible = true;
			IsLocked = false;
		}

		public Color GetTint()
		{
			return Tint;
		}

		public void SetTint(Color value)
		{
			// The tint is replaced and a redraw requested only when both AreDifferent checks
			// return true; otherwise the call changes nothing.
			if (ColorHelper.AreDifferent(Tint, value, 964, 987) && ColorHelper.AreDifferent(Tint, value, 490, 501))
			{
				Tint = value;
				Invalidate();
			}
		}

		public bool GetIsClosed()
		{
			return IsClosed;
		}

		public void SetIsActive(bool value)
		{
			IsActive = value;
		}

		public void SetIsHighlighted(bool value)
		{
			IsHighlighted = value;
		}

		public void SetContext(GeometryManager value)
		{
			Context = value;
			OnStateChanged();
		}

		public bool GetIsVisible()
		{
			return IsVisible;
		}

		public void SetIsVisible(bool value)
		{
			IsVisible = value;
		}

		public object GetTag()
		{
			return Tag;
		}

		public void SetTag(object value)
		{
			Tag = value;
		}

		public virtual void Dispose()
		{
			Resources.Reset();
		}

		public void Measure()
		{
			Rect bounds = Shape2.DefaultBounds;
			// Hidden views leave before any bounds test, so OnUpdated never runs for them.
			if (!IsVisible)
			{
				return;
			}
			// IsLocked short-circuits both bounds tests, so a visible locked view always gets
			// OnUpdated; GetBounds is virtual, so a subclass can supply the rectangle being
			// tested.
			if (IsLocked || GraphLayer.RectContains(ref bounds, GetBounds(), 296, 277) || ActionPanel.RectsIntersect(ref bounds, GetBounds(), 921, 917))
			{
				OnUpdated();
			}
		}

		public void Resize(double width, double height)
		{
			OnResize(width, height);
		}

		public void AddPoint(Point3D point)
		{
			Points.Add(point);
		}

		public virtual bool Close()
		{
			IsClosed = true;
			OnStateChanged();
			return true;
		}

		public virtual PointList CreatePoints()
		{
			return new PointList();
		}

		public virtual bool HitTest(Point3D point)
		{
			return false;
		}

		public virtual void OnPointerMove(Point3D point)
		{
		}

		public virtual Rect GetBounds()
		{
			return Bounds;
		}

		protected virtual void OnUpdated()
		{
		}

		protected virtual void OnResize(double width, double height)
		{
		}

		/// <summary>
		/// Forwarding to OnInvalidated lets state changes and tint changes share one redraw hook
		/// unless a subclass overrides this.
		/// </summary>
		protected virtual void OnStateChanged()
		{
			OnInvalidated();
		}

		public virtual void Refresh()
		{
			OnInvalidated();
		}

		/// <summary>
		/// Invalidate calls the virtual Refresh, so overriding Refresh also changes what SetTint
		/// triggers.
		/// </summary>
		public virtual void Invalidate()
		{
			Refresh();
		}

		protected virtual void OnInvalidated()
		{
		}

		static ViewBase2()
		{
			DefaultScale = 1.0;
		}
	}
}
