/*
 * A WPF user control holding a list box with confirm and dismiss buttons, which passes their
 * events on to handlers added through paired Add and Remove methods. List selection changes are
 * relayed with the list's own sender and arguments, while both button clicks are raised with this
 * control as sender and empty arguments. The button tooltips come from the localizer and are
 * refreshed on each culture change. HighlightMatches recolors the control and every item from
 * keywords in a string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;

namespace Geometry
{
	public partial class ItemPickerView : UserControl
	{
		/// <summary>
		/// click is raised by the confirm button, click2 by the dismiss button; each stays null
		/// until a handler is added.
		/// </summary>
		private EventHandler click;
		private EventHandler click2;
		private SelectionChangedEventHandler selectedIndexChanged;

		public ItemCollection GetItems()
		{
			return this.ItemList.Items;
		}

		public IList GetSelectedItems()
		{
			return this.ItemList.SelectedItems;
		}

		public int GetSelectedIndex()
		{
			return this.ItemList.SelectedIndex;
		}

		public void SetSelectedIndex(int value)
		{
			this.ItemList.SelectedIndex = value;
		}

		public void AddSelectionChanged(SelectionChangedEventHandler value)
		{
			this.selectedIndexChanged += value;
		}

		public void RemoveSelectionChanged(SelectionChangedEventHandler value)
		{
			this.selectedIndexChanged -= value;
		}

		public void AddConfirmed(EventHandler value)
		{
			this.click += value;
		}

		public void RemoveConfirmed(EventHandler value)
		{
			this.click -= value;
		}

		public void AddDismissed(EventHandler value)
		{
			this.click2 += value;
		}

		public void RemoveDismissed(EventHandler value)
		{
			this.click2 -= value;
		}

		public ItemPickerView()
		{
			InitializeComponent();
			this.ItemList.SelectionChanged += new SelectionChangedEventHandler(this.listView_SelectedIndexChanged);
			// The constructor does not set the tooltips; they are filled only when this
			// notification arrives.
			Localizer.Creator.AddCultureChanged(new EventHandler(this.GuiControlGrid_GuiTranslationChanged));
		}

		private void listView_SelectedIndexChanged(object sender, SelectionChangedEventArgs e)
		{
			// With no subscriber the change is dropped.
			if (this.selectedIndexChanged != null)
				this.selectedIndexChanged(sender, e);
		}

		private void button_Click(object sender, RoutedEventArgs e)
		{
			if (this.click != null)
				this.click((object)this, EventArgs.Empty);
		}

		private void button2_Click(object sender, RoutedEventArgs e)
		{
			if (this.click2 != null)
				this.click2((object)this, EventArgs.Empty);
		}

		private void GuiControlGrid_GuiTranslationChanged(object sender, EventArgs e)
		{
			this.ConfirmButton.ToolTip = (object)Localizer.Creator.Translate("TWO_DIGITS");
			this.DismissButton.ToolTip = (object)Localizer.Creator.Translate("TWO_DIGITS_ESCAPE");
		}

		public void HighlightMatches(string item)
		{
			// Matching is case-sensitive and later checks override earlier ones: "CLOSE LOAD"
			// turns red, then DarkGreen. With no match the current color is still pushed to the
			// list and its items.
			string str = item.Trim();
			if (str.Contains("CLOSE"))
				this.Foreground = new SolidColorBrush(Colors.Red);
			if (str.Contains("DELETE"))
				this.Foreground = new SolidColorBrush(Colors.Red);
			if (str.Contains("SAVE"))
				this.Foreground = new SolidColorBrush(Colors.DarkGreen);
			if (str.Contains("LOAD"))
				this.Foreground = new SolidColorBrush(Colors.DarkGreen);
			this.ItemList.Foreground = this.Foreground;
			// Every item must be a ListBoxItem; the foreach cast throws InvalidCastException
			// otherwise.
			foreach (ListBoxItem listBoxItem in (IEnumerable)this.ItemList.Items)
			{
				listBoxItem.Foreground = this.Foreground;
				// A TextBlock with its own Foreground keeps it instead of inheriting the item's
				// color, so each one found is set directly.
				List<FrameworkElement> children = CanvasHelper.FindChildren(listBoxItem, typeof(TextBlock));
				foreach (FrameworkElement element in children)
					((TextBlock)element).Foreground = this.Foreground;
			}
		}
	}
}
