using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Geometry
{
    public partial class NavigationPanel : UserControl
    {
        private EventHandler navigated;
        private EventHandler refreshed;
        private EventHandler expanded;
        private EventHandler collapsed;
        private EventHandler selected;
        private EventHandler opened;
        private EventHandler closed;
        private EventHandler dismissed;
        private EventHandler changed;
        private bool treeFocused;

        [System.Security.SecuritySafeCritical]
        static NavigationPanel()
        {
            StringDecoder.InstallResourceResolver();
        }

        public void AddNavigated(EventHandler handler)
        {
            this.navigated = (EventHandler)Delegate.Combine(this.navigated, handler);
        }

        public void AddRefreshed(EventHandler handler)
        {
            this.refreshed = (EventHandler)Delegate.Combine(this.refreshed, handler);
        }

        public void AddExpanded(EventHandler handler)
        {
            this.expanded = (EventHandler)Delegate.Combine(this.expanded, handler);
        }

        public void AddCollapsed(EventHandler handler)
        {
            this.collapsed = (EventHandler)Delegate.Combine(this.collapsed, handler);
        }

        public void AddSelected(EventHandler handler)
        {
            this.selected = (EventHandler)Delegate.Combine(this.selected, handler);
        }

        public void AddOpened(EventHandler handler)
        {
            this.opened = (EventHandler)Delegate.Combine(this.opened, handler);
        }

        public void AddClosed(EventHandler handler)
        {
            this.closed = (EventHandler)Delegate.Combine(this.closed, handler);
        }

        public void AddDismissed(EventHandler handler)
        {
            this.dismissed = (EventHandler)Delegate.Combine(this.dismissed, handler);
        }

        public ItemCollection GetNavigationItems()
        {
            return this.NavigationTree.Items;
        }

        public void AddChanged(EventHandler handler)
        {
            this.changed = (EventHandler)Delegate.Combine(this.changed, handler);
        }

        private void OnTreeSelectionChanged(object sender, EventArgs e)
        {
            this.RaiseChanged(sender);
        }

        private void RaiseChanged(object sender)
        {
            if (this.changed != null)
            {
                this.changed(sender, EventArgs.Empty);
            }
        }

        public NavigationPanel()
        {
            InitializeComponent();
            Localizer.Creator.SubscribeLanguageChanged(new EventHandler(this.OnLanguageChanged));
            this.NavigationTree.SelectionChanged += new EventHandler(this.OnTreeSelectionChanged);
        }

        private void OnLanguageChanged(object sender, EventArgs e)
        {
            this.NavigateButton.ToolTip = Localizer.Creator.LocalizeText(StringDecoder.DecodeString4(1467999212));
            this.CollapseButton.ToolTip = Localizer.Creator.LocalizeText(StringDecoder.DecodeString3(1540053276));
            this.ExpandButton.ToolTip = Localizer.Creator.LocalizeText(StringDecoder.ResolveString(1017064735));
            this.SelectButton.ToolTip = Localizer.Creator.LocalizeText(StringDecoder.DecodeString6(224053862));
            this.OpenButton.ToolTip = Localizer.Creator.LocalizeText(StringDecoder.DecodeString2(1906432810));
            this.CloseButton.ToolTip = Localizer.Creator.LocalizeText(StringDecoder.DecodeString4(1467999211));
            this.RefreshButton.ToolTip = Localizer.Creator.LocalizeText(StringDecoder.DecodeString3(1540053110));
            this.DismissButton.ToolTip = Localizer.Creator.LocalizeText(StringDecoder.ResolveString(1017064734));
        }

        public void ApplyTheme(string theme)
        {
            var text = VertexBufferManager2.ReadSource(theme, 823, 873);
            if (text.Contains(StringDecoder.DecodeString6(224053861)))
            {
                DragSlider.SetControlBrush(this, new SolidColorBrush(SubmitEventArgs.GetColor(621, 543)), 391, 507);
            }
            if (text.Contains(StringDecoder.DecodeString(540081724)))
            {
                DragSlider.SetControlBrush(this, new SolidColorBrush(SubmitEventArgs.GetColor(583, 565)), 367, 275);
            }
            if (text.Contains(StringDecoder.DecodeString3(1540053111)))
            {
                DragSlider.SetControlBrush(this, new SolidColorBrush(DocumentExporter.GetNamedColor(628, 601)), 360, 276);
            }
            if (text.Contains(StringDecoder.DecodeString5(1434660777)))
            {
                this.Foreground = new SolidColorBrush(Colors.White);
            }
            foreach (TreeViewItem item in this.NavigationTree.Items)
            {
                this.ApplyItemForeground(item);
            }
        }

        private void OnNavigateClick(object sender, RoutedEventArgs e)
        {
            if (this.navigated != null)
            {
                this.navigated(this, e);
            }
        }

        private void OnRefreshClick(object sender, RoutedEventArgs e)
        {
            if (this.refreshed != null)
            {
                this.refreshed(this, e);
            }
        }

        private void OnCollapseClick(object sender, RoutedEventArgs e)
        {
            if (this.collapsed != null)
            {
                this.collapsed(this, e);
            }
        }

        private void OnExpandClick(object sender, RoutedEventArgs e)
        {
            if (this.expanded != null)
            {
                this.expanded(this, e);
            }
        }

        private void OnSelectClick(object sender, RoutedEventArgs e)
        {
            if (this.selected != null)
            {
                this.selected(this, e);
            }
        }

        private void OnOpenClick(object sender, RoutedEventArgs e)
        {
            if (this.opened != null)
            {
                this.opened(this, e);
            }
        }

        private void ApplyItemForeground(TreeViewItem item)
        {
            Border border = (Border)item.Header;
            border.BorderThickness = new Thickness(0);
            PathBuilder.SetBorderBrush(border, null, 996, 992);
            WrapPanel panel = (WrapPanel)border.Child;
            foreach (UIElement child in panel.Children)
            {
                if (child is TextBlock)
                {
                    ((TextBlock)child).Foreground = DialogService.GetForeground(this, 91, 127);
                }
            }
            foreach (TreeViewItem subItem in item.Items)
            {
                this.ApplyItemForeground(subItem);
            }
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            if (this.closed != null)
            {
                this.closed(this, e);
            }
        }

        private void OnDismissClick(object sender, RoutedEventArgs e)
        {
            if (this.dismissed != null)
            {
                this.dismissed(this, e);
            }
        }

        private void OnPanelGotFocus(object sender, RoutedEventArgs e)
        {
            IInputElement focused = ListEditorWindow.GetFocusedElement(23, 80);
            if (focused is MultiSelectTreeView)
            {
                this.treeFocused = true;
                return;
            }
            if (focused is TreeViewItem && this.treeFocused)
            {
                this.treeFocused = false;
                this.RaiseChanged(focused);
            }
        }

        internal static void SetFormBorderStyle(System.Windows.Forms.Form form, System.Windows.Forms.FormBorderStyle style, int key1, int key2)
        {
            form.FormBorderStyle = style;
        }

        internal static object GetContent(ContentControl control, int key1, int key2)
        {
            return control.Content;
        }

        internal static bool ReadNext(System.Xml.XmlReader reader, int key1, int key2)
        {
            return reader.Read();
        }

        internal static double GetFontSize(Control control, int key1, int key2)
        {
            return control.FontSize;
        }

        internal static SlimDX.Result SetDeviceRenderState(SlimDX.Direct3D9.Device device, SlimDX.Direct3D9.RenderState state, bool value, int key1, int key2)
        {
            return device.SetRenderState(state, value);
        }
    }
}
