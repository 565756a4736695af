/*
 * Switches the panel between two fixed layouts of its child elements, chosen by the isBusy2 flag.
 * UpdateItemVisibility always shows a shared set of elements and then takes one of two branches
 * that mirror each other: every element one branch shows, the other collapses. The non-busy branch
 * also hands a ModelView model from the controller to ApplyState, while the busy branch returns
 * before that point. OnLoaded sets isBusy2 before calling UpdateItemVisibility, so it always gets
 * the busy layout, and then sets which buttons are enabled unless isClosing is set.
 */
using System.Windows;
using System.Windows.Controls;

namespace Geometry
{
    public partial class SettingsPanel
    {
        /// <summary>
        /// Shows or hides the panel's items depending on whether the panel is busy,
        /// then applies the state of the current model.
        /// </summary>
        public void UpdateItemVisibility()
        {
            // Setting the flag first means any later OnLoaded call takes the UpdateItemVisibility
            // path instead of RefreshLayout, even if this call returns early through the busy
            // branch.
            this.isLoaded = true;

            // These elements are made visible in both layouts, so they are handled before the
            // branch. Each check skips the assignment when the element already has the target
            // value, so only real changes are written.
            if (this.HeaderBorder.Visibility != Visibility.Visible)
                this.HeaderBorder.Visibility = Visibility.Visible;
            if (this.BodyBorder.Visibility != Visibility.Visible)
                this.BodyBorder.Visibility = Visibility.Visible;
            if (this.FooterBorder.Visibility != Visibility.Visible)
                this.FooterBorder.Visibility = Visibility.Visible;
            if (this.ContentBorderOne.Visibility != Visibility.Visible)
                this.ContentBorderOne.Visibility = Visibility.Visible;
            if (this.ItemHost.Visibility != Visibility.Visible)
                this.ItemHost.Visibility = Visibility.Visible;
            if (this.ButtonOne.Visibility != Visibility.Visible)
                this.ButtonOne.Visibility = Visibility.Visible;

            // The branches must stay mirror images: the 9 elements shown here are the ones the
            // non-busy branch collapses, and the 19 collapsed here are the ones it shows. An
            // element added to one branch needs the opposite setting in the other, or it keeps
            // whatever state the previous call left.
            if (this.isBusy2)
            {
                if (this.BottomBorder.Visibility != Visibility.Visible)
                    this.BottomBorder.Visibility = Visibility.Visible;
                if (this.ContentBorderThree.Visibility != Visibility.Visible)
                    this.ContentBorderThree.Visibility = Visibility.Visible;
                if (this.LeftBorder2.Visibility != Visibility.Visible)
                    this.LeftBorder2.Visibility = Visibility.Visible;
                if (this.ItemToggleSix.Visibility != Visibility.Visible)
                    this.ItemToggleSix.Visibility = Visibility.Visible;
                if (this.ActionButtonThree.Visibility != Visibility.Visible)
                    this.ActionButtonThree.Visibility = Visibility.Visible;
                // ItemHost was already made visible above; it appears again because it belongs to
                // the busy-only set, which the non-busy branch collapses.
                if (this.ItemHost.Visibility != Visibility.Visible)
                    this.ItemHost.Visibility = Visibility.Visible;
                if (this.ItemToggleFive.Visibility != Visibility.Visible)
                    this.ItemToggleFive.Visibility = Visibility.Visible;
                if (this.ButtonSix.Visibility != Visibility.Visible)
                    this.ButtonSix.Visibility = Visibility.Visible;
                if (this.ItemToggleFour.Visibility != Visibility.Visible)
                    this.ItemToggleFour.Visibility = Visibility.Visible;

                if (this.RightBorder.Visibility != Visibility.Collapsed)
                    this.RightBorder.Visibility = Visibility.Collapsed;
                if (this.ExpandToggle.Visibility != Visibility.Collapsed)
                    this.ExpandToggle.Visibility = Visibility.Collapsed;
                if (this.ButtonSeven.Visibility != Visibility.Collapsed)
                    this.ButtonSeven.Visibility = Visibility.Collapsed;
                if (this.ExpandButtonFour.Visibility != Visibility.Collapsed)
                    this.ExpandButtonFour.Visibility = Visibility.Collapsed;
                if (this.ExpandButtonThree.Visibility != Visibility.Collapsed)
                    this.ExpandButtonThree.Visibility = Visibility.Collapsed;
                if (this.LeftBorder.Visibility != Visibility.Collapsed)
                    this.LeftBorder.Visibility = Visibility.Collapsed;
                if (this.BottomBorder2.Visibility != Visibility.Collapsed)
                    this.BottomBorder2.Visibility = Visibility.Collapsed;
                if (this.ActionButtonOne.Visibility != Visibility.Collapsed)
                    this.ActionButtonOne.Visibility = Visibility.Collapsed;
                if (this.ActionButtonTwo.Visibility != Visibility.Collapsed)
                    this.ActionButtonTwo.Visibility = Visibility.Collapsed;
                if (this.ItemToggleOne.Visibility != Visibility.Collapsed)
                    this.ItemToggleOne.Visibility = Visibility.Collapsed;
                if (this.ItemToggleTwo.Visibility != Visibility.Collapsed)
                    this.ItemToggleTwo.Visibility = Visibility.Collapsed;
                if (this.ItemToggleThree.Visibility != Visibility.Collapsed)
                    this.ItemToggleThree.Visibility = Visibility.Collapsed;
                if (this.ItemWrapThree.Visibility != Visibility.Collapsed)
                    this.ItemWrapThree.Visibility = Visibility.Collapsed;
                if (this.ItemWrapOne.Visibility != Visibility.Collapsed)
                    this.ItemWrapOne.Visibility = Visibility.Collapsed;
                if (this.ItemWrapTwo.Visibility != Visibility.Collapsed)
                    this.ItemWrapTwo.Visibility = Visibility.Collapsed;
                if (this.ButtonFour.Visibility != Visibility.Collapsed)
                    this.ButtonFour.Visibility = Visibility.Collapsed;
                if (this.ButtonFive.Visibility != Visibility.Collapsed)
                    this.ButtonFive.Visibility = Visibility.Collapsed;
                if (this.ContentStack.Visibility != Visibility.Collapsed)
                    this.ContentStack.Visibility = Visibility.Collapsed;
                // TitleText is the only element of this set that the non-busy branch shows
                // separately, just before the model step.
                if (this.TitleText.Visibility != Visibility.Collapsed)
                    this.TitleText.Visibility = Visibility.Collapsed;
                // Returning here means a busy panel never reaches ApplyState, so the model's state
                // is not applied while in this layout.
                return;
            }

            // The non-busy layout shows the 18 elements the busy branch collapsed; TitleText, the
            // 19th, is shown further down.
            if (this.ItemToggleOne.Visibility != Visibility.Visible)
                this.ItemToggleOne.Visibility = Visibility.Visible;
            if (this.ItemToggleTwo.Visibility != Visibility.Visible)
                this.ItemToggleTwo.Visibility = Visibility.Visible;
            if (this.ItemToggleThree.Visibility != Visibility.Visible)
                this.ItemToggleThree.Visibility = Visibility.Visible;
            if (this.ExpandToggle.Visibility != Visibility.Visible)
                this.ExpandToggle.Visibility = Visibility.Visible;
            if (this.ButtonSeven.Visibility != Visibility.Visible)
                this.ButtonSeven.Visibility = Visibility.Visible;
            if (this.ExpandButtonThree.Visibility != Visibility.Visible)
                this.ExpandButtonThree.Visibility = Visibility.Visible;
            if (this.ExpandButtonFour.Visibility != Visibility.Visible)
                this.ExpandButtonFour.Visibility = Visibility.Visible;
            if (this.LeftBorder.Visibility != Visibility.Visible)
                this.LeftBorder.Visibility = Visibility.Visible;
            if (this.BottomBorder2.Visibility != Visibility.Visible)
                this.BottomBorder2.Visibility = Visibility.Visible;
            if (this.ActionButtonOne.Visibility != Visibility.Visible)
                this.ActionButtonOne.Visibility = Visibility.Visible;
            if (this.ActionButtonTwo.Visibility != Visibility.Visible)
                this.ActionButtonTwo.Visibility = Visibility.Visible;
            if (this.ItemWrapThree.Visibility != Visibility.Visible)
                this.ItemWrapThree.Visibility = Visibility.Visible;
            if (this.ItemWrapOne.Visibility != Visibility.Visible)
                this.ItemWrapOne.Visibility = Visibility.Visible;
            if (this.ItemWrapTwo.Visibility != Visibility.Visible)
                this.ItemWrapTwo.Visibility = Visibility.Visible;
            if (this.ButtonFour.Visibility != Visibility.Visible)
                this.ButtonFour.Visibility = Visibility.Visible;
            if (this.ButtonFive.Visibility != Visibility.Visible)
                this.ButtonFive.Visibility = Visibility.Visible;
            if (this.ContentStack.Visibility != Visibility.Visible)
                this.ContentStack.Visibility = Visibility.Visible;
            if (this.RightBorder.Visibility != Visibility.Visible)
                this.RightBorder.Visibility = Visibility.Visible;

            // ItemHost was made visible in the shared section at the top, so in the non-busy
            // layout it is first set visible and then collapsed here. Its final state is
            // collapsed.
            if (this.ItemHost.Visibility != Visibility.Collapsed)
                this.ItemHost.Visibility = Visibility.Collapsed;
            if (this.ItemToggleFive.Visibility != Visibility.Collapsed)
                this.ItemToggleFive.Visibility = Visibility.Collapsed;
            if (this.ButtonSix.Visibility != Visibility.Collapsed)
                this.ButtonSix.Visibility = Visibility.Collapsed;
            if (this.ItemToggleFour.Visibility != Visibility.Collapsed)
                this.ItemToggleFour.Visibility = Visibility.Collapsed;
            if (this.ContentBorderThree.Visibility != Visibility.Collapsed)
                this.ContentBorderThree.Visibility = Visibility.Collapsed;
            if (this.ItemToggleSix.Visibility != Visibility.Collapsed)
                this.ItemToggleSix.Visibility = Visibility.Collapsed;
            if (this.BottomBorder.Visibility != Visibility.Collapsed)
                this.BottomBorder.Visibility = Visibility.Collapsed;
            if (this.ActionButtonThree.Visibility != Visibility.Collapsed)
                this.ActionButtonThree.Visibility = Visibility.Collapsed;
            if (this.LeftBorder2.Visibility != Visibility.Collapsed)
                this.LeftBorder2.Visibility = Visibility.Collapsed;

            // TitleText is shown after the collapse block and before the model step, so it is
            // visible by the time ApplyState runs.
            if (this.TitleText.Visibility != Visibility.Visible)
                this.TitleText.Visibility = Visibility.Visible;

            // The type test skips ApplyState when the controller's Model is null or of any other
            // type. The cast that follows cannot fail because the test has just passed.
            if (this.controller.Model is ModelView)
                this.ApplyState((ModelView)this.controller.Model);
        }

        /// <summary>
        /// Called once the panel has been loaded; refreshes the items and
        /// sets which buttons are enabled.
        /// </summary>
        public void OnLoaded()
        {
            // The flag is set before the visibility update, so UpdateItemVisibility takes the busy
            // branch. The busy items are shown, the other items are collapsed, and the method
            // returns without calling ApplyState.
            this.isBusy2 = true;
            // isLoaded is true only after a previous UpdateItemVisibility call. Before that,
            // RefreshLayout runs instead, and the visibility layout is left as it was.
            if (this.isLoaded)
                this.UpdateItemVisibility();
            else
                this.RefreshLayout();

            // While isClosing is set, the enabled states of the three buttons are left exactly as
            // they were.
            if (!this.isClosing)
            {
                this.ExpandButtonOne.IsEnabled = true;
                // ButtonOne stays visible in both layouts, but from this point it is disabled, so
                // it can be seen but not clicked.
                this.ButtonOne.IsEnabled = false;
                // The busy branch has just made ActionButtonThree visible, and here it is
                // disabled. When a later call switches to the non-busy layout, ActionButtonThree
                // is collapsed, but this method does not re-enable it.
                this.ActionButtonThree.IsEnabled = false;
            }
        }
    }
}
