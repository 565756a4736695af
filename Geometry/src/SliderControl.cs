using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Geometry;

namespace Geometry
{
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    public class SliderControl
      : UserControl,
        IComponentConnector
    {
        internal Border TrackBorder;

        internal Polygon Indicator;

        private bool contentLoaded;

        public void InitializeComponent()
        {
            if (this.contentLoaded)
            {
                return;
            }
            this.contentLoaded = true;
            Uri resourceLocator = new Uri(StringDecoder.DecodeString5(1122166490), UriKind.Relative);
            ElementEntry.LoadXaml(this, resourceLocator, 86, 90);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    this.TrackBorder = (Border)target;
                    break;
                case 2:
                    this.Indicator = (Polygon)target;
                    break;
                default:
                    this.contentLoaded = true;
                    break;
            }
        }
    }
}
