namespace Geometry
{
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Security;
    using System.Security.AccessControl;
    using System.Security.Permissions;
    using ICSharpCode.AvalonEdit;
    using ICSharpCode.AvalonEdit.Document;
    using System.IO;
    using Microsoft.Win32;
    using Geometry;
    using System.Text;
    using Control = System.Windows.Controls.Control;
    using System.Windows.Controls;
    using TextBox = System.Windows.Controls.TextBox;
    using ICSharpCode.AvalonEdit.Highlighting;


    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    public class EditorControl : System.Windows.Controls.UserControl, IComponentConnector
    {
        internal System.Windows.Controls.Grid rootGrid;

        internal System.Windows.Controls.WrapPanel toolbarPanel;

        internal System.Windows.Controls.Button openButton;

        internal System.Windows.Controls.Button saveButton;

        internal System.Windows.Controls.Button saveAsButton;

        internal System.Windows.Controls.Button findButton;

        internal System.Windows.Controls.Border editorBorder;

        private bool contentLoaded;

        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (this.contentLoaded)
            {
                return;
            }
            this.contentLoaded = true;
            System.Uri resourceLocator = new System.Uri(StringDecoder.DecodeString3(1540053279), UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocator);
        }

        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0"), EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    this.rootGrid = (System.Windows.Controls.Grid)target;
                    return;
                case 2:
                    this.toolbarPanel = (System.Windows.Controls.WrapPanel)target;
                    return;
                case 3:
                    this.openButton = (System.Windows.Controls.Button)target;
                    this.openButton.Click += new System.Windows.RoutedEventHandler(this.OnOpenClick);
                    return;
                case 4:
                    this.saveButton = (System.Windows.Controls.Button)target;
                    this.saveButton.Click += new System.Windows.RoutedEventHandler(this.OnSaveClick);
                    return;
                case 5:
                    this.saveAsButton = (System.Windows.Controls.Button)target;
                    this.saveAsButton.Click += new System.Windows.RoutedEventHandler(this.OnSaveAsClick);
                    return;
                case 6:
                    this.findButton = (System.Windows.Controls.Button)target;
                    this.findButton.Click += new System.Windows.RoutedEventHandler(this.OnFindClick);
                    return;
                case 7:
                    this.editorBorder = (System.Windows.Controls.Border)target;
                    return;
                default:
                    this.contentLoaded = true;
                    return;
            }
        }
    }
}
