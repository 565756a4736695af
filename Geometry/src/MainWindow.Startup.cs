namespace Geometry
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Windows;
    using System.Windows.Markup;

    public partial class MainWindow : Window, IComponentConnector
    {
        /// <summary>
        /// Startup work runs once the window has first rendered, so dialogs raised here have a
        /// visible owner. The window is disabled for the whole sequence and the outer finally
        /// always re-enables it, even after Close or an exception.
        /// </summary>
        private void HandleContentRendered(object sender, EventArgs args) {
            this.refreshTimer.Stop();
            // When the window was only created for printing, the interactive startup is skipped
            // entirely.
            if (this.isPrinting2) {
                this.Close();
                return;
            }
            this.IsEnabled = false;
            try {
                try {
                    try {
                        this.documentContent2.Show(this.dockingManager);
                        Logger2.Write(StringDecoder.ResolveString(1017064894));
                        this.documentController.InitializeControls();
                        if (this.activeScript.GetBool(StringDecoder.ResolveString(1017064865), false)) {
                            this.TryLoadDrawing();
                        }
                    } catch {
                        // Any failure while showing the workspace or reloading the drawing is
                        // reported, recorded in hasLoadError and closes the window, but the steps
                        // below still run on this call.
                        MessageBox.Show(this.localizer.Translate(StringDecoder.DecryptString2(687115361)), this.captionText, MessageBoxButton.OK, MessageBoxImage.Hand);
                        this.hasLoadError = true;
                        this.Close();
                    }
                    // The renderer warning needs a running check, no earlier load error, and a
                    // setting that defaults to true. The setting is cleared afterwards, so the
                    // warning appears at most once across sessions.
                    if (!this.documentController.GetRenderer().IsRunning() && !this.hasLoadError && this.activeScript.GetBool(StringDecoder.DecryptString(1890623965), true)) {
                        MessageBox.Show(this.localizer.Translate(StringDecoder.ResolveString(1017064864)), this.captionText, MessageBoxButton.OK, MessageBoxImage.Hand);
                        this.activeScript.SetValue(StringDecoder.DecryptString(1890623965), false);
                    }
                    this.documentView.RebuildRows(0);
                    this.activeDocument = null;
                    // Menu refresh is timed and logged. A failure here is only logged and does not
                    // stop startup.
                    try {
                        Logger2.Write(StringDecoder.Decrypt(957506421));
                        DateTime start = DateTime.Now;
                        this.commandRegistry.StartWatching(false);
                        this.RefreshMenuItems();
                        TimeSpan elapsed = DateTime.Now - start;
                        Logger2.Write(string.Concat(StringDecoder.DecodeString4(1467998983), elapsed.Minutes, StringDecoder.DecodeString5(1434660434), SecondSampleEntries.GetTimeComponent(ref elapsed, 1018, 952)));
                    } catch (Exception ex) {
                        Logger2.Write(StringDecoder.DecodeString3(1540053230) + ex.Message);
                    }
                    // Directory scanning and preview reload are optional. On failure the preview
                    // change handler may not be attached.
                    try {
                        this.callStack = new FileManager(this.documentModel);
                        this.callStack.ScanDirectories();
                        this.printPreviewHost.Reload();
                        this.printPreviewHost.ItemsChanged += this.OnPreviewRefresh;
                    } catch (Exception ex) {
                        Logger2.Write(StringDecoder.DecodeString6(224053999) + ex.Message);
                    }
                    // Editing is disabled while playback runs and enabled again when it stops.
                    this.documentController.AddPlaybackStarted(new EventHandler(this.DisableEditing));
                    this.documentController.AddPlaybackStopped(new EventHandler(this.EnableEditing));
                    this.dialogService = new DrawingDocument(this.layoutMode);
                    this.dialogService.AddSecondaryActionHandler(new EventHandler(this.OnSecondaryAction));
                    this.dialogService.AddPrimaryActionHandler(new EventHandler(this.OnPrimaryAction));
                    this.dialogService.SetModel(this.documentModel);
                    this.dialogService.SetOperations(this.activePage);
                    this.dialogService.SetViewport(this.documentView2);
                    if (this.hasSavedSettings) {
                        Logger2.Write(StringDecoder.DecodeString3(1540053231));
                        try {
                            // The dialog repeats while either stored value still equals its
                            // default. Cancelling leaves the loop, and the online check below
                            // still runs with whatever is stored.
                            while (this.activeScript.GetString(StringDecoder.DecodeString(540081864), StringDecoder.ResolveString(1017064632)) == StringDecoder.ResolveString(1017064632)
                                || this.activeScript.GetString(StringDecoder.DecryptString(1890623962), StringDecoder.DecodeString6(224054228)) == StringDecoder.DecodeString6(224054228)) {
                                OptionsDialog dialog = new OptionsDialog();
                                if (dialog.ShowDialog() != true) {
                                    break;
                                }
                                this.activeScript.SetValue(StringDecoder.DecodeString4(1467998982), dialog.GetFirstValue());
                                this.activeScript.SetValue(StringDecoder.DecryptString(1890623962), dialog.GetSecondValue());
                                // Three more fields are stored and a flag set only when the
                                // primary text differs from the compared value. Otherwise the flag
                                // is set to false.
                                if (dialog.PrimaryTextBox.Text != null && dialog.PrimaryTextBox.Text != StringDecoder.Decrypt(957506102)) {
                                    this.activeScript.SetValue(StringDecoder.DecodeString(540081865), true);
                                    this.activeScript.SetValue(StringDecoder.Decrypt(957506420), dialog.PrimaryTextBox.Text);
                                    this.activeScript.SetValue(StringDecoder.DecodeString(540081894), dialog.SecondaryTextBox.Text);
                                    this.activeScript.SetValue(StringDecoder.DecodeString5(1434660682), dialog.TertiaryTextBox.Text);
                                } else {
                                    this.activeScript.SetValue(StringDecoder.DecodeString5(1434660683), false);
                                }
                            }
                            // The client is built from two stored strings, each with a fallback
                            // default.
                            ConfigSyncClient client = new ConfigSyncClient(this.activeScript.GetString(StringDecoder.Decrypt(957506423), StringDecoder.DecodeString2(1906432652)), this.activeScript.GetString(StringDecoder.DecodeString4(1467998891), StringDecoder.DecodeString5(1434660460)));
                            client.RequestRefresh();
                            // When Connect fails, the error is appended to the message only if it
                            // is non-empty. The log file is then opened so the details are
                            // visible.
                            if (client.Connect(this.outputFileName, this.fileFilter)) {
                                // A warned result resets the first stored value to the fallback
                                // the client was built with, which makes the dialog show again on
                                // the next start.
                                if (client.IsWarned()) {
                                    MessageBox.Show(this.localizer.Translate(StringDecoder.DecodeString6(224053998)), this.captionText, MessageBoxButton.OK, MessageBoxImage.Hand);
                                    Process.Start(StringDecoder.DecryptString(1890623963));
                                    this.activeScript.SetValue(StringDecoder.DecodeString4(1467998982), StringDecoder.DecodeString5(1434660460));
                                } else {
                                    if (client.GetErrorMessage() != StringDecoder.DecodeString(540082149)) {
                                        MessageBox.Show(client.GetErrorMessage(), this.captionText, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    }
                                    // Success starts the trial. Failure opens a page and
                                    // overwrites a stored value, and the session name is shown
                                    // only when it differs from that value.
                                    if (client.IsSucceeded()) {
                                        this.exportOptions.StartTrial();
                                    } else {
                                        MessageBox.Show(this.localizer.Translate(StringDecoder.Decrypt(957506422)), this.captionText, MessageBoxButton.OK, MessageBoxImage.Hand);
                                        if (client.GetSessionName() != StringDecoder.DecryptString2(687115555)) {
                                            MessageBox.Show(SplineShape.SelectString(this.localizer.Translate(StringDecoder.Decrypt(957506417)), StringDecoder.Decrypt(957506259), client.GetSessionName(), 240, 140), this.captionText, MessageBoxButton.OK);
                                        }
                                        Process.Start(StringDecoder.Decrypt(957506416));
                                        this.activeScript.SetValue(StringDecoder.DecodeString3(1540053224), StringDecoder.DecryptString2(687115555));
                                    }
                                }
                            } else {
                                string message = StringDecoder.DecodeString3(1540053225);
                                if (client.GetErrorMessage().Length > 0) {
                                    message = SplineShape.SelectString(message, StringDecoder.DecodeString4(1467998981), client.GetErrorMessage(), 331, 304);
                                }
                                MessageBox.Show(message, this.captionText, MessageBoxButton.OK, MessageBoxImage.Hand);
                                Logger2.Write(client.GetErrorMessage());
                                Process.Start(Logger2.GetLogFilePath());
                            }
                        } catch (Exception ex) {
                            Logger2.Write(ex);
                            this.Close();
                        }
                    }
                    this.RunSaveWorkflow();
                    if (this.isExporting) {
                        this.ExitEditMode();
                    }
                    // The first command-line argument after the executable path takes priority
                    // over the last used file. Its extension, compared case-insensitively, decides
                    // between opening it as a drawing or loading it as a script.
                    if (this.commandLineArgs.Length > 1 && File.Exists(this.commandLineArgs[1])) {
                        string path = this.commandLineArgs[1];
                        if (path.ToLower().EndsWith(StringDecoder.Decrypt(957506419))) {
                            this.OpenFile(path);
                        } else {
                            this.LoadScriptFile(path);
                        }
                    } else {
                        // The last file is reopened only when it is set, still exists, and the
                        // reopen setting, true by default, allows it. Otherwise an empty
                        // unmodified layout is built.
                        string lastFile = this.activeScript.GetString(StringDecoder.DecodeString(540081847), StringDecoder.ResolveString(1017064632));
                        if (lastFile != StringDecoder.DecodeString3(1540053451) && File.Exists(lastFile) && this.activeScript.GetBool(StringDecoder.DecryptString(1890623960), true)) {
                            this.OpenFile(lastFile);
                        } else {
                            this.dialogService.SetModified(false);
                            this.RebuildLayout(false, false);
                        }
                    }
                    // Pane state is restored after a file has loaded. The modified flag is cleared
                    // afterwards, so these restore calls do not mark the document as changed.
                    this.dialogService.GetFirstPane().Restore();
                    this.dialogService.GetSecondPane().Apply();
                    this.dialogService.GetFirstPane().Refresh();
                    this.dialogService.GetSecondPane().Update();
                    this.dialogService.SetModified(false);
                    // Title and selection handlers are attached only now, so the loading above
                    // does not fire them.
                    this.documentModel.AddChangedHandler(new EventHandler(this.UpdateTitle));
                    this.documentModel.AddSelectionChangedHandler(new EventHandler(this.OnSelectionChanged3));
                    this.documentController.IsEnabled = true;
                    Logger2.Write(this.baseTitle + StringDecoder.DecodeString(540081846) + this.currentFilePath2);
                    Logger2.Write(StringDecoder.ResolveString(1017064867));
                    // The report refresh runs at most once per day: only when enabled, true by
                    // default, and the stored date is before today. An unset date reads as
                    // DateTime.MinValue, which always counts as before today.
                    if (this.activeScript.GetBool(StringDecoder.DecryptString2(687115360), true) && this.activeScript.GetDate(StringDecoder.DecodeString4(1467998980), DateTime.MinValue) < DateTime.Today) {
                        this.RefreshReport(false);
                    }
                    // The motion script uses device 0 of the measurement view and is exposed to
                    // the Python scope as a variable.
                    this.motionScript = new TORVITRO.Motion.MotionScript(this.measurementView.GetDevice(0), this.measurementView);
                    this.pythonScript.SetVariable(StringDecoder.DecodeString6(224053997), this.motionScript);
                    this.UpdateHeaderForUnits();
                } catch (Exception ex) {
                    Logger2.Write(ex);
                }
            } finally {
                this.IsEnabled = true;
            }
        }
    }
}
