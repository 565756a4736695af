/*
 * Window handlers that open, generate, save and export drawings. The open commands hide the script
 * target, stop the command router and disable the undo manager before showing a file dialog. After
 * the dialog closes, accepted or not, they re-enable undo, reset the view, clear the loading flag
 * and turn auto refresh back on. They then copy the change tracker's draft flag and unit into the
 * script interface and millimeter mode. OnGenerateReportClick builds a mesh from an image chosen
 * in ImageMeasureWindow, adds it as a group on the first layer and reports builder progress
 * through three status handlers. The save and PDF commands suggest a file name based on the
 * current file path.
 */
using System;
using System.ComponentModel;
using System.Windows;
using TORVITRO;
using Microsoft.Win32;
using PdfSharp.Forms;

namespace Geometry
{
	public partial class MainWindow4 : Window
	{

		/// <summary>
		/// After a load this indexes the first layer and first page, so the loaded file must give
		/// the model at least one of each.
		/// </summary>
		private void OnOpenDocumentClick2(object sender, RoutedEventArgs e)
		{
			ShowScriptTarget(null, false);
			// isLoading stays true through the dialog and the load, and is cleared only after the
			// view has been reset below.
			isLoading = true;
			commandRouter.Stop();
			undoManager.SetEnabled(false);

			OpenFileDialog openFileDialog = new OpenFileDialog();
			Dialogs2.SetFilter(openFileDialog, StringDecoder.DecryptString(65597054), 821, 848);

			if (openFileDialog.ShowDialog() == true)
			{
				if (documentPanel != null)
					documentPanel.SetPlaying(false);

				// Leaving draft mode switches to the non-draft drawing before the file is loaded
				// into model.
				if (changeTracker.IsDraft())
				{
					changeTracker.SetDraftMode(false);
					SwitchActiveDrawing();
					changeTracker.SetInitialized(true);
					changeTracker.SetUnit((GraphicsUnit)appController.ReadSetting(StringDecoder.DecodeString(1266591642), 1));
				}

				model.Load(Document3.GetDialogString(openFileDialog, 572, 614));
				model.SetActiveLayer(model.GetLayers()[0]);
				modelPages.SetSelectedPage(modelPages.GetPages()[0]);
				// Clearing the modified flag after the load marks the newly opened file as
				// unchanged.
				changeTracker.SetModified(false);
			}

			// These steps also run when the dialog is cancelled, so the undo manager and view always
			// come back enabled.
			undoManager.SetEnabled(true);
			ResetView2();
			ListDialogWindow.ActivateContent(documentPane, 448, 422);
			isLoading = false;
			drawing.SetAutoRefresh(true);

			// Draft and millimeter state are pushed out last, so they match whichever drawing is
			// active after the dialog, including the unchanged one after a cancel.
			cadScriptInterface.Draft = changeTracker.IsDraft();
			LayoutExtensions.SetMillimeterMode(changeTracker.Unit() == GraphicsUnit.Millimeter);
			UpdateEditorState();
		}

		/// <summary>
		/// Unlike the open commands, an accepted dialog here always leaves draft mode, whatever the
		/// tracker's state was. The image dialog starts from the tracker's image settings.
		/// </summary>
		private void OnGenerateReportClick(object sender, RoutedEventArgs e)
		{
			ShowScriptTarget(null, false);
			commandRouter.Stop();
			undoManager.SetEnabled(false);

			ImageMeasureWindow imageWindow = new ImageMeasureWindow(changeTracker.GetImageSettings());

			if (imageWindow.ShowDialog() == true)
			{
				if (documentPanel != null)
					documentPanel.SetPlaying(false);

				changeTracker.SetDraftMode(false);
				SwitchActiveDrawing();
				changeTracker.SetInitialized(true);
				changeTracker.SetUnit((GraphicsUnit)appController.ReadSetting(StringDecoder.Decode(1825513845), 1));

				model.SetActiveLayer(model.GetLayers()[0]);
				modelPages.SetSelectedPage(modelPages.GetPages()[0]);
				// The first layer gets a default color here, and the new group copies that color
				// when it is colored below.
				model.GetActiveLayer().SetColor(ColorConverter.DefaultColor(921, 1021));

				HeightMapBuilder builder = new HeightMapBuilder();
				builder.ProgressChanged += OnWorkerStarted;
				builder.SliceProgressChanged += OnWorkerCompleted;
				builder.ScanProgressChanged -= OnWorkerProgress;
				builder.InvertColors = imageWindow.IsDpiLocked;

				// If the image fails to load, nothing is added. The tracker is still marked
				// unmodified, and the status and title are still updated.
				if (builder.TryLoadImage(imageWindow.FilePath))
				{
					ModelGroup group = new ModelGroup(StringDecoder.DecryptString(65597238), activeDocument.GetGeometryManager(), model.GetScene(), true);
					// The group stays disabled while its child batch is added and colored. It is
					// then committed, placed on the active layer and selected.
					group.SetEnabled(false);
					RenderBatch batch = new RenderBatch();

					try
					{
						// BuildMesh takes a start value of zero plus the dialog's scale, width and
						// height in millimeters, size cap and DPI. Its output goes into a single
						// batch, so the whole result enters the group as one child.
						batch.AddRange(builder.BuildMesh(0d, imageWindow.Scale, imageWindow.WidthMm, imageWindow.HeightMm, imageWindow.SizeCapMm, imageWindow.Dpi));
						group.GetChildren().Add(batch);
						group.Color(model.GetActiveLayer().GetColor());
						group.Commit();
						model.GetActiveLayer().AddElement(group);
						model.SelectShape(group);
						model.Refresh();
					}
					catch (OutOfMemoryException ex)
					{
						// An out-of-memory failure is shown in a message box and logged instead of
						// escaping the handler. If it is thrown before AddElement, the group never
						// reaches the layer.
						ArcShape2.ShowMessage(documentManager.GetString(StringDecoder.DecodeString3(1419167495)), documentManager.GetString(StringDecoder.ResolveString3(1195819821)), MessageBoxButton.OK, MessageBoxImage.Hand, 679, 737);
						Logger.Write(new object[] { TextEditor2.GetMessage(ex, 88, 63) });
					}
				}

				changeTracker.SetModified(false);
				activeDocument.ClearStatus();
				UpdateTitle(StringDecoder.DecodeString(1266591437));
			}

			// These restore steps run whether the image dialog was accepted or cancelled.
			undoManager.SetEnabled(true);
			ResetView2();
			ListDialogWindow.ActivateContent(documentPane, 979, 949);
			isLoading = false;
			drawing.SetAutoRefresh(true);

			// Only an accepted dialog gives the drawing the relief's name and marks it new; a cancel
			// keeps the open document's file name and path.
			if (imageWindow.DialogResult == true)
			{
				changeTracker.SetFileName(StringDecoder.DecryptString(65597238));
				changeTracker.SetIsNew(true);
				UpdateTitle(StringDecoder.DecodeString5(1122166639));
			}
			cadScriptInterface.Draft = changeTracker.IsDraft();
			LayoutExtensions.SetMillimeterMode(changeTracker.Unit() == GraphicsUnit.Millimeter);
			UpdateEditorState();
		}

		private void OnWorkerProgress(object sender, EventArgs e)
		{
			// The status text is a localized label, a separator, the percentage and a suffix. The
			// cast with as yields null for any other argument type, and that null is passed on to
			// GetProgressPercentage.
			activeDocument.ShowStatus(documentManager.GetString(StringDecoder.DecodeString3(1419167494)) + StringDecoder.DecodeString3(1419167434) + EnumCache.GetProgressPercentage(e as ProgressChangedEventArgs, 946, 1019).ToString() + StringDecoder.DecodeString5(1122166334));
		}

		private void OnWorkerCompleted(object sender, EventArgs e)
		{
			// Same status format as OnWorkerProgress with its own label; the builder's slice
			// progress event calls this.
			activeDocument.ShowStatus(documentManager.GetString(StringDecoder.DecryptString(65597277)) + StringDecoder.DecryptString(65597214) + EnumCache.GetProgressPercentage(e as ProgressChangedEventArgs, 170, 227).ToString() + StringDecoder.ResolveString(1296867211));
		}

		private void OnWorkerStarted(object sender, EventArgs e)
		{
			// Same status format again; the builder's ProgressChanged event calls this.
			activeDocument.ShowStatus(documentManager.GetString(StringDecoder.DecodeString2(673209543)) + StringDecoder.DecodeString2(673209586) + EnumCache.GetProgressPercentage(e as ProgressChangedEventArgs, 821, 892).ToString() + StringDecoder.ResolveString3(1195819820));
		}

		/// <summary>
		/// Prepares the same state as OnOpenDocumentClick2 but with its own filter, then hands the
		/// dialog to OpenWithDialog, which restores that state.
		/// </summary>
		private void OnOpenImageClick(object sender, RoutedEventArgs e)
		{
			ShowScriptTarget(null, false);
			isLoading = true;
			commandRouter.Stop();
			undoManager.SetEnabled(false);

			OpenFileDialog openFileDialog = new OpenFileDialog();
			Dialogs2.SetFilter(openFileDialog, StringDecoder.ResolveString3(1195819823), 129, 228);
			OpenWithDialog(openFileDialog);
		}

		private void OnOpenTemplateClick(object sender, RoutedEventArgs e)
		{
			ShowScriptTarget(null, false);
			isLoading = true;
			commandRouter.Stop();
			undoManager.SetEnabled(false);

			OpenFileDialog openFileDialog = new OpenFileDialog();
			Dialogs2.SetFilter(openFileDialog, StringDecoder.DecodeString(1266591641), 686, 715);
			OpenWithDialog(openFileDialog);
		}

		private void OnOpenDataClick(object sender, RoutedEventArgs e)
		{
			ShowScriptTarget(null, false);
			isLoading = true;
			commandRouter.Stop();
			undoManager.SetEnabled(false);

			OpenFileDialog openFileDialog = new OpenFileDialog();
			// This filter is joined from three parts, and the middle one is localized through
			// documentManager.
			Dialogs2.SetFilter(openFileDialog, SyntaxColorizer.JoinThree(StringDecoder.DecodeString4(877434256), documentManager.GetString(StringDecoder.Decode(1825513768)), StringDecoder.Decode(1825513767), 657, 653), 305, 340);
			OpenWithDialog(openFileDialog);
		}

		/// <summary>
		/// Shared tail for the image, template and data open commands. The caller must already have
		/// stopped the router and disabled the undo manager, because this method enables them again.
		/// </summary>
		private void OpenWithDialog(OpenFileDialog openFileDialog)
		{
			if (openFileDialog.ShowDialog() == true)
			{
				if (documentPanel != null)
					documentPanel.SetPlaying(false);

				if (changeTracker.IsDraft())
				{
					changeTracker.SetDraftMode(false);
					SwitchActiveDrawing();
					changeTracker.SetInitialized(true);
					changeTracker.SetUnit((GraphicsUnit)appController.ReadSetting(StringDecoder.DecodeString3(1419167489), 1));
				}

				// Same load sequence as OnOpenDocumentClick2: draft mode is left first only if it
				// is active, and the first layer and page are selected, so the file must give at
				// least one of each.
				model.Load(Document3.GetDialogString(openFileDialog, 931, 1017));
				model.SetActiveLayer(model.GetLayers()[0]);
				modelPages.SetSelectedPage(modelPages.GetPages()[0]);
				changeTracker.SetModified(false);
			}

			undoManager.SetEnabled(true);
			ResetView2();
			ListDialogWindow.ActivateContent(documentPane, 728, 702);
			isLoading = false;
			drawing.SetAutoRefresh(true);

			cadScriptInterface.Draft = changeTracker.IsDraft();
			LayoutExtensions.SetMillimeterMode(changeTracker.Unit() == GraphicsUnit.Millimeter);
			UpdateEditorState();
		}

		/// <summary>
		/// Writes the tracker's drawing through CadScriptWriter and logs how long the write took.
		/// </summary>
		private void OnSaveReportClick(object sender, RoutedEventArgs e)
		{
			SaveFileDialog saveFileDialog = new SaveFileDialog();
			Dialogs2.SetFilter(saveFileDialog, StringDecoder.DecodeString2(673209833), 825, 860);
			// The suggested name is the base name of the current file path with a suffix joined
			// on.
			SyntaxColorizer.SetFileName(saveFileDialog, CuboidModel.Concat(PathHelper.GetBaseName(changeTracker.FilePath()), StringDecoder.Decode(1825513766), 223, 180), 533, 623);

			if (saveFileDialog.ShowDialog() == true)
			{
				CadScriptWriter writer = new CadScriptWriter(changeTracker);
				activeDocument.ShowStatus(Document3.GetDialogString(saveFileDialog, 894, 804));
				// The start time is taken after the status is shown, so the timing covers only
				// writer.Save.
				DateTime start = RectangleShape.CurrentTime(253, 166);

				writer.Save(Document3.GetDialogString(saveFileDialog, 160, 250));
				TimeSpan duration = TimeMath.Subtract(RectangleShape.CurrentTime(227, 184), start, 1021, 965);

				// The log line holds the path, then the minutes from GetMinutes, then the
				// TimeSpan's Seconds and Milliseconds components. For example, 75.25 s gives 15
				// seconds and 250 milliseconds next to the minute part.
				string message = string.Concat(new object[]
				{
					StringDecoder.DecodeString(1266591640),
					Document3.GetDialogString(saveFileDialog, 860, 774),
					StringDecoder.ResolveString3(1195819822),
					PanelExtensions.GetMinutes(ref duration, 126, 25),
					StringDecoder.DecryptString(65597192),
					duration.Seconds,
					StringDecoder.ResolveString3(1195819718),
					duration.Milliseconds
				});

				Logger.Write(new object[] { message });
				activeDocument.ClearStatus();
			}
		}

		private void OnExportPdfClick(object sender, RoutedEventArgs e)
		{
			SaveFileDialog saveFileDialog = new SaveFileDialog();
			Dialogs2.SetFilter(saveFileDialog, StringDecoder.ResolveString2(2082974041), 859, 830);
			SyntaxColorizer.SetFileName(saveFileDialog, CuboidModel.Concat(PathHelper.GetBaseName(changeTracker.FilePath()), StringDecoder.DecodeString3(1419167488), 74, 33), 935, 989);

			if (saveFileDialog.ShowDialog() == true)
			{
				// An empty drawing is not exported. The user gets an error box and the settings
				// open instead.
				if (drawing.GetItems().Count > 0)
				{
					activeDocument.ShowProgress();

					// The preview is created on the first export and kept in the field for later
					// ones.
					if (pagePreview == null)
						pagePreview = new PagePreview();

					BuildPdfDocument(Document3.GetDialogString(saveFileDialog, 316, 358));
					activeDocument.ClearStatus();
				}
				else
				{
					MessageBox.Show(documentManager.GetString(StringDecoder.DecodeString2(673209832)), applicationTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
					OpenSettings(null, null);
				}
			}
		}

		private void OnRefreshClick(object sender, RoutedEventArgs e)
		{
			drawingPages.AddDrillHole(drawing.GetActiveLayer());
		}

		private void OnPrintAllClick(object sender, RoutedEventArgs e)
		{
			ScriptEditorWindow3 editorWindow = new ScriptEditorWindow3(arvRegistry);
			PageCache.SetWindowTitle(editorWindow, ValueConverter.ConvertToString(SpriteRenderer.GetHeaderContent(fullScreenMenuItem, 305, 279), 15, 83), 691, 743);

			// The current item is captured before the modal editor opens. Clearing the script
			// target and then showing that item again redraws the target after the editor closes,
			// before the registry is saved.
			ItemNode current = currentItem;
			editorWindow.ShowDialog();
			ShowScriptTarget(null, false);
			ShowScriptTarget(current, false);
			arvRegistry.Save();

			// Each page of activeNode then refreshes the tool it names.
			foreach (DrillOperationList operation in activeNode.GetPages())
				operation.RefreshTool(operation.ToolName());
		}

		private void OnPageSetupClick(object sender, RoutedEventArgs e)
		{
			// Same pattern as OnPrintAllClick, for the console host factory, without refreshing
			// any page tools.
			ScriptEditorWindow editorWindow = new ScriptEditorWindow(consoleHostFactory);
			PageCache.SetWindowTitle(editorWindow, ValueConverter.ConvertToString(SpriteRenderer.GetHeaderContent(orbitMenuItem, 676, 642), 787, 847), 422, 498);

			ItemNode current = currentItem;
			editorWindow.ShowDialog();
			ShowScriptTarget(null, false);
			ShowScriptTarget(current, false);
			consoleHostFactory.Save();
		}
	}
}
