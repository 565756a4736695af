/*
 * Handles the window's layer tree. It renames the root tree item through an inline text box,
 * attaches and detaches the window's handlers on the content host and the active task, and keeps a
 * tree item for each layer with child items for its shapes. Each new layer's item is appended to
 * the tree, and a shape's parent item is looked up by the layer's index in the task's Parts, so
 * tree order must follow Parts order. InitializeHandlers and WireDocumentEvents mirror each other
 * and are meant to be called as a pair.
 */
namespace Geometry
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Windows.Media;

	public partial class MainWindow2 : Window, System.Windows.Markup.IComponentConnector
	{
		// Enter/Escape
		private void OnEditKeyDown(object sender, KeyEventArgs e)
		{
			TextBox textBox = (TextBox)sender;
			// Uses the first TextBlock in the root item's header, so the header template must
			// contain at least one.
			TextBlock textBlock = (TextBlock)ElementSearch.FindDescendantsOfType((FrameworkElement)this.treeRootItem.Header, typeof(TextBlock))[0];

			if (e.Key == Key.Return)
			{
				// The root item's Tag is either a ShapeElement or is cast to OperationList; any
				// other Tag type throws an InvalidCastException at that cast.
				if (this.treeRootItem.Tag is ShapeElement)
				{
					ShapeElement shape = (ShapeElement)this.treeRootItem.Tag;
					// The shape is renamed, and its label updated, only when the typed text
					// differs from the value IsReady returns.
					if (shape.IsReady() != textBox.Text)
					{
						shape.SetName(textBox.Text);
						textBlock.Text = textBox.Text;
					}
				}
				else
				{
					OperationList operations = (OperationList)this.treeRootItem.Tag;
					if (operations.Name() != textBox.Text)
					{
						// A name that already exists in the sheets is rejected with an error box
						// and the list keeps its old name, but the edit still ends below.
						if (this.compileService.Sheets2().ContainsName(textBox.Text))
						{
							MessageBox.Show(this.localizer.Translate((object)StringDecoder.DecryptString(428063144)).Replace(StringDecoder.DecryptString(428062822), textBox.Text), appTitle2, MessageBoxButton.OK, MessageBoxImage.Hand);
						}
						else
						{
							operations.Name(textBox.Text);
							textBlock.Text = textBox.Text;
						}
					}
				}
				// Return and Escape both end the edit, but Escape applies nothing. Other keys
				// leave the text box open.
				this.EndEdit(sender, new RoutedEventArgs());
			}
			else if (e.Key == Key.Escape)
			{
				this.EndEdit(sender, new RoutedEventArgs());
			}
		}

		private void ToggleEditMode(object sender, RoutedEventArgs e)
		{
			// Ends inline editing: the root header's text box loses its focus and key handlers and
			// is collapsed, and the TextBlock label is shown again.
			TextBox textBox = (TextBox)ElementSearch.FindDescendantsOfType((FrameworkElement)this.treeRootItem.Header, typeof(TextBox))[0];
			TextBlock textBlock = (TextBlock)ElementSearch.FindDescendantsOfType((FrameworkElement)this.treeRootItem.Header, typeof(TextBlock))[0];

			textBox.LostFocus -= new RoutedEventHandler(this.EndEdit);
			textBox.KeyUp -= new KeyEventHandler(this.OnEditKeyDown2);
			textBox.Visibility = Visibility.Collapsed;
			textBlock.Visibility = Visibility.Visible;
		}

		private void InitializeHandlers()
		{
			// Clears the host's background, then routes the host's command and selection events
			// and the tree's KeyUp to this window's handlers.
			this.contentHost.Background = null;
			this.contentHost.AddRunRequested(new EventHandler(this.AddNewPage));
			this.contentHost.AddStopRequested(new EventHandler(this.RebuildEntries));
			this.contentHost.AddRefreshRequested(new EventHandler(this.ConfirmAndReload));
			this.contentHost.AddSaveRequested(new EventHandler(this.OnMoveItemDown));
			this.contentHost.AddExportRequested(new EventHandler(this.OnMoveItemUp));
			this.contentHost.AddSelectionChanged(new EventHandler(this.OnTreeSelectionChanged));
			this.contentHost.ScriptTree.KeyUp += new KeyEventHandler(this.OnTreeKeyDown);
			this.contentHost.AddHelpRequested(new EventHandler(this.OnLoadedRefresh));

			// Task subscriptions are made only when a task is active. The layer list's add and
			// remove notifications drive CreateTreeItem and MoveFocus.
			if (this.activeTask != null)
			{
				this.activeTask.Parts.AddItemAddedHandler(new ItemsChangedHandler(this.CreateTreeItem));
				this.activeTask.Parts.AddItemRemovedHandler(new ItemsChangedHandler(this.MoveFocus));
				this.activeTask.Rebuilt += new EventHandler(this.OnRebuildTree);
				this.activeTask.Changed += new EventHandler(this.OnDocumentSelectionChanged);
			}

			// ActiveChanged is attached only after RefreshLayout returns, so HighlightSelectedItem
			// does not run for activity changes raised during the layout refresh.
			this.RefreshLayout();

			if (this.activeTask != null)
			{
				this.activeTask.ActiveChanged += new EventHandler(this.HighlightSelectedItem);
			}
		}

		private void WireDocumentEvents()
		{
			// Detaches the handlers that InitializeHandlers attached, each through its matching
			// Remove call or -= operator.
			this.contentHost.RemoveRunRequested(new EventHandler(this.AddNewPage));
			this.contentHost.RemoveStopRequested(new EventHandler(this.RebuildEntries));
			this.contentHost.RemoveRefreshRequested(new EventHandler(this.ConfirmAndReload));
			this.contentHost.RemoveSaveRequested(new EventHandler(this.OnMoveItemDown));
			this.contentHost.RemoveExportRequested(new EventHandler(this.OnMoveItemUp));
			this.contentHost.RemoveSelectionChanged(new EventHandler(this.OnTreeSelectionChanged));
			this.contentHost.ScriptTree.KeyUp -= new KeyEventHandler(this.OnTreeKeyDown);

			if (this.activeTask != null)
			{
				this.activeTask.Parts.RemoveItemAddedHandler(new ItemsChangedHandler(this.CreateTreeItem));
				this.activeTask.Parts.RemoveItemRemovedHandler(new ItemsChangedHandler(this.MoveFocus));
				this.activeTask.Rebuilt -= new EventHandler(this.OnRebuildTree);
				this.activeTask.Changed -= new EventHandler(this.OnDocumentSelectionChanged);

				// Each layer also loses the Added and Removed handlers that CreateTreeItem
				// attached. Its Refreshed and Changed handlers are not detached here.
				foreach (Layer3 layer in this.activeTask.Parts)
				{
					layer.Added -= new ShapeEventHandler(this.BuildNodeMenu);
					layer.Removed -= new ShapeEventHandler(this.OnRemoveSelectedItem);
				}
			}

			if (this.activeTask != null)
			{
				this.activeTask.ActiveChanged -= new EventHandler(this.HighlightSelectedItem);
			}
		}

		private void SetSelectedNode(object node)
		{
			// Compares references, so RefreshDocument runs only for a different node; node must be
			// null or a BaseRecordSource, or the cast throws.
			if ((object)this.activeScript != (object)(BaseRecordSource)node)
			{
				this.RefreshDocument((BaseRecordSource)node, false);
			}
		}

		private void CreateTreeItem(object sender, Layer3 layer)
		{
			// Every new layer gets its shape and refresh handlers before its tree item exists.
			layer.Refreshed += new EventHandler(this.RefreshTree);
			layer.Added += new ShapeEventHandler(this.BuildNodeMenu);
			layer.Removed += new ShapeEventHandler(this.OnRemoveSelectedItem);
			layer.Changed += new ShapeEventHandler(this.OnLayerNodesRefreshed);

			TreeViewItem item = new TreeViewItem();
			item.Tag = layer;
			item.Header = this.BuildLayerItemElement(layer);
			item.SizeChanged += new SizeChangedEventHandler(this.OnItemSizeChanged);

			// Appending keeps each item at the same index as its layer in Parts only when layers
			// are added at the end of Parts.
			this.contentHost.GetTreeItems().Add((object)item);
		}

		// Size changed - document
		private void OnItemSizeChanged(object sender, SizeChangedEventArgs e)
		{
			TreeViewItem item = (TreeViewItem)sender;
			// Takes the first Border in the item, then the first Border inside that, and sets its
			// width to its height to make it square; a height of 16 gives a width of 16.
			Border border = (Border)ElementSearch.FindDescendantsOfType(item, typeof(Border))[0];
			border = (Border)ElementSearch.FindDescendantsOfType(border, typeof(Border))[0];
			border.Width = border.ActualHeight;
		}

		private void RefreshTree(object sender, EventArgs e)
		{
			// Selecting null and then the layer forces RefreshDocument to run, because
			// SetSelectedNode skips the call when the node is already active.
			if ((object)this.activeScript == (object)(Layer3)sender)
			{
				this.SetSelectedNode(null);
				this.SetSelectedNode((Layer3)sender);
			}

			Layer3 layer = (Layer3)sender;

			// Finds the first item tagged with this layer. One named border takes the layer's fill
			// colour, and the other is shown only while the layer is locked.
			foreach (TreeViewItem item in this.contentHost.GetTreeItems())
			{
				if (item.Tag != (object)layer)
				{
					continue;
				}

				Border border = (Border)ElementSearch.FindNamedElement(item, StringDecoder.DecryptString3(871140047));
				border.BorderBrush = new SolidColorBrush(layer.FillColor);
				border = (Border)ElementSearch.FindNamedElement(item, StringDecoder.DecodeText(1401823018));
				border.Visibility = layer.IsLocked ? Visibility.Visible : Visibility.Collapsed;
				break;
			}
		}

		private void MoveFocus(object sender, Layer3 layer)
		{
			layer.Added -= new ShapeEventHandler(this.BuildNodeMenu);
			layer.Removed -= new ShapeEventHandler(this.OnRemoveSelectedItem);
			layer.Changed -= new ShapeEventHandler(this.OnListReordered);

			// Removes the layer's item and selects the item before it. Removing item 2 selects
			// item 1; removing item 0 leaves nothing selected.
			for (int index = 0; index < this.contentHost.ScriptTree.Items.Count; index++)
			{
				TreeViewItem item = (TreeViewItem)this.contentHost.ScriptTree.Items[index];
				if (item.Tag != (object)layer)
				{
					continue;
				}

				this.contentHost.GetTreeItems().RemoveAt(index);
				index--;
				if (index >= 0)
				{
					((TreeViewItem)this.contentHost.ScriptTree.Items[index]).IsSelected = true;
					((TreeViewItem)this.contentHost.ScriptTree.Items[index]).Focus();
				}
				return;
			}
		}

		private void BuildNodeMenu(object sender, ShapeEventArgs e)
		{
			TreeViewItem item = new TreeViewItem();
			item.Tag = e.GetShape();

			string resourceKey = StringDecoder.DecodeString2(417595829);
			double width = 10d;
			double height = 10.5;

			// The shape kind picks the icon resource key and size, with a default of 10 by 10.5.
			// Kinds 0–2 use 5 by 7.5, kind 6 uses 2 by 5, and kinds 8 and 9 share a key at 5 by 5.
			// Kinds 12 and 14–17 keep width 10 with height 11.5. Unlisted kinds take kind 12's key
			// at the default size.
			switch (e.GetShape().GetAnchor())
			{
				case (ShapeKind)0:
					resourceKey = StringDecoder.DecodeString(1390533397);
					width = 5d;
					height = 7.5;
					break;
				case (ShapeKind)1:
					resourceKey = StringDecoder.ResolveCachedString(1265196721);
					width = 5d;
					height = 7.5;
					break;
				case (ShapeKind)2:
					resourceKey = StringDecoder.DecodeString4(978986667);
					width = 5d;
					height = 7.5;
					break;
				case (ShapeKind)3:
					resourceKey = StringDecoder.DecryptString(428063145);
					break;
				case (ShapeKind)4:
					resourceKey = StringDecoder.DecryptString4(1188681283);
					break;
				case (ShapeKind)5:
					resourceKey = StringDecoder.DecodeText(1401823019);
					break;
				case (ShapeKind)6:
					resourceKey = StringDecoder.DecryptString2(920046619);
					width = 2d;
					height = 5d;
					break;
				case (ShapeKind)8:
				case (ShapeKind)9:
					resourceKey = StringDecoder.DecodeString(1390533396);
					width = 5d;
					height = 5d;
					break;
				case (ShapeKind)12:
					resourceKey = StringDecoder.DecodeText(1401823020);
					height = 11.5;
					break;
				case (ShapeKind)14:
					resourceKey = StringDecoder.DecryptString(428063150);
					height = 11.5;
					break;
				case (ShapeKind)15:
					resourceKey = StringDecoder.DecryptString3(871140046);
					height = 11.5;
					break;
				case (ShapeKind)16:
					resourceKey = StringDecoder.DecodeString(1390533399);
					height = 11.5;
					break;
				case (ShapeKind)17:
					resourceKey = StringDecoder.DecryptString2(920046618);
					height = 11.5;
					break;
				default:
					resourceKey = StringDecoder.DecodeText(1401823020);
					break;
			}

			// The parent item is found by the layer's position in Parts, so this relies on tree
			// order matching Parts order.
			int layerIndex = this.activeTask.Parts.IndexOf(e.GetContext());
			TreeViewItem parent = (TreeViewItem)this.contentHost.ScriptTree.Items[layerIndex];

			// A child item is added only while the parent has fewer children than maxUndoLevels.
			// Past that cap the shape gets no tree item, but it can still be selected below.
			if (parent.Items.Count < this.maxUndoLevels)
			{
				Button template = (Button)this.contentHost.Resources[resourceKey];
				item.Header = (object)this.BuildPageCard(e.GetShape().GetName(), (UIElement)template.Content, width, height);
				parent.Items.Add((object)item);
			}

			// Unless isDirty3 is set, the task's selection is replaced by the new shape alone.
			if (!this.isDirty3)
			{
				this.activeTask.ClearSelection();
				this.activeTask.SelectItem(e.GetShape());
			}
		}
	}
}
