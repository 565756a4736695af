/*
 * A WPF user control that wraps a list box and two buttons, re-raising the list box's selection
 * change and each button's click as its own events. The items, selection and selected index are
 * exposed both as properties and as get/set methods, and each event also has add and remove
 * methods. The constructor registers a language-change handler, so the first button's metadata and
 * the second button's tooltip are reloaded from resource lookups whenever the language changes.
 * ApplyHighlight picks a brush by name and pushes it down to the list box, every item and each
 * TextBlock inside them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Geometry
{
    /// <summary>
    /// Interaction logic for ItemListControl.xaml
    /// </summary>
    public partial class ItemListControl : UserControl
    {
        public event System.Windows.Controls.SelectionChangedEventHandler SelectionChanged;
        public event EventHandler FirstActionRequested;
        public event EventHandler SecondActionRequested;

        public ItemCollection ListItems
        {
            get { return itemListBox.Items; }
        }

        public IList SelectedItemList
        {
            get { return itemListBox.SelectedItems; }
        }

        public int SelectedItemIndex
        {
            get { return itemListBox.SelectedIndex; }
            set { itemListBox.SelectedIndex = value; }
        }

        public ItemListControl()
        {
            InitializeComponent();

            // The forwarded event keeps the inner list box as its sender, not this control.
            itemListBox.SelectionChanged += new SelectionChangedEventHandler(itemListBox_SelectionChanged);
            Localizer.ResourceLookup.AddLanguageChanged(new EventHandler(LanguageChanged));
        }

        private void itemListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Without this null check, a selection change with no subscriber would throw a
            // NullReferenceException.
            if (SelectionChanged != null)
                SelectionChanged(sender, e);

        }

        private void LanguageChanged(object sender, EventArgs e)
        {
            // Each call overwrites the earlier values, so the handler can run any number of times.
            AssimpModel.ApplyElementMetadata(firstButton, Localizer.ResourceLookup.GetString(StringDecoder.ResolveString(1296867163)), 509, 423);
            secondButton.ToolTip = Localizer.ResourceLookup.GetString(StringDecoder.DecryptString(65597075));
        }

        public void ApplyHighlight(string colorName)
        {
            string curName = Encoder.NormalizeText(colorName, 504, 420);

            // These are separate ifs, not else-ifs, so the last matching name wins; if no name
            // matches, Foreground keeps its current brush, and that brush is still applied below.
            if (curName == StringDecoder.ResolveString2(2082974084))
                this.Foreground = new SolidColorBrush(TerrainRenderer.PickNamedColor(154, 200));
            if (curName == StringDecoder.DecodeString2(673209612))
                this.Foreground = new SolidColorBrush(TerrainRenderer.PickNamedColor(814, 892));
            if (curName == StringDecoder.DecryptString(65597072))
                this.Foreground = new SolidColorBrush(ValueChangedEventArgs.MapColor(367, 268));
            if (curName == StringDecoder.DecodeString3(1419167720))
                this.Foreground = new SolidColorBrush(ValueChangedEventArgs.MapColor(685, 718));

            this.itemListBox.Foreground = this.Foreground;

            // Every item must be a ListBoxItem, because the foreach cast throws
            // InvalidCastException for any other item type.
            foreach (ListBoxItem curItem in this.itemListBox.Items)
            {
                curItem.Foreground = this.Foreground;

                // Only TextBlocks already in the item's visual tree are reached, and each one gets
                // the brush set directly.
                foreach (TextBlock curTxtBlock in ElementFinder.FindVisualChildren(curItem, typeof(TextBlock)))
                    curTxtBlock.Foreground = this.Foreground;
            }
        }
        #region Event handling
        private void secondButton_Click(object sender, RoutedEventArgs e)
        {
            if (SecondActionRequested != null)
                SecondActionRequested(this, EventArgs.Empty);
        }

        private void firstButton_Click(object sender, RoutedEventArgs e)
        {
            if (FirstActionRequested != null)
                FirstActionRequested(this, EventArgs.Empty);
        }
        #endregion

        /// <summary>
        /// The result is the given thread's CurrentCulture, whatever key1 and key2 hold.
        /// </summary>
        internal static System.Globalization.CultureInfo GetCurrentCulture(System.Threading.Thread thread, int key1, int key2)
        {
            return thread.CurrentCulture;
        }

        /// <summary>
        /// These one-line methods simply pass through to the properties and events above.
        /// </summary>
        public ItemCollection GetItems() { return ListItems; }

        public IList GetSelectedItems() { return SelectedItemList; }

        public int GetSelectedIndex() { return SelectedItemIndex; }

        public void SetSelectedIndex(int value) { SelectedItemIndex = value; }

        public void AddSelectionChanged(SelectionChangedEventHandler value) { SelectionChanged += value; }

        public void RemoveSelectionChanged(SelectionChangedEventHandler value) { SelectionChanged -= value; }

        public void AddFirstActionRequested(EventHandler value) { FirstActionRequested += value; }

        public void RemoveFirstActionRequested(EventHandler value) { FirstActionRequested -= value; }

        public void AddSecondActionRequested(EventHandler value) { SecondActionRequested += value; }

        public void RemoveSecondActionRequested(EventHandler value) { SecondActionRequested -= value; }
    }
}
