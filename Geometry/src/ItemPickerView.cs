/*
 * A list picker control that wraps a list box with confirm and cancel buttons and passes their
 * activity out through three handler lists that callers add to and remove from. Selection changes
 * in the list are forwarded to the selection handlers, and the button clicks raise the confirm or
 * cancel handlers with this control as sender. The constructor also registers a tooltip refresh
 * with the shared DocumentManager. ApplyTextColor picks a text brush from a style sheet name and
 * pushes it down to every list row and the text blocks inside each row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PririTra.Script;
using PririTra;
using Geometry;
using System.Collections;

namespace Geometry

{
    public partial class ItemPickerView : UserControl
    {
        /// <summary>
        /// Combined delegate of external selection listeners, null while none are attached; changed
        /// only through the add and remove methods.
        /// </summary>
        private SelectionChangedEventHandler selectionChanged;

        private EventHandler confirmClicked;

        private EventHandler cancelClicked;

        public ItemCollection GetItems()
        {
            return this.ItemList.Items;
        }

        public IList GetItemsSource()
        {
            // Returns the list box's currently selected items, not the source it is bound to.
            return this.ItemList.SelectedItems;
        }

        public int GetSelectedIndex()
        {
            return this.ItemList.SelectedIndex;
        }

        public void SetSelectedIndex(int index)
        {
            this.ItemList.SelectedIndex = index;
        }

        /// <summary>
        /// Lock-free add: reads the current delegate, builds a combined one, and publishes it only
        /// if the field still holds the value that was read. If another thread changed the field in
        /// between, CompareExchange returns that newer value, the loop condition fails, and the
        /// combine is retried on the fresh value, so no concurrent registration is lost.
        /// </summary>
        public void AddSelectionChangedHandler(SelectionChangedEventHandler handler)
        {
            SelectionChangedEventHandler current;
            SelectionChangedEventHandler original;
            SelectionChangedEventHandler updated;
            do
            {
                current = this.selectionChanged;
                original = current;
                updated = Delegate.Combine(original, handler) as SelectionChangedEventHandler;
                current = Interlocked.CompareExchange(ref this.selectionChanged, updated, original);
            }
            while (current != original);
        }

        /// <summary>
        /// Same compare-and-swap retry as the add, using Delegate.Remove; removing a handler that
        /// is not registered leaves the list unchanged, and removing the last one leaves the field
        /// null.
        /// </summary>
        public void RemoveSelectionChangedHandler(SelectionChangedEventHandler handler)
        {
            SelectionChangedEventHandler current;
            SelectionChangedEventHandler original;
            SelectionChangedEventHandler updated;
            do
            {
                current = this.selectionChanged;
                original = current;
                updated = Delegate.Remove(original, handler) as SelectionChangedEventHandler;
                current = Interlocked.CompareExchange(ref this.selectionChanged, updated, original);
            }
            while (current != original);
        }

        /// <summary>
        /// Same retry pattern as the selection handlers, applied to the confirm list.
        /// </summary>
        public void AddConfirmClickedHandler(EventHandler handler)
        {
            EventHandler current;
            EventHandler original;
            EventHandler updated;
            do
            {
                current = this.confirmClicked;
                original = current;
                updated = Delegate.Combine(original, handler) as EventHandler;
                current = Interlocked.CompareExchange(ref this.confirmClicked, updated, original);
            }
            while (current != original);
        }

        public void RemoveConfirmClickedHandler(EventHandler handler)
        {
            EventHandler current;
            EventHandler original;
            EventHandler updated;
            do
            {
                current = this.confirmClicked;
                original = current;
                updated = Delegate.Remove(original, handler) as EventHandler;
                current = Interlocked.CompareExchange(ref this.confirmClicked, updated, original);
            }
            while (current != original);
        }

        public void AddCancelClickedHandler(EventHandler handler)
        {
            EventHandler current;
            EventHandler original;
            EventHandler updated;
            do
            {
                current = this.cancelClicked;
                original = current;
                updated = Delegate.Combine(original, handler) as EventHandler;
                current = Interlocked.CompareExchange(ref this.cancelClicked, updated, original);
            }
            while (current != original);
        }

        public void RemoveCancelClickedHandler(EventHandler handler)
        {
            EventHandler current;
            EventHandler original;
            EventHandler updated;
            do
            {
                current = this.cancelClicked;
                original = current;
                updated = Delegate.Remove(original, handler) as EventHandler;
                current = Interlocked.CompareExchange(ref this.cancelClicked, updated, original);
            }
            while (current != original);
        }

        public ItemPickerView()
        {
            InitializeComponent();
            // The list box's own event is bridged here, so outside listeners attach through
            // AddSelectionChangedHandler rather than to ItemList directly.
            this.ItemList.SelectionChanged += new SelectionChangedEventHandler(OnItemListSelectionChanged);
            // Tooltips are set only when DocumentManager invokes this registration, not during
            // construction.
            DocumentManager.Instance.AddSaved(new EventHandler(UpdateTexts));
        }

        private void OnItemListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The null check skips the call when no listener is attached; the original sender and
            // arguments from the list box are passed through unchanged.
            if (this.selectionChanged != null)
            {
                this.selectionChanged(sender, e);
            }
        }

        private void UpdateTexts(object sender, EventArgs e)
        {
            this.ConfirmButton.ToolTip = DocumentManager.Instance.Translate("Open");
            this.CancelButton.ToolTip = DocumentManager.Instance.Translate("Browse");
        }

        /// <summary>
        /// The sheet name is lower-cased so matching ignores case. The checks are not exclusive, so
        /// when several names match, the last match wins. "css_dialogs.css" does not match
        /// "css_dialogs_light.css", because the suffix comes before ".css". When nothing matches,
        /// the existing Foreground is still propagated below.
        /// </summary>
        public void ApplyTextColor(string styleSheet)
        {
            string name = styleSheet.ToLower();
            if (name.Contains("css_dialogs.css"))
            {
                this.Foreground = new SolidColorBrush(StrokeRenderer.SelectNamedColor(1022, 973));
            }
            if (name.Contains("css_dialogs_light.css"))
            {
                this.Foreground = new SolidColorBrush(StrokeRenderer.SelectNamedColor(557, 542));
            }
            if (name.Contains("css_dialogs_blue.css"))
            {
                this.Foreground = new SolidColorBrush(Marker.ResolveColor(944, 972));
            }
            if (name.Contains("css_dialogs_coffee.css"))
            {
                this.Foreground = new SolidColorBrush(Marker.ResolveColor(511, 387));
            }
            this.ItemList.Foreground = this.Foreground;
            // Each item is cast to ListBoxItem, so this expects the list to hold ListBoxItem
            // objects. TextBlocks inside each row are set as well as the row itself.
            foreach (ListBoxItem listBoxItem in this.ItemList.Items)
            {
                listBoxItem.Foreground = this.Foreground;
                foreach (TextBlock textBlock in ElementSearch.FindDescendantsOfType(listBoxItem, typeof(TextBlock)))
                {
                    textBlock.Foreground = this.Foreground;
                }
            }
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            if (this.cancelClicked != null)
            {
                // Raised with this control as sender and empty arguments, whatever button raised
                // the click.
                this.cancelClicked(this, EventArgs.Empty);
            }
        }

        private void OnConfirmButtonClick(object sender, RoutedEventArgs e)
        {
            if (this.confirmClicked != null)
            {
                this.confirmClicked(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Returns the larger of first and second; for example, 3 and 7 gives 7.
        /// </summary>
        internal static int MaxOf(int first, int second, int key1, int key2)
        {
            return System.Math.Max(first, second);
        }
    }
}
