/*
 * Shows a boolean value as a WPF CheckBox hosted in the border passed to SetContainer. When the
 * user clicks the box, the previous state goes into oldValue, the new state into the shared value,
 * and ValueChanged is raised. SetValue pushes a value in through RefreshDisplay, and SetIsLocked
 * disables the box.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Geometry
{
    public class CheckBoxEditor : ValueEditorBase
    {
        /// <summary>
        /// Mirrors the box state so the previous value can be captured before each change.
        /// </summary>
        private bool m_isChecked = false;
        private CheckBox checkBox;

        public CheckBoxEditor(TrackView trackView) : base(trackView)
        {
            checkBox = new CheckBox();
            checkBox.VerticalAlignment = VerticalAlignment.Center;
            checkBox.Margin = new Thickness(2, 0, 0, 0);
            checkBox.Checked += checkBox_Changed;
            checkBox.Unchecked += checkBox_Changed;
        }

        void checkBox_Changed(object sender, RoutedEventArgs e)
        {
            oldValue = m_isChecked;
            // A null IsChecked, the indeterminate state, is read as false.
            propertyTagValue = m_isChecked = checkBox.IsChecked.GetValueOrDefault();
            OnValueChanged(EventArgs.Empty);
        }

        public override void BuildLayout()
        {
            checkBox.Checked -= checkBox_Changed;
            base.BuildLayout();
        }

        public override void SetContainer(Border border)
        {
            base.SetContainer(border);
            border.Child = checkBox;
        }

        protected override void RefreshDisplay()
        {
            m_isChecked = (bool)propertyTagValue;
            // Assigning IsChecked raises Checked or Unchecked when the state actually changes,
            // which runs checkBox_Changed and so raises ValueChanged as well.
            checkBox.IsChecked = new bool?(m_isChecked);
        }

        protected override void UpdateEnabledState()
        {
            checkBox.IsEnabled = !isLocked;
        }
    
        /// <summary>
        /// A helper the obfuscator moved into this class; the keys are unused and the call goes to
        /// the script's Method.
        /// </summary>
        internal static object InvokeScript(TORVITRO.Script.Script script, object target, string methodName, int key1, int key2)
        {
            return script.Method(target, methodName);
        }
    }
}
