/*
 * Code-behind for a main window that holds many menu, docking and editor fields and keeps a list
 * of layers in step with a drawing's selection. InitializeLayout activates the document pane and
 * creates the SurfacePlot renderer on its first call only. SubscribeEvents and UnsubscribeEvents
 * attach and detach the same set of list and task handlers. When the task adds a part,
 * BuildListItem adds a row for that layer. The selection handlers move the list selection to the
 * part that holds the single selected item, and OnListItemSizeChanged keeps each row's swatch
 * square.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Geometry
{
	public partial class MainWindow2 : Window
	{
		/// <summary>
		/// Checked by OnGuardedRefresh, which returns at once while this is true.
		/// </summary>
		private bool isLoaded;
		private bool isDirty;
		private TreeViewItem treeRootItem;
		private GCodeWriter toolbarHost;
		private Menu mainMenu;
		private MenuItem fileMenu;
		private MenuItem editMenu;
		private MenuItem viewMenu2;
		private MenuItem viewMenu;
		private MenuItem helpMenu2;
		private MenuItem newMenuItem;
		private MenuItem fileOpenMenuItem;
		private MenuItem saveMenuItem;
		private MenuItem closeMenuItem2;
		private MenuItem closeMenuItem4;
		private MenuItem closeMenuItem;
		private MenuItem closeMenuItem3;
		private MenuItem editRedoMenuItem;
		private MenuItem copyMenuItem2;
		private MenuItem copyMenuItem4;
		private MenuItem MessageBuilder;
		private MenuItem cutMenuItem2;
		private MenuItem deleteMenuItem;
		private MenuItem closeMenuItem5;
		private MenuItem importMenuItem3;
		private MenuItem pasteMenuItem;
		private MenuItem clearRecentMenuItem;
		private Separator menuSeparator2;
		private Separator menuSeparator;
		private MenuItem helpMenuItem4;
		private MenuItem toolsOptionsMenuItem;
		private MenuItem helpMenuItem3;
		private MenuItem aboutMenuItem;
		private List<string> recentFiles;
		private MenuItem aboutMenuItem2;
		private MenuItem helpManualMenuItem;
		private MenuItem checkUpdatesMenuItem;
		private MenuItem fitWidthMenuItem;
		private MenuItem helpLicenseMenuItem;
		private MenuItem InitializeEventHandlers;
		private MenuItem helpMenu;
		private MenuItem helpAboutItem;
		private MenuItem zoomInMenuItem;
		private MenuItem clearSelectionMenuItem;
		private MenuItem zoomOutMenuItem;
		private MenuItem copyMenuItem5;
		private MenuItem helpLogItem;
		private MenuItem DateHelper;
		private MenuItem expandMenuItem;
		private MenuItem collapseMenuItem;
		private MenuItem findMenuItem;
		private MenuItem macroMenuItem2;
		private MenuItem cutMenuItem;
		private MenuItem macroMenuItem4;
		private MenuItem macroMenuItem5;
		private MenuItem helpMenuItem;
		private MenuItem helpMenuItem2;
		private MenuItem macroMenuItem8;
		private MenuItem copyMenuItem;
		private MenuItem macroMenuItem10;
		private MenuItem ControlHelper;
		private MenuItem alignMenuItem;
		private MenuItem alignLeftMenuItem2;
		private MenuItem alignRightMenuItem;
		private MenuItem alignTopMenuItem2;
		private MenuItem alignBottomMenuItem2;
		private MenuItem aboutMenuItem4;
		private MenuItem groupMenuItem;
		private MenuItem arcMenuItem;
		private MenuItem snippetMenuItem10;
		private MenuItem aboutItem;
		private MenuItem templateMenuItem2;
		private MenuItem gridMenuItem;
		private MenuItem findMenuItem2;
		private MenuItem menuItem12;
		private MenuItem Diagnostics;
		private MenuItem circleMenuItem;
		private MenuItem fullScreenMenuItem;
		private MenuItem cutItem;
		private MenuItem templateMenuItem10;
		private MenuItem bookmarkMenuItem1;
		private MenuItem bookmarkMenuItem2;
		private MenuItem bookmarkMenuItem3;
		private MenuItem bookmarkMenuItem4;
		private MenuItem ConfigureWindow;
		private MenuItem ConfigureAppearance;
		private MenuItem ConfigureTools;
		private MenuItem bookmarkMenuItem8;
		private MenuItem blockMenuItem;
		private MenuItem aboutMenuItem3;
		private MenuItem debugMenuItem1;
		private MenuItem debugMenuItem2;
		private MenuItem debugMenuItem3;
		private MenuItem debugMenuItem4;
		private MenuItem debugMenuItem5;
		private MenuItem aboutMenuItem5;
		private MenuItem printMenuItem;
		private MenuItem AppState;
		private MenuItem debugMenuItem9;
		private MenuItem debugMenuItem10;
		private MenuItem layoutMenuItem1;
		private MenuItem layoutMenuItem2;
		private MenuItem layoutMenuItem3;
		private MenuItem layoutMenuItem4;
		private MenuItem layoutMenuItem5;
		private MenuItem layoutMenuItem6;
		private MenuItem insertNodeMenuItem;
		private MenuItem layoutMenuItem8;
		private MenuItem insertChildMenuItem;
		private MenuItem insertSiblingMenuItem;
		private MenuItem importMenuItem;
		private MenuItem pdfExportMenuItem;
		private MenuItem themeMenuItem3;
		private MenuItem sortAscendingMenuItem;
		private MenuItem contextShowItem;
		private MenuItem menuItem16;
		private MenuItem recentFile1MenuItem;
		private MenuItem dxfExportMenuItem;
		private MenuItem menuItem18;
		private MenuItem menuItem19;
		private MenuItem encodingMenuItem1;
		private MenuItem encodingMenuItem2;
		private MenuItem encodingMenuItem3;
		private MenuItem encodingMenuItem4;
		private MenuItem encodingMenuItem5;
		private MenuItem ShellHelper;
		private MenuItem encodingMenuItem7;
		private MenuItem encodingMenuItem8;
		private MenuItem encodingMenuItem9;
		private MenuItem encodingMenuItem10;
		private MenuItem lineEndingMenuItem1;
		private Separator lineEndingSeparator;
		private MenuItem lineEndingMenuItem2;
		private MenuItem lineEndingMenuItem3;
		private MenuItem debugMenuItem;
		private MenuItem exportSvgMenuItem;
		private MenuItem lineEndingMenuItem6;
		private MenuItem lineEndingMenuItem7;
		private MenuItem lineEndingMenuItem8;
		private MenuItem lineEndingMenuItem9;
		private MenuItem recentProjectMenuItem1;
		private MenuItem closeAllMenuItem;
		private MenuItem encryptMenuItem;
		private MenuItem closeOthersMenuItem;
		private MenuItem recentProjectMenuItem5;
		private MenuItem TextCounter;
		private MenuItem closeSavedMenuItem;
		private MenuItem closeUnsavedMenuItem;
		private MenuItem recentProjectMenuItem9;
		private MenuItem closeDocumentMenuItem;
		private MenuItem exportMenuItem1;
		private MenuItem exportMenuItem2;
		private MenuItem exportMenuItem3;
		private MenuItem exportMenuItem4;
		private MenuItem exportMenuItem5;
		private MenuItem contextHideItem;
		private MenuItem ScriptNameUtil;
		private MenuItem exportMenuItem8;
		private MenuItem exportMenuItem9;
		private Separator exportSeparator;
		private MenuItem importMenuItem1;
		private Separator importSeparator;
		private MenuItem importMenuItem2;
		private MenuItem contextLockItem;
		private MenuItem importMenuItem4;
		private MenuItem importMenuItem5;
		private MenuItem importMenuItem6;
		private MenuItem importMenuItem7;
		private MenuItem importMenuItem8;
		private MenuItem importMenuItem9;
		private MenuItem printMenuItem1;
		private MenuItem printMenuItem2;
		private MenuItem printMenuItem3;
		private MenuItem printMenuItem4;
		private MenuItem printMenuItem5;
		private MenuItem printMenuItem6;
		private MenuItem printMenuItem7;
		private MenuItem DialogHelper;
		private MenuItem printMenuItem9;
		private MenuItem pluginMenuItem;
		private MenuItem menuItem27;
		private MenuItem copyMenuItem3;
		private MenuItem contextUnlockItem;
		private MenuItem contextDeleteItem;
		private MenuItem redoMenuItem;
		private MenuItem alignLeftMenuItem;
		private MenuItem PathBuilder;
		private MenuItem alignTopMenuItem;
		private MenuItem alignBottomMenuItem;
		private MenuItem contextPropertiesItem;
		private MenuItem keymapMenuItem;
		private string appTitle;
		private string appPath;
		private EntityList moduleLoader;
		private bool isDirty2;
		private string currentFileName;
		private string currentFilePath;
		private Mutex singleInstanceMutex;
		private PropertyBag2 settingsStore;
		private DocumentManager localizer;
		private ScriptFolder editorHost;
		private Document2 dockHost;
		private PririTra.Script.CadScriptInterface cadScript;
		private PririTra.Script.GGScriptInterface ggScript;
		private ScriptCollection drawingSettings;
		private SettingsCollection layerManager;
		private CacheStore activePreview;
		private SectionCollection exportService;
		private ProfileCollection importService;
		private bool isReady;
		private string currentScriptName;
		private CultureInfo culture;
		private int maxUndoLevels;
		private bool isDirty3;
		private int pageCount;
		private List<PathNode> changedNodes;
		private List<PathNode> closedDocuments;
		private bool isApplying;
		private bool isReadOnly;
		private bool isLocalized;
		private ScriptColorizer layoutState;
		private AvalonDock.DockingManager dockingManager;
		private AvalonDock.DockableContent ApplicationEnvironment;
		private AvalonDock.DockableContent explorerPane;
		private AvalonDock.DockableContent outputPanel;
		private AvalonDock.DockableContent errorPanel;
		private AvalonDock.DockableContent searchPanel;
		private AvalonDock.DocumentContent documentPane;
		private AvalonDock.DockableContent dockedPanel;
		private AvalonDock.DocumentContent documentPanel;
		private AvalonDock.DocumentContent documentContent;
		private AvalonDock.DockableContent scriptListPanel;
		private AvalonDock.DockableContent dockableContent;
		private ColorPickerControl editorSession;
		private CameraController autoRecoveryService;
		private CurvePathBuilder documentTree;
		private ToolpathGenerator editorSettings;
		private ViewerControl compilerHost;
		private ViewportController debugSession;
		private PanelBuilder breakpointList;
		private ElementBuilder toolPanel;
		/// <summary>
		/// Supplies the parts and selection that the layer list mirrors. It may be null, and then
		/// SubscribeEvents and UnsubscribeEvents handle only the script list.
		/// </summary>
		private CadObject activeTask;
		private Workbook compileService;
		private CalculatorWindow dockManager;
		private StringDecoder documentOptions;
		/// <summary>
		/// Null until the first InitializeLayout call, which creates it. Later calls reuse the same
		/// instance.
		/// </summary>
		private SurfacePlot scriptView;
		private Allocator outputPanel2;
		private TORVITRO.Motion.MotionScript motionScript;
		private ScriptWindow pythonCompiler;
		private TORVITRO.Script.PythonScript pythonScript;
		private ScriptWindow rubyCompiler;
		private TORVITRO.Script.RubyScript rubyScript;
		private DispatcherTimer refreshTimer;
		/// <summary>
		/// Layer list placed in outputPanel by SubscribeEvents. BuildListItem adds one row per
		/// added layer and stores the layer in the row's Tag.
		/// </summary>
		private ItemPickerView scriptList;
		private ScriptPanel2 documentContext;
		private ScriptPanel contentHost;
		private object activeTarget;
		private BaseRecordSource activeScript;
		/// <summary>
		/// Rebuilt from row 0 whenever the active document changes without exactly one selected
		/// item.
		/// </summary>
		private PageStrip explorerView;
		private ICSharpCode.AvalonEdit.TextEditor codeEditor;
		private ICSharpCode.AvalonEdit.TextEditor editor;
		private bool isBusy;
		private bool isDirty4;
		private TextEditorControl navigationPane;
		private TextEditorControl diagnosticsPane;
		private ToolLibrary activeTab;
		private List<object> pendingItems;
		/// <summary>
		/// Its IsBatching flag stops OnDocumentSelectionChanged from refreshing on every change
		/// while a batch is running.
		/// </summary>
		private UndoManager colorThemeManager;
		private Dictionary<PathNode, PathNode> documentIndex;
		private ProjectTreeControl editorHost2;
		private FileTree dispatcherHelper;
		private int findStartOffset;
		private int activeIndex;
		private DataTable gutterRenderer;
		private PdfSharp.Forms.PagePreview.RenderEvent pageRenderHandler;
		private PdfSharp.Forms.PagePreview pagePreview;
		private System.Drawing.Printing.PrinterSettings printerSettings;
		private string exportFolder;
		private string[] commandLineArgs;
		private bool isPrintPending;
		private bool hasLoadError;
		private bool hasRasterOption;
		private FlagTracker history;
		private bool isDirty5;
		private bool hasContourOption;
		private DispatcherTimer autoSaveTimer;
		private bool isExporting;
		private bool isClosing2;
		private bool isLoadingLayout;
		private bool isClosing;
		private LayoutManager layoutManager;
		internal Grid MainGrid;
		private bool componentLoaded;

		/// <summary>
		/// Brings the document pane to the front and attaches the renderer. Pass refresh as false
		/// to skip the final ResetView call; it defaults to true.
		/// </summary>
		private void InitializeLayout(bool refresh = true)
		{
			TryInitialize();
			// Visibility states are applied and the dock manager is deactivated before
			// documentContent is activated, so the document pane is the last one activated.
			dockManager.ApplyVisibilityStates();
			dockManager.Deactivate();
			documentContent.Activate();
			// The pane title is the localizer's translation of a string resolved through
			// StringDecoder.
			documentContent.Title = localizer.Translate(StringDecoder.ResolveCachedString(1265196732));
			// The renderer is built only once. Its constructor takes the dock manager's controller
			// and outputPanel2.
			if (scriptView == null)
			{
				scriptView = new SurfacePlot(dockManager.Controller, outputPanel2);
				// OnGuardedRefresh is detached from IndexChanged before ReloadItems. If the reload
				// raises IndexChanged, this handler therefore does not run for it.
				dockManager.IndexChanged -= new EventHandler(OnGuardedRefresh);
				dockManager.ReloadItems();
			}
			// The renderer is assigned and its start time reset on every call, including calls
			// that reuse an existing scriptView.
			documentOptions.Renderer = scriptView;
			scriptView.ResetStartTime();
			dockManager.BeginRefresh();
			if (refresh)
				ResetView();
		}

		/// <summary>
		/// Returns at once if isLoaded is already true. Otherwise it sets the flag and clears it
		/// again in the same call, so the flag is false once the handler returns.
		/// </summary>
		private void OnGuardedRefresh(object sender, EventArgs e)
		{
			if (isLoaded)
				return;
			isLoaded = true;
			isLoaded = false;
		}

		private void ResetView()
		{
		}

		/// <summary>
		/// Hooks the script list's selection, confirm and cancel events and places the list in
		/// outputPanel. It also subscribes to the active task's part and selection events, if there
		/// is an active task. UnsubscribeEvents undoes each of these.
		/// </summary>
		private void SubscribeEvents()
		{
			scriptList.Background = null;
			scriptList.AddSelectionChangedHandler(new SelectionChangedEventHandler(OnScriptListSelectionChanged));
			scriptList.AddConfirmClickedHandler(new EventHandler(OnScriptListConfirmed));
			scriptList.AddCancelClickedHandler(new EventHandler(OnScriptListCancelled));
			// The list becomes the content of outputPanel, replacing any content the panel had
			// before.
			outputPanel.Content = scriptList;
			if (activeTask == null)
				return;
			// Adding or removing a part adds or removes its row, so the rows follow the order of
			// the task's Parts.
			activeTask.Parts.ItemAdded += new ItemsChangedHandler(BuildListItem);
			activeTask.Parts.ItemRemoved += new ItemsChangedHandler(RemoveListItem);
			activeTask.Rebuilt += new EventHandler(OnActiveDocumentChanged);
			activeTask.Changed += new EventHandler(OnDocumentSelectionChanged);
		}

		/// <summary>
		/// Detaches the handlers that SubscribeEvents attached. The removals on activeTask use new
		/// delegate instances, which still work because C# delegates compare equal by target and
		/// method. It must run while activeTask still refers to the object that was subscribed. If
		/// activeTask is replaced first, the old task keeps its handlers.
		/// </summary>
		private void UnsubscribeEvents()
		{
			scriptList.RemoveSelectionChangedHandler(new SelectionChangedEventHandler(OnScriptListSelectionChanged));
			scriptList.RemoveConfirmClickedHandler(new EventHandler(OnScriptListConfirmed));
			scriptList.RemoveCancelClickedHandler(new EventHandler(OnScriptListCancelled));
			if (activeTask == null)
				return;
			activeTask.Parts.ItemAdded -= new ItemsChangedHandler(BuildListItem);
			activeTask.Parts.ItemRemoved -= new ItemsChangedHandler(RemoveListItem);
			activeTask.Rebuilt -= new EventHandler(OnActiveDocumentChanged);
			activeTask.Changed -= new EventHandler(OnDocumentSelectionChanged);
		}

		/// <summary>
		/// Refreshes only when exactly one item is selected and no batch is in progress. Any other
		/// selection count is ignored here.
		/// </summary>
		private void OnDocumentSelectionChanged(object sender, EventArgs e)
		{
			if (activeTask.Selected.Count == 1 && !colorThemeManager.IsBatching)
				RefreshDocument(activeTask.Selected[0], true);
		}

		/// <summary>
		/// With one item selected, finds the part that holds the item's host canvas and moves the
		/// list to that row. For example, an item on the third part gives index 2, and row 2 is
		/// selected. The list's selection is set only when it differs from that index.
		/// </summary>
		private void OnActiveDocumentChanged(object sender, EventArgs e)
		{
			if (activeTask.Selected.Count == 1)
			{
				int index = activeTask.Parts.IndexOf(activeTask.Selected[0].GetHostCanvas());
				if (index != scriptList.GetSelectedIndex())
					scriptList.SetSelectedIndex(index);
				// The same refresh as OnDocumentSelectionChanged, but with false as the second
				// argument and without the batching check.
				RefreshDocument(activeTask.Selected[0], false);
				return;
			}
			// Reached when zero or several items are selected. The explorer view is rebuilt from
			// row 0 instead of following one item.
			explorerView.RebuildRows(0);
		}

		/// <summary>
		/// Builds one list row for a newly added layer. The row is a horizontal WrapPanel holding a
		/// visibility checkbox, a colour swatch and the layer name. The layer itself goes in the
		/// row's Tag.
		/// </summary>
		private void BuildListItem(object sender, Layer3 layer)
		{
			ListBoxItem item = new ListBoxItem();
			WrapPanel panel = new WrapPanel();
			panel.Background = ColorBrushList.CreateBrush(367, 342);
			panel.Orientation = Orientation.Horizontal;

			CheckBox check = new CheckBox();
			check.VerticalAlignment = VerticalAlignment.Center;
			PrimaryKeyTables.BindCheckedChanged(check, new RoutedEventHandler(OnLayerCheckChanged), 207, 143);
			PrimaryKeyTables.BindCheckedChanged(check, new RoutedEventHandler(OnLayerCheckChanged), 487, 422);
			// The checkbox shows the layer's visibility only at the moment the row is built. Later
			// changes reach the layer through OnLayerCheckChanged.
			check.IsChecked = new bool?(layer.IsVisible);
			panel.Children.Add(check);

			Border border = new Border();
			border.BorderBrush = DialogWindow.GetRowBrush(428, 480);
			border.BorderThickness = new Thickness(1d);
			// The swatch's fill is the layer's FillColor. Its width is set later by
			// OnListItemSizeChanged from its actual height.
			border.Background = new SolidColorBrush(layer.FillColor);
			border.VerticalAlignment = VerticalAlignment.Stretch;
			border.Margin = new Thickness(2.5, 2d, 0d, 2d);
			panel.Children.Add(border);

			TextBlock text = new TextBlock();
			text.Text = layer.Name;
			// The text takes its colour from the list's Foreground at build time.
			text.Foreground = scriptList.Foreground;
			text.VerticalAlignment = VerticalAlignment.Center;
			text.Margin = new Thickness(5d, 0d, 0d, 0d);
			panel.Children.Add(text);

			item.Content = panel;
			item.Tag = layer;
			item.GotFocus += new RoutedEventHandler(OnListItemGotFocus);
			// A row's height is known only after layout, so the swatch is squared in the
			// SizeChanged handler.
			item.SizeChanged += new SizeChangedEventHandler(OnListItemSizeChanged);

			scriptList.GetItems().Add(item);
			// When the list has no selection, the first row is selected. Adding the first layer to
			// an empty list therefore selects it.
			if (scriptList.GetSelectedIndex() == -1)
				scriptList.SetSelectedIndex(0);

			// Each row subscribes to its own layer's Invalidated and Refreshed events.
			layer.Invalidated += new EventHandler(OnLayerInvalidated);
			layer.Refreshed += new EventHandler(OnLayerRefreshed);
		}

		/// <summary>
		/// Takes the first Border found under the row and sets its width to its current
		/// ActualHeight, which makes it square. For example, an 18-pixel-high border becomes 18
		/// pixels wide. This runs again on every size change, so the width keeps following the
		/// height.
		/// </summary>
		private void OnListItemSizeChanged(object sender, SizeChangedEventArgs e)
		{
			ListBoxItem item = (ListBoxItem)sender;
			Border border = (Border)ElementSearch.FindDescendantsOfType(item, typeof(Border))[0];
			border.Width = border.ActualHeight;
		}
	}
}
