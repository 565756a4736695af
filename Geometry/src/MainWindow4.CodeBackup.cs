/*
 * Handles the main window's actions for backing up, reloading, resetting and exporting the active
 * document's shapes, and keeps the undo and redo controls in step. Code lines from the active
 * document are turned into objects in the shared openItems list. SaveToFile writes that list to a
 * binary file in the work directory: a count, then each shape's kind followed by the shape's own
 * data. LoadFromFile reads the same layout back into new shapes and reports progress while it does
 * so. UpdateTitle begins an undo batch, and the update tick later ends it before the undo and redo
 * controls are enabled from the undo manager.
 */
namespace Geometry {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Media;
    using Forms = System.Windows.Forms;
    
    
    public partial class MainWindow4 : Window {
        
        /// <summary>
        /// Rebuilds openItems from the active document's code lines and writes them to the backup
        /// file, but only when the document pane or the toolbox panel is the active content. With
        /// any other content the method returns right after clearing the list, so nothing is saved
        /// or logged.
        /// </summary>
        private void OnRefreshClick4(object sender, RoutedEventArgs e) {
            this.openItems.Clear();
            if (object.ReferenceEquals(this.dockingManager.ActiveContent, this.documentPane)) {
                this.openItems.AddRange(this.activeDocument.ToObjects(this.activeDocument.GetCodeLines()));
            }
            else {
                if (object.ReferenceEquals(this.dockingManager.ActiveContent, this.toolboxPanel)) {
                    this.openItems.AddRange(this.activeDocument.ToObjects(this.activeDocument.GetCodeLines()));
                }
                else {
                    return;
                }
            }
            // The logged count is read again from the document's code lines, not taken from the
            // size of openItems.
            this.SaveToFile(this.openItems);
            object[] args = new object[] {
                    string.Concat("CODEZEILEN GESPEICHERT:", this.activeDocument.GetCodeLines().Count, " ( ANSICHT NEU ZEICHNEN = STRG + U )")};
            Logger.Write(args);
        }
        
        /// <summary>
        /// Saves only while the document pane is active. Setting the modified flag and redrawing
        /// happen in every case, so the view refreshes even when no file is written.
        /// </summary>
        private void OnReloadClick(object sender, RoutedEventArgs e) {
            this.openItems.Clear();
            if (object.ReferenceEquals(this.dockingManager.ActiveContent, this.documentPane)) {
                this.openItems.AddRange(this.activeDocument.ToObjects(this.activeDocument.GetCodeLines()));
                // The code lines are pushed into the drawing only when the active document is
                // the drawing itself.
                if (object.ReferenceEquals(this.activeDocument, this.drawing)) {
                    this.drawing.LoadLines(this.activeDocument.GetCodeLines());
                }
                this.SaveToFile(this.openItems);
                object[] args = new object[] {
                        string.Concat("DATEI GESPEICHERT: ", this.activeDocument.GetCodeLines().Count, " ( ANSICHT NEU ZEICHNEN = STRG + U ), GELADEN WIRD SIE MIT: PROGRAMM ÖFFNEN=STRG+O")};
                Logger.Write(args);
            }
            this.activeDocument.GetState().SetModified(true);
            this.activeDocument.Redraw();
        }
        
        private void OnApplySelectionClick(object sender, RoutedEventArgs e) {
            // The list keeps only the shapes that are not selected (a selected shape is marked
            // visible). After the selection is cleared, just those shapes are selected.
            List<Shape2> backup = new List<Shape2>();
            foreach (ElementGroup group in this.activeDocument.GetGroups()) {
                foreach (Shape2 shape in group) {
                    if (!shape.IsVisible()) {
                        backup.Add(shape);
                    }
                }
            }
            // The shapes are collected before ClearAll, so the list still holds them when they are
            // added back.
            this.activeDocument.ClearAll();
            this.activeDocument.AddShapes(backup);
        }
        
        /// <summary>
        /// Clearing first makes the restored initial shapes replace the current ones instead of
        /// being added beside them.
        /// </summary>
        private void OnResetClick(object sender, RoutedEventArgs e) {
            this.activeDocument.ClearAll();
            this.activeDocument.RestoreShapes(this.activeDocument.GetInitialShapes());
        }
        
        private void OnStopClick(object sender, RoutedEventArgs e) {
            this.activeDocument.Stop();
        }
        
        /// <summary>
        /// Acts only while the document pane is the active content. The message is logged before
        /// Export runs, so it appears even if the export throws.
        /// </summary>
        private void OnExportClick(object sender, RoutedEventArgs e) {
            if (object.ReferenceEquals(this.dockingManager.ActiveContent, this.documentPane)) {
                object[] args = new object[] {
                        string.Concat("CODEZEILEN GESPEICHERT: ", this.activeDocument.GetCodeLines().Count, " ( ANSICHT NEU ZEICHNEN = STRG + U )")};
                Logger.Write(args);
                this.activeDocument.Export();
            }
        }
        
        private void SaveToFile(List<object> backup) {
            string path;
            FileStream fl;
            BinaryWriter file;
            Shape2 shp;
            try {
                // The file name is appended directly to the work directory string, so that string
                // must already end with a separator for the file to land inside the directory.
                path = string.Concat(AppPaths.GetWorkDir(), "V.Code.Backup.gli");
                if (File.Exists(path)) {
                    File.Delete(path);
                }
                fl = null;
                file = null;
                try {
                    fl = new FileStream(path, FileMode.Create);
                    file = new BinaryWriter(fl);
                    this.activeDocument.BeginUpdate();
                    // The layout is an Int32 count, then for each item an Int32 kind from Layout()
                    // followed by whatever the shape writes. LoadFromFile reads back this same
                    // order, so the two methods must change together.
                    file.Write(backup.Count);
                    foreach (object shp_bak in backup) {
                        // Every entry must be a Shape2. Any other object throws
                        // InvalidCastException here, and the outer catch logs it.
                        shp = ((Shape2)(shp_bak));
                        file.Write(((int)(shp.Layout())));
                        shp.Write(file);
                    }
                }
                finally {
                    if ((file != null)) {
                        file.Close();
                    }
                    if ((fl != null)) {
                        fl.Close();
                    }
                    this.activeDocument.EndUpdate();
                }
            }
            catch (Exception ex) {
                // Failures are only logged by their message. Callers see no exception and carry
                // on, for example by logging the saved count.
                object[] args = new object[] {
                        ex.Message};
                Logger.Write(args);
            }
        }
        
        /// <summary>
        /// Returns an empty list when the backup file does not exist. Read errors are not caught
        /// here, so they propagate after the finally block has closed the reader and stream and
        /// ended the document update.
        /// </summary>
        private List<Shape2> LoadFromFile() {
            int i;
            int out_num;
            Shape2 shp;
            List<Shape2> backup = new List<Shape2>();
            string path = string.Concat(AppPaths.GetWorkDir(), "V.Code.Backup.gli");
            if (File.Exists(path)) {
                FileStream fl = null;
                BinaryReader file = null;
                try {
                    fl = new FileStream(path, FileMode.Open);
                    file = new BinaryReader(fl);
                    i = file.ReadInt32();
                    this.activeDocument.BeginUpdate();
                    for (out_num = 0; (out_num < i); out_num = (out_num + 1)) {
                        // The kind read first decides which concrete shape the factory builds with
                        // the document's settings and buffer pool. A null result adds nothing for
                        // that entry and skips the status update.
                        shp = ElementGroup.CreateFromType(((ShapeKind)(file.ReadInt32())), this.activeDocument.GetSettings(), this.activeDocument.GetBufferPool());
                        if ((shp == null)) {
                            continue;
                        }
                        shp.ReadFrom(file, this.changeTracker);
                        backup.Add(shp);
                        // The value is computed in double, so out_num * 100 cannot overflow. With
                        // 4 shapes the status shows 0%, 25%, 50% and 75%, because it is taken
                        // before out_num advances. A zero count never enters the loop, so the
                        // division never sees zero.
                        int percent = ((int)((out_num * 100d) / i));
                        this.activeDocument.SetStatus(string.Concat(percent.ToString(), "%"));
                        // DoEvents lets the window process pending messages, so the status text
                        // can repaint during a long load.
                        Forms.Application.DoEvents();
                    }
                }
                finally {
                    if ((file != null)) {
                        file.Close();
                    }
                    if ((fl != null)) {
                        fl.Close();
                    }
                    this.activeDocument.EndUpdate();
                }
            }
            return backup;
        }
        
        /// <summary>
        /// Replaces the shapes a composite or dimension holds with the renderer's elements whose
        /// ids match their ZIndex() values. The kind checks are separate ifs, so each one is tested
        /// against Layout() in turn.
        /// </summary>
        private void ExpandNode(Shape2 shp) {
            if ((shp.Layout() == ShapeKind.SheetPart)) {
                List<Shape2> lstG = new List<Shape2>();
                // The replacements go into a separate list first, because the children are read
                // from the same collection that is cleared in the next step.
                foreach (Shape2 part in ((SheetPart)(shp)).Name()) {
                    lstG.Add(shp.Renderer().FindElementById(part.ZIndex(), true));
                }
                ((SheetPart)(shp)).Name().Clear();
                ((SheetPart)(shp)).AddChildren(lstG);
                // Container kinds are committed and then invalidated after the swap. The
                // reference-holding kinds below are only committed.
                shp.Commit();
                shp.Invalidate();
            }
            if ((shp.Layout() == ShapeKind.Group)) {
                List<Shape2> lstS = new List<Shape2>();
                foreach (Shape2 part in ((ShapeGroup)(shp)).Name()) {
                    lstS.Add(shp.Renderer().FindElementById(part.ZIndex(), true));
                }
                ((ShapeGroup)(shp)).Name().Clear();
                ((ShapeGroup)(shp)).AddChildren(lstS);
                shp.Commit();
                shp.Invalidate();
            }
            if ((shp.Layout() == ShapeKind.ShapeGroup2)) {
                List<Shape2> lstT = new List<Shape2>();
                foreach (Shape2 part in ((ShapeGroup2)(shp)).Name()) {
                    lstT.Add(shp.Renderer().FindElementById(part.ZIndex(), true));
                }
                ((ShapeGroup2)(shp)).Name().Clear();
                ((ShapeGroup2)(shp)).AddShapes(lstT);
                shp.Commit();
                shp.Invalidate();
            }
            // Both referenced shapes, the one from NeedsRedraw() and the one from Name(), are
            // replaced by the renderer's element with the same ZIndex() value.
            if ((shp.Layout() == ShapeKind.Dimension)) {
                ((AngleDimension)(shp)).FirstShape(shp.Renderer().FindElementById(((AngleDimension)(shp)).NeedsRedraw().ZIndex(), true));
                ((AngleDimension)(shp)).SecondShape(shp.Renderer().FindElementById(((AngleDimension)(shp)).Name().ZIndex(), true));
                shp.Commit();
            }
            if ((shp.Layout() == ShapeKind.TextLabel)) {
                ((TextLabel)(shp)).Source2(shp.Renderer().FindElementById(((TextLabel)(shp)).NeedsRedraw().ZIndex(), true));
                shp.Commit();
            }
            // Here the start segment is looked up from DefaultDepth() and the end segment from
            // Color().
            if ((shp.Layout() == ShapeKind.AngularDimension)) {
                ((AngularDimension)(shp)).SetStartSegment(shp.Renderer().FindElementById(((AngularDimension)(shp)).DefaultDepth().ZIndex(), true));
                ((AngularDimension)(shp)).SetEndSegment(shp.Renderer().FindElementById(((AngularDimension)(shp)).Color().ZIndex(), true));
                shp.Commit();
            }
        }
        
        /// <summary>
        /// Ends the batch that UpdateTitle began, then enables ElementLookup from CanUndo and
        /// snapMenuItem from CanRedo.
        /// </summary>
        private void OnUpdateTick(object sender, EventArgs e) {
            this.undoManager.EndBatch();
            this.ElementLookup.IsEnabled = this.undoManager.CanUndo();
            this.snapMenuItem.IsEnabled = this.undoManager.CanRedo();
        }
        
        /// <summary>
        /// The asterisk is appended only once, however many changes arrive. Each call also begins
        /// an undo batch that OnUpdateTick later ends.
        /// </summary>
        private void UpdateTitle(object sender, EventArgs e) {
            if (!this.Title.EndsWith("*")) {
                this.Title = string.Concat(this.Title, "*");
            }
            this.undoManager.BeginBatch();
        }
        
        private void OnSaveClick2(object sender, RoutedEventArgs e) {
            this.RebuildScene();
        }
        
        private void OnUndoClick(object sender, RoutedEventArgs e) {
            this.ReloadScene();
        }
        
        /// <summary>
        /// Runs the same undo and redo checks as OnUpdateTick and also applies them to the camera
        /// service's buttons, but it ends no batch.
        /// </summary>
        private void UpdateButtonStates() {
            this.ElementLookup.IsEnabled = this.undoManager.CanUndo();
            this.snapMenuItem.IsEnabled = this.undoManager.CanRedo();
            this.cameraService.UndoButton.IsEnabled = this.undoManager.CanUndo();
            this.cameraService.RedoButton.IsEnabled = this.undoManager.CanRedo();
        }
        
        /// <summary>
        /// Begins a batch on every node of the drawing and on every item of each page. Each node is
        /// cast to ContainerNode through object, so a node of any other type throws
        /// InvalidCastException.
        /// </summary>
        private void ResetItems(object sender, EventArgs e) {
            foreach (Shape2 shape in this.drawing.GetNodes()) {
                ((ContainerNode)(object)(shape)).BeginBatch();
            }
            foreach (DrillOperationList items in ((PageManager)(this.drawingPages)).GetPages()) {
                foreach (SketchElement item in items) {
                    item.BeginBatch();
                }
            }
        }
    }
}
