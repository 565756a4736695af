#pragma warning disable 1591

namespace Geometry {
    
    
    /// <summary>
    /// FilterPanel
    /// </summary>
    public partial class FilterPanel : System.Windows.Controls.ContentControl, System.Windows.Markup.IComponentConnector {
        
        public void RefreshVisibility() {
            this.hasPendingUpdate = false;
            if (this.TitleBorder.Visibility != System.Windows.Visibility.Collapsed) {
                this.TitleBorder.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (this.DetailsBorder.Visibility != System.Windows.Visibility.Collapsed) {
                this.DetailsBorder.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (this.FooterBorder.Visibility != System.Windows.Visibility.Collapsed) {
                this.FooterBorder.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (this.RangeBorder.Visibility != System.Windows.Visibility.Collapsed) {
                this.RangeBorder.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (this.ProgressIndicator.Visibility != System.Windows.Visibility.Collapsed) {
                this.ProgressIndicator.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (this.ValueBorder.Visibility != System.Windows.Visibility.Collapsed) {
                this.ValueBorder.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (this.ActionsBorder.Visibility != System.Windows.Visibility.Collapsed) {
                this.ActionsBorder.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (this.ContentBorder.Visibility != System.Windows.Visibility.Collapsed) {
                this.ContentBorder.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (this.SearchBorder.Visibility != System.Windows.Visibility.Collapsed) {
                this.SearchBorder.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (this.ExpandToggle.Visibility != System.Windows.Visibility.Collapsed) {
                this.ExpandToggle.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (this.ClearButton.Visibility != System.Windows.Visibility.Collapsed) {
                this.ClearButton.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (this.FourthButton.Visibility != System.Windows.Visibility.Collapsed) {
                this.FourthButton.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (this.ApplyButton.Visibility != System.Windows.Visibility.Collapsed) {
                this.ApplyButton.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (this.KeyButtonSix.Visibility != System.Windows.Visibility.Collapsed) {
                this.KeyButtonSix.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (this.FirstToggle.Visibility != System.Windows.Visibility.Collapsed) {
                this.FirstToggle.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (this.OptionToggleTwo.Visibility != System.Windows.Visibility.Collapsed) {
                this.OptionToggleTwo.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (this.OptionToggleThree.Visibility != System.Windows.Visibility.Collapsed) {
                this.OptionToggleThree.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (this.ThirdWrapPanel.Visibility != System.Windows.Visibility.Collapsed) {
                this.ThirdWrapPanel.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (this.FirstWrapPanel.Visibility != System.Windows.Visibility.Collapsed) {
                this.FirstWrapPanel.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (this.SecondWrapPanel.Visibility != System.Windows.Visibility.Collapsed) {
                this.SecondWrapPanel.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (this.FirstButton.Visibility != System.Windows.Visibility.Collapsed) {
                this.FirstButton.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (this.KeyButtonNine.Visibility != System.Windows.Visibility.Collapsed) {
                this.KeyButtonNine.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (this.FourthToggle.Visibility != System.Windows.Visibility.Collapsed) {
                this.FourthToggle.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (this.FifthToggle.Visibility != System.Windows.Visibility.Collapsed) {
                this.FifthToggle.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (this.KeyButtonThirteen.Visibility != System.Windows.Visibility.Collapsed) {
                this.KeyButtonThirteen.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (this.ItemsPanel.Visibility != System.Windows.Visibility.Collapsed) {
                this.ItemsPanel.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (this.StatusText.Visibility != System.Windows.Visibility.Collapsed) {
                this.StatusText.Visibility = System.Windows.Visibility.Collapsed;
            }
            this.ProgressIndicator.Value = this.ProgressIndicator.Maximum;
        }
    }
}

#pragma warning restore 1591
