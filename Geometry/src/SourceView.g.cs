#pragma warning disable 1591

namespace Geometry {
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using System.Windows.Media.Media3D;
    using System.Windows.Media.TextFormatting;
    using System.Windows.Threading;
    using AvalonDock;
    using Microsoft.Win32;
    using ICSharpCode.AvalonEdit;
    using ICSharpCode.AvalonEdit.Highlighting;
    
    
    public partial class MainWindow2 : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        
        private ScriptHost GetActiveDocument() {
            return global::Geometry.ItemEventArgs.GetTag(this.closeDocumentMenuItem, 539, 583) as ScriptHost;
        }
        
        private void HandleLoaded(object sender, System.Windows.RoutedEventArgs e) {
  
             this.isReadOnly = true;
  
            InitializeDocument();
  
             global::Geometry.PointXComparer.ShowInManager( this.documentPane, this.dockingManager, 241, 247 );
  
            global::Geometry.NumericComparer.ActivateContent( this.documentPane, 94, 97 );
  
             this.isReadOnly = false;
  
            return;
        }
        
        private void InitializeDocument() {
  
             ScriptHost document = GetActiveDocument();

            if (document == null) {
                return;
            }

             this.navigationPane.SetFilePath( document.ScriptPath() );
  
             global::Geometry.PathLayer.UnsubscribeTextChanged( this.codeEditor, new System.EventHandler( this.OnDocumentChanged ), 827, 777 );
  
            global::Geometry.ImageHelper.SetText( this.codeEditor, document.ScriptSource(), 736, 734 );
  
            global::Geometry.ElementBuilder.AttachTextChanged( this.codeEditor, new System.EventHandler( this.OnDocumentChanged ), 510, 390 );
  
            global::Geometry.TimelineView.SetElementTag( this.codeEditor, document, 733, 764 );
  
            global::Geometry.TextValueEditor.SetSyntaxHighlighting( this.codeEditor, global::Geometry.ShapeBuilder.LoadHighlighting( global::Geometry.ItemCollection2.GetHighlightingManager( 635, 623 ), global::Geometry.StringDecoder.DecodeText( 1401822992 ), 771, 878 ), 15, 125 );
  
             this.codeEditor.ShowLineNumbers = true;
  
             ((AvalonDock.ManagedContent)(this.documentPane)).Title = this.localizer.Translate( ((object)(global::Geometry.StringDecoder.DecryptString4( 1188681312 ))) ) + global::Geometry.StringDecoder.DecryptString4( 1188681632 ) + document.GetDescription();
  
            return;
        }
        
        private void OnDocumentChanged(object sender, System.EventArgs e) {
  
             this.isBusy = true;
  
            if (!global::Geometry.ShapeFileImporter.MatchesAffix( PririTra.Script.Text.GetTitle( this.documentPane, 550, 625 ), global::Geometry.StringDecoder.DecodeString4( 978986750 ), 30, 37 )) {
  
                 ((AvalonDock.ManagedContent)(this.documentPane)).Title = ((AvalonDock.ManagedContent)(this.documentPane)).Title + global::Geometry.StringDecoder.DecodeString3( 1596659524 );
            }
  
            return;
        }
        
        private void OnDocumentActivated(object sender, System.Windows.DependencyPropertyChangedEventArgs e) {
  
             global::System.Windows.Threading.DispatcherTimer timer;
  
            if (this.isReadOnly) {
                return;
            }

             this.UpdateMenuChecks( sender, null );
  
             timer = new System.Windows.Threading.DispatcherTimer();
  
            global::Geometry.PathRendererBase.AttachTick( timer, new System.EventHandler( this.OnAutoSaveTick ), 423, 386 );
  
             timer.Interval = global::Geometry.SecondaryKeyTables.ToTimeSpan( 100d, 472, 458 );
  
             timer.Start();
  
            return;
        }
        
        private void OnAutoSaveTick(object sender, System.EventArgs e) {
  
             ScriptHost sheet;
             ScriptHost2 script;
             IScriptEvents events;

             ((System.Windows.Threading.DispatcherTimer)(sender)).Stop();

            if (this.isBusy) {

                if (global::Geometry.ItemEventArgs.GetTag( this.codeEditor, 586, 534 ) is ScriptHost) {

                     sheet = (ScriptHost)(global::Geometry.ItemEventArgs.GetTag( this.codeEditor, 483, 447 ));

                    if (global::Geometry.PathBuilder4.ShowMessage( this, global::Geometry.TextRendererBase.ReplaceText( this.localizer.Translate( ((object)(global::Geometry.StringDecoder.DecryptString3( 871139853 ))) ), global::Geometry.StringDecoder.DecryptString3( 871140200 ), sheet.GetDescription(), 449, 434 ), this.Title, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, 191, 145 ) == System.Windows.MessageBoxResult.Yes
                        && global::Geometry.ItemEventArgs.GetTag( this.codeEditor, 296, 372 ) is IScriptEvents) {

                         events = (IScriptEvents)(global::Geometry.ItemEventArgs.GetTag( this.codeEditor, 474, 390 ));

                         global::Geometry.CoolingProfile.SaveText( events.ScriptPath(), global::Geometry.FontPopup.GetEditorText( this.codeEditor, 724, 716 ), 418, 494 );
  
                         this.editorHost.Refresh();
  
                         this.BuildMenus();
                    }
                }

                if (global::Geometry.ItemEventArgs.GetTag( this.codeEditor, 524, 592 ) is ScriptHost2) {

                    script = (ScriptHost2)(global::Geometry.ItemEventArgs.GetTag( this.codeEditor, 421, 505 ));

                    if (global::Geometry.CrossShape.IsDifferent( script.SourceCode(), global::Geometry.FontPopup.GetEditorText( this.codeEditor, 897, 921 ), 132, 226 )) {

                         string message = this.localizer.Translate( ((object)(global::Geometry.StringDecoder.ResolveCachedString( 1265196740 ))) ).Replace(global::Geometry.StringDecoder.ResolveCachedString( 1265196864 ), script.ModuleName());

                        if (global::System.Windows.MessageBox.Show( this, message, script.ModuleName(), System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question ) == System.Windows.MessageBoxResult.Yes
                            && ((System.Windows.FrameworkElement)(this.codeEditor)).Tag is IScriptEvents) {

                             IScriptEvents owner = (IScriptEvents)(((System.Windows.FrameworkElement)(this.codeEditor)).Tag);

                             global::System.IO.File.WriteAllText( owner.ScriptPath(), this.codeEditor.Text );
                        }
                    }
                }

                 this.isBusy = false;
            }
  
             ((AvalonDock.ManagedContent)(this.documentPanel)).Activate();
  
             ((System.Windows.Threading.DispatcherTimer)(sender)).Stop();
  
            return;
        }
        
        private void OnOpenFile(object sender, System.Windows.RoutedEventArgs e) {
  
             string source_name;

            if ((this.toolbarHost == null || !this.toolbarHost.IsBusy) && this.activeTask != null) {

                 ScriptHost document = this.GetActiveDocument();

                if (document == null) {
                    return;
                }

                if (this.isBusy) {
                     this.OnDocumentClosing( null, System.EventArgs.Empty );
                }

                 this.activeTask.SetStatus( document.GetDescription() );
  
                 global::Geometry.ViewportBase.SetEnabled( this.dockedPanel, false, 16, 12 );
  
                 global::Geometry.DispatcherPump.SleepFor( 1000 );

                try  {
                     this.toolbarHost = new GCodeWriter( this.dockHost, document, this.activeTab );
  
                     this.toolbarHost.SetControl( this.history );
  
                     this.toolbarHost.SkipFlag = global::Geometry.PolylineVisual3D.StringEquals( document.Title(), global::Geometry.StringDecoder.DecodeString3( 1596659525 ), 647, 749 );
  
                     this.toolbarHost.StartWorker();
  
                     source_name = this.toolbarHost.CurrentFile;
  
                     this.activeTask.SetStatus( source_name );
  
                    while (this.toolbarHost.IsBusy) {
                         global::Geometry.DispatcherPump.DoEvents();

                        if (global::Geometry.CrossShape.IsDifferent( this.toolbarHost.CurrentFile, source_name, 976, 950 )) {
                             source_name = this.toolbarHost.CurrentFile;
  
                             this.activeTask.SetStatus( source_name );
                        }
                    }

                     this.activeTask.Advance();
  
                    if (global::Geometry.BranchGenerator.GetVisibility( this.dockedPanel, 565, 571 ) == System.Windows.Visibility.Visible
                        && global::Geometry.ViewportController.FileExists( this.dockHost.GetOutputPath(), 483, 433 )) {
  
                         this.diagnosticsPane.SetFilePath( this.dockHost.GetOutputPath() );
  
                         global::Geometry.ImageHelper.SetText( this.editor, global::Geometry.CameraController.ReadTextFile( this.dockHost.GetOutputPath(), global::Geometry.AppPaths.DefaultEncoding(), 747, 734 ), 448, 510 );
  
                         this.isDirty4 = false;

                         global::Geometry.ItemEditorWindow.SetContentTitle( this.dockedPanel, global::Geometry.StringExtensions2.SkipLeadingPart( this.dockHost.GetOutputPath() ), 925, 924 );
  
                         global::Geometry.PaperFrame.SetLineNumbers( this.editor, true, 316, 330 );
                    }
                }
                finally {
                     global::Geometry.ViewportBase.SetEnabled( this.dockedPanel, true, 504, 484 );
  
                    if (System.IO.File.Exists( this.dockHost.GetOutputPath() )) {
                         this.outputPanel2.ShowText( System.IO.File.ReadAllText( this.dockHost.GetOutputPath(), global::Geometry.AppPaths.DefaultEncoding() ) );
                    }
                    
                     this.activeTask.Advance();
                }
            }
            else {
                 global::Geometry.FileLogger.Write( new object[] {
                            this.localizer.Translate( ((object)(global::Geometry.StringDecoder.DecodeString4( 978986749 ))) )} );
            }
            
            return;
        }
        
        private void OnExitClicked(object sender, System.Windows.RoutedEventArgs e) {
  
             this.GenerateToolpath();
  
            return;
        }
        
        private void OnHelpClicked(object sender, System.Windows.RoutedEventArgs e) {

            if ((global::Geometry.ScriptCollection.DirectoryExists( this.dockHost.GetOutputFolder(), 648, 758 ))) {
                 global::Geometry.SpiralPlotter.StartProcess( this.dockHost.GetOutputFolder(), 92, 65 );
  
                return;
            }
            else {
                 global::System.Diagnostics.Process.Start( this.settingsStore.GetValue( global::Geometry.StringDecoder.DecodeString( 1390533415 ), (object)(global::Geometry.AppPaths.BaseDirectory() + global::Geometry.StringDecoder.DecodeString( 1390533414 )) ) );
  
                return;
            }
            
        }
        
        private void OnFileOpened(object sender, System.Windows.RoutedEventArgs e) {
  
             string source_name;

            if (this.dockHost == null) {
                return;
            }

             source_name = this.dockHost.GetOutputPath();
  
             this.isLocalized = true;

            if (global::Geometry.ViewportController.FileExists( source_name, 81, 3 )) {
  
                 this.diagnosticsPane.SetFilePath( source_name );
  
                 global::Geometry.PathLayer.UnsubscribeTextChanged( this.editor, new System.EventHandler( this.OnContentClosed ), 339, 353 );
  
                global::Geometry.ImageHelper.SetText( this.editor, global::Geometry.CameraController.ReadTextFile( source_name, global::Geometry.AppPaths.DefaultEncoding(), 278, 291 ), 148, 170 );
  
                 global::Geometry.ElementBuilder.AttachTextChanged( this.editor, new System.EventHandler( this.OnContentClosed ), 116, 12 );
  
                 global::Geometry.TimelineView.SetElementTag( this.editor, source_name, 793, 824 );
  
                 this.editor.ShowLineNumbers = true;
  
                 ((AvalonDock.ManagedContent)(this.dockedPanel)).Show( this.dockingManager );
  
                 ((AvalonDock.ManagedContent)(this.dockedPanel)).Title = global::Geometry.StringExtensions2.SkipLeadingPart( source_name );
  
                 ((AvalonDock.ManagedContent)(this.dockedPanel)).Activate();
            }
  
             this.isLocalized = false;
  
            return;
        }
        
        private void OnContentClosed(object sender, System.EventArgs e) {
  
            if (!global::Geometry.ShapeFileImporter.MatchesAffix( PririTra.Script.Text.GetTitle( this.dockedPanel, 531, 580 ), global::Geometry.StringDecoder.DecodeString4( 978986750 ), 1013, 974 )) {

                 ((AvalonDock.ManagedContent)(this.dockedPanel)).Title = PririTra.Script.Text.GetTitle( this.dockedPanel, 989, 906 ) + global::Geometry.StringDecoder.DecodeString3( 1596659524 );
            }
            
             this.isDirty4 = true;
  
            return;
        }
        
        private void OnDirtyTimerStart(object sender, System.Windows.RoutedEventArgs e) {
  
             global::System.Windows.Threading.DispatcherTimer timer;

            if (this.isLocalized) {
                return;
            }

             this.UpdateMenuChecks( sender, null );
  
             timer = new System.Windows.Threading.DispatcherTimer();
  
            global::Geometry.PathRendererBase.AttachTick( timer, new System.EventHandler( this.OnSaveTimerTick ), 982, 1011 );
  
             timer.Interval = global::Geometry.SecondaryKeyTables.ToTimeSpan( 100d, 670, 652 );
  
             timer.Start();
  
            return;
        }
        
        private void OnSaveTimerTick(object sender, System.EventArgs e) {
  
             string file_name;

             ((System.Windows.Threading.DispatcherTimer)(sender)).Stop();

            if (this.isDirty4) {

                 file_name = ((string)(global::Geometry.ItemEventArgs.GetTag( this.editor, 184, 228 )));

                if (global::Geometry.UiHelpers.ShowMessage( global::Geometry.TextRendererBase.ReplaceText( this.localizer.Translate( ((object)(global::Geometry.StringDecoder.DecodeString2( 417595890 ))) ), global::Geometry.StringDecoder.DecodeString2( 417595463 ), file_name, 134, 245 ), this.Title, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, 542, 584 ) == System.Windows.MessageBoxResult.Yes) {

                     global::System.IO.File.WriteAllText( file_name, global::Geometry.FontPopup.GetEditorText( this.editor, 338, 330 ) );
                }
            
                 this.isDirty4 = false;
            }
  
             ((AvalonDock.ManagedContent)(this.documentPanel)).Activate();
  
             ((System.Windows.Threading.DispatcherTimer)(sender)).Stop();
  
            return;
        }
        
        private void OnTitleUpdate(object sender, System.EventArgs e) {
  
            if (global::Geometry.ShapeFileImporter.MatchesAffix( PririTra.Script.Text.GetTitle( this.dockedPanel, 273, 326 ), global::Geometry.StringDecoder.DecryptString3( 871139852 ), 820, 783 )) {

                 ((AvalonDock.ManagedContent)(this.dockedPanel)).Title = PririTra.Script.Text.GetTitle( this.dockedPanel, 453, 402 ).Substring( 0, ((PririTra.Script.Text.GetTitle( this.dockedPanel, 247, 160 )).Length - 1) );
            }
            
             this.isDirty4 = false;
  
            return;
        }
        
        private void OnDocumentClosing(object sender, System.EventArgs e) {
  
             ScriptHost document;
             IScriptEvents events;

            if (this.isBusy) {

                 document = (ScriptHost)(global::Geometry.ItemEventArgs.GetTag( this.codeEditor, 772, 856 ));

                if (global::Geometry.ItemEventArgs.GetTag( this.codeEditor, 979, 911 ) is IScriptEvents) {

                    events = (IScriptEvents)(global::Geometry.ItemEventArgs.GetTag( this.codeEditor, 782, 850 ));

                     global::Geometry.CoolingProfile.SaveText( events.ScriptPath(), global::Geometry.FontPopup.GetEditorText( this.codeEditor, 1022, 998 ), 927, 979 );
  
                     document.LoadScript();
  
                     this.BuildMenus();
                }
            }
  
            if (global::Geometry.ShapeFileImporter.MatchesAffix( PririTra.Script.Text.GetTitle( this.documentPane, 78, 25 ), global::Geometry.StringDecoder.DecodeString( 1390533418 ), 881, 842 )) {

                 ((AvalonDock.ManagedContent)(this.documentPane)).Title = ((AvalonDock.ManagedContent)(this.documentPane)).Title.Substring( 0, (((AvalonDock.ManagedContent)(this.documentPane)).Title.Length - 1) );
            }

             this.isBusy = false;
  
            return;
        }
        
        private void OnDocumentClosed2(object sender, System.EventArgs e) {
  
             ScriptHost document;
             IScriptEvents events;

            if (this.isBusy) {

                 document = (ScriptHost)(global::Geometry.ItemEventArgs.GetTag( this.codeEditor, 1013, 937 ));

                if (global::Geometry.ItemEventArgs.GetTag( this.codeEditor, 863, 771 ) is IScriptEvents) {

                    events = (IScriptEvents)(global::Geometry.ItemEventArgs.GetTag( this.codeEditor, 35, 127 ));

                     global::Geometry.CoolingProfile.SaveText( events.ScriptPath(), global::Geometry.FontPopup.GetEditorText( this.codeEditor, 497, 489 ), 132, 200 );
  
                     document.LoadScript();
  
                     this.BuildMenus();
                }
            }
  
            if (this.isDirty4) {
                 global::System.IO.File.WriteAllText( ((string)(global::Geometry.ItemEventArgs.GetTag( this.editor, 184, 228 ))), global::Geometry.FontPopup.GetEditorText( this.editor, 338, 330 ) );
            }
  
            if (global::Geometry.ShapeFileImporter.MatchesAffix( PririTra.Script.Text.GetTitle( this.dockedPanel, 676, 755 ), global::Geometry.StringDecoder.DecodeString4( 978986750 ), 928, 923 )) {

                 ((AvalonDock.ManagedContent)(this.dockedPanel)).Title = ((AvalonDock.ManagedContent)(this.dockedPanel)).Title.Substring( 0, (((AvalonDock.ManagedContent)(this.dockedPanel)).Title.Length - 1) );
            }

             this.isDirty4 = false;
  
            return;
        }
    }
}
