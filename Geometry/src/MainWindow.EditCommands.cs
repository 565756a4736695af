/*
 * Menu click handlers for a WPF window that forward simple edit commands to the active drawing and
 * run the longer flows: bounds editing, contour rebuilding, file import and value entry. Most
 * handlers only delegate, while the longer ones read the current selection or layers, show a modal
 * dialog and act only when it returns true. The file-loading handlers each wrap their work in
 * try/catch/finally, so an exception is logged and the status bar refreshed, and the document
 * model is marked ready again whether loading succeeds, fails or is cancelled.
 */
namespace Geometry
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Windows;
    using global::System.Windows.Media.Media3D;

    public partial class MainWindow
    {
        private void OnEditBoundsClick(object sender, RoutedEventArgs e)
        {
            // Locals are declared up front and assigned later, matching the style of the other
            // handlers here.
            List<DrawingItem> items;
            Rect3D bounds;
            RectDialog dialog;
            bool? result;

            items = new List<DrawingItem>(
                statusBar.GetSelectedItems());

            // With nothing selected, the bounds cover every item on every layer, so the dialog
            // still opens for an unselected drawing that has items.
            if (items.Count == 0)
            {
                foreach (ShapeGroup2 layer in statusBar.GetLayers())
                {
                    items.AddRange(layer.ToList());
                }
            }

            // If there is no selection and the layers hold no items, no dialog is shown.
            if (items.Count > 0)
            {
                bounds = activeDrawing.GetBounds(items);

                dialog = new RectDialog(bounds)
                {
                    Title = menuItem88.Header.ToString(),
                };

                // ShowDialog returns a nullable bool, so only an explicit true (OK) applies the
                // edit; false and null both discard it.
                result = dialog.ShowDialog();
                if (result == true)
                {
                    // The five dialog values are passed to ApplyRect in this fixed order, so
                    // changing the dialog's read methods means checking this argument order.
                    activeDrawing.ApplyRect(
                            dialog.CalculateWidth(),
                            dialog.ReadCount(),
                            dialog.ReadThirdValue(),
                            dialog.ReadSecondValue(),
                            dialog.ReadFourthValue());
                }
            }
        }

        private void OnUndoClick2(object sender, RoutedEventArgs e)
        {
            activeDrawing.Undo();
        }

        private void OnRedoClick3(object sender, RoutedEventArgs e)
        {
            activeDrawing.Redo();
        }

        private void OnCopyClick(object sender, RoutedEventArgs e)
        {
            activeDrawing.Copy();
        }

        private void OnPasteClick(object sender, RoutedEventArgs e)
        {
            activeDrawing.Paste();
        }

        private void OnRebuildSceneClick(object sender, RoutedEventArgs e)
        {
            // Gathers the contours of every selected surface, then rebuilds the layout and redraws
            // each contour as a separate polyline.
            var contours = new List<Contour>();

            foreach (DrawingItem item in activeDrawing.GetSelectedItems())
            {
                // Only items whose Transform is Surface are cast to SurfaceModel, so other
                // selected kinds are skipped and the cast cannot fail for them.
                if (item.Transform == ElementKind.Surface)
                {
                    contours.AddRange(((SurfaceModel)item).Points);
                }
            }

            if (contours.Count > 0)
            {
                foreach(var contour in contours)
                {
                    contour.OffsetAll(0);
                }
            }

            // The layout is rebuilt after the contours are offset and before any polylines are
            // created from them.
            RebuildLayout(false, false);

            var created = false;
            foreach(Contour outline in contours)
            {
                var polyline = new Polyline3D("", statusBar.GetDocument(), false);
                polyline.Points.AddRange(outline.ToPoints());

                // The first polyline goes on the current active layer; each later one triggers a
                // new layer that becomes active, so three contours end up on three layers.
                if(created)
                {
                    documentModel.SetActiveLayer(documentModel.CreateLayer("ED17B9A3-B440-4414-9F9C-725DF9EB3227"));
                }

                // Colour and layer are read after the possible layer switch, so each polyline
                // takes the tint of the layer it is placed on.
                polyline.Color = statusBar.GetActiveLayer().GetTint();
                polyline.Layer = statusBar.GetActiveLayer();

                polyline.Finish();
                created = true;
            }

            // A single commit follows the loop, covering all polylines and layers created in it.
            documentModel.Commit();
        }

        private void OnImportFileClick(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dialog;
            DrawingDocument document;
            bool? result;

            dialog = new Microsoft.Win32.OpenFileDialog()
            {
                Filter = "Script Files|*.nc",
            };

            result = dialog.ShowDialog();
            if(result == true)
            {
                // A temporary document with its own builder and operation set parses the file,
                // while its model shares the active drawing's document.
                document = new DrawingDocument(layoutMode);
                document.SetBuilder(new ClusterBuilder());

                document.GetModel().SetDocument(activeDrawing.GetDocument());
                document.SetOperations(new OperationSet(
                    document.GetModel()));

                document.Load(dialog.FileName, layoutMode);

                foreach (ShapeGroup2 layer in document.GetModel().GetLayers())
                {
                    foreach (DrawingItem item in layer)
                    {
                        List<PointList> strokes = item.GetStrokes();

                        var surface = new SurfaceModel("A3A91B38-F619-43F3-A9F5-D4C2D30E8BE4", activeDrawing.GetDocument(), true);

                        foreach (PointList points in strokes)
                        {
                            var contour = new Contour();
                            // Each consecutive pair of points becomes one edge, so a stroke of 4
                            // points gives 3 edges; a stroke with one point or none gives an empty
                            // contour.
                            for (int index = 0; index < points.Count - 1; index++)
                            {
                                contour.Add(new ArcEdge(points[index], points[index + 1], null));
                            }

                            surface.Points.Add(contour);
                        }

                        // The tint is taken from the active layer before Finish, and the layer is
                        // assigned only after Finish and SetReady.
                        surface.Color = activeDrawing.GetActiveLayer().GetTint();
                        surface.Finish();

                        surface.SetReady(true);
                        surface.Layer = activeDrawing.GetActiveLayer();
                    }
                }
            }

            // This runs whether or not a file was chosen, so the busy state is cleared even on
            // cancel.
            dialogService.SetBusy(false);
        }

        private void OnToggleTransformClick(object sender, RoutedEventArgs e)
        {
            // Matrix3D.Rotate takes the quaternion angle in degrees, so this is a 45 degree turn
            // about the (0, 0.5, 1) axis, followed by a uniform scale of 20.
            var transform = new Matrix3D();
            transform.Rotate(new Quaternion(new Vector3D(0, .5, 1), 45));
            transform.Scale(new Vector3D(20, 20, 20));

            // When the flag is set, the rotation and scale are discarded and the identity is
            // applied; flipping the flag afterwards makes successive clicks alternate between the
            // two transforms.
            if (isBusy3)
            {
                transform.SetIdentity();
            }

            activeDrawing.SetTransform(transform);
            isBusy3 = !isBusy3;
        }

        private void OnNewSceneClick(object sender, RoutedEventArgs e)
        {
            activeDrawing.NewScene();
        }

        private void OnClearSceneClick(object sender, RoutedEventArgs e)
        {
            activeDrawing.ClearScene();
        }

        private void OnSelectAllClick(object sender, RoutedEventArgs e)
        {
            activeDrawing.SelectAll();
        }

        private void OnDeselectClick(object sender, RoutedEventArgs e)
        {
            activeDrawing.Deselect();
        }

        private void OnHideClick(object sender, RoutedEventArgs e)
        {
            activeDrawing.HideSelected();
        }

        private void OnShowClick(object sender, RoutedEventArgs e)
        {
            activeDrawing.ShowAll();
        }

        private void OnGroupClick(object sender, RoutedEventArgs e)
        {
            activeDrawing.Group();
        }

        private void OnUngroupClick(object sender, RoutedEventArgs e)
        {
            activeDrawing.Ungroup();
        }

        private void OnRenameClick(object sender, RoutedEventArgs e)
        {
            activeDrawing.Rename();
        }

        private void OnDeleteClick(object sender, RoutedEventArgs e)
        {
            activeDrawing.Delete();
        }

        private void OnMoveDownClick(object sender, RoutedEventArgs e)
        {
            activeDrawing.MoveDown();
        }

        private void OnEditValueClick(object sender, RoutedEventArgs e)
        {
            InputDialog dialog;
            double value;
            bool? result;

            dialog = new InputDialog();
            value = activeScript.GetDouble("FA25DDF6-5A37-42D7-8809-5168A63C2237");
            // Input is disabled while the modal dialog is open and re-enabled right after it
            // closes, before the result is checked.
            AppInfo.SetInputEnabled(false);

            dialog.SetCaption(localizer.Translate(
                "3F2133C9-B8AD-42A2-B8A1-3188B51B0E3C"));
            dialog.SetValue(value.ToString());

            result = dialog.ShowDialog();
            AppInfo.SetInputEnabled(true);
            if (result == true)
            {
                try
                {
                    // If parsing throws, the finally block still stores the value read before the
                    // dialog, and the exception then leaves the handler.
                    value = ValueConverter2.ParseDouble(dialog.GetValue(), 0);
                }
                finally
                {
                    // The value is stored under a different key from the one it was read from.
                    activeScript.SetValue("687115344", value);
                    AppInfo.SetCaptureEnabled(false);
                }

                // A parsed value of zero is stored but not applied to the drawing.
                if (value != 0)
                {
                    activeDrawing.ApplyValue(value);
                }
            }
        }

        private void OnApplyBoundsClick(object sender, RoutedEventArgs e)
        {
            Shape3D shape;
            Rect3D bounds;

            // Both guards return silently: there must be a selection in the drawing and a shape
            // selected in the menu view.
            if (activeDrawing.GetSelectedItems().Count == 0)
            {
                return;
            }

            if (menuView.GetSelectedItem() == null)
            {
                return;
            }

            shape = menuView.GetSelectedItem();

            bounds = activeDrawing.GetBounds(
            activeDrawing.GetSelectedItems());

            // The shape takes the combined bounds of all selected drawing items.
            shape.UpdateBoundsFromRect(
                bounds);
        }

        private void OnLoadModelClick(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dialog;
            bool? result;

            try
            {
                dialog = new Microsoft.Win32.OpenFileDialog()
                {
                    Filter = "DXF File (.dxf)|*.dxf",
                };

                result = dialog.ShowDialog();
                if (result == true)
                {
                    // Drawing state is reset before the import, and the layout is refreshed only
                    // if the import returns without throwing.
                    ResetDrawingState();
                    documentModel.ImportFile(dialog.FileName);
                    RefreshLayout();
                }
            }
            catch (Exception ex)
            {
                // The message is built with string.Concat, so the exception text is simply
                // appended to the literal.
                Logger2.Error(
                    string.Concat("3DDFFF1D-0B93-4F4E-8E75-B7B0786B1E34",
                        ex.Message));

                statusBar.Refresh();
            }
            finally
            {
                // Runs on success, cancel and failure alike, so the model is always returned to
                // the ready state.
                documentModel.SetReady(true);
            }
        }

        private void OnLoadMeshClick(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dialog;
            bool? result;

            try
            {
                dialog = new Microsoft.Win32.OpenFileDialog()
                {
                    Filter = "GCode File (*.nc)|*.nc",
                };

                result = dialog.ShowDialog();
                if (result == true)
                {
                    // Chosen files go to LoadScriptFile; any exception it throws is logged here
                    // and the status bar refreshed.
                    LoadScriptFile(dialog.FileName);
                }
            }
            catch (Exception ex)
            {
                Logger2.Error(
                    string.Concat("I/O Exception: {0}",
                        ex.Message));

                statusBar.Refresh();
            }
            finally
            {
                documentModel.SetReady(true);
            }
        }

        private void OnLoadTextureClick(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dialog;
            bool? result;

            try
            {
                dialog = new Microsoft.Win32.OpenFileDialog()
                {
                    Filter = "EMP File (.emp)|*.emp",
                };

                result = dialog.ShowDialog();
                if (result == true)
                {
                    // The handler uses LoadScriptFile, like the mesh handler, and differs only in
                    // the file filter and the logged text.
                    LoadScriptFile(dialog.FileName);
                }
            }
            catch (Exception ex)
            {
                Logger2.Error(
                    string.Concat("‎‏‎‏‏‎ ‎‏‏‏‎‎‏‎‏‎‏‏‏‏‏ ‎‏‏‏‎‏‎‎‎‏‎‎‎‎‎‏‏‎‏‎‏‏‎‎‏‎‎‎‎‏ ‎‏‎‏‎‏‎‏‏‏‎‎‏‏‎ ‎‏‎‏‎‎‎‏‏‏‎‎‎‏‎‎‎‏‏‎‏‎‎‏‏‏‏‏‎ ‎‏‎‎‎‎‏‎‎‏‎‎‎‎‏‏‏‏‎‎‎‎‎‎‏‏ '{0}'.",
                        ex.Message));

                statusBar.Refresh();
            }
            finally
            {
                documentModel.SetReady(true);
            }
        }
    }
}
