/*
 * Carries an untyped Payload with view events and offers static pass-through helpers whose two int
 * arguments are ignored.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PdfSharp.Drawing;

namespace Geometry
{
    public class ViewEventArgs : EventArgs
    {
        public object Payload;

        internal static MouseButtonState GetRightButtonState(MouseEventArgs args, int key1, int key2)
        {
            return args.RightButton;
        }

        internal static object InvokeScript(TORVITRO.Script.Script script, object target, string methodName, int key1, int key2)
        {
            return script.Method(target, methodName);
        }

        /// <summary>
        /// Relies on XUnit's implicit conversion from double.
        /// </summary>
        internal static XUnit ToXUnit(double value, int key1, int key2)
        {
            return value;
        }
    }
}
