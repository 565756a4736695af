/*
 * Routes panel input and sets the panel's control states. Each single-button click handler raises
 * one event field, and a shared mouse-up handler picks among three events by which button sent it.
 * Preview key events go straight to the controller. Preview mouse events go to the controller only
 * while none of the six buttons or ItemHost has focus. RefreshControls sets button enablement and
 * which border shows, based on isCancelled.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Geometry
{
	public partial class SettingsPanel
	{
		/// <summary>
		/// Clears isBusy2 and refreshes item visibility before the isClosing check, so those two
		/// steps happen even while closing.
		/// </summary>
		public void RefreshControls()
		{
			this.isBusy2 = false;
			this.UpdateItemVisibility();
			// While isClosing is set, buttons and borders keep whatever state they already had.
			if (this.isClosing)
			{
				return;
			}
			// Only ExpandButtonOne and the two borders depend on isCancelled; ButtonOne is
			// disabled and ExpandButtonThree enabled in both branches.
			if (this.isCancelled)
			{
				this.ExpandButtonOne.IsEnabled = true;
				this.ButtonOne.IsEnabled = false;
				this.ExpandButtonThree.IsEnabled = true;
				this.RightBorder.Visibility = Visibility.Collapsed;
				this.LeftBorder2.Visibility = Visibility.Visible;
			}
			else
			{
				this.ExpandButtonOne.IsEnabled = false;
				this.ButtonOne.IsEnabled = false;
				this.ExpandButtonThree.IsEnabled = true;
				this.RightBorder.Visibility = Visibility.Visible;
				this.LeftBorder2.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Raises dropped with this panel as sender and EventArgs.Empty, skipping it when the field
		/// is null; each click handler below raises just the event field it tests, whatever its own
		/// name suggests.
		/// </summary>
		private void OnPrevButtonClick(object sender, MouseButtonEventArgs e)
		{
			if (this.dropped != null)
			{
				this.dropped(this, EventArgs.Empty);
			}
		}

		private void OnNextButtonClick(object sender, MouseButtonEventArgs e)
		{
			if (this.layoutChanged != null)
			{
				this.layoutChanged(this, EventArgs.Empty);
			}
		}

		private void OnPlayButtonClick(object sender, MouseButtonEventArgs e)
		{
			if (this.playClickedHandler != null)
			{
				this.playClickedHandler(this, EventArgs.Empty);
			}
		}

		private void OnStopButtonClick(object sender, MouseButtonEventArgs e)
		{
			if (this.loaded != null)
			{
				this.loaded(this, EventArgs.Empty);
			}
		}

		private void OnRecordButtonClick(object sender, MouseButtonEventArgs e)
		{
			if (this.recordClickedHandler != null)
			{
				this.recordClickedHandler(this, EventArgs.Empty);
			}
		}

		private void OnMuteButtonClick(object sender, MouseButtonEventArgs e)
		{
			if (this.focusChanged != null)
			{
				this.focusChanged(this, EventArgs.Empty);
			}
		}

		private void OnAnyButtonMouseUp(object sender, MouseButtonEventArgs e)
		{
			// These three checks are separate ifs, not else-if, so a sender matching more than one
			// pair would raise each matching event in turn.
			if ((sender == this.nextButton || sender == this.playButton2) && this.exportRequested != null)
			{
				this.exportRequested(this, EventArgs.Empty);
			}
			if ((sender == this.stopButton || sender == this.playButton) && this.thumbnailReady != null)
			{
				this.thumbnailReady(this, EventArgs.Empty);
			}
			if ((sender == this.muteButton || sender == this.previousButton) && this.cacheCleared != null)
			{
				this.cacheCleared.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Key handling is passed to the controller unchanged, with no focus check, unlike the
		/// mouse handlers.
		/// </summary>
		private void OnPreviewKeyDown(object sender, KeyEventArgs e)
		{
			this.controller.HandleKeyDown(sender, e);
		}

		private void OnPreviewKeyUp(object sender, KeyEventArgs e)
		{
			this.controller.HandleKeyUp(sender, e);
		}

		private void OnFocusedPlayMouseDown(object sender, MouseButtonEventArgs e)
		{
			// Focus guard: while any of the six buttons or ItemHost has keyboard focus, the left
			// press is dropped and never reaches the controller. The release, move and
			// right-button handlers below use the same guard.
			if (this.nextButton.IsFocused || this.playButton2.IsFocused || this.stopButton.IsFocused
				|| this.playButton.IsFocused || this.muteButton.IsFocused || this.previousButton.IsFocused
				|| this.ItemHost.IsFocused)
			{
				return;
			}
			this.controller.HandleLeftButtonDown(sender, e);
		}

		private void OnFocusedStopMouseDown(object sender, MouseButtonEventArgs e)
		{
			if (this.nextButton.IsFocused || this.playButton2.IsFocused || this.stopButton.IsFocused
				|| this.playButton.IsFocused || this.muteButton.IsFocused || this.previousButton.IsFocused
				|| this.ItemHost.IsFocused)
			{
				return;
			}
			this.controller.HandleLeftButtonUp(sender, e);
		}

		private void OnPreviewMouseMove(object sender, MouseEventArgs e)
		{
			if (this.nextButton.IsFocused || this.playButton2.IsFocused || this.stopButton.IsFocused
				|| this.playButton.IsFocused || this.muteButton.IsFocused || this.previousButton.IsFocused
				|| this.ItemHost.IsFocused)
			{
				// While a guarded control has focus, each move is turned into a left-button
				// release (timestamp 0) and sent to HandleLeftButtonUp. The controller therefore
				// gets a release instead of a move on every mouse movement in that state.
				MouseButtonEventArgs buttonArgs = new MouseButtonEventArgs(e.MouseDevice, 0, MouseButton.Left);
				this.controller.HandleLeftButtonUp(sender, buttonArgs);
				return;
			}
			this.controller.HandleMouseMove(sender, e);
		}

		private void OnFocusedRecordMouseDown(object sender, MouseButtonEventArgs e)
		{
			if (this.nextButton.IsFocused || this.playButton2.IsFocused || this.stopButton.IsFocused
				|| this.playButton.IsFocused || this.muteButton.IsFocused || this.previousButton.IsFocused
				|| this.ItemHost.IsFocused)
			{
				return;
			}
			// The right-button press and release follow the same guard, going to
			// HandleRightButtonDown here and HandleRightButtonUp below.
			this.controller.HandleRightButtonDown(sender, e);
		}

		private void OnFocusedMuteMouseDown(object sender, MouseButtonEventArgs e)
		{
			if (this.nextButton.IsFocused || this.playButton2.IsFocused || this.stopButton.IsFocused
				|| this.playButton.IsFocused || this.muteButton.IsFocused || this.previousButton.IsFocused
				|| this.ItemHost.IsFocused)
			{
				return;
			}
			this.controller.HandleRightButtonUp(sender, e);
		}
	}
}
