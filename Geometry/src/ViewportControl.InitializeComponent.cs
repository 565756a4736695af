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
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    public partial class ViewportControl
      : UserControl,
        IComponentConnector
    {
        internal OutlinePanel HostView;

        private bool contentLoaded;

        public void InitializeComponent()
        {
            if (this.contentLoaded)
            {
                return;
            }
            this.contentLoaded = true;
            Uri resourceLocator = new Uri(StringDecoder.DecodeString3(1419167717), UriKind.Relative);
            ElementEntry.LoadXaml(this, resourceLocator, 870, 874);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            if (connectionId == 1)
            {
                this.HostView = (OutlinePanel)target;
            }
            else
            {
                this.contentLoaded = true;
            }
        }
    }
}
