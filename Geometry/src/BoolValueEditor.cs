/*
 * A check-box editor that keeps a bool copy of the edited value in step with a CheckBox. When the
 * owner sets Value, the base class calls UpdateDisplay, which copies the value into isChecked and
 * onto the box. When the box changes, OnCheckedChanged saves the old state in previousValue,
 * stores the new one in both fields and raises the base value-changed event. The file also holds
 * small static helpers for a point, a PDF polyline and a timer.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using PdfSharp.Drawing;

namespace Geometry
{
    public class BoolValueEditor : ValueEditor
    {
        /// <summary>
        /// Mirrors value as a plain bool, so OnCheckedChanged can read the old state before it is
        /// overwritten.
        /// </summary>
        private bool isChecked;
        private CheckBox checkBox;

        public BoolValueEditor(PageStrip owner)
            : base(owner)
        {
            this.checkBox = new CheckBox();
            ObjectConverter.SetVerticalAlignment(this.checkBox, VerticalAlignment.Center, 638, 533);
            PathRenderer.SetMargin(this.checkBox, new Thickness(2d, 0d, 0d, 0d), 640, 707);
            PrimaryKeyTables.BindCheckedChanged(this.checkBox, new RoutedEventHandler(this.OnCheckedChanged), 449, 385);
            // Unchecked is wired directly to the same handler, so a change to false made by
            // UpdateDisplay also runs OnCheckedChanged and raises the event.
            this.checkBox.Unchecked += new RoutedEventHandler(this.OnCheckedChanged);
        }

        private void OnCheckedChanged(object sender, RoutedEventArgs e)
        {
            // Must run before the next line, which overwrites isChecked.
            previousValue = this.isChecked;
            // GetValueOrDefault turns an indeterminate (null) box state into false, so value
            // always receives a plain bool.
            this.value = this.isChecked = this.checkBox.IsChecked.GetValueOrDefault();
            this.OnValueChanged(EventArgs.Empty);
        }

        public override void AttachHandlers()
        {
            Sample.DetachCheckedHandler(this.checkBox, new RoutedEventHandler(this.OnCheckedChanged), 951, 960);
            base.AttachHandlers();
        }

        public override void AttachToBorder(Border target)
        {
            base.AttachToBorder(target);
            PackageHeader.SetDecoratorChild(target, this.checkBox, 828, 822);
        }

        protected override void UpdateDisplay()
        {
            // Requires value to be a boxed bool; null or any other type throws on this cast.
            this.isChecked = (bool)value;
            this.checkBox.IsChecked = new bool?(this.isChecked);
        }

        protected override void UpdateEnabledState()
        {
            BaseTool.SetIsEnabled(this.checkBox, !isReadOnly, 801, 829);
        }

        public override void FocusEditor()
        {
            // Focuses the control itself rather than the inner check box.
            this.Focus();
        }

        internal static void SetPointX(ref System.Drawing.Point point, int x, int key1, int key2)
        {
            // The point is passed by ref, so this change lands on the caller's struct and not on a
            // copy.
            point.X = x;
        }

        internal static void DrawPolyline(XGraphics graphics, XPen pen, XPoint[] points, int key1, int key2)
        {
            graphics.DrawLines(pen, points);
        }

        internal static void DetachTimerTick(DispatcherTimer timer, EventHandler handler, int key1, int key2)
        {
            timer.Tick -= handler;
        }
    }
}
