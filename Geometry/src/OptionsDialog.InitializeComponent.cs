using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Media3D;

namespace Geometry {
    [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    public class OptionsDialog : Window, IComponentConnector {
        internal Label HeaderLabel;
        internal RadioButton FirstRadio;
        internal RadioButton SecondRadio;
        internal CheckBox FirstCheck;
        internal CheckBox SecondCheck;
        internal Label StatusLabel;
        internal TextBox InputBox;
        internal Button OkButton;
        internal Button CancelButton;

        private bool _contentLoaded;
        public void InitializeComponent() {
            if (this._contentLoaded) {
                return;
            }
            this._contentLoaded = true;
			Uri resourceLocator = new Uri(StringDecoder.ResolveString2(2082973911), UriKind.Relative);
			ElementEntry.LoadXaml(this, resourceLocator, 182, 186);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId) {
                case 1:
                ActionPanel.AddLoadedHandler((OptionsDialog)target, new System.Windows.RoutedEventHandler(this.Window_Loaded), 701, 727);
                return;
                case 2:
                this.HeaderLabel = ((System.Windows.Controls.Label)(target)); return;
                case 3:
                this.FirstRadio = ((System.Windows.Controls.RadioButton)(target)); return;
                case 4:
                this.SecondRadio = ((System.Windows.Controls.RadioButton)(target)); return;
                case 5:
                this.FirstCheck = ((System.Windows.Controls.CheckBox)(target)); return;
                case 6:
                this.SecondCheck = ((System.Windows.Controls.CheckBox)(target)); return;
                case 7:
                this.StatusLabel = ((System.Windows.Controls.Label)(target)); return;
                case 8:
                this.InputBox = ((System.Windows.Controls.TextBox)(target)); return;
                case 9:
                this.OkButton = ((System.Windows.Controls.Button)(target));
				ClickBinder2.AddClickHandler(this.OkButton, new System.Windows.RoutedEventHandler(this.OkButton_Click), 764, 683);
                return;
                case 10:
                this.CancelButton = ((System.Windows.Controls.Button)(target));
                this.CancelButton.Click += new System.Windows.RoutedEventHandler(this.CancelButton_Click);
                return;
            }
            this._contentLoaded = true;
        }
    }
}
