using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Geometry {
    
    public partial class ScriptPanel : UserControl {
        
        private EventHandler runRequested;
        
        private EventHandler stopRequested;
        
        private EventHandler selectionChanged;
        
        private EventHandler refreshRequested;
        
        private EventHandler saveRequested;
        
        private EventHandler exportRequested;
        
        private EventHandler helpRequested;
        
        private bool treeHadFocus;

        public void AddRunRequested(EventHandler value) {
            EventHandler current = this.runRequested;
            EventHandler original;
            do {
                original = current;
                EventHandler updated = (EventHandler)Delegate.Combine(original, value);
                current = Interlocked.CompareExchange(ref this.runRequested, updated, original);
            } while (current != original);
        }
        
        public void RemoveRunRequested(EventHandler value) {
            EventHandler current = this.runRequested;
            EventHandler original;
            do {
                original = current;
                EventHandler updated = (EventHandler)Delegate.Remove(original, value);
                current = Interlocked.CompareExchange(ref this.runRequested, updated, original);
            } while (current != original);
        }
        
        public void AddStopRequested(EventHandler value) {
            EventHandler current = this.stopRequested;
            EventHandler original;
            do {
                original = current;
                EventHandler updated = (EventHandler)Delegate.Combine(original, value);
                current = Interlocked.CompareExchange(ref this.stopRequested, updated, original);
            } while (current != original);
        }
        
        public void RemoveStopRequested(EventHandler value) {
            EventHandler current = this.stopRequested;
            EventHandler original;
            do {
                original = current;
                EventHandler updated = (EventHandler)Delegate.Remove(original, value);
                current = Interlocked.CompareExchange(ref this.stopRequested, updated, original);
            } while (current != original);
        }
        
        public void AddSelectionChanged(EventHandler value) {
            EventHandler current = this.selectionChanged;
            EventHandler original;
            do {
                original = current;
                EventHandler updated = (EventHandler)Delegate.Combine(original, value);
                current = Interlocked.CompareExchange(ref this.selectionChanged, updated, original);
            } while (current != original);
        }
        
        public void RemoveSelectionChanged(EventHandler value) {
            EventHandler current = this.selectionChanged;
            EventHandler original;
            do {
                original = current;
                EventHandler updated = (EventHandler)Delegate.Remove(original, value);
                current = Interlocked.CompareExchange(ref this.selectionChanged, updated, original);
            } while (current != original);
        }
        
        public void AddRefreshRequested(EventHandler value) {
            EventHandler current = this.refreshRequested;
            EventHandler original;
            do {
                original = current;
                EventHandler updated = (EventHandler)Delegate.Combine(original, value);
                current = Interlocked.CompareExchange(ref this.refreshRequested, updated, original);
            } while (current != original);
        }
        
        public void RemoveRefreshRequested(EventHandler value) {
            EventHandler current = this.refreshRequested;
            EventHandler original;
            do {
                original = current;
                EventHandler updated = (EventHandler)Delegate.Remove(original, value);
                current = Interlocked.CompareExchange(ref this.refreshRequested, updated, original);
            } while (current != original);
        }
        
        public void AddSaveRequested(EventHandler value) {
            EventHandler current = this.saveRequested;
            EventHandler original;
            do {
                original = current;
                EventHandler updated = (EventHandler)Delegate.Combine(original, value);
                current = Interlocked.CompareExchange(ref this.saveRequested, updated, original);
            } while (current != original);
        }
        
        public void RemoveSaveRequested(EventHandler value) {
            EventHandler current = this.saveRequested;
            EventHandler original;
            do {
                original = current;
                EventHandler updated = (EventHandler)Delegate.Remove(original, value);
                current = Interlocked.CompareExchange(ref this.saveRequested, updated, original);
            } while (current != original);
        }
        
        public void AddExportRequested(EventHandler value) {
            EventHandler current = this.exportRequested;
            EventHandler original;
            do {
                original = current;
                EventHandler updated = (EventHandler)Delegate.Combine(original, value);
                current = Interlocked.CompareExchange(ref this.exportRequested, updated, original);
            } while (current != original);
        }
        
        public void RemoveExportRequested(EventHandler value) {
            EventHandler current = this.exportRequested;
            EventHandler original;
            do {
                original = current;
                EventHandler updated = (EventHandler)Delegate.Remove(original, value);
                current = Interlocked.CompareExchange(ref this.exportRequested, updated, original);
            } while (current != original);
        }
        
        public void AddHelpRequested(EventHandler value) {
            EventHandler current = this.helpRequested;
            EventHandler original;
            do {
                original = current;
                EventHandler updated = (EventHandler)Delegate.Combine(original, value);
                current = Interlocked.CompareExchange(ref this.helpRequested, updated, original);
            } while (current != original);
        }
        
        private void OnTreeSelectionChanged(object sender, EventArgs e) {
            this.RaiseSelectionChanged(sender);
        }
        
        private void RaiseSelectionChanged(object sender) {
            if ((this.selectionChanged != null)) {
                this.selectionChanged(sender, EventArgs.Empty);
            }
        }
        
        public ItemCollection GetTreeItems() {
            return this.ScriptTree.Items;
        }
        
        public ScriptPanel() {
            this.InitializeComponent();
            DocumentManager.Instance.AddSaved(new EventHandler(this.UpdateToolTips));
            this.ScriptTree.SubscribeSelectionChanged(new EventHandler(this.OnTreeSelectionChanged));
        }
        
        private void UpdateToolTips(object sender, EventArgs e) {
            this.RunButton.ToolTip = DocumentManager.Instance.GetText(StringDecoder.DecodeString3(1596659451));
            this.RefreshButton.ToolTip = DocumentManager.Instance.GetText(StringDecoder.DecodeString4(978986878));
            this.SaveButton.ToolTip = DocumentManager.Instance.GetText(StringDecoder.DecryptString4(1188681602));
            this.ExportButton.ToolTip = DocumentManager.Instance.GetText(StringDecoder.DecodeString2(417595466));
            this.StopButton.ToolTip = DocumentManager.Instance.GetText(StringDecoder.ResolveCachedString(1265196925));
            this.HelpButton.ToolTip = DocumentManager.Instance.GetText(StringDecoder.DecodeString3(1596659452));
        }
        
        public void PopulateTree(string theme) {
            string themeName = theme.ToLower();
            if (themeName.Contains(StringDecoder.DecodeString2(417595469))) {
                this.Foreground = new SolidColorBrush(StrokeRenderer.SelectNamedColor(779, 824));
            }
            if (themeName.Contains(StringDecoder.DecryptString2(920047060))) {
                this.Foreground = new SolidColorBrush(StrokeRenderer.SelectNamedColor(792, 811));
            }
            if (themeName.Contains(StringDecoder.DecodeString4(978986877))) {
                this.Foreground = new SolidColorBrush(Marker.ResolveColor(559, 595));
            }
            if (themeName.Contains(StringDecoder.DecodeString(1390533293))) {
                this.Foreground = new SolidColorBrush(Colors.White);
            }
            foreach (TreeViewItem item in this.ScriptTree.Items) {
                this.ApplyForegroundToItem(item);
            }
        }
        
        private void ApplyForegroundToItem(TreeViewItem item) {
            Border header = (Border)item.Header;
            header.BorderThickness = new Thickness(0);
            header.BorderBrush = null;
            WrapPanel panel = (WrapPanel)header.Child;
            foreach (UIElement child in panel.Children) {
                if ((child is TextBlock)) {
                    ((TextBlock)child).Foreground = this.Foreground;
                }
            }
            foreach (TreeViewItem subItem in item.Items) {
                this.ApplyForegroundToItem(subItem);
            }
        }
        
        private void OnRefreshClick(object sender, RoutedEventArgs e) {
            if ((this.refreshRequested != null)) {
                this.refreshRequested(this, EventArgs.Empty);
            }
        }
        
        private void OnRunClick(object sender, RoutedEventArgs e) {
            if ((this.runRequested != null)) {
                this.runRequested(this, EventArgs.Empty);
            }
        }
        
        private void OnStopClick(object sender, RoutedEventArgs e) {
            if ((this.stopRequested != null)) {
                this.stopRequested(this, EventArgs.Empty);
            }
        }
        
        private void OnSaveClick(object sender, RoutedEventArgs e) {
            if ((this.saveRequested != null)) {
                this.saveRequested(this, e);
            }
        }
        
        private void OnExportClick(object sender, RoutedEventArgs e) {
            if ((this.exportRequested != null)) {
                this.exportRequested(this, e);
            }
        }
        
        private void OnHelpClick(object sender, RoutedEventArgs e) {
            if ((this.helpRequested != null)) {
                this.helpRequested(this, e);
            }
        }
        
        private void OnPanelGotFocus(object sender, RoutedEventArgs e) {
            IInputElement focused = Keyboard.FocusedElement;
            if ((focused is MultiSelectTreeView)) {
                this.treeHadFocus = true;
                return;
            }
            if ((focused is TreeViewItem)) {
                if (this.treeHadFocus) {
                    this.treeHadFocus = false;
                    this.RaiseSelectionChanged(focused);
                }
            }
        }
        
        public void ApplyZoom(double scale) {
            if ((scale != 1)) {
                ScaleTransform transform = new ScaleTransform(scale, scale);
                this.ButtonPanel.RenderTransform = transform;
            }
            else {
                this.ButtonPanel.RenderTransform = null;
            }
        }

        internal static void DeleteFile(string path, int key1, int key2)
        {
            System.IO.File.Delete(path);
        }

        internal static GridLength GetRowHeight(RowDefinition row, int key1, int key2)
        {
            return row.Height;
        }

        internal static void UnionBounds(ref System.Windows.Media.Media3D.Rect3D bounds, System.Windows.Media.Media3D.Rect3D other, int key1, int key2)
        {
            bounds.Union(other);
        }
    }
}
