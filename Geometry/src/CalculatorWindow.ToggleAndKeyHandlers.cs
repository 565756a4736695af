/*
 * Handles clicks on the calculator window's toggles and Return/Escape keys in its numeric text
 * boxes. Each toggle handler calls ElementSearch.WaitForHandle on the shared mutex gate with 50.
 * If that succeeds, it pumps the dispatcher, raises one notification and then releases gate. If it
 * fails, several handlers flip a toggle's IsChecked back. On Return, a box's text is converted to
 * a double and either written into a SurfacePlot data source slot or stored in
 * PropertyBag2.Instance. ParseScope.Begin and ParseScope.End bracket each conversion.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Geometry
{
    public partial class CalculatorWindow
    {
        private void HandleStart(object sender, RoutedEventArgs e)
        {
            // If the wait fails, the start click does nothing: no buttons change and OnLoaded is
            // not raised.
            if (!ElementSearch.WaitForHandle(this.gate, 50, 92, 7))
                return;
            // MemoryRecall and Apply are disabled and MemoryClear enabled before OnLoaded runs, so
            // listeners already see the new button states while gate is still held.
            ControlState.SetEnabled(this.MemoryRecallButton, false, 376, 356);
            ControlState.SetEnabled(this.ApplyButton, false, 786, 782);
            this.MemoryClearButton.IsEnabled = true;
            this.OnLoaded(EventArgs.Empty);
            // gate is released directly here, while most toggle handlers below release it through
            // PromptShape.ReleaseLock.
            this.gate.ReleaseMutex();
        }

        private void HandleAutoToggle(object sender, RoutedEventArgs e)
        {
            if (!ElementSearch.WaitForHandle(this.gate, 50, 886, 813))
            {
                // When gate can't be had, the click is undone by negating GridToggle.IsChecked; as
                // a bool?, true becomes false and null stays null.
                this.GridToggle.IsChecked = !this.GridToggle.IsChecked;
                // DoEvents lets the reverted check state reach the screen before returning.
                DispatcherPump.DoEvents();
                return;
            }
            // The dispatcher is pumped before OnSaved, so queued UI work from the click finishes
            // first.
            DispatcherPump.DoEvents();
            this.OnSaved(EventArgs.Empty);
            PromptShape.ReleaseLock(this.gate, 46, 62);
        }

        private void HandleLockToggle(object sender, RoutedEventArgs e)
        {
            if (!ElementSearch.WaitForHandle(this.gate, 50, 980, 911))
            {
                // This handler reverts DegreeToggle, not the toggle named in its own method name.
                this.DegreeToggle.IsChecked = !this.DegreeToggle.IsChecked;
                DispatcherPump.DoEvents();
                return;
            }
            DispatcherPump.DoEvents();
            this.OnCancelled(EventArgs.Empty);
            PromptShape.ReleaseLock(this.gate, 725, 709);
        }

        private void HandleExpandToggle(object sender, RoutedEventArgs e)
        {
            if (!ElementSearch.WaitForHandle(this.gate, 50, 866, 825))
            {
                // Expand, Three, One and Two all revert MuteToggle on a failed wait, whichever
                // toggle raised the event.
                this.MuteToggle.IsChecked = !this.MuteToggle.IsChecked;
                DispatcherPump.DoEvents();
                return;
            }
            DispatcherPump.DoEvents();
            this.OnCompleted(EventArgs.Empty);
            PromptShape.ReleaseLock(this.gate, 561, 545);
        }

        private void HandleThreeToggle(object sender, RoutedEventArgs e)
        {
            if (!ElementSearch.WaitForHandle(this.gate, 50, 106, 49))
            {
                this.MuteToggle.IsChecked = !this.MuteToggle.IsChecked;
                DispatcherPump.DoEvents();
                return;
            }
            DispatcherPump.DoEvents();
            // The event field is checked for null, so MillTool.InvokeEvent runs only when there is
            // at least one subscriber.
            if (this.resized != null)
                MillTool.InvokeEvent(this.resized, this, EventArgs.Empty, 888, 872);
            PromptShape.ReleaseLock(this.gate, 197, 213);
        }

        private void HandleOneToggle(object sender, RoutedEventArgs e)
        {
            if (!ElementSearch.WaitForHandle(this.gate, 50, 235, 176))
            {
                this.MuteToggle.IsChecked = !this.MuteToggle.IsChecked;
                DispatcherPump.DoEvents();
                return;
            }
            DispatcherPump.DoEvents();
            // muteRequested follows the same pattern: no subscribers means nothing is raised, but
            // gate is still released.
            if (this.muteRequested != null)
                MillTool.InvokeEvent(this.muteRequested, this, EventArgs.Empty, 153, 137);
            PromptShape.ReleaseLock(this.gate, 138, 154);
        }

        private void HandleTwoToggle(object sender, RoutedEventArgs e)
        {
            if (!ElementSearch.WaitForHandle(this.gate, 50, 1003, 944))
            {
                this.MuteToggle.IsChecked = !this.MuteToggle.IsChecked;
                DispatcherPump.DoEvents();
                return;
            }
            DispatcherPump.DoEvents();
            // Raises closed while gate is held; a subscriber that waits on gate from another
            // thread must wait until ReleaseLock below.
            if (this.closed != null)
                MillTool.InvokeEvent(this.closed, this, EventArgs.Empty, 240, 224);
            PromptShape.ReleaseLock(this.gate, 694, 678);
        }

        private void HandleFourToggle(object sender, RoutedEventArgs e)
        {
            // Unlike the reverting handlers, a failed wait here just returns, so the toggle keeps
            // the state the click gave it.
            if (!ElementSearch.WaitForHandle(this.gate, 50, 270, 341))
                return;
            DispatcherPump.DoEvents();
            // fiveChanged and blurred below follow this same shape: wait, pump, raise if
            // subscribed, then ReleaseMutex.
            if (this.fourChanged != null)
                MillTool.InvokeEvent(this.fourChanged, this, EventArgs.Empty, 580, 596);
            this.gate.ReleaseMutex();
        }

        private void HandleFiveToggle(object sender, RoutedEventArgs e)
        {
            if (!ElementSearch.WaitForHandle(this.gate, 50, 536, 579))
                return;
            DispatcherPump.DoEvents();
            if (this.fiveChanged != null)
                MillTool.InvokeEvent(this.fiveChanged, this, EventArgs.Empty, 957, 941);
            this.gate.ReleaseMutex();
        }

        private void HandleSixToggle(object sender, RoutedEventArgs e)
        {
            if (!ElementSearch.WaitForHandle(this.gate, 50, 604, 519))
                return;
            DispatcherPump.DoEvents();
            if (this.blurred != null)
                MillTool.InvokeEvent(this.blurred, this, EventArgs.Empty, 707, 723);
            this.gate.ReleaseMutex();
        }

        private void HandleFirstBoxKeyDown(object sender, KeyEventArgs e)
        {
            // Only Return commits the box; any other key leaves the text and the plot unchanged.
            if (SimulatedPortB.GetPressedKey(e, 818, 773) != Key.Return)
                return;
            ParseScope.Begin(false);
            try
            {
                double value = ValueConverter.ToDouble(TextRendererBase.ReplaceText(SimulatedPortB.GetTextBoxText(this.RateInput, 514, 609), StringDecoder.DecodeString2(417595511), StringDecoder.DecodeText(1401822872), 954, 969), 0d);
                // Precondition: the controller's Renderer must be a SurfacePlot, because the as
                // cast yields null for any other renderer type.
                SurfacePlot plot = this.controller.Renderer as SurfacePlot;
                // RateInput writes slot 0; StartInput and EndInput below write slots 1 and 2 of
                // the same data source.
                plot.DataSource().SetComponent(0, value);
            }
            finally
            {
                // The finally block pairs End with Begin even when conversion or SetComponent
                // throws.
                ParseScope.End(false);
            }
            // Focus moves back to the window, but only if no exception occurred above.
            this.Focus();
        }

        private void HandleClearClick(object sender, RoutedEventArgs e)
        {
        }

        private void HandleSecondBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (SimulatedPortB.GetPressedKey(e, 749, 730) != Key.Return)
                return;
            ParseScope.Begin(false);
            try
            {
                // Same conversion as the first box, but it uses a different pair of decoded
                // replacement strings.
                double value = ValueConverter.ToDouble(TextRendererBase.ReplaceText(SimulatedPortB.GetTextBoxText(this.StartInput, 786, 881), StringDecoder.DecodeString3(1596659436), StringDecoder.DecodeString(1390533478), 846, 829), 0d);
                SurfacePlot plot = this.controller.Renderer as SurfacePlot;
                plot.DataSource().SetComponent(1, value);
            }
            finally
            {
                ParseScope.End(false);
            }
            this.Focus();
        }

        private void HandleSecondClick(object sender, RoutedEventArgs e)
        {
        }

        private void HandleThirdBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (SimulatedPortB.GetPressedKey(e, 560, 519) != Key.Return)
                return;
            ParseScope.Begin(false);
            try
            {
                // EndInput uses its own replacement pair through the DecryptString4 and
                // DecryptString2 overloads.
                double value = ValueConverter.ToDouble(TextRendererBase.ReplaceText(SimulatedPortB.GetTextBoxText(this.EndInput, 775, 868), StringDecoder.DecryptString4(1188681648), StringDecoder.DecryptString2(920046649), 720, 675), 0d);
                SurfacePlot plot = this.controller.Renderer as SurfacePlot;
                plot.DataSource().SetComponent(2, value);
            }
            finally
            {
                ParseScope.End(false);
            }
            this.Focus();
        }

        private void HandleThirdClick(object sender, RoutedEventArgs e)
        {
        }

        private void HandleOpacityKeyDown(object sender, KeyEventArgs e)
        {
            // Return and Escape are tested separately, each with its own GetPressedKey call.
            if (SimulatedPortB.GetPressedKey(e, 377, 334) == Key.Return)
            {
                // The KeyEventArgs is passed as the RoutedEventArgs that LoadOpacity expects.
                this.LoadOpacity(sender, e);
                this.Focus();
            }
            if (SimulatedPortB.GetPressedKey(e, 834, 885) == Key.Escape)
            {
                // Escape drops the typed text and reloads GainInput from the value stored in
                // PropertyBag2.Instance.
                this.GainInput.Text = PropertyBag2.Instance.GetDouble(StringDecoder.DecodeText(1401823107)).ToString();
                this.Focus();
            }
        }

        private void LoadOpacity(object sender, RoutedEventArgs e)
        {
            try
            {
                // Begin sits inside the try; End is reached only when conversion succeeds, because
                // it is not in the finally.
                ParseScope.Begin(false);
                double value = ValueConverter.ToDouble(TextRendererBase.ReplaceText(SimulatedPortB.GetTextBoxText(this.GainInput, 506, 409), StringDecoder.DecodeString4(978986870), StringDecoder.DecryptString(428062870), 758, 645), 0d);
                ParseScope.End(false);
                // The converted value is stored first, and only then is the box refreshed from the
                // store.
                PropertyBag2.Instance.SetValue(StringDecoder.DecryptString4(1188681053), value);
            }
            finally
            {
                // Whether conversion succeeded or threw, the box is rewritten from GetDouble and
                // formatted with the current culture; a stored 2.5 shows as "2.5" under
                // invariant-style formatting.
                this.GainInput.Text = PropertyBag2.Instance.GetDouble(StringDecoder.DecodeString4(978986617)).ToString();
            }
        }

        private void HandleHeightKeyDown(object sender, KeyEventArgs e)
        {
            if (SimulatedPortB.GetPressedKey(e, 79, 120) == Key.Return)
            {
                this.LoadHeight(sender, e);
                this.Focus();
            }
            if (SimulatedPortB.GetPressedKey(e, 501, 450) == Key.Escape)
            {
                this.OffsetInput.Text = PropertyBag2.Instance.GetDouble(StringDecoder.DecodeString(1390533556)).ToString();
                this.Focus();
            }
        }

        private void LoadHeight(object sender, RoutedEventArgs e)
        {
            try
            {
                ParseScope.Begin(false);
                // OffsetInput uses the same replacement pair as RateInput.
                double value = ValueConverter.ToDouble(TextRendererBase.ReplaceText(SimulatedPortB.GetTextBoxText(this.OffsetInput, 377, 282), StringDecoder.DecodeString2(417595511), StringDecoder.DecodeText(1401822872), 984, 939), 0d);
                ParseScope.End(false);
                // The key passed to SetValue comes from ResolveCachedString, while the readback
                // key below comes from DecodeString2.
                PropertyBag2.Instance.SetValue(StringDecoder.ResolveCachedString(1265196671), value);
            }
            finally
            {
                // Refreshing in the finally means a failed entry shows whatever GetDouble returns,
                // not the text the user typed.
                this.OffsetInput.Text = PropertyBag2.Instance.GetDouble(StringDecoder.DecodeString2(417595762)).ToString();
            }
        }

        private void HandleWidthKeyDown(object sender, KeyEventArgs e)
        {
            if (SimulatedPortB.GetPressedKey(e, 429, 410) == Key.Return)
            {
                this.LoadWidth(sender, e);
                this.Focus();
            }
            if (SimulatedPortB.GetPressedKey(e, 297, 286) == Key.Escape)
            {
                // Escape restores PanInput the same way the Opacity and Height boxes restore
                // theirs.
                this.PanInput.Text = PropertyBag2.Instance.GetDouble(StringDecoder.DecryptString2(920046842)).ToString();
                this.Focus();
            }
        }

        private void LoadWidth(object sender, RoutedEventArgs e)
        {
            try
            {
                ParseScope.Begin(false);
                // PanInput shares its replacement pair with StartInput.
                double value = ValueConverter.ToDouble(TextRendererBase.ReplaceText(SimulatedPortB.GetTextBoxText(this.PanInput, 390, 485), StringDecoder.DecodeString3(1596659436), StringDecoder.DecodeString(1390533478), 840, 827), 0d);
                ParseScope.End(false);
                PropertyBag2.Instance.SetValue(StringDecoder.DecodeString4(978986616), value);
            }
            finally
            {
                // The readback key comes from DecodeString3, while the SetValue key above comes
                // from DecodeString4.
                this.PanInput.Text = PropertyBag2.Instance.GetDouble(StringDecoder.DecodeString3(1596659658)).ToString();
            }
        }

        private void HandleDepthKeyDown(object sender, KeyEventArgs e)
        {
            if (SimulatedPortB.GetPressedKey(e, 719, 760) == Key.Return)
            {
                // Return hands FirstInputBox off to EvaluateFirstOperand rather than a Load method
                // like the boxes above.
                this.EvaluateFirstOperand(sender, e);
                this.Focus();
            }
            if (SimulatedPortB.GetPressedKey(e, 59, 12) == Key.Escape)
            {
                // Escape reloads FirstInputBox from PropertyBag2.Instance and returns focus to the
                // window.
                this.FirstInputBox.Text = PropertyBag2.Instance.GetDouble(StringDecoder.DecryptString3(871139959)).ToString();
                this.Focus();
            }
        }
    }
}
