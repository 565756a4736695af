/*
 * Static helpers that each wrap one WPF or System.Drawing call and take two integer keys, which
 * only GetElementSize reads. ElementEventArgs2 is event data holding an owner element and a target
 * operation list, both set by its constructor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using Microsoft.Win32;
using System.Windows.Interop;

namespace Geometry
{
    public partial class ColorSchemeUpdater : SketchElement
    {
        static internal double GetElementSize(FrameworkElement fe, int key1, int key2)
        {
            // The keys choose the result: for example key1 = 80 and key2 = 1 XOR to 81, giving the
            // declared Height, which is NaN when never set; any other pair gives the rendered
            // ActualWidth.
            if ((key2 ^ key1) == 81)
                return fe.Height;
            return fe.ActualWidth;
        }

        static internal void SetExpanded(TreeViewItem tvi, bool exp, int key1, int key2)
        {
            tvi.IsExpanded = exp;
        }

        static internal object ReadProperty(DependencyObject dpo, DependencyProperty dp, int key1, int key2)
        {
            // GetValue returns the effective value, so an inherited, styled or default value comes
            // back when no local value is set.
            return dpo.GetValue(dp);
        }

        static internal int GetTextLength(string s, int key1, int key2)
        {
            return s.Length;
        }
    }

    public class ElementEventArgs2 : EventArgs
    {
        SketchElement owner;
        DrillOperationList target;
        public SketchElement GetOwner() { return owner; }
        public void SetOwner(SketchElement value) { owner = value; }
        public DrillOperationList GetTarget() { return target; }
        public void SetTarget(DrillOperationList value) { target = value; }
        /// <summary>
        /// The operation list comes first and the element second, the reverse of the stored-field
        /// order.
        /// </summary>
        public ElementEventArgs2(DrillOperationList pm, SketchElement el)
        {
            this.SetOwner(el);
            this.SetTarget(pm);
        }

        static internal void DrawBorder(System.Drawing.Graphics g, System.Drawing.Pen p, int x, int y, int w, int h, int key1, int key2)
        {
            g.DrawRectangle(p, x, y, w, h);
        }

        static internal GridLength AutoGridLength(int key1, int key2)
        {
            return GridLength.Auto;
        }

        static internal DependencyObject GetVisualHit(HitTestResult htr, int key1, int key2)
        {
            return htr.VisualHit;
        }

        static internal void AttachPreviewMouseDown(UIElement uie, MouseButtonEventHandler mbeh, int key1, int key2)
        {
            // Each call adds another subscription, so attaching twice runs the handler twice per
            // press.
            uie.PreviewMouseDown += mbeh;
        }

        static internal System.Drawing.FontFamily GetFontFamily(System.Drawing.Font f, int key1, int key2)
        {
            return f.FontFamily;
        }
    }
}
