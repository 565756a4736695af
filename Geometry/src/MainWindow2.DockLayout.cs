namespace Geometry {
    
    
    /// <summary>
    /// MainWindow2
    /// </summary>
    public partial class MainWindow2 : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        
        
        private void BuildMenuItems() {
            string language;
            System.Windows.Controls.MenuItem created;
            System.Windows.Controls.MenuItem item;
            object[] languages = this.localizer.GetLanguages().ToArray();
            int index = 0;
            while ((index < languages.Length)) {
                language = ((string)(languages[index]));
                created = new System.Windows.Controls.MenuItem();
                created.Name = StringDecoder.DecryptString2(920046676) + language;
                created.Header = language;
                created.Tag = language;
                item = created;
                item.Click += new System.Windows.RoutedEventHandler(this.OnMenuItemClick2);
                this.printMenuItem2.Items.Add(item);
                item.IsChecked = ((item.Tag as string) == this.localizer.GetLanguage());
                index = (index + 1);
            }
        }

        private void OnMenuItemClick2(object sender, System.Windows.RoutedEventArgs e) {
            this.settingsStore.SetValue(StringDecoder.DecodeString(1390533416), ((System.Windows.Controls.MenuItem)(sender)).Tag);
            this.LoadLocalizedContent();
            this.UpdateMenuVisibility();
        }

        private void OnOpenLayoutClick(object sender, System.Windows.RoutedEventArgs e) {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            BranchGenerator.ConfigureFileDialog(dialog, StringDecoder.DecryptString2(920046679), 154, 169);
            BranchGenerator.ConfigureFileDialog(dialog, AppPaths.GetUserDataPath() + StringDecoder.DecodeText(1401823001), 643, 695);
            if (!System.IO.Directory.Exists(ProjectTreeControl.GetDialogPath(dialog, 369, 280))) {
                System.IO.Directory.CreateDirectory(ProjectTreeControl.GetDialogPath(dialog, 330, 291));
            }
            if ((dialog.ShowDialog() == true)) {
                this.dockingManager.RestoreLayout(dialog.FileName);
            }
        }

        private void OnSaveLayoutClick(object sender, System.Windows.RoutedEventArgs e) {
            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
            BranchGenerator.ConfigureFileDialog(dialog, StringDecoder.DecodeString2(417595902), 530, 545);
            BranchGenerator.ConfigureFileDialog(dialog, AppPaths.GetUserDataPath() + StringDecoder.ResolveCachedString(1265196748), 983, 995);
            if (!System.IO.Directory.Exists(ProjectTreeControl.GetDialogPath(dialog, 592, 569))) {
                System.IO.Directory.CreateDirectory(ProjectTreeControl.GetDialogPath(dialog, 811, 834));
            }
            if ((dialog.ShowDialog() == true)) {
                this.dockingManager.SaveLayout(dialog.FileName);
            }
        }

        private void TryRestoreLayout() {
            string path;
            string defaultLayout = StringDecoder.DecryptString4(1188681225);
            try {
                path = AppPaths.GetAppDataPath() + StringDecoder.DecodeText(1401823002);
                if (System.IO.File.Exists(path)) {
                    System.IO.File.Delete(path);
                }
                CoolingProfile.SaveText(path, defaultLayout, 391, 459);
                this.dockingManager.RestoreLayout(path);
            }
            catch {
                this.BuildDefaultLayout();
            }
        }

        private void BuildDefaultLayout() {
            AvalonDock.ResizingPanel previous;
            AvalonDock.ResizingPanel horizontalPanel;
            AvalonDock.ResizingPanel verticalPanel;
            AvalonDock.DockablePane toolPane;
            AvalonDock.DockablePane bottomPane;
            AvalonDock.DocumentPane documentHost;
            if (((this.dockingManager.Content != null) && (this.dockingManager.Content is AvalonDock.ResizingPanel))) {
                previous = ((AvalonDock.ResizingPanel)(this.dockingManager.Content));
                foreach (System.Windows.UIElement child in previous.Children) {
                    if ((child is AvalonDock.DocumentPane)) {
                        ((AvalonDock.DocumentPane)(child)).Items.Clear();
                    }
                    if ((child is AvalonDock.DockablePane)) {
                        ((AvalonDock.DockablePane)(child)).Items.Clear();
                    }
                    if ((child is AvalonDock.ResizingPanel)) {
                        foreach (System.Windows.UIElement inner in ((AvalonDock.ResizingPanel)(child)).Children) {
                            if ((inner is AvalonDock.DocumentPane)) {
                                ((AvalonDock.DocumentPane)(inner)).Items.Clear();
                            }
                            if ((inner is AvalonDock.DockablePane)) {
                                ((AvalonDock.DockablePane)(inner)).Items.Clear();
                            }
                        }
                    }
                }
                previous.Children.Clear();
            }
            horizontalPanel = new AvalonDock.ResizingPanel();
            horizontalPanel.Orientation = System.Windows.Controls.Orientation.Horizontal;
            verticalPanel = new AvalonDock.ResizingPanel();
            verticalPanel.Orientation = System.Windows.Controls.Orientation.Vertical;
            toolPane = new AvalonDock.DockablePane();
            bottomPane = new AvalonDock.DockablePane();
            documentHost = new AvalonDock.DocumentPane();
            try {
                documentHost.Items.Add(this.documentPanel);
                toolPane.Items.Add(this.outputPanel);
                toolPane.Items.Add(this.dockedPanel);
                toolPane.Items.Add(this.dockableContent);
                toolPane.Items.Add(this.scriptListPanel);
                toolPane.Items.Add(this.ApplicationEnvironment);
                toolPane.Items.Add(this.explorerPane);
                toolPane.Items.Add(this.errorPanel);
                bottomPane.Items.Add(this.searchPanel);
                verticalPanel.Children.Add(toolPane);
                verticalPanel.Children.Add(bottomPane);
                horizontalPanel.Children.Add(documentHost);
                horizontalPanel.Children.Add(verticalPanel);
                this.dockingManager.Content = horizontalPanel;
            }
            catch (System.Exception ex) {
                FileLogger.Acknowledge(ex.Message);
            }
        }

        private void ShowDocument(AvalonDock.DocumentContent content) {
            content.Show(this.dockingManager);
        }

        private void InitializePanes() {
            AvalonDock.DockableContent pythonPane;
            AvalonDock.DockableContent rubyPane;
            AvalonDock.DocumentContent mainDocument;
            AvalonDock.DocumentContent drawingDocument;
            AvalonDock.DockableContent output;
            AvalonDock.DockableContent errors;
            AvalonDock.DockableContent search;
            AvalonDock.DocumentContent codeDocument;
            AvalonDock.DockableContent docked;
            AvalonDock.DockableContent scripts;
            AvalonDock.DockableContent extra;
            this.localizer.SetLanguage(this.settingsStore.GetStringOrDefault(StringDecoder.DecryptString2(920046678), this.currentScriptName));
            this.dockingManager = new AvalonDock.DockingManager();
            System.Windows.Controls.Grid.SetRow(this.dockingManager, 1);
            this.MainGrid.Children.Add(this.dockingManager);
            this.pythonScript = new TORVITRO.Script.PythonScript();
            MultilineEditorForm.SetScriptVariable(this.pythonScript, StringDecoder.DecryptString(428063226), new FileLogger(), 368, 310);
            pythonPane = new AvalonDock.DockableContent();
            pythonPane.Name = StringDecoder.ResolveCachedString(1265196749);
            pythonPane.Title = this.localizer.Translate(StringDecoder.DecryptString(428063227));
            this.ApplicationEnvironment = pythonPane;
            this.ApplicationEnvironment.Show(this.dockingManager);
            this.pythonCompiler = new ScriptWindow();
            this.pythonCompiler.SetScript(this.pythonScript);
            this.rubyScript = new TORVITRO.Script.RubyScript();
            MultilineEditorForm.SetScriptVariable(this.rubyScript, StringDecoder.ResolveCachedString(1265196738), new FileLogger(), 387, 453);
            rubyPane = new AvalonDock.DockableContent();
            rubyPane.Name = StringDecoder.DecryptString2(920046673);
            rubyPane.Title = this.localizer.Translate(StringDecoder.ResolveCachedString(1265196739));
            this.explorerPane = rubyPane;
            this.explorerPane.Show(this.dockingManager);
            this.rubyCompiler = new ScriptWindow();
            this.rubyCompiler.SetScript(this.rubyScript);
            mainDocument = new AvalonDock.DocumentContent();
            mainDocument.Name = StringDecoder.DecodeString2(417595889);
            mainDocument.Title = this.localizer.Translate(StringDecoder.DecodeString(1390533419));
            this.documentPanel = mainDocument;
            this.documentPanel.IsCloseable = false;
            this.ShowDocument(this.documentPanel);
            drawingDocument = new AvalonDock.DocumentContent();
            drawingDocument.Name = StringDecoder.DecodeString2(417595888);
            drawingDocument.Title = this.localizer.Translate(StringDecoder.DecodeString(1390533398));
            this.documentContent = drawingDocument;
            this.documentContent.Closed += new System.EventHandler(this.OnDrawingRequested);
            output = new AvalonDock.DockableContent();
            output.Name = StringDecoder.DecryptString3(871140080);
            output.Title = this.localizer.Translate(StringDecoder.DecryptString2(920046672));
            this.outputPanel = output;
            this.outputPanel.Show(this.dockingManager);
            this.outputPanel.StateChanged += new System.Windows.RoutedEventHandler(this.UpdateMenuChecks);
            errors = new AvalonDock.DockableContent();
            errors.Name = StringDecoder.DecryptString3(871140087);
            errors.Title = this.localizer.Translate(StringDecoder.DecryptString2(920046677));
            this.errorPanel = errors;
            this.errorPanel.Show(this.dockingManager);
            this.errorPanel.StateChanged += new System.Windows.RoutedEventHandler(this.UpdateMenuChecks);
            search = new AvalonDock.DockableContent();
            search.Name = StringDecoder.DecryptString3(871140086);
            search.Title = this.localizer.Translate(StringDecoder.DecryptString2(920046675));
            this.searchPanel = search;
            this.searchPanel.Show(this.dockingManager);
            this.searchPanel.StateChanged += new System.Windows.RoutedEventHandler(this.UpdateMenuChecks);
            codeDocument = new AvalonDock.DocumentContent();
            codeDocument.Name = StringDecoder.DecryptString3(871140085);
            codeDocument.Title = this.localizer.Translate(StringDecoder.DecryptString2(920046718));
            this.documentPane = codeDocument;
            this.documentPane.IsVisibleChanged += new System.Windows.DependencyPropertyChangedEventHandler(this.OnDocumentActivated);
            docked = new AvalonDock.DockableContent();
            docked.Name = StringDecoder.DecryptString4(1188681224);
            docked.Title = this.localizer.Translate(StringDecoder.DecodeString3(1596659523));
            this.dockedPanel = docked;
            this.dockedPanel.StateChanged += new System.Windows.RoutedEventHandler(this.OnDirtyTimerStart);
            this.dockedPanel.Show(this.dockingManager);
            this.dockingManager.Loaded += new System.Windows.RoutedEventHandler(this.OnWindowLoaded);
            this.dockingManager.ActiveDocumentChanged += new System.EventHandler(this.OnActiveDocumentChanged2);
            this.dockingManager.ActiveContentChanged += new System.EventHandler(this.OnActiveContentChanged);
            scripts = new AvalonDock.DockableContent();
            scripts.Name = StringDecoder.DecryptString(428063224);
            scripts.Title = this.localizer.Translate(StringDecoder.DecryptString3(871140084));
            this.scriptListPanel = scripts;
            this.scriptListPanel.Show(this.dockingManager);
            this.scriptListPanel.StateChanged += new System.Windows.RoutedEventHandler(this.UpdateMenuChecks);
            extra = new AvalonDock.DockableContent();
            extra.Name = StringDecoder.DecryptString(428063225);
            extra.Title = this.localizer.Translate(StringDecoder.DecryptString3(871139851));
            this.dockableContent = extra;
            this.dockableContent.Show(this.dockingManager);
            this.dockableContent.StateChanged += new System.Windows.RoutedEventHandler(this.UpdateMenuChecks);
            this.BuildLayout();
        }

        private void OnActiveContentChanged(object sender, System.EventArgs e) {
            this.UpdateLayerVisibility();
        }

        private void UpdateLayerVisibility() {
            CameraController2 camera;
            if ((this.dockingManager.ActiveContent == this.outputPanel)) {
                this.RefreshDocument(null, false);
            }
            if ((this.dockingManager.ActiveContent == this.errorPanel)) {
                this.RefreshDocument(null, false);
            }
            if ((this.dockingManager.ActiveContent == this.documentPane)) {
                this.codeEditor.Focus();
            }
            if ((this.dockingManager.ActiveContent == this.dockedPanel)) {
                this.editor.Focus();
            }
            if ((this.dockHost == null)) {
                return;
            }
            if ((((this.dockingManager.ActiveContent == this.documentPanel) && !this.dockHost.IsLocked())
                        || (this.dockingManager.ActiveContent == this.documentContent))) {
                camera = ((CameraController2)(this.GetCurrentViewTarget()));
                if ((camera == null)) {
                    return;
                }
                this.closeAllMenuItem.IsChecked = (!camera.MinZoom);
                this.recentProjectMenuItem1.IsChecked = camera.MinZoom;
                this.lineEndingMenuItem9.Visibility = System.Windows.Visibility.Visible;
                return;
            }
            if (this.dockHost.IsLocked()) {
                this.lineEndingMenuItem9.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private void OnActiveDocumentChanged2(object sender, System.EventArgs e) {
        }
    }
}
