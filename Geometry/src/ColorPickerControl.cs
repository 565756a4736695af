/*
 * Keeps a set of boolean flags in step with a shared PropertyBag2 store and with panel visibility,
 * and builds three cursors drawn in a highlight color. It also swaps three panels for alternates
 * when they would reach past the control's bottom edge. When the selected color changes, a new
 * highlightColor is computed; DetachCursors then releases the old cursors before
 * BuildChannelPanels rebuilds them, so the pair runs in that order. Mouse movement drives
 * hover-reveal of the header and controls borders and then picks a cursor from Player state. The
 * overflow check reruns after flags are stored and on every resize.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Geometry
{
	public partial class ColorPickerControl : ContentControl
	{
		/// <summary>
		/// Stores each of eight flags under its own key in PropertyBag2.Instance, then reruns the
		/// overflow check.
		/// </summary>
		public void BindVisibilityFlags()
		{
			PropertyBag2.Instance.SetValue(StringDecoder.DecodeText(1401823114), isBusy);
			PropertyBag2.Instance.SetValue(StringDecoder.DecryptString3(871139965), contentLoaded2);
			PropertyBag2.Instance.SetValue(StringDecoder.DecodeString(1390533565), gridVisible);
			PropertyBag2.Instance.SetValue(StringDecoder.DecryptString(428063044), isFullscreen);
			PropertyBag2.Instance.SetValue(StringDecoder.DecryptString2(920046844), isBlueCollapsed);
			PropertyBag2.Instance.SetValue(StringDecoder.DecodeText(1401823115), isAlphaCollapsed);
			PropertyBag2.Instance.SetValue(StringDecoder.DecryptString3(871139964), isDirty);
			PropertyBag2.Instance.SetValue(StringDecoder.DecodeString(1390533564), isPlaying);
			UpdatePanelLayout();
		}

		/// <summary>
		/// Each of these helpers ties one flag to one panel in reverse: true collapses the panel,
		/// false shows it.
		/// </summary>
		private void UpdateHexVisibility()
		{
			ThumbnailPanel.Visibility = !gridVisible ? Visibility.Visible : Visibility.Collapsed;
		}

		private void UpdateHsvVisibility()
		{
			hsvPanel.Visibility = !isFullscreen ? Visibility.Visible : Visibility.Collapsed;
		}

		private void UpdateHslVisibility()
		{
			hueStripPanel.Visibility = !isBlueCollapsed ? Visibility.Visible : Visibility.Collapsed;
		}

		private void UpdateHueVisibility()
		{
			overlayPanelF.Visibility = !isAlphaCollapsed ? Visibility.Visible : Visibility.Collapsed;
		}

		private void UpdateSaturationVisibility()
		{
			greenChannelPanel.Visibility = !isDirty ? Visibility.Visible : Visibility.Collapsed;
		}

		private void UpdateBlueVisibility()
		{
			LayoutPanel.Visibility = !isPlaying ? Visibility.Visible : Visibility.Collapsed;
		}

		/// <summary>
		/// For each of three Grid resources, strokes its shapes with the current highlightColor,
		/// invalidates it so the new stroke is drawn, and turns it into a cursor, passing 8 and 8
		/// to CursorHelper.FromElement. At the end cursorHand becomes the active cursor.
		/// </summary>
		private void BuildChannelPanels()
		{
			Grid grid = (Grid)Resources[StringDecoder.DecryptString(428063045)];
			ApplyBrushToShapes(grid.Children);
			grid.InvalidateVisual();
			handCursor = CursorHelper.FromElement(grid, 8, 8);

			grid = (Grid)Resources[StringDecoder.DecodeString(1390533567)];
			ApplyBrushToShapes(grid.Children);
			grid.InvalidateVisual();
			arrowCursor = CursorHelper.FromElement(grid, 8, 8);

			grid = (Grid)Resources[StringDecoder.DecryptString3(871139955)];
			ApplyBrushToShapes(grid.Children);
			grid.InvalidateVisual();
			cursorHand = CursorHelper.FromElement(grid, 8, 8);

			Cursor = cursorHand;
		}

		/// <summary>
		/// All shapes share one brush. Only direct children that are Shape get the stroke; other
		/// elements are skipped and not searched inside.
		/// </summary>
		private void ApplyBrushToShapes(UIElementCollection children)
		{
			SolidColorBrush brush = new SolidColorBrush(highlightColor);
			foreach (UIElement child in children)
			{
				Shape shape = child as Shape;
				if (shape != null)
					shape.Stroke = brush;
			}
		}

		/// <summary>
		/// Cursor is switched to another value first, so none of the three cursors being released
		/// is still the control's cursor.
		/// </summary>
		private void DetachCursors()
		{
			Cursor = ViewportControl.GetDefaultProxy(190, 130);
			CursorHelper.Release(handCursor);
			CursorHelper.Release(arrowCursor);
			CursorHelper.Release(cursorHand);
		}

		/// <summary>
		/// When the current color equals the default, highlightColor becomes an inverted color,
		/// each channel being 255 minus a source value (a green of 40 gives 215); otherwise it is
		/// black.
		/// </summary>
		private void OnSelectedColorChanged(object sender, EventArgs e)
		{
			Color previous = highlightColor;
			if (Player.GetCurrentColor() == Player.GetDefaultColor())
			{
				Color background = Player.GetCurrentColor();
				byte red = (byte)(255 - ColorBrushList.GetColorChannel(ref background, 142, 206));
				byte green = (byte)(255 - Player.GetCurrentColor().G);
				// The color is read again because the previous GetColorChannel call took it by
				// ref.
				background = Player.GetCurrentColor();
				byte blue = (byte)(255 - ColorBrushList.GetColorChannel(ref background, 43, 106));
				highlightColor = Color.FromRgb(red, green, blue);
			}
			else
			{
				highlightColor = Colors.Black;
			}
			// Cursors are released and rebuilt only when the highlight actually changed.
			if (previous != highlightColor)
			{
				DetachCursors();
				BuildChannelPanels();
			}
		}

		/// <summary>
		/// historyPanel is shown when any one of the five listed elements is visible, and collapsed
		/// otherwise.
		/// </summary>
		private void UpdateControlVisibility2()
		{
			Visibility visibility = Visibility.Collapsed;
			if (DetailsPanel.Visibility == Visibility.Visible
				|| DetailsBorder.Visibility == Visibility.Visible
				|| PrevButton.Visibility == Visibility.Visible
				|| SettingsPanel.Visibility == Visibility.Visible
				|| SettingsBorder.Visibility == Visibility.Visible)
			{
				visibility = Visibility.Visible;
			}
			historyPanel.Visibility = visibility;
			// NextButton is enabled only while something is selected; with no scene node it is
			// left as it was.
			if (Player.GetSceneNode() != null)
				NextButton.IsEnabled = Player.GetSceneNode().Selected.Count > 0;
		}

		/// <summary>
		/// isExpanded makes repeated calls do nothing until RestoreChannelToggles clears it.
		/// </summary>
		public void CollapseChannelToggles()
		{
			if (isExpanded)
				return;
			isExpanded = true;
			overlayToggleC5.Visibility = Visibility.Collapsed;
			hsvToggle.Visibility = Visibility.Collapsed;
			hexToggle.Visibility = Visibility.Collapsed;
			hueToggle.Visibility = Visibility.Collapsed;
			hslToggle.Visibility = Visibility.Collapsed;
		}

		public void RestoreChannelToggles()
		{
			if (!isExpanded)
				return;
			isExpanded = false;
			overlayToggleC5.Visibility = Visibility.Visible;
			hsvToggle.Visibility = Visibility.Visible;
			hueToggle.Visibility = Visibility.Visible;
			hslToggle.Visibility = Visibility.Visible;
			// Unlike the other four toggles, hexToggle comes back only when hasPendingRedraw is
			// set.
			hexToggle.Visibility = hasPendingRedraw ? Visibility.Visible : Visibility.Collapsed;
		}

		protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
		{
			Player.SetAxisVisible(true);
			base.OnRenderSizeChanged(sizeInfo);
			layoutTracker.OnSizeChanged(sizeInfo);
			UpdatePanelLayout();
		}

		/// <summary>
		/// Compares each panel's bottom edge, in screen coordinates, with the control's bottom
		/// edge. With origin.Y 100 and ActualHeight 500, a panel ending at 620 is past 600, so its
		/// border collapses and the alternate panel is shown.
		/// </summary>
		private void UpdatePanelLayout()
		{
			try
			{
				Point origin = PointToScreen(new Point(0d, 0d));
				Point bottom = hsvPanel.PointToScreen(new Point(0d, hsvPanel.ActualHeight));
				if (bottom.Y > ActualHeight + origin.Y)
				{
					OverlayBorder.Visibility = Visibility.Collapsed;
					group1Panel.Visibility = Visibility.Visible;
				}
				else
				{
					OverlayBorder.Visibility = Visibility.Visible;
					group1Panel.Visibility = Visibility.Collapsed;
				}

				bottom = hueStripPanel.PointToScreen(new Point(0d, hueStripPanel.ActualHeight));
				if (bottom.Y > ActualHeight + origin.Y)
				{
					hslBorder.Visibility = Visibility.Collapsed;
					hslPanel.Visibility = Visibility.Visible;
				}
				else
				{
					hslBorder.Visibility = Visibility.Visible;
					hslPanel.Visibility = Visibility.Collapsed;
				}

				bottom = overlayPanelF.PointToScreen(new Point(0d, overlayPanelF.ActualHeight));
				if (bottom.Y > ActualHeight + origin.Y)
				{
					overlayBorderC.Visibility = Visibility.Collapsed;
					memoryPanel.Visibility = Visibility.Visible;
				}
				else
				{
					overlayBorderC.Visibility = Visibility.Visible;
					memoryPanel.Visibility = Visibility.Collapsed;
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Releases the cursors, then starts the tracker's rendering.
		/// </summary>
		public void RefreshLayout()
		{
			DetachCursors();
			layoutTracker.StartRendering();
		}

		private void OnOverlayMouseDown(object sender, MouseButtonEventArgs e)
		{
			// With isBusy false, OnMouseMove no longer changes ControlsBorder.
			isBusy = false;
			BindVisibilityFlags();
		}

		/// <summary>
		/// Each toggle handler flips one setting by writing back the negation of its current value.
		/// </summary>
		private void OnRgbToggleClick(object sender, MouseButtonEventArgs e)
		{
			SetGridVisible(!GridVisible());
		}

		private void OnHsvToggleClick(object sender, MouseButtonEventArgs e)
		{
			SetRulersVisible(!RulersVisible());
		}

		private void OnHslToggleClick(object sender, MouseButtonEventArgs e)
		{
			SetSnapEnabled(!SnapEnabled());
		}

		private void OnHueStripToggleClick(object sender, MouseButtonEventArgs e)
		{
			SetZoomEnabled(!ZoomEnabled());
		}

		private void OnSaturationToggleClick(object sender, MouseButtonEventArgs e)
		{
			SetPanEnabled(!PanEnabled());
		}

		private void OnPreviewToggleClick(object sender, MouseButtonEventArgs e)
		{
			SetLocked(!Locked());
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			// AutoPlayToggle is shown only when the scene node, cast to CurvePathBuilder, exists
			// and has queued items.
			CurvePathBuilder builder = (CurvePathBuilder)(object)Player.GetSceneNode();
			AutoPlayToggle.Visibility = builder != null && builder.GetQueuedItems().Count > 0 ? Visibility.Visible : Visibility.Collapsed;
			UpdateSummaryText();

			// Auto-hide of HeaderBorder runs only when contentLoaded2 is set or the border is
			// already hidden.
			if (contentLoaded2 || HeaderBorder.Visibility == Visibility.Hidden)
			{
				if (HeaderBorder.Visibility == Visibility.Visible)
				{
					Point position = e.GetPosition(this);
					// With ActualWidth 800 and a third column 200 wide, the header hides once the
					// pointer is left of X 600; it reappears within 20 pixels of the right edge.
					GridLength width = rootGrid.ColumnDefinitions[2].Width;
					if (position.X < ActualWidth - width.Value)
						HeaderBorder.Visibility = Visibility.Hidden;
				}
				else
				{
					Point position = e.GetPosition(this);
					if (position.X > ActualWidth - 20d)
						HeaderBorder.Visibility = Visibility.Visible;
				}
			}

			// While isBusy, ControlsBorder appears only in the top 40 pixels and left of the
			// header's width.
			if (isBusy)
			{
				Point position = e.GetPosition(this);
				if (position.Y < 40d && position.X < ActualWidth - HeaderBorder.ActualWidth)
					ControlsBorder.Visibility = Visibility.Visible;
				else
					ControlsBorder.Visibility = Visibility.Hidden;
			}
			UpdateCursor();
		}

		protected override void OnMouseDown(MouseButtonEventArgs e)
		{
			base.OnMouseDown(e);
		}

		protected override void OnMouseUp(MouseButtonEventArgs e)
		{
			base.OnMouseUp(e);
			UpdateSummaryText();
			UpdateCursor();
		}

		private void OnEyedropperMouseDown(object sender, MouseEventArgs e)
		{
			// Saves the current cursor so the mouse-up handler can put it back, and marks
			// eyedropping so UpdateCursor leaves the cursor alone.
			waitCursor = Cursor;
			Cursor = ViewportControl.GetDefaultProxy(950, 906);
			isNotEyedropping = false;
			isEyedropping = true;
		}

		private void OnEyedropperMouseUp(object sender, MouseEventArgs e)
		{
			Cursor = waitCursor;
			isNotEyedropping = true;
			isEyedropping = false;
			UpdateCursor();
		}

		private void OnSwatchMouseMove(object sender, MouseEventArgs e)
		{
		}

		/// <summary>
		/// Order of precedence: eyedropping keeps the cursor as it is, wireframe gives cursorHand,
		/// an active tool with lighting off gives handCursor, and anything else gives arrowCursor.
		/// </summary>
		private void UpdateCursor()
		{
			if (isEyedropping)
				return;
			if (Player.GetIsWireframe())
			{
				Cursor = cursorHand;
				return;
			}
			if (Player.IsToolActive() && !Player.GetIsLightingOn())
				Cursor = handCursor;
			else
				Cursor = arrowCursor;
		}

		private void OnRedPanelMouseLeave(object sender, MouseEventArgs e)
		{
			ControlsPanel.Opacity = 1d;
		}

		private void OnRedPanelMouseEnter(object sender, MouseEventArgs e)
		{
			// Hover opacity is read from PropertyBag2, falling back to 0.7; leaving the panel
			// restores full opacity.
			ControlsPanel.Opacity = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecryptString(428063098), 0.7);
		}

		private void OnGreenPanelMouseLeave(object sender, MouseEventArgs e)
		{
			alphaPanel.Opacity = 1d;
		}

		private void OnGreenPanelMouseEnter(object sender, MouseEventArgs e)
		{
			alphaPanel.Opacity = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecodeText(1401823116), 0.7);
		}
	}
}
