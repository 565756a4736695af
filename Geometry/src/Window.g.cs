using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;


namespace Geometry {
    public partial class ScriptPanel2 : System.Windows.Controls.UserControl {
        
        private System.EventHandler treeSelectedHandler;
        
        private System.EventHandler loadedHandler;
        
        private System.EventHandler saveRequestedHandler;
        
        private System.EventHandler refreshRequestedHandler;
        
        private System.EventHandler helpRequestedHandler;
        
        private System.EventHandler settingsRequestedHandler;
        
        private System.EventHandler closeRequestedHandler;
        
        private System.EventHandler deleteRequestedHandler;
        
        private System.EventHandler itemSelectedHandler;
        
        private bool treeHadFocus;
        
        public void AddTreeSelectedHandler(System.EventHandler handler)
        {
            System.EventHandler current;
            System.EventHandler expected;
            System.EventHandler combined;
            current =  this.treeSelectedHandler;
            do
            {
                expected =  current;
                combined = ( System.EventHandler)System.Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref this.treeSelectedHandler, combined, expected);
            }
            while (((object)current != (object)expected));
        }
        
        public void AddLoadedHandler(System.EventHandler handler)
        {
            System.EventHandler current;
            System.EventHandler expected;
            System.EventHandler combined;
            current =  this.loadedHandler;
            do
            {
                expected =  current;
                combined = ( System.EventHandler)System.Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref this.loadedHandler, combined, expected);
            }
            while (((object)current != (object)expected));
        }
        
        public void AddSaveRequestedHandler(System.EventHandler handler)
        {
            System.EventHandler current;
            System.EventHandler expected;
            System.EventHandler combined;
            current =  this.saveRequestedHandler;
            do
            {
                expected =  current;
                combined = ( System.EventHandler)System.Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref this.saveRequestedHandler, combined, expected);
            }
            while (((object)current != (object)expected));
        }
        
        public void AddRefreshRequestedHandler(System.EventHandler handler)
        {
            System.EventHandler current;
            System.EventHandler expected;
            System.EventHandler combined;
            current =  this.refreshRequestedHandler;
            do
            {
                expected =  current;
                combined = ( System.EventHandler)System.Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref this.refreshRequestedHandler, combined, expected);
            }
            while (((object)current != (object)expected));
        }
        
        public void AddHelpRequestedHandler(System.EventHandler handler)
        {
            System.EventHandler current;
            System.EventHandler expected;
            System.EventHandler combined;
            current =  this.helpRequestedHandler;
            do
            {
                expected =  current;
                combined = ( System.EventHandler)System.Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref this.helpRequestedHandler, combined, expected);
            }
            while (((object)current != (object)expected));
        }
        
        public void AddSettingsRequestedHandler(System.EventHandler handler)
        {
            System.EventHandler current;
            System.EventHandler expected;
            System.EventHandler combined;
            current =  this.settingsRequestedHandler;
            do
            {
                expected =  current;
                combined = ( System.EventHandler)System.Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref this.settingsRequestedHandler, combined, expected);
            }
            while (((object)current != (object)expected));
        }
        
        public void AddCloseRequestedHandler(System.EventHandler handler)
        {
            System.EventHandler current;
            System.EventHandler expected;
            System.EventHandler combined;
            current =  this.closeRequestedHandler;
            do
            {
                expected =  current;
                combined = ( System.EventHandler)System.Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref this.closeRequestedHandler, combined, expected);
            }
            while (((object)current != (object)expected));
        }
        
        public void AddDeleteRequestedHandler(System.EventHandler handler)
        {
            System.EventHandler current;
            System.EventHandler expected;
            System.EventHandler combined;
            current =  this.deleteRequestedHandler;
            do
            {
                expected =  current;
                combined = ( System.EventHandler)System.Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref this.deleteRequestedHandler, combined, expected);
            }
            while (((object)current != (object)expected));
        }
        
        public System.Windows.Controls.ItemCollection GetTreeItems()
        {
            System.Windows.Controls.ItemCollection items;
            items = this.itemTree.Items;
            return items;
        }
        
        public void AddItemSelectedHandler(System.EventHandler handler)
        {
            System.EventHandler current;
            System.EventHandler expected;
            System.EventHandler combined;
            current =  this.itemSelectedHandler;
            do
            {
                expected =  current;
                combined = ( System.EventHandler)System.Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref this.itemSelectedHandler, combined, expected);
            }
            while (((object)current != (object)expected));
        }
        
        private void OnTreeSelectionChanged(object sender, System.EventArgs e)
        {
            this.RaiseItemSelected(sender);
        }
        
        private void RaiseItemSelected(object item)
        {
            if ((this.itemSelectedHandler != null))
            {
                this.itemSelectedHandler(item, System.EventArgs.Empty);
            }
        }
        
        public ScriptPanel2()
        {
            this.InitializeComponent();
            DocumentManager.Instance.AddSaved(new System.EventHandler(this.UpdateToolTips));
            this.itemTree.SubscribeSelectionChanged(new System.EventHandler(this.OnTreeSelectionChanged));
        }
        
        private void UpdateToolTips(object sender, System.EventArgs e)
        {
            this.loadButton.ToolTip = DocumentManager.Instance.Translate("Create");
            this.saveButton.ToolTip = DocumentManager.Instance.Translate("Clear");
            this.clearButton.ToolTip = DocumentManager.Instance.Translate("Execute");
            this.refreshButton.ToolTip = DocumentManager.Instance.Translate("Compile");
            this.closeButton.ToolTip = DocumentManager.Instance.Translate("Load");
            this.helpButton.ToolTip = DocumentManager.Instance.Translate("Save");
            this.settingsButton.ToolTip = DocumentManager.Instance.Translate("Exit");
            this.deleteButton.ToolTip = DocumentManager.Instance.Translate("Reset Find Command");
        }
        
        public void ApplyColorScheme(string scheme)
        {
            string lowered;
            lowered = scheme.ToLower();
            if (lowered.Contains("%"))
            {
                this.Foreground = new System.Windows.Media.SolidColorBrush(Colors.RoyalBlue);
            }
            if (lowered.Contains("?"))
            {
                this.Foreground = new System.Windows.Media.SolidColorBrush(Colors.RoyalBlue);
            }
            if (lowered.Contains("#"))
            {
                this.Foreground = new System.Windows.Media.SolidColorBrush(Colors.Fuchsia);
            }
            if (lowered.Contains("!"))
            {
                this.Foreground = new System.Windows.Media.SolidColorBrush(Colors.White);
            }
            foreach (System.Windows.Controls.TreeViewItem item in this.itemTree.Items)
            {
                this.ApplyItemForeground(item);
            }
        }
        
        private void LoadButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if ((this.treeSelectedHandler != null))
            {
                this.treeSelectedHandler(this, e);
            }
        }
        
        private void SaveButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if ((this.loadedHandler != null))
            {
                this.loadedHandler(this, e);
            }
        }
        
        private void RefreshButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if ((this.refreshRequestedHandler != null))
            {
                this.refreshRequestedHandler(this, e);
            }
        }
        
        private void ClearButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if ((this.saveRequestedHandler != null))
            {
                this.saveRequestedHandler(this, e);
            }
        }
        
        private void CloseButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if ((this.helpRequestedHandler != null))
            {
                this.helpRequestedHandler(this, e);
            }
        }
        
        private void HelpButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if ((this.settingsRequestedHandler != null))
            {
                this.settingsRequestedHandler(this, e);
            }
        }
        
        private void ApplyItemForeground(System.Windows.Controls.TreeViewItem item)
        {
            System.Windows.Controls.Border border;
            border = ((System.Windows.Controls.Border)(item.Header));
            border.BorderThickness = new System.Windows.Thickness(0);
            border.BorderBrush = null;
            System.Windows.Controls.WrapPanel panel = ((System.Windows.Controls.WrapPanel)(border.Child));
            foreach (System.Windows.UIElement child in panel.Children)
            {
                if ((child is System.Windows.Controls.TextBlock))
                {
                    ((System.Windows.Controls.TextBlock)(child)).Foreground = this.Foreground;
                }
            }
            foreach (System.Windows.Controls.TreeViewItem subItem in item.Items)
            {
                this.ApplyItemForeground(subItem);
            }
        }
        
        private void SettingsButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if ((this.closeRequestedHandler != null))
            {
                this.closeRequestedHandler(this, e);
            }
        }
        
        private void DeleteButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if ((this.deleteRequestedHandler != null))
            {
                this.deleteRequestedHandler(this, e);
            }
        }
        
        private void UserControl_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.IInputElement focused;
            focused = System.Windows.Input.Keyboard.FocusedElement;
            if ((focused is MultiSelectTreeView))
            {
                this.treeHadFocus = true;
                return;
            }
            if ((focused is System.Windows.Controls.TreeViewItem))
            {
                if (this.treeHadFocus)
                {
                    this.treeHadFocus = false;
                    this.RaiseItemSelected(focused);
                }
            }
        }
    }
}
