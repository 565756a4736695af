/*
 * Builds the main window and prepares it for use. The constructor sets up the application folders,
 * a named mutex, the stored count held in pageIndex, an auto-save timer and a splash window whose
 * caption names the edition. It then scans the names from ShapeChain.GetAvailableNames, which can
 * end construction early, wait for another process or set flags. After that it creates the
 * components, the undo wiring, the settings, the localizer, the menus and the services. Most
 * failures are logged and construction continues. RebuildPartGraphics later relies on those
 * members to pick a tool and renderer, and OnLoadedStartTimer reacts only to the early-exit path.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;

namespace Geometry
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow4 : System.Windows.Window, System.Windows.Markup.IComponentConnector
    {
        private string currentPath = StringDecoder.ResolveString(1296867286);
        private string currentFilePath = StringDecoder.ResolveString3(1195819886);
        private string currentFilter = StringDecoder.DecodeString(1266591725);
        private string labelKeyFour = StringDecoder.DecodeString4(877433925);
        private string labelKeyFive = StringDecoder.Decode(1825513831);
        private string labelKeySix = StringDecoder.DecodeString3(1419167580);
        private string applicationTitle = StringDecoder.DecryptString(65596935);
        private string currentPath2 = StringDecoder.DecodeString2(673209756);
        private string labelKeyNine = StringDecoder.ResolveString2(2082973983);
        /// <summary>
        /// Starts at 15 and is replaced in the constructor by LicenseState.ReadStoredCount(14). The
        /// values 14, 15 and 16 choose the Free, Standard and Professional caption suffix, and 16
        /// also selects the extended renderer items in RebuildPartGraphics.
        /// </summary>
        private int pageIndex = 15;

        public MainWindow4()
        {
            // Set before any other step, so it already refers to this window for the rest of
            // construction.
            ElementFinder.CurrentWindow = this;
            AppPaths.SetApplicationName(StringDecoder.ResolveString2(2082973982));
            AppPaths.SetVendorName(StringDecoder.ResolveString2(2082973981));
            AppPaths.Initialize();
            AppPaths.EnsureFolders();
            // The data path is joined from the base directory, a decoded segment, the executable's
            // file name and a second decoded segment; it is written into appController's settings
            // after Load further down.
            AppPaths.SetDataPath(SyntaxColorizer.JoinFour(AppPaths.GetBaseDirectory(), StringDecoder.DecodeString4(877434035), Encoder.GetFileName(AppPaths.GetExecutablePath(), 829, 865), StringDecoder.ResolveString2(2082973980), 528, 612));
            // Gives the title a value before UpdateTitle runs near the end of setup.
            this.currentTitle = this.labelKeyFive;
            // The create and clean steps have separate try blocks, so a failure in one is logged
            // with its exception message and the other still runs; neither stops construction.
            try
            {
                FileHelper.CreateDirectory(AppPaths.GetUserFolder(), true);
            }
            catch (System.Exception ex)
            {
                Logger.Write(new object[]
                {
                    CuboidModel.Concat(StringDecoder.ResolveString3(1195819889), TextEditor2.GetMessage(ex, 469, 434), 455, 428)
                });
            }
            try
            {
                FileHelper.CleanDirectory(AppPaths.GetUserFolder());
            }
            catch (System.Exception ex)
            {
                Logger.Write(new object[]
                {
                    CuboidModel.Concat(StringDecoder.DecodeString(1266591724), TextEditor2.GetMessage(ex, 968, 943), 340, 319)
                });
            }
            try
            {
                // If opening the named mutex throws, a new Mutex with the same name is created
                // without taking initial ownership.
                this.singleInstanceMutex = Position3D.OpenNamedMutex(StringDecoder.DecodeString5(1122166398), 700, 696);
            }
            catch
            {
                this.singleInstanceMutex = new System.Threading.Mutex(false, StringDecoder.DecodeString5(1122166398));
            }
            // Must come before CodeChecker, ReloadDocument and the caption switch, which all read
            // the stored count.
            this.pageIndex = LicenseState.ReadStoredCount(14);
            // The edition rules that the document and views ask CodeChecker.Instance start from
            // the same stored count; ReloadDocument and SaveFile set it again with pageIndex.
            new CodeChecker(this.pageIndex);
            this.DocumentController = new StateTracker();
            this.autoSaveTimer = new System.Windows.Threading.DispatcherTimer();
            // The timer is given its interval and OnLoaded2 tick handler before it is enabled, and
            // it is already enabled when ReloadDocument runs.
            StateChangedEventArgs.SetInterval(this.autoSaveTimer, DialogResultReader.CreateInterval(12300.0, 688, 683), 208, 245);
            EventRegistry.AddTickHandler(this.autoSaveTimer, new EventHandler(this.OnLoaded2), 34, 102);
            StateChangedEventArgs.SetEnabled(this.autoSaveTimer, true, 913, 987);
            this.ReloadDocument();
            ColorPickerDialog.SetTimerState(this.autoSaveTimer, 272, 336);
            // SignalReady is called on the new tracker only when CheckTrial(2000) returns true.
            if (LicenseState.CheckTrial(2000))
            {
                this.DocumentController.SignalReady();
            }
            this.splashWindow = new SplashWindow();
            // Any stored count other than 14, 15 or 16 leaves labelKeySix unchanged. For 16,
            // JoinParts appends a decoded separator and the characters of "Professional" to the
            // existing text.
            switch (this.pageIndex)
            {
                case 15:
                    this.labelKeySix = ShapeChain.JoinParts(new object[]
                    {
                        this.labelKeySix, StringDecoder.Decode(1825513527), 'S', 't', 'a', 'n', 'd', 'a', 'r', 'd'
                    }, 769, 872);
                    break;
                case 16:
                    this.labelKeySix = ShapeChain.JoinParts(new object[]
                    {
                        this.labelKeySix, StringDecoder.DecodeString4(877433984), 'P', 'r', 'o', 'f', 'e', 's', 's', 'i', 'o', 'n', 'a', 'l'
                    }, 148, 253);
                    break;
                case 14:
                    this.labelKeySix = ShapeChain.JoinParts(new object[]
                    {
                        this.labelKeySix, StringDecoder.DecryptString(65597236), 'F', 'r', 'e', 'e'
                    }, 836, 813);
                    break;
            }
            // The splash caption is set and the window shown before InitializeComponent, so it is
            // visible while the rest of setup runs.
            SplineCurve2.SetText(this.splashWindow.Caption, this.labelKeySix, 378, 354);
            ImageMeasureWindow.ShowWindow(this.splashWindow, 915, 1020);
            // Stays false unless the early-return branch in the loop below sets it;
            // OnLoadedStartTimer checks it.
            this.ClipboardService = false;
            this.cultureInfo = ItemListControl.GetCurrentCulture(DialogResultReader.GetCurrentThread(807, 847), 299, 314);
            this.DrawingHost = ShapeChain.GetAvailableNames(974, 942);
            int i;
            // Each entry is compared with several decoded strings in turn, so one entry can set
            // more than one flag.
            for (i = 0; i < this.DrawingHost.Length; i = i + 1)
            {
                // On a match the settings folder is deleted and the constructor returns at once.
                // InitializeComponent and all later setup are skipped, and ClipboardService tells
                // OnLoadedStartTimer to start its timer.
                if (MeshBuilder.StringEquals(this.DrawingHost[i], StringDecoder.ResolveString(1296867285), 75, 96))
                {
                    FileHelper.DeleteDirectory(AppPaths.GetSettingsFolder());
                    this.ClipboardService = true;
                    return;
                }
                if (MeshBuilder.StringEquals(this.DrawingHost[i], StringDecoder.DecodeString5(1122166399), 138, 161))
                {
                    this.StartupFlags = true;
                }
                if (MeshBuilder.StringEquals(this.DrawingHost[i], StringDecoder.DecryptString(65596932), 830, 789))
                {
                    this.isBusy = true;
                }
                // Needs a following entry. The ++i consumes that entry as a process id, so the
                // loop does not test it again. For entries [a, key, "1234"], i becomes 2 and the
                // loop waits while process 1234 is found, then ends.
                if (MeshBuilder.StringEquals(this.DrawingHost[i], StringDecoder.DecodeString4(877433924), 912, 955) && i < this.DrawingHost.Length - 1)
                {
                    try
                    {
                        int waitProcessId;
                        // A result of -1 skips the wait. Any exception from parsing or the process
                        // lookup is swallowed and the scan continues.
                        if ((waitProcessId = AssimpModel.ParseIntValue(this.DrawingHost[++i], 222, 225)) != -1)
                        {
                            while (AlternateItemSet.FindProcessById(waitProcessId, 976, 1017) != null)
                            {
                                BoundsMath.Wait();
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            // Reached only when no entry triggered the early return.
            this.InitializeComponent();
            this.recentFiles2 = new List<string>();
            this.openItems = new System.Collections.Generic.List<object>();
            this.undoManager = new UndoManager();
            this.itemLookup = new System.Collections.Generic.Dictionary<Shape2, Shape2>();
            // Redo maps to BuildNodesAlternate, undo to BuildNodes, a recorded action to
            // ResetItems and a cleared history to OnSelectionChanged3. commandRouter2 below is
            // built on this same manager, so the manager must exist first.
            this.undoManager.AddRedoRequested(new UndoAction(this.BuildNodesAlternate));
            this.undoManager.AddUndoRequested(new UndoAction(this.BuildNodes));
            this.undoManager.AddActionRecorded(new EventHandler(this.ResetItems));
            this.undoManager.AddHistoryCleared(new EventHandler(this.OnSelectionChanged3));
            this.recentFiles = new System.Collections.Generic.List<Shape2>();
            this.recentScripts = new System.Collections.Generic.List<Shape2>();
            this.busyDepth = 1000;
            this.commandRouter2 = new ItemListView(this.undoManager);
            // Checks only the second entry, independently of the loop, and deletes the settings
            // folder before InitializeFolders recreates the layout.
            if (this.DrawingHost.Length > 1 && MeshBuilder.StringEquals(this.DrawingHost[1], StringDecoder.DecodeString5(1122166392), 249, 210))
            {
                FileHelper.DeleteDirectory(AppPaths.GetSettingsFolder());
            }
            this.InitializeFolders();
            // Any exception in this block is logged by message only and the remaining steps in it
            // are skipped. The printer settings below are still captured.
            try
            {
                AppPaths.SetReadOnly(false);
                this.appController = new FontFactory();
                this.appController.Load();
                AppPaths.SetPortable(false);
                this.appController.SetValue(StringDecoder.ResolveString2(2082973971), AppPaths.GetDataPath());
                // One Localizer instance is shared by documentManager and the static
                // ResourceLookup. Its language files are loaded before InitializeComponent3 and
                // ConnectControls run.
                this.documentManager = Localizer.ResourceLookup = new Localizer();
                this.documentManager.SetFallback(false);
                this.documentManager.LoadFrom(AppPaths.GetLanguageFolder());
                this.InitializeComponent3();
                this.ConnectControls();
                this.UpdateTitle(null);
                this.exporter = new ScriptCollection();
                Tesselator.CreateInstance();
                // Replaces that application resource entry with a new, empty dictionary.
                System.Windows.Application.Current.Resources[StringDecoder.Decode(1825513830)] = new System.Windows.ResourceDictionary();
                this.Name = StringDecoder.ResolveString(1296867284);
                // The device is detected and its path logged only when autoSaveEnabled is true at
                // this point.
                if (this.autoSaveEnabled)
                {
                    LicenseDevice device = new LicenseDevice();
                    device.Detect();
                    Logger.Write(new object[]
                    {
                        StringDecoder.Decode(1825513829) + device.GetLicensePath()
                    });
                }
                // Devices are refreshed before the menus, dock contents and services are built,
                // and event handlers are wired last.
                this.LayoutExtensions = new Allocator();
                this.LayoutExtensions.RefreshDevices();
                this.BuildMenu();
                this.CreateDockContents();
                this.BuildMenuItems();
                this.InitializeServices();
                this.WireEventHandlers();
            }
            catch (System.Exception ex)
            {
                Logger.Write(new object[]
                {
                    ex.Message
                });
            }
            // The print dialog is created only to copy its PrinterSettings and is disposed right
            // after. This step is not reached on the early-return path.
            System.Windows.Forms.PrintDialog printDialog = new System.Windows.Forms.PrintDialog();
            this.printerSettings = printDialog.PrinterSettings;
            printDialog.Dispose();
        }

        private void RebuildPartGraphics()
        {
            // Set once any page holds a ContourSeries; it decides between the stroke and terrain
            // renderers.
            bool hasContours = false;
            this.TryInitializeScripting();
            this.documentPanel.OnLoaded();
            ListDialogWindow.ActivateContent(this.documentContent, 941, 971);
            ModelView.SetTitle(this.documentContent, this.documentManager.GetString(StringDecoder.DecodeString5(1122166397)), 150, 171);
            // While a generator is running, a localized message is logged and the rebuild is
            // skipped. The coolant step at the end still runs.
            if (this.viewModel != null && this.viewModel.IsRunning)
            {
                Logger.Write(new object[]
                {
                    this.documentManager.GetString(StringDecoder.DecodeString2(673209757))
                });
            }
            else
            {
                // Starts from the first page's tool. An unknown name is replaced by the first
                // registry entry's Offset, and that entry is used.
                MillTool tool = (MillTool)this.arvRegistry.FindByName(this.activeNode.GetPages()[0].ToolName());
                if (tool == null)
                {
                    this.activeNode.GetPages()[0].SetToolName(this.arvRegistry[0].Offset);
                    tool = (MillTool)this.arvRegistry[0];
                }
                // Each page with an unknown tool name is given the first registry entry. The tool
                // with the smallest diameter across all pages wins. The contour scan stops at the
                // first ContourSeries found.
                foreach (DrillOperationList current in this.activeNode.GetPages())
                {
                    if (this.arvRegistry.FindByName(current.ToolName()) == null)
                    {
                        current.SetToolName(this.arvRegistry[0].Offset);
                    }
                    if (((MillTool)this.arvRegistry.FindByName(current.ToolName())).Diameter < tool.Diameter)
                    {
                        tool = (MillTool)this.arvRegistry.FindByName(current.ToolName());
                    }
                    if (!hasContours)
                    {
                        foreach (SketchElement current2 in current)
                        {
                            if (current2 is ContourSeries)
                            {
                                hasContours = true;
                                break;
                            }
                        }
                    }
                }
                // Stores true under a decoded key when the chosen tool's style is Plasma.
                FontFactory.Api.SetValue(StringDecoder.DecodeString(1266591726), tool.get_Style() == TORVITRO.Cam.MillType.Plasma);
                // For a Triangle tool, radius is half its depth when depth is positive, otherwise
                // diameter divided by 20. A triangle of diameter 6 and depth 0 gives 0.3.
                double radius = tool.Diameter / 2.0;
                if (tool.get_Style() == TORVITRO.Cam.MillType.Triangle)
                {
                    if (tool.get_Depth() > 0.0)
                    {
                        radius = tool.get_Depth() / 2.0;
                    }
                    else
                    {
                        radius /= 10.0;
                    }
                }
                // An existing renderer of the needed type is kept. A replacement is assigned to
                // the canvas only when it differs.
                ViewBase renderer = this.canvas.Model;
                if (hasContours)
                {
                    if (!(renderer is StrokeRenderer))
                    {
                        renderer = new StrokeRenderer(this.documentPanel.GetRenderer());
                    }
                }
                else if (!(renderer is TerrainRenderer))
                {
                    renderer = new TerrainRenderer(this.documentPanel.GetRenderer());
                }
                if (renderer != this.canvas.Model)
                {
                    this.canvas.Model = renderer;
                }
                ((ContentGrid)renderer).SetTools(this.arvRegistry);
                ((ContentGrid)renderer).SetMetric(this.changeTracker.GetUnit() == TORVITRO.GraphicsUnit.Millimeter);
                // The renderer receives radius / 10, so a 6-diameter plain tool gives 0.3. A
                // non-positive radius falls back to half of CurveMath.DefaultToolSize.
                if (radius > 0.0)
                {
                    ((ContentGrid)renderer).SetToolRadius(radius / 10.0);
                }
                else
                {
                    ((ContentGrid)renderer).SetToolRadius(CurveMath.DefaultToolSize / 2.0);
                }
                // A stored count of 16 shows the extended items and updates item visibility; every
                // other value shows the basic items and refreshes the layout.
                if (this.pageIndex == 16)
                {
                    ((ContentGrid)renderer).ShowExtendedItems();
                    this.documentPanel.UpdateItemVisibility();
                }
                else
                {
                    ((ContentGrid)renderer).ShowBasicItems();
                    this.documentPanel.RefreshLayout();
                }
                // The slider and detail level come from settings, defaulting to 9.0 and 0.
                this.documentPanel.SetSliderValue(FontFactory.Api.GetDouble(StringDecoder.DecodeString4(877433926), 9.0));
                ((ContentGrid)renderer).SetDetailLevel(FontFactory.Api.GetInt(StringDecoder.Decode(1825513832), 0));
                this.canvas.RefreshLighting();
                // A new generator is created on every rebuild that was not blocked by a running
                // one, and it reports to DocumentController.
                this.viewModel = new PostGenerator(this.changeTracker, (ContentGrid)renderer, this.arvRegistry);
                this.viewModel.SetHost(this.DocumentController);
            }
            // viewModel is non-null here on both branches: either it was running or it was just
            // created.
            ScriptHost definition = this.GetSelectedDefinition();
            if (definition != null)
            {
                this.viewModel.IsCoolantOn = definition.Header() == StringDecoder.ResolveString(1296867287);
            }
        }

        private void OnLoadedStartTimer(object sender, System.Windows.RoutedEventArgs e)
        {
            // Only the early-return path of the constructor sets ClipboardService, so only then
            // does a one-second timer start calling OnLoaded.
            if (this.ClipboardService)
            {
                this.refreshTimer = new System.Windows.Threading.DispatcherTimer();
                StateChangedEventArgs.SetInterval(this.refreshTimer, new System.TimeSpan(0, 0, 1), 194, 231);
                EventRegistry.AddTickHandler(this.refreshTimer, new EventHandler(this.OnLoaded), 931, 999);
                this.refreshTimer.Start();
            }
        }
    }
}
