using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Geometry;
using SlimDX;

namespace Geometry
{
    /// <summary>The hand-written members of ViewportControl; its markup is ViewportControl.Layout.xaml.</summary>
    public partial class ViewportControl : UserControl
    {
        public ViewportControl()
        {
            this.InitializeComponent();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            Geometry.ChartPanel.GetMousePosition(e, this, 689, 696);
            base.OnMouseMove(e);
        }

        internal static SlimDX.Vector3 NormalizeVector(SlimDX.Vector3 vector, int key1, int key2)
        {
            return SlimDX.Vector3.Normalize(vector);
        }

        internal static void AddFocusHandler(UIElement element, RoutedEventHandler handler, int key1, int key2)
        {
            element.GotFocus += handler;
        }

        internal static SlimDX.Matrix CreatePerspective(float width, float height, float nearPlane, float farPlane, int key1, int key2)
        {
            return SlimDX.Matrix.PerspectiveLH(width, height, nearPlane, farPlane);
        }
    }
}
