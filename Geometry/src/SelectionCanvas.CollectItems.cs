/*
 * Recursively flattens a group's redraw items into NodeList, adding each non-composite item once.
 */
namespace Geometry
{
	public partial class SelectionCanvas : StyledTextControl, IEditable
	{
		private void CollectItems(ItemGroup shape)
		{
			foreach (DrawingItem item in shape.NeedsRedraw)
			{
				if (item.Transform == ElementKind.Composite)
				{
					// Composite items are descended into rather than added themselves.
					this.CollectItems(item as ItemGroup);
					continue;
				}
				if (!NodeList.Contains(item))
				{
					NodeList.Add(item);
				}
			}
		}
	}
}
