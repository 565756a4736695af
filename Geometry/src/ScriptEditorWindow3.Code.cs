namespace Geometry {
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Imaging;
    using System.Windows.Media.Media3D;
    

    /// <summary>The hand-written members of ScriptEditorWindow3; its markup is CadSettingsDialog.xaml.</summary>
    public partial class ScriptEditorWindow3 : global::System.Windows.Window {

        private ToolLibrary library;
        
        private ToolLibrary entries;
        
        private ItemNode currentNode;
        
        private CamOperation selectedOperation;
        
        private global::System.Collections.Generic.List<string> removedNames;
        
        public ScriptEditorWindow3(ToolLibrary library) {

            this.InitializeComponent();
            Localizer.ResourceLookup.RegisterLanguageChanged(new EventHandler(this.OnLanguageChanged));
            this.ApplyTexts();
            this.library = library;
            this.entries = library.Duplicate();
            this.removedNames = new List<string>();
            foreach (CamOperation operation in this.entries) {
                this.AddEntry(operation);
            }
        }
        
        private void OnLanguageChanged(object sender, EventArgs e) {
            this.ApplyTexts();
        }
        
        private void ApplyTexts() {
            this.OkButton.Content = Localizer.ResourceLookup.Translate(StringDecoder.ResolveString(1296866868));
            this.CancelButton.Content = Localizer.ResourceLookup.Translate(StringDecoder.DecryptString(65597427));
            this.AddButton.Content = Localizer.ResourceLookup.Translate(StringDecoder.DecodeString(1266591256));
            this.RemoveButton.Content = Localizer.ResourceLookup.Translate(StringDecoder.ResolveString2(2082973920));
            this.CreateButton.Content = Localizer.ResourceLookup.Translate(StringDecoder.Decode(1825513616));
            this.EditButton.Content = Localizer.ResourceLookup.Translate(StringDecoder.ResolveString(1296866818));
        }
        
        private void OnEditorValueChanged(object sender, EventArgs e) {
            AppPaths.BeginUpdate(false);
            EditorBase editor = sender as EditorBase;
            bool accepted = this.currentNode.SetParameter(this.PropertyView.IndexOfItem(editor), editor.GetValue());
            if (accepted) {
                this.AddProperty(this.PropertyView.IndexOfItem(editor));
                if (this.currentNode.HasFontFamilies()) {
                    for (int index = 0; index < this.currentNode.GetVersion(); index++) {
                        System.Windows.Media.FontFamily fontFamily = this.currentNode.GetFontFamily(index);
                        if ((fontFamily != null)) {
                            this.PropertyView.SetItemFontFamily(index, fontFamily);
                        }
                    }
                }
                this.UpdatePreview();
            } else {
                this.PropertyView.RemoveFrom(0);
                this.ShowNode(this.currentNode);
            }
            AppPaths.EndUpdate(false);
        }
        
        private void OnEntrySelectionChanged(object sender, SelectionChangedEventArgs e) {
            if ((this.EntryList.SelectedItem != null)) {
                this.selectedOperation = ((CamOperation)(((ListBoxItem)(this.EntryList.SelectedItem)).Tag));
                this.ShowNode(this.selectedOperation);
                return;
            }
            this.ShowNode(null);
        }
        
        private void UpdatePreview() {
            string imagePath;
            string typeName;
            
            if ((this.selectedOperation is MillTool)) {
                typeName = (this.selectedOperation as MillTool).GetTypeName();
                try {
                    
                    imagePath = AppPaths.GetImageFolder() + StringDecoder.ResolveString(1296867296) + typeName + StringDecoder.DecryptString(65597393);
                    if ((this.selectedOperation.Height != null)) {
                        if (global::System.IO.File.Exists(this.selectedOperation.Height)) {
                            imagePath = this.selectedOperation.Height;
                        }
                    }
                    if (global::System.IO.File.Exists(imagePath)) {
                        global::System.Windows.Media.Imaging.BitmapImage image = new global::System.Windows.Media.Imaging.BitmapImage(new global::System.Uri(imagePath));
                        this.PreviewBorder.Visibility = global::System.Windows.Visibility.Visible;
                        this.PreviewImage.Source = image;
                    }
                }
                catch (global::System.Exception exception) {
                    Logger.Log(new object[] { exception.Message });
                    this.PreviewBorder.Visibility = global::System.Windows.Visibility.Collapsed;
                }
            }
        }
        
        private void ShowNode(ItemNode node) {
            this.currentNode = node;
            if ((this.currentNode == null)) {
                this.PropertyView.RemoveFrom(-1);
            } else {
                this.PropertyView.RemoveFrom(-1);
                int count = this.currentNode.GetVersion();
                for (int index = 0; index < count; index++) {
                    this.AddProperty(index);
                }
                this.PropertyView.SetHiddenIndices(this.currentNode.GetHiddenIndices());
                this.PropertyView.SetSelectedIndices(this.currentNode.GetCodes());
            }
            this.PropertyView.RefreshLayout();
            this.UpdatePreview();
        }
        
        private void AddProperty(int index) {
            AppPaths.BeginUpdate(false);
            object value = this.currentNode.GetParameter(index);
            string name = this.currentNode.GetParameterName(index);
            string label = Localizer.ResourceLookup.Translate(name).Replace(StringDecoder.DecodeString2(673209425), index.ToString());
            if ((value is bool)) {
                this.PropertyView.AddTextProperty(label, value, index);
            }
            else {
                if ((value is string)) {
                    this.PropertyView.AddChoiceProperty(label, value, index);
                }
                else {
                    if ((value is System.Windows.Media.Color)) {
                        this.PropertyView.AddNumberProperty(label, value, index);
                    }
                    else {
                        if ((value is System.Array)) {
                            this.PropertyView.AddGroupProperty(label, value, index);
                        }
                        else {
                            if ((value is Point3D)) {
                                string text = Convert.ToString(value);
                                text = text.Remove(text.LastIndexOf(System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator.StartsWith(",") ? ';' : ','));
                                this.PropertyView.AddChoiceProperty(label, text, index);
                            }
                            else {
                                if ((value != null)) {
                                    this.PropertyView.AddChoiceProperty(label, Convert.ToString(value), index);
                                }
                            }
                        }
                    }
                }
            }
            if (this.currentNode.HasFontFamilies()) {
                System.Windows.Media.FontFamily fontFamily = this.currentNode.GetFontFamily(index);
                if ((fontFamily != null)) {
                    this.PropertyView.SetItemFontFamily(index, fontFamily);
                }
            }
            AppPaths.EndUpdate(false);
        }
        
        private void OnLoaded(object sender, RoutedEventArgs e) {
            this.PropertyView.Background = this.EntryList.Background;
            if ((this.entries.Count > 0)) {
                this.EntryList.SelectedIndex = 0;
            }
            this.Left = FontFactory.Api.GetDouble(StringDecoder.DecodeString5(1122166676), this.Left);
            this.Top = FontFactory.Api.GetDouble(StringDecoder.DecryptString(65597406), this.Top);
            this.Width = FontFactory.Api.GetDouble(StringDecoder.DecodeString4(877433954), this.Width);
            this.Height = FontFactory.Api.GetDouble(StringDecoder.ResolveString(1296867303), this.Height);
            this.LayoutGrid.ColumnDefinitions[0].Width = new System.Windows.GridLength(FontFactory.Api.GetDouble(StringDecoder.DecodeString4(877433953), 260d));
            GridLength columnWidth = this.LayoutGrid.ColumnDefinitions[0].Width;
            if ((columnWidth.Value > this.Width)) {
                this.LayoutGrid.ColumnDefinitions[0].Width = new System.Windows.GridLength(300d);
            }
            this.PropertyView.ColumnSplit = FontFactory.Api.GetDouble(StringDecoder.DecodeString2(673209417), 200d);
        }
        
        private void OnClosing(object sender, global::System.ComponentModel.CancelEventArgs e) {
            FontFactory.Api.SetValue(StringDecoder.ResolveString3(1195819707), this.Left);
            FontFactory.Api.SetValue(StringDecoder.DecodeString2(673209416), this.Top);
            FontFactory.Api.SetValue(StringDecoder.DecodeString4(877433954), this.Width);
            FontFactory.Api.SetValue(StringDecoder.DecodeString5(1122166677), this.Height);
            FontFactory.Api.SetValue(StringDecoder.DecodeString3(1419167401), this.LayoutGrid.ColumnDefinitions[0].ActualWidth);
            FontFactory.Api.SetValue(StringDecoder.DecodeString2(673209417), this.PropertyView.ColumnSplit);
        }
        
        private global::System.Windows.Controls.ListBoxItem AddEntry(CamOperation operation) {
            global::System.Windows.Controls.ListBoxItem item;
            
            item = new global::System.Windows.Controls.ListBoxItem();
            item.Content = operation.Offset;
            item.Tag = operation;
            this.EntryList.Items.Add(item);
            return item;
        }
        
        private void OnNewClick(object sender, System.Windows.RoutedEventArgs e) {
            global::Geometry.InputDialog2 dialog = new global::Geometry.InputDialog2();
            dialog.SetPromptText(Localizer.ResourceLookup.Translate(StringDecoder.ResolveString(1296866816)) + StringDecoder.ResolveString(1296866926));
            global::System.Nullable<bool> result = dialog.ShowDialog();
            if (result == true) {
                bool unique = true;
                foreach (CamOperation operation in this.entries) {
                    if (string.Equals(operation.Offset, dialog.GetInputText().Trim())) {
                        unique = false;
                        break;
                    }
                }
                if (dialog.GetInputText().Trim().Length == 0) {
                    global::System.Windows.MessageBox.Show(Localizer.ResourceLookup.Translate(StringDecoder.DecodeString4(877433965)).Replace(StringDecoder.DecodeString4(877433964), StringDecoder.ResolveString2(2082973739) + dialog.GetInputText() + StringDecoder.DecodeString5(1122166753)), Localizer.ResourceLookup.Translate(StringDecoder.DecodeString5(1122166666)), MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                if (unique) {
                    MillTool tool = new MillTool();
                    tool.Offset = dialog.GetInputText().Trim();
                    this.entries.Add(tool);
                    PointMath.ClearSelection(this.EntryList, 975, 970);
                    this.AddEntry(tool).IsSelected = true;
                }
                else {
                    global::System.Windows.MessageBox.Show(Localizer.ResourceLookup.Translate(StringDecoder.DecodeString2(673209420)).Replace(StringDecoder.DecodeString2(673209455), StringDecoder.DecodeString(1266591420) + dialog.GetInputText() + StringDecoder.DecodeString4(877434070)), Localizer.ResourceLookup.Translate(StringDecoder.DecodeString4(877433857)), MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }
        
        private void OnCloneClick(object sender, System.Windows.RoutedEventArgs e) {
            global::Geometry.InputDialog2 dialog = new global::Geometry.InputDialog2();
            dialog.SetPromptText(Localizer.ResourceLookup.Translate(StringDecoder.ResolveString3(1195819698)) + StringDecoder.ResolveString3(1195819629));
            global::System.Nullable<bool> result = dialog.ShowDialog();
            if (result == true) {
                bool unique = true;
                foreach (CamOperation operation in this.entries) {
                    if (string.Equals(operation.Offset, dialog.GetInputText().Trim())) {
                        unique = false;
                        break;
                    }
                }
                if (dialog.GetInputText().Trim().Length == 0) {
                    global::System.Windows.MessageBox.Show(Localizer.ResourceLookup.Translate(StringDecoder.Decode(1825513646)).Replace(StringDecoder.Decode(1825513623), StringDecoder.DecodeString5(1122166550) + dialog.GetInputText() + StringDecoder.ResolveString(1296867053)), Localizer.ResourceLookup.Translate(StringDecoder.ResolveString(1296866817)), MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                if (unique == false) {
                    global::System.Windows.MessageBox.Show(Localizer.ResourceLookup.Translate(StringDecoder.DecodeString2(673209420)).Replace(StringDecoder.DecodeString2(673209455), StringDecoder.DecodeString(1266591420) + dialog.GetInputText() + StringDecoder.DecodeString4(877434070)), Localizer.ResourceLookup.Translate(StringDecoder.DecodeString4(877433857)), MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                MillTool source = null;
                foreach (System.Windows.Controls.ListBoxItem item in this.EntryList.SelectedItems) {
                    source = ((MillTool)(item.Tag));
                }
                if ((source != null)) {
                    MillTool clone = new MillTool();
                    clone.Offset = dialog.GetInputText().Trim();
                    this.entries.Add(clone);
                    clone.AssignFrom(source);
                    PointMath.ClearSelection(this.EntryList, 383, 378);
                    this.AddEntry(clone).IsSelected = true;
                }
                else {
                    global::System.Windows.MessageBox.Show(Localizer.ResourceLookup.Translate(StringDecoder.DecodeString2(673209419)), Localizer.ResourceLookup.Translate(StringDecoder.DecodeString(1266591294)), MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }
        
        private void OnRemoveClick(object sender, System.Windows.RoutedEventArgs e) {
            System.Collections.Generic.List<global::System.Windows.Controls.ListBoxItem> items = new List<global::System.Windows.Controls.ListBoxItem>();
            foreach (global::System.Windows.Controls.ListBoxItem item in this.EntryList.SelectedItems) {
                items.Add(item);
            }
            foreach (global::System.Windows.Controls.ListBoxItem item in items) {
                CamOperation operation = ((CamOperation)(item.Tag));
                this.removedNames.Add(operation.Offset);
                this.entries.Remove(operation);
                this.EntryList.Items.Remove(item);
            }
        }
        
        private void OnRenameClick(object sender, System.Windows.RoutedEventArgs e) {
            global::System.Windows.Controls.ListBoxItem selected = null;
            foreach (global::System.Windows.Controls.ListBoxItem item in this.EntryList.SelectedItems) {
                selected = item;
                break;
            }
            if ((selected != null)) {
                CamOperation operation = ((CamOperation)(selected.Tag));
                global::Geometry.InputDialog2 dialog = new global::Geometry.InputDialog2();
                dialog.SetPromptText(Localizer.ResourceLookup.Translate(StringDecoder.DecodeString(1266591290)) + StringDecoder.DecodeString(1266591419));
                dialog.SetInputText(operation.Offset);
                global::System.Nullable<bool> result = dialog.ShowDialog();
                if (result == true) {
                    bool unique = true;
                    foreach (CamOperation other in this.entries) {
                        if ((other != operation)) {
                            if (string.Equals(other.Offset, dialog.GetInputText().Trim())) {
                                unique = false;
                                break;
                            }
                        }
                    }
                    if (dialog.GetInputText().Trim().Length == 0) {
                        global::System.Windows.MessageBox.Show(Localizer.ResourceLookup.Translate(StringDecoder.DecryptString(65597407)).Replace(StringDecoder.DecryptString(65597394), StringDecoder.ResolveString3(1195819721) + dialog.GetInputText() + StringDecoder.DecodeString(1266591322)), Localizer.ResourceLookup.Translate(StringDecoder.DecodeString(1266591294)), MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                    else {
                        if (unique) {
                            this.removedNames.Add(operation.Offset);
                            operation.Offset = dialog.GetInputText().Trim();
                            selected.Content = operation.Offset;
                        }
                        else {
                            global::System.Windows.MessageBox.Show(Localizer.ResourceLookup.Translate(StringDecoder.ResolveString2(2082973900)).Replace(StringDecoder.ResolveString2(2082973935), StringDecoder.DecodeString4(877434076) + dialog.GetInputText() + StringDecoder.Decode(1825513657)), Localizer.ResourceLookup.Translate(StringDecoder.Decode(1825513656)), MessageBoxButton.OK, MessageBoxImage.Hand);
                        }
                    }
                }
            }
        }
        
        private void OnMoveUpClick(object sender, System.Windows.RoutedEventArgs e) {
            global::System.Windows.Controls.ListBoxItem selected = null;
            foreach (global::System.Windows.Controls.ListBoxItem item in this.EntryList.SelectedItems) {
                selected = item;
                break;
            }
            if ((selected != null)) {
                int index = this.EntryList.Items.IndexOf(selected);
                if ((index > 0)) {
                    this.EntryList.Items.RemoveAt(index);
                    this.EntryList.Items.Insert((index - 1), selected);
                    CamOperation operation = this.entries[index];
                    this.entries.RemoveAt(index);
                    this.entries.Insert((index - 1), operation);
                    selected.IsSelected = true;
                }
            }
        }
        
        private void OnMoveDownClick(object sender, System.Windows.RoutedEventArgs e) {
            global::System.Windows.Controls.ListBoxItem selected = null;
            foreach (global::System.Windows.Controls.ListBoxItem item in this.EntryList.SelectedItems) {
                selected = item;
                break;
            }
            if ((selected != null)) {
                int index = this.EntryList.Items.IndexOf(selected);
                if ((index < (this.entries.Count - 1))) {
                    this.EntryList.Items.RemoveAt(index);
                    this.EntryList.Items.Insert((index + 1), selected);
                    CamOperation operation = this.entries[index];
                    this.entries.RemoveAt(index);
                    this.entries.Insert((index + 1), operation);
                    selected.IsSelected = true;
                }
            }
        }
        
        private void OnOkClick(object sender, System.Windows.RoutedEventArgs e) {
            this.DialogResult = new System.Nullable<bool>(true);
            this.library.Clear();
            this.library.AddRange(this.entries);
            foreach (string name in this.removedNames) {
                string fileName = name;
                if ((fileName != null)) {
                    char[] invalidChars = GeometryBuffer2.GetInvalidChars(492, 498);
                    for (int index = 0; index < invalidChars.Length; index++) {
                        fileName = fileName.Replace(invalidChars[index], '_');
                    }
                    fileName = fileName.Replace(' ', '_');
                    FileHelper.DeleteFile(AppPaths.GetDataFolder() + StringDecoder.DecodeString5(1122166692) + fileName + StringDecoder.DecodeString3(1419167473));
                }
            }
            this.Close();
        }
        
        private void OnCancelClick(object sender, System.Windows.RoutedEventArgs e) {
            this.DialogResult = new System.Nullable<bool>(false);
            this.Close();
        }
        
        internal static void SetPointX(ref System.Drawing.Point point, int x, int key1, int key2) {
            point.X = x;
        }

        internal static void CloseXmlElement(System.Xml.XmlWriter writer, int key1, int key2) {
            writer.WriteEndElement();
        }
    }
}
