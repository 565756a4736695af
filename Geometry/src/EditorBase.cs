/*
 * Supplies value editors for an OutlinePanel: a base control that stores the edited value,
 * caption, format and enabled flag, plus a text display editor and a check-box editor. SetValue
 * stores a new value and calls the virtual ApplyValue hook, which derived editors override to push
 * the value into their own WPF element. AttachBorder places that element inside a Border the
 * caller supplies, and DetachBorder takes it out again. User edits flow the other way: the
 * check-box handler records the old and new value and then calls the handlers registered with
 * AddValueChanged.
 */
using System;
using System.Windows;
using System.Windows.Media;

using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Collections.Generic;
using PririTra.Script;

namespace Geometry
{
    /// <summary>
    /// Represents the base class for the value editors used by the <see cref="OutlinePanel"/>.
    /// </summary>
    /// <remarks>
    /// Derive from this class to produce a custom value editor that can be 
    /// used by the <see cref="OutlinePanel"/>.
    /// </remarks>
    public class EditorBase : UserControl
    {
        /// <summary>
        /// Panel that owns this editor, as passed to the constructor.
        /// </summary>
        protected OutlinePanel viewContext;
        protected object currentValue;
        /// <summary>
        /// Value held before the latest user edit; BooleanEditor stores it before raising the
        /// change.
        /// </summary>
        protected object previousValue;
        /// <summary>
        /// Format string passed to ToString in FormatValue for int, float, double and DateTime
        /// values; a null format gives each type's general formatting.
        /// </summary>
        protected string format;
        protected string captionText;
        protected Grid rootGrid;
        /// <summary>
        /// Border that currently hosts the editor's element, or null while detached.
        /// </summary>
        protected Border borderHost;
        protected bool enabled;

        /// <summary>
        /// Multicast delegate holding every handler added through AddValueChanged.
        /// </summary>
        EventHandler _ValueChanged;

        public EditorBase(OutlinePanel propertyGrid)
        {
            viewContext = propertyGrid;
            // The as cast leaves rootGrid null when the lookup does not return a Grid.
            rootGrid = ElementFinder.FindElement(propertyGrid, StringDecoder.ResolveString3(1195819923)) as Grid;
        }

        /// <summary>
        /// Gets the edited value.
        /// </summary>
        public object GetValue()
        {
            return currentValue;
        }

        /// <summary>
        /// Sets the edited value and updates the editor when it has changed.
        /// </summary>
        public void SetValue(object val)
        {
            // This compares object references, so boxed value types with equal values still count
            // as different; only the same reference, or null on both sides, skips the update.
            if (currentValue == val)
                return;
            currentValue = val;
            // Lets the derived editor refresh its display from the new value.
            ApplyValue();
        }

        /// <summary>
        /// Gets the caption of the editor.
        /// </summary>
        public string GetCaption()
        {
            return captionText;
        }

        /// <summary>
        /// Sets the caption of the editor.
        /// </summary>
        public void SetCaption(string caption)
        {
            captionText = caption;
        }

        /// <summary>
        /// Gets the enabled flag of the editor.
        /// </summary>
        public bool GetIsEnabled()
        {
            return enabled;
        }

        /// <summary>
        /// Sets the enabled flag of the editor and applies it.
        /// </summary>
        public void SetIsEnabled(bool value)
        {
            enabled = value;
            // Runs even when the flag did not change.
            this.ApplyEnabled();
        }

        /// <summary>
        /// Adds a handler that is called when the value of the current editor has changed.
        /// </summary>
        public void AddValueChanged(EventHandler handler)
        {
            // Combine returns the handler unchanged when the list is still null, so the first
            // registration needs no special case.
            _ValueChanged = (EventHandler)EventHandler.Combine(_ValueChanged, handler);
        }

        /// <summary>
        /// Removes a handler that is called when the value of the current editor has changed.
        /// </summary>
        public void RemoveValueChanged(EventHandler handler)
        {
            // Remove returns null once the last handler is gone, which RaiseValueChanged checks
            // for.
            _ValueChanged = (EventHandler)EventHandler.Remove(_ValueChanged, handler);
        }

        /// <summary>
        /// Raises the ValueChanged event
        /// </summary>
        /// <param name="e"></param>
        protected virtual void RaiseValueChanged(EventArgs e)
        {
            if (_ValueChanged != null)
                _ValueChanged(this, e);
        }

        public virtual void UnhookEvents()
        {
        }

        public virtual void AttachBorder(Border border)
        {
            borderHost = border;
        }

        public virtual void DetachBorder()
        {
            // Makes the call harmless when nothing is attached or when it is repeated.
            if (borderHost == null)
                return;
            // A WPF element can have only one parent, so the child is cleared before the editor's
            // element can go into another Border.
            borderHost.Child = null;
            borderHost = null;
        }

        public virtual void SetFontFamily(FontFamily val)
        {
        }

        protected virtual void ApplyValue()
        {
        }

        /// <summary>
        /// Gets the display string for the edited value.
        /// </summary>
        protected virtual string FormatValue()
        {
            // A null value shows as empty text.
            if (currentValue == null)
                return "";
            // Each check matches only that exact boxed type. For example, a double 3.14159 with
            // format "F2" gives "3.14", while a long or decimal falls through to the plain
            // ToString and ignores the format.
            if (currentValue is int)
            {
                var ival = (int)currentValue;
                return ival.ToString(format);
            }
            if (currentValue is float)
            {
                var ival = (float)currentValue;
                return ival.ToString(format);
            }
            if (currentValue is double)
            {
                var ival = (double)currentValue;
                return ival.ToString(format);
            }
            if (currentValue is DateTime)
            {
                var ival = (DateTime)currentValue;
                return ival.ToString(format);
            }

            // Any other type uses its parameterless ToString.
            return currentValue.ToString();
        }

        public virtual void OnLayoutChanged(double width, double height)
        {
        }

        public virtual void Initialize()
        {
        }

        public virtual void Refresh()
        {
        }

        protected virtual void ApplyEnabled()
        {
        }

        /// <summary>
        /// The edited value under the name the editors' other pieces use.
        /// </summary>
        protected object editedValue
        {
            // Reading or writing here bypasses SetValue, so ApplyValue is not called.
            get { return currentValue; }
            set { currentValue = value; }
        }
    }

    /// <summary>
    /// Read-only editor that shows the formatted value as a single line of text.
    /// </summary>
    public class TextEditor2 : EditorBase
    {
        /// <summary>
        /// Text most recently shown, as produced by FormatValue.
        /// </summary>
        private string value;
        private TextBlock textBlock;

        public TextEditor2(OutlinePanel propertyGrid)
            : base(propertyGrid)
        {
            // Text stays on one line and is cut with an ellipsis when the column is too narrow.
            this.textBlock = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(2, 0, 0, 0),
                TextWrapping = TextWrapping.NoWrap,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
        }

        public override void AttachBorder(Border border)
        {
            base.AttachBorder(border);
            // Replaces whatever child the border held before.
            border.Child = this.textBlock;
        }

        protected override void ApplyValue()
        {
            // For example, a null value produces an empty string here.
            this.value = FormatValue();
            this.textBlock.Text = this.value;
        }
        public override void SetFontFamily(FontFamily val)
        {
            base.SetFontFamily(val);
            this.textBlock.FontFamily = val;
            // Forces a redraw so the new font appears at once.
            this.textBlock.InvalidateVisual();
        }

        internal static SlimDX.Direct3D9.AdapterDetails GetAdapterDetails(SlimDX.Direct3D9.AdapterInformation adapter, int key1, int key2)
        {
            return adapter.Details;
        }

        internal static string GetMessage(Exception exception, int key1, int key2)
        {
            return exception.Message;
        }

        internal static void SetProxyCredentials(System.Net.IWebProxy proxy, System.Net.ICredentials credentials, int key1, int key2)
        {
            proxy.Credentials = credentials;
        }

        internal static void UnhookRendering(EventHandler handler, int key1, int key2)
        {
            // Removing the handler stops the per-frame callbacks WPF raises before each render.
            System.Windows.Media.CompositionTarget.Rendering -= handler;
        }
    }

    /// <summary>
    /// Editor that shows a boolean value as a check box.
    /// </summary>
    public class BooleanEditor : EditorBase
    {
        bool value;
        System.Windows.Controls.CheckBox ValueCheckBox;

        public BooleanEditor(OutlinePanel propertyGrid)
            : base(propertyGrid)
        {
            this.ValueCheckBox = new System.Windows.Controls.CheckBox
                {
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(2, 0, 0, 0)
                };
            // Both the Checked and Unchecked events go to one handler, so a toggle in either
            // direction is reported.
            this.ValueCheckBox.Checked += new RoutedEventHandler(ValueCheckBox_CheckedChanged);
            this.ValueCheckBox.Unchecked += new RoutedEventHandler(ValueCheckBox_CheckedChanged);
        }

        private void ValueCheckBox_CheckedChanged(object sender, RoutedEventArgs e)
        {
            this.previousValue = this.value;
            // IsChecked is nullable; GetValueOrDefault turns the indeterminate state (null) into
            // false.
            this.currentValue = this.value = this.ValueCheckBox.IsChecked.GetValueOrDefault() == true;
            this.RaiseValueChanged(EventArgs.Empty);
        }
        public override void UnhookEvents()
        {
            ValueCheckBox.Checked -= new RoutedEventHandler(ValueCheckBox_CheckedChanged);
            base.UnhookEvents();
        }

        public override void AttachBorder(Border border)
        {
            base.AttachBorder(border);
            border.Child = ValueCheckBox;
        }

        protected override void ApplyValue()
        {
            // The unboxing cast throws if currentValue is not a bool, including when it is null.
            value = (bool)currentValue;
            // Setting IsChecked to a different value raises Checked or Unchecked, so a value set
            // in code also reaches the change handler.
            ValueCheckBox.IsChecked = value;
        }
        protected override void ApplyEnabled()
        {
            this.ValueCheckBox.IsEnabled = !this.enabled;
        }

        internal static void FinishImageInit(System.Windows.Media.Imaging.BitmapImage image, int key1, int key2)
        {
            // Finishes the initialization begun with BeginInit; properties set between the two
            // calls take effect here.
            image.EndInit();
        }

        internal static void SetPrinterSettings(System.Drawing.Printing.PrintDocument document, System.Drawing.Printing.PrinterSettings settings, int key1, int key2)
        {
            document.PrinterSettings = settings;
        }
    }
}
