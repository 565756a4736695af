using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Geometry {

        /// <summary>
        /// Interaction logic for AboutDlg.xaml
        /// </summary>
        public partial class NavigatorPanel : UserControl {
                public event EventHandler ExpandAllRequested;
                public event EventHandler CollapseAllRequested;
                public event EventHandler SelectionChanged;
                public event EventHandler ResetRequested;
                public event EventHandler ExpandRequested;
                public event EventHandler SelectRequested;
                public event EventHandler ToggleRequested;

                private bool treeFocused;

                public ItemCollection Items {
                        get {
                                return Tree.Items;
                        }
                }

                public NavigatorPanel() {
                        InitializeComponent();

                        Localizer.ResourceLookup.AddLanguageChanged(new EventHandler(OnLanguageChanged));
                        Tree.AddSelectionChanged(new EventHandler(OnTreeSelectionChanged));
                }

                private void OnTreeSelectionChanged(object sender, EventArgs e) {
                        RaiseSelectionChanged(sender);
                }

                private void RaiseSelectionChanged(object source) {
                        if (SelectionChanged != null)
                                SelectionChanged(source, EventArgs.Empty);
                }

                private void OnLanguageChanged(object sender, EventArgs e) {
                        AssimpModel.ApplyElementMetadata(ExpandAllButton, Localizer.ResourceLookup.GetString(StringDecoder.DecodeString3(1419167381)), 851, 777);
                        AssimpModel.ApplyElementMetadata(ResetButton, Localizer.ResourceLookup.GetString(StringDecoder.ResolveString3(1195819693)), 655, 725);
                        AssimpModel.ApplyElementMetadata(ExpandButton, Localizer.ResourceLookup.GetString(StringDecoder.DecodeString2(673209434)), 809, 883);
                        AssimpModel.ApplyElementMetadata(SelectButton, Localizer.ResourceLookup.GetString(StringDecoder.DecodeString4(877433975)), 940, 1014);

                        CollapseAllButton.ToolTip = Localizer.ResourceLookup.GetString(StringDecoder.DecodeString5(1122166661));
                        ToggleButton.ToolTip = Localizer.ResourceLookup.GetString(StringDecoder.DecodeString3(1419167380));
                }

                public void FilterTree(string theme) {
                        string key = Encoder.Normalize(theme, 599, 523);

                        if (ConfigCheck.AreEqual(key, StringDecoder.DecodeString4(877433974), 441, 449))
                                this.Foreground = new SolidColorBrush(TerrainRenderer.PickNamedColor(863, 781));

                        if (ConfigCheck.AreEqual(key, StringDecoder.DecodeString(1266591275), 733, 677))
                                this.Foreground = new SolidColorBrush(TerrainRenderer.PickNamedColor(119, 37));

                        if (ConfigCheck.AreEqual(key, StringDecoder.ResolveString3(1195819692), 776, 880))
                                this.Foreground = new SolidColorBrush(ValueChangedEventArgs.MapColor(1020, 927));

                        if (ConfigCheck.AreEqual(key, StringDecoder.ResolveString(1296866833), 715, 691))
                                this.Foreground = new SolidColorBrush(Colors.White);

                        foreach (TreeViewItem item in Tree.Items) {
                                ApplyForeground(item);
                        }
                }

                private void ApplyForeground(TreeViewItem item) {
                        Border border = (Border) item.Header;
                        border.Padding = new Thickness(0);
                        border.Background = null;

                        WrapPanel wrap = (WrapPanel) border.Child;
                        foreach (UIElement child in wrap.Children) {
                                if (child is TextBlock) {
                                        ((TextBlock) child).Foreground = this.Foreground;
                                }
                        }

                        foreach (TreeViewItem subItem in item.Items) {
                                ApplyForeground(subItem);
                        }
                }

                private void ResetButtonClick(object sender, RoutedEventArgs e) {
                        if (ResetRequested != null)
                                ResetRequested(this, EventArgs.Empty);
                }

                private void ExpandAllButtonClick(object sender, RoutedEventArgs e) {
                        if (ExpandAllRequested != null)
                                ExpandAllRequested(this, EventArgs.Empty);
                }

                private void CollapseAllButtonClick(object sender, RoutedEventArgs e) {
                        if (CollapseAllRequested != null)
                                CollapseAllRequested(this, EventArgs.Empty);
                }

                private void ExpandButtonClick(object sender, RoutedEventArgs e) {
                        if (ExpandRequested != null)
                                ExpandRequested(this, e);
                }

                private void SelectButtonClick(object sender, RoutedEventArgs e) {
                        if (SelectRequested != null)
                                SelectRequested(this, e);
                }

                private void ToggleButtonClick(object sender, RoutedEventArgs e) {
                        if (ToggleRequested != null)
                                ToggleRequested(this, e);
                }

                private void OnGotFocus(object sender, RoutedEventArgs e) {
                        IInputElement focused = Keyboard.FocusedElement;

                        if (focused is MultiSelectTreeView) {
                                treeFocused = true;
                                return;
                        }

                        if (focused is TreeViewItem && treeFocused) {
                                treeFocused = false;
                                RaiseSelectionChanged(focused);
                        }
                }

                public void SetZoom(double zoom) {
                        if (zoom == 1d) {
                                ZoomPanel.RenderTransform = null;
                                return;
                        }

                        ScaleTransform scale = new ScaleTransform(zoom, zoom);
                        ZoomPanel.RenderTransform = scale;
                }

                internal static void SetPointY(ref Point point, double y, int first, int second) {
                        point.Y = y;
                }

                internal static Process StartProcess(string fileName, string arguments, int first, int second) {
                        return Process.Start(fileName, arguments);
                }

                internal static PdfSharp.Drawing.XUnit ToXUnit(double value, int first, int second) {
                        return value;
                }

            public void ApplyZoom(double zoom) {
                SetZoom(zoom);
            }
        }
}
