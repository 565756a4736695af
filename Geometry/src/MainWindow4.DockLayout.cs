/*
 * Sets up the main window's AvalonDock workspace. CreateDockContents creates the docking manager
 * in row 1 of contentGrid, builds each dockable and document content with a title from
 * documentManager.GetText, and wires their events before calling CreateWorkspace and BuildLayout.
 * BuildDockLayout fills a fixed pane tree with those same fields, so it relies on
 * CreateDockContents having run first. TryRestoreLayout restores from a layout string written to
 * the settings folder and falls back to BuildDockLayout on any exception. Menu handlers switch the
 * language or load and save layout files, and UpdateViewMenuState keeps editor focus and viewport
 * menu checks in step with the active content.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.IO;
using System.Management;
using AvalonDock;
using Microsoft.Win32;
using Geometry;

namespace Geometry {
	
	public partial class MainWindow4 : Window {
		
		/// <summary>
		/// Adds one checkable item per language under checkedItemsMenuItem. The Tag carries the
		/// language string that OnMenuItemClick reads back, and an item is checked only when its
		/// Tag equals the current language.
		/// </summary>
		void BuildMenuItems() {
			object[] languages = this.documentManager.GetLanguages().ToArray();
			for (int i = 0; i < languages.Length; i++) {
				// The cast throws InvalidCastException if GetLanguages yields a non-string
				// element.
				string language = (string)languages[i];
				var child5 = new MenuItem();
				child5.Name = StringDecoder.DecodeString5(1122166318) + language;
				child5.Header = language;
				child5.Tag = language;
				child5.Click += new RoutedEventHandler(this.OnMenuItemClick);
				this.checkedItemsMenuItem.Items.Add(child5);
				// With as string, a non-string Tag becomes null and matches only a null current
				// language.
				child5.IsChecked = child5.Tag as string == this.documentManager.GetLanguage();
			}
		}
		
		/// <summary>
		/// Stores the clicked item's Tag as the language value in appController, then reruns layout
		/// initialisation and menu visibility so the new language takes effect. This handler
		/// expects the sender to be a MenuItem.
		/// </summary>
		void OnMenuItemClick(object sender, RoutedEventArgs e) {
			this.appController.SetValue(StringDecoder.DecodeString2(673209840), (sender as MenuItem).Tag);
			this.InitializeLayout();
			this.UpdateMenuVisibility();
		}
		
		void OnOpenLayoutClick(object sender, RoutedEventArgs e) {
			var dialog = new OpenFileDialog();
			dialog.Filter = StringDecoder.DecodeString5(1122166319);
			dialog.InitialDirectory = AppPaths.GetDocumentsPath() + StringDecoder.DecodeString3(1419167603);
			// The folder is created before the dialog opens, so the dialog can start there even on
			// first use.
			if (!Directory.Exists(dialog.InitialDirectory))
				Directory.CreateDirectory(dialog.InitialDirectory);
			// ShowDialog returns a nullable bool, so comparing with true treats both cancel
			// (false) and null as no choice.
			if (dialog.ShowDialog() == true)
				this.dockingManager.RestoreLayout(dialog.FileName);
		}
		
		void OnSaveLayoutClick(object sender, RoutedEventArgs e) {
			var dialog = new SaveFileDialog();
			dialog.Filter = StringDecoder.ResolveString(1296867203);
			dialog.InitialDirectory = AppPaths.GetDocumentsPath() + StringDecoder.DecryptString(65597038);
			if (!Directory.Exists(dialog.InitialDirectory))
				Directory.CreateDirectory(dialog.InitialDirectory);
			if (dialog.ShowDialog() == true)
				this.dockingManager.SaveLayout(dialog.FileName);
		}
		
		/// <summary>
		/// Replaces any layout file in the settings folder with the stored layout string, then
		/// restores the docking manager from it. The bare catch sends every failure, whether in
		/// writing the file or in restoring the layout, to the hand-built layout instead.
		/// </summary>
		void TryRestoreLayout() {
			string defaultLayout = StringDecoder.Decode(1825513747);
			try {
				string layoutPath = AppPaths.GetSettingsPath() + StringDecoder.DecodeString3(1419167602);
				if (File.Exists(layoutPath))
					File.Delete(layoutPath);
				File.WriteAllText(layoutPath, defaultLayout);
				this.dockingManager.RestoreLayout(layoutPath);
			} catch {
				this.BuildDockLayout();
			}
		}
		
		/// <summary>
		/// The content objects are kept in fields and reused. WPF lets an element have only one
		/// logical parent, so each one is first detached by clearing the old panes' Items. Only two
		/// levels are cleared: direct children and the children of nested ResizingPanels.
		/// </summary>
		void BuildDockLayout() {
			if (this.dockingManager.Content != null && this.dockingManager.Content is ResizingPanel) {
				var oldPanel = (ResizingPanel)this.dockingManager.Content;
				foreach (UIElement child in oldPanel.Children) {
					if (child is DocumentPane)
						((DocumentPane)child).Items.Clear();
					if (child is DockablePane)
						((DockablePane)child).Items.Clear();
					if (child is ResizingPanel) {
						foreach (UIElement inner in ((ResizingPanel)child).Children) {
							if (inner is DocumentPane)
								((DocumentPane)inner).Items.Clear();
							if (inner is DockablePane)
								((DockablePane)inner).Items.Clear();
						}
					}
				}
				// Removes the emptied panes themselves, leaving the old root panel empty.
				oldPanel.Children.Clear();
			}
			
			// Resulting tree: documentsPane on the left, and on the right a vertical stack of
			// upperPane, which holds seven contents as tabs, above lowerPane, which holds
			// outputPanel2.
			var horizontalPanel = new ResizingPanel();
			horizontalPanel.Orientation = Orientation.Horizontal;
			var verticalPanel = new ResizingPanel();
			verticalPanel.Orientation = Orientation.Vertical;
			var upperPane = new DockablePane();
			var lowerPane = new DockablePane();
			var documentsPane = new DocumentPane();
			// If any Add throws, the message is logged and Content keeps its previous value, which
			// after the clearing above is an empty panel.
			try {
				documentsPane.Items.Add(this.documentPane);
				upperPane.Items.Add(this.toolboxPanel);
				upperPane.Items.Add(this.outputPanel);
				upperPane.Items.Add(this.DockableDrawer);
				upperPane.Items.Add(this.leftPane);
				upperPane.Items.Add(this.DockPanelState);
				upperPane.Items.Add(this.consolePane);
				upperPane.Items.Add(this.DialogProvider);
				lowerPane.Items.Add(this.outputPanel2);
				verticalPanel.Children.Add(upperPane);
				verticalPanel.Children.Add(lowerPane);
				horizontalPanel.Children.Add(documentsPane);
				horizontalPanel.Children.Add(verticalPanel);
				// Content is assigned last, so only a fully built tree is ever installed.
				this.dockingManager.Content = horizontalPanel;
			} catch (Exception ex) {
				Logger.Write(ex.Message);
			}
		}
		
		void ShowDocument(DocumentContent content) {
			content.Show(this.dockingManager);
		}
		
		void CreateDockContents() {
			// The language is set before any GetText call below, so every title uses it. The
			// stored value is read from appController, with languageName passed along in the same
			// call.
			this.documentManager.SetLanguage(this.appController.GetValue(StringDecoder.DecodeString5(1122166312), this.languageName));
			this.dockingManager = new DockingManager();
			Grid.SetRow(this.dockingManager, 1);
			this.contentGrid.Children.Add(this.dockingManager);
			
			// Each script engine gets its own Logger instance as a variable, and each gets its own
			// editor control bound to that script.
			this.pythonScript = new PythonScript();
			this.pythonScript.SetVariable(StringDecoder.DecodeString4(877434271), new Logger());
			this.DockPanelState = new DockableContent();
			this.DockPanelState.Name = StringDecoder.DecryptString(65597039);
			this.DockPanelState.Title = this.documentManager.GetText(StringDecoder.DecodeString4(877434270));
			this.DockPanelState.Show(this.dockingManager);
			this.OutputLog = new ScriptEditorControl();
			this.OutputLog.SetScript(this.pythonScript);
			
			this.rubyScript = new TORVITRO.Script.RubyScript();
			this.rubyScript.SetVariable(StringDecoder.DecryptString(65597036), new Logger());
			this.consolePane = new DockableContent();
			this.consolePane.Name = StringDecoder.DecodeString5(1122166313);
			this.consolePane.Title = this.documentManager.GetText(StringDecoder.DecryptString(65597037));
			this.consolePane.Show(this.dockingManager);
			this.clipboardCache = new ScriptEditorControl();
			this.clipboardCache.SetScript(this.rubyScript);
			
			this.documentPane = new DocumentContent();
			this.documentPane.Name = StringDecoder.ResolveString(1296867202);
			this.documentPane.Title = this.documentManager.GetText(StringDecoder.DecodeString2(673209843));
			// The main document cannot be closed by the user.
			this.documentPane.IsCloseable = false;
			this.ShowDocument(this.documentPane);
			
			// documentContent is named and wired here but is not shown here, unlike the dockable
			// panels.
			this.documentContent = new DocumentContent();
			this.documentContent.Name = StringDecoder.ResolveString(1296867201);
			this.documentContent.Title = this.documentManager.GetText(StringDecoder.DecodeString2(673209842));
			this.documentContent.IsActiveDocumentChanged += new EventHandler(this.OnDocumentActivated);
			
			this.toolboxPanel = new DockableContent();
			this.toolboxPanel.Name = StringDecoder.ResolveString3(1195819808);
			this.toolboxPanel.Title = this.documentManager.GetText(StringDecoder.DecodeString5(1122166314));
			this.toolboxPanel.Show(this.dockingManager);
			this.toolboxPanel.StateChanged += new RoutedEventHandler(this.UpdateWindowMenuChecks);
			
			this.DialogProvider = new DockableContent();
			this.DialogProvider.Name = StringDecoder.ResolveString3(1195819811);
			this.DialogProvider.Title = this.documentManager.GetText(StringDecoder.DecodeString5(1122166315));
			this.DialogProvider.Show(this.dockingManager);
			this.DialogProvider.StateChanged += new RoutedEventHandler(this.UpdateWindowMenuChecks);
			
			this.outputPanel2 = new DockableContent();
			this.outputPanel2.Name = StringDecoder.ResolveString3(1195819810);
			this.outputPanel2.Title = this.documentManager.GetText(StringDecoder.DecodeString5(1122166324));
			this.outputPanel2.Show(this.dockingManager);
			this.outputPanel2.StateChanged += new RoutedEventHandler(this.UpdateWindowMenuChecks);
			
			this.documentContent2 = new DocumentContent();
			this.documentContent2.Name = StringDecoder.ResolveString3(1195819813);
			this.documentContent2.Title = this.documentManager.GetText(StringDecoder.DecodeString5(1122166352));
			this.documentContent2.IsVisibleChanged += new DependencyPropertyChangedEventHandler(this.OnVisibilityChanged);
			
			this.outputPanel = new DockableContent();
			this.outputPanel.Name = StringDecoder.Decode(1825513746);
			this.outputPanel.Title = this.documentManager.GetText(StringDecoder.DecodeString(1266591632));
			// This handler is subscribed before Show, unlike the panels above, so any StateChanged
			// raised during Show reaches OnRefreshTimerStart.
			this.outputPanel.StateChanged += new RoutedEventHandler(this.OnRefreshTimerStart);
			this.outputPanel.Show(this.dockingManager);
			
			this.dockingManager.Loaded += new RoutedEventHandler(this.OnWindowLoaded);
			this.dockingManager.ActiveDocumentChanged += new EventHandler(this.OnActiveDocumentChanged);
			this.dockingManager.ActiveContentChanged += new EventHandler(this.OnActiveContentChanged);
			
			this.leftPane = new DockableContent();
			this.leftPane.Name = StringDecoder.DecodeString4(877434269);
			this.leftPane.Title = this.documentManager.GetText(StringDecoder.ResolveString3(1195819812));
			this.leftPane.Show(this.dockingManager);
			this.leftPane.StateChanged += new RoutedEventHandler(this.UpdateWindowMenuChecks);
			
			this.DockableDrawer = new DockableContent();
			this.DockableDrawer.Name = StringDecoder.DecodeString4(877434268);
			this.DockableDrawer.Title = this.documentManager.GetText(StringDecoder.ResolveString3(1195819815));
			this.DockableDrawer.Show(this.dockingManager);
			this.DockableDrawer.StateChanged += new RoutedEventHandler(this.UpdateWindowMenuChecks);
			
			// These run only after every content field above has been assigned.
			this.CreateWorkspace();
			this.BuildLayout();
		}
		
		void OnActiveContentChanged(object sender, EventArgs e) {
			this.UpdateViewMenuState();
		}
		
		/// <summary>
		/// First moves focus to the editor that matches the active panel. Without a changeTracker
		/// it stops there, leaving the viewport menu items as they were.
		/// </summary>
		void UpdateViewMenuState() {
			if (this.dockingManager.ActiveContent == this.toolboxPanel)
				this.ShowScriptTarget(null, false);
			if (this.dockingManager.ActiveContent == this.DialogProvider)
				this.ShowScriptTarget(null, false);
			if (this.dockingManager.ActiveContent == this.documentContent2)
				this.scriptEditor.Focus();
			if (this.dockingManager.ActiveContent == this.outputPanel)
				this.codeEditor.Focus();
			if (this.changeTracker == null)
				return;
			
			// documentPane counts only when the tracker is not empty, while documentContent always
			// counts. For example, with an empty tracker and documentPane active, control goes to
			// the else branch and the breakpoints item is hidden.
			if ((this.dockingManager.ActiveContent == this.documentPane && !this.changeTracker.IsEmpty())
				|| this.dockingManager.ActiveContent == this.documentContent) {
				// A null target returns before any menu change. A non-null target that is not an
				// OrbitCamera makes the cast throw.
				var camera = (OrbitCamera)this.ResolveTarget();
				if (camera == null)
					return;
				// The two items are exclusive: MinScale true checks paperSpace and unchecks
				// newViewport, and false does the reverse.
				this.newViewportMenuItem.IsChecked = !camera.MinScale;
				this.paperSpaceMenuItem.IsChecked = camera.MinScale;
				this.breakpointsMenuItem.Visibility = Visibility.Visible;
			} else if (this.changeTracker.IsEmpty()) {
				this.breakpointsMenuItem.Visibility = Visibility.Collapsed;
			}
		}
		
		void OnActiveDocumentChanged(object sender, EventArgs e) {
		}
	}
}
