using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Geometry
{
    [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    public class CalibrationWindow : Window, IComponentConnector
    {
        internal System.Windows.Controls.Grid rootGrid;

        internal System.Windows.Controls.Label titleLabel;

        internal System.Windows.Controls.TextBox pathInput;

        internal System.Windows.Controls.Button browseButton;

        internal System.Windows.Controls.Border previewBorder;

        internal System.Windows.Controls.Image previewImage;

        internal System.Windows.Controls.Label widthLabel;

        internal System.Windows.Controls.TextBox widthInput;

        internal System.Windows.Controls.Label heightLabel;

        internal System.Windows.Controls.TextBox heightInput;

        internal System.Windows.Controls.CheckBox lockWidthBox;

        internal System.Windows.Controls.Label pixelSizeLabel;

        internal System.Windows.Controls.TextBox pixelSizeInput;

        internal System.Windows.Controls.Label pathLabel;

        internal System.Windows.Controls.TextBox dpiInput;

        internal System.Windows.Controls.Label ratioLabel;

        internal System.Windows.Controls.TextBox ratioInput;

        internal System.Windows.Controls.CheckBox fixedAspectBox;

        internal System.Windows.Controls.Label resultLabel;

        internal System.Windows.Controls.Button okButton;

        internal System.Windows.Controls.Button cancelButton;

        private bool _contentLoaded;

        public void InitializeComponent()
        {
            if (this._contentLoaded)
            {
                return;
            }
            this._contentLoaded = true;
            Uri resourceLocator = new Uri(StringDecoder.DecodeString4(1467998939), UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    ComponentBinder.AttachVisibilityHandler((CalibrationWindow)target, new DependencyPropertyChangedEventHandler(this.Window_IsVisibleChanged), 812, 813);
                    ((CalibrationWindow)target).Loaded += new RoutedEventHandler(this.Window_Loaded);
                    ((CalibrationWindow)target).Closing += new CancelEventHandler(this.Window_Closing);
                    ((CalibrationWindow)target).SizeChanged += new SizeChangedEventHandler(this.Window_SizeChanged);
                    return;
                case 2:
                    this.rootGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 3:
                    this.titleLabel = ((System.Windows.Controls.Label)(target));
                    return;
                case 4:
                    this.pathInput = ((System.Windows.Controls.TextBox)(target));
                    BitmapIconHelper.AttachKeyHandler(this.pathInput, new KeyEventHandler(this.PathInput_KeyDown), 735, 647);
                    return;
                case 5:
                    this.browseButton = ((System.Windows.Controls.Button)(target));
                    this.browseButton.Click += new RoutedEventHandler(this.BrowseButton_Click);
                    return;
                case 6:
                    this.previewBorder = ((System.Windows.Controls.Border)(target));
                    return;
                case 7:
                    this.previewImage = ((System.Windows.Controls.Image)(target));
                    return;
                case 8:
                    this.widthLabel = ((System.Windows.Controls.Label)(target));
                    return;
                case 9:
                    this.widthInput = ((System.Windows.Controls.TextBox)(target));
                    this.widthInput.TextChanged += new TextChangedEventHandler(this.WidthInput_TextChanged);
                    return;
                case 10:
                    this.heightLabel = ((System.Windows.Controls.Label)(target));
                    return;
                case 11:
                    this.heightInput = ((System.Windows.Controls.TextBox)(target));
                    this.heightInput.TextChanged += new TextChangedEventHandler(this.HeightInput_TextChanged);
                    return;
                case 12:
                    this.lockWidthBox = ((System.Windows.Controls.CheckBox)(target));
                    return;
                case 13:
                    this.pixelSizeLabel = ((System.Windows.Controls.Label)(target));
                    return;
                case 14:
                    this.pixelSizeInput = ((System.Windows.Controls.TextBox)(target));
                    this.pixelSizeInput.TextChanged += new TextChangedEventHandler(this.PixelSizeInput_TextChanged);
                    return;
                case 15:
                    this.pathLabel = ((System.Windows.Controls.Label)(target));
                    return;
                case 16:
                    this.dpiInput = ((System.Windows.Controls.TextBox)(target));
                    this.dpiInput.TextChanged += new TextChangedEventHandler(this.DpiInput_TextChanged);
                    return;
                case 17:
                    this.ratioLabel = ((System.Windows.Controls.Label)(target));
                    return;
                case 18:
                    this.ratioInput = ((System.Windows.Controls.TextBox)(target));
                    this.ratioInput.TextChanged += new TextChangedEventHandler(this.RatioInput_TextChanged);
                    return;
                case 19:
                    this.fixedAspectBox = ((System.Windows.Controls.CheckBox)(target));
                    return;
                case 20:
                    this.resultLabel = ((System.Windows.Controls.Label)(target));
                    return;
                case 21:
                    this.okButton = ((System.Windows.Controls.Button)(target));
                    this.okButton.Click += new RoutedEventHandler(this.OkButton_Click);
                    return;
                case 22:
                    this.cancelButton = ((System.Windows.Controls.Button)(target));
                    this.cancelButton.Click += new RoutedEventHandler(this.CancelButton_Click);
                    return;
                default:
                    this._contentLoaded = true;
                    return;
            }
        }
    }
}
