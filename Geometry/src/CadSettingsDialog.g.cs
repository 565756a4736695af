#pragma warning disable 1591

namespace Geometry {
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Imaging;
    using System.Windows.Media.Media3D;
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    public class ScriptEditorWindow3 : global::System.Windows.Window, global::System.Windows.Markup.IComponentConnector {
        
        internal global::System.Windows.Controls.Grid LayoutGrid;
        
        internal global::System.Windows.Controls.ListBox EntryList;
        
        internal global::Geometry.OutlinePanel PropertyView;
        
        internal global::System.Windows.Controls.Border PreviewBorder;
        
        internal global::System.Windows.Controls.Image PreviewImage;
        
        internal global::System.Windows.Controls.Button AddButton;
        
        internal global::System.Windows.Controls.Button CreateButton;
        
        internal global::System.Windows.Controls.Button EditButton;
        
        internal global::System.Windows.Controls.Button RemoveButton;
        
        internal global::System.Windows.Controls.Button MoveUpButton;
        
        internal global::System.Windows.Controls.Button MoveDownButton;
        
        internal global::System.Windows.Controls.Button OkButton;
        
        internal global::System.Windows.Controls.Button CancelButton;
        
        private bool contentLoaded;
        
        public void InitializeComponent() {
            if (this.contentLoaded) {
                return;
            }
            this.contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(StringDecoder.DecodeString(1266591289), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void global::System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            ((ScriptEditorWindow3)(target)).Loaded += new System.Windows.RoutedEventHandler(this.OnLoaded);
            ((ScriptEditorWindow3)(target)).Closing += new System.ComponentModel.CancelEventHandler(this.OnClosing);
            return;
            case 2:
            this.LayoutGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 3:
            this.EntryList = ((System.Windows.Controls.ListBox)(target));
            this.EntryList.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.OnEntrySelectionChanged);
            return;
            case 4:
            this.PropertyView = ((global::Geometry.OutlinePanel)(target));
            return;
            case 5:
            this.PreviewBorder = ((System.Windows.Controls.Border)(target));
            return;
            case 6:
            this.PreviewImage = ((System.Windows.Controls.Image)(target));
            return;
            case 7:
            this.AddButton = ((System.Windows.Controls.Button)(target));
            this.AddButton.Click += new System.Windows.RoutedEventHandler(this.OnNewClick);
            return;
            case 8:
            this.CreateButton = ((System.Windows.Controls.Button)(target));
            this.CreateButton.Click += new System.Windows.RoutedEventHandler(this.OnCloneClick);
            return;
            case 9:
            this.EditButton = ((System.Windows.Controls.Button)(target));
            this.EditButton.Click += new System.Windows.RoutedEventHandler(this.OnRenameClick);
            return;
            case 10:
            this.RemoveButton = ((System.Windows.Controls.Button)(target));
            this.RemoveButton.Click += new System.Windows.RoutedEventHandler(this.OnRemoveClick);
            return;
            case 11:
            this.MoveUpButton = ((System.Windows.Controls.Button)(target));
            this.MoveUpButton.Click += new System.Windows.RoutedEventHandler(this.OnMoveUpClick);
            return;
            case 12:
            this.MoveDownButton = ((System.Windows.Controls.Button)(target));
            this.MoveDownButton.Click += new System.Windows.RoutedEventHandler(this.OnMoveDownClick);
            return;
            case 13:
            this.OkButton = ((System.Windows.Controls.Button)(target));
            this.OkButton.Click += new System.Windows.RoutedEventHandler(this.OnOkClick);
            return;
            case 14:
            this.CancelButton = ((System.Windows.Controls.Button)(target));
            this.CancelButton.Click += new System.Windows.RoutedEventHandler(this.OnCancelClick);
            return;
            }
            this.contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
