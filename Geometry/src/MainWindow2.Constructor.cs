namespace Geometry
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Windows;
    using System.Windows.Threading;

    public partial class MainWindow2 : Window
    {
        private string currentFilePath2 = StringDecoder.DecodeString4(978986666);
        private string applicationName = StringDecoder.DecryptString2(920046695);
        private string exportFileName = StringDecoder.DecodeString2(417595784);
        private string statusText = StringDecoder.DecryptString3(871140044);
        private string defaultFileName = StringDecoder.DecodeString3(1596659519);
        private string extensionText = StringDecoder.DecryptString(428063149);
        private string dialogFilter = StringDecoder.DecryptString4(1188681284);
        private string caption = StringDecoder.DecodeText(1401823021);
        private string appTitle2 = StringDecoder.ResolveCachedString(1265196726);
        private string currentDirectory = StringDecoder.DecodeString(1390533393);
        private string backupPath = StringDecoder.DecodeString4(978986665);
        private int instanceCount = 13;

        public MainWindow2()
        {
            // The field initializer is always replaced here by the value from
            // TrialManager.LoadDaysRemaining, so the 13 above never reaches CodeChecker.
            instanceCount = TrialManager.LoadDaysRemaining(14);
            history = new FlagTracker();
            appTitle = StringDecoder.DecodeString(1390533392); appPath = StringDecoder.DecodeString4(978986845);
            new CodeChecker(instanceCount); ApplyViewMode(); Title = StringDecoder.DecodeString(1390533207); ElementSearch.MainWindow = this;
            AppPaths.SetVendorName(StringDecoder.DecryptString(428063138));
            AppPaths.SetProductName(StringDecoder.DecryptString(428063139));
            AppPaths.SetVersionName(StringDecoder.DecryptString(428063136));
            AppPaths.Initialize(); AppPaths.SetExecutablePath(appPath);
            AppPaths.SetDataFolder(SlideGroup.Concatenate(AppPaths.GetDataFolder(), StringDecoder.DecryptString4(1188681553), appTitle, StringDecoder.DecodeText(1401823022), 660, 667));
            RewriteScripts(); new ItemRegistry();
            try
            {
                // The temp folder is cleared on every start. A failure is logged and does not stop
                // startup.
                FileUtilities.TryDeleteDirectory(AppPaths.GetTempFolder(), true);
            }
            catch (Exception ex)
            {
                object[] objs = new object[1]{PageEnumerator.JoinText(StringDecoder.DecodeString4(978986664),
                    AxisBuffer.GetExceptionMessage(ex, 905, 1013), 409, 401)};
                FileLogger.Write(objs);
            }
            try
            {
                FileUtilities.TryRunCommandLine(AppPaths.GetTempFolder());
            }
            catch (Exception ex)
            {
                object[] objs = new object[1] { PageEnumerator.JoinText(StringDecoder.DecryptString2(920046694),
                    AxisBuffer.GetExceptionMessage(ex, 778, 886), 442, 434) };
                FileLogger.Write(objs);
            }
            try
            {
                // If opening the named mutex throws, a new one is created under the same name with
                // initiallyOwned false.
                singleInstanceMutex = ApplicationHelpers.OpenMutex(StringDecoder.ResolveCachedString(1265196727), 77, 100);
            }
            catch
            {
                this.singleInstanceMutex = new Mutex(false, StringDecoder.ResolveCachedString(1265196727));
            }
            this.autoSaveTimer = new DispatcherTimer();
            AxisBuffer.SetTimerInterval(autoSaveTimer, SecondaryKeyTables.ToTimeSpan(12300d, 538, 520), 320, 335);
            PathRendererBase.AttachTick(autoSaveTimer, RefreshRequested, 496, 469);
            XmlPostClient.SetTimerEnabled(autoSaveTimer, true, 397, 453);
            RefreshEditorState();
            LineDrawList.StartTimer(autoSaveTimer, 197, 216);
            // The history tracker created above is locked when the trial check passes.
            // GenerateToolpath later hands this same tracker to every GCodeWriter, so the lock
            // state carries over to output generation.
            if (TrialManager.CheckTrial(2000)) this.history.Lock();
            isPrintPending = false;
            this.culture = LabeledItem.GetCurrentCulture(OperationList.GetCurrentThread(310, 287), 230, 223);
            commandLineArgs = PropertyBag4.GetCommandLineArguments(906, 935);
            // Switches are matched one argument at a time, so several can be given together in any
            // order. The first switch below is the exception because it ends the loop.
            for (int i = 0; i < commandLineArgs.Length; i++)
            {
                if (PolylineVisual3D.StringEquals(commandLineArgs[i], StringDecoder.DecryptString(428063137), 315, 337))
                {
                    // This returns from the constructor before InitializeComponent, settings,
                    // translations and panes are set up. Only isPrintPending is left for
                    // OnStartupTimerTick to act on, so nothing after this line may be assumed to
                    // have run in that mode.
                    FileUtilities.TryProcessLines(AppPaths.GetLogFile()); isPrintPending = true; return;
                }
                else
                {
                    if (PolylineVisual3D.StringEquals(commandLineArgs[i], StringDecoder.DecodeString3(1596659504), 897, 1003))
                    {
                        hasRasterOption = true;
                    }
                    if (PolylineVisual3D.StringEquals(commandLineArgs[i], StringDecoder.DecryptString2(920046689), 939, 961))
                    {
                        hasContourOption = true;
                    }
                    // The switch is honoured only when another argument follows it. The ++i below
                    // consumes that argument, so the loop never tests it as a switch.
                    if (PolylineVisual3D.StringEquals(commandLineArgs[i], StringDecoder.ResolveCachedString(1265196724), 726, 700) &&
                        i < commandLineArgs.Length - 1)
                    {
                        int processId;
                        try
                        {
                            processId = BranchGenerator.ParseInt(commandLineArgs[++i], 1006, 947);
                            // A value of -1 skips waiting. Otherwise startup blocks here, calling
                            // ControlHelpers.Initialize on each pass, for as long as a process
                            // with that id is found. A value that does not parse is swallowed by
                            // the empty catch, and startup goes on.
                            if (processId != -1)
                            {
                                while (ModelExporter.FindProcessById(processId, 278, 375) != null)
                                {
                                    ControlHelpers.Initialize();
                                }
                            }
                        }
                        catch (Exception) { }
                    }
                }
            }
            // InitializeComponent runs only after the argument loop, so a process-id wait holds up
            // window creation.
            InitializeComponent();
            this.recentFiles = new System.Collections.Generic.List<string>();
            this.pendingItems = new System.Collections.Generic.List<object>();

            colorThemeManager = new UndoManager();
            documentIndex = new System.Collections.Generic.Dictionary<PathNode,
                PathNode>();
            
            // The undo and redo handlers are attached before the manager is passed to DataTable,
            // so changes made through it already raise these events.
            colorThemeManager.add_Redoing(ReadGroupTree);
            colorThemeManager.add_Undoing(ReadElementTree);
            colorThemeManager.add_StateChanged(CommitChanges);
            colorThemeManager.add_Reset(RevertChanges);

            changedNodes = new System.Collections.Generic.List<PathNode>();
            closedDocuments = new System.Collections.Generic.List<PathNode>();
            maxUndoLevels = 1000;

            gutterRenderer = new DataTable(colorThemeManager);
            // Unlike the loop above, this test looks only at the second argument, index 1. The
            // same switch in any other position is ignored here.
            if (commandLineArgs.Length > 1 && PolylineVisual3D.StringEquals(commandLineArgs[1], StringDecoder.DecodeString3(1596659505), 329, 291))
            {
                FileUtilities.TryProcessLines(AppPaths.GetLogFile());
            }
            PrepareWorkspace();

            // Any exception in this block skips every later step, including building the menus,
            // panes and drawing services. Only its message is logged, and the window still opens.
            try
            {
                AppPaths.CreateSettingsFolder(false);
                settingsStore = new PropertyBag2();
                settingsStore.Load();
                AppPaths.CreateDataFolder(false);
                settingsStore.SetValue(StringDecoder.DecryptString3(871140035), AppPaths.GetVersion());
                localizer = DocumentManager.Instance = new DocumentManager();
                localizer.Enabled(false);
                localizer.LoadEntries(AppPaths.GetLanguageFile());
                PickFromList();
                ShowOptionsDialog();
                editorHost = new ScriptFolder();
                Tesselator.CreateInstance();
                // This assigns a new, empty ResourceDictionary under that key, replacing any
                // resources already stored there.
                DocumentFile.GetAppResources(GdiCleanup.GetApplication(28, 13), 436, 418)[StringDecoder.DecodeString2(417595787)] = new System.Windows.ResourceDictionary();
                Name = StringDecoder.ResolveCachedString(1265196725);
                if (isExporting)
                {
                    LicenseDevice licenseDevice = new LicenseDevice();
                    licenseDevice.Refresh();
                    object[] objs = new object[1] { StringDecoder.DecodeString2(417595786) +
                        licenseDevice.MachineName()};
                    FileLogger.Write(objs);
                }
                this.outputPanel2 = new Allocator();
                this.outputPanel2.RefreshState();
                BuildMenu();
                InitializePanes();
                BuildMenuItems();
                RegisterDrawingServices();
                CompleteStartup();
            }
            catch (Exception ex)
            {
                object[] objs = new object[1] { ex.Message };
                FileLogger.Write(objs);
            }
            // The dialog is created only to capture its default PrinterSettings and is disposed at
            // once. This runs even when the settings block above failed.
            var printDialog = new System.Windows.Forms.PrintDialog();
            printerSettings = printDialog.PrinterSettings;
            printDialog.Dispose();
        }

        private void OnStartupTimerTick(object sender, RoutedEventArgs e)
        {
            if (isPrintPending)
            {
                // The DispatcherTimer ticks every second and calls OnWindowLoaded on each tick
                // until something stops it.
                this.refreshTimer = new DispatcherTimer();
                AxisBuffer.SetTimerInterval(this.refreshTimer, new TimeSpan(0, 0, 1), 19, 28);
                PathRendererBase.AttachTick(this.refreshTimer, new System.EventHandler(this.OnWindowLoaded), 59, 30);
                this.refreshTimer.Start();
            }
        }

        private void WireDockEvents()
        {
            // Only the add_ calls here connect a handler. The handlers passed to remove_ are not
            // connected by this method.
            this.dockManager.add_PlaybackStarted(new EventHandler(this.OnRunRequested));
            this.dockManager.remove_PlaybackStarted(new EventHandler(this.OnEditRequested2));
            this.dockManager.remove_FrameChanged(new EventHandler(this.OnPrintRequested));
            this.dockManager.add_ExportRequested(new EventHandler(this.OnSaveRequested));
            this.dockManager.add_PlaybackPaused(new EventHandler(this.OnSelectionChanged));
            this.dockManager.remove_RecordingStarted(new EventHandler(this.OnDocumentClosed));
            this.dockManager.add_RecordingStopped(new EventHandler(this.OnDocumentOpened));
            this.dockManager.add_Loaded(new EventHandler(this.OnDockItemSelected));
            this.dockManager.remove_Reset(new EventHandler(this.OnDockItemRefresh));
            this.dockManager.add_Completed(new EventHandler(this.OnDockItemExpanded));
            this.dockManager.remove_Cancelled(new EventHandler(this.OnDockItemCollapsed));
            this.dockManager.add_Saved(new EventHandler(this.OnDockItemClicked));
        }

        private void OnDockItemClicked(object sender, EventArgs e)
        {
            this.outputPanel2.UpdateChannels();
        }

        private void OnDockItemCollapsed(object sender, EventArgs e)
        {
            this.outputPanel2.DispatchRemaining();
        }

        private void OnDockItemExpanded(object sender, EventArgs e)
        {
            this.outputPanel2.Restart();
        }

        private void OnDockItemRefresh(object sender, EventArgs e)
        {
            this.outputPanel2.ShutdownSlots();
            (this.documentOptions.get_Renderer() as SurfacePlot)?.RecalculateBounds();
        }

        private void OnDockItemSelected(object sender, EventArgs e)
        {
            this.outputPanel2.ApplyWaypointUpdates();
        }

        private void OnDocumentOpened(object sender, EventArgs e)
        {
        }

        private void OnDocumentClosed(object sender, EventArgs e)
        {
            this.outputPanel2.AdvanceSlots();
        }

        private void OnSelectionChanged(object sender, EventArgs e)
        {
            if (this.documentOptions.get_Renderer() is SurfacePlot)
            {
                this.outputPanel2.Reset();
            }
        }

        private void OnSaveRequested(object sender, EventArgs e)
        {
        }

        private void OnPrintRequested(object sender, EventArgs e)
        {
            // The simulator check comes first and returns, so the surface plot branch is reached
            // only for other renderers, or when no writer exists yet.
            if (this.documentOptions.get_Renderer() is ToolpathSimulator && this.toolbarHost != null)
            {
                this.toolbarHost.Stop();
                return;
            }
            if (this.documentOptions.get_Renderer() is SurfacePlot)
            {
                this.outputPanel2.RestoreWaypoints();
            }
        }

        private void OnEditRequested2(object sender, EventArgs e)
        {
            if (this.documentOptions.get_Renderer() is ToolpathSimulator && this.toolbarHost != null)
            {
                this.toolbarHost.Reset();
                return;
            }
            if (this.documentOptions.get_Renderer() is SurfacePlot)
            {
                this.outputPanel2.Reset();
            }
        }

        private void OnRunRequested(object sender, EventArgs e)
        {
            // For the simulator, the toolpath is rebuilt before the writer's worker starts.
            // GenerateToolpath may replace toolbarHost, so the worker started is the newest
            // writer.
            if (this.documentOptions.get_Renderer() is ToolpathSimulator)
            {
                this.GenerateToolpath();
                if (this.toolbarHost != null)
                {
                    this.toolbarHost.StartWorker();
                }
                return;
            }
            this.InitializeLayout(false);
            if (this.outputPanel2.CanProcess())
            {
                this.outputPanel2.ProcessSlots();
            }
        }

        private void GenerateToolpath()
        {
            TryStartDrawing();
            this.dockManager.Activate();
            NumericComparer.ActivateContent(this.documentContent, 702, 641);
            ItemEditorWindow.SetContentTitle(this.documentContent, this.localizer.GetText(StringDecoder.DecodeString(1390533398)), 313, 312);
            // While the current writer is busy, only a message is logged. The existing simulator
            // and writer stay in place.
            if (this.toolbarHost != null && this.toolbarHost.get_IsBusy())
            {
                object[] objs = new object[1] { this.localizer.GetText(StringDecoder.DecryptString3(871140045)) };
                FileLogger.Write(objs);
            }
            else
            {
                // The tool is always taken from the first sheet and cast to MillTool. An empty
                // sheet list or another tool type throws here.
                MillTool tool = (MillTool)this.compileService.Sheets2()[0].Tool();
                PropertyBag2.Instance.SetValue(StringDecoder.DecodeString3(1596659518), tool.GetNotes() == TORVITRO.Cam.MillType.Plasma);
                // The size is half the safe height, and a quarter of it for a Triangle tool. It is
                // then scaled by a percentage setting that defaults to 15. For example, a safe
                // height of 8 gives 4 (or 2 for Triangle), and 4 × 15 / 100 = 0.6.
                double size = tool.GetSafeHeight() / 2d;
                if (tool.GetNotes() == TORVITRO.Cam.MillType.Triangle)
                {
                    size /= 2d;
                }
                FilterOptions renderer = this.documentOptions.get_Renderer();
                // Any renderer that is not a TerrainView is replaced, and it is reassigned only
                // when it actually changed. The cast below relies on TerrainView being a
                // ToolpathSimulator.
                if (!(renderer is TerrainView))
                {
                    renderer = new TerrainView(this.dockManager.get_Controller());
                }
                if (renderer != this.documentOptions.get_Renderer())
                {
                    this.documentOptions.set_Renderer(renderer);
                }
                ToolpathSimulator simulator = (ToolpathSimulator)renderer;
                simulator.SetToolLibrary(this.activeTab);
                simulator.SetMetricUnits(this.layerManager.GetUnits() == TORVITRO.GraphicsUnit.Millimeter);
                if (size > 0d)
                {
                    simulator.SetSize(size * (PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecryptString(428063148), 15d) / 100d));
                }
                else
                {
                    // A zero or negative safe height falls back to half of
                    // CurveGeometry.UnitScale, and the percentage setting is not applied.
                    simulator.SetSize(CurveGeometry.UnitScale / 2d);
                }
                this.dockManager.ApplyVisibilityStates();
                simulator.RefreshAuxState();
                this.dockManager.SetSliderValue(PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecryptString2(920046693), 9d));
                renderer.Priority(PropertyBag2.Instance.GetIntOrDefault(StringDecoder.DecryptString2(920046692), 0));
                this.documentOptions.RefreshLighting();
                // A new writer replaces the previous one on every successful run and receives the
                // shared history tracker.
                this.toolbarHost = new GCodeWriter(this.layerManager, simulator, this.activeTab);
                this.toolbarHost.SetControl(this.history);
            }
            // This runs on both branches. In the busy branch toolbarHost already exists, because a
            // busy writer cannot be null, so the skip flag is also set on the writer that is still
            // running.
            ScriptHost activeDocument = this.GetActiveDocument();
            if (activeDocument != null)
            {
                this.toolbarHost.set_SkipFlag(activeDocument.Title() == StringDecoder.DecryptString4(1188681285));
            }
        }
    }
}
