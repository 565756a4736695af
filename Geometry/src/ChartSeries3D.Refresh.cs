/*
 * Stopping rebuilds contours, copies the first segment's colour into baseColor, pushes
 * displayColor onto bars that differ, rebuilds faces if dirty, and then requests a device refresh.
 * All but the refresh run while holding the instance's lock. Starting does the same colour sync
 * without locking before the base start.
 */
using System.Threading;

namespace Geometry
{
	public partial class ChartSeries3D : Shape3D
	{
		protected override void StopAnimation()
		{
			if (!this.cancelRequested)
			{
				bool lockTaken = false;
				try
				{
					// lockTaken lets the finally block release the monitor only if it was really
					// acquired.
					Monitor.Enter(this, ref lockTaken);
					this.isClosing = true;
					this.RebuildContours();
					if (this.segments != null && this.segments.Count > 0)
					{
						this.baseColor = this.segments[0].Color;
					}
					foreach (GridMesher bar in this.bars)
					{
						if (bar.FillColor() != this.displayColor)
						{
							bar.FillColor(this.displayColor);
						}
					}
					if (this.isDirty)
					{
						this.RebuildFaces();
					}
					this.isClosing = false;
				}
				finally
				{
					if (lockTaken)
					{
						Monitor.Exit(this);
					}
				}
				// The refresh is requested after the lock has been released.
				this.scene.GetDevice().RequestRefresh();
			}
		}

		protected override void StartAnimation()
		{
			if (this.segments != null && this.segments.Count > 0)
			{
				this.baseColor = this.segments[0].Color;
			}
			foreach (GridMesher bar in this.bars)
			{
				if (bar.FillColor() != this.displayColor)
				{
					bar.FillColor(this.displayColor);
				}
			}
			base.StartAnimation();
		}

		private void ResetClock()
		{
			this.RebuildContours();
			this.scene.GetDevice().RequestRefresh();
		}
	}
}
