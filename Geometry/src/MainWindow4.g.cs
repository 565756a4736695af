namespace Geometry {
    
    public partial class MainWindow4 {
        
        private void OnWindowLoaded(object sender, System.Windows.RoutedEventArgs e) {
            AppPaths.BeginUpdate(false);
            string layoutPath = AppPaths.GetDataDirectory() + StringDecoder.DecodeString(1266591723);
            try {
                try {
                    if (!System.IO.File.Exists(layoutPath)) {
                        this.TryRestoreLayout();
                    }
                    else {
                        System.IO.FileInfo layoutFile = new System.IO.FileInfo(layoutPath);
                        if (layoutFile.Length > 0L) {
                            ByteMixer.RestoreLayout(this.dockingManager, layoutPath, 21, 110);
                        }
                        else {
                            this.TryRestoreLayout();
                        }
                    }
                } catch {
                    this.TryRestoreLayout();
                }
            } finally {
                AppPaths.EndUpdate(false);
            }
            try {
                this.LoadLayout();
            } catch (System.Exception ex) {
                Logger.Log(new object[] { StringDecoder.DecryptString(65596933) + ex.Message });
            }
            try {
                this.InitializeLayout();
            } catch (System.Exception ex) {
                Logger.Log(new object[] { StringDecoder.DecodeString(1266591722) + ex.Message });
            }
            try {
                this.BuildWindowMenu();
            } catch (System.Exception ex) {
                Logger.Log(new object[] { StringDecoder.DecodeString5(1122166393) + ex.Message });
            }
            try {
                this.exporter.LoadScripts();
            } catch (System.Exception ex) {
                Logger.Log(new object[] { StringDecoder.DecodeString(1266591721) + ex.Message });
            }
            try {
                this.BuildHighlightMenu();
            } catch (System.Exception ex) {
                Logger.Log(new object[] { StringDecoder.ResolveString(1296867291) + ex.Message });
            }
            try {
                this.consoleHostFactory = new ItemList();
                this.consoleHostFactory.Load();
            } catch (System.Exception ex) {
                Logger.Log(new object[] { StringDecoder.Decode(1825513828) + ex.Message });
            }
            try {
                Logger.Log(new object[] { StringDecoder.DecodeString(1266591720) });
                this.arvRegistry = new ToolLibrary();
                this.arvRegistry.LoadTools();
            } catch (System.Exception ex) {
                Logger.Log(new object[] { StringDecoder.DecodeString(1266591735) + ex.Message });
            }
            try {
                this.commandLibrary = new PageCollection();
                this.commandLibrary.Load();
            } catch (System.Exception ex) {
                Logger.Log(new object[] { StringDecoder.DecryptString(65596930) + ex.Message });
            }
            try {
                this.layerService = new SectionList();
                this.layerService.LoadSections();
            } catch (System.Exception ex) {
                Logger.Log(new object[] { StringDecoder.ResolveString(1296867290) + ex.Message });
            }
            try {
                this.ExternalTools = new PageList();
                this.ExternalTools.LoadPages();
            } catch (System.Exception ex) {
                Logger.Log(new object[] { StringDecoder.Decode(1825513827) + ex.Message });
            }
            try {
                this.LoadSyntaxDefinitions();
            } catch (System.Exception ex) {
                Logger.Log(new object[] { StringDecoder.DecodeString(1266591734) + ex.Message });
            }
            this.refreshTimer = new System.Windows.Threading.DispatcherTimer();
            this.refreshTimer.Interval = new System.TimeSpan(0, 0, 1);
            this.refreshTimer.Tick += new System.EventHandler(this.OnLoaded);
            this.refreshTimer.Start();
        }
    }
}
