/*
 * Builds the viewer's status header text and handles the ribbon's toggle buttons. A checked toggle
 * becomes the only checked one in its group and then triggers one view or item action, chosen by
 * comparing the sender against known buttons. Most actions forward a single call to viewModel. The
 * flags suppressEvents and isBuilt guard re-entry while the toggle states are reset.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Geometry
{
	public partial class ViewerControl : ContentControl, global::System.Windows.Markup.IComponentConnector
	{
		/// <summary>
		/// Writes X and Y from the last mouse position into headerText, then width and height
		/// segments. Width and height come from the selection bounds only when the layout's
		/// controller is enabled and at least one item is selected; otherwise they keep their
		/// decoded default strings. Nothing is updated unless isCompact is set.
		/// </summary>
		private void RefreshStatusText()
		{
			LayoutState layout = (LayoutState)viewModel.Target;
			if (!isCompact)
			{
				return;
			}
			// The coordinate helpers take the point by ref, so each one gets its own freshly read
			// copy of the mouse position.
			Point mousePosition = viewModel.GetLastMousePosition();
			string xText = Line2.GetPointX(ref mousePosition, 997, 998).ToString(CurveMath.NumberFormat);
			Point mousePosition2 = viewModel.GetLastMousePosition();
			string yText = CoordinateReader.ReadCoordinate(ref mousePosition2, 15, 122).ToString(CurveMath.NumberFormat);
			string widthText = StringDecoder.DecodeString2(673209530);
			string heightText = StringDecoder.DecodeString4(877434034);
			if (layout != null && layout.GetController().IsEnabled && layout.GetSelection().Count > 0)
			{
				Rect bounds = LayoutBase.GetBounds(layout.GetSelection());
				widthText = ViewItem.ReadRectEdge(ref bounds, 454, 446).ToString(CurveMath.NumberFormat);
				heightText = SplashWindow.GetRectHeight(ref bounds, 486, 451).ToString(CurveMath.NumberFormat);
			}
			// The prefix is prepended only when the formatted value has no leading minus sign. For
			// example, "-3.5" stays unchanged while "3.5" gets the decoded prefix in front.
			if (xText[0] != '-')
			{
				xText = CuboidModel.Concat(StringDecoder.ResolveString3(1195819547), xText, 737, 650);
			}
			if (yText[0] != '-')
			{
				yText = CuboidModel.Concat(StringDecoder.Decode(1825513527), yText, 509, 406);
			}
			// This assignment replaces the whole header with the X and Y segments, so the width
			// and height parts below are appended to a fresh string.
			SplineCurve2.SetText(headerText, SyntaxColorizer.JoinFour(StringDecoder.DecodeString(1266591696), xText, StringDecoder.ResolveString2(2082974199), yText, 33, 85), 379, 355);
			if (Drill2.MatchesName(widthText, StringDecoder.DecodeString3(1419167300), 106, 77))
			{
				headerText.Text = TextRenderer.GetText(headerText, 26, 93) + StringDecoder.ResolveString2(2082973738) + Localizer.ResourceLookup.GetString(StringDecoder.DecodeString(1266591608)) + StringDecoder.DecryptString(65597419) + widthText;
			}
			// The height segment is added with +=, so it follows the width segment when both are
			// present. It is skipped when heightText equals the decoded comparison string.
			if (heightText != StringDecoder.ResolveString3(1195819591))
			{
				headerText.Text += StringDecoder.Decode(1825513595) + Localizer.ResourceLookup.GetString(StringDecoder.ResolveString2(2082974198)) + StringDecoder.DecodeString(1266591436) + heightText;
			}
		}
		/// <summary>
		/// Resets the toggles to the auto-scale state first. Only after that does it clear
		/// expandToggle, which ResetSelectAll does only once isBuilt is set.
		/// </summary>
		private void OnLoaded(object sender, EventArgs e)
		{
			SyncToggleStates();
			ResetSelectAll();
		}
		private void OnIgnoredEvent(object sender, EventArgs e)
		{
		}
		/// <summary>
		/// LockUpdates and UnlockUpdates only set or clear the hasError flag. OnToggleGroupChecked
		/// calls LockUpdates and does not clear the flag again itself.
		/// </summary>
		private void LockUpdates()
		{
			hasError = true;
		}
		private void UnlockUpdates()
		{
			hasError = false;
		}
		/// <summary>
		/// Runs its shared steps before any per-button action: it clears the file path, moves focus
		/// to the sender if needed, sets hasError, resets the view and makes the sender the only
		/// checked toggle.
		/// </summary>
		private void OnToggleGroupChecked(object sender, RoutedEventArgs e)
		{
			ClearCurrentFilePath();
			if (!LineRenderer.IsElementFocused((UIElement)sender, 923, 924))
			{
				ShapeGroup.FocusElement((UIElement)sender, 957, 1000);
			}
			LockUpdates();
			viewModel.ResetView();
			// Radio-style exclusivity: each overlay toggle is checked only if it is the sender.
			// Setting IsChecked on the other toggles may raise their own Checked or Unchecked
			// events.
			foreach (ToggleButton toggle in overlayElements)
			{
				toggle.IsChecked = (toggle == sender);
			}
			DecimalToggle.IsChecked = (DecimalToggle == sender);
			toggleC4.IsChecked = (toggleC4 == sender);
			UpdateButtonStates();
			// Buttons are matched by reference and the first match wins. A sender with no matching
			// branch still gets the shared steps above. The autoScaleToggle branch resets the view
			// a second time through SyncToggleStates.
			if (sender == autoScaleToggle)
			{
				SyncToggleStates();
			}
			else if (sender == colorToggle)
			{
				RunFilterAction();
			}
			else if (sender == toggleE5)
			{
				RunNoneAction();
			}
			else if (sender == toggleF1)
			{
				RunRecentAction();
			}
			else if (sender == toggleE2)
			{
				RunPageAction();
			}
			else if (sender == toggleF3)
			{
				RunLockedAction();
			}
			else if (sender == toggleF2)
			{
				ResetCamera();
			}
			else if (sender == SelectorToggle)
			{
				RunStarredAction();
			}
			else if (sender == toggleF5)
			{
				RunTrashAction();
			}
			else if (sender == toggleF6)
			{
				RunArchiveAction();
			}
			else if (sender == toggleF7)
			{
				RunDraftAction();
			}
			else if (sender == toggleF8)
			{
				RunSharedAction();
			}
			else if (sender == toggleF9)
			{
				RunPinnedAction();
			}
			else if (sender == toggleG1)
			{
				ToggleWireframe();
			}
			else if (sender == toggleG2)
			{
				ToggleAxes();
			}
			else if (sender == toggleG3)
			{
				ApplyDefaultLayout();
			}
			else if (sender == toggleG4)
			{
				ToggleLabels();
			}
			else if (sender == toggleG5)
			{
				ToggleLegend();
			}
			else if (sender == toggleG6)
			{
				ToggleSmoothing();
			}
			else if (sender == toggleG7)
			{
				ToggleAutoScale();
			}
			else if (sender == ModeToggle)
			{
				ToggleColorMode();
			}
			else if (sender == toggleH1)
			{
				ToggleSnapToGrid();
			}
			else if (sender == toggleH2)
			{
				ToggleInvertX();
			}
			else if (sender == symbolToggle)
			{
				ToggleInvertY();
			}
			else if (sender == toggleH4)
			{
				ToggleShowHelp();
			}
			else if (sender == ViewToggle)
			{
				SelectNextItem();
			}
			else if (sender == toggleI2)
			{
				SelectPreviousItem();
			}
			else if (sender == toggleI3)
			{
				MoveItemUp();
			}
			else if (sender == HistoryToggle)
			{
				MoveItemDown();
			}
			else if (sender == toggleI5)
			{
				DuplicateItem();
			}
			else if (sender == toggleI6)
			{
				RemoveItem();
			}
			else if (sender == toggleI7)
			{
				RenameItem();
			}
			else if (sender == toggleI8)
			{
				LockItem();
			}
			else if (sender == PopupToggle)
			{
				UnlockItem();
			}
			else if (sender == DecimalToggle)
			{
				ExportItem();
			}
			else if (sender == toggleC4)
			{
				ImportItem();
			}
			else if (sender == DropdownButton)
			{
				EditItem();
			}
			else if (sender == buttonC2)
			{
				ReselectItem();
			}
			else if (sender == buttonC3)
			{
				ClearSelectedItem();
			}
			else if (sender == ExpandButton)
			{
				LoadDefaultFile();
			}
			else if (sender == SpinDownButton)
			{
				InitializeSettings();
			}
			else if (sender == SpinUpButton)
			{
				ApplyPendingChanges();
			}
			else if (sender == smoothingToggle)
			{
				SaveSettings();
			}
			else if (sender == toggleB4)
			{
				ResetSelection();
			}
			else if (sender == toggleB5)
			{
				ClearSelection();
			}
			else if (sender == toggleC1)
			{
				CenterView();
			}
			else if (sender == toggleC2)
			{
				FitToView();
			}
			else if (sender == toggleE4)
			{
				RunSortAction();
			}
			else if (sender == applyButton)
			{
				ShowOverlay();
			}
			else if (sender == buttonA3)
			{
				HideOverlay();
			}
			else if (sender == gridToggle)
			{
				ApplyGridOptions();
			}
			else if (sender == expandToggle)
			{
				ReloadScene();
			}
			else if (sender == buttonB1)
			{
				RefreshItems();
			}
			else if (sender == PrimaryToggle)
			{
				ApplyLabelOptions();
			}
			else if (sender == SecondaryToggle)
			{
				ApplyLegendOptions();
			}
			else if (sender == buttonA1)
			{
				RefreshLayout2();
			}
			else if (sender == this.axesToggle)
			{
				ApplyAxesOptions();
			}
		}
		/// <summary>
		/// The suppressEvents guard keeps a nested call, for example one triggered by ResetView,
		/// from resetting again. The flag is cleared before the loop, so Checked events raised
		/// while autoScaleToggle is checked go through their handlers normally.
		/// </summary>
		private void SyncToggleStates()
		{
			ClearCurrentFilePath();
			if (!suppressEvents)
			{
				suppressEvents = true;
				viewModel.ResetView();
				suppressEvents = false;
				foreach (ToggleButton toggle in overlayElements)
				{
					toggle.IsChecked = (toggle == autoScaleToggle);
				}
			}
		}
		/// <summary>
		/// Keeps isBuilt false for the whole sync, so code that checks it, such as ResetSelectAll,
		/// treats the control as not yet built during that time.
		/// </summary>
		private void ResyncToggleStates()
		{
			isBuilt = false;
			SyncToggleStates();
			isBuilt = true;
		}
		private void ResetSelectAll()
		{
			if (isBuilt)
			{
				expandToggle.IsChecked = false;
			}
		}
		/// <summary>
		/// Each Run* wrapper forwards exactly one call to viewModel. Go by the call, not the
		/// wrapper's name; for example, RunFilterAction requests a fit-to-view.
		/// </summary>
		private void RunFilterAction()
		{
			viewModel.RequestFitView();
		}
		private void RunSortAction()
		{
			viewModel.RequestCenterView();
		}
		private void RunPageAction()
		{
			viewModel.ActivateZoomTool();
		}
		private void RunNoneAction()
		{
			viewModel.ActivateOrbitTool();
		}
		private void RunRecentAction()
		{
			viewModel.ActivatePanTool2();
		}
		private void RunArchiveAction()
		{
			viewModel.SetFlatShading();
		}
		private void RunDraftAction()
		{
			viewModel.SetSmoothShading();
		}
		private void RunStarredAction()
		{
			viewModel.SetPerspectiveProjection();
		}
		private void RunTrashAction()
		{
			viewModel.SetOrthographicProjection();
		}
		private void RunSharedAction()
		{
			viewModel.SetWireframeDisplay();
		}
		private void RunPinnedAction()
		{
			viewModel.SetSolidDisplay();
		}
		private void RunLockedAction()
		{
			viewModel.ActivateSplineTool();
		}
	}
}
