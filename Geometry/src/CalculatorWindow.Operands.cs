/*
 * Handlers for a WPF ContentControl that read three numeric text boxes into shared settings and
 * show help text for the control under the pointer. Each Evaluate method parses its box inside a
 * guarded section and writes the number to PropertyBag2.Instance. It then rewrites the box from
 * the bag, so the box always ends up showing a stored value. The key handlers either commit with
 * Return or restore the stored value with Escape. ShowResultLabel and HideResultPanel toggle
 * DetailGrid and the shared isClosing flag together.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Geometry
{
    public partial class CalculatorWindow : ContentControl
    {
        /// <summary>
        /// Parses FirstInputBox and stores the result as a double under a decoded key in the shared
        /// property bag.
        /// </summary>
        private void EvaluateFirstOperand(object sender, RoutedEventArgs e)
        {
            try
            {
                // InputGuard.Begin and End bracket only the text conversion; the store runs after
                // End.
                InputGuard.Begin(false);
                double value = ValueConverter.ToDouble(FirstInputBox.Text.Replace(StringDecoder.DecryptString4(1188681648), StringDecoder.DecryptString2(920046649)), 0d);
                InputGuard.End(false);
                PropertyBag2.Instance.SetValue(StringDecoder.DecodeString2(417595765), value);
            }
            finally
            {
                // Runs even if conversion or storing throws, so rejected text is replaced by a
                // value read back from the bag. When that is the value just stored, typing "2.50"
                // leaves "2.5" in the box, because double.ToString drops the trailing zero.
                FirstInputBox.Text = PropertyBag2.Instance.GetDouble(StringDecoder.DecryptString4(1188681055)).ToString();
            }
        }

        /// <summary>
        /// Return commits by calling EvaluateSecondOperand and then focuses this control, taking
        /// focus away from the text box.
        /// </summary>
        private void HandleFirstKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                EvaluateSecondOperand(sender, e);
                Focus();
            }
            // Escape discards the edit by rewriting FilterInput from the bag without parsing
            // anything.
            if (e.Key == Key.Escape)
            {
                FilterInput.Text = PropertyBag2.Instance.GetDouble(StringDecoder.DecryptString(428063090)).ToString();
                Focus();
            }
        }

        /// <summary>
        /// Same parse, store and rewrite sequence as EvaluateFirstOperand, applied to FilterInput
        /// with its own decoded keys.
        /// </summary>
        private void EvaluateSecondOperand(object sender, RoutedEventArgs e)
        {
            try
            {
                InputGuard.Begin(false);
                double value = ValueConverter.ToDouble(FilterInput.Text.Replace(StringDecoder.ResolveCachedString(1265196951), StringDecoder.DecryptString3(871139848)), 0d);
                InputGuard.End(false);
                PropertyBag2.Instance.SetValue(StringDecoder.DecodeString3(1596659660), value);
            }
            finally
            {
                // Rewrites FilterInput from the bag even when the parse fails, so invalid text
                // never stays in the box.
                FilterInput.Text = PropertyBag2.Instance.GetDouble(StringDecoder.ResolveCachedString(1265196668)).ToString();
            }
        }

        /// <summary>
        /// Return commits through EvaluateThirdOperand, and Escape restores FilterValueInput from
        /// the bag; either way focus moves to this control.
        /// </summary>
        private void HandleSecondKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                EvaluateThirdOperand(sender, e);
                Focus();
            }
            if (e.Key == Key.Escape)
            {
                FilterValueInput.Text = PropertyBag2.Instance.GetDouble(StringDecoder.DecodeText(1401823108)).ToString();
                Focus();
            }
        }

        /// <summary>
        /// Same sequence for FilterValueInput: replace a substring, convert, store under a decoded
        /// key, then rewrite the box from the bag.
        /// </summary>
        private void EvaluateThirdOperand(object sender, RoutedEventArgs e)
        {
            try
            {
                InputGuard.Begin(false);
                double value = ValueConverter.ToDouble(FilterValueInput.Text.Replace(StringDecoder.DecodeString4(978986870), StringDecoder.DecryptString(428062870)), 0d);
                InputGuard.End(false);
                PropertyBag2.Instance.SetValue(StringDecoder.DecryptString4(1188681054), value);
            }
            finally
            {
                FilterValueInput.Text = PropertyBag2.Instance.GetDouble(StringDecoder.DecodeString4(978986623)).ToString();
            }
        }

        /// <summary>
        /// Delegates entirely to the controller's ApplyRendererSettings; the event arguments are
        /// not used.
        /// </summary>
        private void ResetCalculator(object sender, RoutedEventArgs e)
        {
            controller.ApplyRendererSettings();
        }

        /// <summary>
        /// Sets isClosing, makes DetailGrid visible and fills ResultLabel with text from
        /// DocumentManager chosen by which control raised the event. A sender that matches none of
        /// the checks leaves ResultLabel with whatever text it held before.
        /// </summary>
        private void ShowResultLabel(object sender, MouseEventArgs e)
        {
            isClosing = true;
            DetailGrid.Visibility = Visibility.Visible;

            // The checks are independent ifs rather than else-ifs, so every one is tested. When
            // several match the same sender, the last assignment is the text that stays.
            if (sender == ApplyButton)
                ResultLabel.Content = DocumentManager.Instance.GetText(StringDecoder.DecodeString3(1596659661));
            if (sender == MemoryClearButton)
                ResultLabel.Content = DocumentManager.Instance.GetText(StringDecoder.DecodeString(1390533559));
            if (sender == NegateButton)
                ResultLabel.Content = DocumentManager.Instance.GetText(StringDecoder.DecodeString3(1596659662));
            if (sender == KeypadToggle01)
                ResultLabel.Content = DocumentManager.Instance.GetText(StringDecoder.DecodeString(1390533558));
            if (sender == KeypadToggle02)
                ResultLabel.Content = DocumentManager.Instance.GetText(StringDecoder.DecodeString3(1596659663));
            if (sender == GuideToggle)
                ResultLabel.Content = DocumentManager.Instance.GetText(StringDecoder.DecodeString(1390533553));
            if (sender == KeypadToggle04)
                ResultLabel.Content = DocumentManager.Instance.GetText(StringDecoder.DecodeString3(1596659648));
            if (sender == KeypadButton04)
                ResultLabel.Content = DocumentManager.Instance.GetText(StringDecoder.DecodeString(1390533552));
            if (sender == ExitButton)
                ResultLabel.Content = DocumentManager.Instance.GetText(StringDecoder.DecodeString3(1596659649));
            if (sender == KeypadButton05)
                ResultLabel.Content = DocumentManager.Instance.GetText(StringDecoder.DecodeString(1390533555));
            if (sender == MemoryRecallButton)
                ResultLabel.Content = DocumentManager.Instance.GetText(StringDecoder.DecodeString3(1596659650));
            if (sender == MemoryStoreButton)
                ResultLabel.Content = DocumentManager.Instance.GetText(StringDecoder.DecodeString(1390533554));
            if (sender == PercentButton)
                ResultLabel.Content = DocumentManager.Instance.GetText(StringDecoder.DecodeString3(1596659651));
            if (sender == OpenButton)
                ResultLabel.Content = DocumentManager.Instance.GetText(StringDecoder.DecodeString(1390533549));
            if (sender == GridToggle)
                ResultLabel.Content = DocumentManager.Instance.GetText(StringDecoder.DecodeString3(1596659652));
            if (sender == DegreeToggle)
                ResultLabel.Content = DocumentManager.Instance.GetText(StringDecoder.DecodeString(1390533548));
            if (sender == MuteToggle)
                ResultLabel.Content = DocumentManager.Instance.GetText(StringDecoder.DecodeString3(1596659653));
            if (sender == BackspaceButton)
                ResultLabel.Content = DocumentManager.Instance.GetText(StringDecoder.DecodeString(1390533551));
            if (sender == ClearEntryButton)
                ResultLabel.Content = DocumentManager.Instance.GetText(StringDecoder.DecodeString3(1596659654));
            if (sender == KeypadButton01)
                ResultLabel.Content = DocumentManager.Instance.GetText(StringDecoder.DecodeString(1390533550));
            if (sender == KeypadButton02)
                ResultLabel.Content = DocumentManager.Instance.GetText(StringDecoder.DecodeString3(1596659655));
            if (sender == FitButton)
                ResultLabel.Content = DocumentManager.Instance.GetText(StringDecoder.DecodeString(1390533545));
            if (sender == EqualsButton)
                ResultLabel.Content = DocumentManager.Instance.GetText(StringDecoder.DecodeString3(1596659704));
            if (sender == ClearButton)
                ResultLabel.Content = DocumentManager.Instance.GetText(StringDecoder.DecodeString(1390533544));
            if (sender == MinusButton)
                ResultLabel.Content = DocumentManager.Instance.GetText(StringDecoder.DecodeString3(1596659705));
            if (sender == PlusButton)
                ResultLabel.Content = DocumentManager.Instance.GetText(StringDecoder.DecodeString(1390533547));
            if (sender == CloseButton)
                ResultLabel.Content = DocumentManager.Instance.GetText(StringDecoder.DecodeString3(1596659706));
            if (sender == ActionButton)
                ResultLabel.Content = DocumentManager.Instance.GetText(StringDecoder.DecodeString(1390533546));
            if (sender == FitButton)
                ResultLabel.Content = DocumentManager.Instance.GetText(StringDecoder.DecodeString3(1596659707));
            // ModeToggle shows one of two texts depending on isExporting, so its label follows the
            // current state.
            if (sender == ModeToggle)
            {
                if (isExporting)
                    ResultLabel.Content = DocumentManager.Instance.GetText(StringDecoder.DecryptString(428063091));
                else
                    ResultLabel.Content = DocumentManager.Instance.GetText(StringDecoder.DecodeText(1401823109));
            }
            if (sender == Meter)
                ResultLabel.Content = DocumentManager.Instance.GetText(StringDecoder.DecodeString4(978986622));
        }

        /// <summary>
        /// Undoes ShowResultLabel by clearing isClosing and collapsing DetailGrid; ResultLabel
        /// keeps its last text.
        /// </summary>
        private void HideResultPanel(object sender, MouseEventArgs e)
        {
            isClosing = false;
            DetailGrid.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Leaves focus alone when this control or any of the listed buttons has it. It also stops
        /// when GetFocusedInput, called with the given coordinates, returns Meter.
        /// </summary>
        private void RestoreFocus(object sender, RoutedEventArgs e)
        {
            if (IsFocused
                || ConversionHelpers.GetFocusedInput(511, 435) == Meter
                || EqualsButton.IsFocused
                || ClearButton.IsFocused
                || MinusButton.IsFocused
                || PlusButton.IsFocused
                || CloseButton.IsFocused
                || ActionButton.IsFocused)
            {
                return;
            }
            // Reached only when none of the checked controls has focus; it then calls
            // FocusHelper.Release with zero arguments.
            FocusHelper.Release(0d, 0d);
        }
    }
}
