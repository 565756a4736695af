#pragma warning disable 1591

namespace Geometry {
    
    
    /// <summary>
    /// ParameterEditorWindow
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    public partial class ParameterEditorWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        
        private bool result;
        
        private global::Geometry.DocumentBase document;
        
        public ParameterEditorWindow(global::Geometry.DocumentBase document) {
            this.InitializeComponent();
            this.document = document;
            if (AppSettings.GetOptions().ToString().Contains("OwnerDlgIgrone")) {
                WindowStyle = System.Windows.WindowStyle.ToolWindow;
            }
            this.LocalizeCaptions();
            this.LoadParameters();
        }
        
        private void LoadParameters() {
            if ((this.document.GetParameters().Count == 0)) {
                this.document.GetParameters().SetValue("X軸位置,Y軸位置,最小値,最大値,最小回転,最大回転,スケール,不透明度,拡散,反射,反射強度,透過,透過強度,鏡面強度,泡立ち,屈折率,倍率", "名前,値");
                this.document.GetParameters().SetValue("変更しない,変更しない,変更しない,変更しない,変更しない,変更しない,変更しない,変更しない,変更しない,変更しない,変更しない,変更しない,変更しない,変更しない,変更しない,変更しない,変更しない", "など,など");
                this.document.GetParameters().SetValue("，", "名前");
            }
            foreach (global::Geometry.NamedValue parameter in this.document.GetParameters()) {
                this.AddRow(parameter);
            }
        }
        
        private void AddRow(global::Geometry.NamedValue parameter) {
            System.Windows.Controls.Grid row = new System.Windows.Controls.Grid();
            System.Windows.Controls.ColumnDefinition nameColumn = new System.Windows.Controls.ColumnDefinition();
            nameColumn.Width = new System.Windows.GridLength(100.0);
            row.ColumnDefinitions.Add(nameColumn);
            System.Windows.Controls.TextBox nameTextBox = new System.Windows.Controls.TextBox();
            nameTextBox.Name = "TextBox1";
            nameTextBox.Width = 100;
            nameTextBox.Text = parameter.Name;
            nameTextBox.Visibility = System.Windows.Visibility.Collapsed;
            nameTextBox.KeyUp += new System.Windows.Input.KeyEventHandler(this.NameTextBox_KeyUp);
            System.Windows.Controls.Grid.SetColumn(nameTextBox, 0);
            row.Children.Add(nameTextBox);
            System.Windows.Controls.Label nameLabel = new System.Windows.Controls.Label();
            nameLabel.Name = "Label1";
            nameLabel.Width = 100;
            nameLabel.Content = parameter.Name;
            System.Windows.Controls.Grid.SetColumn(nameLabel, 0);
            row.Children.Add(nameLabel);
            System.Windows.Controls.ColumnDefinition valueColumn = new System.Windows.Controls.ColumnDefinition();
            valueColumn.Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star);
            row.ColumnDefinitions.Add(valueColumn);
            System.Windows.Controls.TextBox valueTextBox;
            valueTextBox = new System.Windows.Controls.TextBox();
            valueTextBox.Name = "TextBox2";
            valueTextBox.Width = 200.0;
            valueTextBox.Text = parameter.Value;
            valueTextBox.Visibility = System.Windows.Visibility.Collapsed;
            valueTextBox.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            valueTextBox.KeyUp += new System.Windows.Input.KeyEventHandler(this.ValueTextBox_KeyUp);
            System.Windows.Controls.Grid.SetColumn(valueTextBox, 1);
            row.Children.Add(valueTextBox);
            System.Windows.Controls.Label valueLabel;
            valueLabel = new System.Windows.Controls.Label();
            valueLabel.Name = "Label2";
            valueLabel.Content = parameter.Value;
            valueLabel.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            System.Windows.Controls.Grid.SetColumn(valueLabel, 1);
            row.Children.Add(valueLabel);
            this.itemsList.Items.Add(row);
        }
        
        private void NameTextBox_KeyUp(object sender, System.Windows.Input.KeyEventArgs e) {
            ((System.Windows.Controls.Label)(CanvasHelper.FindChild(this.itemsList.SelectedItem as System.Windows.FrameworkElement, "Label1"))).Content = ((sender as System.Windows.Controls.TextBox).Text);
            if ((e.Key == System.Windows.Input.Key.Return)) {
                ((System.Windows.Controls.Label)(CanvasHelper.FindChild(this.itemsList.SelectedItem as System.Windows.FrameworkElement, "Label2"))).Focus();
            }
        }
        
        private void ValueTextBox_KeyUp(object sender, System.Windows.Input.KeyEventArgs e) {
            ((System.Windows.Controls.Label)(CanvasHelper.FindChild(this.itemsList.SelectedItem as System.Windows.FrameworkElement, "Label2"))).Content = ((sender as System.Windows.Controls.TextBox).Text);
            if ((e.Key == System.Windows.Input.Key.Return)) {
                this.itemsList.SelectedIndex = -1;
            }
        }
        
        private void OnListResized() {
        }
        
        private void LocalizeCaptions() {
            this.saveButton.Content = Localizer.Creator.Translate("決定");
            this.cancelButton.Content = Localizer.Creator.Translate("キャンセル");
            this.addButton.Content = Localizer.Creator.Translate("名前を付けて保存...");
            this.removeButton.Content = Localizer.Creator.Translate("行削除");
        }
        
        private void SaveButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            this.document.GetParameters().Clear();
            foreach (System.Windows.FrameworkElement item in this.itemsList.Items) {
                global::Geometry.NamedValue parameter = new global::Geometry.NamedValue(((System.Windows.Controls.TextBox)(CanvasHelper.FindChild(item, "TextBox1"))).Text, ((System.Windows.Controls.TextBox)(CanvasHelper.FindChild(item, "TextBox2"))).Text);
                if ((parameter.Value == "，")) {
                    continue;
                }
                if ((parameter.Name == "名前")) {
                    continue;
                }
                this.document.GetParameters().Add(parameter);
            }
            this.result = (this.document.GetParameters().Count > 0);
            this.Close();
        }
        
        private void CancelButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            this.result = false;
            this.Close();
        }
        
        private void AddButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            this.AddRow(new global::Geometry.NamedValue(Localizer.Creator.Translate("名前"), Localizer.Creator.Translate("値")));
        }
        
        private void RemoveButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            if ((this.itemsList.SelectedIndex >= 0)) {
                this.itemsList.Items.RemoveAt(this.itemsList.SelectedIndex);
            }
        }
        
        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e) {
            this.FitHeightToContent();
        }
        
        private void FitHeightToContent() {
            this.InvalidateMeasure();
            double contentHeight = this.ActualHeight - this.layoutGrid.RowDefinitions[0].ActualHeight;
            double rowHeight = 8.0;
            if ((this.document.GetParameters().Count > 0)) {
                rowHeight = (this.itemsList.Items[0] as System.Windows.Controls.Grid).ActualHeight;
            }
            double height = ((rowHeight * System.Math.Min(10, this.itemsList.Items.Count)) + contentHeight);
            System.Windows.Thickness margin = this.itemsList.Margin;
            height = (height + (margin.Top + margin.Bottom));
            this.Height = ((height + 3) + this.layoutGrid.RowDefinitions[0].ActualHeight);
            if ((this.Height != contentHeight)) {
                Top = (Top - (System.Math.Abs((this.Height - contentHeight)) / 2));
            }
        }
        
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            DialogResult = this.result;
        }
        
        private void Window_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e) {
            this.itemsList.Height = (this.layoutGrid.RowDefinitions[0].ActualHeight - 10);
            this.OnListResized();
        }
        
        private void ItemsList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            if ((this.itemsList.SelectedItem != null)) {
                ((System.Windows.Controls.TextBox)(CanvasHelper.FindChild(this.itemsList.SelectedItem as System.Windows.FrameworkElement, "TextBox1"))).Visibility = System.Windows.Visibility.Visible;
                ((System.Windows.Controls.TextBox)(CanvasHelper.FindChild(this.itemsList.SelectedItem as System.Windows.FrameworkElement, "TextBox2"))).Visibility = System.Windows.Visibility.Visible;
                ((System.Windows.Controls.Label)(CanvasHelper.FindChild(this.itemsList.SelectedItem as System.Windows.FrameworkElement, "Label1"))).Visibility = System.Windows.Visibility.Collapsed;
                ((System.Windows.Controls.Label)(CanvasHelper.FindChild(this.itemsList.SelectedItem as System.Windows.FrameworkElement, "Label2"))).Visibility = System.Windows.Visibility.Collapsed;
            }
            foreach (System.Windows.FrameworkElement item in this.itemsList.Items) {
                if (((object)item != this.itemsList.SelectedItem)) {
                    ((System.Windows.Controls.TextBox)(CanvasHelper.FindChild(item, "TextBox1"))).Visibility = System.Windows.Visibility.Collapsed;
                    ((System.Windows.Controls.TextBox)(CanvasHelper.FindChild(item, "TextBox2"))).Visibility = System.Windows.Visibility.Collapsed;
                    ((System.Windows.Controls.Label)(CanvasHelper.FindChild(item, "Label1"))).Visibility = System.Windows.Visibility.Visible;
                    ((System.Windows.Controls.Label)(CanvasHelper.FindChild(item, "Label2"))).Visibility = System.Windows.Visibility.Visible;
                }
            }
        }
    }
}

#pragma warning restore 1591
