/*
 * Sets the show or hide state of the calculator window's borders, buttons, toggles and panels in
 * one pass, picking one of three fixed layouts. When CodeChecker.Instance.ValidateRuleNine()
 * returns false, a long list of elements is collapsed and the Meter is given a range value built
 * from its own range maximum. Otherwise a shared group of borders is shown first, and isActive
 * then chooses between two layouts that mostly mirror each other. Only the layout reached when
 * isActive is false goes on to UpdateControls, and only when the controller's current selection is
 * a SurfacePlot. Each element is written only when its current visibility differs from the target,
 * and any element a branch does not name keeps the visibility it already had.
 */
namespace Geometry {
	using System.Windows;
	using System.Windows.Automation.Peers;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using System.Windows.Markup;
	using System.Windows.Media;
	using System.Windows.Media.Animation;
	
	
	public partial class CalculatorWindow : System.Windows.Controls.ContentControl, System.Windows.Markup.IComponentConnector {

        /// <summary>
        /// The layout depends on three values read inside the method: the ValidateRuleNine result,
        /// the isActive field and the controller's selection. The method takes no parameters and
        /// returns nothing. Its effects are the visibility writes, the Meter range write in the
        /// first branch and the UpdateControls call in the last.
        /// </summary>
        public void ApplyVisibilityStates()
        {
            // A false result selects the restricted layout. Every element named in this block is
            // collapsed, and the method then returns without reading isActive or the selection.
            // SizeBorder, GuideToggle, NegateButton, DepthBorder, MemoryStoreButton and
            // MemoryRecallButton are not named here, so they keep whatever visibility they had
            // before the call.
            if (!CodeChecker.Instance.ValidateRuleNine())
            {
                // Each pair reads through BranchGenerator.GetVisibility and writes through
                // ConicSegment.SetVisibility only when the value read differs from Collapsed. The
                // two integer arguments differ on every call, including between the read and the
                // write for the same element. When you reorder or move a line, keep each argument
                // pair with its own call.
                if (BranchGenerator.GetVisibility(this.FrameBorder, 674, 684) != System.Windows.Visibility.Collapsed)
                    ConicSegment.SetVisibility(this.FrameBorder, System.Windows.Visibility.Collapsed, 734, 701);
                if (BranchGenerator.GetVisibility(this.TimeBorder, 679, 681) != System.Windows.Visibility.Collapsed)
                    ConicSegment.SetVisibility(this.TimeBorder, System.Windows.Visibility.Collapsed, 11, 104);
                if (BranchGenerator.GetVisibility(this.DurationBorder, 970, 964) != System.Windows.Visibility.Collapsed)
                    ConicSegment.SetVisibility(this.DurationBorder, System.Windows.Visibility.Collapsed, 351, 316);
                if (BranchGenerator.GetVisibility(this.StatusBorder, 1008, 1022) != System.Windows.Visibility.Collapsed)
                    ConicSegment.SetVisibility(this.StatusBorder, System.Windows.Visibility.Collapsed, 349, 318);
                if (BranchGenerator.GetVisibility(this.Meter, 582, 584) != System.Windows.Visibility.Collapsed)
                    ConicSegment.SetVisibility(this.Meter, System.Windows.Visibility.Collapsed, 843, 808);
                if (BranchGenerator.GetVisibility(this.ChannelBorder, 728, 726) != System.Windows.Visibility.Collapsed)
                    ConicSegment.SetVisibility(this.ChannelBorder, System.Windows.Visibility.Collapsed, 218, 185);
                if (BranchGenerator.GetVisibility(this.RangeBorder, 201, 199) != System.Windows.Visibility.Collapsed)
                    ConicSegment.SetVisibility(this.RangeBorder, System.Windows.Visibility.Collapsed, 975, 940);
                if (BranchGenerator.GetVisibility(this.FormatBorder, 16, 30) != System.Windows.Visibility.Collapsed)
                    ConicSegment.SetVisibility(this.FormatBorder, System.Windows.Visibility.Collapsed, 824, 859);
                if (BranchGenerator.GetVisibility(this.PanBorder, 632, 630) != System.Windows.Visibility.Collapsed)
                    ConicSegment.SetVisibility(this.PanBorder, System.Windows.Visibility.Collapsed, 879, 780);
                if (BranchGenerator.GetVisibility(this.ModeToggle, 742, 744) != System.Windows.Visibility.Collapsed)
                    ConicSegment.SetVisibility(this.ModeToggle, System.Windows.Visibility.Collapsed, 276, 375);
                if (BranchGenerator.GetVisibility(this.MemoryClearButton, 708, 714) != System.Windows.Visibility.Collapsed)
                    ConicSegment.SetVisibility(this.MemoryClearButton, System.Windows.Visibility.Collapsed, 523, 616);
                if (BranchGenerator.GetVisibility(this.KeypadButton05, 581, 587) != System.Windows.Visibility.Collapsed)
                    ConicSegment.SetVisibility(this.KeypadButton05, System.Windows.Visibility.Collapsed, 211, 176);
                if (BranchGenerator.GetVisibility(this.PercentButton, 993, 1007) != System.Windows.Visibility.Collapsed)
                    ConicSegment.SetVisibility(this.PercentButton, System.Windows.Visibility.Collapsed, 99, 0);
                if (BranchGenerator.GetVisibility(this.OpenButton, 390, 392) != System.Windows.Visibility.Collapsed)
                    ConicSegment.SetVisibility(this.OpenButton, System.Windows.Visibility.Collapsed, 923, 1016);
                if (BranchGenerator.GetVisibility(this.GridToggle, 363, 357) != System.Windows.Visibility.Collapsed)
                    ConicSegment.SetVisibility(this.GridToggle, System.Windows.Visibility.Collapsed, 684, 719);
                if (BranchGenerator.GetVisibility(this.DegreeToggle, 58, 52) != System.Windows.Visibility.Collapsed)
                    ConicSegment.SetVisibility(this.DegreeToggle, System.Windows.Visibility.Collapsed, 996, 903);
                if (BranchGenerator.GetVisibility(this.MuteToggle, 675, 685) != System.Windows.Visibility.Collapsed)
                    ConicSegment.SetVisibility(this.MuteToggle, System.Windows.Visibility.Collapsed, 295, 324);
                if (BranchGenerator.GetVisibility(this.ZoomPanel, 692, 698) != System.Windows.Visibility.Collapsed)
                    ConicSegment.SetVisibility(this.ZoomPanel, System.Windows.Visibility.Collapsed, 946, 977);
                if (BranchGenerator.GetVisibility(this.ButtonPanel, 589, 579) != System.Windows.Visibility.Collapsed)
                    ConicSegment.SetVisibility(this.ButtonPanel, System.Windows.Visibility.Collapsed, 148, 247);
                if (BranchGenerator.GetVisibility(this.BottomPanel, 247, 249) != System.Windows.Visibility.Collapsed)
                    ConicSegment.SetVisibility(this.BottomPanel, System.Windows.Visibility.Collapsed, 565, 598);
                if (BranchGenerator.GetVisibility(this.BackspaceButton, 634, 628) != System.Windows.Visibility.Collapsed)
                    ConicSegment.SetVisibility(this.BackspaceButton, System.Windows.Visibility.Collapsed, 781, 878);
                if (BranchGenerator.GetVisibility(this.ClearEntryButton, 76, 66) != System.Windows.Visibility.Collapsed)
                    ConicSegment.SetVisibility(this.ClearEntryButton, System.Windows.Visibility.Collapsed, 394, 489);
                if (BranchGenerator.GetVisibility(this.KeypadToggle01, 163, 173) != System.Windows.Visibility.Collapsed)
                    ConicSegment.SetVisibility(this.KeypadToggle01, System.Windows.Visibility.Collapsed, 903, 996);
                if (BranchGenerator.GetVisibility(this.KeypadToggle02, 253, 243) != System.Windows.Visibility.Collapsed)
                    ConicSegment.SetVisibility(this.KeypadToggle02, System.Windows.Visibility.Collapsed, 708, 679);
                if (BranchGenerator.GetVisibility(this.KeypadButton04, 59, 53) != System.Windows.Visibility.Collapsed)
                    ConicSegment.SetVisibility(this.KeypadButton04, System.Windows.Visibility.Collapsed, 940, 975);
                if (BranchGenerator.GetVisibility(this.ControlPanel, 446, 432) != System.Windows.Visibility.Collapsed)
                    ConicSegment.SetVisibility(this.ControlPanel, System.Windows.Visibility.Collapsed, 656, 755);
                if (BranchGenerator.GetVisibility(this.DurationLabel, 422, 424) != System.Windows.Visibility.Collapsed)
                    ConicSegment.SetVisibility(this.DurationLabel, System.Windows.Visibility.Collapsed, 572, 607);
                // This runs only after every collapse above. The Meter's own result from
                // MotionController.GetRangeMaximum is passed back into
                // TaggedBinaryStore.SetRangeValue for the same Meter. The read finishes before the
                // write starts because it is an argument of the write.
                TaggedBinaryStore.SetRangeValue(this.Meter, MotionController.GetRangeMaximum(this.Meter, 901, 974), 151, 156);
                // Returning here stops the shared show block below from making FrameBorder,
                // TimeBorder, DurationBorder, StatusBorder, Meter and MemoryClearButton visible
                // again straight after this branch collapsed them.
                return;
            }

            // ValidateRuleNine returned true on every path from here. Both remaining layouts want
            // these six elements visible, so they are set once before the isActive split rather
            // than in each branch.
            if (BranchGenerator.GetVisibility(this.FrameBorder, 153, 151) != System.Windows.Visibility.Visible)
                ConicSegment.SetVisibility(this.FrameBorder, System.Windows.Visibility.Visible, 468, 439);
            if (BranchGenerator.GetVisibility(this.TimeBorder, 42, 36) != System.Windows.Visibility.Visible)
                ConicSegment.SetVisibility(this.TimeBorder, System.Windows.Visibility.Visible, 870, 773);
            if (BranchGenerator.GetVisibility(this.DurationBorder, 985, 983) != System.Windows.Visibility.Visible)
                ConicSegment.SetVisibility(this.DurationBorder, System.Windows.Visibility.Visible, 85, 54);
            if (BranchGenerator.GetVisibility(this.StatusBorder, 1009, 1023) != System.Windows.Visibility.Visible)
                ConicSegment.SetVisibility(this.StatusBorder, System.Windows.Visibility.Visible, 922, 1017);
            // Meter is made visible here for both paths, but the isActive-false path collapses it
            // again further down. For example, with ValidateRuleNine true and isActive false,
            // Meter goes to Visible on this line and to Collapsed at the later check, so it ends
            // visible only when isActive is true.
            if (BranchGenerator.GetVisibility(this.Meter, 785, 799) != System.Windows.Visibility.Visible)
                ConicSegment.SetVisibility(this.Meter, System.Windows.Visibility.Visible, 756, 663);
            if (BranchGenerator.GetVisibility(this.MemoryClearButton, 567, 569) != System.Windows.Visibility.Visible)
                ConicSegment.SetVisibility(this.MemoryClearButton, System.Windows.Visibility.Visible, 930, 961);

            // isActive chooses between two complementary layouts. The true branch collapses every
            // element the false branch shows, and shows every element the false branch collapses,
            // with two exceptions. SizeBorder is shown and DepthBorder is collapsed only by the
            // true branch, and the false branch leaves both as they are. So after isActive changes
            // from true to false and the method runs again, SizeBorder is still visible.
            if (this.isActive)
            {
                if (BranchGenerator.GetVisibility(this.ChannelBorder, 282, 276) != System.Windows.Visibility.Visible)
                    ConicSegment.SetVisibility(this.ChannelBorder, System.Windows.Visibility.Visible, 94, 61);
                if (BranchGenerator.GetVisibility(this.PanBorder, 234, 228) != System.Windows.Visibility.Visible)
                    ConicSegment.SetVisibility(this.PanBorder, System.Windows.Visibility.Visible, 483, 384);
                // SizeBorder is changed only in this branch. No other path in this method shows or
                // collapses it.
                if (BranchGenerator.GetVisibility(this.SizeBorder, 631, 633) != System.Windows.Visibility.Visible)
                    ConicSegment.SetVisibility(this.SizeBorder, System.Windows.Visibility.Visible, 176, 211);
                if (BranchGenerator.GetVisibility(this.GuideToggle, 666, 660) != System.Windows.Visibility.Visible)
                    ConicSegment.SetVisibility(this.GuideToggle, System.Windows.Visibility.Visible, 951, 980);
                if (BranchGenerator.GetVisibility(this.NegateButton, 446, 432) != System.Windows.Visibility.Visible)
                    ConicSegment.SetVisibility(this.NegateButton, System.Windows.Visibility.Visible, 186, 217);
                if (BranchGenerator.GetVisibility(this.Meter, 48, 62) != System.Windows.Visibility.Visible)
                    ConicSegment.SetVisibility(this.Meter, System.Windows.Visibility.Visible, 89, 58);
                if (BranchGenerator.GetVisibility(this.KeypadToggle02, 870, 872) != System.Windows.Visibility.Visible)
                    ConicSegment.SetVisibility(this.KeypadToggle02, System.Windows.Visibility.Visible, 706, 673);
                if (BranchGenerator.GetVisibility(this.KeypadButton04, 863, 849) != System.Windows.Visibility.Visible)
                    ConicSegment.SetVisibility(this.KeypadButton04, System.Windows.Visibility.Visible, 447, 476);
                if (BranchGenerator.GetVisibility(this.KeypadToggle01, 238, 224) != System.Windows.Visibility.Visible)
                    ConicSegment.SetVisibility(this.KeypadToggle01, System.Windows.Visibility.Visible, 425, 458);

                // DepthBorder is collapsed only here. Neither the ValidateRuleNine-false block nor
                // the isActive-false layout names it, so once collapsed it stays collapsed through
                // later calls on those paths unless other code shows it.
                if (BranchGenerator.GetVisibility(this.DepthBorder, 573, 563) != System.Windows.Visibility.Collapsed)
                    ConicSegment.SetVisibility(this.DepthBorder, System.Windows.Visibility.Collapsed, 102, 5);
                if (BranchGenerator.GetVisibility(this.ModeToggle, 418, 428) != System.Windows.Visibility.Collapsed)
                    ConicSegment.SetVisibility(this.ModeToggle, System.Windows.Visibility.Collapsed, 541, 638);
                if (BranchGenerator.GetVisibility(this.KeypadButton05, 792, 790) != System.Windows.Visibility.Collapsed)
                    ConicSegment.SetVisibility(this.KeypadButton05, System.Windows.Visibility.Collapsed, 121, 26);
                if (BranchGenerator.GetVisibility(this.MemoryStoreButton, 106, 100) != System.Windows.Visibility.Collapsed)
                    ConicSegment.SetVisibility(this.MemoryStoreButton, System.Windows.Visibility.Collapsed, 401, 498);
                if (BranchGenerator.GetVisibility(this.MemoryRecallButton, 604, 594) != System.Windows.Visibility.Collapsed)
                    ConicSegment.SetVisibility(this.MemoryRecallButton, System.Windows.Visibility.Collapsed, 549, 582);
                if (BranchGenerator.GetVisibility(this.RangeBorder, 795, 789) != System.Windows.Visibility.Collapsed)
                    ConicSegment.SetVisibility(this.RangeBorder, System.Windows.Visibility.Collapsed, 178, 209);
                if (BranchGenerator.GetVisibility(this.FormatBorder, 633, 631) != System.Windows.Visibility.Collapsed)
                    ConicSegment.SetVisibility(this.FormatBorder, System.Windows.Visibility.Collapsed, 430, 461);
                if (BranchGenerator.GetVisibility(this.PercentButton, 336, 350) != System.Windows.Visibility.Collapsed)
                    ConicSegment.SetVisibility(this.PercentButton, System.Windows.Visibility.Collapsed, 346, 313);
                if (BranchGenerator.GetVisibility(this.OpenButton, 425, 423) != System.Windows.Visibility.Collapsed)
                    ConicSegment.SetVisibility(this.OpenButton, System.Windows.Visibility.Collapsed, 989, 958);
                // From here on, most reads and writes use the WPF Visibility property directly
                // instead of the helper calls. GridToggle is the mixed case: it is read through
                // the helper but written through the property.
                if (BranchGenerator.GetVisibility(this.GridToggle, 705, 719) != System.Windows.Visibility.Collapsed)
                    this.GridToggle.Visibility = System.Windows.Visibility.Collapsed;
                // In WPF, assigning Visibility sets a local value. A local value takes precedence
                // over style setters and replaces a one-way binding on that property. Because of
                // the inequality check, an element whose effective visibility already matches the
                // target is not assigned, so its style or binding stays in place.
                if (this.DegreeToggle.Visibility != System.Windows.Visibility.Collapsed)
                    this.DegreeToggle.Visibility = System.Windows.Visibility.Collapsed;
                if (this.MuteToggle.Visibility != System.Windows.Visibility.Collapsed)
                    this.MuteToggle.Visibility = System.Windows.Visibility.Collapsed;
                if (this.ZoomPanel.Visibility != System.Windows.Visibility.Collapsed)
                    this.ZoomPanel.Visibility = System.Windows.Visibility.Collapsed;
                if (this.ButtonPanel.Visibility != System.Windows.Visibility.Collapsed)
                    this.ButtonPanel.Visibility = System.Windows.Visibility.Collapsed;
                if (this.BottomPanel.Visibility != System.Windows.Visibility.Collapsed)
                    this.BottomPanel.Visibility = System.Windows.Visibility.Collapsed;
                if (this.BackspaceButton.Visibility != System.Windows.Visibility.Collapsed)
                    this.BackspaceButton.Visibility = System.Windows.Visibility.Collapsed;
                if (this.ClearEntryButton.Visibility != System.Windows.Visibility.Collapsed)
                    this.ClearEntryButton.Visibility = System.Windows.Visibility.Collapsed;
                if (this.ControlPanel.Visibility != System.Windows.Visibility.Collapsed)
                    this.ControlPanel.Visibility = System.Windows.Visibility.Collapsed;
                if (this.DurationLabel.Visibility != System.Windows.Visibility.Collapsed)
                    this.DurationLabel.Visibility = System.Windows.Visibility.Collapsed;
                // Returning here skips the isActive-false layout and the SurfacePlot step, so
                // UpdateControls is never called while isActive is true.
                return;
            }

            // This point is reached only when ValidateRuleNine returned true and isActive is
            // false. This block shows the toggles, memory buttons, range and format borders, and
            // panels that the isActive-true branch collapses.
            if (this.GridToggle.Visibility != System.Windows.Visibility.Visible)
                this.GridToggle.Visibility = System.Windows.Visibility.Visible;
            if (this.DegreeToggle.Visibility != System.Windows.Visibility.Visible)
                this.DegreeToggle.Visibility = System.Windows.Visibility.Visible;
            if (this.MuteToggle.Visibility != System.Windows.Visibility.Visible)
                this.MuteToggle.Visibility = System.Windows.Visibility.Visible;
            if (this.ModeToggle.Visibility != System.Windows.Visibility.Visible)
                this.ModeToggle.Visibility = System.Windows.Visibility.Visible;
            if (this.KeypadButton05.Visibility != System.Windows.Visibility.Visible)
                this.KeypadButton05.Visibility = System.Windows.Visibility.Visible;
            if (this.MemoryRecallButton.Visibility != System.Windows.Visibility.Visible)
                this.MemoryRecallButton.Visibility = System.Windows.Visibility.Visible;
            if (this.MemoryStoreButton.Visibility != System.Windows.Visibility.Visible)
                this.MemoryStoreButton.Visibility = System.Windows.Visibility.Visible;
            if (this.RangeBorder.Visibility != System.Windows.Visibility.Visible)
                this.RangeBorder.Visibility = System.Windows.Visibility.Visible;
            if (this.FormatBorder.Visibility != System.Windows.Visibility.Visible)
                this.FormatBorder.Visibility = System.Windows.Visibility.Visible;
            if (this.PercentButton.Visibility != System.Windows.Visibility.Visible)
                this.PercentButton.Visibility = System.Windows.Visibility.Visible;
            if (this.OpenButton.Visibility != System.Windows.Visibility.Visible)
                this.OpenButton.Visibility = System.Windows.Visibility.Visible;
            if (this.ZoomPanel.Visibility != System.Windows.Visibility.Visible)
                this.ZoomPanel.Visibility = System.Windows.Visibility.Visible;
            if (this.ButtonPanel.Visibility != System.Windows.Visibility.Visible)
                this.ButtonPanel.Visibility = System.Windows.Visibility.Visible;
            if (this.BottomPanel.Visibility != System.Windows.Visibility.Visible)
                this.BottomPanel.Visibility = System.Windows.Visibility.Visible;
            if (this.BackspaceButton.Visibility != System.Windows.Visibility.Visible)
                this.BackspaceButton.Visibility = System.Windows.Visibility.Visible;
            if (this.ClearEntryButton.Visibility != System.Windows.Visibility.Visible)
                this.ClearEntryButton.Visibility = System.Windows.Visibility.Visible;
            if (this.ControlPanel.Visibility != System.Windows.Visibility.Visible)
                this.ControlPanel.Visibility = System.Windows.Visibility.Visible;

            // These collapses undo what the isActive-true layout shows, and Meter is one of them
            // even though the shared block set it Visible a few lines earlier. The order matters:
            // if this block moved above the shared block, Meter would end visible on this path.
            if (this.Meter.Visibility != System.Windows.Visibility.Collapsed)
                this.Meter.Visibility = System.Windows.Visibility.Collapsed;
            if (this.KeypadToggle02.Visibility != System.Windows.Visibility.Collapsed)
                this.KeypadToggle02.Visibility = System.Windows.Visibility.Collapsed;
            if (this.KeypadButton04.Visibility != System.Windows.Visibility.Collapsed)
                this.KeypadButton04.Visibility = System.Windows.Visibility.Collapsed;
            if (this.KeypadToggle01.Visibility != System.Windows.Visibility.Collapsed)
                this.KeypadToggle01.Visibility = System.Windows.Visibility.Collapsed;
            // PanBorder, GuideToggle, ChannelBorder and NegateButton complete the set of elements
            // the true branch shows. SizeBorder is not in this list, so it keeps its previous
            // visibility on this path.
            if (this.PanBorder.Visibility != System.Windows.Visibility.Collapsed)
                this.PanBorder.Visibility = System.Windows.Visibility.Collapsed;
            if (this.GuideToggle.Visibility != System.Windows.Visibility.Collapsed)
                this.GuideToggle.Visibility = System.Windows.Visibility.Collapsed;
            if (this.ChannelBorder.Visibility != System.Windows.Visibility.Collapsed)
                this.ChannelBorder.Visibility = System.Windows.Visibility.Collapsed;
            if (this.NegateButton.Visibility != System.Windows.Visibility.Collapsed)
                this.NegateButton.Visibility = System.Windows.Visibility.Collapsed;

            // DurationLabel is Visible in this layout, while both other layouts collapse it. Its
            // write does not depend on the collapses above, since no other line here touches
            // DurationLabel.
            if (this.DurationLabel.Visibility != System.Windows.Visibility.Visible)
                this.DurationLabel.Visibility = System.Windows.Visibility.Visible;

            // The is test is false for a null selection and for any type that is neither
            // SurfacePlot nor derived from it. In those cases UpdateControls is skipped and no
            // exception is thrown.
            if (this.controller.GetSelection() is SurfacePlot)
            {
                // UpdateControls receives the selection typed as SurfacePlot. It runs after every
                // visibility write above, so it sees the final layout of the isActive-false path,
                // with Meter collapsed and DurationLabel visible.
                this.UpdateControls((SurfacePlot)this.controller.GetSelection());
            }
        }
	}
}
