using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace Geometry {
    public partial class MainWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        private void OpenDrawingClick(object sender, System.Windows.RoutedEventArgs e) {

            try {
                Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();

                dialog.Filter = StringDecoder.ResolveString(1017064959);

                if (dialog.ShowDialog() == true)
                    LoadScriptFile(dialog.FileName);
            }
            catch (Exception ex) {
                Logger2.Write(new object[] { string.Concat(StringDecoder.DecodeString2(1906432971), ex.Message) });
                statusBar.Reset();
            }
            finally {
                documentModel.SetEnabled(true);
            }
        }
        private void LoadScriptFile(string path) {

            RefreshEditorState(null, false);

            isCancelled = true;

            if (layerPanel != null)
                layerPanel.Reset();

            breakpointManager.SetRecording(false);
            documentModel.SetEnabled(false);

            if ((object)documentRouter != null)
                documentRouter.SetIsActive(false);

            if (!dialogService.IsDraft() || statusBar == null) {
                dialogService.SetDraft(true);
                RefreshMenuState();
                dialogService.SetLoaded(true);
                dialogService.SetUnit((TORVITRO.GraphicsUnit)activeScript.GetInt(StringDecoder.DecodeString(540081798), 1));
            }

            documentModel.LoadFile(path);

            documentModel.SetCurrentPage(documentModel.GetPages()[0]);
            activePage.SetActivePage(((Document2)activePage).GetSheets()[0]);

            if (documentModel.GetUnit() != dialogService.GetUnit())
                dialogService.SetUnit(documentModel.GetUnit());

            dialogService.SetModified(false);
            documentModel.SetEnabled(true);
            breakpointManager.SetRecording(true);
            ResetView();

            documentContent2.Activate();

            isCancelled = false;

            cadScript.Draft = dialogService.IsDraft();
            measurementView.Enabled(dialogService.GetUnit() == TORVITRO.GraphicsUnit.Millimeter);
            UpdateHeaderForUnits();
            UpdateEditorState();
        }
        private void ResetDrawingState() {

            RefreshEditorState(null, false);

            isCancelled = true;

            if (layerPanel != null)
                layerPanel.Reset();

            breakpointManager.SetRecording(false);
            documentModel.SetEnabled(false);

            if ((object)documentRouter != null)
                documentRouter.SetIsActive(false);

            if (!dialogService.IsDraft() || statusBar == null) {
                dialogService.SetDraft(true);
                RefreshMenuState();
                dialogService.SetLoaded(true);
                dialogService.SetUnit((TORVITRO.GraphicsUnit)activeScript.GetInt(StringDecoder.DecodeString6(224053894), 1));
            }
        }
        private void RefreshLayout() {

            documentModel.SetCurrentPage(documentModel.GetPages()[0]);
            activePage.SetActivePage(((Document2)activePage).GetSheets()[0]);

            if (documentModel.GetUnit() != dialogService.GetUnit())
                dialogService.SetUnit(documentModel.GetUnit());

            dialogService.SetModified(false);
            documentModel.SetEnabled(true);
            breakpointManager.SetRecording(true);
            ResetView();

            documentContent2.Activate();

            isCancelled = false;

            cadScript.Draft = dialogService.IsDraft();
            measurementView.Enabled(dialogService.GetUnit() == TORVITRO.GraphicsUnit.Millimeter);
            UpdateHeaderForUnits();
            UpdateEditorState();
        }
        private void ExportDrawingClick(object sender, System.Windows.RoutedEventArgs e) {

            RefreshEditorState(null, false);

            isCancelled = true;

            layerPanel.Reset();
            breakpointManager.SetRecording(false);

            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();

            dialog.Filter = StringDecoder.DecodeString2(1906432970);

            if (dialog.ShowDialog() == true) {

                if ((object)documentRouter != null)
                    documentRouter.SetIsActive(false);

                if (dialogService.IsDraft()) {
                    dialogService.SetDraft(false);
                    UpdateViewState();
                    dialogService.SetLoaded(true);
                    dialogService.SetUnit((TORVITRO.GraphicsUnit)activeScript.GetInt(StringDecoder.DecodeString4(1467998973), 1));
                }

                activeDrawing.Load(dialog.FileName);
                activeDrawing.SetCurrentPage(activeDrawing.GetPages()[0]);
                menuView.SetActivePage(menuView.GetSheets()[0]);
                dialogService.SetModified(false);
            }

            breakpointManager.SetRecording(true);
            ResetView();

            documentContent2.Activate();

            isCancelled = false;

            documentModel.SetEnabled(true);

            cadScript.Draft = dialogService.IsDraft();
            measurementView.Enabled(dialogService.GetUnit() == TORVITRO.GraphicsUnit.Millimeter);
            UpdateHeaderForUnits();
            UpdateEditorState();
        }
        private void ExportAllPagesClick(object sender, System.Windows.RoutedEventArgs e) {

            RefreshEditorState(null, false);

            layerPanel.Reset();
            breakpointManager.SetRecording(false);

            CalibrationWindow dialog = new CalibrationWindow(dialogService.GetExportSettings());

            if (dialog.ShowDialog() == true) {

                if ((object)documentRouter != null)
                    documentRouter.SetIsActive(false);

                dialogService.SetDraft(false);
                UpdateViewState();
                dialogService.SetLoaded(true);
                dialogService.SetUnit((TORVITRO.GraphicsUnit)activeScript.GetInt(StringDecoder.ResolveString(1017064562), 1));

                activeDrawing.SetCurrentPage(activeDrawing.GetPages()[0]);
                menuView.SetActivePage(menuView.GetSheets()[0]);

                activeDrawing.GetRootGroup().ApplyStyle(ImageBinder.GetDefault(156, 186));

                HeightMapRenderer renderer = new HeightMapRenderer();

                renderer.AddProgressChanged(new EventHandler(OnExportMessageChanged));
                renderer.AddRowProgressed(new EventHandler(OnExportStatusChanged));
                renderer.AddColumnProgressed(new EventHandler(OnExportProgressChanged));

                renderer.SetInvertShading(dialog.IsFixedAspectChecked());

                if (renderer.TryLoadSurface(dialog.ReadPath())) {

                    SceneLayer layer = new SceneLayer(StringDecoder.DecodeString2(1906432652), statusBar.GetStyle(), activeDrawing.Layer(), true);
                    layer.SetActive(false);

                    FaceGroup faces = new FaceGroup();

                    try {

                        faces.AddRange((IEnumerable<Edge2>)renderer.GenerateTriangles(0d, dialog.ReadRatio(), dialog.ReadWidth(), dialog.ReadHeight(), dialog.ReadPixelSize(), dialog.ReadDpi()));
                        layer.GetChildren().Add(faces);

                        layer.SetOrigin(activeDrawing.GetRootGroup().GetOrigin());
                        layer.Finish();

                        activeDrawing.GetRootGroup().AddItem(layer);

                        ((ModelBase)activeDrawing).Add((DrawingItem)layer);
                        activeDrawing.ArrangeFromOrigin();
                    }
                    catch (OutOfMemoryException ex) {
                        MessageBox.Show(localizer.GetString(StringDecoder.DecryptString(1890623975)), localizer.GetString(StringDecoder.Decrypt(957506488)), MessageBoxButton.OK, MessageBoxImage.Hand);
                        Logger2.Write(new object[] { ex.Message });
                    }
                }

                dialogService.SetModified(false);
                statusBar.Reset();
                UpdateTitle(StringDecoder.DecodeString4(1467998781));
            }

            breakpointManager.SetRecording(true);
            ResetView();

            documentContent2.Activate();

            isCancelled = false;

            documentModel.SetEnabled(true);

            dialogService.SetFileName(StringDecoder.DecodeString2(1906432652));
            dialogService.SetHasFile(true);

            UpdateTitle(StringDecoder.DecodeString(540082149));

            cadScript.Draft = dialogService.IsDraft();
            measurementView.Enabled(dialogService.GetUnit() == TORVITRO.GraphicsUnit.Millimeter);
            UpdateHeaderForUnits();
            UpdateEditorState();
        }
        private void OnExportProgressChanged(object sender, EventArgs e) {

            statusBar.SetStatus(localizer.GetString(StringDecoder.DecryptString(1890623972)) + StringDecoder.DecryptString(1890623622) +
                (e as ProgressChangedEventArgs).ProgressPercentage.ToString() + StringDecoder.DecodeString(540081797));
        }
        private void OnExportStatusChanged(object sender, EventArgs e) {

            statusBar.SetStatus(localizer.GetString(StringDecoder.DecodeString2(1906432764)) + StringDecoder.DecodeString2(1906432526) +
                (e as ProgressChangedEventArgs).ProgressPercentage.ToString() + StringDecoder.DecodeString6(224053893));
        }
        private void OnExportMessageChanged(object sender, EventArgs e) {

            statusBar.SetStatus(localizer.GetString(StringDecoder.DecodeString5(1434660356)) + StringDecoder.DecodeString5(1434660427) +
                (e as ProgressChangedEventArgs).ProgressPercentage.ToString() + StringDecoder.Decrypt(957506491));
        }
        private void OpenDrawingFromMenu(object sender, System.Windows.RoutedEventArgs e) {

            RefreshEditorState(null, false);

            isCancelled = true;

            layerPanel.Reset();
            breakpointManager.SetRecording(false);

            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();

            dialog.Filter = StringDecoder.Decrypt(957506490);

            LoadDrawingFromDialog(dialog);
        }
        private void OpenTemplateFromMenu(object sender, System.Windows.RoutedEventArgs e) {

            RefreshEditorState(null, false);

            isCancelled = true;

            layerPanel.Reset();
            breakpointManager.SetRecording(false);

            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();

            dialog.Filter = StringDecoder.DecodeString4(1467999055);

            LoadDrawingFromDialog(dialog);
        }
        private void ImportDrawingClick(object sender, System.Windows.RoutedEventArgs e) {

            RefreshEditorState(null, false);

            isCancelled = true;

            layerPanel.Reset();
            breakpointManager.SetRecording(false);

            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();

            dialog.Filter = string.Concat(StringDecoder.DecryptString2(687115346), localizer.GetString(StringDecoder.ResolveString(1017064958)), StringDecoder.ResolveString(1017064929));

            LoadDrawingFromDialog(dialog);
        }
        private void LoadDrawingFromDialog(Microsoft.Win32.OpenFileDialog dialog) {

            if (dialog.ShowDialog() == true) {

                if ((object)documentRouter != null)
                    documentRouter.SetIsActive(false);

                if (dialogService.IsDraft()) {
                    dialogService.SetDraft(false);
                    UpdateViewState();
                    dialogService.SetLoaded(true);
                    dialogService.SetUnit((TORVITRO.GraphicsUnit)activeScript.GetInt(StringDecoder.DecryptString(1890623973), 1));
                }

                activeDrawing.Load(dialog.FileName);
                activeDrawing.SetCurrentPage(activeDrawing.GetPages()[0]);
                menuView.SetActivePage(menuView.GetSheets()[0]);
                dialogService.SetModified(false);
            }

            breakpointManager.SetRecording(true);
            ResetView();

            documentContent2.Activate();

            isCancelled = false;

            documentModel.SetEnabled(true);

            cadScript.Draft = dialogService.IsDraft();
            measurementView.Enabled(dialogService.GetUnit() == TORVITRO.GraphicsUnit.Millimeter);
            UpdateHeaderForUnits();
            UpdateEditorState();
        }
    }
}
