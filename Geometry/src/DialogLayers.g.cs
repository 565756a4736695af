namespace Geometry {
    
    public partial class FilterDialog : global::System.Windows.Window {
        
        private bool accepted;
        
        private global::System.Collections.Generic.List<string> selectedNames;
        
        private bool includeMeshes;
        
        private bool includeOther;
        
        private bool includeCurves;
        
        private bool includeText;
        
        private bool includeDimensions;
        
        private bool optionA;
        
        private bool optionB;
        
        private bool optionC;
        
        private bool pageChecksLinked;
        
        private bool optionChecksLinked;
        
        public global::System.Collections.Generic.List<string> SelectedNames() {
            return this.selectedNames;
        }

        public bool IncludeMeshes() {
            return this.includeMeshes;
        }
        
        public bool IncludeCurves() {
            return this.includeCurves;
        }

        public bool IncludeText() {
            return this.includeText;
        }
        
        public bool IncludeDimensions() {
            return this.includeDimensions;
        }

        public FilterDialog(global::System.Collections.Generic.List<string> layerNames) {
            this.InitializeComponent();
            if (Metrics.GetPlatformName().ToUpper().Contains(StringDecoder.DecryptString3(871140196))) {
                this.WindowStyle = global::System.Windows.WindowStyle.ToolWindow;
            }
            this.ApplyTexts();
            this.pageList.Items.Clear();
            foreach (string layerName in layerNames) {
                global::System.Windows.Controls.ListBoxItem item = this.CreateCheckItem(layerName, new global::System.Windows.RoutedEventHandler(this.OnPageItemCheckChanged));
                this.pageList.Items.Add(item);
            }
            this.includeText = global::Geometry.PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.DecodeString4(978986874), true);
            this.includeDimensions = global::Geometry.PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.DecodeString2(417595510), true);
            this.includeCurves = global::Geometry.PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.DecodeString3(1596659449), true);
            this.optionA = global::Geometry.PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.DecryptString4(1188681603), false);
            this.optionB = global::Geometry.PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.ResolveCachedString(1265196926), false);
            this.optionC = global::Geometry.PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.DecodeString4(978986873), false);
            this.optionList.Items.Clear();
            this.optionList.Items.Add(this.CreateCheckItem(global::Geometry.DocumentManager.Instance.Translate(StringDecoder.DecodeString(1390533300)), new global::System.Windows.RoutedEventHandler(this.OnOptionItemCheckChanged)));
            this.optionList.Items.Add(this.CreateCheckItem(global::Geometry.DocumentManager.Instance.Translate(StringDecoder.DecodeString(1390533303)), new global::System.Windows.RoutedEventHandler(this.OnOptionItemCheckChanged)));
            this.optionList.Items.Add(this.CreateCheckItem(global::Geometry.DocumentManager.Instance.Translate(StringDecoder.DecodeString(1390533302)), new global::System.Windows.RoutedEventHandler(this.OnOptionItemCheckChanged)));
            this.optionCheckA.IsChecked = this.optionA;
            this.optionCheckB.IsChecked = this.optionB;
            this.optionCheckC.IsChecked = this.optionC;
            this.selectAllPagesCheck.IsChecked = true;
            this.pageChecksLinked = true;
            this.optionChecksLinked = true;
            this.OnOptionItemCheckChanged(null, null);
        }
        
        private global::System.Windows.Controls.ListBoxItem CreateCheckItem(string text, global::System.Windows.RoutedEventHandler handler) {
            global::System.Windows.Controls.ListBoxItem item = new global::System.Windows.Controls.ListBoxItem();
            global::System.Windows.Controls.Border border = new global::System.Windows.Controls.Border();
            global::System.Windows.Controls.CheckBox check = new global::System.Windows.Controls.CheckBox();
            check.Name = StringDecoder.DecryptString3(871140223);
            check.IsChecked = true;
            check.Checked += handler;
            check.Unchecked += handler;
            global::System.Windows.Controls.TextBlock label = new global::System.Windows.Controls.TextBlock();
            label.Name = StringDecoder.DecryptString2(920047049);
            label.Text = text;
            label.Margin = new global::System.Windows.Thickness(5, 0, 0, 0);
            global::System.Windows.Controls.StackPanel panel = new global::System.Windows.Controls.StackPanel();
            panel.Orientation = global::System.Windows.Controls.Orientation.Horizontal;
            border.Child = panel;
            panel.Children.Add(check);
            panel.Children.Add(label);
            item.Content = border;
            if (label.Text == global::Geometry.DocumentManager.Instance.Translate(StringDecoder.DecryptString3(871140222))) {
                check.IsChecked = this.includeCurves;
            }
            if (label.Text == global::Geometry.DocumentManager.Instance.Translate(StringDecoder.ResolveCachedString(1265196927))) {
                check.IsChecked = this.includeText;
            }
            if (label.Text == global::Geometry.DocumentManager.Instance.Translate(StringDecoder.DecryptString3(871140221))) {
                check.IsChecked = this.includeDimensions;
            }
            return item;
        }
        
        protected override void OnKeyDown(global::System.Windows.Input.KeyEventArgs e) {
            if (e.Key == global::System.Windows.Input.Key.Space) {
                if ((global::System.Windows.Input.Keyboard.Modifiers & global::System.Windows.Input.ModifierKeys.Control) == global::System.Windows.Input.ModifierKeys.Control) {
                    if (this.WindowStyle == global::System.Windows.WindowStyle.None) {
                        this.WindowStyle = global::System.Windows.WindowStyle.ToolWindow;
                        this.Height = this.Height + 20;
                    }
                    else {
                        if (!Metrics.GetPlatformName().ToUpper().Contains(StringDecoder.DecodeString2(417595507))) {
                            this.WindowStyle = global::System.Windows.WindowStyle.None;
                            this.Height = this.Height - 20;
                        }
                    }
                    e.Handled = true;
                }
            }
            base.OnKeyDown(e);
        }
        
        private void ApplyTexts() {
            this.okButton.Content = global::Geometry.DocumentManager.Instance.Translate(StringDecoder.DecryptString(428062847));
            this.headerLabel.Content = global::Geometry.DocumentManager.Instance.Translate(StringDecoder.DecryptString2(920047048));
            this.footerLabel.Content = global::Geometry.DocumentManager.Instance.Translate(StringDecoder.DecodeText(1401822873));
            this.optionCheckB.Content = global::Geometry.DocumentManager.Instance.Translate(StringDecoder.DecryptString3(871140220));
            this.optionCheckA.Content = global::Geometry.DocumentManager.Instance.Translate(StringDecoder.DecodeString(1390533297));
            this.optionCheckC.Content = global::Geometry.DocumentManager.Instance.Translate(StringDecoder.DecryptString(428062844));
            this.selectAllPagesCheck.Content = global::Geometry.DocumentManager.Instance.Translate(StringDecoder.DecryptString2(920047051));
            this.selectAllOptionsCheck.Content = global::Geometry.DocumentManager.Instance.Translate(StringDecoder.DecodeText(1401822874));
        }
        
        private void OnIsVisibleChanged(object sender, global::System.Windows.DependencyPropertyChangedEventArgs e) {
        }
        
        private void OnOkClick(object sender, global::System.Windows.RoutedEventArgs e) {
            this.accepted = true;
            this.Close();
        }
        
        public void OnInitialized() {
        }
        
        private void OnLoaded(object sender, global::System.Windows.RoutedEventArgs e) {
            this.OnInitialized();
            global::Geometry.ControlHelpers.Initialize();
            if (Metrics.GetPlatformName().ToUpper().Contains(StringDecoder.DecodeString(1390533296))) {
                this.Height = this.Height + 20;
            }
            this.pageList.Height = this.itemBorder.ActualHeight - this.headerLabel.ActualHeight - 10;
        }
        
        private void OnClosing(object sender, global::System.ComponentModel.CancelEventArgs e) {
            if (this.accepted) {
                this.selectedNames = new global::System.Collections.Generic.List<string>();
                foreach (global::System.Windows.Controls.ListBoxItem item in this.pageList.Items) {
                    global::System.Windows.Controls.CheckBox check = global::Geometry.ElementSearch.FindNamedElement(item, StringDecoder.DecryptString(428062845)) as global::System.Windows.Controls.CheckBox;
                    if (check.IsChecked == true) {
                        global::System.Windows.Controls.TextBlock label = global::Geometry.ElementSearch.FindNamedElement(item, StringDecoder.DecryptString2(920047049)) as global::System.Windows.Controls.TextBlock;
                        this.selectedNames.Add(label.Text);
                    }
                }
                foreach (global::System.Windows.Controls.ListBoxItem item in this.optionList.Items) {
                    global::System.Windows.Controls.CheckBox check = global::Geometry.ElementSearch.FindNamedElement(item, StringDecoder.DecryptString3(871140223)) as global::System.Windows.Controls.CheckBox;
                    global::System.Windows.Controls.TextBlock label = global::Geometry.ElementSearch.FindNamedElement(item, StringDecoder.DecryptString2(920047049)) as global::System.Windows.Controls.TextBlock;
                    if (string.Equals(label.Text, global::Geometry.DocumentManager.Instance.Translate(StringDecoder.DecodeString4(978986872)))) {
                        this.includeMeshes = check.IsChecked == true;
                    }
                    if (string.Equals(label.Text, global::Geometry.DocumentManager.Instance.Translate(StringDecoder.DecryptString3(871140211)))) {
                        this.includeOther = check.IsChecked == true;
                    }
                    if (string.Equals(label.Text, global::Geometry.DocumentManager.Instance.Translate(StringDecoder.DecryptString4(1188681489)))) {
                        this.includeCurves = check.IsChecked == true;
                    }
                    if (string.Equals(label.Text, global::Geometry.DocumentManager.Instance.Translate(StringDecoder.DecodeString(1390533300)))) {
                        this.includeText = check.IsChecked == true;
                    }
                    if (string.Equals(label.Text, global::Geometry.DocumentManager.Instance.Translate(StringDecoder.DecodeString2(417595465)))) {
                        this.includeDimensions = check.IsChecked == true;
                    }
                }
                global::Geometry.PropertyBag2.Instance.SetValue(StringDecoder.DecryptString3(871140210), this.includeText);
                global::Geometry.PropertyBag2.Instance.SetValue(StringDecoder.DecodeString(1390533299), this.includeDimensions);
                global::Geometry.PropertyBag2.Instance.SetValue(StringDecoder.DecryptString(428062834), this.includeCurves);
                global::Geometry.PropertyBag2.Instance.SetValue(StringDecoder.DecryptString2(920047050), this.optionCheckA.IsChecked == true);
                global::Geometry.PropertyBag2.Instance.SetValue(StringDecoder.DecryptString3(871140209), this.optionCheckB.IsChecked == true);
                global::Geometry.PropertyBag2.Instance.SetValue(StringDecoder.DecryptString(428062835), this.optionCheckC.IsChecked == true);
            }
            this.DialogResult = this.accepted;
        }
        
        private void OnSelectAllPagesChecked(object sender, global::System.Windows.RoutedEventArgs e) {
            if (!this.pageChecksLinked) {
                return;
            }
            foreach (global::System.Windows.Controls.ListBoxItem item in this.pageList.Items) {
                global::System.Windows.Controls.CheckBox check = global::Geometry.ElementSearch.FindNamedElement(item, StringDecoder.DecryptString2(920047061)) as global::System.Windows.Controls.CheckBox;
                check.IsChecked = true;
            }
        }
        
        private void OnSelectAllPagesUnchecked(object sender, global::System.Windows.RoutedEventArgs e) {
            if (!this.pageChecksLinked) {
                return;
            }
            foreach (global::System.Windows.Controls.ListBoxItem item in this.pageList.Items) {
                global::System.Windows.Controls.CheckBox check = global::Geometry.ElementSearch.FindNamedElement(item, StringDecoder.DecodeString2(417595464)) as global::System.Windows.Controls.CheckBox;
                check.IsChecked = false;
            }
        }
        
        private void OnSelectAllOptionsChecked(object sender, global::System.Windows.RoutedEventArgs e) {
            if (!this.optionChecksLinked) {
                return;
            }
            foreach (global::System.Windows.Controls.ListBoxItem item in this.optionList.Items) {
                global::System.Windows.Controls.CheckBox check = global::Geometry.ElementSearch.FindNamedElement(item, StringDecoder.DecryptString3(871140223)) as global::System.Windows.Controls.CheckBox;
                check.IsChecked = true;
            }
        }
        
        private void OnSelectAllOptionsUnchecked(object sender, global::System.Windows.RoutedEventArgs e) {
            if (!this.optionChecksLinked) {
                return;
            }
            foreach (global::System.Windows.Controls.ListBoxItem item in this.optionList.Items) {
                global::System.Windows.Controls.CheckBox check = global::Geometry.ElementSearch.FindNamedElement(item, StringDecoder.DecodeString3(1596659450)) as global::System.Windows.Controls.CheckBox;
                check.IsChecked = false;
            }
        }
        
        private void OnPageItemCheckChanged(object sender, global::System.Windows.RoutedEventArgs e) {
            bool allChecked = true;
            foreach (global::System.Windows.Controls.ListBoxItem item in this.pageList.Items) {
                global::System.Windows.Controls.CheckBox check = global::Geometry.ElementSearch.FindNamedElement(item, StringDecoder.ResolveCachedString(1265196924)) as global::System.Windows.Controls.CheckBox;
                if (allChecked) {
                    allChecked = check.IsChecked == true;
                }
            }
            this.pageChecksLinked = false;
            this.selectAllPagesCheck.IsChecked = allChecked;
            this.pageChecksLinked = true;
        }
        
        private void OnOptionItemCheckChanged(object sender, global::System.Windows.RoutedEventArgs e) {
            bool allChecked = true;
            foreach (global::System.Windows.Controls.ListBoxItem item in this.optionList.Items) {
                global::System.Windows.Controls.CheckBox check = global::Geometry.ElementSearch.FindNamedElement(item, StringDecoder.DecodeString(1390533298)) as global::System.Windows.Controls.CheckBox;
                if (allChecked) {
                    allChecked = check.IsChecked == true;
                }
            }
            this.optionChecksLinked = false;
            this.selectAllOptionsCheck.IsChecked = allChecked;
            this.optionChecksLinked = true;
        }
    }
}
