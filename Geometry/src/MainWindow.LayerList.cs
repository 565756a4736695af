/*
 * Runs the window's layer list and toolpath tree. Each list item is tagged with its ShapeGroup2;
 * the group's events repaint the item's tint and check box, and the check box and clicks flow back
 * into the group's visibility and the status bar's current group. Removing, adding and deleting
 * groups keep the items in the same order as statusBar.GetGroups(), because several handlers map a
 * group to an item by index. WireHandlers builds a new NavigationPanel, whose TreeViewItems,
 * tagged with their Toolpath by AddTreeNode, are bolded when current and kept square.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;
using System.Windows.Media.TextFormatting;
using System.Windows.Shell;
using System.Xml.XPath;


namespace Geometry
{
	public partial class MainWindow : System.Windows.Window
	{
		/// <summary>
		/// Refreshes the editor with true only when the sender is the active document, then paints
		/// the first Border inside each item tagged with that group using a solid brush of the
		/// group's tint.
		/// </summary>
		private void RefreshItemColors(object sender, EventArgs e)
		{
			if ((object)this.activeDocument == sender)
			{
				this.RefreshEditorState(this.activeDocument, true);
			}
			foreach (ListBoxItem item in (IEnumerable)this.RoutedEventBinder.GetItems())
			{
				if (ReferenceHelper.GetTag(item, 0x21e, 0x25e) == sender)
				{
					Border border = (Border)CanvasHelper.FindChildren(item, KeyboardToolWindow.ResolveType(typeof(Border).TypeHandle, 0x361, 0x31e))[0];
					PathBuilder.SetBackground(border, new SolidColorBrush(((ShapeGroup2)sender).GetTint()), 0x1e9, 0x1ed);
				}
			}
		}
		private void SyncCheckBoxState(object sender, EventArgs e)
		{
			ShapeGroup2 group = (ShapeGroup2)sender;
			// Finds the item by the group's index in the status bar's groups, so it depends on
			// items and groups sharing one order.
			ListBoxItem listItem = (ListBoxItem)PointYComparer.GetItemAt(this.RoutedEventBinder.GetItems(), this.statusBar.GetGroups().IndexOf(group), 0x376, 0x367);
			CheckBox checkBox = (CheckBox)CanvasHelper.FindChildren(listItem, KeyboardToolWindow.ResolveType(typeof(CheckBox).TypeHandle, 0x167, 0x118))[0];
			bool visible = group.GetVisible();
			bool? flag = checkBox.IsChecked;
			// True when the values differ or the check box is indeterminate. For example, with the
			// group hidden and IsChecked null, GetValueOrDefault gives false, which matches, but
			// !HasValue still forces false to be written.
			if (visible != flag.GetValueOrDefault() || !flag.HasValue)
			{
				checkBox.IsChecked = new bool?(group.GetVisible());
			}
		}
		private void OnCheckBoxChecked(object sender, RoutedEventArgs e)
		{
			FrameworkElement element;
			CheckBox checkBox = (CheckBox)sender;
			// A check box that has no parent yet is ignored.
			if (Line2.GetParent(checkBox, 0xb2, 0xd5) == null)
			{
				return;
			}
			// Climbs ancestors and stops at the first ListBoxItem, or at the topmost ancestor,
			// whose parent is null.
			for (element = Line2.GetParent(checkBox, 0x22f, 0x248); Line2.GetParent(element, 0x35e, 0x339) != null; element = Line2.GetParent(element, 0x3b1, 0x3d6))
			{
				if (element is ListBoxItem)
				{
					break;
				}
			}
			// Visibility becomes true only for a checked box; both unchecked and indeterminate
			// give false.
			if (element != null)
			{
				((ShapeGroup2)ReferenceHelper.GetTag((ListBoxItem)element, 0x21f, 0x25f)).SetVisible(checkBox.IsChecked.GetValueOrDefault() == true && checkBox.IsChecked != null);
			}
		}
		/// <summary>
		/// Unhooks the group, takes its item out of the list, then moves focus and selection to a
		/// nearby group.
		/// </summary>
		private void ApplySelection(object sender, ShapeGroup2 group)
		{
			group.RemoveInvalidatedHandler(new EventHandler(this.SyncCheckBoxState));
			group.RemoveRefreshedHandler(new EventHandler(this.RefreshItemColors));
			ListBoxItem removedItem = null;
			int num = 0;
			// num counts items before the match, so it ends as the removed item's index, or as the
			// item count if no item is tagged with the group.
			foreach (object item in (IEnumerable)this.RoutedEventBinder.GetItems())
			{
				ListBoxItem listBoxItem = (ListBoxItem)item;
				if (ReferenceHelper.GetTag(listBoxItem, 0x19e, 0x1de) == group)
				{
					removedItem = listBoxItem;
					break;
				}
				num++;
			}
			if (removedItem != null)
			{
				ThemeVariant.UnhookFocus(removedItem, new RoutedEventHandler(this.OnItemClicked), 0x3d3, 0x3a5);
				ItemComparer.SetVisibility(removedItem, Visibility.Collapsed, 0x34a, 0x372);
				// The item's content panel is detached from the item, collapsed and emptied before
				// the item itself is removed.
				Panel panel = (Panel)NavigationPanel.GetContent(removedItem, 0x69, 0x72);
				MainWindow3.SetContent(removedItem, null, 0x3b, 0x40);
				ItemComparer.SetVisibility(panel, Visibility.Collapsed, 0x19d, 0x1a5);
				ProtectedStore.ClearChildren(ScriptFileList.GetChildren(panel, 0x1c9, 0x1a1), 0x262, 0x270);
				ColorChannelReader.RemoveItem(this.RoutedEventBinder.GetItems(), removedItem, 0x30d, 0x365);
			}
			// With no groups left there is nothing to select.
			if (this.statusBar.GetGroups().Count <= 0)
			{
				return;
			}
			// Keeps the old position but clamps it to the end. If index 3 was removed and 3 groups
			// remain, num becomes 2.
			if (num >= this.statusBar.GetGroups().Count)
			{
				num = this.statusBar.GetGroups().Count - 1;
			}
			((ListBoxItem)this.RoutedEventBinder.GetItems()[num]).Focus();
			((ListBoxItem)this.RoutedEventBinder.GetItems()[num]).IsSelected = true;
		}
		private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// A selected index of -1, or one past the last group, is ignored.
			if (this.RoutedEventBinder.GetSelectedIndex() < 0 || this.RoutedEventBinder.GetSelectedIndex() >= this.statusBar.GetGroups().Count)
			{
				return;
			}
			ShapeGroup2 group = (ShapeGroup2)ReferenceHelper.GetTag((ListBoxItem)PointYComparer.GetItemAt(this.RoutedEventBinder.GetItems(), this.RoutedEventBinder.GetSelectedIndex(), 0x2d2, 0x2c3), 0x28c, 0x2cc);
			this.statusBar.SetCurrentGroup(group);
			// With several items selected the editor is given null instead of one group.
			if (this.RoutedEventBinder.GetSelectedItems().Count > 1)
			{
				this.RefreshEditorState(null, false);
				return;
			}
			// A single selection reaches the editor only when this check on the list box passes.
			// OnItemClicked covers clicks and refreshes without this check.
			if (SheetEntry.IsElementFocused(this.RoutedEventBinder, 0x8a, 0xce))
			{
				this.RefreshEditorState(this.statusBar.GetCurrentGroup(), false);
			}
		}
		private void OnItemClicked(object sender, RoutedEventArgs e)
		{
			ListBoxItem listBoxItem = (ListBoxItem)sender;
			this.statusBar.SetCurrentGroup((ShapeGroup2)ReferenceHelper.GetTag(listBoxItem, 0x108, 0x148));
			this.RefreshEditorState(this.statusBar.GetCurrentGroup(), false);
			listBoxItem.Focus();
		}
		/// <summary>
		/// Each name is looked up through the status bar, not through the item itself.
		/// </summary>
		private void OnDeleteClicked(object sender, EventArgs e)
		{
			// The selection is copied first, so the loop does not depend on the live selection
			// while groups are removed.
			List<ListBoxItem> list = new List<ListBoxItem>();
			foreach (ListBoxItem item in (IEnumerable)this.RoutedEventBinder.GetSelectedItems())
			{
				list.Add(item);
			}
			foreach (ListBoxItem item2 in list)
			{
				string name = (ReferenceHelper.GetTag(item2, 0x23d, 0x27d) as ShapeGroup2).GetName();
				// The last remaining group is never removed; ReplaceAll is called on it instead.
				if (this.statusBar.GetGroups().Count == 1)
				{
					this.statusBar.GetGroups().FindByName(name).ReplaceAll();
				}
				else
				{
					this.statusBar.RemoveGroup(name);
				}
			}
		}
		private void OnAddClicked(object sender, EventArgs e)
		{
			InputDialog dialog = new InputDialog();
			// The minimum and maximum height are both set to the dialog's current height, which
			// pins its height, and its current width becomes its minimum width.
			BoundsComparer.SetMinHeight(dialog, BinaryHelper.GetHeight(dialog, 0x25d, 0x27d), 0x3d7, 0x3c2);
			LineRenderer.SetMinWidth(dialog, BindingHelper.GetWidth(dialog, 0x121, 0x11a), 0x249, 0x23b);
			CurveTracer.SetMaxHeight(dialog, BinaryHelper.GetHeight(dialog, 0x389, 0x3a9), 0x360, 0x37f);
			dialog.SetCaption(SyntaxColorizer.ConcatStrings(this.localizer.Translate(StringDecoder.DecryptString2(687115310)), StringDecoder.DecryptString2(687115605), 0x204, 0x21c));
			// Proposes a numbered default name and raises the number until no group has that name.
			// If the names for 1 and 2 exist, the name for 3 is offered.
			int number = 1;
			dialog.SetValue(SplineShape.SelectString(Localizer.Creator.Translate(StringDecoder.DecryptString(1890623908)), StringDecoder.DecryptString(1890623723), number.ToString(), 0xd3, 0xa8));
			while (this.statusBar.GetGroups().ContainsName(dialog.GetValue()))
			{
				number++;
				dialog.SetValue(SplineShape.SelectString(Localizer.Creator.Translate(StringDecoder.DecodeString6(224054014)), StringDecoder.DecodeString6(224054225), number.ToString(), 0x3e4, 0x39f));
			}
			dialog.FocusAndSelectText();
			if (dialog.ShowDialog() == true)
			{
				this.statusBar.AddGroup(dialog.GetValue());
				// Selects the last index, which assumes AddGroup appends the new group at the end.
				this.RoutedEventBinder.SetSelectedIndex(this.statusBar.GetGroups().Count - 1);
				((ListBoxItem)this.RoutedEventBinder.GetItems()[this.RoutedEventBinder.GetSelectedIndex()]).Focus();
			}
		}
		/// <summary>
		/// A new NavigationPanel replaces documentModel2 each time this runs. Its events are routed
		/// to the window's handlers, and it becomes the content of dockPanel2.
		/// </summary>
		private void WireHandlers()
		{
			this.documentModel2 = new NavigationPanel();
			DragSlider.SetControlBrush(this.documentModel2, null, 0x1fb, 0x180);
			this.documentModel2.AddNavigated(new EventHandler(this.OnEditPropertiesClick));
			this.documentModel2.AddRefreshed(new EventHandler(this.RebuildPageTree));
			this.documentModel2.AddExpanded(new EventHandler(this.OnRefreshClick));
			this.documentModel2.AddCollapsed(new EventHandler(this.OnRemoveSelectedClick));
			this.documentModel2.AddSelected(new EventHandler(this.OnIndentNodeClick));
			this.documentModel2.AddOpened(new EventHandler(OnMoveNodeClick));
			this.documentModel2.AddChanged(new EventHandler(this.RebuildTree));
			this.documentModel2.AddClosed(new EventHandler(this.RefreshPageList));
			DrillToolpath.HookKeyEvents(this.documentModel2.NavigationTree, new KeyEventHandler(this.ItemPathResolver), 0x231, 0x27a);
			this.documentModel2.AddDismissed(new EventHandler(this.OnEditorRequested));
			MainWindow3.SetContent(this.dockPanel2, this.documentModel2, 0x279, 0x202);
			// The tree bolding follows the active page's Changed event only if a page exists when
			// this runs.
			if (this.activePage != null)
			{
				this.activePage.AddChanged(new EventHandler(this.OnTreeSelectionChanged));
			}
		}
		private void OnTreeSelectionChanged(object sender, EventArgs e)
		{
			foreach (TreeViewItem item in (IEnumerable)this.documentModel2.GetNavigationItems())
			{
				FontWeight fontWeight;
				// The current toolpath's row is bold and all others get the regular weight. The
				// header must hold a TextBlock, since element [0] is read without a check.
				if (ReferenceHelper.GetTag(item, 0x1a4, 0x1e4) == (object)this.currentTree.GetCurrentToolpath())
				{
					fontWeight = SurfaceModel.GetBoldWeight(0x25c, 0x233);
				}
				else
				{
					fontWeight = ScriptDocument2.GetFontWeight(0x304, 0x331);
				}
				TextBlock textBlock = (TextBlock)CanvasHelper.FindChildren((FrameworkElement)SampleEntries.GetHeader(item, 0x37d, 0x358), KeyboardToolWindow.ResolveType(typeof(TextBlock).TypeHandle, 0x1a5, 0x1da))[0];
				textBlock.FontWeight = fontWeight;
			}
		}
		private void UpdateSelectionState(object sender)
		{
			// Nothing is refreshed in layout mode 14, or when the sender is already the active
			// document.
			if (this.layoutMode == 14)
			{
				return;
			}
			if ((object)this.activeDocument == (ItemSource)sender)
			{
				return;
			}
			this.RefreshEditorState((ItemSource)sender, false);
		}
		private void AddTreeNode(object sender, ObjectEventArgs e)
		{
			// The payload must be a Toolpath; its events are subscribed before its tree row
			// exists.
			Toolpath toolpath = (Toolpath)e.Payload;
			toolpath.Changed += new EventHandler(this.RefreshTreeVisibility);
			toolpath.ItemAdded += new NodeEventHandler(this.AddOperationItem);
			toolpath.ItemRemoved += new NodeEventHandler(this.SelectAdjacentItem);
			toolpath.ItemChanged += new NodeEventHandler(this.ApplyIconTransform);
			TreeViewItem treeItem = new TreeViewItem();
			// The tag ties the row to its toolpath so OnTreeSelectionChanged can match it against
			// the current toolpath.
			ItemListEventArgs.SetTag(treeItem, toolpath, 0x2f, 0x37);
			PointXComparer.SetHeader(treeItem, this.BuildRowElement(toolpath), 0x1bf, 0x197);
			LayoutSlot.AddSizeChanged(treeItem, new SizeChangedEventHandler(this.OnNodeSizeChanged), 0x38d, 0x3cf);
			this.documentModel2.GetNavigationItems().Add(treeItem);
		}
		private void OnNodeSizeChanged(object sender, SizeChangedEventArgs e)
		{
			TreeViewItem treeViewItem = (TreeViewItem)sender;
			// Takes the first Border in the row, then the first Border inside that one, and sets
			// its width to its rendered height. A row 18 units tall gets an 18 by 18 square.
			Border border = (Border)CanvasHelper.FindChildren(treeViewItem, KeyboardToolWindow.ResolveType(typeof(Border).TypeHandle, 0x1c5, 0x1ba))[0];
			border = (Border)CanvasHelper.FindChildren(border, KeyboardToolWindow.ResolveType(typeof(Border).TypeHandle, 0x1b2, 0x1cd))[0];
			border.Width = border.ActualHeight;
		}
	}
}
