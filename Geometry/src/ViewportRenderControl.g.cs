namespace Geometry {


    /// <summary>
    /// ViewerControl
    /// </summary>
    public partial class ViewerControl : 
            global::System.Windows.Controls.ContentControl,
            global::System.Windows.Markup.IComponentConnector {

        public void InitializeComponent() {
            if (isInitialized) {
                return;
            }
            isInitialized = true;

            

            #line 1 "..\..\..\AppView\Controls\ViewportRenderControl.xaml"
            global::System.Uri resourceLocater = new global::System.Uri(global::Geometry.StringDecoder.ResolveString(1296867115), global::System.UriKind.Relative);

            #line default
            #line hidden

            
            #line 1 "..\..\..\AppView\Controls\ViewportRenderControl.xaml"
            ElementEntry.LoadXaml(this, resourceLocater, 261, 265);

            #line default
        }

        internal global::System.Delegate CreateDelegate(global::System.Type delegateType, string handler) {
            return RecordListParser.BindDelegate(delegateType, this, handler, 331, 351);
        }
    }
}
