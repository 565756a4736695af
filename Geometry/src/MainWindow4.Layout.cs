using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ICSharpCode.AvalonEdit;
using PririTra.Script;

namespace Geometry
{
    public partial class MainWindow4 : Window
    {
        /// <summary>
        /// Creates the workspace that CreateDockContents' panes hold: the drawing view and its
        /// controller, the drawing and its pages, the script interfaces and scripts, the simulation
        /// canvas, the property list, both editors and the trees. Runs once, at the end of
        /// CreateDockContents, when every pane exists, before BuildLayout(true) shows the
        /// simulation panel.
        /// </summary>
        private void CreateWorkspace()
        {
            commandRouter = new CanvasController();
            cameraService = new ViewerControl();
            cameraService.Attach(this, commandRouter);
            drawing = new LayoutState();
            drawingPages = new CamPathBuilder(drawing);

            drawing.Deleted += new EventHandler(OnIdleTick);
            commandRouter.Target = drawing;
            commandRouter.Palette = drawingPages;

            drawing.Closed += new EventHandler(OnScriptLoaded);
            cadScriptInterface = new CadScriptInterface(drawing, undoManager);
            ggScriptInterface = new GGScriptInterface();

            documentStore = new ScriptFolder(cadScriptInterface, ggScriptInterface);
            documentStore.Changed += new FileSystemEventHandler(OnFileSystemChanged);
            documentStore.Created += new FileSystemEventHandler(OnFolderChanged);
            documentStore.Renamed += new FileSystemEventHandler(OnWatchedFileChanged);

            canvas = new ViewportController();
            // modelViewer starts out null so BuildConsoleOutput can tell that the viewer has not
            // been built yet.
            documentPanel = null;
            modelViewer = null;
            pythonScript.SetVariable(StringDecoder.ResolveCachedString(1265196736), cadScriptInterface);

            documentPane.Content = cameraService;
            DockPanelState.Content = OutputLog;
            consolePane.Content = clipboardCache;
            detailsPanel = new OutlinePanel();
            outputPanel2.Content = detailsPanel;
            detailsPanel.SelectionChanged += new EventHandler(OnRunCommand);

            bookmarks = new ScriptEditorWindow2();
            bookmarks.FileFilter = string.Concat(StringDecoder.DecodeString4(978986745), documentManager.Translate(StringDecoder.DecryptString2(920046717)), StringDecoder.DecryptString2(920046716));
            // The first editor always saves as UTF-8, while the second one uses
            // AppPaths.DefaultEncoding().
            bookmarks.FileEncoding = Encoding.UTF8;
            scriptEditor = new TextEditor();
            scriptEditor.FontFamily = new FontFamily(StringDecoder.DecryptString4(1188681227));
            scriptEditor.FontSize = 13d;
            bookmarks.Editor = scriptEditor;
            bookmarks.RunRequested += new EventHandler(OnSaveDismissed);
            bookmarks.Saved += new EventHandler(OnSaveCancelled);
            bookmarks.Opened += new EventHandler(RefreshEditorContent);
            documentContent2.Content = bookmarks;
            scriptEditor.TextChanged += new EventHandler(MarkDirty);

            consoleView = new ScriptEditorWindow2();
            consoleView.FileFilter = string.Concat(StringDecoder.DecryptString4(1188681226), documentManager.Translate(StringDecoder.DecodeText(1401823003)), StringDecoder.DecodeText(1401823004));
            consoleView.FileEncoding = AppPaths.DefaultEncoding();
            codeEditor = new TextEditor();
            codeEditor.FontFamily = new FontFamily(StringDecoder.DecodeString2(417595618));
            codeEditor.FontSize = 13d;
            consoleView.Editor = codeEditor;
            consoleView.Saved += new EventHandler(OnReloadCancelled);
            consoleView.RunRequested += new EventHandler(OnReloadDismissed);
            consoleView.Opened += new EventHandler(OnDocumentChanged);
            outputPanel.Content = consoleView;
            codeEditor.TextChanged += new EventHandler(OnFileChanged);

            ApplicationOptions = new SyntaxColorizer();
            // The colorizer is added only to the second editor; the first editor gets no line
            // transformer.
            codeEditor.TextArea.TextView.LineTransformers.Add(ApplicationOptions);
            codeEditor.Options.EnableHyperlinks = false;

            leftPane.Content = new ScriptListView();
            scriptPanel = new TreeEditorView();
            DockableDrawer.Content = scriptPanel;
        }

        /// <summary>
        /// Creates the 3D workspace the first time SwitchActiveDrawing needs it: the viewer, its
        /// viewport, the model and its pages.
        /// </summary>
        private void BuildConsoleOutput()
        {
            // The viewer is created only once; later calls return early because modelViewer is
            // already set.
            if (modelViewer != null)
                return;

            modelViewer = new ViewerControl2();
            modelViewport = new SceneViewport();
            modelViewer.AttachRenderSource(modelViewport);
            model = new AssimpModel();
            modelViewport.Target = model;

            // Both documents raise Deleted to the same handler, so deletion is handled the
            // same way whether or not the viewer has been started.
            model.Deleted += new EventHandler(OnIdleTick);
            modelPages = new LayoutPanel(model);
            changeTracker.SetPanelBuilder(model);
            changeTracker.SetElementBuilder(modelPages);
            modelViewport.Palette = modelPages;
            // The viewer takes the place of cameraService, which CreateWorkspace put in documentPane,
            // only for the edition that SwitchActiveDrawing shows it for; it is wired once it sits
            // in the pane.
            if (pageIndex == 16)
            {
                documentPane.Content = modelViewer;
                modelViewer.ConfigureHandlers();
            }

            modelViewer.Refreshed += new EventHandler(OnPanelsDisabled);
            modelViewer.Faulted += new EventHandler(OnPanelsEnabled);
            model.AddChangedHandler(new EventHandler(UpdateTitle));
            model.AddUpdatedHandler(new EventHandler(OnUpdateTick));
        }

        private void OnScriptLoaded(object sender, EventArgs e)
        {
            // Passing null clears the property list.
            ShowScriptTarget(null, false);
        }
    }
}
