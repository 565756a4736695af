/*
 * Duplicates selected tree entries, renames one tree item in place, bolds the active layer's entry
 * and routes document panel events to layout or view model calls. Duplicating a group makes a new
 * layer whose name no existing layer uses and gives it a color, then copies the group's shapes
 * into it. Renaming swaps an item header's TextBlock for its TextBox: ShowSelectedPage stores the
 * item in rootItem and attaches handlers, and EndEdit later finds the same controls through
 * rootItem and detaches them. SubscribeEvents maps twelve panel events to handlers, most of which
 * branch on the canvas model's type.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Geometry
{
    public partial class MainWindow4
    {
        /// <summary>
        /// The selection is copied into a list and split by Tag type before anything is added, so
        /// new layers do not affect the loop. Items whose Tag is neither a Shape2 nor an
        /// ElementGroup are ignored. Groups are duplicated before loose shapes.
        /// </summary>
        private void OnLoadEntries(object sender, EventArgs e)
        {
            List<TreeViewItem> selection = new List<TreeViewItem>(treeHost.Tree.GetSelectedItems());
            List<Shape2> shapes = new List<Shape2>();
            List<ElementGroup> groups = new List<ElementGroup>();
            foreach (TreeViewItem item in selection)
            {
                if (item.Tag is Shape2)
                    shapes.Add(item.Tag as Shape2);
                if (item.Tag is ElementGroup)
                    groups.Add(item.Tag as ElementGroup);
            }
            foreach (ElementGroup group in groups)
            {
                // The layer name is probed from suffix 1 upward until no layer has it. For
                // example, if the names ending in 1 and 2 are taken, the copy gets suffix 3.
                int index = 1;
                string name = Localizer.ResourceLookup.Get(StringDecoder.DecodeString3(1419167339)) + StringDecoder.DecodeString3(1419167315) + index.ToString();
                while (this.activeDocument.GetLayers().HasName(name))
                {
                    index++;
                    name = Localizer.ResourceLookup.Get(StringDecoder.ResolveString3(1195819887)) + StringDecoder.ResolveString3(1195819547) + index.ToString();
                }
                ElementGroup copy = (ElementGroup)group.CloneWithName(name);
                // The layer count is read before AddLayer, so layerNumber is the new layer's
                // position. For example, 4 existing layers give 5. With 10 or more layers a fixed
                // named color is used. Otherwise FontFactory.Api supplies the color, with a
                // fallback color, and without Api a fixed RGB color is used.
                if (this.activeDocument.GetLayers().Count >= 10)
                {
                    copy.SetColor(TerrainRenderer.PickNamedColor(885, 807));
                }
                else if (FontFactory.Api != null)
                {
                    int layerNumber = this.activeDocument.GetLayers().Count + 1;
                    copy.SetColor(FontFactory.Api.GetColor(StringDecoder.DecodeString(1266591712) + layerNumber.ToString(), TerrainRenderer.PickNamedColor(128, 210)));
                }
                else
                {
                    copy.SetColor(Color.FromRgb(112, 48, 160));
                }
                this.activeDocument.AddLayer(copy);
                // Each shape of the source group is serialized into a duplicate, committed and
                // then attached to the new layer through Renderer(copy).
                foreach (Shape2 shape in group)
                {
                    Shape2 duplicate = shape.Serialize();
                    duplicate.Commit();
                    duplicate.Renderer(copy);
                }
            }
            // Loose shapes stay in their current layer: the value read from Renderer() on the
            // original is passed to the duplicate.
            foreach (Shape2 shape in shapes)
            {
                Shape2 duplicate = shape.Serialize();
                duplicate.Commit();
                duplicate.Renderer(shape.Renderer());
            }
        }

        private void OnEditRequested2(object sender, EventArgs e)
        {
            ShowSelectedPage();
        }

        private void ShowSelectedPage()
        {
            TextBox txtBox;
            TextBlock txtBlock;
            // Editing starts only with exactly one selected item; with none or several, nothing
            // changes and rootItem keeps its previous value.
            if (treeHost.Tree.GetSelectedItems().Count != 1) return;
            rootItem = treeHost.Tree.GetSelectedItems()[0];
            // The first TextBox and the first TextBlock in the header are used; indexing [0]
            // throws if the header lacks either control.
            txtBox = (TextBox)ElementFinder.FindChildren((FrameworkElement)rootItem.Header, typeof(TextBox))[0];
            txtBlock = (TextBlock)ElementFinder.FindChildren((FrameworkElement)rootItem.Header, typeof(TextBlock))[0];
            // EndEdit removes these same two handlers, so each attach is paired with one detach.
            txtBox.LostFocus += EndEdit;
            txtBox.KeyUp += OnEditorKeyDown;
            txtBox.Text = txtBlock.Text;
            txtBox.Background = txtBlock.Background;
            txtBox.Visibility = Visibility.Visible;
            txtBlock.Visibility = Visibility.Collapsed;
            txtBox.Focus();
            // All text is selected, so typing replaces the old name.
            txtBox.SelectionStart = 0;
            txtBox.SelectionLength = txtBox.Text.Length;
        }

        private void OnEditKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F2)
            {
                ShowSelectedPage();
            }
        }

        /// <summary>
        /// Attached to the editor's KeyUp. Return applies the rename and Escape cancels it; other
        /// keys leave the edit open.
        /// </summary>
        private void OnEditorKeyDown(object sender, KeyEventArgs e)
        {
            TextBox txtBox;
            TextBlock txtBlock;
            txtBox = (TextBox)sender;
            txtBlock = (TextBlock)ElementFinder.FindChildren((FrameworkElement)rootItem.Header, typeof(TextBlock))[0];
            if (e.Key == Key.Return)
            {
                // A shape is renamed without a uniqueness check. Any other Tag is cast to
                // ElementGroup, whose new name must not match an existing layer name.
                if (rootItem.Tag is Shape2)
                {
                    Shape2 shape = (Shape2)rootItem.Tag;
                    if (shape.Name() != txtBox.Text)
                    {
                        shape.Name(txtBox.Text);
                        txtBlock.Text = txtBox.Text;
                    }
                }
                else
                {
                    ElementGroup group = (ElementGroup)rootItem.Tag;
                    if (group.GetName() != txtBox.Text)
                    {
                        // On a name clash, a message from documentManager is shown with one token
                        // replaced by the typed name, and the group keeps its old name.
                        if (this.activeDocument.GetLayers().HasName(txtBox.Text))
                        {
                            MessageBox.Show(this.documentManager.Get(StringDecoder.DecodeString(1266591727)).Replace(StringDecoder.DecodeString(1266591263), txtBox.Text), this.applicationTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                        else
                        {
                            group.SetName(txtBox.Text);
                            txtBlock.Text = txtBox.Text;
                        }
                    }
                }
                // The edit ends after Return whether or not the rename was applied.
                EndEdit(sender, new RoutedEventArgs());
                return;
            }
            if (e.Key == Key.Escape)
            {
                EndEdit(sender, new RoutedEventArgs());
            }
        }

        private void EndEdit(object sender, RoutedEventArgs e)
        {
            TextBox txtBox;
            TextBlock txtBlock;
            // The controls are found through rootItem rather than sender, so the same code serves
            // the LostFocus and key paths.
            txtBox = (TextBox)ElementFinder.FindChildren((FrameworkElement)rootItem.Header, typeof(TextBox))[0];
            txtBlock = (TextBlock)ElementFinder.FindChildren((FrameworkElement)rootItem.Header, typeof(TextBlock))[0];

            txtBox.LostFocus -= EndEdit;
            txtBox.KeyUp -= OnEditorKeyDown;
            txtBox.Visibility = Visibility.Collapsed;
            txtBlock.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Only the top-level entries in treeHost.Items are visited. Because Tag is an object, ==
        /// compares references, so only the entry holding the active layer object is bolded.
        /// </summary>
        private void RefreshFontWeights(object sender, EventArgs e)
        {
            foreach (TreeViewItem cont in treeHost.Items)
            {
                FontWeight weight = FontWeights.Normal;
                if (cont.Tag == this.activeDocument.GetActiveLayer())
                {
                    weight = FontWeights.Bold;
                }
                TextBlock val = (TextBlock)ElementFinder.FindChildren((FrameworkElement)cont.Header, typeof(TextBlock))[0];
                val.FontWeight = weight;
            }
        }

        /// <summary>
        /// Each panel event gets one handler; OnNoOp and OnEmptyHandler do nothing.
        /// </summary>
        private void SubscribeEvents()
        {
            this.documentPanel.AddFrameRendered(new EventHandler(OnSaveRequested));
            this.documentPanel.AddPlaybackStarted(new EventHandler(OnNavigatePrevious));
            this.documentPanel.AddVolumeChanged(new EventHandler(OnNavigateNext));
            this.documentPanel.AddSeekRequested(new EventHandler(OnEmptyHandler));
            this.documentPanel.AddPlaybackStopped(new EventHandler(UpdateItemState));
            this.documentPanel.AddPageChanged(new EventHandler(OnRefresh));
            this.documentPanel.AddZoomChanged(new EventHandler(OnNoOp));
            this.documentPanel.AddModeChanged(new EventHandler(OnDocumentClosed));
            this.documentPanel.AddSelectionChanged(new EventHandler(OnDocumentSaved));
            this.documentPanel.AddClosing(new EventHandler(OnDocumentOpened));
            this.documentPanel.AddStatusChanged(new EventHandler(OnSelectionCleared));
            this.documentPanel.AddErrorRaised(new EventHandler(OnSelectionChanged2));
        }

        private void OnSelectionChanged2(object sender, EventArgs e)
        {
            this.LayoutExtensions.Pause();
        }

        private void OnSelectionCleared(object sender, EventArgs e)
        {
            this.LayoutExtensions.Halt();
        }

        private void OnDocumentOpened(object sender, EventArgs e)
        {
            this.LayoutExtensions.Update();
        }

        private void OnDocumentSaved(object sender, EventArgs e)
        {
            // The bounds are updated only when the model is a ModelView.
            this.LayoutExtensions.Begin();
            if (this.canvas.Model is ModelView)
            {
                (this.canvas.Model as ModelView).UpdateBounds();
            }
        }

        private void OnDocumentClosed(object sender, EventArgs e)
        {
            this.LayoutExtensions.Emit();
        }

        private void OnNoOp(object sender, EventArgs e)
        {
        }

        private void OnRefresh(object sender, EventArgs e)
        {
            this.LayoutExtensions.Advance();
        }

        private void UpdateItemState(object sender, EventArgs e)
        {
            if (this.canvas.Model is ModelView)
            {
                this.LayoutExtensions.Restart();
            }
        }

        private void OnEmptyHandler(object sender, EventArgs e)
        {
        }

        private void OnNavigateNext(object sender, EventArgs e)
        {
            // A ContentGrid with a view model pauses that view model and returns. A ModelView
            // applies layout values. A ContentGrid without a view model, or any other model, does
            // nothing.
            if (this.canvas.Model is ContentGrid && this.viewModel != null)
            {
                this.viewModel.Pause();
                return;
            }
            if (this.canvas.Model is ModelView)
            {
                this.LayoutExtensions.ApplyValues();
            }
        }

        private void OnNavigatePrevious(object sender, EventArgs e)
        {
            // This mirrors OnNavigateNext: a ContentGrid with a view model stops it, and a
            // ModelView restarts the layout.
            if (this.canvas.Model is ContentGrid && this.viewModel != null)
            {
                this.viewModel.Stop();
                return;
            }
            if (this.canvas.Model is ModelView)
            {
                this.LayoutExtensions.Restart();
            }
        }

        /// <summary>
        /// A ContentGrid rebuilds part graphics and then starts the view model if one exists. Any
        /// other model rebuilds the layout with BuildLayout(false) and processes slots only while
        /// the layout is animating.
        /// </summary>
        private void OnSaveRequested(object sender, EventArgs e)
        {
            if (this.canvas.Model is ContentGrid)
            {
                RebuildPartGraphics();
                if (this.viewModel != null)
                {
                    this.viewModel.Start();
                }
                return;
            }
            BuildLayout(false);
            if (this.LayoutExtensions.IsAnimating)
            {
                this.LayoutExtensions.ProcessSlots();
            }
        }
    }
}
