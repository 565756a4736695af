using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using AvalonDock;
using Microsoft.Win32;

namespace Geometry {

    public partial class MainWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {

        private void BuildRecentMenu() {
            object[] languages = this.localizer.GetLanguages().ToArray();
            for (int index = 0; index < languages.Length; index++) {
                string language = (string)languages[index];
                MenuItem item = new MenuItem();
                item.Name = StringDecoder.DecodeString4(1467999071) + language;
                item.Header = language;
                item.Tag = language;
                item.Click += new RoutedEventHandler(this.OnRecentItemClick);
                this.menuItem159.Items.Add(item);
                item.IsChecked = item.Tag as string == this.localizer.GetLanguage();
            }
        }

        private void OnRecentItemClick(object sender, RoutedEventArgs e) {
            this.activeScript.Set(StringDecoder.DecodeString6(224053900), ReferenceHelper.GetTag(sender as MenuItem, 741, 677));
            this.ApplyLocalizedText();
            this.UpdateMenuVisibility();
        }

        private void OnOpenFileClick3(object sender, RoutedEventArgs e) {
            OpenFileDialog dialog = new OpenFileDialog();
            ShapeGroup.SetFilter(dialog, StringDecoder.DecodeString4(1467999070), 888, 780);
            dialog.InitialDirectory = AppInfo.GetUserDirectory() + StringDecoder.DecodeString3(1540053127);
            if (!Directory.Exists(dialog.InitialDirectory)) {
                DrillToolpath2.CreateDirectory(dialog.InitialDirectory, 944, 905);
            }
            if (dialog.ShowDialog() == true) {
                this.dockingManager.RestoreLayout(dialog.FileName);
            }
        }

        private void OnSaveFileClick3(object sender, RoutedEventArgs e) {
            SaveFileDialog dialog = new SaveFileDialog();
            ShapeGroup.SetFilter(dialog, StringDecoder.DecryptString2(687115354), 557, 601);
            dialog.InitialDirectory = AppInfo.GetUserDirectory() + StringDecoder.DecodeString(540081811);
            if (!Directory.Exists(dialog.InitialDirectory)) {
                DrillToolpath2.CreateDirectory(dialog.InitialDirectory, 615, 606);
            }
            if (dialog.ShowDialog() == true) {
                this.dockingManager.SaveLayout(dialog.FileName);
            }
        }

        private void RestoreLayoutSafely() {
            string defaultLayout = StringDecoder.DecodeString5(1434660634);
            try {
                string path = AppInfo.GetAppDirectory() + StringDecoder.DecodeString3(1540053120);
                if (FileChecker.FileExists(path, 847, 877)) {
                    Logger.DeleteFile(path, 222, 188);
                }
                Section.WriteText(path, defaultLayout, 935, 926);
                this.dockingManager.RestoreLayout(path);
            } catch {
                this.BuildDockPanes();
            }
        }

        private void BuildDockPanes() {
            if (this.dockingManager.Content != null && this.dockingManager.Content is ResizingPanel) {
                ResizingPanel oldRoot = (ResizingPanel)this.dockingManager.Content;
                foreach (UIElement child in oldRoot.Children) {
                    if (child is DocumentPane) {
                        ((DocumentPane)child).Items.Clear();
                    }
                    if (child is DockablePane) {
                        ((DockablePane)child).Items.Clear();
                    }
                    if (child is ResizingPanel) {
                        foreach (UIElement inner in ((ResizingPanel)child).Children) {
                            if (inner is DocumentPane) {
                                ((DocumentPane)inner).Items.Clear();
                            }
                            if (inner is DockablePane) {
                                ((DockablePane)inner).Items.Clear();
                            }
                        }
                    }
                }
                oldRoot.Children.Clear();
            }

            ResizingPanel horizontalPanel = new ResizingPanel();
            horizontalPanel.Orientation = Orientation.Horizontal;
            ResizingPanel verticalPanel = new ResizingPanel();
            verticalPanel.Orientation = Orientation.Vertical;
            DockablePane toolPane = new DockablePane();
            DockablePane propertiesDockPane = new DockablePane();
            DocumentPane documentPane = new DocumentPane();
            try {
                documentPane.Items.Add(this.documentContent2);
                toolPane.Items.Add(this.consolePanel);
                toolPane.Items.Add(this.TemplateHelper);
                toolPane.Items.Add(this.libraryPanel);
                toolPane.Items.Add(this.layersPanel);
                toolPane.Items.Add(this.consolePane);
                toolPane.Items.Add(this.dockPanel);
                toolPane.Items.Add(this.dockPanel2);
                propertiesDockPane.Items.Add(this.propertiesPane);
                verticalPanel.Children.Add(toolPane);
                verticalPanel.Children.Add(propertiesDockPane);
                horizontalPanel.Children.Add(documentPane);
                horizontalPanel.Children.Add(verticalPanel);
                this.dockingManager.Content = horizontalPanel;
            } catch (Exception ex) {
                Logger2.Write(ex.Message);
            }
        }

        private void ShowDocument(DocumentContent document) {
            document.Show(this.dockingManager);
        }

        private void BuildDockContents() {
            this.localizer.Apply(this.activeScript.Get(StringDecoder.DecodeString4(1467999069), (object)this.currentFileName));
            this.dockingManager = new DockingManager();
            Grid.SetRow(this.dockingManager, 1);
            this.MainGrid.Children.Add(this.dockingManager);

            this.pythonScript = new TORVITRO.Script.PythonScript();
            BindingHelper.InitializeEngine(this.pythonScript, StringDecoder.DecodeString2(1906432946), new Logger2(), 190, 142);
            DockableContent pythonContent = new DockableContent();
            pythonContent.Name = StringDecoder.DecodeString(540081810);
            pythonContent.Title = this.localizer.Translate((object)StringDecoder.DecodeString2(1906432973));
            this.consolePane = pythonContent;
            this.consolePane.Show(this.dockingManager);
            this.macroRunner = new ScriptEditorView();
            this.macroRunner.SetScript(this.pythonScript);

            this.rubyScript = new TORVITRO.Script.RubyScript();
            BindingHelper.InitializeEngine(this.rubyScript, StringDecoder.DecodeString(540081809), new Logger2(), 833, 881);
            DockableContent rubyContent = new DockableContent();
            rubyContent.Name = StringDecoder.DecodeString4(1467999068);
            rubyContent.Title = this.localizer.Translate((object)StringDecoder.DecodeString(540081808));
            this.dockPanel = rubyContent;
            this.dockPanel.Show(this.dockingManager);
            this.macroRecorder = new ScriptEditorView();
            this.macroRecorder.SetScript(this.rubyScript);

            DocumentContent mainDocument = new DocumentContent();
            mainDocument.Name = StringDecoder.DecryptString2(687115357);
            mainDocument.Title = this.localizer.Translate((object)StringDecoder.DecodeString6(224053899));
            this.documentContent2 = mainDocument;
            ColorChannelReader.SetCloseable(this.documentContent2, false, 853, 850);
            this.ShowDocument(this.documentContent2);

            DocumentContent preview = new DocumentContent();
            preview.Name = StringDecoder.DecryptString2(687115356);
            preview.Title = this.localizer.Translate((object)StringDecoder.DecodeString6(224054003));
            this.previewDocument = preview;
            OutlinePath.AddClosedHandler(this.previewDocument, new EventHandler(this.OnWindowLoaded2), 780, 893);

            DockableContent console = new DockableContent();
            console.Name = StringDecoder.ResolveString(1017064947);
            console.Title = this.localizer.Translate((object)StringDecoder.DecodeString4(1467999067));
            this.consolePanel = console;
            this.consolePanel.Show(this.dockingManager);
            this.consolePanel.StateChanged += new RoutedEventHandler(this.RefreshMenuCheckStates);

            DockableContent secondPanel = new DockableContent();
            secondPanel.Name = StringDecoder.ResolveString(1017064946);
            secondPanel.Title = this.localizer.Translate((object)StringDecoder.DecodeString4(1467999066));
            this.dockPanel2 = secondPanel;
            this.dockPanel2.Show(this.dockingManager);
            this.dockPanel2.StateChanged += new RoutedEventHandler(this.RefreshMenuCheckStates);

            DockableContent properties = new DockableContent();
            properties.Name = StringDecoder.ResolveString(1017064949);
            properties.Title = this.localizer.Translate((object)StringDecoder.DecodeString4(1467999065));
            this.propertiesPane = properties;
            this.propertiesPane.Show(this.dockingManager);
            this.propertiesPane.StateChanged += new RoutedEventHandler(this.RefreshMenuCheckStates);

            DocumentContent codeDocument = new DocumentContent();
            codeDocument.Name = StringDecoder.ResolveString(1017064948);
            codeDocument.Title = this.localizer.Translate((object)StringDecoder.DecodeString4(1467999092));
            this.documentContent = codeDocument;
            ComponentBinder.AddVisibleChangedHandler(this.documentContent, new DependencyPropertyChangedEventHandler(this.StartAutoSaveTimer), 908, 909);

            DockableContent editorPanel = new DockableContent();
            editorPanel.Name = StringDecoder.DecodeString5(1434660635);
            editorPanel.Title = this.localizer.Translate((object)StringDecoder.DecryptString(1890623981));
            this.TemplateHelper = editorPanel;
            this.TemplateHelper.StateChanged += new RoutedEventHandler(this.StartEditorSaveTimer);
            this.TemplateHelper.Show(this.dockingManager);
            this.dockingManager.Loaded += new RoutedEventHandler(this.OnWindowLoaded2);
            this.dockingManager.ActiveDocumentChanged += new EventHandler(this.OnActiveDocumentChanged);
            this.dockingManager.ActiveContentChanged += new EventHandler(this.OnActiveContentChanged);

            DockableContent layers = new DockableContent();
            layers.Name = StringDecoder.DecodeString2(1906432972);
            layers.Title = this.localizer.Translate((object)StringDecoder.ResolveString(1017064951));
            this.layersPanel = layers;
            this.layersPanel.Show(this.dockingManager);
            this.layersPanel.StateChanged += new RoutedEventHandler(this.RefreshMenuCheckStates);

            DockableContent library = new DockableContent();
            library.Name = StringDecoder.DecodeString2(1906432975);
            library.Title = this.localizer.Translate((object)StringDecoder.ResolveString(1017064950));
            this.libraryPanel = library;
            this.libraryPanel.Show(this.dockingManager);
            this.libraryPanel.StateChanged += new RoutedEventHandler(this.RefreshMenuCheckStates);

            this.BuildPanelLayout();
        }

        private void OnActiveContentChanged(object sender, EventArgs e) {
            this.RefreshPanelVisibility();
        }

        private void RefreshPanelVisibility() {
            if (GCodeGenerator.GetActiveContent(this.dockingManager, 337, 288) == this.consolePanel) {
                this.RefreshEditorState(null, false);
            }
            if (GCodeGenerator.GetActiveContent(this.dockingManager, 623, 542) == this.dockPanel2) {
                this.RefreshEditorState(null, false);
            }
            if (GCodeGenerator.GetActiveContent(this.dockingManager, 449, 432) == this.documentContent) {
                ColorConverter.FocusElement(this.codeEditor, 914, 992);
            }
            if (GCodeGenerator.GetActiveContent(this.dockingManager, 735, 686) == this.TemplateHelper) {
                ColorConverter.FocusElement(this.secondaryEditor, 817, 835);
            }
            if (this.dialogService == null) {
                return;
            }
            if ((GCodeGenerator.GetActiveContent(this.dockingManager, 596, 549) == this.documentContent2 && !this.dialogService.IsActive())
                || GCodeGenerator.GetActiveContent(this.dockingManager, 288, 337) == this.previewDocument) {
                ViewManipulator view = (ViewManipulator)this.GetActiveDocument();
                if (view == null) {
                    return;
                }
                this.layoutPanel.IsChecked = !view.MinZoom;
                this.autoSaveMenuItem.IsChecked = view.MinZoom;
                this.menuItem129.Visibility = Visibility.Visible;
            } else if (this.dialogService.IsActive()) {
                this.menuItem129.Visibility = Visibility.Collapsed;
            }
        }

        private void OnActiveDocumentChanged(object sender, EventArgs e) {
        }
    }
}
