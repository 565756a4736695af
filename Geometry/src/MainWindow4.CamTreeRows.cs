/*
 * Keeps a two-level tree in step with the active node: top rows are tagged with page objects
 * (DrillOperationList) and their child rows with the SketchElement objects those pages hold. Row
 * builders make a horizontal strip with an optional checkbox and color swatch, an icon, a
 * collapsed TextBox and a visible TextBlock holding the same text. The checkbox handler climbs to
 * its owning tree row, writes visibility back to the page and rebuilds the scene. Selection
 * changes in the tree go back to the active node: one row selects a page or element, none
 * deselects all, and several are handed to commandRouter2. Lookups by position take the tree's row
 * order to match the page list and each page's element order.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
namespace Geometry {
    public partial class MainWindow4 : Window {
        /// <summary>
        /// Looks for the page row whose Tag is the very object returned by element.Stroke2(), then
        /// for the child row whose Tag is the element itself, comparing references both times.
        /// Returns null when no page row or child row matches.
        /// </summary>
        private System.Windows.Controls.TreeViewItem FindTreeItemFor(SketchElement element) {
            for(int i=0;i<this.errorPanel.ItemTree.Items.Count;i++) {
                System.Windows.Controls.TreeViewItem pageItem=(System.Windows.Controls.TreeViewItem)this.errorPanel.ItemTree.Items[i];
                if(pageItem.Tag==element.Stroke2()) {
                    for(int j=0;j<pageItem.Items.Count;j++) {
                        if((pageItem.Items[j] as System.Windows.Controls.TreeViewItem).Tag==element) {
                            return (System.Windows.Controls.TreeViewItem)pageItem.Items[j];
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Removes the tree row for e.Details and then selects that element; nothing happens when
        /// Details is null.
        /// </summary>
        private void OnRemoveTreeItemClicked(object sender,StateChangedEventArgs e) {
            if(e.Details!=null) {
                // The page's position in GetPages() is taken to equal its row index in the tree,
                // so the tree must keep the same order as the page list. A page that is not found
                // gives -1 and has no row, so it is skipped.
                int index=this.activeNode.GetPages().IndexOf(e.Details.Stroke2());
                if(index>=0 && this.errorPanel.ItemTree.Items.Count>index) {
                    System.Windows.Controls.TreeViewItem pageItem=(System.Windows.Controls.TreeViewItem)this.errorPanel.ItemTree.Items[index];
                    if(e.Details!=null) {
                        // The element's position in its page is used as the child row index, so
                        // child rows must follow the page's element order. An element no longer in
                        // the page gives -1 and is skipped, as is an index past the last child
                        // row.
                        if(e.Details.Stroke2().IndexOf(e.Details)>=0 && e.Details.Stroke2().IndexOf(e.Details)<pageItem.Items.Count) {
                            System.Windows.Controls.TreeViewItem item=(System.Windows.Controls.TreeViewItem)pageItem.Items[e.Details.Stroke2().IndexOf(e.Details)];
                            this.errorPanel.ItemTree.RemoveItem(item);
                            // The element's row is selected, the element marked selected and its
                            // properties shown.
                            e.Details.Selected(true);
                            this.SelectItem(e.Details);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Builds the header strip for a page row: visibility checkbox, color swatch,
        /// disabled-state icon and the page name.
        /// </summary>
        private System.Windows.UIElement CreateCheckItemElement(DrillOperationList page) {
            System.Windows.Controls.Border container=new System.Windows.Controls.Border();
            container.Height=20;
            System.Windows.Controls.WrapPanel panel;
            panel=new System.Windows.Controls.WrapPanel();
            panel.Orientation=Orientation.Horizontal;
            System.Windows.Controls.CheckBox checkBox;
            checkBox=new System.Windows.Controls.CheckBox();
            checkBox.VerticalAlignment=System.Windows.VerticalAlignment.Center;
            checkBox.Checked+=this.OnCheckBoxChecked;
            checkBox.Unchecked+=this.OnCheckBoxChecked;
            // The checkbox has no parent yet, so if this raises Checked the handler sees a null
            // Parent and does nothing. The page is not written back while its row is being built.
            checkBox.IsChecked=page.IsVisible();
            panel.Children.Add(checkBox);
            System.Windows.Controls.Border colorBorder=new System.Windows.Controls.Border();
            colorBorder.Name=StringDecoder.ResolveString2(2082973978);
            colorBorder.BorderBrush=Camera.PickStatusBrush(729,759);
            colorBorder.BorderThickness=new System.Windows.Thickness(1);
            // The swatch is filled with the page's highlight color and stretches to the 20-unit
            // row height minus its top and bottom margins of 2.
            colorBorder.Background=new System.Windows.Media.SolidColorBrush(page.HighlightColor());
            colorBorder.VerticalAlignment=System.Windows.VerticalAlignment.Stretch;
            colorBorder.Margin=new Thickness(2.5,2,0,2);
            panel.Children.Add(colorBorder);
            // The icon comes from the Canvas content of the "EntityColors" button resource. It is
            // scaled to 60% and moved 5 units right at render time, so its layout size is
            // unchanged.
            System.Windows.UIElement icon=ElementFinder.CloneElement((System.Windows.Controls.Canvas)((System.Windows.Controls.Button)this.errorPanel.Resources["EntityColors"]).Content);
            System.Windows.Media.TransformGroup transform=new System.Windows.Media.TransformGroup();
            transform.Children.Add(new System.Windows.Media.ScaleTransform(0.6,0.6));
            transform.Children.Add(new System.Windows.Media.TranslateTransform(5,0));
            icon.RenderTransform=transform;
            System.Windows.Controls.Border iconBorder;
            iconBorder=new System.Windows.Controls.Border();
            iconBorder.Name=StringDecoder.DecodeString5(1122166385);
            iconBorder.Visibility=Visibility.Collapsed;
            iconBorder.Width=10;
            iconBorder.VerticalAlignment=System.Windows.VerticalAlignment.Center;
            // The icon is shown only for a page that is not enabled; while collapsed it takes up
            // no space in the strip.
            if(!page.IsEnabled()) {
                iconBorder.Visibility=Visibility.Visible;
            }
            iconBorder.Child=icon;
            panel.Children.Add(iconBorder);
            // The TextBox and TextBlock hold the same name. The TextBox starts collapsed, so only
            // the TextBlock is seen, and the two take their foreground from different hosts.
            panel.Children.Add(
                new System.Windows.Controls.TextBox {
                    Text=page.Name(),
                    Foreground=this.treeHost.Foreground,
                    Margin=new System.Windows.Thickness(2,0,5,0),
                    VerticalAlignment=System.Windows.VerticalAlignment.Center,
                    Visibility=Visibility.Collapsed
                }
            );
            panel.Children.Add(
                new System.Windows.Controls.TextBlock {
                    Text=page.Name(),
                    Foreground=this.errorPanel.Foreground,
                    Margin=new System.Windows.Thickness(2,0,5,0),
                    VerticalAlignment=System.Windows.VerticalAlignment.Center
                }
            );
            container.Child=panel;
            // Each time a header is built, the page is also passed to SelectItem.
            this.SelectItem(page);
            return container;
        }
        /// <summary>
        /// Climbs the logical Parent chain from the checkbox to the nearest TreeViewItem, whose Tag
        /// is cast to DrillOperationList. Checked and Unchecked both arrive here, and
        /// IsChecked==true maps a null or false state to hidden.
        /// </summary>
        private void OnCheckBoxChecked(object sender,System.Windows.RoutedEventArgs e) {
            System.Windows.Controls.CheckBox checkBox=(System.Windows.Controls.CheckBox)sender;
            if(checkBox.Parent!=null) {
                System.Windows.FrameworkElement element=(System.Windows.FrameworkElement)checkBox.Parent;
                while(element.Parent!=null && !(element is System.Windows.Controls.TreeViewItem)) {
                    element=(System.Windows.FrameworkElement)element.Parent;
                }
                ((DrillOperationList)((System.Windows.Controls.TreeViewItem)element).Tag).SetVisible(checkBox.IsChecked==true);
                // The scene is rebuilt only when the document has a view, so the new visibility
                // shows at once.
                if(this.activeDocument.GetView()!=null) {
                    this.activeDocument.GetView().GetScene().Rebuild();
                }
            }
        }
        /// <summary>
        /// Builds a row with the same shape as a page header but with no checkbox, swatch or
        /// enabled check. The icon sits in a fixed 20×20 border, scaled to 60% and shifted 10 units
        /// right and down.
        /// </summary>
        private System.Windows.UIElement CreateLabeledRow(string text,System.Windows.UIElement image) {
            System.Windows.Controls.Border container=new System.Windows.Controls.Border();
            container.Height=20;
            System.Windows.Controls.WrapPanel panel;
            panel=new System.Windows.Controls.WrapPanel();
            panel.Orientation=Orientation.Horizontal;
            System.Windows.UIElement icon=ElementFinder.CloneElement(image);
            System.Windows.Media.TransformGroup transform=new System.Windows.Media.TransformGroup();
            transform.Children.Add(new System.Windows.Media.ScaleTransform(0.6,0.6));
            transform.Children.Add(new System.Windows.Media.TranslateTransform(10,10));
            icon.RenderTransform=transform;
            System.Windows.Controls.Border iconBorder=new System.Windows.Controls.Border();
            iconBorder.Name=StringDecoder.Decode(1825513833);
            iconBorder.Width=20;
            iconBorder.Height=20;
            iconBorder.VerticalAlignment=System.Windows.VerticalAlignment.Center;
            iconBorder.Child=icon;
            panel.Children.Add(iconBorder);
            panel.Children.Add(
                new System.Windows.Controls.TextBox {
                    Text=text,
                    Foreground=this.treeHost.Foreground,
                    Margin=new System.Windows.Thickness(0,0,5,0),
                    VerticalAlignment=System.Windows.VerticalAlignment.Center,
                    Visibility=Visibility.Collapsed
                }
            );
            panel.Children.Add(
                new System.Windows.Controls.TextBlock {
                    Text=text,
                    Foreground=this.errorPanel.Foreground,
                    Margin=new System.Windows.Thickness(0,0,5,0),
                    VerticalAlignment=System.Windows.VerticalAlignment.Center
                }
            );
            container.Child=panel;
            return container;
        }
        /// <summary>
        /// Calls ShowHiddenPanels when the selected page's tool, found by name in the tool library,
        /// is a MillTool of Plasma style. Otherwise it calls ShowPanels, including when no tool has
        /// that name. If the library, service, active node or selected page is null, no panel call
        /// is made.
        /// </summary>
        private void UpdateMillPlasmaState() {
            if(ToolLibrary.Instance!=null) {
                if(this.cameraService!=null) {
                    if(this.activeNode!=null) {
                        if(this.activeNode.GetSelectedPage()!=null) {
                            CamOperation tool=ToolLibrary.Instance.FindByName(this.activeNode.GetSelectedPage().ToolName());
                            if(tool!=null) {
                                if(tool is MillTool) {
                                    if(((MillTool)tool).get_Style()==TORVITRO.Cam.MillType.Plasma) {
                                        this.cameraService.ShowHiddenPanels();
                                        return;
                                    }
                                }
                            }
                            this.cameraService.ShowPanels();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Maps the tree selection back onto the active node by count: exactly one, none, or
        /// several selected rows.
        /// </summary>
        private void OnSelectionChanged(object sender,System.EventArgs e) {
            if(this.errorPanel.ItemTree.GetSelectedItems().Count==1) {
                this.activeNode.UnhighlightAllElements();
                // A single row's Tag is taken to be either a page or a sketch element; anything
                // that is not a DrillOperationList is cast to SketchElement.
                ItemNode item=(ItemNode)this.errorPanel.ItemTree.GetSelectedItems()[0].Tag;
                this.SelectItem(item);
                if(item is DrillOperationList) {
                    this.activeNode.SetSelectedPage((DrillOperationList)item);
                } else {
                    this.activeNode.AddElement((SketchElement)item);
                }
                // After one row is chosen, the panel set is refreshed from the selected page's
                // tool.
                this.UpdateMillPlasmaState();
            } else if(this.errorPanel.ItemTree.GetSelectedItems().Count==0) {
                this.activeNode.DeselectAllElements();
            } else {
                // The selection is copied into a new list before it is walked.
                List<System.Windows.Controls.TreeViewItem> selected=new List<System.Windows.Controls.TreeViewItem>(this.errorPanel.ItemTree.GetSelectedItems());
                this.activeNode.UnhighlightAllElements();
                List<SketchElement> elements=new List<SketchElement>();
                List<ItemNode> items=new List<ItemNode>();
                foreach(System.Windows.Controls.TreeViewItem treeItem in selected) {
                    ItemNode node=(ItemNode)treeItem.Tag;
                    // A null Tag is still added to items. Only sketch elements go to elements, so
                    // pages reach commandRouter2 but are not added to the active node.
                    if(node!=null) {
                        if(node is SketchElement) {
                            elements.Add((SketchElement)node);
                        }
                    }
                    items.Add(node);
                }
                this.activeNode.AddElements(elements);
                this.commandRouter2.SetItems(items);
                this.SelectItem(this.commandRouter2);
            }
            // The viewport is redrawn after every selection change, whichever branch ran.
            this.activeDocument.GetViewport().Redraw(true);
        }
    }
}
