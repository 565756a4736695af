/*
 * Shows a window where the caller's strings appear as checkable rows, all checked at first, beside
 * a list of three option rows and three setting check boxes whose states are read from
 * SettingsStore2.FieldAccessor. Each row is built by CreateItem and later found again by the names
 * it gives the row's check box and text block. When the accept button closes the window,
 * OnWindowClosing collects the checked item texts, reads the option rows back by matching their
 * translated text, writes the option and setting states to the store, and sets DialogResult.
 * Callers read the results through the public getters once the window has closed.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Geometry
{
    public partial class ItemSelectionWindow : Window
    {
        /// <summary>
        /// Substring looked for in the text of AppSettings.GetEnvironment(); when it is found the
        /// window keeps its tool-window chrome and Ctrl+Space cannot remove it.
        /// </summary>
        private const string ToolWindowMarker = "ToolWindowMode";
        /// <summary>
        /// Names given to each row's check box and text block, so that OnWindowClosing can find
        /// them again with CanvasHelper.FindChild.
        /// </summary>
        private const string CheckBoxName = "itemCheckBox";
        private const string TextBlockName = "itemTextBlock";

        private const string OptionOneText = "OptionOne";
        private const string OptionTwoText = "OptionTwo";
        private const string OptionThreeText = "OptionThree";
        private const string OptionFourText = "OptionFour";
        private const string OptionFiveText = "OptionFive";

        private const string OptionThreeKey = "OptionThreeEnabled";
        private const string OptionFourKey = "OptionFourEnabled";
        private const string OptionFiveKey = "OptionFiveEnabled";
        private const string FirstSettingKey = "FirstSettingEnabled";
        private const string SecondSettingKey = "SecondSettingEnabled";
        private const string ThirdSettingKey = "ThirdSettingEnabled";

        private const string AcceptButtonText = "AcceptButton";
        private const string HeaderText = "HeaderText";
        private const string FooterText = "FooterText";
        private const string FirstSettingText = "FirstSetting";
        private const string SecondSettingText = "SecondSetting";
        private const string ThirdSettingText = "ThirdSetting";

        /// <summary>
        /// Set only by OnAcceptClick; any other way of closing leaves it false, so nothing is
        /// collected or stored.
        /// </summary>
        private bool accepted;
        /// <summary>
        /// Stays null until an accepted close fills it, so callers must handle null when the window
        /// was dismissed.
        /// </summary>
        private List<string> selectedItems;
        private bool optionOne;
        private bool optionTwo;
        private bool optionThree;
        private bool optionFour;
        private bool optionFive;
        private bool firstSetting;
        private bool secondSetting;
        private bool thirdSetting;

        /// <summary>
        /// Returns the texts of the checked source rows in list order, or null if the window was
        /// not accepted.
        /// </summary>
        public List<string> GetSelectedItems()
        {
            return selectedItems;
        }

        public bool GetOptionOneChecked()
        {
            return optionOne;
        }

        public bool GetOptionThreeChecked()
        {
            return optionThree;
        }

        public bool GetOptionFourChecked()
        {
            return optionFour;
        }

        public bool GetOptionFiveChecked()
        {
            return optionFive;
        }

        public ItemSelectionWindow(List<string> items)
        {
            InitializeComponent();
            if (AppSettings.GetEnvironment().ToString().Contains(ToolWindowMarker))
            {
                WindowStyle = WindowStyle.ToolWindow;
            }
            LocalizeControls();

            sourceList.Items.Clear();
            foreach (string text in items)
            {
                ListBoxItem item = CreateItem(text);
                sourceList.Items.Add(item);
            }

            // These reads must come before optionList is filled below, because CreateItem copies
            // optionThree, optionFour and optionFive into the new rows' check boxes.
            optionFour = SettingsStore2.FieldAccessor.GetBool(OptionFourKey, true);
            optionFive = SettingsStore2.FieldAccessor.GetBool(OptionFiveKey, true);
            optionThree = SettingsStore2.FieldAccessor.GetBool(OptionThreeKey, true);
            firstSetting = SettingsStore2.FieldAccessor.GetBool(FirstSettingKey, false);
            secondSetting = SettingsStore2.FieldAccessor.GetBool(SecondSettingKey, false);
            thirdSetting = SettingsStore2.FieldAccessor.GetBool(ThirdSettingKey, false);

            optionList.Items.Clear();
            optionList.Items.Add(CreateItem(Localizer.Creator.Translate(OptionThreeText)));
            optionList.Items.Add(CreateItem(Localizer.Creator.Translate(OptionFourText)));
            optionList.Items.Add(CreateItem(Localizer.Creator.Translate(OptionFiveText)));

            firstSettingBox.IsChecked = firstSetting;
            secondSettingBox.IsChecked = secondSetting;
            thirdSettingBox.IsChecked = thirdSetting;
        }

        /// <summary>
        /// Builds a row as ListBoxItem, Border, then a horizontal StackPanel holding a named check
        /// box and a named text block. The check box starts checked, unless the text equals the
        /// translated name of option three, four or five, in which case it takes that option
        /// field's current value.
        /// </summary>
        private ListBoxItem CreateItem(string text)
        {
            ListBoxItem item = new ListBoxItem();
            Border border = new Border();

            CheckBox checkBox = new CheckBox();
            checkBox.Name = CheckBoxName;
            checkBox.IsChecked = true;

            TextBlock textBlock = new TextBlock();
            textBlock.Name = TextBlockName;
            textBlock.Text = text;
            textBlock.Margin = new Thickness(5d, 0d, 0d, 0d);

            StackPanel panel = new StackPanel();
            panel.Orientation = Orientation.Horizontal;
            border.Child = panel;

            panel.Children.Add(checkBox);
            panel.Children.Add(textBlock);

            item.Content = border;

            if (textBlock.Text == Localizer.Creator.Translate(OptionThreeText))
            {
                checkBox.IsChecked = optionThree;
            }
            if (textBlock.Text == Localizer.Creator.Translate(OptionFourText))
            {
                checkBox.IsChecked = optionFour;
            }
            if (textBlock.Text == Localizer.Creator.Translate(OptionFiveText))
            {
                checkBox.IsChecked = optionFive;
            }
            return item;
        }

        /// <summary>
        /// Ctrl+Space toggles the window chrome. From None it becomes ToolWindow and grows by 20,
        /// so a 300-high window becomes 320. From any other style it becomes None and shrinks by
        /// 20, unless the environment holds the tool-window marker, which blocks that change. The
        /// key is marked handled either way.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Space && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                if (WindowStyle == WindowStyle.None)
                {
                    WindowStyle = WindowStyle.ToolWindow;
                    Height += 20d;
                }
                else if (!AppSettings.GetEnvironment().ToString().Contains(ToolWindowMarker))
                {
                    WindowStyle = WindowStyle.None;
                    Height -= 20d;
                }
                e.Handled = true;
            }
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Replaces the button, label and setting check box captions with translated text; the
        /// constructor calls it right after InitializeComponent so that the named controls already
        /// exist.
        /// </summary>
        private void LocalizeControls()
        {
            acceptButton.Content = Localizer.Creator.Translate(AcceptButtonText);
            headerLabel.Content = Localizer.Creator.Translate(HeaderText);
            footerLabel.Content = Localizer.Creator.Translate(FooterText);
            secondSettingBox.Content = Localizer.Creator.Translate(SecondSettingText);
            firstSettingBox.Content = Localizer.Creator.Translate(FirstSettingText);
            thirdSettingBox.Content = Localizer.Creator.Translate(ThirdSettingText);
        }

        /// <summary>
        /// Flags acceptance before Close so that OnWindowClosing stores the choices.
        /// </summary>
        private void OnAcceptClick(object sender, RoutedEventArgs e)
        {
            accepted = true;
            Close();
        }

        public void ResetState()
        {
        }

        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            ResetState();
            Diagnostics2.Update();
            if (AppSettings.GetEnvironment().ToString().Contains(ToolWindowMarker))
            {
                Height += 20d;
            }
            // Runs in the Loaded handler, where ActualHeight values are already measured; for
            // example an outer border of 400 and a header of 30 give the list a height of 360.
            sourceList.Height = outerBorder.ActualHeight - headerLabel.ActualHeight - 10d;
        }

        private void OnWindowClosing(object sender, CancelEventArgs e)
        {
            // Only an accepted close changes the result fields and the store; otherwise
            // selectedItems stays null and the stored values are left as they were.
            if (accepted)
            {
                selectedItems = new List<string>();
                // Reads each source row through its named children; the as-casts depend on every
                // row having been built by CreateItem.
                foreach (ListBoxItem item in sourceList.Items)
                {
                    CheckBox checkBox = CanvasHelper.FindChild(item, CheckBoxName) as CheckBox;
                    if (checkBox.IsChecked == true)
                    {
                        TextBlock textBlock = CanvasHelper.FindChild(item, TextBlockName) as TextBlock;
                        selectedItems.Add(textBlock.Text);
                    }
                }

                // Option rows are told apart only by comparing their text with the current
                // translation of each option name; a row whose text matches none of them leaves
                // every option field unchanged.
                foreach (ListBoxItem item in optionList.Items)
                {
                    CheckBox checkBox = CanvasHelper.FindChild(item, CheckBoxName) as CheckBox;
                    TextBlock textBlock = CanvasHelper.FindChild(item, TextBlockName) as TextBlock;
                    if (textBlock.Text == Localizer.Creator.Translate(OptionOneText))
                    {
                        optionOne = checkBox.IsChecked == true;
                    }
                    if (textBlock.Text == Localizer.Creator.Translate(OptionTwoText))
                    {
                        optionTwo = checkBox.IsChecked == true;
                    }
                    if (textBlock.Text == Localizer.Creator.Translate(OptionThreeText))
                    {
                        optionThree = checkBox.IsChecked == true;
                    }
                    if (textBlock.Text == Localizer.Creator.Translate(OptionFourText))
                    {
                        optionFour = checkBox.IsChecked == true;
                    }
                    if (textBlock.Text == Localizer.Creator.Translate(OptionFiveText))
                    {
                        optionFive = checkBox.IsChecked == true;
                    }
                }

                SettingsStore2.FieldAccessor.SetValue(OptionFourKey, optionFour);
                SettingsStore2.FieldAccessor.SetValue(OptionFiveKey, optionFive);
                SettingsStore2.FieldAccessor.SetValue(OptionThreeKey, optionThree);
                // The three setting values are taken straight from their check boxes, not from the
                // fields loaded in the constructor.
                SettingsStore2.FieldAccessor.SetValue(FirstSettingKey, firstSettingBox.IsChecked == true);
                SettingsStore2.FieldAccessor.SetValue(SecondSettingKey, secondSettingBox.IsChecked == true);
                SettingsStore2.FieldAccessor.SetValue(ThirdSettingKey, thirdSettingBox.IsChecked == true);
            }
            // Reports acceptance to the code that opened the window, as false unless the accept
            // button was used.
            DialogResult = accepted;
        }
    }
}
