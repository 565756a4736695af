/*
 * A user control whose constructor loads its XAML-defined content; its mouse-move override reads
 * the pointer position relative to itself, then passes the event on to the base UserControl
 * handling.
 */
namespace Geometry{
    using System.Runtime.CompilerServices;
    using System.CodeDom.Compiler;
    using System.Management;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    public partial class StatusPanel:UserControl {
        public StatusPanel() {
            this.InitializeComponent();
        }
        protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e) {
            e.GetPosition(this);
            base.OnMouseMove(e);
        }
    }
}
