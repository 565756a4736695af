/*
 * Reads and writes the window's persisted settings at startup and shutdown. When
 * askLanguageAndUnits is set, two dialogs ask for the interface language and the unit mode.
 * LoadLayout applies the theme, colors, fonts, scales, recent files and panel state from
 * appController. ApplyUnits turns the stored unit mode into CurveMath's number format and a unit
 * for the active document and node. OnClosing saves settings and offers to save a modified
 * drawing, then either leaves early or shuts services down before releasing the single-instance
 * mutex.
 */
#region Using directives

using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

#endregion Using directives

namespace Geometry
{
	public partial class MainWindow4 : Window,System.Windows.Markup.IComponentConnector
	{
		/// <summary>
		/// This asks for the interface language only when askLanguageAndUnits is set. Otherwise the stored
		/// value is kept and no dialog appears.
		/// </summary>
		private void InitializeComponent3 ()
		{
			// languageName is assigned before the early return, so when no dialog is shown it
			// keeps this value and SetLanguage is never called.
			languageName=StringDecoder.DecodeString3 (1419167575);
			if (!askLanguageAndUnits)
				return;

			ScriptDialog Dialog=new ScriptDialog ();
			Dialog.statusLabel.Content=StringDecoder.ResolveString2 (2082973962);
			Dialog.cancelButton.Visibility=Visibility.Collapsed;
			object[] Items=documentManager.GetLanguages ().ToArray ();
			for (int i=0;i < Items.Length;i++)
			{
				string LanguageName=(string)Items[i];
				Dialog.itemComboBox.Items.Add (LanguageName);
				// Each name that ConfigCheck.Matches against the current culture overwrites
				// SelectedValue, so if several names match, the last one stays selected.
				if (ConfigCheck.Matches (Encoder.Normalize (cultureInfo.Name,8,84),Encoder.Normalize (LanguageName,852,776),412,484))
					Dialog.itemComboBox.SelectedValue=LanguageName;
			}
			// With no matching name the first language is preselected, so the index read back
			// after the dialog is not negative.
			if (Dialog.itemComboBox.SelectedIndex < 0)
				Dialog.itemComboBox.SelectedIndex=0;
			// The ShowDialog result is not checked, so whatever item is selected when the dialog
			// closes is used.
			Dialog.ShowDialog ();
			// The language is read back by index, which relies on the combo box holding the names
			// in the same order that GetLanguages returned them.
			languageName=documentManager.GetLanguages ()[Dialog.itemComboBox.SelectedIndex];
			documentManager.SetLanguage (languageName);
		}

		/// <summary>
		/// Asks for the unit mode with a two-item dialog and stores it before ApplyUnits reads the
		/// settings back.
		/// </summary>
		private void ConnectControls ()
		{
			if (!askLanguageAndUnits)
				return;

			ScriptDialog Dialog=new ScriptDialog ();
			Dialog.statusLabel.Content=documentManager.Translate (StringDecoder.Decode (1825513848)) + StringDecoder.Decode (1825513559);
			Dialog.cancelButton.Visibility=Visibility.Collapsed;
			Dialog.itemComboBox.Items.Add (documentManager.Translate (StringDecoder.ResolveString2 (2082973961)));
			Dialog.itemComboBox.Items.Add (documentManager.Translate (StringDecoder.ResolveString3 (1195819897)));
			// Preselection is by translated text; if that text equals neither item, SelectedIndex
			// stays -1 and the next step falls back to the first item.
			Dialog.itemComboBox.SelectedValue=documentManager.Translate (StringDecoder.DecodeString5 (1122166343));
			if (Dialog.itemComboBox.SelectedIndex < 0)
				Dialog.itemComboBox.SelectedIndex=0;
			Dialog.ShowDialog ();
			// The first item stores 1 and any other selection stores 0.
			if (Dialog.itemComboBox.SelectedIndex == 0)
				appController.SetValue (StringDecoder.DecryptString (65596939),1);
			else
				appController.SetValue (StringDecoder.ResolveString (1296867238),0);
			ApplyUnits ();
		}

		protected override void OnClosing (CancelEventArgs e)
		{
			// Settings, recent files, tools and layout are saved first, so they are written on
			// every path, including the early returns below.
			AppPaths.SaveSettings ();
			AppPaths.SaveRecentFiles ();
			AppPaths.SaveTools ();
			LayoutExtensions.SaveLayout ();
			LayoutExtensions.CloseAll ();
			RestoreWorkspace ();
			undoManager.SetEnabled (false);
			autoSaveTimer.Stop ();

			// The prompt only appears when a change tracker exists and reports changes; answering
			// No discards them, and closing is never cancelled here.
			if (changeTracker != null && changeTracker.IsModified ())
			{
				string Question=TextFormatter.Format (documentManager.Translate (StringDecoder.ResolveString2 (2082973960)),StringDecoder.ResolveString2 (2082973935),PathHelper.GetFileName (changeTracker.GetFilePath ()),412,500);
				if (MessageBox.Show (Question,Title,MessageBoxButton.YesNo,MessageBoxImage.Question) == MessageBoxResult.Yes)
				{
					// The drawing is activated first, as the save handler saves the active document.
					documentPane.Activate ();
					OnSaveFileClick (runMenuItem,new RoutedEventArgs ());
				}
			}

			// Setting ClipboardService skips the whole teardown below, the mutex release, the
			// restart and base.OnClosing.
			if (ClipboardService)
			{
				Dispatcher.ExitAllFrames ();
				return;
			}

			// After a load error the log file is opened through Process.Start with its default
			// handler when it exists, then the same early exit follows.
			if (hasLoadError)
			{
				if (File.Exists (Logger.GetLogPath ()))
					Process.Start (Logger.GetLogPath ());
				Dispatcher.ExitAllFrames ();
				return;
			}

			// From here the view, content and services are released; the window is hidden partway
			// through, before the services shut down.
			ResetView2 ();
			undoManager.SetEnabled (false);
			documentContent2.Content=null;
			if (documentContent2.Visibility == Visibility.Visible)
				PririTra.Script.Line.Detach (documentContent2,62,121);
			Tesselator.ReleaseInstance ();
			if (viewModel != null && viewModel.IsRunning)
				viewModel.Stop ();

			Visibility=Visibility.Hidden;
			arvRegistry.Save ();
			consoleHostFactory.Shutdown ();
			commandLibrary.Shutdown ();
			layerService.Refresh ();
			ExternalTools.Refresh ();
			pageFilter.FlushAll ();
			cameraService.Stop ();
			// These members may be null, so each is checked before it is disposed or released.
			if (documentProvider != null)
				documentProvider.Dispose ();
			if (activeNode != null)
				activeNode.Release ();
			if (modelViewer != null)
				modelViewer.RefreshChart ();
			drawingPages.Dispose ();
			if (modelPages != null)
				modelPages.Dispose ();

			Dispatcher.ExitAllFrames ();
			// Any exception from closing the mutex is swallowed so the restart check and
			// base.OnClosing still run.
			try
			{
				if (singleInstanceMutex != null)
					singleInstanceMutex.Close ();
			}
			catch
			{
			}

			// When isDirty3 is set, the same executable is started again after the mutex has been
			// closed.
			if (isDirty3)
				Process.Start (System.Windows.Forms.Application.ExecutablePath);
			base.OnClosing (e);
		}

		private void LoadLayout ()
		{
			AppPaths.SetInitialized (false);
			GridColumnHelper.Apply (this);

			// The theme string is applied as a Uri when ConfigCheck.Matches accepts it, and
			// through CameraState otherwise; RefreshPanels gets the same string in both cases.
			string Theme=appController.GetString (StringDecoder.DecodeString3 (1419167574),StringDecoder.ResolveString (1296867237));
			if (ConfigCheck.Matches (Theme,StringDecoder.DecodeString (1266591741),415,487))
				ShapeExtensions.ApplyTheme (new Uri (Theme,UriKind.RelativeOrAbsolute),201,165);
			else
				CameraState.ApplyTheme (Theme,359,291);
			RefreshPanels (Theme);

			detailsPanel.Scale=appController.GetDouble (StringDecoder.DecodeString4 (877434290),detailsPanel.Scale);
			appController.GetColor (StringDecoder.DecodeString3 (1419167569),ValueChangedEventArgs.MapColor (130,236));
			appController.GetColor (StringDecoder.DecodeString2 (673209747),TextRenderer.GetNamedColor (857,871));
			appController.GetColor (StringDecoder.DecodeString5 (1122166336),ValueChangedEventArgs.MapColor (230,139));
			appController.GetColor (StringDecoder.ResolveString3 (1195819896),PageCache.ColorFor (593,630));
			appController.GetColor (StringDecoder.DecodeString4 (877434289),TerrainRenderer.PickNamedColor (183,224));
			appController.GetColor (StringDecoder.DecodeString3 (1419167568),ConvertHelper.CreateColor (345,272));
			appController.GetColor (StringDecoder.DecodeString2 (673209746),ConvertHelper.CreateColor (650,711));
			appController.GetColor (StringDecoder.DecodeString5 (1122166337),MillTool.GetColor (897,980));
			appController.GetColor (StringDecoder.ResolveString3 (1195819899),TextRenderer.GetNamedColor (184,251));
			appController.GetColor (StringDecoder.DecodeString4 (877434288),SpriteList.GetNamedColor (907,897));
			appController.GetColor (StringDecoder.DecodeString3 (1419167571),TerrainRenderer.PickNamedColor (327,277));
			appController.GetColor (StringDecoder.DecodeString2 (673209741),ConvertHelper.CreateColor (57,114));
			appController.GetColor (StringDecoder.DecodeString5 (1122166338),ConvertHelper.CreateColor (681,739));
			appController.GetColor (StringDecoder.ResolveString3 (1195819898),PageCache.ColorFor (164,141));
			appController.GetColor (StringDecoder.DecodeString4 (877434295),ValueChangedEventArgs.MapColor (314,340));
			appController.GetColor (StringDecoder.DecodeString3 (1419167570),TerrainRenderer.PickNamedColor (223,128));
			appController.GetColor (StringDecoder.DecodeString2 (673209740),ColorConverter.GetColor (538,631));
			appController.GetColor (StringDecoder.DecodeString5 (1122166339),PlotSeries.PickColor (704,732));
			appController.GetColor (StringDecoder.ResolveString3 (1195819901),ColorConverter.GetColor (700,725));
			appController.GetColor (StringDecoder.DecodeString4 (877434294),SpriteList.GetNamedColor (493,483));

			FontFamily=new FontFamily (appController.GetString (StringDecoder.DecryptString (65596936),StringDecoder.ResolveString3 (1195819900)));
			// A stored size of zero or less falls back to 12; the details panel then uses the
			// window's FontSize minus 1.5, for example 12 gives 10.5.
			double Size=appController.GetDouble (StringDecoder.DecodeString2 (673209743),12d);
			if (Size <= 0d)
				Size=12d;
			PririTra.Script.Text.SetFontSize (this,Size,756,747);
			PririTra.Script.Text.SetFontSize (detailsPanel,FontSize - 1.5,1020,994);

			Shape2.DefaultFill=appController.GetColor (StringDecoder.DecodeString5 (1122166348),PageCache.ColorFor (898,929));
			Shape2.DefaultStroke=appController.GetColor (StringDecoder.DecodeString3 (1419167597),PlotSeries.PickColor (469,451));
			SketchElement.DefaultColor=appController.GetColor (StringDecoder.ResolveString3 (1195819903),PlotSeries.PickColor (674,692));

			// Both scale factors default to 0.9; the column width is the stored factor times 100
			// in pixel units, so the default gives 90.
			cameraService.headerBorder.LayoutTransform=new ScaleTransform (appController.GetDouble (StringDecoder.ResolveString2 (2082973967),0.9),appController.GetDouble (StringDecoder.DecodeString4 (877434293),0.9));
			cameraService.InputBorder.LayoutTransform=new ScaleTransform (appController.GetDouble (StringDecoder.DecodeString5 (1122166349),0.9),appController.GetDouble (StringDecoder.Decode (1825513847),0.9));
			cameraService.mainColumn.Width=new GridLength (appController.GetDouble (StringDecoder.ResolveString (1296867236),0.9) * 100d);

			// The capture flag is written only when the stored value differs from the current one.
			if (Connector2.ReadCaptureFlag () != appController.GetBool (StringDecoder.ResolveString (1296867243),true))
				Connector2.SetCaptureFlag (appController.GetBool (StringDecoder.DecodeString5 (1122166350),true));
			appController.GetString (StringDecoder.ResolveString3 (1195819902),StringDecoder.DecryptString (65596937));
			SetFullScreen (appController.GetBool (StringDecoder.Decode (1825513846),false));
			ApplyUnits ();

			// Keys are the stored prefix plus an index from 9 down to 0, so index 0 is passed to
			// UpdateRecentFiles last; files that no longer exist are skipped.
			for (int i=9;i >= 0;i--)
			{
				string FileName=appController.GetString (StringDecoder.DecodeString2 (673209742) + i.ToString (),StringDecoder.Decode (1825513560));
				if (File.Exists (FileName))
					UpdateRecentFiles (FileName);
			}

			// The stored integer is cast straight to HorizontalAlignment; the default 1 is Center.
			cameraService.headerBorder.HorizontalAlignment=(HorizontalAlignment)appController.GetInt (StringDecoder.DecodeString3 (1419167596),1);
			SetPreviewVisibility (appController.GetBool (StringDecoder.ResolveString2 (2082973966),true));
			SyncPageContent ();
			AppPaths.SetLoading (false);
		}

		private void ApplyUnits ()
		{
			// The format restarts from the base string on every call, so repeated calls do not
			// keep lengthening it.
			CurveMath.NumberFormat=StringDecoder.ResolveString2 (2082973965);
			// Mode 1, the default, selects the default units and appends the suffix two times by
			// default; any other value selects the alternate units with four appends by default.
			if (appController.GetInt (StringDecoder.Decode (1825513845),1) == 1)
			{
				CurveMath.UseDefaultUnits ();
				// The count is read from appController again at each loop test; with the default
				// of 2 the format becomes the base plus two copies of the suffix.
				for (int i=0;i < appController.GetInt (StringDecoder.ResolveString2 (2082973964),2);i++)
					CurveMath.NumberFormat+=StringDecoder.DecodeString (1266591475);
			}
			else
			{
				CurveMath.UseAlternateUnits ();
				for (int i=0;i < appController.GetInt (StringDecoder.DecodeString (1266591740),4);i++)
					CurveMath.NumberFormat+=StringDecoder.DecryptString (65597225);
			}

			// The active document and node receive the unit of the chosen mode: the stored 1 is
			// Millimeter and 0 is Inch.
			TORVITRO.GraphicsUnit unit = (TORVITRO.GraphicsUnit)appController.GetInt (StringDecoder.Decode (1825513845),1);
			// Either target may be absent, so each is updated only when set.
			if (activeDocument != null)
				activeDocument.SetUnit (unit);
			if (activeNode != null)
				activeNode.UpdateUnit (unit);
		}
	}
}
