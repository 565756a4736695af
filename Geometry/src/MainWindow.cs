using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Controls.Primitives;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using System.Threading;
using System.Globalization;
using System.Windows.Markup;
using AvalonDock;
using System.Drawing.Printing;
using ICSharpCode.AvalonEdit.Highlighting;
using PdfSharp.Forms;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using System.Management;

namespace Geometry
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
	public partial class MainWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector
	{
		private bool isLoaded = false;
		private bool isBusy;

		private System.Windows.Controls.TreeViewItem selectedTreeItem;

		private GCodeGenerator dockHost;

		#region MenuBar
		private System.Windows.Controls.Menu mainMenu;
		private System.Windows.Controls.MenuItem fileMenuItem;
		private System.Windows.Controls.MenuItem editMenuItem2;
		private System.Windows.Controls.MenuItem saveMenuItem3;
		private System.Windows.Controls.MenuItem saveMenuItem;
		private System.Windows.Controls.MenuItem printMenuItem;
		private System.Windows.Controls.MenuItem openMenuItem2;
		private System.Windows.Controls.MenuItem saveMenuItem2;
		private System.Windows.Controls.MenuItem openMenuItem;
		private System.Windows.Controls.MenuItem cutMenuItem;
		private System.Windows.Controls.MenuItem closeMenuItem;
		private System.Windows.Controls.MenuItem pasteMenuItem;
		private System.Windows.Controls.MenuItem aboutMenuItem5;
		private System.Windows.Controls.MenuItem closeFileMenuItem;
		private System.Windows.Controls.MenuItem exitMenuItem;
		private System.Windows.Controls.MenuItem exportMenuItem;
		private System.Windows.Controls.MenuItem addDrillMenuItem;
		private System.Windows.Controls.MenuItem undoMenuItem;
		private System.Windows.Controls.MenuItem menuItem18;
		private System.Windows.Controls.MenuItem viewMenuItem;
		private System.Windows.Controls.MenuItem redoMenuItem;
		private System.Windows.Controls.MenuItem menuItem21;
		private System.Windows.Controls.MenuItem cutMenuItem3;
		private System.Windows.Controls.Separator menuSeparator;
		private System.Windows.Controls.Separator separator02;
		private System.Windows.Controls.MenuItem ProcessHelper;
		private System.Windows.Controls.MenuItem aboutMenuItem6;
		private System.Windows.Controls.MenuItem copyMenuItem2;
		private System.Windows.Controls.MenuItem cutMenuItem2;
		private System.Collections.Generic.List<string> entryLabels;
		private System.Windows.Controls.MenuItem ControlHelper;
		private System.Windows.Controls.MenuItem cutItem;
		private System.Windows.Controls.MenuItem DirectoryHelper;
		private System.Windows.Controls.MenuItem editMenuItem;
		private System.Windows.Controls.MenuItem deleteMenuItem;
		private System.Windows.Controls.MenuItem deleteItem;
		private System.Windows.Controls.MenuItem addPageMenuItem;
		private System.Windows.Controls.MenuItem findItem;
		private System.Windows.Controls.MenuItem copyMenuItem;
		private System.Windows.Controls.MenuItem findMenuItem;
		private System.Windows.Controls.MenuItem hatchMenuItem;
		private System.Windows.Controls.MenuItem aboutMenuItem2;
		private System.Windows.Controls.MenuItem findMenuItem2;
		private System.Windows.Controls.MenuItem aboutItem;
		private System.Windows.Controls.MenuItem closeProjectMenuItem;
		private System.Windows.Controls.MenuItem invertSelectionMenuItem;
		private System.Windows.Controls.MenuItem toolsMenu;
		private System.Windows.Controls.MenuItem checkUpdatesMenuItem2;
		private System.Windows.Controls.MenuItem arcMenuItem;
		private System.Windows.Controls.MenuItem circleMenuItem;
		private System.Windows.Controls.MenuItem actualSizeMenuItem;
		private System.Windows.Controls.MenuItem duplicateMenuItem;
		private System.Windows.Controls.MenuItem ellipseMenuItem;
		private System.Windows.Controls.MenuItem importItem;
		private System.Windows.Controls.MenuItem exportPdfMenuItem5;
		private System.Windows.Controls.MenuItem gridMenuItem;
		private System.Windows.Controls.MenuItem deleteMenuItem2;
		private System.Windows.Controls.MenuItem aboutMenuItem7;
		private System.Windows.Controls.MenuItem layersMenuItem;
		private System.Windows.Controls.MenuItem menuItem56;
		private System.Windows.Controls.MenuItem filterMenu;
		private System.Windows.Controls.MenuItem menuItem58;
		private System.Windows.Controls.MenuItem menuItem59;
		private System.Windows.Controls.MenuItem alignMenuItem;
		private System.Windows.Controls.MenuItem menuItem61;
		private System.Windows.Controls.MenuItem exportMenuItem2;
		private System.Windows.Controls.MenuItem aboutMenuItem9;
		private System.Windows.Controls.MenuItem importMenuItem;
		private System.Windows.Controls.MenuItem alignLeftMenuItem;
		private System.Windows.Controls.MenuItem landscapeMenuItem2;
		private System.Windows.Controls.MenuItem alignRightMenuItem;
		private System.Windows.Controls.MenuItem aboutMenuItem8;
		private System.Windows.Controls.MenuItem ChildFinder;
		private System.Windows.Controls.MenuItem findMenuItem3;
		private System.Windows.Controls.MenuItem alignBottomMenuItem;
		private System.Windows.Controls.MenuItem menuItem72;
		private System.Windows.Controls.MenuItem aboutMenuItem;
		private System.Windows.Controls.MenuItem fitMenuItem;
		private System.Windows.Controls.MenuItem continuousMenuItem;
		private System.Windows.Controls.MenuItem helpContentsMenuItem;
		private System.Windows.Controls.MenuItem gridViewMenuItem;
		private System.Windows.Controls.MenuItem checkUpdatesMenuItem;
		private System.Windows.Controls.MenuItem helpMenuItem;
		private System.Windows.Controls.MenuItem menuItem80;
		private System.Windows.Controls.MenuItem menuItem81;
		private System.Windows.Controls.MenuItem ResourceLookup;
		private System.Windows.Controls.MenuItem helpMenuItem3;
		private System.Windows.Controls.MenuItem aboutMenuItem11;
		private System.Windows.Controls.MenuItem cleanMenu;
		private System.Windows.Controls.MenuItem helpMenuItem2;
		private System.Windows.Controls.MenuItem aboutMenuItem10;
		private System.Windows.Controls.MenuItem menuItem88;
		private System.Windows.Controls.MenuItem exitMenuItem2;
		private System.Windows.Controls.MenuItem checkMenuItem;
		private System.Windows.Controls.MenuItem closeWindowMenuItem;
		private System.Windows.Controls.MenuItem inchMenuItem;
		private System.Windows.Controls.MenuItem expandAllMenuItem;
		private System.Windows.Controls.MenuItem menuItem94;
		private System.Windows.Controls.MenuItem clearRecentMenuItem;
		private System.Windows.Controls.MenuItem menuItem96;
		private System.Windows.Controls.MenuItem fileOpenRecentMenuItem;
		private System.Windows.Controls.MenuItem fileSaveAsMenuItem;
		private System.Windows.Controls.MenuItem menuItem99;
		private System.Windows.Controls.MenuItem debugMenuItem;
		private System.Windows.Controls.MenuItem menuItem101;
		private System.Windows.Controls.MenuItem menuItem102;
		private System.Windows.Controls.MenuItem menuItem103;
		private System.Windows.Controls.MenuItem collapseAllMenuItem;
		private System.Windows.Controls.MenuItem fileCloseAllMenuItem;
		private System.Windows.Controls.MenuItem darkThemeMenuItem;
		private System.Windows.Controls.MenuItem filterMenuItem;
		private System.Windows.Controls.MenuItem exportPdfMenuItem;
		private System.Windows.Controls.MenuItem menuItem109;
		private System.Windows.Controls.MenuItem bookmarkMenuItem2;
		private System.Windows.Controls.MenuItem collapseAllItem;
		private System.Windows.Controls.MenuItem checkAllItem;
		private System.Windows.Controls.MenuItem layoutMenuItem;
		private System.Windows.Controls.MenuItem menuItem114;
		private System.Windows.Controls.MenuItem menuItem115;
		private System.Windows.Controls.MenuItem menuItem116;
		private System.Windows.Controls.MenuItem aboutMenuItem4;
		private System.Windows.Controls.MenuItem menuItem118;
		private System.Windows.Controls.MenuItem menuItem119;
		private System.Windows.Controls.MenuItem fileRevertMenuItem;
		private System.Windows.Controls.MenuItem exportPdfMenuItem3;
		private System.Windows.Controls.Separator firstSeparator;
		private System.Windows.Controls.MenuItem findPreviousMenuItem;
		private System.Windows.Controls.MenuItem exportPdfMenuItem2;
		private System.Windows.Controls.MenuItem landscapeMenuItem;
		private System.Windows.Controls.MenuItem exportHtmlMenuItem2;
		private System.Windows.Controls.MenuItem exportTextMenuItem;
		private System.Windows.Controls.MenuItem alignItem;
		private System.Windows.Controls.MenuItem macroMenuItem;
		private System.Windows.Controls.MenuItem menuItem129;
		private System.Windows.Controls.MenuItem autoSaveMenuItem;
		private System.Windows.Controls.MenuItem layoutPanel;
		private System.Windows.Controls.MenuItem fontMenuItem;
		private System.Windows.Controls.MenuItem menuItem133;
		private System.Windows.Controls.MenuItem menuItem134;
		private System.Windows.Controls.MenuItem menuItem135;
		private System.Windows.Controls.MenuItem colorMenuItem2;
		private System.Windows.Controls.MenuItem menuItem137;
		private System.Windows.Controls.MenuItem fileReloadMenuItem;
		private System.Windows.Controls.MenuItem menuItem139;
		private System.Windows.Controls.MenuItem menuItem140;
		private System.Windows.Controls.MenuItem continuousMenuItem2;
		private System.Windows.Controls.MenuItem cropMenuItem;
		private System.Windows.Controls.MenuItem menuItem143;
		private System.Windows.Controls.MenuItem fontMenuItem2;
		private System.Windows.Controls.MenuItem menuItem145;
		private System.Windows.Controls.MenuItem annotateMenuItem;
		private System.Windows.Controls.MenuItem colorMenuItem3;
		private System.Windows.Controls.MenuItem dimensionMenuItem;
		private System.Windows.Controls.Separator menuSeparatorBottom;
		private System.Windows.Controls.MenuItem customZoomMenuItem;
		private System.Windows.Controls.Separator dimensionSeparator;
		private System.Windows.Controls.MenuItem menuItem150;
		private System.Windows.Controls.MenuItem menuItem151;
		private System.Windows.Controls.MenuItem scriptsMenu;
		private System.Windows.Controls.MenuItem dynamicMenu;
		private System.Windows.Controls.MenuItem favoritesMenu;
		private System.Windows.Controls.MenuItem groupMenu;
		private System.Windows.Controls.MenuItem menuItem156;
		private System.Windows.Controls.MenuItem exportPdfMenuItem4;
		private System.Windows.Controls.MenuItem menuItem158;
		private System.Windows.Controls.MenuItem menuItem159;
		private System.Windows.Controls.MenuItem menuItem160;
		private System.Windows.Controls.MenuItem firstPageMenuItem;
		private System.Windows.Controls.MenuItem menuItem162;
		private System.Windows.Controls.MenuItem menuItem163;
		private System.Windows.Controls.MenuItem menuItem164;
		private System.Windows.Controls.MenuItem menuItem165;
		private System.Windows.Controls.MenuItem menuItem166;
		private System.Windows.Controls.MenuItem menuItem167;
		private System.Windows.Controls.MenuItem boldItem;
		private System.Windows.Controls.MenuItem helpTopicsMenu;
		private System.Windows.Controls.MenuItem bookmarkMenuItem;
		private System.Windows.Controls.MenuItem aboutMenuItem3;
		private System.Windows.Controls.MenuItem aboutScriptMenuItem;
		private System.Windows.Controls.MenuItem colorMenuItem;
		private System.Windows.Controls.MenuItem bookmarksMenuItem;
		private System.Windows.Controls.MenuItem colorItem;
		private System.Windows.Controls.MenuItem backgroundItem;
		private System.Windows.Controls.MenuItem exportHtmlMenuItem;
		private System.Windows.Controls.MenuItem EventBinder;
		#endregion
		private bool KeyInputBinder = false;

		private string currentFilePath;
		private string documentPath;

		private System.Threading.Mutex singleInstanceMutex;

		private SettingsStore2 activeScript;
		private Localizer localizer;
		private ScriptFileList commandRunner;
		private DrawingDocument dialogService;
		private PririTra.Script.CadScriptInterface cadScript;
		private PririTra.Script.GGScriptInterface ggScript;
		private ScriptFolderWatcher commandRegistry;

		private ThemeList activeLogin;

		private PageCache documentState;

		private ProfileList activeDebugger;

		private Catalog fileState;

		private bool hasChanges;

		private string currentFileName;

		private System.Globalization.CultureInfo culture;

		private int activeTabIndex;

		private bool isCancelled;

		private int currentPageIndex;

		private SplashWindow logWriter;
		private System.Collections.Generic.List<DrawingItem> openDocuments;
		private System.Collections.Generic.List<DrawingItem> closedTabs;

		private bool isAutoSave = false;

		private bool isDirty;

		private bool isInteractive;

		private SyntaxColorizer errorHighlighter;
		private AvalonDock.DockingManager dockingManager;

		private AvalonDock.DockableContent consolePane;
		private AvalonDock.DockableContent dockPanel;

		private AvalonDock.DockableContent consolePanel;

		private AvalonDock.DockableContent dockPanel2;

		private AvalonDock.DockableContent propertiesPane;

		private AvalonDock.DocumentContent documentContent;

		private AvalonDock.DockableContent TemplateHelper;

		private AvalonDock.DocumentContent documentContent2;

		private AvalonDock.DocumentContent previewDocument;

		private AvalonDock.DockableContent layersPanel;

		private AvalonDock.DockableContent libraryPanel;

		private ColorPickerControl documentController;

		private SelectionCanvas layerPanel;

		private ClusterBuilder documentModel;

		private OperationSet activePage;

		private ViewportControl sourceList;

		private SceneViewport layoutInfo;

		private ItemArranger activeDrawing;

		private DocumentExporter menuView;

		private ModelBase statusBar;

		private Document2 currentTree;

		private FilterPanel documentRouter;

		private ViewportController documentView2;
		private SurfacePlot2 macroRunner;

		private BeamSolver measurementView;
		private TORVITRO.Motion.MotionScript motionScript;
		private ScriptEditorView scriptRunner;

		private TORVITRO.Script.PythonScript pythonScript;

		private ScriptEditorView macroRecorder;

		private TORVITRO.Script.RubyScript rubyScript;
		private System.Windows.Threading.DispatcherTimer refreshTimer;
		private ItemPickerView RoutedEventBinder;

		private NavigationPanel documentModel2;

		private ItemTreePanel bookmarkPanel;

		private object lastModel;

		private IPathElement activeDocument;

		private TrackView documentView;

		private ICSharpCode.AvalonEdit.TextEditor codeEditor;

		private ICSharpCode.AvalonEdit.TextEditor secondaryEditor;
		private bool isBusy2;

		private bool isCompiling;

		private EditorControl compileOutput;

		private EditorControl lintOutput;

		private ItemCollection2 debugSession;

		private System.Collections.Generic.List<object> pendingItems;
		private UndoRedoHistory breakpointManager;

		private System.Collections.Generic.Dictionary<DrawingItem, DrawingItem> fontMap;

		private ScriptTreePanel printPreviewHost;

		private FileManager callStack;

		private int errorCount;

		private int warningCount;

		private NamedGroup fileWatcher;

		private PdfSharp.Forms.PagePreview.RenderEvent previewRenderEvent;

		private PdfSharp.Forms.PagePreview pagePreview;

		private System.Drawing.Printing.PrinterSettings printerSettings;

		private string currentFilePath2;

		private string[] commandLineArgs;

		private bool isPrinting2;

		private bool hasLoadError = false;

		private bool isExporting = false;

		private LicenseChecker exportOptions;

		private bool isPrinting;

		private bool hasSavedSettings;

		private System.Windows.Threading.DispatcherTimer refreshTimer2;

		private bool isAutoSave2;
		private bool isSplitView;

		private bool isBusy3;

		private bool isRefreshPending;

		private SerialController VisualTreeSearch;

		internal System.Windows.Controls.Grid MainGrid;

		private bool isComponentConnected;

		private void BuildDockLayout(bool notify = true)
		{
			this.TryInitializeViewer();
			this.documentRouter.UpdateVisibility();
			this.documentRouter.UpdateControlStates();
			DockingGroup.ActivateContent(this.previewDocument, 649, 751);
			BeveledShape.SetTitle(this.previewDocument, this.localizer.Translate((object)StringDecoder.DecodeString6(224054015)), 307, 375);

			if (this.macroRunner == null)
			{
				this.macroRunner = new SurfacePlot2(this.documentRouter.GetModel(), this.measurementView);
				this.documentRouter.AddStopRequestedHandler(new EventHandler(this.OnViewLoaded));
				this.documentRouter.StopWork();
			}

			this.documentView2.Tool(this.macroRunner);
			this.macroRunner.StartClock();
			this.documentRouter.BeginRefresh2();

			if (notify)
			{
				this.NoOpHandler();
			}
		}

		private void OnViewLoaded(object sender, EventArgs e)
		{
			if (this.isLoaded)
			{
				return;
			}

			this.isLoaded = true;
			_ = (int)sender;
			this.isLoaded = false;
		}

		private void NoOpHandler()
		{
		}

		private void SetupPanelEvents()
		{
			DragSlider.SetControlBrush(this.RoutedEventBinder, null, 250, 129);
			this.RoutedEventBinder.AddSelectionChanged(new System.Windows.Controls.SelectionChangedEventHandler(this.OnSelectionChanged));
			this.RoutedEventBinder.AddConfirmed(new EventHandler(this.OnAddClicked));
			this.RoutedEventBinder.AddDismissed(new EventHandler(this.OnDeleteClicked));
			MainWindow3.SetContent(this.consolePanel, this.RoutedEventBinder, 910, 1013);

			if (this.statusBar != null)
			{
				this.statusBar.GetLayers().AddItemAddedHandler(new ElementEventHandler(this.BuildListItem));
				this.statusBar.GetLayers().AddItemChangedHandler(new ElementEventHandler(this.ApplySelection));
				this.statusBar.AddSelectionChangedHandler(new EventHandler(this.SyncSelectedItem));
				this.statusBar.AddSelectionUpdatedHandler(new EventHandler(this.OnSelectionChanged2));
			}
		}

		private void HookListEvents()
		{
			this.RoutedEventBinder.RemoveSelectionChanged(new System.Windows.Controls.SelectionChangedEventHandler(this.OnSelectionChanged));
			this.RoutedEventBinder.RemoveConfirmed(new EventHandler(this.OnAddClicked));
			this.RoutedEventBinder.RemoveDismissed(new EventHandler(this.OnDeleteClicked));

			if (this.statusBar != null)
			{
				this.statusBar.GetLayers().RemoveItemAddedHandler(new ElementEventHandler(this.BuildListItem));
				this.statusBar.GetLayers().RemoveItemChangedHandler(new ElementEventHandler(this.ApplySelection));
				this.statusBar.RemoveSelectionChangedHandler(new EventHandler(this.SyncSelectedItem));
				this.statusBar.RemoveSelectionUpdatedHandler(new EventHandler(this.OnSelectionChanged2));
			}
		}

		private void OnSelectionChanged2(object sender, EventArgs e)
		{
			if (this.statusBar.GetSelectedItems().Count == 1 && !this.breakpointManager.IsGrouping())
			{
				this.RefreshEditorState(this.statusBar.GetSelectedItems()[0], true);
			}
		}

		private void SyncSelectedItem(object sender, EventArgs e)
		{
			if (this.statusBar.GetSelectedItems().Count == 1)
			{
				int index = this.statusBar.GetLayers().IndexOf(this.statusBar.GetSelectedItems()[0].GetLayer());
				if (index != this.RoutedEventBinder.GetSelectedIndex())
				{
					this.RoutedEventBinder.SetSelectedIndex(index);
				}

				this.RefreshEditorState(this.statusBar.GetSelectedItems()[0], false);
				return;
			}

			this.documentView.RebuildRows(0);
		}

		private void BuildListItem(object sender, ShapeGroup2 layer)
		{
			System.Windows.Controls.ListBoxItem listItem = new System.Windows.Controls.ListBoxItem();

			System.Windows.Controls.WrapPanel wrapPanel = new System.Windows.Controls.WrapPanel();
			ThemeVariant.ApplyBackground(wrapPanel, TextOverlay.TransparentBrush(10, 93), 210, 155);
			CurveAnnotation.SetOrientation(wrapPanel, System.Windows.Controls.Orientation.Horizontal, 929, 924);

			System.Windows.Controls.CheckBox checkBox = new System.Windows.Controls.CheckBox();
			AlignmentHelper.SetVerticalAlignment(checkBox, System.Windows.VerticalAlignment.Center, 346, 289);
			SettingsPage.AddCheckedHandler(checkBox, new System.Windows.RoutedEventHandler(this.OnCheckBoxChecked), 884, 886);
			VertexBufferManager2.BindUncheckedHandler(checkBox, new System.Windows.RoutedEventHandler(this.OnCheckBoxChecked), 92, 6);
			checkBox.IsChecked = new System.Nullable<bool>(layer.GetVisible());
			ItemsHelper.AddElement(ScriptFileList.GetChildren(wrapPanel, 447, 471), checkBox, 1004, 1023);

			System.Windows.Controls.Border swatch = new System.Windows.Controls.Border();
			StrokeRenderer.SetBorderBrush(swatch, BezierPath.GetLightGrayBrush(849, 832), 1000, 990);
			BorderThicknessSetter.SetBorderThickness(swatch, new System.Windows.Thickness(1d), 441, 465);
			PathBuilder.SetBackground(swatch, new System.Windows.Media.SolidColorBrush(layer.GetTint()), 93, 89);
			AlignmentHelper.SetVerticalAlignment(swatch, System.Windows.VerticalAlignment.Stretch, 252, 135);
			PririTra.Script.Shape.Ⴗ(swatch, new System.Windows.Thickness(2.5, 2d, 0d, 2d), 209, 206);
			ItemsHelper.AddElement(ScriptFileList.GetChildren(wrapPanel, 683, 707), swatch, 621, 638);

			System.Windows.Controls.UIElementCollection children = ScriptFileList.GetChildren(wrapPanel, 271, 359);
			System.Windows.Controls.TextBlock textBlock = new System.Windows.Controls.TextBlock();
			LanguageProvider.SetTextValue(textBlock, layer.GetName(), 385, 423);
			textBlock.Foreground = PropertyEditorWindow2.SelectBrush(this.RoutedEventBinder, 208, 201);
			textBlock.VerticalAlignment = System.Windows.VerticalAlignment.Center;
			textBlock.Margin = new System.Windows.Thickness(5d, 0d, 0d, 0d);
			children.Add(textBlock);

			listItem.Content = wrapPanel;
			listItem.Tag = layer;
			listItem.GotFocus += new System.Windows.RoutedEventHandler(this.OnItemClicked);
			listItem.SizeChanged += new System.Windows.SizeChangedEventHandler(this.OnItemSizeChanged);

			this.RoutedEventBinder.GetItems().Add(listItem);
			if (this.RoutedEventBinder.GetSelectedIndex() == -1)
			{
				this.RoutedEventBinder.SetSelectedIndex(0);
			}

			layer.AddInvalidatedHandler(new EventHandler(this.SyncCheckBoxState));
			layer.AddRefreshedHandler(new EventHandler(this.RefreshItemColors));
		}

		private void OnItemSizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
		{
			System.Windows.Controls.ListBoxItem listItem = (System.Windows.Controls.ListBoxItem)sender;
			System.Windows.Controls.Border border = (System.Windows.Controls.Border)(object)CanvasHelper.FindChildren(listItem, KeyboardToolWindow.ResolveType(typeof(System.Windows.Controls.Border).TypeHandle, 619, 532))[0];
			border.Width = border.ActualHeight;
		}
	}
}
