/*
 * Copies the first color source into baseColor and pushes displayColor onto every layer's fill
 * before animation starts or stops; the stop path also syncs layers, rebuilds slices when dirty,
 * and refreshes the device.
 */
using System.Collections.Generic;
using System.Threading;

namespace Geometry
{
	public partial class AnimatedPanel : Shape3D
	{
		protected override void StopAnimation()
		{
			bool value = false;
			// A busy panel skips the whole stop, including the refresh.
			if (isBusy)
			{
				return;
			}
			try
			{
				// value turns true only once the lock is held, so finally releases only a taken
				// lock.
				Monitor.Enter(this, ref value);
				isPaused = true;
				SyncLayers();
				if (colorSources != null && colorSources.Count > 0)
				{
					baseColor = colorSources[0].Color;
				}
				foreach (GridMesher objectValue in layers)
				{
					if (objectValue.FillColor() != displayColor)
					{
						objectValue.FillColor(displayColor);
					}
				}
				if (isDirty)
				{
					BuildSlices();
				}
				isPaused = false;
			}
			finally
			{
				if (value)
				{
					Monitor.Exit(this);
				}
			}
			scene.GetDevice().RequestRefresh();
		}

		protected override void StartAnimation()
		{
			if (colorSources != null && colorSources.Count > 0)
			{
				baseColor = colorSources[0].Color;
			}
			using (List<GridMesher>.Enumerator enumerator = layers.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					GridMesher objectValue = enumerator.Current;
					if (objectValue.FillColor() != displayColor)
					{
						objectValue.FillColor(displayColor);
					}
				}
			}
			// Base start runs after layer colors are set.
			base.StartAnimation();
		}

		private new void Refresh4()
		{
			SyncLayers();
			scene.GetDevice().RequestRefresh();
		}
	}
}
