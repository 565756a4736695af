using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Geometry;
namespace Geometry
{
 public partial class SettingsPanel : System.Windows.Controls.ContentControl, System.Windows.Markup.IComponentConnector
 {
  /// <summary>
  /// Collapses every header, body, footer and border section, the buttons, toggles and item rows,
  /// then moves ItemHost to its maximum. Calling it again on an already refreshed panel writes
  /// nothing but isLoaded and ItemHost.Value.
  /// </summary>
  public void RefreshLayout ()
  {
   // isLoaded is cleared before any section collapses, so anything that reads it while the changes
   // below run sees false.
   this.isLoaded = false;
   // Each element is collapsed only when it is not already Collapsed, so a repeated refresh makes
   // no visibility writes. The number pairs are passed to the helpers exactly as they stand.
   if (PageSelectionWindow.GetVisibility(this.HeaderBorder , 135 , 214) != System.Windows.Visibility.Collapsed)
   {
    ScriptItemsWindow.SetVisibility(this.HeaderBorder , System.Windows.Visibility.Collapsed , 72 , 95);
   }
   if (PageSelectionWindow.GetVisibility(BodyBorder , 609 , 560) != System.Windows.Visibility.Collapsed)
   {
    ScriptItemsWindow.SetVisibility(BodyBorder , System.Windows.Visibility.Collapsed , 190 , 169);
   }
   if (PageSelectionWindow.GetVisibility(FooterBorder , 787 , 834) != System.Windows.Visibility.Collapsed)
   {
    ScriptItemsWindow.SetVisibility(FooterBorder , System.Windows.Visibility.Collapsed , 16 , 7);
   }
   if (PageSelectionWindow.GetVisibility(this.ContentBorderOne , 539 , 586) != System.Windows.Visibility.Collapsed)
   {
    ScriptItemsWindow.SetVisibility(this.ContentBorderOne , System.Windows.Visibility.Collapsed , 199 , 208);
   }
   // ItemHost is hidden with the other sections, but its Value is still set on the last line.
   if (PageSelectionWindow.GetVisibility(this.ItemHost , 782 , 863) != System.Windows.Visibility.Collapsed)
   {
    ScriptItemsWindow.SetVisibility(this.ItemHost , System.Windows.Visibility.Collapsed , 455 , 464);
   }
   if (PageSelectionWindow.GetVisibility(this.BottomBorder , 997 , 948) != System.Windows.Visibility.Collapsed)
   {
    ScriptItemsWindow.SetVisibility(this.BottomBorder , System.Windows.Visibility.Collapsed , 630 , 609);
   }
   if (PageSelectionWindow.GetVisibility(this.LeftBorder , 954 , 1003) != System.Windows.Visibility.Collapsed)
   {
    ScriptItemsWindow.SetVisibility(this.LeftBorder , System.Windows.Visibility.Collapsed , 811 , 828);
   }
   if (PageSelectionWindow.GetVisibility(this.BottomBorder2 , 141 , 220) != System.Windows.Visibility.Collapsed)
   {
    ScriptItemsWindow.SetVisibility(this.BottomBorder2 , System.Windows.Visibility.Collapsed , 330 , 349);
   }
   if (PageSelectionWindow.GetVisibility(this.ContentBorderThree , 2 , 83) != System.Windows.Visibility.Collapsed)
   {
    ScriptItemsWindow.SetVisibility(this.ContentBorderThree , System.Windows.Visibility.Collapsed , 282 , 269);
   }
   if (PageSelectionWindow.GetVisibility(this.ExpandToggle , 873 , 824) != System.Windows.Visibility.Collapsed)
   {
    ScriptItemsWindow.SetVisibility(this.ExpandToggle , System.Windows.Visibility.Collapsed , 981 , 962);
   }
   if (PageSelectionWindow.GetVisibility(this.ButtonOne , 843 , 794) != System.Windows.Visibility.Collapsed)
   {
    ScriptItemsWindow.SetVisibility(this.ButtonOne , System.Windows.Visibility.Collapsed , 535 , 512);
   }
   if (PageSelectionWindow.GetVisibility(this.ButtonSeven , 533 , 580) != System.Windows.Visibility.Collapsed)
   {
    ScriptItemsWindow.SetVisibility(this.ButtonSeven , System.Windows.Visibility.Collapsed , 78 , 89);
   }
   if (PageSelectionWindow.GetVisibility(this.ActionButtonOne , 77 , 28) != System.Windows.Visibility.Collapsed)
   {
    ScriptItemsWindow.SetVisibility(this.ActionButtonOne , System.Windows.Visibility.Collapsed , 145 , 134);
   }
   if (PageSelectionWindow.GetVisibility(this.ActionButtonTwo , 437 , 484) != System.Windows.Visibility.Collapsed)
   {
    ScriptItemsWindow.SetVisibility(this.ActionButtonTwo , System.Windows.Visibility.Collapsed , 855 , 832);
   }
   if (PageSelectionWindow.GetVisibility(this.ItemToggleOne , 280 , 329) != System.Windows.Visibility.Collapsed)
   {
    ScriptItemsWindow.SetVisibility(this.ItemToggleOne , System.Windows.Visibility.Collapsed , 228 , 243);
   }
   if (PageSelectionWindow.GetVisibility(this.ItemToggleTwo , 1018 , 939) != System.Windows.Visibility.Collapsed)
   {
    ScriptItemsWindow.SetVisibility(this.ItemToggleTwo , System.Windows.Visibility.Collapsed , 943 , 952);
   }
   if (PageSelectionWindow.GetVisibility(this.ItemToggleThree , 905 , 984) != System.Windows.Visibility.Collapsed)
   {
    // From here on, visibility is read and set through each element's own Visibility property
    // rather than through the helper calls used above. For ItemToggleThree the check still uses
    // the helper, but the write does not.
    this.ItemToggleThree.Visibility = System.Windows.Visibility.Collapsed;
   }
   if (this.ItemWrapThree.Visibility != System.Windows.Visibility.Collapsed)
   {
    this.ItemWrapThree.Visibility = System.Windows.Visibility.Collapsed;
   }
   if (this.ItemWrapOne.Visibility != System.Windows.Visibility.Collapsed)
   {
    this.ItemWrapOne.Visibility = System.Windows.Visibility.Collapsed;
   }
   if (this.ItemWrapTwo.Visibility != System.Windows.Visibility.Collapsed)
   {
    this.ItemWrapTwo.Visibility = System.Windows.Visibility.Collapsed;
   }
   if (this.ButtonFour.Visibility != System.Windows.Visibility.Collapsed)
   {
    this.ButtonFour.Visibility = System.Windows.Visibility.Collapsed;
   }
   if (this.ButtonFive.Visibility != System.Windows.Visibility.Collapsed)
   {
    this.ButtonFive.Visibility = System.Windows.Visibility.Collapsed;
   }
   if (this.ItemToggleFour.Visibility != System.Windows.Visibility.Collapsed)
   {
    this.ItemToggleFour.Visibility = System.Windows.Visibility.Collapsed;
   }
   if (this.ItemToggleFive.Visibility != System.Windows.Visibility.Collapsed)
   {
    this.ItemToggleFive.Visibility = System.Windows.Visibility.Collapsed;
   }
   if (this.ButtonSix.Visibility != System.Windows.Visibility.Collapsed)
   {
    this.ButtonSix.Visibility = System.Windows.Visibility.Collapsed;
   }
   // ContentStack and TitleText are hidden last among the elements, just before the scroll
   // position moves.
   if (this.ContentStack.Visibility != System.Windows.Visibility.Collapsed)
   {
    this.ContentStack.Visibility = System.Windows.Visibility.Collapsed;
   }
   if (this.TitleText.Visibility != System.Windows.Visibility.Collapsed)
   {
    this.TitleText.Visibility = System.Windows.Visibility.Collapsed;
   }
   // ItemHost is moved to its end even though it was collapsed above, so it is already at Maximum
   // when it is shown again. If Maximum equals Minimum, Value ends there as well.
   this.ItemHost.Value = this.ItemHost.Maximum;
  }
 }
}
