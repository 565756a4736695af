namespace Geometry
{
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Threading;
    using System.Xaml;

    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    public partial class PageSelectionWindow : Window, IComponentConnector
    {
        #region def

        private bool confirmed;
        private List<string> selectedPages;
        private bool showHeaders = false;
        private bool showLabels = false;
        private bool showFooters = false;
        private bool showBookmarks = false;
        private bool showComments = false;
        private bool keepAll = false;
        private bool keepSelection = false;
        private bool keepOrder = false;

        #endregion def

        #region Getter

        public List<string> GetSelectedPages()
        {
            return this.selectedPages;
        }
        public bool GetShowHeaders()
        {
            return this.showHeaders;
        }

        public bool GetShowFooters()
        {
            return this.showFooters;
        }
        public bool GetShowBookmarks()
        {
            return this.showBookmarks;
        }
        public bool GetShowComments()
        {
            return this.showComments;
        }

        #endregion Getter

        #region Init

        public PageSelectionWindow(List<string> pages)
        {
            this.InitializeComponent();
            if (ConfigCheck.Contains(TORVITRO.Motion.MotionScript.GetProperties(AppSettings.GetCurrent(), 972, 1021), "GGMapping", 605, 549))
            {
                this.WindowStyle = WindowStyle.ToolWindow;
            }
            ApplyTexts();
            this.PageList.Items.Clear();
            foreach (string str in pages)
            {
                this.PageList.Items.Add(this.CreateItem(str));
            }
            this.showBookmarks = FontFactory.Api.GetBool("Gg.Example.GoogleOSM.Ⴀ", true);
            this.showComments = FontFactory.Api.GetBool("Gg.Example.GoogleTEXT.Ⴀ", true);
            this.showFooters = FontFactory.Api.GetBool("Gg.Example.OpenStreetOSM.Ⴀ", true);
            this.keepAll = FontFactory.Api.GetBool("Gg.Example.NasaBlueMarble.Ⴜ", false);
            this.keepSelection = FontFactory.Api.GetBool("Gg.Example.NasaWorldWindClouds.Ⴜ", false);
            this.keepOrder = FontFactory.Api.GetBool("Gg.Example.OpenTopographyElevation.Ⴃ", false);
            this.SelectionList.Items.Clear();
            this.SelectionList.Items.Add(this.CreateItem(Localizer.ResourceLookup.Translate("Basemap")));
            this.SelectionList.Items.Add(this.CreateItem(Localizer.ResourceLookup.Translate("Streets")));
            this.SelectionList.Items.Add(this.CreateItem(Localizer.ResourceLookup.Translate("OSM")));
            this.KeepAllCheck.IsChecked = new bool?(this.keepAll);
            this.KeepSelectionCheck.IsChecked = new bool?(this.keepSelection);
            this.KeepOrderCheck.IsChecked = new bool?(this.keepOrder);
        }

        private ListBoxItem CreateItem(string text)
        {
            ListBoxItem item = new ListBoxItem();
            Border border = new Border();
            CheckBox layerCheckbox = new CheckBox
            {
                Name = "layerCheckbox",
                IsChecked = true
            };
            TextBlock textBlock = new TextBlock();
            textBlock.Name = "textBlock";
            textBlock.Text = text;
            textBlock.Margin = new Thickness(5.0, 0.0, 0.0, 0.0);
            StackPanel panel = new StackPanel
            {
                Orientation = System.Windows.Controls.Orientation.Horizontal
            };
            border.Child = panel;
            panel.Children.Add(layerCheckbox);
            panel.Children.Add(textBlock);
            item.Content = border;
            if (textBlock.Text == Localizer.ResourceLookup.Translate("OSM"))
            {
                layerCheckbox.IsChecked = new bool?(this.showFooters);
            }
            if (textBlock.Text == Localizer.ResourceLookup.Translate("GoogleText"))
            {
                layerCheckbox.IsChecked = new bool?(this.showBookmarks);
            }
            if (textBlock.Text == Localizer.ResourceLookup.Translate("Streets"))
            {
                layerCheckbox.IsChecked = new bool?(this.showComments);
            }
            return item;
        }

        #endregion Init

        #region Control

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Space)
            {
                if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                {
                    if (base.WindowStyle == WindowStyle.None)
                    {
                        WindowStyle = WindowStyle.ToolWindow;
                        this.Height += 20.0;
                    }
                    else
                    {
                        if (!ConfigCheck.Contains(TORVITRO.Motion.MotionScript.GetProperties(AppSettings.GetCurrent(), 789, 804), "GGMapping", 367, 279))
                        {
                            WindowStyle = WindowStyle.None;
                            this.Height -= 20.0;
                        }
                    }
                    e.Handled = true;
                }
            }
            base.OnKeyDown(e);
        }

        #endregion Control

        #region Design

        private void ApplyTexts()
        {
            this.ConfirmButton.Content = Localizer.ResourceLookup.Translate("OK");
            this.HeaderLabel.Content = Localizer.ResourceLookup.Translate("Output-Layers:");
            this.FooterLabel.Content = Localizer.ResourceLookup.Translate("Online-Layers:");
            this.KeepSelectionCheck.Content = Localizer.ResourceLookup.Translate("CloudsTerra");
            this.KeepAllCheck.Content = Localizer.ResourceLookup.Translate("BlueMarble");
            this.KeepOrderCheck.Content = Localizer.ResourceLookup.Translate("Elevation");
        }

        #endregion Design

        #region Events

        private void OnVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private void OnConfirmClick(object sender, RoutedEventArgs e)
        {
            this.confirmed = true;
            base.Close();
        }

        public void ResetLayout()
        {
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.ResetLayout();
            BoundsMath.Reset();
            if (ConfigCheck.Contains(TORVITRO.Motion.MotionScript.GetProperties(AppSettings.GetCurrent(), 647, 694), "GGMapping", 854, 814))
            {
                this.Height += 20.0;
            }
            ListBox pageList = this.PageList;
            pageList.Height = this.ContentBorder.ActualHeight - this.HeaderLabel.ActualHeight - 10;
        }

        private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (this.confirmed)
            {
                this.selectedPages = new List<string>();
                foreach (ListBoxItem item in this.PageList.Items)
                {
                    CheckBox box = ElementFinder.FindChild(item, "layerCheckbox") as CheckBox;
                    if (box.IsChecked == true)
                    {
                        TextBlock block = ElementFinder.FindChild(item, "textBlock") as TextBlock;
                        this.selectedPages.Add(block.Text);
                    }
                }
                foreach (ListBoxItem item2 in this.SelectionList.Items)
                {
                    CheckBox box2 = ElementFinder.FindChild(item2, "layerCheckbox") as CheckBox;
                    TextBlock block2 = ElementFinder.FindChild(item2, "textBlock") as TextBlock;
                    if (block2.Text == Localizer.ResourceLookup.Translate("Basemap"))
                    {
                        this.showHeaders = box2.IsChecked == true;
                    }
                    if (block2.Text == Localizer.ResourceLookup.Translate("Streets"))
                    {
                        this.showLabels = box2.IsChecked == true;
                    }
                    if (block2.Text == Localizer.ResourceLookup.Translate("OSM"))
                    {
                        this.showFooters = box2.IsChecked == true;
                    }
                    if (block2.Text == Localizer.ResourceLookup.Translate("GoogleText"))
                    {
                        this.showBookmarks = box2.IsChecked == true;
                    }
                    if (block2.Text == Localizer.ResourceLookup.Translate("Streets"))
                    {
                        this.showComments = box2.IsChecked == true;
                    }
                }
                FontFactory.Api.SetValue("Gg.Example.GoogleOSM.Ⴀ", this.showBookmarks);
                FontFactory.Api.SetValue("Gg.Example.GoogleTEXT.Ⴀ", this.showComments);
                FontFactory.Api.SetValue("Gg.Example.OpenStreetOSM.Ⴀ", this.showFooters);
                FontFactory.Api.SetValue("Gg.Example.NasaBlueMarble.Ⴜ", this.KeepAllCheck.IsChecked == true);
                FontFactory.Api.SetValue("Gg.Example.NasaWorldWindClouds.Ⴜ", this.KeepSelectionCheck.IsChecked == true);
                FontFactory.Api.SetValue("Gg.Example.OpenTopographyElevation.Ⴃ", this.KeepOrderCheck.IsChecked == true);
            }
            base.DialogResult = new bool?(this.confirmed);
        }

        #endregion Events

        internal static System.Windows.Media.Media3D.Rect3D GetEmptyBounds(int key1, int key2)
        {
            return System.Windows.Media.Media3D.Rect3D.Empty;
        }

        internal static Visibility GetVisibility(UIElement element, int key1, int key2)
        {
            return element.Visibility;
        }

        internal static void ReleaseLock(object target, int key1, int key2)
        {
            System.Threading.Monitor.Exit(target);
        }

        internal static void SetContent(ContentControl control, object content, int key1, int key2)
        {
            control.Content = content;
        }
    }
}
