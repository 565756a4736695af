using System;
using System.Windows;
using TORVITRO;

namespace Geometry
{
    public partial class MainWindow4 : Window
    {
        /// <summary>
        /// Loads a drawing file into the drawing. While loading, recording and the
        /// drawing's refresh are switched off and switched on again at the end, so the loaded
        /// content is not taken for user edits.
        /// </summary>
        private void LoadFile(string path)
        {
            ShowScriptTarget(null, false);
            // isLoading stays true for the whole load and is cleared only after the view has
            // been reset.
            isLoading = true;

            if (commandRouter != null)
            {
                commandRouter.Stop();
            }

            // Recording is off during the load, so changes made while loading are not captured. It
            // is turned back on further down, before ResetView2.
            undoManager.SetEnabled(false);
            drawing.SetAutoRefresh(false);
            if (documentPanel != null)
                documentPanel.SetPlaying(false);
            // The drawing and the stored unit are reset only when the tracker is not in draft
            // mode, or when there is no active document.
            if (!changeTracker.IsDraft() || activeDocument == null)
            {
                changeTracker.SetDraftMode(true);
                BindActiveDrawing();
                changeTracker.SetInitialized(true);
                // The unit comes from settings and falls back to 1 when no value is stored. The
                // drawing's own unit overrides it below if they differ.
                changeTracker.SetUnit((GraphicsUnit)appController.ReadSetting(StringDecoder.DecryptString2(920046699), 1));
            }
            drawing.Load(path);
            // A reset leaves the drawing a layer and the pages a page, so index 0 is there.
            drawing.SetActiveLayer(drawing.GetLayers()[0]);
            drawingPages.SetSelectedPage(((PageManager)drawingPages).GetPages()[0]);
            // The drawing's unit takes precedence over the unit from settings or the tracker.
            if (drawing.GetUnit() != changeTracker.Unit())
            {
                changeTracker.SetUnit(drawing.GetUnit());
            }

            // A freshly loaded drawing starts unmodified.
            changeTracker.SetModified(false);
            drawing.SetAutoRefresh(true);
            undoManager.SetEnabled(true);
            ResetView2();
            ListDialogWindow.ActivateContent(documentPane, 280, 295);

            isLoading = false;

            // The draft flag and metric units are copied only after loading, because loading can
            // change draft mode and the unit.
            cadScriptInterface.Draft = changeTracker.IsDraft();
            // Metric output is used only when the unit is Millimeter. Every other unit is treated
            // as non-metric.
            LayoutExtensions.SetMillimeterMode(changeTracker.Unit() == GraphicsUnit.Millimeter);

            UpdateEditorState();
        }
    }
}
