/*
 * Runs the main window's one-time startup when it loads: it shows the document panel, wires event
 * handlers between the editor session, explorer, file tree and a new Document2 host, and can run a
 * registration dialog loop followed by a ReportSubmitter check. It then opens a file named on the
 * command line or the last remembered file, resets the drawing and sheets to an unmodified state,
 * may generate a daily report, and hands a MotionScript object to the Python script host. The
 * window stays disabled for the whole sequence and is re-enabled in a finally block, which also
 * sets App.ShouldExit. Most stages log their own exceptions through FileLogger so that later
 * stages still run.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using TORVITRO.Motion;

namespace Geometry
{
    public partial class MainWindow2
    {
        /// <summary>
        /// When a print is pending, the window closes at once and none of the setup below runs.
        /// </summary>
        private void OnWindowLoaded(object sender, EventArgs e)
        {
            // refreshTimer is stopped first, and nothing in this method restarts it.
            refreshTimer.Stop();
            if (isPrintPending)
            {
                // This return comes before IsEnabled is changed and before the try/finally, so
                // App.ShouldExit is not set on this path.
                Close();
                return;
            }

            // The outer finally re-enables the window even if an exception escapes every inner
            // handler.
            IsEnabled = false;
            try
            {
                try
                {
                    #region Panels
                    // If showing the panel or initialising handlers fails, an error box is shown,
                    // hasLoadError is set and Close is called, but execution still continues
                    // through the rest of this method.
                    try
                    {
                        documentPanel.Show(dockingManager);
                        FileLogger.Write(new object[] { StringDecoder.DecryptString3(871140034) });
                        editorSession.InitializeHandlers();
                        // A missing setting defaults to false, so drawing starts only when the
                        // setting is explicitly true.
                        if (settingsStore.GetBoolOrDefault(StringDecoder.DecryptString3(871140033), false))
                        {
                            TryStartDrawing();
                        }
                    }
                    catch
                    {
                        MessageBox.Show(localizer.Translate(StringDecoder.DecodeString2(417595776)), appTitle2, MessageBoxButton.OK, MessageBoxImage.Error);
                        hasLoadError = true;
                        Close();
                    }

                    // Warns about an unavailable renderer only when no load error occurred and the
                    // setting is true (its default); storing false afterwards keeps later starts
                    // from repeating the warning.
                    if (!editorSession.Renderer().IsAvailable() && !hasLoadError
                        && settingsStore.GetBoolOrDefault(StringDecoder.DecodeString3(1596659509), true))
                    {
                        MessageBox.Show(localizer.Translate(StringDecoder.DecryptString3(871140032)), appTitle2, MessageBoxButton.OK, MessageBoxImage.Error);
                        settingsStore.SetValue(StringDecoder.DecodeString3(1596659509), false);
                    }

                    explorerView.RebuildRows(0);
                    explorerView.AddItemChangedHandler(new DocumentCallback(OnShowSettings));
                    // activeScript is cleared before any file is opened.
                    activeScript = null;

                    try
                    {
                        FileLogger.Write(new object[] { StringDecoder.DecryptString3(871140039) });
                        // Times RebuildEntryList but logs only the Minutes and Seconds components
                        // of the TimeSpan, so 75 seconds is logged as 1 and 15, and whole hours
                        // are dropped.
                        DateTime started = DateTime.Now;
                        drawingSettings.StartWatching(false);
                        RebuildEntryList();
                        TimeSpan elapsed = DateTime.Now - started;
                        FileLogger.Write(new object[]
                        {
                            string.Concat(StringDecoder.DecodeString3(1596659510), elapsed.Minutes, StringDecoder.DecodeString(1390533129), elapsed.Seconds)
                        });
                    }
                    catch (Exception ex)
                    {
                        FileLogger.Write(new object[] { StringDecoder.DecodeString4(978986670) + ex.Message });
                    }

                    try
                    {
                        // The FileTree over documentTree is stored in dispatcherHelper; if
                        // building or loading it fails, the error is logged and setup goes on to
                        // the dockHost steps.
                        dispatcherHelper = new FileTree(documentTree);
                        dispatcherHelper.LoadSubdirectories();
                        editorHost2.Reload();
                        editorHost2.AddSelectionChanged(new EventHandler(ResetPreviewState));
                    }
                    catch (Exception ex)
                    {
                        FileLogger.Write(new object[] { StringDecoder.DecodeString2(417595779) + ex.Message });
                    }

                    editorSession.AddScaleChanged(new EventHandler(OnPanelClosed));
                    editorSession.AddPageChanged(new EventHandler(OnPanelOpened));
                    // dockHost must exist here, because the startup-file stage below calls its
                    // Drawing, Sheets and SetModified members.
                    dockHost = new Document2(instanceCount);
                    dockHost.AddSettingsChangedHandler(new EventHandler(OnViewSettingsChanged));
                    dockHost.AddPageChangedHandler(new EventHandler(OnPageChanged));
                    dockHost.SetPathBuilder(documentTree);
                    dockHost.SetToolpathGenerator(editorSettings);
                    dockHost.SetViewport(documentOptions);
                    #endregion

                    #region Registration
                    // Registration runs only when hasContourOption is set.
                    if (hasContourOption)
                    {
                        FileLogger.Write(new object[] { StringDecoder.DecodeString4(978986669) });
                        try
                        {
                            // The loop repeats while either setting still equals the default it is
                            // read with; cancelling the dialog (ShowDialog returning false or
                            // null) leaves the loop without storing anything.
                            while (settingsStore.GetStringOrDefault(StringDecoder.DecryptString2(920046691), StringDecoder.DecryptString4(1188681552)) == StringDecoder.DecryptString4(1188681552)
                                || settingsStore.GetStringOrDefault(StringDecoder.DecodeText(1401822973), StringDecoder.DecodeString2(417595552)) == StringDecoder.DecodeString2(417595552))
                            {
                                InputDialog3 dialog = new InputDialog3();
                                if (dialog.ShowDialog() != true)
                                {
                                    break;
                                }

                                settingsStore.SetValue(StringDecoder.DecodeString3(1596659511), dialog.GetNameText());
                                settingsStore.SetValue(StringDecoder.DecodeText(1401822973), dialog.GetValueText());
                                // With non-null text in inputBox that differs from the compared
                                // string, a flag is set to true and all three box texts are
                                // stored; otherwise only a false flag is stored.
                                if (dialog.inputBox.Text != null && dialog.inputBox.Text != StringDecoder.DecryptString3(871140242))
                                {
                                    settingsStore.SetValue(StringDecoder.DecryptString2(920046650), true);
                                    settingsStore.SetValue(StringDecoder.DecryptString3(871140038), dialog.inputBox.Text);
                                    settingsStore.SetValue(StringDecoder.DecryptString2(920046688), dialog.secondBox.Text);
                                    settingsStore.SetValue(StringDecoder.DecodeString(1390533394), dialog.thirdBox.Text);
                                }
                                else
                                {
                                    settingsStore.SetValue(StringDecoder.DecodeString(1390533389), false);
                                }
                            }

                            // The submitter gets two settings, each with its own fallback, and
                            // Cancel is called on it before Submit.
                            ReportSubmitter submitter = new ReportSubmitter(
                                settingsStore.GetStringOrDefault(StringDecoder.DecryptString3(871140037), StringDecoder.ResolveCachedString(1265196957)),
                                settingsStore.GetStringOrDefault(StringDecoder.DecodeString3(1596659342), StringDecoder.DecodeString(1390533207)));
                            submitter.Cancel();
                            // A true result from Submit leads to the warning and completion
                            // checks; false leads to the error branch below.
                            if (submitter.Submit(currentFilePath2, applicationName))
                            {
                                // On a warning the user sees an error box, a process is started,
                                // and a setting is overwritten with the same fallback string used
                                // for the submitter's second value.
                                if (submitter.HasWarning())
                                {
                                    MessageBox.Show(localizer.Translate(StringDecoder.DecodeString2(417595778)), appTitle2, MessageBoxButton.OK, MessageBoxImage.Error);
                                    Process.Start(StringDecoder.DecodeText(1401823023));
                                    settingsStore.SetValue(StringDecoder.DecodeString3(1596659511), StringDecoder.DecodeString(1390533207));
                                }
                                else
                                {
                                    if (submitter.GetMessage() != StringDecoder.DecryptString2(920046895))
                                    {
                                        MessageBox.Show(submitter.GetMessage(), appTitle2, MessageBoxButton.OK, MessageBoxImage.Information);
                                    }

                                    // Only a completed submission locks history; otherwise an
                                    // error is shown, a version message is added when the version
                                    // differs from the compared string, a process is started and a
                                    // setting is stored.
                                    if (submitter.IsCompleted())
                                    {
                                        history.Lock();
                                    }
                                    else
                                    {
                                        MessageBox.Show(localizer.Translate(StringDecoder.DecryptString3(871140036)), appTitle2, MessageBoxButton.OK, MessageBoxImage.Error);
                                        if (submitter.GetVersion() != StringDecoder.DecryptString(428062858))
                                        {
                                            MessageBox.Show(localizer.Translate(StringDecoder.DecryptString3(871140059)).Replace(StringDecoder.DecryptString3(871140200), submitter.GetVersion()), appTitle2, MessageBoxButton.OK);
                                        }
                                        Process.Start(StringDecoder.DecryptString3(871140058));
                                        settingsStore.SetValue(StringDecoder.DecodeString4(978986668), StringDecoder.DecryptString(428062858));
                                    }
                                }
                            }
                            else
                            {
                                // The submitter's message is appended only when non-empty, then
                                // written to the log, and the log file itself is opened with
                                // Process.Start.
                                string message = StringDecoder.DecodeString4(978986707);
                                if (submitter.GetMessage().Length > 0)
                                {
                                    message = message + StringDecoder.DecodeString3(1596659496) + submitter.GetMessage();
                                }
                                MessageBox.Show(message, appTitle2, MessageBoxButton.OK, MessageBoxImage.Error);
                                FileLogger.Write(new object[] { submitter.GetMessage() });
                                Process.Start(FileLogger.LogPath);
                            }
                        }
                        catch (Exception ex)
                        {
                            // An exception here logs and closes the window, yet the method carries
                            // on with the startup-file stage.
                            FileLogger.Write(new object[] { ex });
                            Close();
                        }
                    }
                    #endregion

                    #region Startup File
                    ShowSaveDialog();
                    // appTitle2 is replaced only at this point, so message boxes shown earlier
                    // used the previous title.
                    appTitle2 = CodeChecker.Instance.BuildMessage();
                    UpdateWindowTitle(null);
                    if (hasRasterOption)
                    {
                        HideEditor();
                    }

                    // Only the second command-line argument is used, and only when it names an
                    // existing file; the upper-cased path is matched against one suffix to choose
                    // OpenFile over LoadDocument.
                    if (commandLineArgs.Length > 1 && File.Exists(commandLineArgs[1]))
                    {
                        string path = commandLineArgs[1];
                        if (path.ToUpper().EndsWith(StringDecoder.DecryptString4(1188681337)))
                        {
                            OpenFile(path);
                        }
                        else
                        {
                            LoadDocument(path);
                        }
                    }
                    else
                    {
                        // Without a usable argument, the remembered file is opened if it differs
                        // from the compared string, exists on disk and a setting (default true)
                        // allows it.
                        string lastFile = settingsStore.GetStringOrDefault(StringDecoder.DecodeString3(1596659497), StringDecoder.DecodeString(1390533207));
                        if (lastFile != StringDecoder.DecryptString3(871140242) && File.Exists(lastFile)
                            && settingsStore.GetBoolOrDefault(StringDecoder.DecodeString4(978986706), true))
                        {
                            OpenFile(lastFile);
                        }
                        else
                        {
                            dockHost.SetModified(false);
                            // With no file opened, the document is marked unmodified and the
                            // settings dialog is shown, its second argument being the negation of
                            // ValidateRuleNineteen.
                            ShowSettingsDialog(false, !CodeChecker.Instance.ValidateRuleNineteen());
                        }
                    }

                    // Whichever file path was taken, an item is added, sheets are refreshed,
                    // selection and cells are reset, and SetModified(false) comes last so these
                    // steps do not leave the document marked as changed.
                    dockHost.Drawing().AddItem();
                    dockHost.Sheets().RefreshSheets();
                    dockHost.Drawing().ClearSelection();
                    dockHost.Sheets().ResetCells();
                    dockHost.SetModified(false);
                    // These handlers are attached after loading, so the loading steps above do not
                    // reach UpdateWindowTitle or UpdateItemStates through them.
                    documentTree.Rendered += new EventHandler(UpdateWindowTitle);
                    documentTree.Measured += new EventHandler(UpdateItemStates);
                    editorSession.IsEnabled = true;
                    FileLogger.Write(new object[] { currentDirectory + StringDecoder.DecryptString4(1188681336) + exportFolder });
                    FileLogger.Write(new object[] { StringDecoder.DecryptString2(920046690) });

                    if (settingsStore.GetBoolOrDefault(StringDecoder.DecodeString4(978986705), true))
                    {
                        // A missing date reads as DateTime.MinValue, which is always before today,
                        // so a first run generates the report; afterwards it runs at most once per
                        // calendar day, assuming GenerateReport stores the date.
                        DateTime lastReport = settingsStore.GetDateTime(StringDecoder.DecodeString(1390533388), DateTime.MinValue);
                        if (lastReport < DateTime.Today)
                        {
                            GenerateReport(false);
                        }
                    }
                    #endregion

                    #region Python Load
                    // The MotionScript is built on the first row of outputPanel2 and registered as
                    // a named variable on the Python script host.
                    motionScript = new MotionScript(outputPanel2.GetRow(0), outputPanel2);
                    ((TORVITRO.Script.Script)pythonScript).SetVariable(StringDecoder.DecodeText(1401823008), motionScript);
                    #endregion

                    UpdateUnitHeader();
                }
                catch (Exception ex)
                {
                    // An exception reaching here skips every remaining step, including
                    // UpdateUnitHeader, and is only logged.
                    FileLogger.Write(new object[] { ex });
                }
            }
            finally
            {
                IsEnabled = true;
                // App.ShouldExit is set on every path that reaches the try, whether setup
                // succeeded or not.
                App.ShouldExit = true;
            }
        }
    }
}
