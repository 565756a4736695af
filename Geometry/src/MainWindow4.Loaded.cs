/*
 * Runs the window's one-time startup. It shows the document pane and refreshes the camera view. It
 * starts the document store watching, builds the page filter and script panel, and wires the
 * change tracker to the drawing, pages and canvas. When isBusy is set, it loops a
 * WatcherConfigurer dialog until two stored values differ from their defaults, then loads and
 * checks a KeyBinder and reacts to its state. It then opens a document from DrawingHost or the
 * last stored file, or shows the layout dialog, hooks drawing events and creates the motion
 * script. The window stays disabled throughout and is re-enabled in a finally block; most failures
 * are logged rather than rethrown.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace Geometry
{
    public partial class MainWindow4
    {
        private void OnLoaded(object sender, EventArgs args)
        {
            // The timer only defers this load until the window is up, so it is stopped at once and
            // the load runs a single time.
            this.refreshTimer.Stop();
            // When this property is true, the window closes right away without any setup.
            if (this.ClipboardService)
            {
                // Returning right after Close keeps the rest of setup from running. Because this
                // happens before the try, the finally is not reached and IsEnabled is left as it
                // was.
                this.Close();
                return;
            }

            // Disabling the window blocks input while the steps below run. The outer finally turns
            // it back on even when a step throws or closes the window.
            this.IsEnabled = false;
            try
            {
                try
                {
                    // Failures in showing the pane, refreshing the view or starting scripting are
                    // caught together. The user sees an error box, hasLoadError is set and Close
                    // is called, but the method does not return, so the remaining steps still run.
                    try
                    {
                        this.documentPane.Show(this.dockingManager);
                        Logger.Write(new object[] { StringDecoder.DecodeString4(877434299) });
                        this.cameraService.RefreshView();
                        if (this.appController.GetBool(StringDecoder.DecodeString4(877434298), false))
                        {
                            this.TryInitializeScripting();
                        }
                    }
                    catch
                    {
                        MessageBox.Show(this.documentManager.GetString(StringDecoder.DecodeString(1266591733)), this.applicationTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                        this.hasLoadError = true;
                        this.Close();
                    }

                    // The notice appears only when the camera controller reports no changes, the
                    // load above did not fail and the stored flag (default true) is still set. The
                    // flag is then written as false, so later loads skip the notice while that
                    // stored value stays false.
                    if (!this.cameraService.GetController().GetHasChanges()
                        && !this.hasLoadError
                        && this.appController.GetBool(StringDecoder.Decode(1825513826), true))
                    {
                        MessageBox.Show(this.documentManager.GetString(StringDecoder.DecodeString4(877434297)), this.applicationTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                        this.appController.SetValue(StringDecoder.Decode(1825513826), false);
                    }
                    this.detailsPanel.RemoveFrom(0);

                    this.currentItem = null;

                    // The watcher start and document refresh are timed with DateTime.Now, and only
                    // the Minutes and Seconds parts are logged. A 75-second run logs 1 and 15,
                    // while a 3700-second run logs 1 and 40 because the hour is dropped. A failure
                    // here is logged with its message, and setup continues.
                    try
                    {
                        Logger.Write(new object[] { StringDecoder.ResolveString(1296867289) });
                        DateTime started = DateTime.Now;
                        this.documentStore.StartWatching(false);
                        this.RefreshOpenDocuments();
                        TimeSpan elapsed = DateTime.Now - started;
                        Logger.Write(new object[]
                        {
                            string.Concat(new object[]
                            {
                                StringDecoder.ResolveString3(1195819888),
                                elapsed.Minutes,
                                StringDecoder.DecryptString(65597192),
                                elapsed.Seconds
                            })
                        });
                    }
                    catch (Exception ex)
                    {
                        Logger.Write(new object[] { StringDecoder.DecodeString2(673209759) + ex.Message });
                    }

                    try
                    {
                        // Each load builds a new FileTree over the drawing and replaces
                        // pageFilter. OnSettingsChanged is registered with the script panel only
                        // after the panel's refresh. An exception is logged and skips the
                        // remaining steps of this block only.
                        this.pageFilter = new FileTree(this.drawing);
                        this.pageFilter.Refresh();
                        this.scriptPanel.Refresh();
                        this.scriptPanel.UpdateChangeHandler(new EventHandler(this.OnSettingsChanged));
                    }
                    catch (Exception ex)
                    {
                        Logger.Write(new object[] { StringDecoder.DecodeString5(1122166394) + ex.Message });
                    }

                    // The pairing is inverted relative to the names: the camera service's
                    // Activated event runs OnPanelsDisabled, and Deactivated runs OnPanelsEnabled.
                    this.cameraService.Activated += new EventHandler(this.OnPanelsDisabled);
                    this.cameraService.Deactivated += new EventHandler(this.OnPanelsEnabled);
                    // The tracker is wired to the drawing, its pages and the canvas before any document is
                    // opened, because opening and page activation below go through it.
                    this.changeTracker = new DrillDocument(this.pageIndex);
                    this.changeTracker.AddAlternateActivatedHandler(new EventHandler(this.OnExitClick));
                    this.changeTracker.RemoveAlternateActivatedHandler(new EventHandler(this.OnCancelClick));
                    this.changeTracker.SetHeader(this.drawing);
                    this.changeTracker.SetBody(this.drawingPages);
                    this.changeTracker.SetViewSettings(this.canvas);

                    // This block runs only when isBusy is set. Any exception inside it is logged
                    // and closes the window, and setup then continues with SaveFile below.
                    if (this.isBusy)
                    {
                        Logger.Write(new object[] { StringDecoder.DecodeString2(673209758) });
                        try
                        {
                            // The loop repeats while either stored value still equals the default
                            // passed to GetString. Each pass shows the dialog, and any result
                            // other than true leaves the loop with nothing written.
                            while (this.appController.GetString(StringDecoder.ResolveString2(2082973969), StringDecoder.DecodeString4(877434034)) == StringDecoder.DecodeString4(877434034)
                                || this.appController.GetString(StringDecoder.Decode(1825513825), StringDecoder.DecodeString5(1122166639)) == StringDecoder.DecodeString5(1122166639))
                            {
                                WatcherConfigurer dialog = new WatcherConfigurer();
                                if (dialog.ShowDialog() != true)
                                {
                                    break;
                                }

                                this.appController.SetValue(StringDecoder.ResolveString3(1195819891), dialog.GetFirstKey());
                                this.appController.SetValue(StringDecoder.Decode(1825513825), dialog.GetSecondKey());
                                // The option text is saved together with both extra boxes and a
                                // true flag only when it is non-null and differs from a fixed
                                // value. Otherwise a flag is stored as false.
                                if (dialog.optionBox.Text != null && dialog.optionBox.Text != StringDecoder.ResolveString(1296867048))
                                {
                                    this.appController.SetValue(StringDecoder.ResolveString2(2082973970), true);
                                    this.appController.SetValue(StringDecoder.ResolveString(1296867288), dialog.optionBox.Text);
                                    this.appController.SetValue(StringDecoder.ResolveString2(2082973894), dialog.firstExtraBox.Text);
                                    this.appController.SetValue(StringDecoder.DecryptString(65596931), dialog.secondExtraBox.Text);
                                }
                                else
                                {
                                    this.appController.SetValue(StringDecoder.DecryptString(65596928), false);
                                }
                            }

                            // Two stored strings, each with a fallback default, go to KeyBinder.
                            // Load is called before Verify, which receives currentPath and
                            // currentFilePath.
                            KeyBinder license = new KeyBinder(
                                this.appController.GetString(StringDecoder.ResolveString(1296867295), StringDecoder.DecodeString3(1419167300)),
                                this.appController.GetString(StringDecoder.ResolveString3(1195819737), StringDecoder.DecryptString(65597238)));
                            license.Load();
                            if (license.Verify(this.currentPath, this.currentFilePath))
                            {
                                // After a successful Verify there are three outcomes. A revoked
                                // binder shows an error, starts a process and overwrites a stored
                                // value. An activated binder signals DocumentController ready.
                                // Otherwise an error is shown, update info is shown when it
                                // differs from a fixed value, a process is started and another
                                // stored value is reset.
                                if (license.IsRevoked())
                                {
                                    MessageBox.Show(this.documentManager.GetString(StringDecoder.DecodeString5(1122166395)), this.applicationTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                                    Process.Start(StringDecoder.Decode(1825513824));
                                    this.appController.SetValue(StringDecoder.ResolveString3(1195819891), StringDecoder.DecryptString(65597238));
                                }
                                else
                                {
                                    // The binder's message is shown as information only when it
                                    // differs from a fixed value.
                                    if (license.GetMessage() != StringDecoder.ResolveString2(2082973737))
                                    {
                                        MessageBox.Show(license.GetMessage(), this.applicationTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    }

                                    if (license.IsActivated())
                                    {
                                        this.DocumentController.SignalReady();
                                    }
                                    else
                                    {
                                        MessageBox.Show(this.documentManager.GetString(StringDecoder.ResolveString(1296867294)), this.applicationTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                                        if (license.GetUpdateInfo() != StringDecoder.DecodeString(1266591437))
                                        {
                                            MessageBox.Show(this.documentManager.GetString(StringDecoder.ResolveString(1296867293)) + StringDecoder.ResolveString(1296866824) + license.GetUpdateInfo(), this.applicationTitle, MessageBoxButton.OK);
                                        }
                                        Process.Start(StringDecoder.ResolveString(1296867292));
                                        this.appController.SetValue(StringDecoder.DecodeString2(673209753), StringDecoder.DecodeString(1266591437));
                                    }
                                }
                            }
                            else
                            {
                                // When Verify fails, the KeyBinder message is appended only when
                                // it is non-empty. That message is also logged, and Process.Start
                                // is called with the log file path.
                                string message = StringDecoder.DecodeString2(673209752);
                                if (license.GetMessage().Length > 0)
                                {
                                    message = message + StringDecoder.ResolveString3(1195819890) + license.GetMessage();
                                }
                                MessageBox.Show(message, this.applicationTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                                Logger.Write(new object[] { license.GetMessage() });
                                Process.Start(Logger.GetLogFilePath());
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Write(new object[] { ex });
                            this.Close();
                        }
                    }

                    // SaveFile runs on every load before any document is opened, and ExitEditMode
                    // follows only when StartupFlags is true.
                    this.SaveFile();
                    if (this.StartupFlags)
                    {
                        this.ExitEditMode();
                    }

                    bool opened = false;
                    // A second DrawingHost entry that names an existing file takes precedence over
                    // the stored last file. Files whose extension differs from a fixed one go
                    // through OpenDocument, and matching ones go through LoadFile.
                    // Path.GetExtension keeps the dot and the comparison is ordinal, so an
                    // extension that differs only in letter case goes to OpenDocument.
                    if (this.DrawingHost.Length > 1 && File.Exists(this.DrawingHost[1]))
                    {
                        string path = this.DrawingHost[1];
                        if (Path.GetExtension(path) != StringDecoder.ResolveString(1296867235))
                        {
                            this.OpenDocument(path);
                        }
                        else
                        {
                            this.LoadFile(path);
                        }
                        opened = true;
                    }
                    else
                    {
                        // Otherwise the stored last file is reopened only when it differs from a
                        // fixed value, still exists and a stored flag (default true) is set.
                        string lastFile = this.appController.GetString(StringDecoder.ResolveString2(2082973968), StringDecoder.DecodeString4(877434034));
                        if (lastFile != StringDecoder.DecodeString2(673209530)
                            && File.Exists(lastFile)
                            && this.appController.GetBool(StringDecoder.Decode(1825513855), true))
                        {
                            this.OpenDocument(lastFile);
                            opened = true;
                        }
                    }

                    // When nothing was opened, the tracker is set inactive before the layout
                    // dialog is shown with both arguments false.
                    if (!opened)
                    {
                        this.changeTracker.SetActiveState(false);
                        this.ShowLayoutDialog(false, false);
                    }

                    // These calls need the tracker to have a current page and body at this point.
                    // A null from either getter throws into the outer catch, which only logs it
                    // and skips every step that follows.
                    this.changeTracker.GetCurrentPage().Activate();
                    this.changeTracker.GetCurrentBody().EnsureSelectedPage();
                    this.changeTracker.GetCurrentPage().Refresh();
                    this.changeTracker.GetCurrentBody().DeselectAllElements();

                    // The title and update handlers are attached only after the startup open, so
                    // the load itself does not trigger UpdateTitle or OnUpdateTick through these
                    // registrations.
                    this.changeTracker.SetActiveState(false);
                    this.drawing.AddChangedHandler(new EventHandler(this.UpdateTitle));
                    this.drawing.AddUpdatedHandler(new EventHandler(this.OnUpdateTick));

                    this.cameraService.IsEnabled = true;
                    Logger.Write(new object[] { this.currentPath2 + StringDecoder.ResolveString2(2082973975) + this.currentTitle });
                    Logger.Write(new object[] { StringDecoder.DecodeString4(877434296) });

                    // When the stored flag (default true) is set, RunWorkflow(false) runs only if
                    // the stored date is before today. A missing date falls back to
                    // DateTime.MinValue, which is earlier than any date, so the workflow runs.
                    if (this.appController.GetBool(StringDecoder.DecodeString(1266591732), true))
                    {
                        DateTime ends = this.appController.GetDate(StringDecoder.ResolveString3(1195819893), DateTime.MinValue);
                        if (ends < DateTime.Today)
                        {
                            this.RunWorkflow(false);
                        }
                    }

                    // The motion script is built from LayoutExtensions command 0 and handed to
                    // pythonScript as a variable. This is the last step, so an exception anywhere
                    // earlier in this try skips it.
                    this.motionScript = new TORVITRO.Motion.MotionScript(this.LayoutExtensions.GetCommand(0), this.LayoutExtensions);
                    this.pythonScript.SetVariable(StringDecoder.DecodeString5(1122166340), this.motionScript);
                }
                catch (Exception ex)
                {
                    // Anything not caught by an inner handler is only logged. The window stays
                    // open unless an earlier step already called Close.
                    Logger.Write(new object[] { ex });
                }
            }
            finally
            {
                this.IsEnabled = true;
            }
        }
    }
}
