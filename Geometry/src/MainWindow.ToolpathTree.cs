/*
 * Keeps a WPF navigation tree and the document's selection in step, and builds the small row
 * elements shown inside tree items. Tree items are matched through their Tag: page items carry a
 * canvas, child items carry a Shape3D or Toolpath, and the handlers cast Tag back to these types.
 * RebuildTree pushes the tree's selection into currentTree, while SelectEntryInTree goes the other
 * way and selects the tree item matching a shape by position. Both can call UpdateSelectionState.
 * RebuildTree always marks the view for redraw, and a checkbox change redraws the viewport when
 * one exists.
 */
namespace Geometry {
    
    
    /// <summary>
    /// MainWindow
    /// </summary>
    public partial class MainWindow : global::System.Windows.Window, global::System.Windows.Markup.IComponentConnector {
        
        /// <summary>
        /// Two-level search: finds a page item whose Tag is the shape's canvas, then scans that
        /// page's children for the item tagged with the shape itself. A matching page that lacks
        /// the shape does not end the search, since later pages are still checked. Returns null
        /// when no page holds the shape.
        /// </summary>
        private global::System.Windows.Controls.TreeViewItem FindTreeViewItem(Shape3D shape) {
            for (int pageIndex = 0; (pageIndex < this.documentModel2.NavigationTree.Items.Count); pageIndex = (pageIndex + 1)) {
                global::System.Windows.Controls.TreeViewItem pageItem = ((global::System.Windows.Controls.TreeViewItem)(this.documentModel2.NavigationTree.Items.GetItemAt(pageIndex)));
                // Tag is typed object, so this is a reference comparison; a different canvas
                // instance never matches.
                if ((pageItem.Tag == (object)shape.GetCanvas())) {
                    for (int shapeIndex = 0; (shapeIndex < pageItem.Items.Count); shapeIndex = (shapeIndex + 1)) {
                        if ((((global::System.Windows.Controls.TreeViewItem)(pageItem.Items.GetItemAt(shapeIndex))).Tag == (object)shape)) {
                            return ((global::System.Windows.Controls.TreeViewItem)(pageItem.Items.GetItemAt(shapeIndex)));
                        }
                    }
                }
            }
            return null;
        }
        
        /// <summary>
        /// Unlike FindTreeViewItem, this finds items by position. The page index comes from the
        /// order of the sheets, and the child index from the shape's position within its canvas, so
        /// tree order must mirror both. Example: a shape at index 2 on the second sheet selects the
        /// third child of the second page item.
        /// </summary>
        private void SelectEntryInTree(object sender, ObjectEventArgs e) {
            if ((e.Info != null)) {
                // IndexOf returns -1 when the shape's canvas is not among the sheets; such a
                // canvas has no tree item and is skipped.
                int pageIndex = this.currentTree.GetSheets().IndexOf(e.Info.GetCanvas());
                // Also guards against the sheet list being longer than the tree's page list.
                if ((pageIndex >= 0) && (this.documentModel2.NavigationTree.Items.Count > pageIndex)) {
                    global::System.Windows.Controls.TreeViewItem pageItem = ((global::System.Windows.Controls.TreeViewItem)(this.documentModel2.NavigationTree.Items.GetItemAt(pageIndex)));
                    // A negative index means the shape is not in its own canvas. An index at or
                    // past the page's child count means the page has fewer rows. Either case skips
                    // selection without error.
                    if ((e.Info.GetCanvas().IndexOf(e.Info) >= 0)) {
                        if ((e.Info.GetCanvas().IndexOf(e.Info) < pageItem.Items.Count)) {
                            global::System.Windows.Controls.TreeViewItem shapeItem = ((global::System.Windows.Controls.TreeViewItem)(pageItem.Items[e.Info.GetCanvas().IndexOf(e.Info)]));
                            this.documentModel2.NavigationTree.SelectItem(shapeItem);
                            // The tree item is selected first, then the shape is flagged, then the
                            // selection state is refreshed from it.
                            e.Info.SetSelected(true);
                            this.UpdateSelectionState(e.Info);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Builds a 20-unit-high row for a toolpath, in this order: a checkbox bound to IsActive, a
        /// colour swatch, a hidden-state icon, a collapsed TextBox and a visible TextBlock, both
        /// holding the name.
        /// </summary>
        private global::System.Windows.UIElement BuildRowElement(Toolpath toolpath) {
            global::System.Windows.Controls.Border row = new global::System.Windows.Controls.Border();
            row.Height = 20D;
            global::System.Windows.Controls.WrapPanel panel = new global::System.Windows.Controls.WrapPanel();
            panel.Orientation = global::System.Windows.Controls.Orientation.Horizontal;
            global::System.Windows.Controls.CheckBox checkBox = new global::System.Windows.Controls.CheckBox();
            checkBox.VerticalAlignment = global::System.Windows.VerticalAlignment.Center;
            checkBox.Checked += new global::System.Windows.RoutedEventHandler(this.OnCheckBoxChanged);
            checkBox.Unchecked += new global::System.Windows.RoutedEventHandler(this.OnCheckBoxChanged);
            // When IsActive is true, setting IsChecked fires Checked at once. The checkbox is not
            // yet in the panel, so OnCheckBoxChanged sees a null Parent and returns without
            // writing back or redrawing.
            checkBox.IsChecked = new global::System.Nullable<bool>(toolpath.IsActive);
            panel.Children.Add(checkBox);
            global::System.Windows.Controls.Border colorSwatch = new global::System.Windows.Controls.Border();
            colorSwatch.Name = StringDecoder.DecodeString(540081857);
            colorSwatch.BorderBrush = global::System.Windows.Media.Brushes.LightGray;
            colorSwatch.BorderThickness = new global::System.Windows.Thickness(1D);
            colorSwatch.Background = new global::System.Windows.Media.SolidColorBrush(toolpath.Color);
            colorSwatch.VerticalAlignment = global::System.Windows.VerticalAlignment.Stretch;
            colorSwatch.Margin = new global::System.Windows.Thickness(2.5D, 2D, 0D, 2D);
            panel.Children.Add(colorSwatch);
            // Transforms in a group apply in order: the icon is first scaled to 60%, then shifted
            // 5 units right, so the shift itself is not scaled.
            global::System.Windows.Media.TransformGroup iconTransform = new global::System.Windows.Media.TransformGroup();
            iconTransform.Children.Add(new global::System.Windows.Media.ScaleTransform(0.6D, 0.6D));
            iconTransform.Children.Add(new global::System.Windows.Media.TranslateTransform(5D, 0D));
            // Clones the Content canvas of a Button resource, so each row gets its own element
            // rather than reusing the resource's visual, which a WPF element can only have one
            // parent for.
            global::System.Windows.UIElement icon = CanvasHelper.Clone(((global::System.Windows.Controls.Canvas)(((global::System.Windows.Controls.Button)(this.documentModel2.Resources[StringDecoder.DecryptString2(687115283)])).Content)));
            icon.RenderTransform = iconTransform;
            global::System.Windows.Controls.Border hiddenMarker = new global::System.Windows.Controls.Border();
            hiddenMarker.Name = StringDecoder.DecodeString6(224054008);
            hiddenMarker.Visibility = global::System.Windows.Visibility.Collapsed;
            hiddenMarker.Width = 10D;
            hiddenMarker.VerticalAlignment = global::System.Windows.VerticalAlignment.Center;
            // The marker starts collapsed and is shown only when Visible is not true.
            if ((toolpath.Visible != true)) {
                hiddenMarker.Visibility = global::System.Windows.Visibility.Visible;
            }
            hiddenMarker.Child = icon;
            panel.Children.Add(hiddenMarker);
            panel.Children.Add(new global::System.Windows.Controls.TextBox {
                        Text = toolpath.Name,
                        Foreground = this.bookmarkPanel.Foreground,
                        Margin = new global::System.Windows.Thickness(2D, 0D, 5D, 0D),
                        VerticalAlignment = global::System.Windows.VerticalAlignment.Center,
                        Visibility = global::System.Windows.Visibility.Collapsed});
            panel.Children.Add(new global::System.Windows.Controls.TextBlock {
                        Text = toolpath.Name,
                        Foreground = this.documentModel2.Foreground,
                        Margin = new global::System.Windows.Thickness(2D, 0D, 5D, 0D),
                        VerticalAlignment = global::System.Windows.VerticalAlignment.Center});
            row.Child = panel;
            // Runs for the toolpath before the row is returned and before it sits in any tree
            // item.
            this.UpdateSelectionState(toolpath);
            return row;
        }
        
        /// <summary>
        /// Walks up the logical parents from the checkbox to the nearest TreeViewItem and writes
        /// the checked state to the Toolpath in its Tag. An indeterminate (null) IsChecked counts
        /// as false. The viewport is redrawn only when one exists.
        /// </summary>
        private void OnCheckBoxChanged(object sender, global::System.Windows.RoutedEventArgs e) {
            global::System.Windows.Controls.CheckBox checkBox = ((global::System.Windows.Controls.CheckBox)(sender));
            if ((checkBox.Parent == null)) {
                return;
            }
            global::System.Windows.FrameworkElement element = ((global::System.Windows.FrameworkElement)(checkBox.Parent));
            // Stops at the first TreeViewItem or at an element with no parent.
            while (((element.Parent != null) 
                        && !(element is global::System.Windows.Controls.TreeViewItem))) {
                element = ((global::System.Windows.FrameworkElement)(element.Parent));
            }
            ((Toolpath)(((global::System.Windows.Controls.TreeViewItem)(element)).Tag)).IsActive = (checkBox.IsChecked == true);
            if ((this.statusBar.GetViewport() != null)) {
                this.statusBar.GetViewport().GetRenderer().Redraw();
            }
        }
        
        /// <summary>
        /// A simpler row for plain text with an image: no checkbox or swatch. A clone of the image
        /// is scaled to 60% and moved 10 units right and down inside a fixed 20 by 20 border,
        /// followed by a collapsed TextBox and a visible TextBlock.
        /// </summary>
        private global::System.Windows.UIElement BuildLabeledRow(string text, global::System.Windows.UIElement image) {
            global::System.Windows.Controls.Border row = new global::System.Windows.Controls.Border();
            row.Height = 20D;
            global::System.Windows.Controls.WrapPanel panel = new global::System.Windows.Controls.WrapPanel();
            panel.Orientation = global::System.Windows.Controls.Orientation.Horizontal;
            global::System.Windows.UIElement icon = CanvasHelper.Clone(image);
            global::System.Windows.Media.TransformGroup iconTransform = new global::System.Windows.Media.TransformGroup();
            iconTransform.Children.Add(new global::System.Windows.Media.ScaleTransform(0.6D, 0.6D));
            iconTransform.Children.Add(new global::System.Windows.Media.TranslateTransform(10D, 10D));
            icon.RenderTransform = iconTransform;
            global::System.Windows.Controls.Border iconBorder = new global::System.Windows.Controls.Border();
            iconBorder.Name = StringDecoder.DecryptString(1890623906);
            iconBorder.Width = 20D;
            iconBorder.Height = 20D;
            iconBorder.VerticalAlignment = global::System.Windows.VerticalAlignment.Center;
            iconBorder.Child = icon;
            panel.Children.Add(iconBorder);
            panel.Children.Add(new global::System.Windows.Controls.TextBox {
                        Text = text,
                        Foreground = this.bookmarkPanel.Foreground,
                        Margin = new global::System.Windows.Thickness(0D, 0D, 5D, 0D),
                        VerticalAlignment = global::System.Windows.VerticalAlignment.Center,
                        Visibility = global::System.Windows.Visibility.Collapsed});
            panel.Children.Add(new global::System.Windows.Controls.TextBlock {
                        Text = text,
                        Foreground = this.documentModel2.Foreground,
                        Margin = new global::System.Windows.Thickness(0D, 0D, 5D, 0D),
                        VerticalAlignment = global::System.Windows.VerticalAlignment.Center});
            row.Child = panel;
            return row;
        }
        
        /// <summary>
        /// All four checks must pass; otherwise the panels are left as they are. The operation is
        /// looked up by the active page's CatalogName. Only a MillCutter whose type is Plasma hides
        /// the advanced panels. Any other result, including a null from Find (which fails the is
        /// test), shows them.
        /// </summary>
        private void UpdatePlasmaState() {
            if (((ItemCollection2.Instance != null) 
                        && ((this.documentController != null) 
                        && ((this.currentTree != null) 
                        && (this.currentTree.GetActivePage() != null))))) {
                CamOperation operation = ItemCollection2.Instance.Find(this.currentTree.GetActivePage().CatalogName);
                if (((operation is MillCutter) 
                            && ((operation as MillCutter).GetShapeType() == TORVITRO.Cam.MillType.Plasma))) {
                    this.documentController.HideAdvancedPanels();
                }
                else {
                    this.documentController.ShowAdvancedPanels();
                }
            }
        }
        
        /// <summary>
        /// Branches on how many tree items are selected. With one, it validates, refreshes the
        /// selection state and either activates a toolpath page or selects a shape, then updates
        /// the plasma panels. With none, it clears currentTree's items. With several, shapes go to
        /// currentTree, and every element, toolpaths included, becomes a child of fileWatcher,
        /// which is then used as the selection-state target.
        /// </summary>
        private void RebuildTree(object sender, global::System.EventArgs e) {
            if ((this.documentModel2.NavigationTree.GetSelectedItems().Count == 1)) {
                this.currentTree.ValidateItems();
                IPathElement selectedElement = ((IPathElement)(this.documentModel2.NavigationTree.GetSelectedItems()[0].Tag));
                this.UpdateSelectionState(selectedElement);
                if ((selectedElement is Toolpath)) {
                    this.currentTree.SetActivePage(((Toolpath)(selectedElement)));
                }
                else {
                    // Any tag that is not a Toolpath is cast to Shape3D, so tree item tags must be
                    // one of the two.
                    this.currentTree.SelectItem(((Shape3D)(selectedElement)));
                }
                this.UpdatePlasmaState();
            }
            else {
                if ((this.documentModel2.NavigationTree.GetSelectedItems().Count == 0)) {
                    this.currentTree.ClearItems();
                }
                else {
                    // The selection is copied into a separate list before ValidateItems runs, and
                    // the loop iterates that copy.
                    global::System.Collections.Generic.List<global::System.Windows.Controls.TreeViewItem> selectedItems = new global::System.Collections.Generic.List<global::System.Windows.Controls.TreeViewItem>(this.documentModel2.NavigationTree.GetSelectedItems());
                    this.currentTree.ValidateItems();
                    global::System.Collections.Generic.List<Shape3D> shapes = new global::System.Collections.Generic.List<Shape3D>();
                    global::System.Collections.Generic.List<IPathElement> elements = new global::System.Collections.Generic.List<IPathElement>();
                    foreach (global::System.Windows.Controls.TreeViewItem item in selectedItems) {
                        IPathElement element = ((IPathElement)(item.Tag));
                        if ((element is Shape3D)) {
                            shapes.Add(((Shape3D)(element)));
                        }
                        elements.Add(element);
                    }
                    // Example: selecting two shapes and one toolpath passes the two shapes to
                    // AddItems and all three elements to SetChildren.
                    this.currentTree.AddItems(shapes);
                    this.fileWatcher.SetChildren(elements);
                    this.UpdateSelectionState(this.fileWatcher);
                }
            }
            // Runs in every branch, including when the selection was cleared.
            this.statusBar.GetView().SetNeedsRedraw(true);
        }
    }
}
