/*
 * Handles the window's undo and redo through colorThemeManager, which exposes CanUndo, CanRedo,
 * Undo, BeginBatch and EndBatch. UpdateWindowTitle opens a batch and UpdateItemStates closes it,
 * refreshing two menu items and, when a setting allows, regenerating flagged elements.
 * CommitChanges and RevertChanges bracket an apply by setting and clearing isApplying.
 * SaveDocument runs one Undo with history and tree updates suspended. It then uses the
 * changedNodes and closedDocuments lists to re-link moved nodes and rebuild the selection.
 */
namespace Geometry {
	public partial class MainWindow2 : System.Windows.Window, System.Windows.Markup.IComponentConnector {
		/// <summary>
		/// Re-links a node's references after an undo. Each stored reference is looked up again in
		/// the host canvas by its Z order, so the node points at the live node in that slot rather
		/// than the stored one. Group kinds swap their whole child list and also call Invalidate.
		/// Measure, folder and angular nodes only reset their one or two links before Finish.
		/// </summary>
		private void RebuildNodeChildren(PathNode node) {
			if (node.GetAnchor() == ShapeKind.MeshGroup) {
				var tagged = (MeshGroup)node.GetTag();
				System.Collections.Generic.List<PathNode> children = new System.Collections.Generic.List<PathNode>();
				// Builds the new list first and clears the old one afterwards, because the loop
				// reads from the list being replaced.
				foreach (PathNode child in ((MeshGroup)node).IsRedrawPending()) {
					children.Add(node.GetHostCanvas().FindNode(child.GetZOrder(), true));
				}
				((MeshGroup)node).IsRedrawPending().Clear();
				((MeshGroup)node).AddChildren(children);
				node.Finish();
				node.Invalidate();
			} else if (node.GetAnchor() == ShapeKind.Group) {
				var tagged = (ShapeGroup2)node.GetTag();
				System.Collections.Generic.List<PathNode> children = new System.Collections.Generic.List<PathNode>();
				foreach (PathNode child in ((ShapeGroup2)node).IsRedrawPending()) {
					children.Add(node.GetHostCanvas().FindNode(child.GetZOrder(), true));
				}
				((ShapeGroup2)node).IsRedrawPending().Clear();
				((ShapeGroup2)node).AddChildren(children);
				node.Finish();
				node.Invalidate();
			} else if (node.GetAnchor() == ShapeKind.Sketch) {
				var tagged = (Sketch)node.GetTag();
				System.Collections.Generic.List<PathNode> children = new System.Collections.Generic.List<PathNode>();
				foreach (PathNode child in ((Sketch)node).IsRedrawPending()) {
					children.Add(node.GetHostCanvas().FindNode(child.GetZOrder(), true));
				}
				((Sketch)node).IsRedrawPending().Clear();
				((Sketch)node).AddItems(children);
				node.Finish();
				node.Invalidate();
			} else if (node.GetAnchor() == ShapeKind.Measure) {
				var tagged = (MeasureAnnotation)node.GetTag();
				((MeasureAnnotation)node).SetFirstElement(node.GetHostCanvas().FindNode(((MeasureAnnotation)node).IsInitialized().GetZOrder(), true));
				((MeasureAnnotation)node).SetSecondElement(node.GetHostCanvas().FindNode(((MeasureAnnotation)node).IsRedrawPending().GetZOrder(), true));
				node.Finish();
			} else if (node.GetAnchor() == ShapeKind.Folder) {
				var tagged = (FolderNode)node.GetTag();
				((FolderNode)node).SetElement(node.GetHostCanvas().FindNode(((FolderNode)node).IsInitialized().GetZOrder(), true));
				node.Finish();
			} else if (node.GetAnchor() == ShapeKind.AngularDimension) {
				var tagged = (AngularDimension)node.GetTag();
				((AngularDimension)node).SetStartEdge(node.GetHostCanvas().FindNode(((AngularDimension)node).GetSharedScale().GetZOrder(), true));
				((AngularDimension)node).SetEndEdge(node.GetHostCanvas().FindNode(((AngularDimension)node).IsOutlineVisible().GetZOrder(), true));
				node.Finish();
			}
		}
		private void UpdateItemStates(object sender, System.EventArgs e) {
			this.colorThemeManager.EndBatch();
			// Undo and redo availability can change once a batch closes, so the two menu items are
			// refreshed here.
			BaseTool.SetIsEnabled(this.helpManualMenuItem, this.colorThemeManager.CanUndo, 702, 674);
			BaseTool.SetIsEnabled(this.checkUpdatesMenuItem, this.colorThemeManager.CanRedo, 818, 814);
			if (this.isDirty3) {
				return;
			}
			// The setting defaults to true when it is absent, so regeneration runs unless it has
			// been turned off.
			if (PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.DecodeString3(1596659321), true)) {
				foreach (OperationList sheet in this.compileService.Sheets2()) {
					foreach (ShapeElement element in sheet) {
						// Only elements whose ClearConnectors call returns true are regenerated.
						if (element.ClearConnectors()) {
							element.Regenerate();
						}
					}
				}
			}
		}
		private void UpdateWindowTitle(object sender, System.EventArgs e) {
			if (!ShapeFileImporter.MatchesAffix(Title, StringDecoder.DecryptString3(871139852), 449, 506)) {
				Title = PageEnumerator.JoinText(Title, StringDecoder.DecodeString2(417595853), 575, 567);
			}
			// Opens the batch that UpdateItemStates closes with EndBatch.
			this.colorThemeManager.BeginBatch();
		}
		private void OnNewMenuClick(object sender, System.Windows.RoutedEventArgs e) {
			this.LoadDocument();
		}
		private void OnSaveMenuClick(object sender, System.Windows.RoutedEventArgs e) {
			this.SaveDocument();
		}
		private void RefreshMenuState() {
			BaseTool.SetIsEnabled(this.helpManualMenuItem, this.colorThemeManager.CanUndo, 217, 197);
			BaseTool.SetIsEnabled(this.checkUpdatesMenuItem, this.colorThemeManager.CanRedo, 98, 126);
			BaseTool.SetIsEnabled(this.editorSession.saveButton, this.colorThemeManager.CanUndo, 731, 711);
			// Sets the stop button directly, unlike the other three controls, which go through
			// BaseTool.SetIsEnabled.
			this.editorSession.StopButton.IsEnabled = this.colorThemeManager.CanRedo;
		}
		private void CommitChanges(object sender, System.EventArgs e) {
			// isApplying stays true until RevertChanges clears it, so these two handlers are
			// expected to run as a pair.
			this.isApplying = true;
			foreach (PathNode node in this.documentTree.GetNodes()) {
				((IChartContainer)node).Commit();
			}
			foreach (OperationList sheet in this.editorSettings.Sheets2()) {
				foreach (ShapeElement element in sheet) {
					element.Commit();
				}
			}
		}
		private void RevertChanges(object sender, System.EventArgs e) {
			foreach (PathNode node in this.documentTree.GetNodes()) {
				((IChartContainer)node).Revert();
			}
			foreach (OperationList sheet in this.editorSettings.Sheets2()) {
				foreach (ShapeElement element in sheet) {
					element.Revert();
				}
			}
			this.isApplying = false;
			// Refreshes only when exactly one item is selected. With zero or several selected, no
			// document is refreshed.
			if (this.activeTask.Selected.Count == 1) {
				this.RefreshDocument(this.activeTask.Selected[0], false);
			}
		}
		public void SaveDocument() {
			// With nothing to undo, returns before any state changes.
			if (!this.colorThemeManager.CanUndo) {
				return;
			}
			this.isApplying = true;
			this.activeTask.History.SetEnabled(false);
			// Saves the previous update flag so it can be restored later, rather than forcing
			// updates back on.
			bool wasUpdateEnabled = this.documentTree.IsUpdateEnabled();
			this.documentTree.SetUpdateEnabled(false);
			// Both lists are cleared before Undo, so afterwards they hold only the entries added
			// during this call.
			this.changedNodes.Clear();
			this.closedDocuments.Clear();
			this.colorThemeManager.Undo();
			this.RefreshMenuState();
			this.activeTask.OnActivated();
			foreach (PathNode node in this.changedNodes) {
				this.RebuildNodeChildren(node);
			}
			System.Collections.Generic.List<PathNode> selection = new System.Collections.Generic.List<PathNode>();
			foreach (PathNode node in this.closedDocuments) {
				if (node == null) {
					continue;
				}
				if (node.GetIsVisible()) {
					selection.Add(node);
				}
				// A node that is not yet initialized is finished before it is hidden.
				if (!node.IsInitialized()) {
					node.Finish();
				}
				node.SetIsVisible(false);
			}
			this.activeTask.ClearSelection();
			this.activeTask.SelectRange(selection);
			// Restored only after re-linking and selection changes, so the tree sees one settled
			// state.
			this.documentTree.SetUpdateEnabled(wasUpdateEnabled);
			this.activeTask.Invalidate();
			this.activeTask.History.SetEnabled(true);
			this.activeTask.RaiseUpdated();
			this.documentTree.RefreshView();
			this.isApplying = false;
			// Refreshes the last entry of closedDocuments, after isApplying has been cleared.
			if (this.closedDocuments.Count > 0) {
				this.RefreshDocument(this.closedDocuments[this.closedDocuments.Count - 1], false);
			}
		}
	}
}
