/*
 * Switches the main window between a drawing mode built on documentTree, editorSession and
 * editorSettings, and a draft mode built on breakpointList, compilerHost and toolPanel. Each
 * switch unhooks handlers from the outgoing compileService, reassigns activeTask and
 * compileService, hooks the new service, swaps the panel content, rebuilds the lists from the
 * active layers and sheets, and flips the menu items tied to each mode. Layer handlers move so
 * that the active tree's layers get edit subscriptions while the other tree's layers get document
 * subscriptions. TryStartDrawing builds the dock manager once and returns false only right after
 * building it.
 */
namespace Geometry {
    using System;
    using System.Windows;
    using System.Windows.Media;

	public partial class MainWindow2 : System.Windows.Window, System.Windows.Markup.IComponentConnector {
		/// <summary>
		/// Enters drawing mode, or does nothing if it is already active. The guard returns early
		/// only when documentTree is the active task and the panel already holds editorSession, so
		/// a repeated call does not stack handlers or rebuild the lists.
		/// </summary>
		private void RefreshDrawingState() {
			if (this.activeTask != null && this.activeTask == this.documentTree) {
				if (this.editorSession != null) {
					if (PririTra.Script.Arc.GetContent(this.documentPanel, 659, 726) == this.editorSession) {
						return;
					}
				}
			}
			// Runs before activeTask and compileService are reassigned, so it acts on the outgoing
			// mode's service; SubscribeViewportEvents below runs after the swap and acts on
			// editorSettings.
			this.SubscribeSheetEvents();
			this.activeTask = this.documentTree;
			this.compileService = this.editorSettings;
			this.cadScript.Draft = true;
			this.SubscribeViewportEvents();
			global::Geometry.ShapeGroup.SetContent(this.documentPanel, this.editorSession, 384, 466);
			global::Geometry.NumericComparer.ActivateContent(this.documentPanel, 858, 869);
			this.autoRecoveryService.ClearItems();
			this.documentTree.Activate();
			this.editorSettings.ResetCells();
			this.documentTree.RefreshView();
			this.autoRecoveryService.SetWorkbook((Workbook)this.editorSettings);
			this.LoadSheetsAndGroups();
			// These visibilities mirror the ones in RefreshDraftState item by item: drawing mode
			// shows every item here except groupMenuItem and lineEndingMenuItem9. A menu item
			// added to one list needs its opposite value in the other.
			global::Geometry.ConicSegment.SetVisibility(this.zoomOutMenuItem, System.Windows.Visibility.Visible, 779, 872);
			global::Geometry.ConicSegment.SetVisibility(this.groupMenuItem, System.Windows.Visibility.Collapsed, 1019, 920);
			global::Geometry.ConicSegment.SetVisibility(this.lineEndingMenuItem9, System.Windows.Visibility.Collapsed, 44, 79);
			global::Geometry.ConicSegment.SetVisibility(this.lineEndingMenuItem1, System.Windows.Visibility.Visible, 784, 883);
			global::Geometry.ConicSegment.SetVisibility(this.encodingMenuItem4, System.Windows.Visibility.Visible, 563, 592);
			global::Geometry.ConicSegment.SetVisibility(this.encodingMenuItem5, System.Windows.Visibility.Visible, 464, 435);
			global::Geometry.ConicSegment.SetVisibility(this.closeMenuItem, System.Windows.Visibility.Visible, 869, 774);
			global::Geometry.ConicSegment.SetVisibility(this.closeMenuItem4, System.Windows.Visibility.Visible, 774, 869);
			global::Geometry.ConicSegment.SetVisibility(this.closeMenuItem2, System.Windows.Visibility.Visible, 3, 96);
			global::Geometry.ConicSegment.SetVisibility(this.lineEndingSeparator, System.Windows.Visibility.Visible, 264, 363);
			global::Geometry.ConicSegment.SetVisibility(this.fileOpenMenuItem, System.Windows.Visibility.Visible, 805, 838);
			// breakpointList may be null, so the draft tree is unhooked only when it exists; its
			// layers stop tracking add and remove and each existing layer is passed to
			// SubscribeDocumentEvents.
			if (this.breakpointList != null) {
				this.cadScript.Cad3D = this.breakpointList;
				this.breakpointList.GetLayers().RemoveItemAddedHandler(new ItemsChangedHandler(this.SubscribeEditEvents));
				this.breakpointList.GetLayers().RemoveItemRemovedHandler(new ItemsChangedHandler(this.SubscribeDocumentEvents));
				foreach (Layer3 layer in this.breakpointList.GetLayers()) {
					this.SubscribeDocumentEvents(this.breakpointList, layer);
				}
			}
			// From here on, a layer added to documentTree goes to SubscribeEditEvents and a
			// removed one goes to SubscribeDocumentEvents; the loop gives layers that already
			// exist the same edit subscription.
			this.documentTree.GetLayers().AddItemAddedHandler(new ItemsChangedHandler(this.SubscribeEditEvents));
			this.documentTree.GetLayers().AddItemRemovedHandler(new ItemsChangedHandler(this.SubscribeDocumentEvents));
			foreach (Layer3 layer in this.documentTree.GetLayers()) {
				this.SubscribeEditEvents(this.documentTree, layer);
			}
		}
		
		/// <summary>
		/// Enters draft mode with the same early-return guard keyed on breakpointList and
		/// compilerHost. Unlike drawing mode it starts the script engine first and dereferences
		/// documentTree without a null check.
		/// </summary>
		private void RefreshDraftState() {
			if (this.activeTask != null && this.activeTask == this.breakpointList) {
				if (this.compilerHost != null) {
					if (PririTra.Script.Arc.GetContent(this.documentPanel, 314, 383) == this.compilerHost) {
						return;
					}
				}
			}
			this.StartScriptEngine();
			this.SubscribeSheetEvents();
			this.activeTask = this.breakpointList;
			this.compileService = this.toolPanel;
			this.SubscribeViewportEvents();
			global::Geometry.ShapeGroup.SetContent(this.documentPanel, this.compilerHost, 986, 904);
			global::Geometry.NumericComparer.ActivateContent(this.documentPanel, 436, 395);
			this.debugSession.ClearItems();
			this.breakpointList.Activate();
			this.toolPanel.ResetCells();
			this.breakpointList.RefreshView();
			this.debugSession.SetWorkbook((Workbook)this.toolPanel);
			this.LoadSheetsAndGroups();
			global::Geometry.ConicSegment.SetVisibility(this.zoomOutMenuItem, System.Windows.Visibility.Collapsed, 906, 1001);
			global::Geometry.ConicSegment.SetVisibility(this.groupMenuItem, System.Windows.Visibility.Visible, 782, 877);
			global::Geometry.ConicSegment.SetVisibility(this.lineEndingMenuItem9, System.Windows.Visibility.Visible, 816, 851);
			global::Geometry.ConicSegment.SetVisibility(this.lineEndingMenuItem1, System.Windows.Visibility.Collapsed, 32, 67);
			global::Geometry.ConicSegment.SetVisibility(this.encodingMenuItem4, System.Windows.Visibility.Collapsed, 571, 600);
			global::Geometry.ConicSegment.SetVisibility(this.encodingMenuItem5, System.Windows.Visibility.Collapsed, 174, 205);
			global::Geometry.ConicSegment.SetVisibility(this.closeMenuItem, System.Windows.Visibility.Collapsed, 890, 793);
			global::Geometry.ConicSegment.SetVisibility(this.closeMenuItem4, System.Windows.Visibility.Collapsed, 402, 497);
			global::Geometry.ConicSegment.SetVisibility(this.closeMenuItem2, System.Windows.Visibility.Collapsed, 330, 297);
			global::Geometry.ConicSegment.SetVisibility(this.lineEndingSeparator, System.Windows.Visibility.Collapsed, 645, 742);
			global::Geometry.ConicSegment.SetVisibility(this.fileOpenMenuItem, System.Windows.Visibility.Collapsed, 760, 667);
			// The mirror image of the layer handoff in RefreshDrawingState: documentTree's layers
			// are moved to document subscriptions before breakpointList's layers get edit
			// subscriptions.
			this.documentTree.GetLayers().RemoveItemAddedHandler(new ItemsChangedHandler(this.SubscribeEditEvents));
			this.documentTree.GetLayers().RemoveItemRemovedHandler(new ItemsChangedHandler(this.SubscribeDocumentEvents));
			foreach (Layer3 layer in this.documentTree.GetLayers()) {
				this.SubscribeDocumentEvents(this.documentTree, layer);
			}
			if (this.breakpointList != null) {
				this.cadScript.Cad3D = this.breakpointList;
				// Draft stays true if breakpointList is null, because this assignment sits inside
				// the null check.
				this.cadScript.Draft = false;
				this.breakpointList.GetLayers().AddItemAddedHandler(new ItemsChangedHandler(this.SubscribeEditEvents));
				this.breakpointList.GetLayers().AddItemRemovedHandler(new ItemsChangedHandler(this.SubscribeDocumentEvents));
				foreach (Layer3 layer in this.breakpointList.GetLayers()) {
					this.SubscribeEditEvents(this.breakpointList, layer);
				}
				if (this.toolPanel != null) {
					// Only draft mode attaches OnToolSelectionChanged to toolPanel; nothing in
					// RefreshDrawingState detaches it.
					this.toolPanel.AddSelectionChangedHandler(new System.EventHandler(this.OnToolSelectionChanged));
				}
			}
		}
		
		/// <summary>
		/// Called while compileService still points at the outgoing mode's service. It wires
		/// document events, runs UnsubscribeEvents, and then changes that service's handlers if it
		/// is not null.
		/// </summary>
		private void SubscribeSheetEvents() {
			this.WireDocumentEvents();
			this.UnsubscribeEvents();
			if (this.compileService != null) {
				this.compileService.AddItemRemovedHandler(new StateChangeEventHandler(this.OnSheetAdded));
				this.compileService.RemoveItemChangedHandler(new StateChangeEventHandler(this.FocusSelectedItem));
				this.compileService.RemoveItemAddedHandler(new StateChangeEventHandler(this.OnSheetRemoved));
			}
		}
		
		/// <summary>
		/// Called after compileService points at the new service. It disables dockHost, picks the
		/// active drawing target, and then changes the new service's handlers.
		/// </summary>
		private void SubscribeViewportEvents() {
			this.dockHost.SetEnabled(false);
			this.RegisterDrawingServices();
			if (this.compileService != null) {
				this.compileService.AddItemChangedHandler(new StateChangeEventHandler(this.OnSheetAdded));
				this.compileService.RemoveItemRemovedHandler(new StateChangeEventHandler(this.FocusSelectedItem));
				this.compileService.AddItemAddedHandler(new StateChangeEventHandler(this.OnSheetRemoved));
			}
		}
		
		/// <summary>
		/// Rebuilds the three lists from scratch, so it needs activeTask and compileService set and
		/// non-null; both callers assign them first.
		/// </summary>
		private void LoadSheetsAndGroups() {
			global::Geometry.SceneView.ClearCollection(this.scriptList.GetItems(), 943, 930);
			global::Geometry.SceneView.ClearCollection(this.documentContext.GetItems(), 486, 491);
			global::Geometry.SceneView.ClearCollection(this.contentHost.GetTreeItems(), 65, 76);
			foreach (Layer3 layer in this.activeTask.GetLayers()) {
				this.BuildListItem(this.activeTask, layer);
			}
			// Each sheet is replayed through OnSheetAdded with a fresh event argument carrying it
			// as Payload, followed by one AddOperationItem per element, so the lists match what
			// live events would have built.
			foreach (OperationList sheet in this.compileService.Sheets2()) {
				StateChangeEventArgs args = new StateChangeEventArgs();
				args.Payload = sheet;
				this.OnSheetAdded(this.compileService, args);
				foreach (ShapeElement element in sheet) {
					this.AddOperationItem(this.compileService, new PageLoadedEventArgs(sheet, element));
				}
			}
			this.activeTask.Activate();
			this.compileService.ResetCells();
		}
		
		/// <summary>
		/// Creates contentHost and scriptList on first use. The stored flag then picks one of them
		/// as activeTarget; when the choice changes, the previous target's handlers are undone
		/// first: UnsubscribeEvents for scriptList, WireDocumentEvents for contentHost.
		/// </summary>
		private void RegisterDrawingServices() {
			if (this.contentHost == null) {
				this.contentHost = new ScriptPanel();
			}
			if (this.scriptList == null) {
				this.scriptList = new ItemPickerView();
			}
			if (this.settingsStore.GetBool(global::Geometry.StringDecoder.DecryptString(428063217), true)) {
				if (this.activeTarget == this.scriptList) {
					this.UnsubscribeEvents();
				}
				this.InitializeHandlers();
				this.activeTarget = this.contentHost;
				return;
			}
			if (this.activeTarget == this.contentHost) {
				this.WireDocumentEvents();
			}
			this.SubscribeEvents();
			this.activeTarget = this.scriptList;
		}
		
		/// <summary>
		/// Applies the layout only when isClosing was set, then always clears the flag, so one set
		/// flag yields at most one ApplyLayout.
		/// </summary>
		private void OnRenderCompleted(object sender, System.EventArgs e) {
			if (this.isClosing) {
				this.layoutManager.ApplyLayout();
			}
			this.isClosing = false;
		}
		
		/// <summary>
		/// Returns true if the dock manager already exists or if building it failed; in the failure
		/// case the window shows a message and closes. It returns false only on the call that has
		/// just built it.
		/// </summary>
		private bool TryStartDrawing() {
			this.ShowDocument(this.documentContent);
			if (this.dockManager != null) {
				return true;
			}
			try {
				this.dockManager = new CalculatorWindow();
				this.dockManager.SetViewModel(this.documentOptions);
				this.dockManager.LoadSettingValues();
				this.dockManager.IsMuted = false;
				// Both scale factors and the toolbar row height come from settings; with a stored
				// factor of 0.9 the row is 0.9 * 40 = 36 units high.
				global::Geometry.MainWindow.SetLayoutTransform(this.dockManager.FilterBorder, new System.Windows.Media.ScaleTransform(this.settingsStore.GetDouble(global::Geometry.StringDecoder.DecodeString3(1596659492), 0.9), this.settingsStore.GetDouble(global::Geometry.StringDecoder.DecodeString(1390533382), 0.9)), 493, 473);
				global::Geometry.StateChangeEventArgs.SetRowHeight(this.dockManager.ToolbarRow, new System.Windows.GridLength(this.settingsStore.GetDouble(global::Geometry.StringDecoder.DecryptString(428063198), 0.9) * 40d), 442, 492);
				global::Geometry.ShapeGroup.SetContent(this.documentContent, this.dockManager, 551, 629);
				this.WireDockEvents();
				this.dockManager.ApplyLocalizedText();
				global::Geometry.FileLogger.Write(new object[] { global::Geometry.StringDecoder.DecodeText(1401822998) });
				global::Geometry.NumericComparer.ActivateContent(this.documentContent, 29, 34);
				global::Geometry.XmlPostClient.Refresh(this.dockManager, 344, 305);
				this.dockManager.AttachEventHandlers();
				this.UpdateLayerVisibility();
				// IsMuted is false while the manager is set up and turns true once handlers are
				// attached. It goes back to false only if dockHost has a current camera, which is
				// added to the view model's cameras.
				this.dockManager.IsMuted = true;
				if (this.dockHost != null && this.dockHost.GetCurrentCamera() != null) {
					this.documentOptions.GetCameras().Add(this.dockHost.GetCurrentCamera());
					this.dockManager.IsMuted = false;
				}
			}
			catch {
				System.Windows.MessageBox.Show(this.localizer.Translate(global::Geometry.StringDecoder.DecryptString2(920046680)), this.appTitle2, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
				this.Close();
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Re-activates the document panel's content without changing the mode.
		/// </summary>
		private void OnDrawingRequested(object sender, System.EventArgs e) {
			global::Geometry.NumericComparer.ActivateContent(this.documentPanel, 226, 221);
		}
	}
}
