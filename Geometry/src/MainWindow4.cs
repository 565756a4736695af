namespace Geometry {
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    public partial class MainWindow4 : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        private bool contentLoaded;
        private TreeViewItem rootItem;
        private PostGenerator viewModel;
        private Menu mainMenu;
        private MenuItem fileMenu;
        private MenuItem editMenu;
        private MenuItem viewMenu;
        private MenuItem toolsMenu;
        private MenuItem helpMenu;
        private MenuItem runMenuItem;
        private MenuItem newFileMenuItem;
        private MenuItem newMenuItem;
        private MenuItem openMenuItem;
        private MenuItem saveAsMenuItem2;
        private MenuItem saveAsMenuItem;
        private MenuItem saveAsMenuItem3;
        private MenuItem exitMenuItem3;
        private MenuItem exitMenuItem4;
        private MenuItem exitMenuItem2;
        private MenuItem redoMenuItem3;
        private MenuItem undoMenuItem;
        private MenuItem redoMenuItem2;
        private MenuItem cutMenuItem2;
        private MenuItem SettingsSnapshot;
        private MenuItem pasteMenuItem2;
        private Separator firstSeparator;
        private Separator secondSeparator;
        private MenuItem findMenuItem;
        private MenuItem breakpointMenuItem;
        private MenuItem editDeleteMenuItem;
        private MenuItem replaceMenuItem;
        private List<string> recentFiles2;
        private MenuItem zoomFitMenuItem;
        private MenuItem ElementLookup;
        private MenuItem snapMenuItem;
        private MenuItem rulersMenuItem;
        private MenuItem gotoMenuItem;
        private MenuItem commentMenuItem;
        private MenuItem panelsMenuItem;
        private MenuItem exitMenuItem;
        private MenuItem layersMenuItem;
        private MenuItem menuItemD01;
        private MenuItem pasteMenuItem;
        private MenuItem redoMenuItem;
        private MenuItem menuItemD02;
        private MenuItem aboutMenuItem2;
        private MenuItem cutMenuItem;
        private MenuItem aboutMenuItem3;
        private MenuItem updateMenuItem;
        private MenuItem deleteMenuItem;
        private MenuItem recentFilesMenuItem;
        private MenuItem recentScriptsMenuItem;
        private MenuItem LayoutStore;
        private MenuItem closeAllMenuItem;
        private MenuItem tileMenuItem;
        private MenuItem EditorEvents;
        private MenuItem arrangeMenuItem;
        private MenuItem alignMenuItem;
        private MenuItem distributeMenuItem;
        private MenuItem filletItem;
        private MenuItem ungroupMenuItem;
        private MenuItem lockMenuItem;
        private MenuItem unlockMenuItem;
        private MenuItem hideMenuItem;
        private MenuItem menuItemF01;
        private MenuItem rotateMenuItem;
        private MenuItem aboutMenuItem5;
        private MenuItem scaleMenuItem;
        private MenuItem offsetMenuItem;
        private MenuItem deleteMenuItem2;
        private MenuItem extendMenuItem;
        private MenuItem filletMenuItem;
        private MenuItem FileExtensionHelper;
        private MenuItem explodeMenuItem;
        private MenuItem joinMenuItem;
        private MenuItem LogWriter;
        private MenuItem consoleMenuItem;
        private MenuItem optionsMenuItem;
        private MenuItem darkThemeMenuItem2;
        private MenuItem blockMenuItem;
        private MenuItem collapseAllMenuItem;
        private MenuItem helpManualMenuItem;
        private MenuItem helpUpdateMenuItem;
        private MenuItem boldMenuItem;
        private MenuItem areaMenuItem;
        private MenuItem breakItem;
        private MenuItem angleMenuItem;
        private MenuItem coordinateMenuItem;
        private MenuItem fontMenuItem;
        private MenuItem aboutMenuItem;
        private MenuItem aboutItem2;
        private MenuItem layerColorMenuItem;
        private MenuItem Vector3Math;
        private MenuItem FormatProvider;
        private MenuItem layerFreezeMenuItem;
        private MenuItem aboutMenuItem6;
        private MenuItem checkSettingsMenuItem;
        private MenuItem aboutMenuItem7;
        private MenuItem cutMenuItem3;
        private MenuItem RecentFileList;
        private MenuItem fileNewFromTemplateMenuItem;
        private MenuItem lineNumbersMenuItem;
        private MenuItem exportMenuItem2;
        private MenuItem fileNewMenuItem;
        private MenuItem aboutMenuItem4;
        private MenuItem MenuRegistry;
        private MenuItem menuItemJ07;
        private MenuItem MenuStateProvider;
        private MenuItem menuItemJ09;
        private MenuItem fileImportMenuItem;
        private MenuItem fileExportMenuItem;
        private MenuItem drillMenuItem;
        private MenuItem flipHorizontalMenuItem;
        private MenuItem flipVerticalMenuItem;
        private MenuItem ProgressIndicator;
        private MenuItem alignRightMenuItem;
        private MenuItem alignTopMenuItem;
        private MenuItem PageKey;
        private MenuItem alignCenterMenuItem;
        private MenuItem alignMiddleMenuItem;
        private MenuItem zoomWindowMenuItem;
        private MenuItem ResourceStrings;
        private MenuItem settingsItem;
        private Separator menuSeparator;
        private MenuItem fullScreenMenuItem;
        private MenuItem orbitMenuItem;
        private MenuItem layerVisibleMenuItem;
        private MenuItem regenAllMenuItem;
        private MenuItem cleanScreenMenuItem;
        private MenuItem fullScreenMenuItem2;
        private MenuItem viewportsMenuItem;
        private MenuItem breakpointsMenuItem;
        private MenuItem paperSpaceMenuItem;
        private MenuItem newViewportMenuItem;
        private MenuItem viewportScaleMenuItem;
        private MenuItem menuItemK04;
        private MenuItem localsMenuItem;
        private MenuItem viewportMinMenuItem;
        private MenuItem viewportClipMenuItem;
        private MenuItem viewportMatchMenuItem;
        private MenuItem plotMenuItem;
        private MenuItem addNodeMenuItem;
        private MenuItem PreviewState;
        private MenuItem pageSetupMenuItem;
        private MenuItem plotAreaMenuItem;
        private MenuItem PrintSetup;
        private MenuItem editGroupMenuItem;
        private MenuItem UriOpener;
        private MenuItem lightThemeMenuItem;
        private MenuItem darkThemeMenuItem;
        private MenuItem dataExtractMenuItem;
        private Separator dataLinkMenuItem;
        private MenuItem attributeMenuItem;
        private Separator attributeSeparator;
        private MenuItem attributeEditMenuItem;
        private MenuItem attributeSyncMenuItem;
        private MenuItem attributeExportMenuItem;
        private MenuItem attributeImportMenuItem;
        private MenuItem attributeListMenuItem;
        private MenuItem StatusReporter;
        private MenuItem ReportBuilder;
        private MenuItem LayerManager;
        private MenuItem targetMenuItem;
        private MenuItem checkedItemsMenuItem;
        private MenuItem debugBreakMenuItem;
        private MenuItem CommandRouter;
        private MenuItem cycleMenuItem;
        private MenuItem dwellMenuItem;
        private MenuItem toolsPostProcessMenuItem;
        private MenuItem toolsUpdateMenuItem;
        private MenuItem helpContentsMenuItem;
        private MenuItem aboutItem;
        private MenuItem helpSearchMenuItem;
        private MenuItem exportMenuItem;
        private MenuItem clearRecentMenuItem;
        private MenuItem feedbackItem;
        private MenuItem helpReleaseNotesMenuItem;
        private MenuItem helpFeedbackMenuItem;
        private MenuItem clearMenu;
        private MenuItem deleteMenu;
        private MenuItem clearLogMenuItem;
        private MenuItem CollectionHelper;
        private MenuItem cascadeItem;
        private bool isDirty3;
        private string configPath;
        private string currentScriptPath;
        private System.Threading.Mutex singleInstanceMutex;
        private FontFactory appController;
        private Localizer documentManager;
        private ScriptCollection exporter;
        private DrillDocument changeTracker;
        private PririTra.Script.CadScriptInterface cadScriptInterface;
        private PririTra.Script.GGScriptInterface ggScriptInterface;
        private ScriptFolder documentStore;
        private ItemList consoleHostFactory;
        private PageCollection commandLibrary;
        private SectionList layerService;
        private PageList ExternalTools;
        private bool askLanguageAndUnits;
        private string languageName;
        private System.Globalization.CultureInfo cultureInfo;
        private int busyDepth;
        private bool isLoading;
        private int ScriptState;
        private SplashWindow splashWindow;
        private List<Shape2> recentFiles;
        private List<Shape2> recentScripts;
        private bool isPreviewing;
        private bool isEditing;
        private bool isClosing;
        private SyntaxColorizer ApplicationOptions;
        private AvalonDock.DockingManager dockingManager;
        private AvalonDock.DockableContent DockPanelState;
        private AvalonDock.DockableContent consolePane;
        private AvalonDock.DockableContent toolboxPanel;
        private AvalonDock.DockableContent DialogProvider;
        private AvalonDock.DockableContent outputPanel2;
        private AvalonDock.DocumentContent documentContent2;
        private AvalonDock.DockableContent outputPanel;
        private AvalonDock.DocumentContent documentPane;
        private AvalonDock.DocumentContent documentContent;
        private AvalonDock.DockableContent leftPane;
        private AvalonDock.DockableContent DockableDrawer;
        private ViewerControl cameraService;
        private CanvasController commandRouter;
        private LayoutState drawing;
        private CamPathBuilder drawingPages;
        private ViewerControl2 modelViewer;
        private SceneViewport modelViewport;
        private AssimpModel model;
        private LayoutPanel modelPages;
        private LayoutBase activeDocument;
        private PageManager activeNode;
        private SettingsPanel documentPanel;
        private ViewportController canvas;
        private ModelView documentProvider;
        private Allocator LayoutExtensions;
        private TORVITRO.Motion.MotionScript motionScript;
        private ScriptEditorControl OutputLog;
        private TORVITRO.Script.PythonScript pythonScript;
        private ScriptEditorControl clipboardCache;
        private TORVITRO.Script.RubyScript rubyScript;
        private DispatcherTimer refreshTimer;
        private ItemListControl clipboard;
        private ActionPanel errorPanel;
        private NavigatorPanel treeHost;
        private object dataContext;
        private ItemNode currentItem;
        private OutlinePanel detailsPanel;
        private ICSharpCode.AvalonEdit.TextEditor scriptEditor;
        private ICSharpCode.AvalonEdit.TextEditor codeEditor;
        private bool isDirty2;
        private bool isDrawingLocked;
        private ScriptEditorWindow2 bookmarks;
        private ScriptEditorWindow2 consoleView;
        private ToolLibrary arvRegistry;
        private List<object> openItems;
        private UndoManager undoManager;
        private Dictionary<Shape2, Shape2> itemLookup;
        private TreeEditorView scriptPanel;
        private FileTree pageFilter;
        private int entryCount;
        private int pageIndex2;
        private ItemListView commandRouter2;
        private PdfSharp.Forms.PagePreview.RenderEvent renderEvent;
        private PdfSharp.Forms.PagePreview pagePreview;
        private System.Drawing.Printing.PrinterSettings printerSettings;
        private string currentTitle;
        private string[] DrawingHost;
        private bool ClipboardService;
        private bool hasLoadError;
        private bool StartupFlags;
        private StateTracker DocumentController;
        private bool isDirty;
        private bool isBusy;
        private DispatcherTimer autoSaveTimer;
        private bool autoSaveEnabled;
        private bool isRecovering;
        private bool ToolbarState;
        private bool isBusy2;
        private SerialConnection idleTimer;
        internal Grid contentGrid;
        private bool isAttached;

        private void BuildLayout(bool resetState = true) {
            TryInitialize();
            this.documentPanel.UpdateItemVisibility();
            this.documentPanel.RefreshControls();
            this.documentContent.Activate();
            this.documentContent.Title = this.documentManager.Translate(StringDecoder.DecodeString5(1122166379));
            if (this.documentProvider == null) {
                this.documentProvider = new ModelView(this.documentPanel.GetRenderer(), this.LayoutExtensions);
                this.documentPanel.AddExportRequested(new EventHandler(OnGuardedTick));
                this.documentPanel.RefreshView();
            }
            this.canvas.Model = this.documentProvider;
            this.documentProvider.ResetStartTime();
            this.documentPanel.RefreshFrame();
            if (resetState) {
                this.ResetState();
            }
        }

        private void OnGuardedTick(object sender, EventArgs e) {
            if (this.contentLoaded) {
                return;
            }
            this.contentLoaded = true;
            this.contentLoaded = false;
        }

        private void ResetState() {
        }

        private void WireDocumentEvents() {
            LayoutHelper.ApplyValue(this.clipboard, null, 625, 579);
            this.clipboard.AddSelectionChanged(new SelectionChangedEventHandler(this.OnSelectionChanged));
            this.clipboard.AddFirstActionRequested(new EventHandler(this.AddNewItem));
            this.clipboard.AddSecondActionRequested(new EventHandler(this.RemoveCheckedItems));
            this.toolboxPanel.Content = this.clipboard;
            if (this.activeDocument != null) {
                this.activeDocument.GetGroups().AddItemAdded(new ChangeCallback(this.BuildListItem));
                this.activeDocument.GetGroups().AddItemRemoved(new ChangeCallback(this.InitializeItemView));
                this.activeDocument.AddSelectionChanged(new EventHandler(this.OnActiveDocumentChanged2));
                this.activeDocument.AddItemActivated(new EventHandler(this.PanelController));
            }
        }

        private void WireViewEvents() {
            this.clipboard.RemoveSelectionChanged(new SelectionChangedEventHandler(this.OnSelectionChanged));
            this.clipboard.RemoveFirstActionRequested(new EventHandler(this.AddNewItem));
            this.clipboard.RemoveSecondActionRequested(new EventHandler(this.RemoveCheckedItems));
            if (this.activeDocument != null) {
                this.activeDocument.GetGroups().RemoveItemAdded(new ChangeCallback(this.BuildListItem));
                this.activeDocument.GetGroups().RemoveItemRemoved(new ChangeCallback(this.InitializeItemView));
                this.activeDocument.RemoveSelectionChanged(new EventHandler(this.OnActiveDocumentChanged2));
                this.activeDocument.RemoveItemActivated(new EventHandler(this.PanelController));
            }
        }

        private void PanelController(object sender, EventArgs e) {
            if (this.activeDocument.GetSelection().Count == 1 && !this.undoManager.GetInGroup()) {
                this.ShowScriptTarget(this.activeDocument.GetSelection()[0], true);
            }
        }

        private void OnActiveDocumentChanged2(object sender, EventArgs e) {
            if (this.activeDocument.GetSelection().Count != 1) {
                this.detailsPanel.RemoveFrom(0);
                return;
            }
            int index = this.activeDocument.GetGroups().IndexOf(this.activeDocument.GetSelection()[0].GetGroup());
            if (index != this.clipboard.SelectedItemIndex) {
                this.clipboard.SelectedItemIndex = index;
            }
            this.ShowScriptTarget(this.activeDocument.GetSelection()[0], false);
        }

        private void BuildListItem(object sender, ElementGroup group) {
            ListBoxItem item = new ListBoxItem();
            WrapPanel panel = new WrapPanel();
            panel.Background = Camera.PickAlertBrush(643, 762);
            panel.Orientation = Orientation.Horizontal;

            CheckBox checkBox = new CheckBox();
            checkBox.VerticalAlignment = VerticalAlignment.Center;
            checkBox.Checked += new RoutedEventHandler(this.OnItemCheckChanged);
            checkBox.Unchecked += new RoutedEventHandler(this.OnItemCheckChanged);
            checkBox.IsChecked = group.GetIsVisible();
            panel.Children.Add(checkBox);

            Border swatch = new Border();
            swatch.BorderBrush = Camera.PickStatusBrush(348, 370);
            swatch.BorderThickness = new Thickness(1d);
            swatch.Background = new SolidColorBrush(group.GetColor());
            swatch.VerticalAlignment = VerticalAlignment.Stretch;
            swatch.Margin = new Thickness(2.5, 2d, 0d, 2d);
            panel.Children.Add(swatch);

            TextBlock label = new TextBlock();
            label.Text = group.GetName();
            label.Foreground = this.clipboard.Foreground;
            label.VerticalAlignment = VerticalAlignment.Center;
            label.Margin = new Thickness(5d, 0d, 0d, 0d);
            panel.Children.Add(label);

            item.Content = panel;
            item.Tag = group;
            item.GotFocus += new RoutedEventHandler(this.OnItemClicked);
            item.SizeChanged += new SizeChangedEventHandler(this.OnItemSizeChanged);
            this.clipboard.ListItems.Add(item);
            if (this.clipboard.SelectedItemIndex == -1) {
                this.clipboard.SelectedItemIndex = 0;
            }
            group.AddContentChangedHandler(new EventHandler(this.SyncCheckBoxState));
            group.AddGeometryChangedHandler(new EventHandler(this.RefreshItemHighlights));
        }

        private void OnItemSizeChanged(object sender, SizeChangedEventArgs e) {
            ListBoxItem item = (ListBoxItem)sender;
            Border swatch = (Border)ElementFinder.FindVisualChildren(item, typeof(Border))[0];
            swatch.Width = swatch.ActualHeight;
        }
    }
}
