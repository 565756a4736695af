/*
 * An edit element that, once frozen, holds the scene selection and, on the next hit, records the
 * hit point and asks the user for an integer in a modal input dialog. Freeze copies the selection
 * into shapes, and GetChildren returns that same list, not a copy. HitTest does nothing until
 * Freeze has set the frozen flag. A confirmed dialog stores the converted value and marks the
 * element ready, while a cancelled one clears readiness. Reset clears both flags and the gathered
 * shapes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Windows;
using Microsoft.Win32;
using SlimDX.Direct3D9;
using SlimDX;

namespace Geometry
{
    public class DialogElement : ViewElement
    {
        private List<Shape2> shapes;
        private Point3D position;
        private int inputValue;
        /// <summary>
        /// Returns the point recorded by the last frozen HitTest, not a flag; a call through a
        /// ViewElement reference reaches the base bool IsReady instead.
        /// </summary>
        public Point3D IsReady()
        {
            return this.position;
        }
        /// <summary>
        /// Returns the integer last accepted from the dialog, 0 until one is entered.
        /// </summary>
        public int IsFrozen()
        {
            return this.inputValue;
        }
        public void SetInputValue(int value)
        {
            this.inputValue = value;
        }
        public DialogElement(LayoutState layout, GeometryManager manager)
            : base(layout, manager)
        {
            this.shapes = new List<Shape2>();
            this.inputValue = 0;
        }
        public override List<Shape2> GetChildren()
        {
            return this.shapes;
        }

        public override void Freeze()
        {
            base.Freeze();
            // Appends, so a second Freeze without Reset would hold the selection twice.
            this.shapes.AddRange(this.scene.GetSelection());
        }
        public override void Reset()
        {
            this.isFrozen = false;
            this.isReady = false;
            this.shapes.Clear();
            base.Reset();
        }
        public override bool HitTest(Point3D point)
        {
            if (!this.isFrozen)
            {
                return false;
            }
            this.position = point;
            InputDialog2 dialog = new InputDialog2();
            dialog.SetPromptText(CuboidModel.Concat(Localizer.ResourceLookup.Translate(StringDecoder.Decode(1825513519)), StringDecoder.Decode(1825513518), 279, 380));
            // The dialog opens pre-filled with the current value.
            dialog.SetInputText(this.inputValue.ToString());
            if (dialog.ShowDialog() == true)
            {
                this.inputValue = ValueConverter2.ToInt32(dialog.GetInputText(), this.inputValue);
                this.isReady = true;
                return true;
            }
            else
            {
                this.isReady = false;
                return false;
            }
        }

        /// <summary>
        /// DateTime inequality compares ticks only, so two values with equal ticks but a different
        /// Kind count as unchanged.
        /// </summary>
        internal static bool IsDateChanged(DateTime first, DateTime second, int key1, int key2)
        {
            return first != second;
        }

        /// <summary>
        /// SlimDX applies roll about Z, then pitch about X, then yaw about Y, all in radians.
        /// </summary>
        internal static SlimDX.Matrix CreateRotation(float yaw, float pitch, float roll, int key1, int key2)
        {
            return SlimDX.Matrix.RotationYawPitchRoll(yaw, pitch, roll);
        }
    }
}
