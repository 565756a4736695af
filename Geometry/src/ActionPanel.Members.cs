using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Geometry 
{
	public partial class ActionPanel
	{
		public MultiSelectTreeView Tree
		{
			get { return this.ItemTree; }
		}

		/// <summary>
		/// Every item of the tree, each followed by its descendants.
		/// </summary>
		public List<TreeViewItem> GetAllItems()
		{
			List<TreeViewItem> items = new List<TreeViewItem>();
			AddItems(this.ItemTree.Items, items);
			return items;
		}

		private static void AddItems(ItemCollection source, List<TreeViewItem> items)
		{
			foreach (object entry in source)
			{
				TreeViewItem item = entry as TreeViewItem;
				if (item == null)
					continue;
				items.Add(item);
				AddItems(item.Items, items);
			}
		}

		internal static void AddLoadedHandler(FrameworkElement element, RoutedEventHandler handler, int key1, int key2)
		{
			element.Loaded += handler;
		}

		internal static bool ColorsEqual(Color first, Color second, int key1, int key2)
		{
			return first == second;
		}

		internal static bool RectsIntersect(ref Rect rect, Rect other, int key1, int key2)
		{
			return rect.IntersectsWith(other);
		}
	}
}
