/*
 * Manages two editor panes, one for script definitions (scriptEditor) and one for the generated
 * output file (codeEditor), plus the run that produces that output. Loading either pane detaches
 * its change handler while text is set, so only user edits raise its flag: isDirty2 for
 * scriptEditor, isDrawingLocked for codeEditor. A visibility or refresh event then starts a 100 ms
 * one-shot DispatcherTimer whose tick asks whether to save when the flag is set. isEditing and
 * isClosing suppress that timer while a pane is being filled. RefreshOpenDocuments removes
 * duplicate module names from documentStore before rebuilding menus.
 */
#pragma warning disable 3021, 1591, 1570, 1573, 1572, 1587
using System;
using System.IO;
using System.Windows.Media;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Diagnostics;
namespace Geometry {
	public partial class MainWindow4 : Window {
		
		private void OnEditDefinitionClick(object sender, RoutedEventArgs e) {
			ScriptHost script;
			// isEditing stays true while the pane is shown and activated, so OnVisibilityChanged
			// returns early and schedules no save prompt for this load.
			isEditing = true;
			script = GetSelectedDefinition();
			if (script != null) {
				bookmarks.SetSource(script.SourcePath());
				// The handler is detached before SetText and reattached after, so loading a
				// definition's source does not set isDirty2.
				WindowHelper.RemoveTextChangedHandler(scriptEditor, new EventHandler(MarkDirty), 868, 852);
				GeometrySerializer.SetText(scriptEditor, script.Source(), 1017, 899);
				PointMath.AddTextChangedHandler(scriptEditor, new EventHandler(MarkDirty), 645, 726);
				AssimpModel.ApplyElementMetadata(scriptEditor, script, 741, 700);
				ItemEventArgs.SetHighlighting(scriptEditor, FormatHelper.GetHighlightingDefinition(TextOverlay.GetNamedColor(289, 355), StringDecoder.ResolveString(1296867206), 146, 216), 304, 373);
				ViewportBase.SetLineNumbers(scriptEditor, true, 497, 405);
				documentContent2.Show(dockingManager);
				// The title is a translated label, a second fixed string and the script title
				// joined in that order.
				documentContent2.Title = documentManager.Translate(StringDecoder.DecryptString(65597046)) + StringDecoder.DecryptString(65597047) + script.Title();
				documentContent2.Activate();
			}
			isEditing = false;
		}
		
		private void MarkDirty(object sender, EventArgs e) {
			isDirty2 = true;
		}
		
		private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e) {
			DispatcherTimer timer;
			// Visibility changes raised during OnEditDefinitionClick are ignored here.
			if (isEditing) return;
			UpdateWindowMenuChecks(sender, null);
			timer = new DispatcherTimer();
			EventRegistry.AddTickHandler(timer, new EventHandler(OnAutoSaveTick), 535, 595);
			// The tick handler stops its own timer, so each visibility change gives at most one
			// delayed check.
			timer.Interval = DialogResultReader.FromMilliseconds(100.0, 164, 191);
			timer.Start();
		}
		
		/// <summary>
		/// Runs once per timer, then activates documentPane whatever the outcome.
		/// </summary>
		private void OnAutoSaveTick(object sender, EventArgs e) {
			ScriptHost script;
			global::Geometry.ScriptRunner runner;
			DocumentPane2 pane;
			string question;
			DocumentPane2 target;
			((DispatcherTimer)sender).Stop();
			if (isDirty2) {
				// The editor's Tag decides what to offer: a ScriptHost tag leads to a save into
				// the pane path, a ScriptRunner tag to a save prompt named after its module.
				if (CastHelper.GetTag(scriptEditor, 229, 201) is ScriptHost) {
					script = (ScriptHost)CastHelper.GetTag(scriptEditor, 928, 908);
					if (FontFactory.ShowMessage(this, TextFormatter.Replace(documentManager.Translate(StringDecoder.DecodeString5(1122166327)), StringDecoder.DecodeString5(1122166705), script.Title(), 205, 165), Title, MessageBoxButton.YesNo, MessageBoxImage.Question, 497, 461) == MessageBoxResult.Yes
						&& CastHelper.GetTag(scriptEditor, 727, 763) is DocumentPane2) {
						pane = (DocumentPane2)CastHelper.GetTag(scriptEditor, 927, 947);
						KeyBinder.WriteAllText(pane.Path(), EditorTextAccess.GetText(scriptEditor, 276, 327), 291, 313);
						// After a confirmed save the exporter is reloaded and the highlight menu
						// rebuilt, so they reflect the written file.
						exporter.Reload();
						BuildHighlightMenu();
					}
				}
				if (CastHelper.GetTag(scriptEditor, 168, 132) is global::Geometry.ScriptRunner) {
					runner = (global::Geometry.ScriptRunner)CastHelper.GetTag(scriptEditor, 415, 435);
					if (Drill2.MatchesName(runner.Title, EditorTextAccess.GetText(scriptEditor, 217, 138), 351, 376)) {
						question = documentManager.Translate(StringDecoder.Decode(1825513774)).Replace(StringDecoder.Decode(1825513623), runner.ModuleName);
						if (MessageBox.Show(this, question, runner.ModuleName, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes
							&& scriptEditor.Tag is DocumentPane2) {
							target = (DocumentPane2)scriptEditor.Tag;
							File.WriteAllText(target.Path(), scriptEditor.Text);
						}
					}
				}
				// The flag is cleared whether the user answered Yes or No, so the same edits are
				// not prompted for again.
				isDirty2 = false;
			}
			documentPane.Activate();
		}
		
		private void OnOpenDocumentClick(object sender, RoutedEventArgs e) {
			ScriptHost script;
			string line;
			// Only one generator run at a time: a second click while viewModel is running logs a
			// message and returns.
			if (viewModel != null && viewModel.IsRunning) {
				Logger.Write(new object[] { documentManager.Translate(StringDecoder.DecodeString3(1419167496)) });
				return;
			}
			script = GetSelectedDefinition();
			if (script == null) return;
			activeDocument.WriteLine(script.Title());
			BorderHelper2.SetEnabled(outputPanel, false, 807, 834);
			Initializer.Pause(1000);
			try {
				viewModel = new PostGenerator(changeTracker, script, arvRegistry);
				viewModel.SetHost(DocumentController);
				// IsCoolantOn is true only when the script header equals one fixed string.
				viewModel.IsCoolantOn = MeshBuilder.StringEquals(script.Header(), StringDecoder.DecodeString5(1122166320), 970, 993);
				viewModel.Start();
				line = viewModel.OutputLine;
				activeDocument.WriteLine(line);
				// This loop runs on the UI thread; DoEvents keeps the window responsive while the
				// generator works, and each time MatchesName accepts the new OutputLine it is
				// written to activeDocument.
				while (viewModel.IsRunning) {
					Initializer.DoEvents();
					if (Drill2.MatchesName(viewModel.OutputLine, line, 630, 593)) {
						line = viewModel.OutputLine;
						activeDocument.WriteLine(line);
					}
				}
				activeDocument.Complete();
				if (PageSelectionWindow.GetVisibility(outputPanel, 833, 784) == Visibility.Visible
					&& ScriptEditorWindow.FileExists(changeTracker.GetOutputPath(), 472, 503)) {
					consoleView.SetSource(changeTracker.GetOutputPath());
					GeometrySerializer.SetText(codeEditor, LogViewer.ReadTextFile(changeTracker.GetOutputPath(), AppPaths.DefaultEncoding(), 518, 544), 551, 605);
					// Clears any isDrawingLocked state that loading the output text into
					// codeEditor may have raised through OnFileChanged, so no save prompt follows.
					isDrawingLocked = false;
					ModelView.SetTitle(outputPanel, PathHelper.GetFileName(changeTracker.GetOutputPath()), 190, 131);
					ViewportBase.SetLineNumbers(codeEditor, true, 894, 794);
				}
			} finally {
				// The finally block re-enables outputPanel and loads any existing output into
				// LayoutExtensions even when the generator throws.
				BorderHelper2.SetEnabled(outputPanel, true, 257, 356);
				if (File.Exists(changeTracker.GetOutputPath())) {
					LayoutExtensions.LoadText(File.ReadAllText(changeTracker.GetOutputPath(), AppPaths.DefaultEncoding()));
				}
				activeDocument.Complete();
			}
		}
		
		private void OnSettingsClick(object sender, RoutedEventArgs e) {
			RebuildPartGraphics();
		}
		
		private void OnHelpClick(object sender, RoutedEventArgs e) {
			// If the output directory exists it is opened; otherwise a process is started from a
			// formatted string built with the application base directory.
			if (ScriptListDialog.DirectoryExists(changeTracker.GetOutputDirectory(), 3, 30)) {
				ReportClient.StartProcess(changeTracker.GetOutputDirectory(), 171, 196);
				return;
			}
			Process.Start(appController.Format(StringDecoder.DecodeString3(1419167499), AppPaths.GetBaseDirectory() + StringDecoder.DecodeString3(1419167498)));
		}
		
		private void OpenDocument(object sender, RoutedEventArgs e) {
			string path;
			if (changeTracker == null) return;
			path = changeTracker.GetOutputPath();
			// isClosing makes OnRefreshTimerStart return early while the output pane is loaded and
			// shown.
			isClosing = true;
			if (ScriptEditorWindow.FileExists(path, 359, 328)) {
				consoleView.SetSource(path);
				// Detaching OnFileChanged around SetText keeps the load from setting
				// isDrawingLocked.
				WindowHelper.RemoveTextChangedHandler(codeEditor, new EventHandler(OnFileChanged), 558, 542);
				GeometrySerializer.SetText(codeEditor, LogViewer.ReadTextFile(path, AppPaths.DefaultEncoding(), 696, 670), 519, 637);
				PointMath.AddTextChangedHandler(codeEditor, new EventHandler(OnFileChanged), 970, 921);
				// The file path is attached to codeEditor here; OnReloadTick later reads it back
				// from the Tag to know where to save.
				AssimpModel.ApplyElementMetadata(codeEditor, path, 301, 372);
				codeEditor.ShowLineNumbers = true;
				outputPanel.Show(dockingManager);
				outputPanel.Title = PathHelper.GetFileName(path);
				outputPanel.Activate();
			}
			isClosing = false;
		}
		
		private void OnFileChanged(object sender, EventArgs e) {
			isDrawingLocked = true;
		}
		
		private void OnRefreshTimerStart(object sender, RoutedEventArgs e) {
			DispatcherTimer timer;
			if (isClosing) return;
			UpdateWindowMenuChecks(sender, null);
			timer = new DispatcherTimer();
			EventRegistry.AddTickHandler(timer, new EventHandler(OnReloadTick), 456, 396);
			timer.Interval = DialogResultReader.FromMilliseconds(100.0, 93, 70);
			timer.Start();
		}
		
		private void OnReloadTick(object sender, EventArgs e) {
			string path;
			((DispatcherTimer)sender).Stop();
			// Only user edits after the last load set isDrawingLocked; on Yes the editor text is
			// written back to the path in the Tag.
			if (isDrawingLocked) {
				path = (string)CastHelper.GetTag(codeEditor, 113, 93);
				if (ArcShape2.ShowMessage(TextFormatter.Replace(documentManager.Translate(StringDecoder.ResolveString2(2082973960)), StringDecoder.ResolveString2(2082973935), path, 770, 874), Title, MessageBoxButton.YesNo, MessageBoxImage.Question, 126, 56) == MessageBoxResult.Yes) {
					File.WriteAllText(path, EditorTextAccess.GetText(codeEditor, 748, 703));
				}
				// Cleared whatever the answer, so declining discards the pending prompt.
				isDrawingLocked = false;
			}
			documentPane.Activate();
		}
		
		/// <summary>
		/// These handlers clear the pending flags so the next timer tick shows no prompt.
		/// </summary>
		private void OnReloadDismissed(object sender, EventArgs e) {
			isDrawingLocked = false;
		}
		
		private void OnSaveDismissed(object sender, EventArgs e) {
			isDirty2 = false;
		}
		
		private void OnReloadCancelled(object sender, EventArgs e) {
			isDrawingLocked = false;
		}
		
		private void OnSaveCancelled(object sender, EventArgs e) {
			isDirty2 = false;
		}
		
		private void OnOptionsDialogClick(object sender, RoutedEventArgs e) {
			MainWindow2 dialog = new MainWindow2(LayoutExtensions);
			dialog.ShowDialog();
			// The refresh runs after the modal dialog closes and only when documentPanel exists.
			if (documentPanel != null) documentPanel.RequestRefresh();
		}
		
		private void OnSaveClick(object sender, RoutedEventArgs e) {
			// When the output file exists, LayoutExtensions is reloaded from it before the layout
			// is rebuilt; otherwise the current state is used.
			if (ScriptEditorWindow.FileExists(changeTracker.GetOutputPath(), 531, 572)) {
				LayoutExtensions.LoadText(LogViewer.ReadTextFile(changeTracker.GetOutputPath(), AppPaths.DefaultEncoding(), 147, 181));
			}
			BuildLayout(true);
		}
		
		private void OnDocumentChanged(object sender, EventArgs e) {
			// The editor text is parsed into LayoutExtensions and written back from ToText, then
			// OpenDocument reloads the pane from the output path on disk.
			LayoutExtensions.LoadText(EditorTextAccess.GetText(codeEditor, 13, 94));
			GeometrySerializer.SetText(codeEditor, LayoutExtensions.ToText(), 386, 504);
			OpenDocument(null, null);
		}
		
		private void RefreshOpenDocuments() {
			// Leading entries are removed from the export menu while the first one is a MenuItem;
			// everything from the first other item onward stays.
			while (ElementGroup.GetItemAt(MainWindow.GetItems(attributeExportMenuItem, 425, 487), 0, 754, 756) is MenuItem) {
				Line2.RemoveItemAt(MainWindow.GetItems(attributeExportMenuItem, 838, 776), 0, 816, 779);
			}
			ItemSection.ClearItems(MainWindow.GetItems(attributeImportMenuItem, 649, 711), 63, 46);
			ItemSection.ClearItems(MainWindow.GetItems(StatusReporter, 771, 845), 357, 372);
			// Whenever two entries share a ModuleName the later one is removed and first = -1
			// restarts the scan at 0; for names A, B, A the entry at index 2 goes and the list
			// ends as A, B, so the earliest copy is kept.
			for (int first = 0; first < documentStore.Count; first++) {
				for (int second = 0; second < documentStore.Count; second++) {
					if (first == second) continue;
					if (MeshBuilder.StringEquals(documentStore[first].ModuleName, documentStore[second].ModuleName, 891, 848)) {
						documentStore.RemoveAt(second);
						first = -1;
						break;
					}
				}
			}
			// Each remaining runner is announced once, after the duplicates are gone.
			foreach (global::Geometry.ScriptRunner runner in documentStore) {
				NotifyScriptCreated(runner);
			}
		}
		
		private void OnWatchedFileChanged(object sender, FileSystemEventArgs e) {
		}
		
		/// <summary>
		/// Returns the index of the first Separator; both a separator at index 0 and no separator
		/// at all return 0.
		/// </summary>
		private int CountMenuItemsBeforeSeparator(MenuItem menu) {
			for (int index = 0; index < menu.Items.Count; index++) {
				if (ElementGroup.GetItemAt(MainWindow.GetItems(menu, 725, 667), index, 715, 717) is Separator) return index;
			}
			return 0;
		}
	}
}
