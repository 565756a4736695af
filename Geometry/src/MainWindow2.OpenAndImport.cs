/*
 * Replaces or adds to the drawing from a file dialog or an image-to-relief dialog, and keeps the
 * window's editing state consistent around that swap. Most handlers follow one pattern. First they
 * flush state with RefreshDocument(null, false), set isDirty3, refresh auto-recovery and turn
 * colour-theme recording off. Then they show a dialog and apply the result. Finally, whether or
 * not it was confirmed, they restore recording, call OnCancelRequested, activate documentPanel,
 * clear isDirty3, re-enable documentTree, and derive cadScript.Draft and the metric flag from
 * dockHost. RefreshDocumentView and RefreshDocumentState hold the before and after halves as
 * separate methods.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SlimDX;
using PririTra;
using TORVITRO;
using Microsoft.Win32;
using AvalonDock;
using System.Windows.Threading;
using System.Windows.Interop;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Rendering;
using PririTra.Script;

namespace Geometry
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow2 : System.Windows.Window, System.Windows.Markup.IComponentConnector
    {

        /// <summary>
        /// Loads the chosen file through LoadDocument without running the before/after pattern. Any
        /// exception from the dialog or the load is logged with a prefixed message and the active
        /// task is invalidated instead of being rethrown.
        /// </summary>
        private void OnOpenScriptClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                var dialog = new Microsoft.Win32.OpenFileDialog();
                BranchGenerator.ConfigureFileDialog(dialog, StringDecoder.DecryptString4(1188681216), 85, 102);
                // ShowDialog returns a nullable bool, so both false and null count as not
                // confirmed.
                if (dialog.ShowDialog() == true)
                {
                    LoadDocument(ProjectTreeControl.GetDialogPath(dialog, 466, 442));
                }
            }
            catch (Exception ex)
            {
                object[] logArgs = new object[] {
                    PageEnumerator.JoinText(StringDecoder.ResolveCachedString(1265196792), AxisBuffer.GetExceptionMessage(ex, 617, 533), 497, 505)
                };
                FileLogger.Write(logArgs);
                activeTask.Invalidate();
            }
            finally
            {
                // Runs on success, cancel and failure alike, so a failed load never leaves the
                // document tree disabled.
                documentTree.IsEnabled = true;
            }
        }

        /// <summary>
        /// Before half of the document swap: flushes and marks state, stops recording and disables
        /// the tree so the view can be rebuilt. RefreshDocumentState is the matching after half.
        /// </summary>
        private void RefreshDocumentView()
        {
            RefreshDocument(null, false);
            isDirty3 = true;

            // Auto-recovery may be absent here; the refresh is skipped when it is null.
            if (autoRecoveryService != null)
            {
                autoRecoveryService.RefreshViewState();
            }

            colorThemeManager.IsRecording = false;
            documentTree.IsEnabled = false;
            if (dockManager != null)
                dockManager.IsMuted = false;
            // The reload sequence runs outside draft mode, and also in draft mode when there is no
            // active task.
            if (!dockHost.IsDraft() || activeTask == null)
            {
                dockHost.SetReloading(true);
                RefreshDrawingState();
                dockHost.SetLoading(true);
                // The stored unit is read as an int with a fallback of 1 and cast to GraphicsUnit;
                // the cast does not check that the stored value names a defined unit.
                dockHost.SetUnit((GraphicsUnit)settingsStore.GetIntOrDefault(StringDecoder.DecodeString2(417595513), 1));
            }
        }

        private void RefreshDocumentState()
        {
            // Assumes the tree has at least one part and the workbook at least one sheet, since
            // index 0 is read without a check.
            documentTree.ActiveChild = documentTree.Parts[0];
            editorSettings.ActiveSheet(((Workbook)editorSettings).Sheets2()[0]);

            // The loaded document's unit wins: the host is updated only when the two differ.
            if (documentTree.Unit != dockHost.GetUnit())
            {
                dockHost.SetUnit(documentTree.Unit);
            }

            dockHost.SetModified(false);
            documentTree.IsEnabled = true;
            colorThemeManager.IsRecording = true;
            OnCancelRequested();
            NumericComparer.ActivateContent(documentPanel, 973, 1010);

            isDirty3 = false;

            // Derived after the unit sync so both see the final unit. For example, Millimeter sets
            // metric units on, and any other unit turns them off.
            cadScript.Draft = dockHost.IsDraft();
            outputPanel2.SetMetricUnits(dockHost.GetUnit() == GraphicsUnit.Millimeter);

            UpdateUnitHeader();
            RefreshToolbars();
        }

        /// <summary>
        /// Inline version of the before/after pattern around an open dialog. On confirmation, the
        /// path goes to breakpointList.OnLabelChanged and the first part and sheet become active.
        /// </summary>
        private void OnOpenDrawingClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            RefreshDocument(null, false);
            isDirty3 = true;
            autoRecoveryService.RefreshViewState();
            colorThemeManager.IsRecording = false;
            var dialog = new Microsoft.Win32.OpenFileDialog();
            BranchGenerator.ConfigureFileDialog(dialog, StringDecoder.ResolveCachedString(1265196793), 990, 1005);
            if (dialog.ShowDialog() == true)
            {
                if (dockManager != null)
                {
                    dockManager.IsMuted = false;
                }

                // Only in draft mode are reloading turned off, loading turned on and the unit
                // reset from settings before the path is applied.
                if (dockHost.IsDraft())
                {
                    dockHost.SetReloading(false);
                    dockHost.SetLoading(true);
                    dockHost.SetUnit((GraphicsUnit)settingsStore.GetIntOrDefault(StringDecoder.ResolveCachedString(1265196798), 1));
                }
                RefreshDraftState();
                breakpointList.OnLabelChanged(ProjectTreeControl.GetDialogPath(dialog, 254, 150));
                breakpointList.ActiveChild = breakpointList.Parts[0];
                toolPanel.ActiveSheet(toolPanel.Sheets2()[0]);
                dockHost.SetModified(false);
            }
            // From here on everything runs whether the dialog was confirmed or cancelled.
            colorThemeManager.IsRecording = true;
            OnCancelRequested();
            NumericComparer.ActivateContent(documentPanel, 591, 624);
            isDirty3 = false;
            documentTree.IsEnabled = true;

            cadScript.Draft = dockHost.IsDraft();
            outputPanel2.SetMetricUnits(dockHost.GetUnit() == GraphicsUnit.Millimeter);
            UpdateUnitHeader();
            RefreshToolbars();
        }

        /// <summary>
        /// Builds a relief mesh from an image chosen in ImageSizeDialog and places it in a new
        /// untitled document. The clean-up after the if block runs whether or not the dialog was
        /// confirmed, but the file name and untitled flag are reset only when it was.
        /// </summary>
        private void RunBackgroundExport(object sender, System.Windows.RoutedEventArgs e)
        {
            RefreshDocument(null, false);
            autoRecoveryService.RefreshViewState();
            colorThemeManager.IsRecording = false;
            var config = new ImageSizeDialog(dockHost.GetImageOptions());
            if (config.ShowDialog() == true)
            {
                if (dockManager != null)
                {
                    dockManager.IsMuted = false;
                }

                // Unlike the open handlers, the draft reset runs here without a draft-mode check.
                dockHost.SetReloading(false);
                RefreshDraftState();
                dockHost.SetLoading(true);
                dockHost.SetUnit((GraphicsUnit)settingsStore.GetIntOrDefault(StringDecoder.DecryptString4(1188681219), 1));
                breakpointList.ActiveChild = breakpointList.Parts[0];
                toolPanel.ActiveSheet(toolPanel.Sheets2()[0]);
                // The colour set on the first part here is later copied to the relief's fill.
                breakpointList.ActiveChild.SetColor(StrokeRenderer.SelectNamedColor(345, 365));
                var reliefWorker = new TerrainMeshBuilder();
                reliefWorker.AddProgressChanged(OnExportStarted);
                reliefWorker.RemoveColumnProgressed(OnExportStepChanged);
                reliefWorker.AddRowProgressed(OnExportProgressUpdated);
                // The dialog's ratio-lock flag is what sets the worker's inverted option.
                reliefWorker.SetInverted(config.IsRatioLocked());
                // When LoadImage returns false, no shape is built, but the modified flag, task
                // invalidation and title update below still run.
                if (reliefWorker.LoadImage(config.ImagePath()))
                {
                    var figures = new CompositeShape2(StringDecoder.ResolveCachedString(1265196957), activeTask.Style, breakpointList.GetRenderer(), true);
                    figures.SetExpanded(false);
                    var paths = new Layer2();
                    try
                    {
                        // The mesh is built from a start value of 0.0 plus the dialog's pixel
                        // size, millimetre size and dpi. All triangles go into one layer inside
                        // the composite.
                        paths.AddRange(reliefWorker.BuildTriangles(0.0, config.PixelWidth(), config.WidthMm(), config.HeightMm(), config.PixelHeight(), config.Dpi()));
                        figures.GetParts().Add(paths);
                        figures.SetFillColor(breakpointList.ActiveChild.GetColor());
                        figures.Finish();
                        breakpointList.ActiveChild.AddShape(figures);
                        breakpointList.SelectItem(figures);
                        breakpointList.ArrangeLeading();
                        // Resetting the history after the shape is added makes the finished relief
                        // the history's starting state.
                        breakpointList.History.Reset();
                        breakpointList.History.GetRoot().Refresh();
                    }
                    catch (System.OutOfMemoryException ex)
                    {
                        UiHelpers.ShowMessage(localizer.Translate(StringDecoder.DecodeString3(1596659527)), localizer.Translate(StringDecoder.DecodeString4(978986721)), MessageBoxButton.OK, MessageBoxImage.Hand, 494, 440);
                        object[] logArgs = new object[] {
                            AxisBuffer.GetExceptionMessage(ex, 806, 858)
                        };
                        FileLogger.Write(logArgs);
                    }
                }

                dockHost.SetModified(false);
                activeTask.Invalidate();
                UpdateWindowTitle(StringDecoder.DecryptString2(920046895));
            }
            colorThemeManager.IsRecording = true;
            OnCancelRequested();
            NumericComparer.ActivateContent(documentPanel, 331, 372);
            isDirty3 = false;
            documentTree.IsEnabled = true;
            // Only an accepted dialog gives the drawing the relief's name and marks it untitled; a
            // cancel keeps the open document's file name and path.
            if (config.DialogResult == true)
            {
                dockHost.SetFileName(StringDecoder.DecryptString(428062858));
                dockHost.SetUntitled(true);
                UpdateWindowTitle(StringDecoder.ResolveCachedString(1265196957));
            }
            cadScript.Draft = dockHost.IsDraft();
            outputPanel2.SetMetricUnits(dockHost.GetUnit() == GraphicsUnit.Millimeter);
            UpdateUnitHeader();
            RefreshToolbars();
        }

        /// <summary>
        /// Each of the three progress handlers builds a message from a translated label, a
        /// separator, the percentage from the event args and a suffix. The event args are cast with
        /// 'as', so args of another type arrive as null.
        /// </summary>
        private void OnExportProgressUpdated(object sender, EventArgs e)
        {
            activeTask.InvalidateMessage(localizer.Translate(StringDecoder.DecodeText(1401822996)) + StringDecoder.DecodeText(1401822809) + TextExtensions.GetProgressPercentage(e as ProgressChangedEventArgs, 837, 769).ToString() + StringDecoder.DecryptString2(920046681));
        }

        private void OnExportStepChanged(object sender, EventArgs e)
        {
            activeTask.InvalidateMessage(localizer.Translate(StringDecoder.ResolveCachedString(1265196799)) + StringDecoder.ResolveCachedString(1265197037) + TextExtensions.GetProgressPercentage(e as ProgressChangedEventArgs, 305, 373).ToString() + StringDecoder.DecodeString2(417595849));
        }

        private void OnExportStarted(object sender, EventArgs e)
        {
            activeTask.InvalidateMessage(localizer.Translate(StringDecoder.DecodeString(1390533337)) + StringDecoder.DecodeString(1390533259) + TextExtensions.GetProgressPercentage(e as ProgressChangedEventArgs, 373, 305).ToString() + StringDecoder.DecryptString3(871139866));
        }

        /// <summary>
        /// Configures a dialog with its own filter string and hands it to ProcessOpenFileDialog,
        /// after the same before steps as the next two handlers.
        /// </summary>
        private void OnSaveAsClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            RefreshDocument(null, false);
            isDirty3 = true;
            autoRecoveryService.RefreshViewState();
            colorThemeManager.IsRecording = false;
            var dialog = new Microsoft.Win32.OpenFileDialog();
            BranchGenerator.ConfigureFileDialog(dialog, StringDecoder.DecryptString3(871139865), 957, 910);
            ProcessOpenFileDialog(dialog);
        }

        private void OnSaveClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            RefreshDocument(null, false);
            isDirty3 = true;
            autoRecoveryService.RefreshViewState();
            colorThemeManager.IsRecording = false;
            var dialog = new Microsoft.Win32.OpenFileDialog();
            BranchGenerator.ConfigureFileDialog(dialog, StringDecoder.DecodeString3(1596659576), 298, 281);
            ProcessOpenFileDialog(dialog);
        }

        private void OnImportFileClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            RefreshDocument(null, false);
            isDirty3 = true;
            autoRecoveryService.RefreshViewState();
            colorThemeManager.IsRecording = false;
            var dialog = new Microsoft.Win32.OpenFileDialog();
            // The filter text is joined from three parts; only the middle part is translated, so
            // the description follows the UI language.
            BranchGenerator.ConfigureFileDialog(dialog, ShapeBody.JoinThree(StringDecoder.DecryptString(428063219), localizer.Translate(StringDecoder.DecryptString4(1188681218)), StringDecoder.DecryptString4(1188681221), 201, 177), 624, 579);
            ProcessOpenFileDialog(dialog);
        }

        /// <summary>
        /// Shared after half for handlers that have already run the before steps. It shows the
        /// dialog, applies the chosen path the same way OnOpenDrawingClicked does, then restores
        /// window state whatever the dialog result.
        /// </summary>
        private void ProcessOpenFileDialog(Microsoft.Win32.OpenFileDialog dialog)
        {
            if (dialog.ShowDialog() == true)
            {
                if (dockManager != null)
                {
                    dockManager.IsMuted = false;
                }

                // As in OnOpenDrawingClicked, the draft state and unit are reset only when the
                // host is in draft mode.
                if (dockHost.IsDraft())
                {
                    dockHost.SetReloading(false);
                    RefreshDraftState();
                    dockHost.SetLoading(true);
                    dockHost.SetUnit((GraphicsUnit)settingsStore.GetIntOrDefault(StringDecoder.DecodeText(1401823032), 1));
                }
                breakpointList.OnLabelChanged(ProjectTreeControl.GetDialogPath(dialog, 938, 962));
                breakpointList.ActiveChild = breakpointList.Parts[0];
                toolPanel.ActiveSheet(toolPanel.Sheets2()[0]);
                dockHost.SetModified(false);
            }
            colorThemeManager.IsRecording = true;
            OnCancelRequested();
            NumericComparer.ActivateContent(documentPanel, 543, 544);

            isDirty3 = false;
            documentTree.IsEnabled = true;

            // Read from the host after any unit reset above, so the script's draft flag and the
            // metric display match the document now open.
            cadScript.Draft = dockHost.IsDraft();
            outputPanel2.SetMetricUnits(dockHost.GetUnit() == GraphicsUnit.Millimeter);
            UpdateUnitHeader();
            RefreshToolbars();
        }
    }
}
