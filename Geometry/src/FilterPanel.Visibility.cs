/*
 * Switches the panel's child elements between two layouts chosen by the isDirty flag.
 * UpdateVisibility first shows a common set of controls, then either shows one group and collapses
 * another when isDirty is set, or does the reverse, shows StatusText and lets ApplyItemState
 * adjust a SurfacePlot2 tool. Initialize sets isDirty before choosing between UpdateVisibility and
 * RefreshVisibility, so when hasPendingUpdate is set it reaches the isDirty branch.
 * UpdateVisibility sets hasPendingUpdate itself, so once it has run, later Initialize calls route
 * back to it.
 */
namespace Geometry {
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;

    public partial class FilterPanel : ContentControl, IComponentConnector {
        /// <summary>
        /// Assigns only when the current value differs, so elements already in the wanted state are
        /// not written again.
        /// </summary>
        private static void EnsureVisibility(UIElement element, Visibility visibility) {
            if (element.Visibility != visibility) {
                element.Visibility = visibility;
            }
        }

        public void UpdateVisibility() {
            // Set before any layout work; Initialize reads this flag to pick this method over
            // RefreshVisibility on later calls.
            this.hasPendingUpdate = true;
            // These six are set before the branch and so apply to both layouts, unless a branch
            // overrides one below.
            EnsureVisibility(this.TitleBorder, Visibility.Visible);
            EnsureVisibility(this.DetailsBorder, Visibility.Visible);
            EnsureVisibility(this.FooterBorder, Visibility.Visible);
            EnsureVisibility(this.RangeBorder, Visibility.Visible);
            EnsureVisibility(this.ProgressIndicator, Visibility.Visible);
            EnsureVisibility(this.ClearButton, Visibility.Visible);

            // Every element shown in this branch except artistBorder is collapsed in the other
            // branch, and every element collapsed here except FrameBorder is shown there.
            // artistBorder and FrameBorder are touched only here, so they keep this state after a
            // later switch to the other layout.
            if (this.isDirty) {
                EnsureVisibility(this.ValueBorder, Visibility.Visible);
                EnsureVisibility(this.SearchBorder, Visibility.Visible);
                EnsureVisibility(this.artistBorder, Visibility.Visible);
                EnsureVisibility(this.OptionToggleSix, Visibility.Visible);
                EnsureVisibility(this.KeyButtonSeven, Visibility.Visible);
                EnsureVisibility(this.FifthToggle, Visibility.Visible);
                EnsureVisibility(this.KeyButtonThirteen, Visibility.Visible);
                EnsureVisibility(this.FourthToggle, Visibility.Visible);

                EnsureVisibility(this.FrameBorder, Visibility.Collapsed);
                EnsureVisibility(this.ExpandToggle, Visibility.Collapsed);
                EnsureVisibility(this.FourthButton, Visibility.Collapsed);
                EnsureVisibility(this.resetButton, Visibility.Collapsed);
                EnsureVisibility(this.KeyButtonThree, Visibility.Collapsed);
                EnsureVisibility(this.ActionsBorder, Visibility.Collapsed);
                EnsureVisibility(this.ContentBorder, Visibility.Collapsed);
                EnsureVisibility(this.ApplyButton, Visibility.Collapsed);
                EnsureVisibility(this.KeyButtonSix, Visibility.Collapsed);
                EnsureVisibility(this.FirstToggle, Visibility.Collapsed);
                EnsureVisibility(this.OptionToggleTwo, Visibility.Collapsed);
                EnsureVisibility(this.OptionToggleThree, Visibility.Collapsed);
                EnsureVisibility(this.ThirdWrapPanel, Visibility.Collapsed);
                EnsureVisibility(this.FirstWrapPanel, Visibility.Collapsed);
                EnsureVisibility(this.SecondWrapPanel, Visibility.Collapsed);
                EnsureVisibility(this.FirstButton, Visibility.Collapsed);
                EnsureVisibility(this.KeyButtonNine, Visibility.Collapsed);
                EnsureVisibility(this.ItemsPanel, Visibility.Collapsed);
                EnsureVisibility(this.StatusText, Visibility.Collapsed);
                // Returning here skips the tool check at the end, so ApplyItemState runs only in
                // the layout where isDirty is false.
                return;
            }

            EnsureVisibility(this.FirstToggle, Visibility.Visible);
            EnsureVisibility(this.OptionToggleTwo, Visibility.Visible);
            EnsureVisibility(this.OptionToggleThree, Visibility.Visible);
            EnsureVisibility(this.ExpandToggle, Visibility.Visible);
            EnsureVisibility(this.FourthButton, Visibility.Visible);
            EnsureVisibility(this.KeyButtonThree, Visibility.Visible);
            EnsureVisibility(this.resetButton, Visibility.Visible);
            EnsureVisibility(this.ActionsBorder, Visibility.Visible);
            EnsureVisibility(this.ContentBorder, Visibility.Visible);
            EnsureVisibility(this.ApplyButton, Visibility.Visible);
            EnsureVisibility(this.KeyButtonSix, Visibility.Visible);
            EnsureVisibility(this.ThirdWrapPanel, Visibility.Visible);
            EnsureVisibility(this.FirstWrapPanel, Visibility.Visible);
            EnsureVisibility(this.SecondWrapPanel, Visibility.Visible);
            EnsureVisibility(this.FirstButton, Visibility.Visible);
            EnsureVisibility(this.KeyButtonNine, Visibility.Visible);
            EnsureVisibility(this.ItemsPanel, Visibility.Visible);

            // ProgressIndicator was made visible at the top; collapsing it here means it stays
            // visible only in the isDirty layout.
            EnsureVisibility(this.ProgressIndicator, Visibility.Collapsed);
            EnsureVisibility(this.FifthToggle, Visibility.Collapsed);
            EnsureVisibility(this.KeyButtonThirteen, Visibility.Collapsed);
            EnsureVisibility(this.FourthToggle, Visibility.Collapsed);
            EnsureVisibility(this.SearchBorder, Visibility.Collapsed);
            EnsureVisibility(this.OptionToggleSix, Visibility.Collapsed);
            EnsureVisibility(this.ValueBorder, Visibility.Collapsed);
            EnsureVisibility(this.KeyButtonSeven, Visibility.Collapsed);

            EnsureVisibility(this.StatusText, Visibility.Visible);

            // The is test is false for a null tool as well as for other types, and in both cases
            // the panel keeps just the visibility set above.
            if (this.filterModel.Tool() is SurfacePlot2) {
                this.ApplyItemState((SurfacePlot2)this.filterModel.Tool());
            }
        }

        public void Initialize() {
            // Set before the branch so that UpdateVisibility, when chosen, takes its isDirty path.
            this.isDirty = true;
            if (this.hasPendingUpdate) {
                this.UpdateVisibility();
            } else {
                this.RefreshVisibility();
            }
            // When isBusy2 is true, the enabled state of all three buttons is left as it was. When
            // it is false, KeyButtonOne is enabled and ClearButton and KeyButtonSeven are
            // disabled. If UpdateVisibility ran, those two stay visible but cannot be used.
            if (!this.isBusy2) {
                this.KeyButtonOne.IsEnabled = true;
                this.ClearButton.IsEnabled = false;
                this.KeyButtonSeven.IsEnabled = false;
            }
        }
    }
}
