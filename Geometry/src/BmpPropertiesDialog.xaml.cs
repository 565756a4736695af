/*
 * Applies, edits and saves main-window settings held in activeScript. InitializeComponent2 picks a
 * tolerance set from the stored unit mode, builds the tolerance pattern, passes the unit to the
 * status bar and tree, then updates a menu header through UpdateHeaderForUnits. OnPageSetupClick2
 * shows the settings pages in a modal editor. On confirmation it writes each page's key/value
 * pairs to SettingsStore2 and page sizes to the views, then calls InitializeComponent2 and
 * reapplies fonts, colors, panel scales and opacities. SaveLayoutSettings writes window, view and
 * label state back and saves the docking layout to the settings folder.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Geometry {
	public partial class MainWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {
		
		private void InitializeComponent2()  {
			// A stored value of 1, which is also the default when nothing is stored, selects Init;
			// any other value selects InitAlternate.
			if (activeScript.GetInt(StringDecoder.DecodeString2(1906432938), 1) == 1) {
				Tolerances.Init();
				Tolerances.Pattern = StringDecoder.DecryptString(1890623946);
				// GetInt is called again on every pass, so the count is the stored number of
				// appended pieces (6 when unset). For example, a stored 3 gives the base plus
				// three pieces, and 0 or a negative value leaves only the base.
				for (int i = 0; i < activeScript.GetInt(StringDecoder.DecodeString6(224053988), 6); i++) {
					Tolerances.Pattern = Tolerances.Pattern + StringDecoder.ResolveString(1017064872);
				}
			} else {
				Tolerances.InitAlternate();
				Tolerances.Pattern = StringDecoder.DecodeString6(224053987);
				for (int i = 0; i < activeScript.GetInt(StringDecoder.DecryptString(1890623947), 8); i++) {
					Tolerances.Pattern = Tolerances.Pattern + StringDecoder.DecodeString(540081851);
				}
			}
			
			// The status bar and tree take the unit of the chosen mode: the stored 1 is
			// Millimeter and 0 is Inch.
			TORVITRO.GraphicsUnit unit = (TORVITRO.GraphicsUnit)activeScript.GetInt(StringDecoder.DecodeString2(1906432938), 1);
			// Each target is updated only when it is set; a null one is skipped instead of
			// throwing.
			if (statusBar != null) {
				statusBar.SetUnits(unit);
			}
			
			if (currentTree != null) {
				currentTree.SetUnits(unit);
			}
			
			UpdateHeaderForUnits();
		}
		
		/// <summary>
		/// The header follows the units reported by dialogService, not the mode stored in
		/// activeScript. Nothing changes while dialogService is null.
		/// </summary>
		private void UpdateHeaderForUnits() {
			if (dialogService != null) {
				if (dialogService.GetUnits() == TORVITRO.GraphicsUnit.Millimeter) {
					aboutMenuItem7.Header = localizer.Translate(StringDecoder.DecryptString(1890623944));
				} else {
					aboutMenuItem7.Header = localizer.Translate(StringDecoder.DecryptString2(687115376));
				}
			}
		}
		
		/// <summary>
		/// Logging is turned off first and auto-save last, with the activeScript save placed before
		/// the docking layout is written.
		/// </summary>
		private void SaveLayoutSettings() {
			AppInfo.EnableLogging(false);
			WindowPlacement.Save(this);
			documentController.SaveState();
			if (documentRouter != null) {
				documentRouter.SaveState();
			}
			int index = 0;
			// Each label is stored under a shared key prefix plus its zero-based position, so
			// three labels produce the suffixes 0, 1 and 2.
			foreach (string label in entryLabels) {
				activeScript.SetValue(StringDecoder.ResolveString(1017064875) + index.ToString(), label);
				index++;
			}
			activeScript.SetValue(StringDecoder.DecodeString4(1467999100), documentView.Scale);
			activeScript.SetValue(StringDecoder.ResolveString(1017064874), dialogService.GetState());
			activeScript.SetValue(StringDecoder.Decrypt(957506406), IsBorderless());
			activeScript.Save();
			dockingManager.SaveLayout(AppInfo.GetSettingsFolder() + StringDecoder.ResolveString(1017064877));
			AppInfo.EnableAutoSave(false);
		}
		
		/// <summary>
		/// pages and titles are parallel lists: every page added is paired with a title at the same
		/// index. Mode 14 leaves out sample entries, app settings and render options, while mode 16
		/// adds text style. For example, mode 14 shows only options, second entries and display
		/// defaults.
		/// </summary>
		private void OnPageSetupClick2(object sender, RoutedEventArgs e) {
			List<IPathElement> pages = new List<IPathElement>();
			List<string> titles = new List<string>();
			OptionsPage optionsPage = new OptionsPage();
			pages.Add(optionsPage);
			titles.Add(localizer.Translate(StringDecoder.DecryptString(1890623945)));
			SecondSampleEntries secondEntries = new SecondSampleEntries();
			pages.Add(secondEntries);
			titles.Add(localizer.Translate(StringDecoder.DecodeString6(224053986)));
			SampleEntries sampleEntries = new SampleEntries();
			if (layoutMode != 14) {
				pages.Add(sampleEntries);
				titles.Add(localizer.Translate(StringDecoder.DecodeString5(1434660666)));
			}
			DisplayDefaults displayDefaults = new DisplayDefaults();
			pages.Add(displayDefaults);
			titles.Add(localizer.Translate(StringDecoder.ResolveString(1017064876)));
			TextStyle textStyle = new TextStyle();
			if (layoutMode == 16) {
				pages.Add(textStyle);
				titles.Add(localizer.Translate(StringDecoder.Decrypt(957506401)));
			}
			AppSettings2 appSettings = new AppSettings2();
			if (layoutMode != 14) {
				appSettings.SetLevel(layoutMode);
				pages.Add(appSettings);
				titles.Add(localizer.Translate(StringDecoder.Decrypt(957506400)));
			}
			RenderOptions renderOptions = new RenderOptions();
			if (layoutMode != 14) {
				pages.Add(renderOptions);
				titles.Add(localizer.Translate(StringDecoder.DecodeString3(1540053245)));
			}
			
			PropertyEditorWindow editor = new PropertyEditorWindow(pages, titles);
			editor.Title = menuItem167.Header.ToString();
			editor.SubscribeValueChanged();
			editor.ShowDialog();
			// DialogResult is nullable, so only an explicit true writes anything back. After a
			// cancel the stored settings stay as they were, but everything from
			// SubscribeEditRequested on still runs.
			if (editor.DialogResult == true) {
				for (int i = 0; i < optionsPage.Count(); i++) {
					SettingsStore2.FieldAccessor.SetValue(optionsPage.GetKey(i), optionsPage.GetValue(i));
				}
				for (int i = 0; i < displayDefaults.Count(); i++) {
					SettingsStore2.FieldAccessor.SetValue(displayDefaults.GetKey(i), displayDefaults.GetValue(i));
				}
				if (layoutMode == 16) {
					for (int i = 0; i < textStyle.Count(); i++) {
						SettingsStore2.FieldAccessor.SetValue(textStyle.GetKey(i), textStyle.GetValue(i));
					}
				}
				// appSettings and renderOptions are written back whatever the layout mode,
				// including mode 14 where they were never shown.
				for (int i = 0; i < appSettings.Count(); i++) {
					SettingsStore2.FieldAccessor.SetValue(appSettings.GetKey(i), appSettings.GetValue(i));
				}
				for (int i = 0; i < renderOptions.Count(); i++) {
					SettingsStore2.FieldAccessor.SetValue(renderOptions.GetKey(i), renderOptions.GetValue(i));
				}
				// Page paper and sizes are read back only after every page's values have been
				// written, so the views get the edited values.
				layerPanel.SetPaper(SettingsStore2.FieldAccessor.GetString(StringDecoder.Decrypt(957506403)));
				layerPanel.SetPageWidth(SettingsStore2.FieldAccessor.GetDouble(StringDecoder.DecodeString5(1434660667)));
				layerPanel.SetPageHeight(SettingsStore2.FieldAccessor.GetDouble(StringDecoder.DecryptString2(687115379)));
				if (layoutInfo != null) {
					layoutInfo.SetPageWidth(SettingsStore2.FieldAccessor.GetDouble(StringDecoder.DecodeString5(1434660660)));
					layoutInfo.SetPageHeight(SettingsStore2.FieldAccessor.GetDouble(StringDecoder.DecryptString2(687115378)));
				}
				// documentView2 is updated only when documentRouter is set; its own null state is
				// not checked.
				if (documentRouter != null) {
					documentView2.SetPageWidth(SettingsStore2.FieldAccessor.GetDouble(StringDecoder.DecodeString5(1434660661)));
					documentView2.SetPageHeight(SettingsStore2.FieldAccessor.GetDouble(StringDecoder.DecryptString2(687115381)));
				}
				secondEntries.Populate();
				sampleEntries.Populate();
			}
			editor.SubscribeEditRequested();
			// Re-runs the mode-dependent tolerance, unit and header setup in case the units
			// setting changed.
			InitializeComponent2();
			
			foreach (ShapeGroup2 layer in statusBar.GetLayers()) {
				foreach (DrawingItem item in layer) {
					if (item.Transform == ElementKind.Text) {
						_ = ((TextLabel)item).IsFrozen;
					} else if (item.Transform == ElementKind.Dimension) {
						_ = ((LabeledDimension)item).Tag;
					} else if (item.Transform == ElementKind.Label) {
						_ = ((LabelShape)item).Width;
					}
				}
			}
			
			FontFamily = new FontFamily(activeScript.GetString(StringDecoder.DecryptString(1890623942), StringDecoder.DecodeString6(224053985)));
			double fontSize = activeScript.GetDouble(StringDecoder.DecodeString2(1906432933), 12d);
			// A zero or negative stored size falls back to 12. The document view is set 1.5
			// smaller, so 12 gives 10.5.
			if (fontSize <= 0d) {
				fontSize = 12d;
			}
			FontSize = fontSize;
			documentView.FontSize = FontSize - 1.5;
			DrawingItem.DefaultColor = activeScript.GetColor(StringDecoder.DecodeString4(1467999099), MotionBridge.ResolveColor(333, 463));
			DrawingItem.HighlightColor = activeScript.GetColor(StringDecoder.DecodeString3(1540053246), BufferBase.ResolveNamedColor(73, 43));
			Shape3D.defaultColor = activeScript.GetColor(StringDecoder.ResolveString(1017064879), BufferBase.ResolveNamedColor(138, 232));
			documentController.ToolPanel.LayoutTransform = new ScaleTransform(activeScript.GetDouble(StringDecoder.Decrypt(957506404), 0.9), activeScript.GetDouble(StringDecoder.DecodeString2(1906432936), 0.9));
			documentController.PalettePanel.LayoutTransform = new ScaleTransform(activeScript.GetDouble(StringDecoder.DecodeString4(1467999102), 0.9), activeScript.GetDouble(StringDecoder.DecodeString5(1434660662), 0.9));
			// The stored factor is scaled by 100 to give the column width in device-independent
			// units, so the default 0.9 gives 90.
			documentController.SideColumn.Width = new GridLength(activeScript.GetDouble(StringDecoder.DecryptString2(687115380), 0.9) * 100d);
			documentController.GridOverlay.Opacity = activeScript.GetDouble(StringDecoder.DecodeString(540081850), 0.7);
			documentController.RulerOverlay.Opacity = activeScript.GetDouble(StringDecoder.DecodeString6(224053984), 0.7);
			// SetInitialized is called only when the current state differs from the stored flag,
			// which defaults to true.
			if (LineEntity.IsInitialized() != activeScript.GetBool(StringDecoder.DecryptString(1890623943), true)) {
				LineEntity.SetInitialized(activeScript.GetBool(StringDecoder.ResolveString(1017064878), true));
			}
			// The stored integer is cast straight to HorizontalAlignment, where the default 0 is
			// Left.
			documentController.ToolPanel.HorizontalAlignment = (System.Windows.HorizontalAlignment)activeScript.GetInt(StringDecoder.DecodeString5(1434660665), 0);
			if (layoutMode != 14) {
				SetPanelVisibility(activeScript.GetBool(StringDecoder.DecodeString6(224053989), true));
			}
			ApplyDockLayout();
			activeScript.Save();
			
			string dataFolder = activeScript.GetString(StringDecoder.DecodeString(540081849), AppInfo.GetDataFolder());
			// A different stored data folder makes the current folder's contents be copied there
			// with the status bar suspended, then the app switches to that folder, shows a
			// message, sets KeyInputBinder and closes the window.
			if (dataFolder != AppInfo.GetDataFolder()) {
				statusBar.Suspend();
				FileHelper.CopyDirectory(AppInfo.GetDataFolder(), dataFolder, true);
				AppInfo.SetDataFolder(dataFolder);
				statusBar.Resume();
				MessageBox.Show(localizer.Translate(StringDecoder.DecodeString3(1540053247)), captionText);
				KeyInputBinder = true;
				Close();
			}
		}
		
		/// <summary>
		/// Prepares a path under the application folder, then refreshes the editor, and the source
		/// list view when sourceList is set, before writing a log entry.
		/// </summary>
		private void OnPrintClick(object sender, RoutedEventArgs e) {
			FileHelper.Prepare(AppInfo.GetAppFolder() + StringDecoder.DecodeString(540081848));
			documentController.GetEditor().Refresh();
			if (sourceList != null) {
				sourceList.GetView().Refresh();
			}
			Logger2.Write(new object[] { StringDecoder.ResolveString(1017064849) });
		}
	}
}
