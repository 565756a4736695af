#pragma warning disable 1591

namespace Geometry {
    
    
    /// <summary>
    /// ItemTreePanel
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    public class ItemTreePanel : global::System.Windows.Controls.UserControl, global::System.Windows.Markup.IComponentConnector {
        
        private global::System.EventHandler requested;
        
        private global::System.EventHandler clearRequested;
        
        private global::System.EventHandler selectionChanged;
        
        private global::System.EventHandler exportRequested;
        
        private global::System.EventHandler refreshRequested;
        
        private global::System.EventHandler resetRequested;
        
        private global::System.EventHandler applyRequested;
        
        private bool treeHadFocus;
        
        internal global::System.Windows.Controls.Grid RootGrid;
        
        internal global::System.Windows.Controls.WrapPanel ButtonPanel;
        
        internal global::System.Windows.Controls.Button AddButton;
        
        internal global::System.Windows.Controls.Button ClearButton;
        
        internal global::System.Windows.Controls.Button ExportButton;
        
        internal global::System.Windows.Controls.Button RefreshButton;
        
        internal global::System.Windows.Controls.Button ResetButton;
        
        internal global::System.Windows.Controls.Button ApplyButton;
        
        internal global::Geometry.MultiSelectTreeView itemTree;
        
        private bool _contentLoaded;
        
        private static void CombineHandler(ref global::System.EventHandler field, global::System.EventHandler value) {
            global::System.EventHandler current = field;
            global::System.EventHandler previous;
            do {
                previous = current;
                global::System.EventHandler combined = ((global::System.EventHandler)(global::System.Delegate.Combine(previous, value)));
                current = global::System.Threading.Interlocked.CompareExchange<global::System.EventHandler>(ref field, combined, previous);
            }
            while ((current != previous));
        }
        
        private static void RemoveHandler(ref global::System.EventHandler field, global::System.EventHandler value) {
            global::System.EventHandler current = field;
            global::System.EventHandler previous;
            do {
                previous = current;
                global::System.EventHandler reduced = ((global::System.EventHandler)(global::System.Delegate.Remove(previous, value)));
                current = global::System.Threading.Interlocked.CompareExchange<global::System.EventHandler>(ref field, reduced, previous);
            }
            while ((current != previous));
        }
        
        public void AddRequestedHandler(global::System.EventHandler value) {
            CombineHandler(ref this.requested, value);
        }
        
        public void RemoveRequestedHandler(global::System.EventHandler value) {
            RemoveHandler(ref this.requested, value);
        }
        
        public void AddClearRequestedHandler(global::System.EventHandler value) {
            CombineHandler(ref this.clearRequested, value);
        }
        
        public void RemoveClearRequestedHandler(global::System.EventHandler value) {
            RemoveHandler(ref this.clearRequested, value);
        }
        
        public void AddSelectionChangedHandler(global::System.EventHandler value) {
            CombineHandler(ref this.selectionChanged, value);
        }
        
        public void RemoveSelectionChangedHandler(global::System.EventHandler value) {
            RemoveHandler(ref this.selectionChanged, value);
        }
        
        public void AddExportRequestedHandler(global::System.EventHandler value) {
            CombineHandler(ref this.exportRequested, value);
        }
        
        public void RemoveExportRequestedHandler(global::System.EventHandler value) {
            RemoveHandler(ref this.exportRequested, value);
        }
        
        public void AddRefreshRequestedHandler(global::System.EventHandler value) {
            CombineHandler(ref this.refreshRequested, value);
        }
        
        public void RemoveRefreshRequestedHandler(global::System.EventHandler value) {
            RemoveHandler(ref this.refreshRequested, value);
        }
        
        public void AddResetRequestedHandler(global::System.EventHandler value) {
            CombineHandler(ref this.resetRequested, value);
        }
        
        public void RemoveResetRequestedHandler(global::System.EventHandler value) {
            RemoveHandler(ref this.resetRequested, value);
        }
        
        public void AddApplyRequestedHandler(global::System.EventHandler value) {
            CombineHandler(ref this.applyRequested, value);
        }
        
        private void OnTreeSelectionChanged(object sender, global::System.EventArgs e) {
            this.RaiseSelectionChanged(sender);
        }
        
        private void RaiseSelectionChanged(object sender) {
            if ((this.selectionChanged != null)) {
                this.selectionChanged(sender, global::System.EventArgs.Empty);
            }
        }
        
        /// <summary>
        /// Gets the items of the tree view.
        /// </summary>
        public System.Windows.Controls.ItemCollection GetTreeItems() {
            return this.itemTree.Items;
        }
        
        public ItemTreePanel() {
            this.InitializeComponent();
            global::Geometry.Localizer.Creator.Ⴅ(new System.EventHandler(this.OnLanguageChanged));
            this.itemTree.SelectionChanged += new System.EventHandler(this.OnTreeSelectionChanged);
        }
        
        private void OnLanguageChanged(object sender, System.EventArgs e) {
            this.AddButton.ToolTip = global::Geometry.Localizer.Creator.Ⴄ(((object)(global::Geometry.StringDecoder.DecodeString2(1906432607))));
            this.ExportButton.ToolTip = global::Geometry.Localizer.Creator.Ⴄ(((object)(global::Geometry.StringDecoder.DecodeString4(1467998935))));
            this.RefreshButton.ToolTip = global::Geometry.Localizer.Creator.Ⴄ(((object)(global::Geometry.StringDecoder.DecodeString3(1540053271))));
            this.ResetButton.ToolTip = global::Geometry.Localizer.Creator.Ⴄ(((object)(global::Geometry.StringDecoder.ResolveString(1017064549))));
            this.ClearButton.ToolTip = global::Geometry.Localizer.Creator.Ⴄ(((object)(global::Geometry.StringDecoder.DecodeString6(224054075))));
            this.ApplyButton.ToolTip = global::Geometry.Localizer.Creator.Ⴄ(((object)(global::Geometry.StringDecoder.DecodeString2(1906432606))));
        }
        
        /// <summary>
        /// Sets the foreground of the panel according to the given theme and passes it on to the text of the tree items.
        /// </summary>
        public void ApplyTheme(string theme) {
            string str = VertexBufferManager2.ReadSource(theme, 709, 667);
            if (str.Contains(StringDecoder.ResolveString(1017064548))) {
                this.Foreground = new System.Windows.Media.SolidColorBrush(SubmitEventArgs.GetColor(979, 929));
            }
            if (str.Contains(StringDecoder.DecryptString2(687115743))) {
                this.Foreground = new System.Windows.Media.SolidColorBrush(SubmitEventArgs.GetColor(665, 747));
            }
            if (str.Contains(StringDecoder.DecodeString4(1467998934))) {
                this.Foreground = new System.Windows.Media.SolidColorBrush(DocumentExporter.GetNamedColor(734, 755));
            }
            if (str.Contains(StringDecoder.Decrypt(957506248))) {
                this.Foreground = ((System.Windows.Media.Brush)(new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White)));
            }
            System.Collections.IEnumerator itemEnumerator = (((System.Collections.IEnumerable)(this.itemTree.Items)).GetEnumerator());
            try {
                while (itemEnumerator.MoveNext()) {
                    System.Windows.Controls.TreeViewItem item;
                    item = ((System.Windows.Controls.TreeViewItem)(itemEnumerator.Current));
                    this.ApplyThemeToItem(item);
                }
            }
            finally {
                global::System.IDisposable d = (itemEnumerator as global::System.IDisposable);
                if ((d != null)) {
                    d.Dispose();
                }
            }
        }
        
        private void ApplyThemeToItem(System.Windows.Controls.TreeViewItem item) {
            System.Windows.Controls.Border border = ((System.Windows.Controls.Border)(item.Header));
            border.BorderThickness = new System.Windows.Thickness(0);
            border.BorderBrush = null;
            System.Windows.Controls.WrapPanel wrapPanel;
            wrapPanel = ((System.Windows.Controls.WrapPanel)(border.Child));
            System.Collections.IEnumerator elementEnumerator = (wrapPanel.Children.GetEnumerator());
            try {
                while (elementEnumerator.MoveNext()) {
                    System.Windows.UIElement element;
                    element = ((System.Windows.UIElement)(elementEnumerator.Current));
                    if ((element is System.Windows.Controls.TextBlock)) {
                        ((System.Windows.Controls.TextBlock)(element)).Foreground = this.Foreground;
                    }
                }
            }
            finally {
                global::System.IDisposable d = (elementEnumerator as global::System.IDisposable);
                if ((d != null)) {
                    d.Dispose();
                }
            }
            System.Collections.IEnumerator childEnumerator = (((System.Collections.IEnumerable)(item.Items)).GetEnumerator());
            try {
                while (childEnumerator.MoveNext()) {
                    System.Windows.Controls.TreeViewItem child;
                    child = ((System.Windows.Controls.TreeViewItem)(childEnumerator.Current));
                    this.ApplyThemeToItem(child);
                }
            }
            finally {
                global::System.IDisposable d0 = (childEnumerator as global::System.IDisposable);
                if ((d0 != null)) {
                    d0.Dispose();
                }
            }
        }
        
        private void ExportButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            if ((this.exportRequested != null)) {
                this.exportRequested(this, global::System.EventArgs.Empty);
            }
        }
        
        private void AddButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            if ((this.requested != null)) {
                this.requested(this, global::System.EventArgs.Empty);
            }
        }
        
        private void ClearButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            if ((this.clearRequested != null)) {
                this.clearRequested(this, global::System.EventArgs.Empty);
            }
        }
        
        private void RefreshButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            if ((this.refreshRequested != null)) {
                this.refreshRequested(this, e);
            }
        }
        
        private void ResetButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            if ((this.resetRequested != null)) {
                this.resetRequested(this, e);
            }
        }
        
        private void ApplyButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            if ((this.applyRequested != null)) {
                this.applyRequested(this, e);
            }
        }
        
        private void OnPanelGotFocus(object sender, System.Windows.RoutedEventArgs e) {
            global::System.Windows.IInputElement focusedControl = ((global::System.Windows.IInputElement)(global::System.Windows.Input.Keyboard.FocusedElement));
            if ((focusedControl is MultiSelectTreeView)) {
                this.treeHadFocus = true;
            }
            if ((focusedControl is System.Windows.Controls.TreeViewItem)) {
                if (this.treeHadFocus) {
                    this.treeHadFocus = false;
                    this.RaiseSelectionChanged(focusedControl);
                }
            }
        }
        
        /// <summary>
        /// Scales the button panel by the given factor.
        /// </summary>
        public void ApplyScale(double scale) {
            if ((scale != 1)) {
                global::System.Windows.Media.ScaleTransform scaleTransform = new System.Windows.Media.ScaleTransform(scale, scale);
                this.ButtonPanel.RenderTransform = scaleTransform;
            }
            else {
                this.ButtonPanel.RenderTransform = null;
            }
        }
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (this._contentLoaded) {
                return;
            }
            this._contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(StringDecoder.DecodeString4(1467998933), System.UriKind.Relative);
            global::System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        /// <summary>
        /// Creates a delegate of the given type bound to the named handler of this control.
        /// </summary>
        internal global::System.Delegate CreateEventDelegate(global::System.Type delegateType, string handler) {
            return global::System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        /// <summary>
        /// Connect
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void global::System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId) {
            case 1:
                break;
            case 2:
                this.RootGrid = ((global::System.Windows.Controls.Grid)(target));
                return;
            case 3:
                this.ButtonPanel = ((global::System.Windows.Controls.WrapPanel)(target));
                return;
            case 4:
                this.AddButton = ((global::System.Windows.Controls.Button)(target));
                this.AddButton.Click += new System.Windows.RoutedEventHandler(this.AddButton_Click);
                return;
            case 5:
                this.ClearButton = ((global::System.Windows.Controls.Button)(target));
                this.ClearButton.Click += new System.Windows.RoutedEventHandler(this.ClearButton_Click);
                return;
            case 6:
                this.ExportButton = ((global::System.Windows.Controls.Button)(target));
                this.ExportButton.Click += new System.Windows.RoutedEventHandler(this.ExportButton_Click);
                return;
            case 7:
                this.RefreshButton = ((global::System.Windows.Controls.Button)(target));
                this.RefreshButton.Click += new System.Windows.RoutedEventHandler(this.RefreshButton_Click);
                return;
            case 8:
                this.ResetButton = ((global::System.Windows.Controls.Button)(target));
                this.ResetButton.Click += new System.Windows.RoutedEventHandler(this.ResetButton_Click);
                return;
            case 9:
                this.ApplyButton = ((global::System.Windows.Controls.Button)(target));
                this.ApplyButton.Click += new System.Windows.RoutedEventHandler(this.ApplyButton_Click);
                return;
            case 10:
                this.itemTree = ((global::Geometry.MultiSelectTreeView)(target));
                return;
            default:
                this._contentLoaded = true;
                return;
            }
            ((Geometry.ItemTreePanel)(target)).GotFocus += new System.Windows.RoutedEventHandler(this.OnPanelGotFocus);
        }

        internal static float ReadScaledBlue(ref System.Windows.Media.Color color, int key1, int key2)
        {
            return color.ScB;
        }
    }
}

#pragma warning restore 1591
