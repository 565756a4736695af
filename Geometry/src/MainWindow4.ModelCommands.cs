/*
 * Routes a window's toolbar and menu clicks to a 3D model view, the active document and a drawing
 * tree. Most handlers pass straight through to one model method. The rest gather shapes, show a
 * dialog and act on the answer. Shapes move in three directions: the active document's selection
 * or groups go to the model as an array; the model's selected meshes come back as polylines in the
 * active document; and shapes read from a file become meshes in the model. The file-picker
 * handlers share one pattern: they log any failure, and the drawing state is updated in every
 * case.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry {

    public partial class MainWindow4 : Window {

        /// <summary>
        /// Uses the active document's selected shapes. When nothing is selected, it uses every
        /// shape of every group instead, and if there are still no shapes no dialog opens. The
        /// bounds of the chosen shapes seed the dialog. On OK, the model builds an array from the
        /// dialog's result together with its count, height, width and depth values.
        /// </summary>
        private void OnImportClicked(object sender, RoutedEventArgs e) {
            var shapes = new List<Shape2>(this.activeDocument.GetSelectedShapes());
            if (shapes.Count == 0)
            {
                foreach (ElementGroup group in this.activeDocument.GetGroups())
                {
                    shapes.AddRange(group.ToList());
                }
            }

            if (shapes.Count > 0)
            {
                Rect3D bounds = this.model.ComputeBounds(shapes);
                Rect3DDialog dialog = new Rect3DDialog(bounds);
                // The dialog title is the about menu item's header, converted to a string.
                dialog.Title = Convert.ToString(this.aboutMenuItem.Header);
                if (dialog.ShowDialog() == true)
                {
                    this.model.CreateArray(dialog.ComputeResult(), dialog.GetCountValue(), dialog.GetHeightValue(), dialog.GetWidthValue(), dialog.GetDepthValue());
                }
            }
        }

        private void OnZoomInClicked(object sender, RoutedEventArgs e) {
            this.model.ZoomIn();
        }

        private void OnZoomOutClicked(object sender, RoutedEventArgs e) {
            this.model.ZoomOut();
        }

        private void OnRotateLeftClicked(object sender, RoutedEventArgs e) {
            this.model.RotateLeft();
        }

        private void OnRotateRightClicked(object sender, RoutedEventArgs e) {
            this.model.RotateRight();
        }

        /// <summary>
        /// Collects the segment paths of every selected mesh in the model and turns each path into
        /// a polyline in the active document. Selected shapes of any other kind are ignored.
        /// </summary>
        private void OnApplyClicked(object sender, RoutedEventArgs e) {
            List<SegmentPath> paths = new List<SegmentPath>();
            foreach (Shape2 shape in this.model.GetSelectedShapes())
            {
                // The cast to MeshBody depends on Layout reporting Mesh for this shape.
                if (shape.Layout() == ShapeKind.Mesh)
                {
                    paths.AddRange(((MeshBody)shape).Points2());
                }
            }

            if (paths.Count > 0)
            {
                foreach (SegmentPath path in paths)
                {
                    path.ScaleSegments(0);
                }
            }

            // The layout dialog is shown before any polyline is built, even when no paths were
            // collected.
            this.ShowLayoutDialog(false, false);
            // The first polyline stays on the layer that is current at this point. Each later path
            // first creates and activates a new layer, so three paths use the current layer plus
            // two new ones.
            bool addLayer = false;
            foreach (SegmentPath path in paths)
            {
                PolylineShape polyline = new PolylineShape(StringDecoder.DecryptString(65597238), this.activeDocument.GetGeometryManager(), false);
                // The polyline receives the path's points in their existing order.
                polyline.Points2().AddRange(path.GetPoints());
                if (addLayer)
                {
                    this.drawing.ActivateLayer(this.drawing.CreateLayer(StringDecoder.Decode(1825513560)));
                }
                // Color and renderer are both read from the active document's active group, and
                // Commit runs only after both are set.
                polyline.Color(this.activeDocument.GetActiveGroup().GetColor());
                polyline.Renderer(this.activeDocument.GetActiveGroup());
                polyline.Commit();
                addLayer = true;
            }

            // The tree is refreshed once after the loop, including when no polyline was made.
            this.drawing.RefreshTree();
        }

        /// <summary>
        /// Reads a file into a new document whose header is a layout state and whose body is a CAM
        /// path builder. Every shape in every group of that header then becomes a mesh in the
        /// model.
        /// </summary>
        private void OnOpenFileClicked2(object sender, RoutedEventArgs e) {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog()
            {
                Title = StringDecoder.DecodeString5(1122166333)
            };
            if (dialog.ShowDialog() == true)
            {
                DrillDocument document = new DrillDocument(this.pageIndex);
                document.SetHeader(new LayoutState());
                // The header is set and given the model's context before the body is built,
                // because the CamPathBuilder constructor takes the header.
                document.GetHeader().SetContext(this.model.GetContext());
                document.SetBody(new CamPathBuilder(document.GetHeader()));
                // The result of TryLoad is not checked; the header's groups are walked whatever it
                // loaded.
                document.TryLoad(dialog.FileName, this.pageIndex);
                foreach (ElementGroup group in document.GetHeader().GetGroups())
                {
                    foreach (Shape2 shape in group)
                    {
                        // Each point list of a shape becomes one path of the same mesh.
                        List<PointList> segments = shape.GetSegments();
                        MeshBody mesh = new MeshBody(StringDecoder.DecodeString(1266591437), this.model.GetGeometryManager(), true);
                        foreach (PointList points in segments)
                        {
                            SegmentPath path = new SegmentPath();
                            // Consecutive points are joined, so n points give n - 1 arcs, each
                            // built with null as the third argument. With 4 points, the arcs join
                            // 0-1, 1-2 and 2-3. A list with zero or one point still adds an empty
                            // path.
                            for (int index = 0; index < points.Count; index++)
                            {
                                if (index < points.Count - 1)
                                {
                                    path.Add(new Arc2(points[index], points[index + 1], null));
                                }
                            }
                            mesh.Points2().Add(path);
                        }
                        // The mesh is colored and committed first, then marked loaded, and only
                        // then given the active group's renderer.
                        mesh.Color(this.model.GetActiveGroup().GetColor());
                        mesh.Commit();
                        mesh.SetLoaded(true);
                        mesh.Renderer(this.model.GetActiveGroup());
                    }
                }
            }
            // The modified flag is cleared whether or not a file was chosen.
            this.changeTracker.SetModified(false);
        }

        /// <summary>
        /// Builds a 45-degree rotation about the axis (0, 0.5, 1) followed by a translation of (20,
        /// 20, 20). Clicks alternate between sending that matrix and its inverse to the model.
        /// </summary>
        private void OnToggleTransformClicked(object sender, RoutedEventArgs e) {
            Matrix3D matrix = Matrix3D.Identity;
            // Quaternion's axis-angle constructor takes degrees. Calling Rotate and then Translate
            // means points are rotated first and moved afterwards.
            matrix.Rotate(new Quaternion(new Vector3D(0, 0.5, 1), 45));
            matrix.Translate(new Vector3D(20, 20, 20));
            if (this.ToolbarState)
            {
                // The inverse translates back first and then rotates back, which reverses the
                // forward matrix.
                matrix.Invert();
            }
            this.model.SetTransform(matrix);
            // The flag flips after the transform is sent, so a click made while the flag is false
            // sends the forward matrix.
            this.ToolbarState = !this.ToolbarState;
        }

        private void OnResetViewClicked(object sender, RoutedEventArgs e) {
            this.model.ResetView();
        }

        private void OnFitViewClicked(object sender, RoutedEventArgs e) {
            this.model.FitView();
        }

        private void OnMoveUpClicked(object sender, RoutedEventArgs e) {
            this.model.MoveUp();
        }

        private void OnMoveDownClicked(object sender, RoutedEventArgs e) {
            this.model.MoveDown();
        }

        private void OnMoveLeftClicked(object sender, RoutedEventArgs e) {
            this.model.MoveLeft();
        }

        private void OnMoveRightClicked(object sender, RoutedEventArgs e) {
            this.model.MoveRight();
        }

        private void OnRecordClicked(object sender, RoutedEventArgs e) {
            this.model.Record();
        }

        private void OnStopClicked(object sender, RoutedEventArgs e) {
            this.model.Stop();
        }

        private void OnPlayClicked(object sender, RoutedEventArgs e) {
            this.model.Play();
        }

        private void OnPauseClicked(object sender, RoutedEventArgs e) {
            this.model.Pause();
        }

        private void OnUndoClicked(object sender, RoutedEventArgs e) {
            this.model.Undo();
        }

        /// <summary>
        /// Shows the currently stored number in an input dialog. On OK, it stores the typed number
        /// and passes it to the model when it isn't zero.
        /// </summary>
        private void OnSettingsClicked(object sender, RoutedEventArgs e) {
            InputDialog2 dialog = new InputDialog2();
            double value = this.appController.GetDouble(StringDecoder.DecodeString2(673209839));
            // The update started here is ended by the finally block inside the OK branch.
            AppPaths.BeginUpdate(false);
            dialog.SetPromptText(this.documentManager.GetString(StringDecoder.ResolveString3(1195819818)));
            dialog.SetInputText(value.ToString());
            if (dialog.ShowDialog() == true)
            {
                try
                {
                    value = ValueConverter2.ToDouble(dialog.GetInputText(), 0);
                }
                finally
                {
                    // This runs even when conversion throws. In that case the value read at the
                    // start is written back, EndUpdate runs, and the exception continues past the
                    // ApplyValue step.
                    this.appController.SetValue(StringDecoder.DecryptString(65597043), value);
                    AppPaths.EndUpdate(false);
                }
                // A zero, whether typed or returned by the conversion, is stored but not passed to
                // the model.
                if (value != 0)
                {
                    this.model.ApplyValue(value);
                }
            }
        }

        /// <summary>
        /// Does nothing unless shapes are selected in the view and modelPages has a selected
        /// element. The element then receives the bounds of those shapes.
        /// </summary>
        private void OnAnchorSelectedClicked(object sender, RoutedEventArgs e) {
            if (this.model.GetSelectedShapes().Count == 0 || this.modelPages.GetSelectedElement() == null)
            {
                return;
            }

            // The element is read again after the null check above.
            SketchElement element = this.modelPages.GetSelectedElement();
            Rect3D bounds = this.model.ComputeBounds(this.model.GetSelectedShapes());
            element.OnBoundsChanged(bounds);
        }

        /// <summary>
        /// Picks a file and loads it. Any exception is logged with its message and the active
        /// document is refreshed. The finally block updates the drawing state after a load, a
        /// cancel or a failure.
        /// </summary>
        private void OnLoadFileClicked(object sender, RoutedEventArgs e) {
            try
            {
                try
                {
                    Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog()
                    {
                        Title = StringDecoder.Decode(1825513769)
                    };
                    if (dialog.ShowDialog() == true)
                    {
                        this.LoadFile(dialog.FileName);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Write(new object[]
                    {
                        string.Concat(StringDecoder.DecryptString(65597040), ex.Message)
                    });
                    // The refresh happens only on the failure path, after logging.
                    this.activeDocument.Refresh();
                }
            }
            finally
            {
                this.drawing.UpdateState(true);
            }
        }

        /// <summary>
        /// Follows the same flow as OnLoadFileClicked with its own title and log prefix. It picks
        /// the file with an open-file dialog and passes it to LoadFile.
        /// </summary>
        private void OnSaveFileClicked2(object sender, RoutedEventArgs e) {
            try
            {
                try
                {
                    Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog()
                    {
                        Title = StringDecoder.DecodeString3(1419167492)
                    };
                    if (dialog.ShowDialog() == true)
                    {
                        this.LoadFile(dialog.FileName);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Write(new object[]
                    {
                        string.Concat(StringDecoder.DecodeString2(673209838), ex.Message)
                    });
                    this.activeDocument.Refresh();
                }
            }
            finally
            {
                this.drawing.UpdateState(true);
            }
        }

        /// <summary>
        /// Follows the same open-file, LoadFile and log-then-refresh flow as the two handlers
        /// above, with its own title and log prefix.
        /// </summary>
        private void OnExportFileClicked(object sender, RoutedEventArgs e) {
            try
            {
                try
                {
                    Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog()
                    {
                        Title = StringDecoder.DecryptString(65597041)
                    };
                    if (dialog.ShowDialog() == true)
                    {
                        this.LoadFile(dialog.FileName);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Write(new object[]
                    {
                        string.Concat(StringDecoder.ResolveString2(2082974042), ex.Message)
                    });
                    this.activeDocument.Refresh();
                }
            }
            finally
            {
                // Runs whether the dialog was cancelled, the file loaded or an exception was
                // logged.
                this.drawing.UpdateState(true);
            }
        }
    }
}
