// Stands in for AvalonDock's ManagedContent, DockableContent, DocumentContent and DockableContentState
// (not served by any registry): a content is a tab of a pane, its Title the tab's header. Show puts it
// into a pane of a docking manager, Hide and Close take it out again, Activate selects it and makes it
// the manager's active content.
using System;
using System.Windows;
using System.Windows.Controls;

namespace AvalonDock
{
	public enum DockableContentState
	{
		Hidden,
		Docked
	}

	public abstract class ManagedContent : TabItem
	{
		// The manager it was shown in, the pane that holds it now (kept by the pane), and the pane it
		// left when it was hidden.
		internal DockingManager Manager;
		internal Pane ContainerPane;
		Pane lastPane;

		public string Title
		{
			get { return this.Header as string; }
			set { this.Header = value; }
		}

		/// <summary>The name that keys the content in a saved layout; held here, because FrameworkElement.Name takes identifiers only.</summary>
		public new string Name { get; set; }

		public bool IsCloseable { get; set; } = true;

		public event EventHandler Closed;

		/// <summary>Raised when the content becomes, or stops being, the manager's active document.</summary>
		public event EventHandler IsActiveDocumentChanged;

		/// <summary>Puts the content back into the pane it was hidden from, else into the manager's first pane of its kind.</summary>
		public void Show(DockingManager manager)
		{
			this.Manager = manager;
			manager.Register(this);
			this.Visibility = Visibility.Visible;
			if (this.ContainerPane == null) {
				Pane pane = this.lastPane != null && manager.Holds(this.lastPane) ? this.lastPane : manager.DefaultPane(this);
				pane.Items.Add(this);
			}
		}

		/// <summary>Takes the content out of its pane; false when it was not in one.</summary>
		public bool Hide()
		{
			if (this.ContainerPane == null)
				return false;
			this.lastPane = this.ContainerPane;
			this.ContainerPane.Items.Remove(this);
			this.Visibility = Visibility.Collapsed;
			return true;
		}

		/// <summary>Takes the content out of its pane and out of its manager and raises Closed; false when it may not be closed.</summary>
		public bool Close()
		{
			if (!this.IsCloseable)
				return false;
			if (this.ContainerPane != null)
				this.ContainerPane.Items.Remove(this);
			if (this.Manager != null)
				this.Manager.Unregister(this);
			this.lastPane = null;
			if (this.Closed != null)
				this.Closed(this, EventArgs.Empty);
			return true;
		}

		/// <summary>Selects the content in its pane (showing it first when hidden) and makes it the active content.</summary>
		public void Activate()
		{
			DockingManager manager = this.Manager ?? (this.ContainerPane != null ? this.ContainerPane.FindManager() : null);
			if (manager == null)
				return;
			if (this.ContainerPane == null)
				this.Show(manager);
			this.ContainerPane.SelectedItem = this;
			manager.SetActive(this);
		}

		internal void RaiseIsActiveDocumentChanged()
		{
			if (this.IsActiveDocumentChanged != null)
				this.IsActiveDocumentChanged(this, EventArgs.Empty);
		}
	}

	public class DockableContent : ManagedContent
	{
		public DockableContentState State
		{
			get { return this.ContainerPane != null ? DockableContentState.Docked : DockableContentState.Hidden; }
		}

		/// <summary>Raised when the content enters or leaves a pane.</summary>
		public event RoutedEventHandler StateChanged;

		internal void RaiseStateChanged()
		{
			if (this.StateChanged != null)
				this.StateChanged(this, new RoutedEventArgs());
		}
	}

	public class DocumentContent : ManagedContent
	{
	}
}
