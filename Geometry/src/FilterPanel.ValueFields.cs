/*
 * Handles the three numeric value boxes and the hover help of a filter panel. Each Recalculate
 * handler parses its box's text between AppInfo.BeginEdit and EndEdit and stores the double in
 * SettingsStore2.FieldAccessor. In a finally block, it then rewrites the box from the stored
 * setting, so the box shows what was saved. Key handlers commit on Return or reload on Escape,
 * then give focus back to the panel. Mouse-enter and mouse-leave handlers share the isPopupOpen
 * flag and RootGrid's visibility, and the hovered control picks the translated StatusLabel text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace Geometry;

public partial class FilterPanel : ContentControl, IComponentConnector
{
	private void RecalculateFirstField(object sender, RoutedEventArgs e)
	{
		object value = null;
		try
		{
			AppInfo.BeginEdit(false);
			// SelectString receives the raw text plus two decoded strings and two integers, and
			// its string result is converted to a double. If any step here throws, SetValue is
			// skipped and the setting keeps its previous value, which the finally block then
			// displays.
			value = ValueConverter2.ToDouble(SplineShape.SelectString(FirstValueBox.Text, StringDecoder.DecodeString3(1540053287), StringDecoder.DecryptString2(687115317), 49, 77), 0.0);
			AppInfo.EndEdit(false);
			SettingsStore2.FieldAccessor.SetValue(StringDecoder.ResolveString(1017064822), value);
		}
		finally
		{
			// Runs on success and on failure, so rejected text is replaced by the last saved
			// number. Because double.ToString() uses the current culture, the shown text follows
			// that culture's number format.
			FirstValueBox.Text = SettingsStore2.FieldAccessor.GetDouble(StringDecoder.DecodeString3(1540052993)).ToString();
		}
	}

	/// <summary>
	/// Return commits SecondValueBox through RecalculateSecondField, and Escape reloads
	/// SecondValueBox from its setting. The two checks are independent ifs, and each ends by
	/// focusing the panel itself.
	/// </summary>
	private void HandleFirstFieldKey(object sender, KeyEventArgs e)
	{
		if (e.Key == Key.Return)
		{
			// KeyEventArgs derives from RoutedEventArgs, so the key event can be passed straight
			// to the commit handler.
			RecalculateSecondField(sender, e);
			Focus();
		}
		if (e.Key == Key.Escape)
		{
			SecondValueBox.Text = SettingsStore2.FieldAccessor.GetDouble(StringDecoder.DecodeString5(1434660754)).ToString();
			Focus();
		}
	}

	private void RecalculateSecondField(object sender, RoutedEventArgs e)
	{
		object value = null;
		try
		{
			// BeginEdit and EndEdit bracket only the parse, so the SetValue below runs after
			// EndEdit.
			AppInfo.BeginEdit(false);
			value = ValueConverter2.ToDouble(SplineShape.SelectString(SecondValueBox.Text, StringDecoder.DecodeString6(224054224), StringDecoder.DecryptString(1890623862), 718, 690), 0.0);
			AppInfo.EndEdit(false);
			SettingsStore2.FieldAccessor.SetValue(StringDecoder.DecodeString2(1906432816), value);
		}
		finally
		{
			SecondValueBox.Text = SettingsStore2.FieldAccessor.GetDouble(StringDecoder.DecodeString6(224053770)).ToString();
		}
	}

	/// <summary>
	/// Same pattern as the first key handler, but aimed at ThirdValueBox: Return commits it and
	/// Escape reloads it from settings.
	/// </summary>
	private void HandleSecondFieldKey(object sender, KeyEventArgs e)
	{
		if (e.Key == Key.Return)
		{
			RecalculateThirdField(sender, e);
			Focus();
		}
		if (e.Key == Key.Escape)
		{
			ThirdValueBox.Text = SettingsStore2.FieldAccessor.GetDouble(StringDecoder.DecodeString(540081634)).ToString();
			Focus();
		}
	}

	private void RecalculateThirdField(object sender, RoutedEventArgs e)
	{
		object value = null;
		try
		{
			AppInfo.BeginEdit(false);
			value = ValueConverter2.ToDouble(SplineShape.SelectString(ThirdValueBox.Text, StringDecoder.DecodeString4(1467998942), StringDecoder.DecodeString5(1434660477), 180, 200), 0.0);
			AppInfo.EndEdit(false);
			SettingsStore2.FieldAccessor.SetValue(StringDecoder.DecodeString3(1540052994), value);
		}
		finally
		{
			ThirdValueBox.Text = SettingsStore2.FieldAccessor.GetDouble(StringDecoder.DecodeString4(1467999188)).ToString();
		}
	}

	private void ResetState(object sender, RoutedEventArgs e)
	{
		// Only forwards to filterModel; the panel keeps no state of its own for this action.
		filterModel.SyncToolSelection();
	}

	private void UpdateSelectedPreset(object sender, MouseEventArgs e)
	{
		// The flag and RootGrid's visibility are set before any sender check, so even a control
		// with no matching text opens the popup.
		isPopupOpen = true;
		RootGrid.Visibility = Visibility.Visible;
		// Every comparison is a separate if, so all of them run and the last match sets the label.
		// KeyButtonTwelve is tested twice, so its later text replaces the earlier one.
		if (sender == KeyButtonOne)
		{
			StatusLabel.Content = Localizer.Creator.Translate(StringDecoder.DecodeString2(1906432819));
		}
		if (sender == ClearButton)
		{
			StatusLabel.Content = Localizer.Creator.Translate(StringDecoder.Decrypt(957506500));
		}
		if (sender == KeyButtonSeven)
		{
			StatusLabel.Content = Localizer.Creator.Translate(StringDecoder.DecodeString2(1906432818));
		}
		if (sender == FourthToggle)
		{
			StatusLabel.Content = Localizer.Creator.Translate(StringDecoder.Decrypt(957506503));
		}
		if (sender == FifthToggle)
		{
			StatusLabel.Content = Localizer.Creator.Translate(StringDecoder.DecodeString2(1906432845));
		}
		if (sender == OptionToggleSix)
		{
			StatusLabel.Content = Localizer.Creator.Translate(StringDecoder.Decrypt(957506502));
		}
		if (sender == OptionToggleSeven)
		{
			StatusLabel.Content = Localizer.Creator.Translate(StringDecoder.DecodeString2(1906432844));
		}
		if (sender == KeyButtonThirteen)
		{
			StatusLabel.Content = Localizer.Creator.Translate(StringDecoder.Decrypt(957506497));
		}
		if (sender == KeyButtonFifteen)
		{
			StatusLabel.Content = Localizer.Creator.Translate(StringDecoder.DecodeString2(1906432847));
		}
		if (sender == FourthButton)
		{
			StatusLabel.Content = Localizer.Creator.Translate(StringDecoder.Decrypt(957506496));
		}
		if (sender == KeyButtonThree)
		{
			StatusLabel.Content = Localizer.Creator.Translate(StringDecoder.DecodeString2(1906432846));
		}
		if (sender == resetButton)
		{
			StatusLabel.Content = Localizer.Creator.Translate(StringDecoder.Decrypt(957506499));
		}
		if (sender == ApplyButton)
		{
			StatusLabel.Content = Localizer.Creator.Translate(StringDecoder.DecodeString2(1906432841));
		}
		if (sender == KeyButtonSix)
		{
			StatusLabel.Content = Localizer.Creator.Translate(StringDecoder.Decrypt(957506498));
		}
		if (sender == FirstToggle)
		{
			StatusLabel.Content = Localizer.Creator.Translate(StringDecoder.DecodeString2(1906432840));
		}
		if (sender == OptionToggleTwo)
		{
			StatusLabel.Content = Localizer.Creator.Translate(StringDecoder.Decrypt(957505597));
		}
		if (sender == OptionToggleThree)
		{
			StatusLabel.Content = Localizer.Creator.Translate(StringDecoder.DecodeString2(1906432843));
		}
		if (sender == FirstButton)
		{
			StatusLabel.Content = Localizer.Creator.Translate(StringDecoder.Decrypt(957505596));
		}
		if (sender == KeyButtonNine)
		{
			StatusLabel.Content = Localizer.Creator.Translate(StringDecoder.DecodeString2(1906432842));
		}
		if (sender == KeyButtonTen)
		{
			StatusLabel.Content = Localizer.Creator.Translate(StringDecoder.Decrypt(957505599));
		}
		if (sender == KeyButtonEleven)
		{
			StatusLabel.Content = Localizer.Creator.Translate(StringDecoder.DecodeString2(1906432837));
		}
		if (sender == KeyButtonTwelve)
		{
			StatusLabel.Content = Localizer.Creator.Translate(StringDecoder.Decrypt(957505598));
		}
		if (sender == PresetButtonTwo)
		{
			StatusLabel.Content = Localizer.Creator.Translate(StringDecoder.DecodeString2(1906432836));
		}
		if (sender == PresetButtonOne)
		{
			StatusLabel.Content = Localizer.Creator.Translate(StringDecoder.Decrypt(957505593));
		}
		if (sender == PresetButtonFour)
		{
			StatusLabel.Content = Localizer.Creator.Translate(StringDecoder.DecodeString2(1906432839));
		}
		if (sender == stopButton)
		{
			StatusLabel.Content = Localizer.Creator.Translate(StringDecoder.Decrypt(957505592));
		}
		if (sender == PresetButtonSix)
		{
			StatusLabel.Content = Localizer.Creator.Translate(StringDecoder.DecodeString2(1906432838));
		}
		if (sender == PresetButtonFive)
		{
			StatusLabel.Content = Localizer.Creator.Translate(StringDecoder.Decrypt(957505595));
		}
		if (sender == KeyButtonTwelve)
		{
			StatusLabel.Content = Localizer.Creator.Translate(StringDecoder.DecodeString2(1906432833));
		}
		if (sender == ExpandToggle)
		{
			// The text is chosen from isBusy at the moment the pointer enters. It is not refreshed
			// if isBusy changes while the pointer stays on the toggle.
			if (isBusy)
			{
				StatusLabel.Content = Localizer.Creator.Translate(StringDecoder.DecodeString5(1434660755));
			}
			else
			{
				StatusLabel.Content = Localizer.Creator.Translate(StringDecoder.DecodeString(540081633));
			}
		}
		if (sender == ProgressIndicator)
		{
			StatusLabel.Content = Localizer.Creator.Translate(StringDecoder.DecodeString4(1467999187));
		}
	}

	private void HidePopup(object sender, MouseEventArgs e)
	{
		// Counterpart of UpdateSelectedPreset. StatusLabel keeps its last text, and the next hover
		// overwrites it.
		isPopupOpen = false;
		RootGrid.Visibility = Visibility.Collapsed;
	}

	private void UpdateFocusState(object sender, RoutedEventArgs e)
	{
		// Returns without sound while focus is on the panel, ProgressIndicator, or any of the six
		// preset and stop buttons; any other focus target triggers the beep. ProgressIndicator is
		// matched by reference against Keyboard.FocusedElement, and the other controls through
		// IsFocused.
		if (IsFocused
			|| (object)Keyboard.FocusedElement == ProgressIndicator
			|| PresetButtonTwo.IsFocused
			|| PresetButtonOne.IsFocused
			|| PresetButtonFour.IsFocused
			|| stopButton.IsFocused
			|| PresetButtonSix.IsFocused
			|| PresetButtonFive.IsFocused)
		{
			return;
		}
		Beeper.Beep(0.0, 0.0);
	}
}
