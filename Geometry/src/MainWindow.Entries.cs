/*
 * Handles the main window's startup and shutdown chores. It copies entry files from a user folder
 * into the data folder and offers two single-choice dialogs: one picks the interface language, the
 * other writes one of two settings. It applies stored appearance and layout settings and tears
 * services down when the window closes. ManageEntries and ApplyLayout both read or write settings
 * through activeScript and then call InitializeComponent2 to reapply them. OnClosing saves state,
 * may offer to save the modified document, and then either terminates the process early or shuts
 * services down in sequence before the base handler runs.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Management;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Serialization;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;

namespace Geometry
{
	public partial class MainWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector
	{
		/// <summary>
		/// Creates a subfolder under the data path if it is missing, then copies every file from a
		/// folder under the user path into the data path under the same file name. If the user
		/// folder does not exist, nothing is copied.
		/// </summary>
		private void ImportEntries()
		{
			if (!Vector3Extensions.DirectoryExists(SyntaxColorizer.ConcatStrings(AppInfo.GetDataPath(), StringDecoder.DecodeString6(224053994), 1016, 992), 195, 141))
			{
				DrillToolpath2.CreateDirectory(SyntaxColorizer.ConcatStrings(AppInfo.GetDataPath(), StringDecoder.DecodeString4(1467998976), 806, 830), 36, 29);
			}
			if (!Vector3Extensions.DirectoryExists(SyntaxColorizer.ConcatStrings(AppInfo.GetUserPath(), StringDecoder.DecryptString2(687115385), 42, 50), 94, 16))
				return;
			string[] files = SplineShape.GetFileNames(SyntaxColorizer.ConcatStrings(AppInfo.GetUserPath(), StringDecoder.DecryptString(1890623955), 886, 878), 173, 191);
			for (int index = 0; index < files.Length; index++)
			{
				string file = files[index];
				string name = PathHelper2.GetFileName(file);
				// The target path is built by plain concatenation of the data path, a separator
				// string and the bare file name, so any subfolder structure in the source is
				// flattened.
				FileHelper.CopyFile(file, AppInfo.GetDataPath() + StringDecoder.DecodeString2(1906432942) + name);
			}
		}

		/// <summary>
		/// currentFileName is reset before the hasChanges check, so it changes even when the method
		/// returns without showing the dialog.
		/// </summary>
		private void ChooseEntry()
		{
			this.currentFileName = StringDecoder.DecodeString5(1434660674);
			if (!this.hasChanges)
				return;
			KeyboardToolWindow window = new KeyboardToolWindow();
			MainWindow3.SetContent(window.TitleLabel, StringDecoder.DecodeString6(224053993), 345, 290);
			ItemComparer.SetVisibility(window.CancelButton, System.Windows.Visibility.Collapsed, 620, 596);
			// Each language is added to the box, and any whose text contains the current culture's
			// native name is selected; when several match, the last one wins because
			// SetSelectedValue runs on each match.
			object[] languages = this.localizer.GetLanguages().ToArray();
			for (int index = 0; index < languages.Length; index++)
			{
				string language = (string)languages[index];
				Position3D.AddItem(AppSettings2.GetItems(window.SelectionBox, 740, 646), language, 485, 500);
				if (ArcSegment.StringContains(VertexBufferManager2.ReadSource(GCodeParser.GetCultureNativeName(this.culture, 556, 581), 1020, 930), VertexBufferManager2.ReadSource(language, 369, 303), 518, 540))
				{
					ConicSurface.SetSelectedValue(window.SelectionBox, language, 539, 520);
				}
			}
			// With no match, the first entry is chosen so the index read after the dialog is not
			// negative, provided the language list is not empty.
			if (window.SelectionBox.SelectedIndex < 0)
				window.SelectionBox.SelectedIndex = 0;
			// The dialog's return value is ignored; with Cancel collapsed, the current selection
			// is always taken as the answer.
			window.ShowDialog();
			// The box index is mapped back through GetLanguages().GetAt, which relies on the box
			// items having been added in the same order as that list.
			this.currentFileName = (string)this.localizer.GetLanguages().GetAt(window.SelectionBox.SelectedIndex);
			this.localizer.SetLanguage(this.currentFileName);
		}

		/// <summary>
		/// Shows a two-item choice; the first item writes 1 under one key, and the second writes 0
		/// under a different key. The settings are then reapplied through InitializeComponent2.
		/// </summary>
		private void ManageEntries()
		{
			if (!this.hasChanges)
				return;
			KeyboardToolWindow window = new KeyboardToolWindow();
			MainWindow3.SetContent(window.TitleLabel, SyntaxColorizer.ConcatStrings(this.localizer.Translate(StringDecoder.DecodeString2(1906432937)), StringDecoder.DecodeString2(1906432526), 356, 380), 577, 570);
			ItemComparer.SetVisibility(window.CancelButton, System.Windows.Visibility.Collapsed, 608, 600);
			Position3D.AddItem(AppSettings2.GetItems(window.SelectionBox, 520, 618), this.localizer.Translate(StringDecoder.DecodeString6(224053992)), 612, 629);
			Position3D.AddItem(AppSettings2.GetItems(window.SelectionBox, 108, 14), this.localizer.Translate(StringDecoder.DecryptString2(687115384)), 519, 534);
			ConicSurface.SetSelectedValue(window.SelectionBox, this.localizer.Translate(StringDecoder.Decrypt(957506414)), 131, 144);
			// If the translated preselection text matched neither item, the first item is
			// selected.
			if (Interpolator.GetSelectedIndex(window.SelectionBox, 71, 31) < 0)
				window.SelectionBox.SelectedIndex = 0;
			window.ShowDialog();
			if (window.SelectionBox.SelectedIndex == 0)
				this.activeScript.SetValue(StringDecoder.DecodeString3(1540053218), (object)1);
			else
				this.activeScript.SetValue(StringDecoder.DecodeString4(1467998973), (object)0);
			this.InitializeComponent2();
		}

		/// <summary>
		/// Settings, recent files, layout and breakpoints are saved first, before any branch below
		/// that can end the process early.
		/// </summary>
		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			AppInfo.SaveSettings();
			AppInfo.SaveRecentFiles();
			AppInfo.Cleanup();
			this.measurementView.Stop();
			this.measurementView.Release();
			this.SaveLayoutSettings();
			this.breakpointManager.Save();
			ItemListWindow.StopTimer(this.refreshTimer2, 844, 878);
			// If the document is modified, the user is asked whether to save it. Answering No
			// continues closing without saving, and e.Cancel is never set, so closing is not
			// aborted here.
			if (this.dialogService != null && this.dialogService.IsModified())
			{
				string message = SplineShape.SelectString(this.localizer.Translate(StringDecoder.DecodeString6(224053991)), StringDecoder.DecodeString6(224054023), PathHelper2.GetShortName(this.dialogService.GetFileName()), 612, 536);
				if (DialogService.ShowMessage(message, Title, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, 537, 579) == System.Windows.MessageBoxResult.Yes)
				{
					// The drawing is activated first, as the save handler saves the active document.
					DockingGroup.ActivateContent(this.documentContent2, 110, 8);
					this.OnSaveFileClick(this.openMenuItem2, new System.Windows.RoutedEventArgs());
				}
			}
			// While printing, the process is terminated at once; the remaining teardown and
			// base.OnClosing are not reached.
			if (this.isPrinting2)
			{
				Edge.Terminate(58, 84);
				return;
			}
			// After a load error, the log file is opened with its associated program if it exists,
			// and the process is then terminated without the normal teardown.
			if (this.hasLoadError)
			{
				if (FileChecker.FileExists(Logger2.GetLogPath(), 346, 376))
				{
					ItemComparer.StartProcess(Logger2.GetLogPath(), 274, 312);
				}
				Edge.Terminate(1014, 920);
				return;
			}
			// Normal shutdown: the view is reset, breakpoints are disabled, the document content
			// is cleared and hidden, and the shared tessellator instance is disposed before the
			// sessions and services are stopped.
			this.ResetView();
			this.breakpointManager.SetEnabled(false);
			MainWindow3.SetContent(this.documentContent, null, 576, 571);
			if (SettingsPage.GetVisibility(this.documentContent, 101, 114) == System.Windows.Visibility.Visible)
			{
				DrawingDocument2.HideContent(this.documentContent, 795, 802);
			}
			Tessellator.DisposeInstance();
			if (this.dockHost != null && this.dockHost.IsActive())
			{
				this.dockHost.Deactivate();
			}
			ItemEventArgs2.SetVisibility(this, System.Windows.Visibility.Hidden, 932, 1007);
			this.debugSession.Stop();
			this.activeLogin.End();
			this.documentState.End();
			this.activeDebugger.Detach();
			this.fileState.Detach();
			this.callStack.Clear();
			this.documentController.Shutdown();
			// These members are checked for null before use, whereas the calls above them assume
			// their objects exist.
			if (this.scriptRunner != null)
				this.scriptRunner.Dispose();
			if ((object)this.documentRouter != null)
				this.documentRouter.Shutdown();
			if ((object)this.sourceList != null)
				this.sourceList.Close();
			this.activePage.Dispose();
			if (this.menuView != null)
				this.menuView.Dispose();
			// Ends all nested dispatcher frames so that any modal loops still running are closed
			// before the remaining steps.
			System.Windows.Threading.Dispatcher.ExitAllFrames();
			// Errors from closing the mutex are swallowed so that shutdown always reaches the
			// relaunch check and the base handler.
			try
			{
				if (this.singleInstanceMutex != null)
					this.singleInstanceMutex.Close();
			}
			catch
			{
			}
			// When KeyInputBinder is true, a new process of the same executable is started, after
			// the mutex above has been closed.
			if (this.KeyInputBinder)
			{
				System.Diagnostics.Process.Start(System.Windows.Forms.Application.ExecutablePath);
			}
			base.OnClosing(e);
		}

		/// <summary>
		/// Clears the loading flag at the start and the suspended flag at the end, and applies the
		/// stored settings in between.
		/// </summary>
		private void ApplyLayout()
		{
			AppInfo.SetLoading(false);
			WindowHelper.Restore(this);
			string theme = this.activeScript.GetString(StringDecoder.DecodeString5(1434660675), (object)StringDecoder.DecodeString4(1467999103));
			// A theme value containing the checked substring is loaded as a relative or absolute
			// URI; any other value is applied by name.
			if (ArcSegment.StringContains(theme, StringDecoder.ResolveString(1017064873), 151, 141))
				NavigationHelper.LoadTheme(new System.Uri(theme, System.UriKind.RelativeOrAbsolute), 680, 707);
			else
				ListEditorWindow.ApplyTheme(theme, 597, 620);
			this.RefreshViews(theme);
			// The current zoom serves as the default, so a missing setting leaves the zoom
			// unchanged.
			this.documentView.Zoom = this.activeScript.GetDouble(StringDecoder.DecryptString(1890623952), this.documentView.Zoom);
			this.activeScript.GetColor(StringDecoder.DecodeString5(1434660668), DocumentExporter.GetNamedColor(65, 119));
			this.activeScript.GetColor(StringDecoder.DecodeString(540081841), SceneLayer2.PickColor(850, 819));
			this.activeScript.GetColor(StringDecoder.Decrypt(957506409), SubmitEventArgs.GetColor(489, 402));
			this.activeScript.GetColor(StringDecoder.DecryptString2(687115387), GradientSeries.GetPaletteColor(668, 762));
			this.activeScript.GetColor(StringDecoder.DecryptString(1890623953), SubmitEventArgs.GetColor(665, 751));
			this.activeScript.GetColor(StringDecoder.DecodeString5(1434660669), SubmitEventArgs.GetColor(31, 106));
			this.activeScript.GetColor(StringDecoder.DecodeString(540081840), PathImporter.PickColor(7, 107));
			this.activeScript.GetColor(StringDecoder.Decrypt(957506408), GradientSeries.GetPaletteColor(119, 16));
			this.activeScript.GetColor(StringDecoder.DecryptString2(687115386), PathImporter.PickColor(634, 532));
			this.activeScript.GetColor(StringDecoder.DecryptString(1890623950), SubmitEventArgs.GetColor(137, 240));
			this.activeScript.GetColor(StringDecoder.DecodeString5(1434660670), SubmitEventArgs.GetColor(310, 324));
			this.activeScript.GetColor(StringDecoder.DecodeString(540081855), GradientSeries.GetPaletteColor(172, 192));
			this.activeScript.GetColor(StringDecoder.Decrypt(957506411), BufferBase.ResolveNamedColor(807, 845));
			this.activeScript.GetColor(StringDecoder.DecryptString2(687115389), ThemeVariant.ColorFromCode(599, 723));
			this.activeScript.GetColor(StringDecoder.DecryptString(1890623951), DocumentExporter.GetNamedColor(437, 387));
			this.activeScript.GetColor(StringDecoder.DecodeString5(1434660671), DocumentExporter.GetNamedColor(168, 159));
			this.activeScript.GetColor(StringDecoder.DecodeString(540081854), MotionBridge.ResolveColor(749, 622));
			this.activeScript.GetColor(StringDecoder.Decrypt(957506410), MotionBridge.ResolveColor(728, 604));
			this.activeScript.GetColor(StringDecoder.DecryptString2(687115388), PathImporter.PickColor(941, 960));
			this.activeScript.GetColor(StringDecoder.DecryptString(1890623948), DocumentExporter.GetNamedColor(944, 904));
			PropertyEditorWindow.SetControlFontFamily(this, new System.Windows.Media.FontFamily(this.activeScript.GetString(StringDecoder.DecodeString3(1540053219), (object)StringDecoder.DecryptString2(687115391))), 46, 121);
			// A stored size of zero or less falls back to 12; for example, a stored 0 gives a
			// window font size of 12.
			double fontSize = this.activeScript.GetDouble(StringDecoder.DecodeString(540081853), 12d);
			if (fontSize <= 0d)
				fontSize = 12d;
			CompositeSurface.SetFontSize(this, fontSize, 773, 843);
			// The document view uses the window's font size minus 1.5, so a window size of 12
			// gives 10.5.
			ControlPlacement.ApplyFontSize(this.documentView, PolygonExtensions.GetFontSize(this, 636, 545) - 1.5, 500, 429);
			DrawingItem.DefaultColor = this.activeScript.GetColor(StringDecoder.Decrypt(957506405), MotionBridge.ResolveColor(767, 637));
			DrawingItem.HighlightColor = this.activeScript.GetColor(StringDecoder.DecodeString5(1434660664), BufferBase.ResolveNamedColor(431, 461));
			Shape3D.defaultColor = this.activeScript.GetColor(StringDecoder.DecryptString2(687115390), BufferBase.ResolveNamedColor(787, 881));
			// Each toolbar is scaled by separate stored X and Y factors, both defaulting to 0.9.
			CurveAnnotation.SetLayoutTransform(this.documentController.PrimaryToolbar, new System.Windows.Media.ScaleTransform(this.activeScript.GetDouble(StringDecoder.DecodeString6(224053990), 0.9), this.activeScript.GetDouble(StringDecoder.DecryptString(1890623949), 0.9)), 622, 599);
			CurveAnnotation.SetLayoutTransform(this.documentController.SecondaryToolbar, new System.Windows.Media.ScaleTransform(this.activeScript.GetDouble(StringDecoder.Decrypt(957506404), 0.9), this.activeScript.GetDouble(StringDecoder.DecodeString2(1906432936), 0.9)), 1003, 978);
			// The side column width is the stored factor times 100 pixels, so the default 0.9
			// gives 90.
			this.documentController.SideColumn.Width = new System.Windows.GridLength(this.activeScript.GetDouble(StringDecoder.DecodeString4(1467999102), 0.9) * 100d);
			// SetInitialized is called only when the stored flag differs from the current state.
			if (LineEntity.IsInitialized() != this.activeScript.GetBool(StringDecoder.DecodeString4(1467999101), true))
			{
				LineEntity.SetInitialized(this.activeScript.GetBool(StringDecoder.Decrypt(957506407), true));
			}
			this.activeScript.GetString(StringDecoder.DecryptString2(687115377), (object)StringDecoder.DecodeString3(1540053244));
			this.SetFullScreen(this.activeScript.GetBool(StringDecoder.DecodeString2(1906432939), false));
			this.InitializeComponent2();
			// Recent files are read from keys suffixed 9 down to 0, so the suffix 0 entry is added
			// last; paths that no longer exist are skipped.
			for (int index = 9; index >= 0; index--)
			{
				string file = this.activeScript.GetString(StringDecoder.DecodeString(540081852) + index.ToString(), (object)StringDecoder.DecodeString2(1906432652));
				if (System.IO.File.Exists(file))
					this.AddRecentFile(file);
			}
			// The stored integer is cast directly to HorizontalAlignment, and the default of 0
			// gives Left.
			this.documentController.PrimaryToolbar.HorizontalAlignment = (System.Windows.HorizontalAlignment)this.activeScript.GetInt(StringDecoder.DecodeString5(1434660665), 0);
			this.SetPanelVisibility(this.activeScript.GetBool(StringDecoder.DecodeString6(224053989), true));
			// The dock layout is applied after the panel visibility has been set from settings.
			this.ApplyDockLayout();
			AppInfo.SetSuspended(false);
		}
	}
}
