using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Threading;


namespace Geometry {
    
    
    public partial class MainWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        
        /// <summary>
        /// Routes each toolbar button to its handler. The button names do not match the
        /// measurementView actions they trigger, so check the handler body rather than the name.
        /// </summary>
        private void WireToolbarEvents() {
            this.documentRouter.AddGenerateClicked(new System.EventHandler(this.OnGenerateClicked));
            this.documentRouter.AddEditCommitted(new System.EventHandler(this.OnEditCommitted));
            this.documentRouter.AddToolChanged(new System.EventHandler(this.OnToolChanged));
            this.documentRouter.AddResetClicked(new System.EventHandler(this.OnResetClicked));
            this.documentRouter.AddSelectionChanged(new System.EventHandler(this.OnSelectionChanged));
            this.documentRouter.AddPanClicked(new System.EventHandler(this.OnPanClicked));
            this.documentRouter.AddAboutClicked(new System.EventHandler(this.OnAboutClicked));
            this.documentRouter.AddZoomInClicked(new System.EventHandler(this.OnZoomInClicked));
            this.documentRouter.AddExportClicked(new System.EventHandler(this.OnExportClicked));
            this.documentRouter.AddSaveClicked(new System.EventHandler(this.OnSaveClicked));
            this.documentRouter.AddStopClicked(new System.EventHandler(this.OnStopClicked));
            this.documentRouter.AddPreviewClicked(new System.EventHandler(this.OnPreviewClicked));
        }
        
        private void OnPreviewClicked(object sender, System.EventArgs e) {
            this.measurementView.ReleaseBrakes();
        }
        
        private void OnStopClicked(object sender, System.EventArgs e) {
            this.measurementView.ResumeTracking();
        }
        
        private void OnSaveClicked(object sender, System.EventArgs e) {
            this.measurementView.Run();
        }
        
        private void OnExportClicked(object sender, System.EventArgs e) {
            // Stops motion first, then updates the plot bounds. The cast yields null when the
            // active tool is not a SurfacePlot2, and then no bounds are updated.
            this.measurementView.ShutdownMotion();
            ((object)this.documentView2.GetActiveTool() as SurfacePlot2)?.UpdateBounds();
        }
        
        private void OnZoomInClicked(object sender, System.EventArgs e) {
            this.measurementView.ApplyRates();
        }
        
        private void OnAboutClicked(object sender, System.EventArgs e) {
        }
        
        private void OnPanClicked(object sender, System.EventArgs e) {
            this.measurementView.AdvanceSlew();
        }
        
        private void OnSelectionChanged(object sender, System.EventArgs e) {
            // Restart is issued only while a SurfacePlot2 is the active tool.
            if (this.documentView2.GetActiveTool() is SurfacePlot2) {
                this.measurementView.Restart();
            }
        }
        
        private void OnResetClicked(object sender, System.EventArgs e) {
        }
        
        /// <summary>
        /// With a toolpath tool this resumes the generator, which may not exist yet. With a plot it
        /// updates the axes.
        /// </summary>
        private void OnToolChanged(object sender, System.EventArgs e) {
            if (this.documentView2.GetActiveTool() is MillToolpath && this.dockHost != null) {
                this.dockHost.Resume();
            } else if (this.documentView2.GetActiveTool() is SurfacePlot2) {
                this.measurementView.UpdateAxes();
            }
        }
        
        /// <summary>
        /// Mirrors OnToolChanged. A toolpath tool pauses the generator, and a plot restarts
        /// measurement.
        /// </summary>
        private void OnEditCommitted(object sender, System.EventArgs e) {
            if (this.documentView2.GetActiveTool() is MillToolpath && this.dockHost != null) {
                this.dockHost.Pause();
            } else if (this.documentView2.GetActiveTool() is SurfacePlot2) {
                this.measurementView.Restart();
            }
        }
        
        /// <summary>
        /// For a toolpath tool the generator is rebuilt before starting. Otherwise the layout is
        /// rebuilt and the state machine runs only when measurementView reports ready.
        /// </summary>
        private void OnGenerateClicked(object sender, System.EventArgs e) {
            if (this.documentView2.GetActiveTool() is MillToolpath) {
                this.RebuildToolpaths();
                if (this.dockHost != null) {
                    this.dockHost.Start();
                }
            } else {
                this.BuildDockLayout(false);
                if (this.measurementView.IsReady()) {
                    this.measurementView.RunStateMachine();
                }
            }
        }
        
        /// <summary>
        /// Rebuilds the toolpath generator from the cutters referenced by the sheets. If a
        /// generator exists and is running, only a message is logged and the current generator
        /// stays in place.
        /// </summary>
        private void RebuildToolpaths() {
            TryLoadDrawing();
            this.documentRouter.ResetProgress();
            global::Geometry.DockingGroup.ActivateContent(this.previewDocument, 364, 266);
            global::Geometry.BeveledShape.SetTitle(this.previewDocument, this.localizer.GetString((object)global::Geometry.StringDecoder.DecodeString6(224054003)), 905, 973);
            if (this.dockHost != null && this.dockHost.IsRunning()) {
                object[] messages = new object[1];
                messages[0] = this.localizer.GetString((object)global::Geometry.StringDecoder.Decrypt(957506425));
                global::Geometry.Logger2.Log(messages);
            } else {
                // Set once any sheet holds a SurfacePlot shape. This picks PathBuilder3D over
                // TerrainSurface below.
                bool hasSurface = false;
                // Starts from the first sheet's cutter. If its catalog name is not found, the
                // sheet is pointed at the first entry of debugSession, so debugSession must hold
                // at least one entry.
                MillCutter cutter = (MillCutter)this.debugSession.FindByName(this.currentTree.GetSheets()[0].CatalogName);
                if (cutter == null) {
                    this.currentTree.GetSheets()[0].CatalogName = this.debugSession[0].GetLabel();
                    cutter = (MillCutter)this.debugSession[0];
                }
                // Each sheet with an unknown cutter name is reassigned to the first entry. The
                // cutter with the smallest tolerance across all sheets wins, so the step size
                // follows the finest cutter.
                foreach (Toolpath toolpath in this.currentTree.GetSheets()) {
                    if (this.debugSession.FindByName(toolpath.CatalogName) == null) {
                        toolpath.CatalogName = this.debugSession[0].GetLabel();
                    }
                    if (((MillCutter)this.debugSession.FindByName(toolpath.CatalogName)).GetTolerance() < cutter.GetTolerance()) {
                        cutter = (MillCutter)this.debugSession.FindByName(toolpath.CatalogName);
                    }
                    // Scanning stops once one surface is found, because a single one is enough to
                    // decide the tool type.
                    if (!hasSurface) {
                        foreach (Shape3D shape in toolpath) {
                            if (shape is SurfacePlot) {
                                hasSurface = true;
                                break;
                            }
                        }
                    }
                }
                global::Geometry.SettingsStore2.FieldAccessor.SetValue(global::Geometry.StringDecoder.DecryptString2(687115369), cutter.GetShapeType() == TORVITRO.Cam.MillType.Plasma);
                // Step size is half the finest tolerance, halved again for Triangle cutters, then
                // divided by 10 when applied. For example, tolerance 0.4 gives 0.2, then 0.1 for
                // Triangle, then 0.01.
                double stepSize = cutter.GetTolerance() / 2d;
                if (cutter.GetShapeType() == TORVITRO.Cam.MillType.Triangle) {
                    stepSize /= 2d;
                }
                // The active tool is reused when it already has the right type, so its state
                // survives a rebuild. A new one is made only on a type mismatch.
                ActiveTool tool = this.documentView2.GetActiveTool();
                if (hasSurface) {
                    if (!(tool is PathBuilder3D)) {
                        tool = new PathBuilder3D(this.documentRouter.GetViewport());
                    }
                } else {
                    if (!(tool is TerrainSurface)) {
                        tool = new TerrainSurface(this.documentRouter.GetViewport());
                    }
                }
                // SetActiveTool is called only when the instance changed, which avoids re-setting
                // the same tool.
                if (tool != this.documentView2.GetActiveTool()) {
                    this.documentView2.SetActiveTool(tool);
                }
                ((MillToolpath)tool).SetTools(this.debugSession);
                ((MillToolpath)tool).SetMetric(this.dialogService.GetUnits() == TORVITRO.GraphicsUnit.Millimeter);
                // A zero or negative tolerance would give a step that is not positive, so
                // Tolerances.DefaultToolSize / 2 is used instead.
                if (stepSize > 0d) {
                    ((MillToolpath)tool).SetStepSize(stepSize / 10d);
                } else {
                    ((MillToolpath)tool).SetStepSize(global::Geometry.Tolerances.DefaultToolSize / 2d);
                }
                // layoutMode 16 selects the advanced tool mode and options panel. Every other
                // value falls back to the standard ones.
                if (this.layoutMode == 16) {
                    ((MillToolpath)tool).EnableAdvancedMode();
                    this.documentRouter.ShowAdvancedOptions();
                } else {
                    ((MillToolpath)tool).EnableStandardMode();
                    this.documentRouter.ShowStandardOptions();
                }
                this.documentRouter.SetResolution(global::Geometry.SettingsStore2.FieldAccessor.GetDouble(global::Geometry.StringDecoder.DecodeString5(1434660686), 9d));
                tool.SetDetailLevel(global::Geometry.SettingsStore2.FieldAccessor.GetInt(global::Geometry.StringDecoder.DecodeString3(1540053228), 0));
                this.documentView2.RefreshView();
                // A fresh generator replaces the previous one on every rebuild that reaches this
                // branch. It is bound to the tool and cutter list set up above.
                this.dockHost = new GCodeGenerator(this.dialogService, (MillToolpath)tool, this.debugSession);
                this.dockHost.SetCancelToken(this.exportOptions);
            }
            // dockHost is non-null here in both branches, because the running branch requires it
            // and the other branch assigns it.
            ScriptPage command = this.GetCurrentCommand();
            if (command != null) {
                this.dockHost.WriteSkipOutput(command.Identifier() == global::Geometry.StringDecoder.ResolveString(1017064890));
            }
        }
        
        private string outputFileName = global::Geometry.StringDecoder.Decrypt(957506424);
        
        private string fileFilter = global::Geometry.StringDecoder.DecodeString4(1467998986);
        
        private string lastDirectory = global::Geometry.StringDecoder.DecryptString2(687115368);
        
        private string dialogCaption = global::Geometry.StringDecoder.ResolveString(1017064893);
        
        private string defaultFileName = global::Geometry.StringDecoder.DecryptString(1890623907);
        
        private string templatePath = global::Geometry.StringDecoder.DecodeString2(1906432917);
        
        private string captionText = global::Geometry.StringDecoder.DecodeString5(1434660687);
        
        private string baseTitle = global::Geometry.StringDecoder.DecodeString3(1540053229);
        
        private string documentName = global::Geometry.StringDecoder.DecodeString(540081870);
        
        private int layoutMode = 15;
        
        public MainWindow() {
            global::Geometry.CanvasHelper.Owner = this;
            global::Geometry.AppInfo.SetCompany(global::Geometry.StringDecoder.DecodeString(540081869));
            global::Geometry.AppInfo.SetProduct(global::Geometry.StringDecoder.DecodeString(540081868));
            global::Geometry.AppInfo.Initialize();
            global::Geometry.AppInfo.LoadPaths();
            // The settings path must be set before ImportEntries and the settings load, which read
            // from it.
            global::Geometry.AppInfo.SetSettingsPath(global::Geometry.PathBuilder.Combine(global::Geometry.AppInfo.GetAppDataPath(), global::Geometry.StringDecoder.ResolveString(1017064624), global::Geometry.VertexBufferManager2.ReadSource(global::Geometry.AppInfo.GetExecutableName(), 528, 590), global::Geometry.StringDecoder.DecodeString(540081867), 671, 705));
            this.ImportEntries();
            new ItemRegistry();
            this.currentFilePath2 = this.defaultFileName;
            int argIndex;
            int processId;
            HardwareLicense license;
            System.Windows.Forms.PrintDialog printDialog;
            // The temp folder is emptied and then recreated. Each step has its own try, so a
            // failure in one is logged and does not stop the other or the start-up.
            try {
                global::Geometry.FileHelper.ClearDirectory(global::Geometry.AppInfo.GetTempPath(), true);
            }
            catch (System.Exception ex) {
                object[] messages = new object[1];
                messages[0] = global::Geometry.SyntaxColorizer.ConcatStrings(global::Geometry.StringDecoder.ResolveString(1017064892), global::Geometry.MotionDevice.GetExceptionText(ex, 789, 822), 673, 697);
                global::Geometry.Logger2.Log(messages);
            }
            try {
                global::Geometry.FileHelper.EnsureDirectory(global::Geometry.AppInfo.GetTempPath());
            }
            catch (System.Exception ex) {
                object[] messages = new object[1];
                messages[0] = global::Geometry.SyntaxColorizer.ConcatStrings(global::Geometry.StringDecoder.DecryptString(1890623904), global::Geometry.MotionDevice.GetExceptionText(ex, 640, 675), 120, 96);
                global::Geometry.Logger2.Log(messages);
            }
            // Opens the shared named mutex. If that throws, a new unowned mutex with the same name
            // is created instead.
            try {
                this.singleInstanceMutex = global::Geometry.RemoteSettingsClient.OpenMutex(global::Geometry.StringDecoder.DecodeString4(1467998985), 569, 598);
            }
            catch {
                this.singleInstanceMutex = new System.Threading.Mutex(false, global::Geometry.StringDecoder.DecodeString4(1467998985));
            }
            // The stored edition number replaces the field's default of 15. Values 14, 15 and 16
            // are handled in the switch below.
            this.layoutMode = global::Geometry.TrialManager.LoadStoredNumber(14);
            this.exportOptions = new LicenseChecker();
            this.refreshTimer2 = new System.Windows.Threading.DispatcherTimer();
            // The 12300 ms timer calls OnWindowLoaded once it fires. It is started only after
            // LoadSettings has run.
            global::Geometry.UndoRedoHistory.SetInterval(this.refreshTimer2, global::Geometry.DocumentExporter.ToTimeSpan(12300d, 785, 829), 367, 338);
            global::Geometry.SelectionTool.AttachTick(this.refreshTimer2, new System.EventHandler(OnWindowLoaded), 214, 209);
            global::Geometry.ProtectedStore.SetTimerEnabled(this.refreshTimer2, true, 745, 730);
            LoadSettings();
            global::Geometry.ValueStore.StartTimer(this.refreshTimer2, 121, 5);
            if (global::Geometry.TrialManager.CheckTrial(2000)) this.exportOptions.StartTrial();
            this.logWriter = new SplashWindow();
            // Appends the edition name to the splash caption. An unknown edition replaces the
            // caption entirely.
            switch (this.layoutMode) {
                case 15:
                    this.templatePath = PririTra.Script.Dot.Concat(new object[] { this.templatePath, global::Geometry.StringDecoder.DecodeString5(1434660462), 'S', 't', 'a', 'n', 'd', 'a', 'r', 'd' }, 160, 155);
                    break;
                case 16:
                    this.templatePath = PririTra.Script.Dot.Concat(new object[] { this.templatePath, global::Geometry.StringDecoder.DecodeString2(1906432659), 'P', 'r', 'o', 'f', 'e', 's', 's', 'i', 'o', 'n', 'a', 'l' }, 124, 71);
                    break;
                case 14:
                    this.templatePath = PririTra.Script.Dot.Concat(new object[] { this.templatePath, global::Geometry.StringDecoder.DecodeString(540082069), 'F', 'r', 'e', 'e' }, 697, 642);
                    break;
                default:
                    this.templatePath = global::Geometry.StringDecoder.ResolveString(1017064632);
                    break;
            }
            global::Geometry.LanguageProvider.SetTextValue(this.logWriter.caption, this.templatePath, 494, 456);
            global::Geometry.ViewBase.ShowWindow(this.logWriter, 234, 167);
            this.isPrinting2 = false;
            this.culture = global::Geometry.PointMath.GetCurrentCulture(global::Geometry.SplineShape.CurrentThread(396, 475), 859, 895);
            this.commandLineArgs = global::Geometry.WindowHost.ReadArguments(63, 70);
            // Scans start-up options in order.
            for (argIndex = 0; argIndex < this.commandLineArgs.Length; argIndex++) {
                // This option deletes the user data folder and returns before InitializeComponent.
                // isPrinting2 then makes OnWindowLoaded schedule the shutdown tick.
                if (global::Geometry.ArcSegment.StringsEqual(this.commandLineArgs[argIndex], global::Geometry.StringDecoder.DecodeString2(1906432916), 114, 0)) {
                    global::Geometry.FileHelper.DeleteFolder(global::Geometry.AppInfo.GetUserDataPath());
                    this.isPrinting2 = true;
                    return;
                }
                if (global::Geometry.ArcSegment.StringsEqual(this.commandLineArgs[argIndex], global::Geometry.StringDecoder.DecryptString(1890623905), 602, 552)) this.isExporting = true;
                if (global::Geometry.ArcSegment.StringsEqual(this.commandLineArgs[argIndex], global::Geometry.StringDecoder.DecodeString4(1467998984), 758, 644)) this.hasSavedSettings = true;
                // This option takes the following argument as a process id. The guard keeps the
                // index in range, and the index is advanced so the id is not read as an option.
                if (global::Geometry.ArcSegment.StringsEqual(this.commandLineArgs[argIndex], global::Geometry.StringDecoder.DecodeString(540081866), 205, 191) && argIndex < this.commandLineArgs.Length - 1) {
                    try {
                        processId = global::Geometry.StatusIndicator.ParseInt(this.commandLineArgs[argIndex = argIndex + 1], 478, 457);
                        // Blocks until that process has exited, so a previous copy can release its
                        // files. -1 skips the wait, and a parse failure is swallowed.
                        if (processId != -1) while (global::Geometry.TrackReader.FindProcess(processId, 756, 706) != null) global::Geometry.Diagnostics2.Wait();
                    }
                    catch (System.Exception) {
                    }
                }
            }
            this.InitializeComponent();
            this.entryLabels = new System.Collections.Generic.List<string>();
            this.pendingItems = new System.Collections.Generic.List<object>();
            this.breakpointManager = new UndoRedoHistory();
            this.fontMap = new System.Collections.Generic.Dictionary<DrawingItem, DrawingItem>();
            this.breakpointManager.AddRedoHandler(new HistoryHandler(ReadPageItemsDetailed));
            this.breakpointManager.AddUndoHandler(new HistoryHandler(ReadPageItems));
            this.breakpointManager.AddChanged(new System.EventHandler(OnCheckAllClick));
            this.breakpointManager.AddReset(new System.EventHandler(OnUncheckAllClick));
            this.openDocuments = new System.Collections.Generic.List<DrawingItem>();
            this.closedTabs = new System.Collections.Generic.List<DrawingItem>();
            this.activeTabIndex = 1000;
            this.fileWatcher = new NamedGroup(this.breakpointManager);
            // Only the second argument is checked here, unlike the loop above which checks every
            // position.
            if (this.commandLineArgs.Length > 1 && global::Geometry.ArcSegment.StringsEqual(this.commandLineArgs[1], global::Geometry.StringDecoder.DecryptString(1890623966), 715, 697)) global::Geometry.FileHelper.DeleteFolder(global::Geometry.AppInfo.GetUserDataPath());
            this.InitializeWorkspace();
            // Any failure while loading settings, language, menus or commands is logged, and the
            // window still finishes constructing.
            try {
                global::Geometry.AppInfo.SetReadOnly(false);
                this.activeScript = new SettingsStore2();
                this.activeScript.Load();
                global::Geometry.AppInfo.SetPortable(false);
                this.activeScript.SetValue(global::Geometry.StringDecoder.ResolveString(1017064895), global::Geometry.AppInfo.GetSettingsPath());
                // The localizer is also published as Localizer.Creator for code that has no window
                // reference.
                this.localizer = global::Geometry.Localizer.Creator = new Localizer();
                this.localizer.SetUseDefaults(false);
                this.localizer.LoadLanguage(global::Geometry.AppInfo.GetLanguage());
                this.ChooseEntry();
                this.ManageEntries();
                UpdateTitle(null);
                this.commandRunner = new ScriptFileList();
                global::Geometry.Tessellator.CreateInstance();
                System.Windows.Application.Current.Resources[global::Geometry.StringDecoder.DecodeString6(224054002)] = new System.Windows.ResourceDictionary();
                this.Name = global::Geometry.StringDecoder.DecodeString2(1906432919);
                // When isAutoSave2 is set, a hardware licence is generated and its path is logged.
                if (this.isAutoSave2) {
                    license = new HardwareLicense();
                    license.Generate();
                    object[] messages = new object[1];
                    messages[0] = global::Geometry.StringDecoder.DecodeString6(224054001) + license.LicensePath();
                    global::Geometry.Logger2.Log(messages);
                }
                this.measurementView = new BeamSolver();
                this.measurementView.LoadSettings();
                this.BuildMenu();
                this.BuildDockContents();
                this.BuildRecentMenu();
                SetupCommands();
                this.WireHandlers();
            }
            catch (System.Exception ex) {
                object[] messages = new object[1];
                messages[0] = ex.Message;
                global::Geometry.Logger2.Log(messages);
            }
            // A PrintDialog is created only to capture default PrinterSettings. The dialog is
            // disposed right away and the settings object is kept.
            printDialog = new System.Windows.Forms.PrintDialog();
            this.printerSettings = printDialog.PrinterSettings;
            printDialog.Dispose();
        }
        
        /// <summary>
        /// Runs on the start-up timer tick. Only in the early-exit case does it start a one-second
        /// timer that calls OnShutdownTimerTick.
        /// </summary>
        private void OnWindowLoaded(object sender, System.EventArgs e) {
            if (this.isPrinting2) {
                this.refreshTimer = new System.Windows.Threading.DispatcherTimer();
                global::Geometry.UndoRedoHistory.SetInterval(this.refreshTimer, new System.TimeSpan(0, 0, 1), 808, 789);
                global::Geometry.SelectionTool.AttachTick(this.refreshTimer, new System.EventHandler(this.OnShutdownTimerTick), 612, 611);
                this.refreshTimer.Start();
            }
        }
    }
}
