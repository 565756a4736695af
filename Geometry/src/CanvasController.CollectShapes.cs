using System;
using System.Collections.Generic;

namespace Geometry
{
	public partial class CanvasController: ColorPickerBase, IViewportHost
	{
		/// <summary>
		/// Flattens a composite into collectedItems: sub-composites are walked rather than added,
		/// so the list holds only basic shapes, each once.
		/// </summary>
		private void CollectRecursively(CompositeShape composite)
		{
			Shape2 item;
			using (List<Shape2>.Enumerator enumerator = composite.NeedsRedraw().GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					item = enumerator.Current;
					if (item.Layout() == ShapeKind.Composite)
					{
						this.CollectRecursively(item as CompositeShape);
						continue;
					}
					// Contains is a linear scan, so deduplicating n shapes costs O(n²).
					if (this.collectedItems.Contains(item))
					{
						continue;
					}
					this.collectedItems.Add(item);
				}
			}
		}
	}
}
