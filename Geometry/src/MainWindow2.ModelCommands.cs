/*
 * Event handlers for the main window that route menu and toolbar clicks to the view object held in
 * breakpointList, to the document tree and to modal dialogs. Handlers that open a dialog act only
 * when ShowDialog returns true, so cancel and close leave the state unchanged. Three file-loading
 * handlers share one pattern: any exception is logged with its message and activeTask is
 * invalidated, and documentTree is re-enabled in a finally block on every path.
 * OnToggleRotationClick reads and flips isLoadingLayout, so successive clicks alternate between
 * two ways of building the applied matrix.
 */
namespace Geometry {
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Ink;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using System.Windows.Media.Media3D;
    using System.Windows.Media.TextFormatting;
    using System.Windows.Shapes;
    
    
    public partial class MainWindow2 : System.Windows.Window {
        
        /// <summary>
        /// Uses the current selection of activeTask, or every node of every layer in
        /// activeTask.Parts when nothing is selected, to seed the measurement dialog's bounds, then
        /// passes the dialog's five values to BuildModel.
        /// </summary>
        private void OnBuildModelClick(object sender, System.Windows.RoutedEventArgs e) {
            // The selection is copied into a new list so that the fallback AddRange below adds to
            // this list rather than to Selected.
            System.Collections.Generic.List<PathNode> nodes = new System.Collections.Generic.List<PathNode>(this.activeTask.Selected);
            if (nodes.Count == 0) {
                foreach (Layer3 layer in this.activeTask.Parts) {
                    nodes.AddRange(layer.ToList());
                }
            }
            // With no selection and no layer nodes, no dialog appears and nothing is built.
            if (nodes.Count > 0) {
                System.Windows.Media.Media3D.Rect3D bounds = this.breakpointList.GetSelectionBounds(nodes);
                MeasureInputWindow dialog = new MeasureInputWindow(bounds);
                dialog.Title = this.AppState.Header.ToString();
                System.Nullable<bool> result = dialog.ShowDialog();
                // ShowDialog returns a nullable bool, so only an explicit true goes on; false and
                // null both skip the build.
                if (result.HasValue&&(result.Value == true)) {
                    this.breakpointList.BuildModel(dialog.ComputedValue(), dialog.CountInput(), dialog.HeightInput(), dialog.WidthInput(), dialog.DepthInput());
                }
            }
        }
        
        /// <summary>
        /// This handler and the ones after it, up to OnFlipNormalsClick, forward the click directly
        /// to the matching breakpointList method without checking anything first.
        /// </summary>
        private void OnResetViewClick(object sender, System.Windows.RoutedEventArgs e) {
            this.breakpointList.ResetView();
        }
        
        private void OnClearSelectionClick(object sender, System.Windows.RoutedEventArgs e) {
            this.breakpointList.DeselectAll();
        }
        
        private void OnFitViewClick(object sender, System.Windows.RoutedEventArgs e) {
            this.breakpointList.FitView();
        }
        
        private void OnUndoClick(object sender, System.Windows.RoutedEventArgs e) {
            this.breakpointList.Undo();
        }
        
        /// <summary>
        /// Collects the polygons of every selected contour node, turns each polygon into a new
        /// polyline shape on the active child canvas, and then starts a background load of the
        /// document tree.
        /// </summary>
        private void OnExportMeshClick(object sender, System.Windows.RoutedEventArgs e) {
            System.Collections.Generic.List<Polygon2> polygons = new System.Collections.Generic.List<Polygon2>();
            foreach (PathNode node in this.breakpointList.Selected) {
                // The cast to ContourSet is reached only for nodes whose anchor kind is Contour,
                // so other node kinds are skipped rather than cast.
                if ((node.GetAnchor()==ElementKind.Contour)) {
                    polygons.AddRange(((ContourSet)(node)).GetViewBounds());
                }
            }
            if (polygons.Count>0) {
                foreach (Polygon2 polygon in polygons) {
                    polygon.TransformSegments(0);
                }
            }
            // The settings dialog is shown even when no polygons were collected; its second
            // argument is the negation of the validation result.
            this.ShowSettingsDialog(false, !CodeChecker.Instance.ValidateRuleNineteen());
            bool hasShape = false;
            // The first polygon goes into the current tree item; from the second onward, a new
            // item is created and activated before the shape is attached, because hasShape only
            // becomes true after the first pass.
            foreach (Polygon2 source in polygons) {
                PathShape shape = new PathShape("Polyline", this.activeTask.Style, false);
                shape.GetPointSet().AddRange(source.ToPoints());
                if (hasShape) {
                    this.documentTree.ActivateItem(this.documentTree.CreateItem("Ⴠ"));
                }
                shape.SetFillColor(this.activeTask.ActiveChild.FillColor);
                shape.ApplyHostCanvas(this.activeTask.ActiveChild);
                shape.Finish();
                hasShape = true;
            }
            // Runs whether or not any shape was created.
            this.documentTree.StartBackgroundLoad();
        }
        
        /// <summary>
        /// Loads a model file into a new Document2 and converts every node of every layer into a
        /// filled contour on the active child of breakpointList.
        /// </summary>
        private void OnOpenModelClick(object sender, System.Windows.RoutedEventArgs e) {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Filter = "Material3D files (.mtd)|*.mtd";
            if ((dialog.ShowDialog()==true)) {
                Document2 document = new Document2(this.instanceCount);
                document.SetModel(new CurvePathBuilder());
                document.GetModel().Style = this.breakpointList.Style;
                document.SetToolpathGenerator(new ToolpathGenerator(document.GetModel()));
                document.LoadFile(dialog.FileName, this.instanceCount);
                foreach (Layer3 layer in document.GetModel().Parts) {
                    foreach (PathNode node in layer) {
                        System.Collections.Generic.List<Polyline3D> outlines = node.GetSegments();
                        ContourSet contour = new ContourSet("Polygon", this.breakpointList.Style, true);
                        foreach (Polyline3D outline in outlines) {
                            Polygon2 polygon = new Polygon2();
                            int index;
                            // A polyline of n points gives n-1 segments joining consecutive
                            // points; for example, 4 points give segments 0-1, 1-2 and 2-3. With
                            // fewer than two points the loop does not run and the polygon stays
                            // empty.
                            for (index=0; (index<(outline.Count - 1)); index = (index + 1)) {
                                polygon.Add(new ArcSegment(outline[index], outline[(index + 1)], null));
                            }
                            contour.GetViewBounds().Add(polygon);
                        }
                        contour.SetFillColor(this.breakpointList.ActiveChild.FillColor);
                        contour.Finish();
                        contour.SetLoaded(true);
                        contour.ApplyHostCanvas(this.breakpointList.ActiveChild);
                    }
                }
            }
            // Called after both an accepted and a cancelled dialog, but skipped if loading throws.
            this.dockHost.SetBusy(false);
        }
        
        /// <summary>
        /// Builds a rotation of 45 degrees about the axis (0, 0.5, 1) followed by a translation of
        /// 20 on every axis, and applies it to the view.
        /// </summary>
        private void OnToggleRotationClick(object sender, System.Windows.RoutedEventArgs e) {
            System.Windows.Media.Media3D.Matrix3D matrix = new System.Windows.Media.Media3D.Matrix3D();
            matrix.Rotate(new System.Windows.Media.Media3D.Quaternion(new System.Windows.Media.Media3D.Vector3D(0, 0.5, 1), 45));
            matrix.Translate(new System.Windows.Media.Media3D.Vector3D(20.0, 20.0, 20.0));
            // When the flag is true, the matrix is passed by reference through
            // LockHelper.InvertMatrix before it is applied.
            if ((this.isLoadingLayout==true)) {
                LockHelper.InvertMatrix(ref matrix, 755, 766);
            }
            this.breakpointList.ApplyViewTransform(matrix);
            // Toggling after applying means the next click takes the other branch.
            this.isLoadingLayout = (this.isLoadingLayout==false);
        }
        
        private void OnZoomInClick(object sender, System.Windows.RoutedEventArgs e) {
            this.breakpointList.ZoomIn();
        }
        
        private void OnZoomOutClick(object sender, System.Windows.RoutedEventArgs e) {
            this.breakpointList.ZoomOut();
        }
        
        private void OnPanLeftClick(object sender, System.Windows.RoutedEventArgs e) {
            this.breakpointList.PanLeft();
        }
        
        private void OnPanRightClick(object sender, System.Windows.RoutedEventArgs e) {
            this.breakpointList.PanRight();
        }
        
        private void OnMoveUpClick(object sender, System.Windows.RoutedEventArgs e) {
            this.breakpointList.MoveUp();
        }
        
        private void OnMoveDownClick(object sender, System.Windows.RoutedEventArgs e) {
            this.breakpointList.MoveDown();
        }
        
        private void OnRotateLeftClick(object sender, System.Windows.RoutedEventArgs e) {
            this.breakpointList.RotateLeft();
        }
        
        private void OnRotateRightClick(object sender, System.Windows.RoutedEventArgs e) {
            this.breakpointList.RotateRight();
        }
        
        private void OnSubdivideClick(object sender, System.Windows.RoutedEventArgs e) {
            this.breakpointList.Subdivide();
        }
        
        private void OnSmoothClick(object sender, System.Windows.RoutedEventArgs e) {
            this.breakpointList.Smooth();
        }
        
        private void OnFlipNormalsClick(object sender, System.Windows.RoutedEventArgs e) {
            this.breakpointList.FlipNormals();
        }
        
        /// <summary>
        /// Prompts for a scale prefilled with the stored value, stores the entered value, and
        /// applies it when it is non-zero.
        /// </summary>
        private void OnSetScaleClick(object sender, System.Windows.RoutedEventArgs e) {
            InputDialog2 dialog = new InputDialog2();
            double scale = this.settingsStore.GetDouble("Ⴀ");
            AppPaths.BeginBatch(false);
            dialog.SetPromptText(this.localizer.GetText("Ⴏ"));
            dialog.SetInputText(scale.ToString());
            System.Nullable<bool> result = dialog.ShowDialog();
            if (result.HasValue&&(result.Value == true)) {
                // The finally block stores the scale and ends the batch even when conversion
                // throws; in that case the previously read value is stored again and the exception
                // propagates. Each path through the method calls EndBatch exactly once.
                try {
                    scale = ValueConverter.ToDouble(dialog.GetInputText(), 0);
                } finally {
                    this.settingsStore.SetValue("Ⴀ", scale);
                    AppPaths.EndBatch(false);
                }
                // A result of 0 is saved to the settings but is not applied.
                if ((scale!=0)) {
                    this.breakpointList.ApplyScale(scale);
                }
            } else {
                AppPaths.EndBatch(false);
            }
        }
        
        /// <summary>
        /// Copies the bounds of the breakpointList selection into the toolPanel's current cell, and
        /// does nothing when there is no selection or no current cell.
        /// </summary>
        private void OnSyncSelectionClick(object sender, System.Windows.RoutedEventArgs e) {
            if ((this.breakpointList.Selected.Count>0)) {
                if ((this.toolPanel.CurrentCell()!=null)) {
                    ShapeElement element = this.toolPanel.CurrentCell();
                    System.Windows.Media.Media3D.Rect3D bounds = this.breakpointList.GetSelectionBounds(this.breakpointList.Selected);
                    element.SetBounds(bounds);
                }
            }
        }
        
        /// <summary>
        /// Refreshes the view, opens the chosen file in documentTree, and then refreshes the
        /// document state, in that order.
        /// </summary>
        private void OnLoadModelFileClick(object sender, System.Windows.RoutedEventArgs e) {
            try {
                Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
                dialog.Filter = "NCU files (.plt, .doc, .nc, .tap, .stf, .ncu, .ncd)|*.nc;*.tap;*.stf;*.cnc*;*.ncu;*.ncd";
                if ((dialog.ShowDialog()==true)) {
                    this.RefreshDocumentView();
                    this.documentTree.OpenFile(dialog.FileName);
                    this.RefreshDocumentState();
                }
            } catch (System.Exception ex) {
                FileLogger.Write(new object[] {
                            "Ⴌ" + ex.Message});
                this.activeTask.Invalidate();
            } finally {
                // Runs on success, cancel and failure alike.
                this.documentTree.IsEnabled = true;
            }
        }
        
        /// <summary>
        /// Follows the same pattern as the handler above, but loads the file through LoadDocument
        /// and uses its own log prefix.
        /// </summary>
        private void OnLoadTextureFileClick(object sender, System.Windows.RoutedEventArgs e) {
            try {
                Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
                dialog.Filter = "DXF files (.dxf)|*.dxf";
                if ((dialog.ShowDialog()==true)) {
                    this.LoadDocument(dialog.FileName);
                }
            } catch (System.Exception ex) {
                FileLogger.Write(new object[] {
                            "Ⴐ" + ex.Message});
                this.activeTask.Invalidate();
            } finally {
                this.documentTree.IsEnabled = true;
            }
        }
        
        /// <summary>
        /// Identical to the previous handler except for the file filter and the log prefix.
        /// </summary>
        private void OnLoadDataFileClick(object sender, System.Windows.RoutedEventArgs e) {
            try {
                Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
                dialog.Filter = "SVG files (.svg)|*.svg";
                if ((dialog.ShowDialog()==true)) {
                    this.LoadDocument(dialog.FileName);
                }
            } catch (System.Exception ex) {
                FileLogger.Write(new object[] {
                            "Ⴔ" + ex.Message});
                this.activeTask.Invalidate();
            } finally {
                this.documentTree.IsEnabled = true;
            }
        }
    }
}
