/*
 * Event handlers for the settings panel's buttons, toggles and text boxes. Button and toggle
 * clicks first try to take instanceMutex within 50 ms. On success they update the panel and raise
 * one of its events. On timeout the start and stop handlers do nothing, while the toggle handlers
 * invert a toggle's IsChecked. Key handlers evaluate a box's text inside an
 * AppPaths.BeginEdit/EndEdit pair and write the result either to a component of the controller's
 * model or to a value stored through FontFactory.Api.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Geometry
{
	public partial class SettingsPanel : System.Windows.Controls.ContentControl, System.Windows.Markup.IComponentConnector
	{
		/// <summary>
		/// Acts only if instanceMutex is obtained within 50 ms; otherwise the click is dropped with
		/// no change. Both expand buttons are disabled and ButtonOne enabled before the selection
		/// event is raised, so listeners already see the panel in that state.
		/// </summary>
		private void HandleStartClick(object sender, RoutedEventArgs e)
		{
			if (!this.instanceMutex.WaitOne(50))
			{
				return;
			}
			this.ExpandButtonThree.IsEnabled = false;
			this.ExpandButtonOne.IsEnabled = false;
			this.ButtonOne.IsEnabled = true;
			this.OnSelectionChanged(EventArgs.Empty);
			this.instanceMutex.ReleaseMutex();
		}

		/// <summary>
		/// Makes the same panel changes as HandleStartClick but raises the mode-changed event
		/// instead.
		/// </summary>
		private void HandleStopClick(object sender, RoutedEventArgs e)
		{
			if (!this.instanceMutex.WaitOne(50))
			{
				return;
			}
			this.ExpandButtonThree.IsEnabled = false;
			this.ExpandButtonOne.IsEnabled = false;
			this.ButtonOne.IsEnabled = true;
			this.OnModeChanged(EventArgs.Empty);
			this.instanceMutex.ReleaseMutex();
		}

		/// <summary>
		/// With the mutex taken within 50 ms, refreshes Initializer and raises the error event
		/// while still holding it. On timeout it instead inverts ItemToggleOne.IsChecked and
		/// refreshes; because IsChecked is bool?, a null state stays null after the negation.
		/// </summary>
		private void ToggleFirstClick(object sender, RoutedEventArgs e)
		{
			if (this.instanceMutex.WaitOne(50))
			{
				Initializer.Refresh();
				this.OnErrorRaised(EventArgs.Empty);
				this.instanceMutex.ReleaseMutex();
				return;
			}
			this.ItemToggleOne.IsChecked = !this.ItemToggleOne.IsChecked;
			Initializer.Refresh();
		}

		/// <summary>
		/// Same pattern as ToggleFirstClick, for ItemToggleTwo and the status-changed event.
		/// </summary>
		private void ToggleSecondClick(object sender, RoutedEventArgs e)
		{
			if (this.instanceMutex.WaitOne(50))
			{
				Initializer.Refresh();
				this.OnStatusChanged(EventArgs.Empty);
				this.instanceMutex.ReleaseMutex();
				return;
			}
			this.ItemToggleTwo.IsChecked = !this.ItemToggleTwo.IsChecked;
			Initializer.Refresh();
		}

		/// <summary>
		/// Same pattern, for ItemToggleThree and the closing event.
		/// </summary>
		private void ToggleThirdClick(object sender, RoutedEventArgs e)
		{
			if (this.instanceMutex.WaitOne(50))
			{
				Initializer.Refresh();
				this.OnClosing(EventArgs.Empty);
				this.instanceMutex.ReleaseMutex();
				return;
			}
			this.ItemToggleThree.IsChecked = !this.ItemToggleThree.IsChecked;
			Initializer.Refresh();
		}

		/// <summary>
		/// Same pattern, but invokes the itemMoved delegate directly after a null check, so nothing
		/// is raised when no handler is attached.
		/// </summary>
		private void ToggleThirdRaiseClick(object sender, RoutedEventArgs e)
		{
			if (this.instanceMutex.WaitOne(50))
			{
				Initializer.Refresh();
				if (this.itemMoved != null)
				{
					this.itemMoved(this, EventArgs.Empty);
				}
				this.instanceMutex.ReleaseMutex();
				return;
			}
			this.ItemToggleThree.IsChecked = !this.ItemToggleThree.IsChecked;
			Initializer.Refresh();
		}

		/// <summary>
		/// On timeout this inverts ItemToggleThree, as ToggleThirdClick does; on success it invokes
		/// itemAdded if set.
		/// </summary>
		private void ToggleFourthClick(object sender, RoutedEventArgs e)
		{
			if (this.instanceMutex.WaitOne(50))
			{
				Initializer.Refresh();
				if (this.itemAdded != null)
				{
					this.itemAdded(this, EventArgs.Empty);
				}
				this.instanceMutex.ReleaseMutex();
				return;
			}
			this.ItemToggleThree.IsChecked = !this.ItemToggleThree.IsChecked;
			Initializer.Refresh();
		}

		/// <summary>
		/// On timeout this also inverts ItemToggleThree; on success it invokes itemRemoved if set.
		/// </summary>
		private void ToggleFifthClick(object sender, RoutedEventArgs e)
		{
			if (this.instanceMutex.WaitOne(50))
			{
				Initializer.Refresh();
				if (this.itemRemoved != null)
				{
					this.itemRemoved(this, EventArgs.Empty);
				}
				this.instanceMutex.ReleaseMutex();
				return;
			}
			this.ItemToggleThree.IsChecked = !this.ItemToggleThree.IsChecked;
			Initializer.Refresh();
		}

		/// <summary>
		/// Unlike the toggle handlers, a timeout here changes nothing; on success it refreshes and
		/// invokes itemUpdated if set.
		/// </summary>
		private void CloseFirstClick(object sender, RoutedEventArgs e)
		{
			if (this.instanceMutex.WaitOne(50))
			{
				Initializer.Refresh();
				if (this.itemUpdated != null)
				{
					this.itemUpdated(this, EventArgs.Empty);
				}
				this.instanceMutex.ReleaseMutex();
			}
		}

		/// <summary>
		/// Same as CloseFirstClick, invoking dragStarted.
		/// </summary>
		private void CloseSecondClick(object sender, RoutedEventArgs e)
		{
			if (this.instanceMutex.WaitOne(50))
			{
				Initializer.Refresh();
				if (this.dragStarted != null)
				{
					this.dragStarted(this, EventArgs.Empty);
				}
				this.instanceMutex.ReleaseMutex();
			}
		}

		/// <summary>
		/// Same as CloseFirstClick, invoking dragEnded.
		/// </summary>
		private void CloseThirdClick(object sender, RoutedEventArgs e)
		{
			if (this.instanceMutex.WaitOne(50))
			{
				Initializer.Refresh();
				if (this.dragEnded != null)
				{
					this.dragEnded(this, EventArgs.Empty);
				}
				this.instanceMutex.ReleaseMutex();
			}
		}

		/// <summary>
		/// Acts only on Return. Before evaluation, one decoded string in the text is replaced with
		/// another, and 0.0 is passed as Evaluate's second argument. The result is unboxed to
		/// double, so Evaluate must return a boxed double or the cast throws. The value becomes
		/// component 0 of the model.
		/// </summary>
		private void HandleFirstKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (e.Key != System.Windows.Input.Key.Return)
			{
				return;
			}
			AppPaths.BeginEdit(false);
			try
			{
				double value = (double)ValueConverter2.Evaluate(this.inputA.Text.Replace(StringDecoder.DecodeString4(877433970), StringDecoder.ResolveString2(2082973917)), 0.0);
				((ModelView)this.controller.Model).Model.SetComponent(0, value);
			}
			finally
			{
				// The finally block pairs EndEdit with BeginEdit even when Evaluate or
				// SetComponent throws; the exception still propagates, and Focus is then skipped.
				AppPaths.EndEdit(false);
			}
			// Moves keyboard focus to the panel, off the text box.
			this.Focus();
		}

		/// <summary>
		/// Has no body, so the click has no effect.
		/// </summary>
		private void NoOpFirstClick(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// Same as HandleFirstKeyDown, reading heightBox into component 1.
		/// </summary>
		private void HandleSecondKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (e.Key != System.Windows.Input.Key.Return)
			{
				return;
			}
			AppPaths.BeginEdit(false);
			try
			{
				double value = (double)ValueConverter2.Evaluate(this.heightBox.Text.Replace(StringDecoder.DecodeString3(1419167493), StringDecoder.ResolveString(1296867272)), 0.0);
				((ModelView)this.controller.Model).Model.SetComponent(1, value);
			}
			finally
			{
				AppPaths.EndEdit(false);
			}
			this.Focus();
		}

		private void NoOpSecondClick(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// Same as HandleFirstKeyDown, reading depthBox into component 2.
		/// </summary>
		private void HandleThirdKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (e.Key != System.Windows.Input.Key.Return)
			{
				return;
			}
			AppPaths.BeginEdit(false);
			try
			{
				double value = (double)ValueConverter2.Evaluate(this.depthBox.Text.Replace(StringDecoder.DecodeString2(673209816), StringDecoder.DecodeString(1266591488)), 0.0);
				((ModelView)this.controller.Model).Model.SetComponent(2, value);
			}
			finally
			{
				AppPaths.EndEdit(false);
			}
			this.Focus();
		}

		private void NoOpThirdClick(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// Return commits opacityBox through CommitFirstValue2. Escape discards the typed text by
		/// reloading the stored double. Other keys pass through untouched.
		/// </summary>
		private void HandleFourthKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (e.Key == System.Windows.Input.Key.Return)
			{
				this.CommitFirstValue2(sender, e);
				this.Focus();
				return;
			}
			if (e.Key == System.Windows.Input.Key.Escape)
			{
				double storedValue = FontFactory.Api.GetDouble(StringDecoder.ResolveString2(2082974191));
				this.opacityBox.Text = storedValue.ToString();
				this.Focus();
			}
		}

		/// <summary>
		/// EndEdit runs before SetValue, so the edit bracket covers only the evaluation. The
		/// finally block always rewrites the box from the stored double, so the box shows what the
		/// store holds whether or not the write succeeded. For example, text that fails to evaluate
		/// leaves the previous stored value displayed while the exception propagates to the key
		/// handler.
		/// </summary>
		private void CommitFirstValue2(object sender, RoutedEventArgs e)
		{
			try
			{
				AppPaths.BeginEdit(false);
				object enteredValue = ValueConverter2.Evaluate(this.opacityBox.Text.Replace(StringDecoder.ResolveString3(1195819684), StringDecoder.DecryptString(65597226)), 0.0);
				AppPaths.EndEdit(false);
				// The evaluated object is passed on uncast, unlike the model handlers, which unbox
				// to double.
				FontFactory.Api.SetValue(StringDecoder.DecodeString2(673209727), enteredValue);
			}
			finally
			{
				double storedValue = FontFactory.Api.GetDouble(StringDecoder.ResolveString3(1195819938));
				this.opacityBox.Text = storedValue.ToString();
			}
		}

		/// <summary>
		/// Same Return and Escape handling as HandleFourthKeyDown, for blurBox.
		/// </summary>
		private void HandleFifthKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (e.Key == System.Windows.Input.Key.Return)
			{
				this.CommitSecondValue2(sender, e);
				this.Focus();
				return;
			}
			if (e.Key == System.Windows.Input.Key.Escape)
			{
				double storedValue = FontFactory.Api.GetDouble(StringDecoder.ResolveString(1296867118));
				this.blurBox.Text = storedValue.ToString();
				this.Focus();
			}
		}

		/// <summary>
		/// Same commit-then-reload sequence as CommitFirstValue2, applied to blurBox.
		/// </summary>
		private void CommitSecondValue2(object sender, RoutedEventArgs e)
		{
			try
			{
				AppPaths.BeginEdit(false);
				object enteredValue = ValueConverter2.Evaluate(this.blurBox.Text.Replace(StringDecoder.DecodeString4(877433970), StringDecoder.ResolveString2(2082973917)), 0.0);
				AppPaths.EndEdit(false);
				FontFactory.Api.SetValue(StringDecoder.DecodeString5(1122166113), enteredValue);
			}
			finally
			{
				double storedValue = FontFactory.Api.GetDouble(StringDecoder.DecodeString4(877434148));
				this.blurBox.Text = storedValue.ToString();
			}
		}

		/// <summary>
		/// Same Return and Escape handling as HandleFourthKeyDown, for outputC.
		/// </summary>
		private void HandleSixthKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (e.Key == System.Windows.Input.Key.Return)
			{
				this.CommitThirdValue2(sender, e);
				this.Focus();
				return;
			}
			if (e.Key == System.Windows.Input.Key.Escape)
			{
				double storedValue = FontFactory.Api.GetDouble(StringDecoder.DecodeString(1266591503));
				this.outputC.Text = storedValue.ToString();
				this.Focus();
			}
		}

		/// <summary>
		/// Same commit-then-reload sequence as CommitFirstValue2, applied to outputC.
		/// </summary>
		private void CommitThirdValue2(object sender, RoutedEventArgs e)
		{
			try
			{
				AppPaths.BeginEdit(false);
				object enteredValue = ValueConverter2.Evaluate(this.outputC.Text.Replace(StringDecoder.DecodeString3(1419167493), StringDecoder.ResolveString(1296867272)), 0.0);
				AppPaths.EndEdit(false);
				FontFactory.Api.SetValue(StringDecoder.ResolveString3(1195819941), enteredValue);
			}
			finally
			{
				double storedValue = FontFactory.Api.GetDouble(StringDecoder.DecodeString3(1419167628));
				this.outputC.Text = storedValue.ToString();
			}
		}
	}
}
