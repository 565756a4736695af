/*
 * Builds and drives the window's item tree, where top-level items stand for operation lists and
 * their children stand for shape elements. Header builders create each row's visuals, and the
 * checkbox handler writes the checked state back to the list found by walking up to the enclosing
 * TreeViewItem. Selection flows both ways: an element's state change selects its tree item by
 * index, and a tree selection change pushes the single or multiple selection into compileService
 * and the property display. The index lookups assume that top-level items follow the order of
 * compileService.Sheets2(), and that child items follow the order of each owner's elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

using System.Xml;
using Xml = System.Xml.Serialization;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;

using TORVITRO;
using PririTra;
using TORVITRO.Cam;


using PririTra.Script;


#pragma warning disable 108 // Suppress "Foo;() hides inherited member Foo();. Use the new keyword if hiding was intended."
namespace Geometry {
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow2 : Window {

        // find the TreeViewItem of a shape element
        private TreeViewItem FindTreeItem(ShapeElement element) {
            // Two-level scan: find the top-level item whose Tag is the element's owner, then match
            // a child by Tag, both by reference because of the object casts.
            for (int a = 0; a < documentContext.itemTree.Items.Count; a++) {
                TreeViewItem s = (TreeViewItem)documentContext.itemTree.Items[a];
                if (s.Tag != (object)element.Owner())
                    continue;
                for (int c = 0; c < s.Items.Count; c++) {
                    if ((s.Items[c] as TreeViewItem).Tag == (object)element)
                        return (TreeViewItem)s.Items[c];
                }
            }
            // Reached when no top-level item matches the owner or no child matches the element.
            return null;
        }

        // select the tree item of a changed element
        private void OnElementStateChanged(object sender, StateChangeEventArgs e) {
            if (e.Context != null) {
                int index = compileService.Sheets2().IndexOf(e.Context.Owner());
                // IndexOf gives -1 for an owner not in the list; such an owner has no tree item
                // and is skipped here.
                if (index >= 0 && documentContext.itemTree.Items.Count > index) {
                    // The owner's position in Sheets2 picks the tree item, so an owner at index 2
                    // maps to the third top-level item.
                    var treeItem = (TreeViewItem)documentContext.itemTree.Items[index];
                    // The element's index in its owner must name an existing child item; -1 for an
                    // element absent from its owner fails the first test.
                    if (e.Context != null && e.Context.Owner().IndexOf(e.Context) >= 0 && e.Context.Owner().IndexOf(e.Context) < treeItem.Items.Count) {
                        var childItem = (TreeViewItem)treeItem.Items[e.Context.Owner().IndexOf(e.Context)];
                        // Selects the tree item, marks the element selected and shows its
                        // properties, keeping all three in step.
                        documentContext.itemTree.SelectItem(childItem);
                        e.Context.SetSelected(true);
                        ShowProperties(e.Context);
                    }
                }
            }
        }

        // Set model data in selection tree
        private UIElement BuildOperationHeader(OperationList operations) {
            var border = new Border();
            RegistryMeshList.ApplyDimension(border, 20d, 315, 373);
            var panel = new WrapPanel() { Orientation = Orientation.Horizontal };
            var checkBox = new CheckBox() { VerticalAlignment = VerticalAlignment.Center };
            PrimaryKeyTables.BindCheckedChanged(checkBox, OnOperationCheckChanged, 156, 220);
            PrimaryKeyTables.BindCheckedChanged(checkBox, OnOperationCheckChanged, 43, 106);
            // The initial check comes from the list's selected flag, which OnOperationCheckChanged
            // writes back when the box is toggled.
            checkBox.IsChecked = operations.Selected();
            panel.Children.Add(checkBox);

            var colorBox = new Border();
            PririTra.Script.Dot.ApplyName(colorBox, StringDecoder.ResolveCachedString(1265196720), 910, 976);
            PageStrip.SetBorderBrush(colorBox, DialogWindow.GetRowBrush(461, 385), 866, 839);
            colorBox.BorderThickness = new Thickness(1);
            ValueSlider.SetBorderBrush(colorBox, new SolidColorBrush(operations.DisplayColor()), 471, 439);
            colorBox.VerticalAlignment = VerticalAlignment.Stretch;
            colorBox.Margin = new Thickness(2.5, 2, 0, 2);
            panel.Children.Add(colorBox);

            // A copy of the resource button's Canvas is used rather than the Canvas itself, since
            // a WPF element can have only one parent.
            var icon = ElementSearch.CloneFromXaml((Canvas)((Button)documentContext.Resources[StringDecoder.DecodeString2(417595824)]).Content);
            var transform = new TransformGroup();
            // Scale runs before translate in the group, so the 5-unit shift is applied in final
            // coordinates and is not shrunk by 0.6.
            transform.Children.Add(new ScaleTransform(0.6, 0.6));
            transform.Children.Add(new TranslateTransform(5.0, 0.0));
            icon.RenderTransform = transform;

            var iconBox = new Border();
            PririTra.Script.Dot.ApplyName(iconBox, StringDecoder.DecodeString(1390533403), 680, 758);
            // Starts collapsed; the next lines make it visible only for a disabled operation list.
            iconBox.Visibility = System.Windows.Visibility.Collapsed;
            RegistryMeshList.ApplyDimension(iconBox, 10d, 934, 1003);
            iconBox.VerticalAlignment = VerticalAlignment.Center;
            if (!operations.Enabled()) iconBox.Visibility = System.Windows.Visibility.Visible;               // marker for disabled operations
            iconBox.Child = icon;
            panel.Children.Add(iconBox);

            // The collapsed TextBox and the visible TextBlock both start with the list's name;
            // only the TextBlock shows in this header.
            panel.Children.Add(new TextBox() { Text = operations.Name(), Foreground = contentHost.Foreground, Margin = new Thickness(2, 0, 5, 0), VerticalAlignment = VerticalAlignment.Center, Visibility = System.Windows.Visibility.Collapsed });

            panel.Children.Add(new TextBlock() { Text = operations.Name(), Foreground = documentContext.Foreground, Margin = new Thickness(2, 0, 5, 0), VerticalAlignment = VerticalAlignment.Center });
            border.Child = panel;

            // Building a header also shows this list's properties as a side effect.
            ShowProperties(operations);
            return border;
        }

        // Enable or disable an operation from its checkbox
        private void OnOperationCheckChanged(object sender, RoutedEventArgs e) {
            var checkBox = (CheckBox)sender;
            if (checkBox.Parent == null)
                return;
            // Climbs logical parents from the checkbox (panel, border and upward) until it reaches
            // a TreeViewItem or an element with no parent.
            var element = (FrameworkElement)checkBox.Parent;
            while (element.Parent != null && !(element is TreeViewItem))
                element = (FrameworkElement)element.Parent;
            if (element == null)
                return;
            // The item's Tag is expected to be an OperationList; the cast throws for any other
            // tag.
            var operations = (OperationList)((TreeViewItem)element).Tag;
            // IsChecked is a nullable bool, so an indeterminate (null) state counts as unchecked.
            operations.SetSelected(checkBox.IsChecked == true);
            // The viewport is redrawn only when the active task has a style, so the changed
            // selection shows at once.
            if (activeTask.Style != null)
                activeTask.Style.GetViewport().Invalidate();
        }

        /// <summary>
        /// Builds a row like the operation header, but without a checkbox or colour box: a scaled
        /// copy of the image and the text.
        /// </summary>
        private UIElement BuildImageHeader(string text, UIElement image) {
            var border = new Border();
            RegistryMeshList.ApplyDimension(border, 20d, 910, 960);
            var panel = new WrapPanel() { Orientation = Orientation.Horizontal };
            var scaleElement = ElementSearch.CloneFromXaml(image);
            var transform = new TransformGroup();
            transform.Children.Add(new ScaleTransform(0.6, 0.6));
            // After scaling by 0.6, the copy is shifted 10 units right and down in final
            // coordinates.
            transform.Children.Add(new TranslateTransform(10, 10));
            scaleElement.RenderTransform = transform;

            Border imageBox = new Border();
            PririTra.Script.Dot.ApplyName(imageBox, StringDecoder.DecodeString3(1596659516), 412, 450);
            RegistryMeshList.ApplyDimension(imageBox, 20d, 195, 142);
            RegistryMeshList.ApplyDimension(imageBox, 20d, 706, 652);
            imageBox.VerticalAlignment = VerticalAlignment.Center;
            imageBox.Child = scaleElement;
            panel.Children.Add(imageBox);
            panel.Children.Add(new TextBox() { Text = text, Foreground = contentHost.Foreground, Margin = new Thickness(0, 0, 5, 0), VerticalAlignment = VerticalAlignment.Center, Visibility = System.Windows.Visibility.Collapsed });
            panel.Children.Add(new TextBlock() { Text = text, Foreground = documentContext.Foreground, Margin = new Thickness(0, 0, 5, 0), VerticalAlignment = VerticalAlignment.Center });
            border.Child = panel;

            return border;
        }

        // Channel toggles depend on the tool of the active operation list
        private void UpdateToolToggles() {
            // With no active list, the toggles keep their current state.
            if (compileService.ActiveSheet() == null)
                return;
            var item = compileService.ActiveSheet().Tool();
            // Channel toggles collapse only for a MillTool whose GetNotes returns MillType.Plasma;
            // any other tool, or none, restores them.
            if (item != null && item is MillTool && (item as MillTool).GetNotes() == MillType.Plasma)
                editorSession.CollapseChannelToggles();
            else
                editorSession.RestoreChannelToggles();
        }

        // Selection changed in the tree
        private void OnTreeSelectionChanged(object sender, EventArgs e) {
            // Three cases by selection count: exactly one item, none, or several.
            if (documentContext.itemTree.GetSelectedItems().Count == 1) {
                compileService.NotifyCellsChanged();
                // A single selection is either an OperationList, which becomes the active sheet,
                // or is cast to ShapeElement and becomes the current cell.
                var selected = (BaseRecordSource)documentContext.itemTree.GetSelectedItems()[0].Tag;
                ShowProperties(selected);
                if (selected is OperationList)
                    compileService.ActiveSheet((OperationList)selected);
                else
                    compileService.SetCurrentCell((ShapeElement)selected);
                // Runs after the active sheet may have changed, so the toggles follow the newly
                // selected list's tool.
                UpdateToolToggles();
            }
            else if (documentContext.itemTree.GetSelectedItems().Count == 0) {
                compileService.ResetCells();
            }
            else {
                // Copies the selection so the loop works on a fixed list.
                var items = new List<TreeViewItem>(documentContext.itemTree.GetSelectedItems());
                compileService.NotifyCellsChanged();
                var shapes = new List<ShapeElement>();
                var sources = new List<BaseRecordSource>();
                foreach (var c in items) {
                    var source = (BaseRecordSource)c.Tag;
                    // Only shape elements reach AddCells, while every tag, including operation
                    // lists, goes to gutterRenderer, which then becomes the property target.
                    if (source != null && source is ShapeElement)
                        shapes.Add((ShapeElement)source);
                    sources.Add(source);
                }
                compileService.AddCells(shapes);
                gutterRenderer.SetItems(sources);
                ShowProperties(gutterRenderer);
            }
            // The history update runs after every selection change, whatever the count.
            activeTask.History.Update(true);
        }
    }
}
#pragma warning restore 108
