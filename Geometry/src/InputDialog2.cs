using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Globalization;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using TORVITRO.Motion;

namespace Geometry
{
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    public class InputDialog2 : Window, IComponentConnector
    {
        internal Label promptLabel;
        internal TextBox inputBox;
        internal Button okButton;
        internal Button cancelButton;
        bool _contentLoaded;

        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            Uri resourceLocator = new Uri(StringDecoder.DecryptString(65597074), UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    ((InputDialog2)target).IsVisibleChanged += new DependencyPropertyChangedEventHandler(OnIsVisibleChanged);
                    ((InputDialog2)target).Loaded += new RoutedEventHandler(OnLoaded);
                    ((InputDialog2)target).Closing += new CancelEventHandler(OnClosing);
                    return;
                case 2:
                    promptLabel = (Label)target;
                    return;
                case 3:
                    inputBox = (TextBox)target;
                    inputBox.PreviewKeyUp += new KeyEventHandler(OnInputKeyUp);
                    return;
                case 4:
                    okButton = (Button)target;
                    okButton.Click += new RoutedEventHandler(OnOkClick);
                    return;
                case 5:
                    cancelButton = (Button)target;
                    cancelButton.Click += new RoutedEventHandler(OnCancelClick);
                    return;
            }
            _contentLoaded = true;
        }
    }
}
