// Stands in for AvalonDock's Pane, DockablePane, DocumentPane and ResizingPanel (not served by any
// registry): a pane is a TabControl whose tabs are the contents it holds; a ResizingPanel lays its
// panes side by side or one above the other, each taking an equal share (the user cannot drag the
// borders). A pane with no contents takes no room.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AvalonDock
{
	public abstract class Pane : TabControl
	{
		readonly List<ManagedContent> held = new List<ManagedContent>();

		protected Pane()
		{
			this.Visibility = Visibility.Collapsed;
		}

		protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
		{
			base.OnItemsChanged(e);
			// Compared with what the pane held before, so that Clear too tells each content it left.
			List<ManagedContent> now = this.Items.OfType<ManagedContent>().ToList();
			foreach (ManagedContent content in this.held.Except(now).ToList()) {
				this.held.Remove(content);
				content.ContainerPane = null;
				DockingManager manager = content.Manager ?? this.FindManager();
				if (manager != null)
					manager.Deactivate(content);
				if (content is DockableContent)
					((DockableContent)content).RaiseStateChanged();
			}
			foreach (ManagedContent content in now.Except(this.held).ToList()) {
				this.held.Add(content);
				content.ContainerPane = this;
				if (content is DockableContent)
					((DockableContent)content).RaiseStateChanged();
			}
			this.Visibility = this.HasItems ? Visibility.Visible : Visibility.Collapsed;
		}

		// A content becomes active when the user clicks its tab or into it.
		protected override void OnSelectionChanged(SelectionChangedEventArgs e)
		{
			base.OnSelectionChanged(e);
			if (this.IsKeyboardFocusWithin)
				this.ActivateSelected();
		}

		protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
		{
			base.OnGotKeyboardFocus(e);
			this.ActivateSelected();
		}

		void ActivateSelected()
		{
			var content = this.SelectedItem as ManagedContent;
			if (content != null)
				content.Activate();
		}

		/// <summary>The docking manager whose layout holds this pane, or null.</summary>
		internal DockingManager FindManager()
		{
			DependencyObject node = this;
			while (node != null && !(node is DockingManager))
				node = LogicalTreeHelper.GetParent(node);
			return (DockingManager)node;
		}
	}

	public class DockablePane : Pane
	{
		public DockablePane()
		{
			this.TabStripPlacement = Dock.Bottom;
		}
	}

	public class DocumentPane : Pane
	{
	}

	public class ResizingPanel : Panel
	{
		Orientation orientation;

		public Orientation Orientation
		{
			get { return this.orientation; }
			set
			{
				this.orientation = value;
				this.InvalidateMeasure();
			}
		}

		List<UIElement> Shown()
		{
			return this.InternalChildren.Cast<UIElement>().Where(child => child.Visibility != Visibility.Collapsed).ToList();
		}

		Size Share(Size size, int count)
		{
			return this.orientation == Orientation.Horizontal
				? new Size(size.Width / count, size.Height)
				: new Size(size.Width, size.Height / count);
		}

		protected override Size MeasureOverride(Size availableSize)
		{
			List<UIElement> shown = this.Shown();
			double along = 0, across = 0;
			foreach (UIElement child in shown) {
				child.Measure(this.Share(availableSize, shown.Count));
				Size desired = child.DesiredSize;
				along += this.orientation == Orientation.Horizontal ? desired.Width : desired.Height;
				across = System.Math.Max(across, this.orientation == Orientation.Horizontal ? desired.Height : desired.Width);
			}
			return this.orientation == Orientation.Horizontal ? new Size(along, across) : new Size(across, along);
		}

		protected override Size ArrangeOverride(Size finalSize)
		{
			List<UIElement> shown = this.Shown();
			if (shown.Count == 0)
				return finalSize;
			Size share = this.Share(finalSize, shown.Count);
			double position = 0;
			foreach (UIElement child in shown) {
				if (this.orientation == Orientation.Horizontal) {
					child.Arrange(new Rect(position, 0, share.Width, share.Height));
					position += share.Width;
				} else {
					child.Arrange(new Rect(0, position, share.Width, share.Height));
					position += share.Height;
				}
			}
			return finalSize;
		}
	}
}
