/*
 * Connects the elements declared in ColorPickerControl's markup to this partial class. The WPF
 * markup loader calls IComponentConnector.Connect once for each tagged element, passing that
 * element's connection id and live instance. Each id selects one case. The case casts the target
 * to the element type it expects, stores it in a named member where the class keeps a reference,
 * and attaches handler delegates, either through static helpers on other Geometry types or
 * directly with +=. Most buttons and toggle buttons share the same three handlers, so those
 * handlers can tell one control from another only through their sender argument. The ids and their
 * expected element types must stay in step with the markup, because a mismatch makes the cast
 * throw.
 */
namespace Geometry {
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.ComponentModel;
    using System.CodeDom.Compiler;
    
    
    public partial class ColorPickerControl : System.Windows.Controls.ContentControl, System.Windows.Markup.IComponentConnector {
        /// <summary>
        /// EditorBrowsableState.Never hides the method from IntelliSense. Because it is an explicit
        /// interface implementation, Connect can be reached only through an IComponentConnector
        /// reference, which is how the WPF loader calls it.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            // Every case ends in return, so no case falls into the next one or into the code after
            // the switch. The ids run from 1 to 109 with no gaps.
            switch (connectionId) {
            // Id 1 is the control's own root, which is why the target is cast to
            // ColorPickerControl instead of being stored in a field. It gets a mouse handler, a
            // key handler and a focus handler, each through a different helper.
            case 1:
            // The two trailing integers pass unchanged from this call site into the helper, and
            // their meaning is decided there, not here. When you copy a line to wire a new
            // element, choose its pair deliberately instead of carrying over the one you copied.
            global::Geometry.GradientSeries.AttachMouseEnter(((ColorPickerControl)(target)), new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseMove), 825, 814);
            // DrillToolpath is written without global:: here but resolves to the same type in the
            // Geometry namespace. The handler is bound as a KeyEventHandler, so it receives
            // KeyEventArgs for the root control.
            DrillToolpath.HookKeyEvents(((ColorPickerControl)(target)), new System.Windows.Input.KeyEventHandler(this.RouteKeyToCharacter), 34, 105);
            // OnGotFocus is bound as a plain RoutedEventHandler, so it receives only
            // RoutedEventArgs and carries no key or mouse data.
            global::Geometry.StatusPanel.AddGotFocusHandler(((ColorPickerControl)(target)), new System.Windows.RoutedEventHandler(this.OnGotFocus), 977, 907);
            return;
            case 2:
            // The field is assigned before the helper calls because those calls read the element
            // back through this.RootGrid rather than through target. If you reordered the lines,
            // the helpers would receive null.
            this.RootGrid = ((System.Windows.Controls.Grid)(target));
            // The drag callbacks are DragEventHandler delegates, so each one gets DragEventArgs
            // with the data being dragged.
            global::Geometry.MillToolpath.AddDragOverHandler(this.RootGrid, new System.Windows.DragEventHandler(this.OnDragOver), 164, 215);
            // The drag-over handler and the drop handler reach the same Grid through two different
            // helper types, MillToolpath and ContourLayer. A change to drag handling may therefore
            // involve both helpers.
            ContourLayer.AddDragHandler(this.RootGrid, new System.Windows.DragEventHandler(this.OnDrop), 85, 59);
            return;
            case 3:
            // ColumnDefinition derives from DefinitionBase, not from UIElement, so it has no mouse
            // or key events to hook. This case only stores the reference.
            this.ContentColumn = ((System.Windows.Controls.ColumnDefinition)(target));
            return;
            case 4:
            // The target is cast to MarqueeControl, a type from this program. If the markup
            // element tagged with id 4 has a different type, the cast throws InvalidCastException
            // out of Connect.
            this.ViewModelHost = ((MarqueeControl)(target));
            return;
            case 5:
            // StatusText is stored without handlers; other code reaches it only through this
            // member.
            this.StatusText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 6:
            // The enter and leave pair attached here, OnPreviewMouseEnter and OnPreviewMouseLeave,
            // also goes on ContentGrid, InfoBorder2, HoverBorder and DetailGrid. Any per-region
            // behaviour in those handlers has to come from sender.
            this.OverlayBorder = ((System.Windows.Controls.Border)(target));
            // The handler is passed as a MouseEventHandler, which matches the delegate type used
            // for every enter and leave hookup in this method.
            global::Geometry.GradientSeries.AttachMouseEnter(this.OverlayBorder, new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseEnter), 963, 980);
            global::Geometry.MillToolpath.AttachMouseLeave(this.OverlayBorder, new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseLeave), 62, 16);
            return;
            case 7:
            // LeftPanel gets its own enter and leave handlers, OnRedSliderEnter and
            // OnRedSliderLeave, not the shared preview pair. Its hover behaviour can therefore be
            // changed without touching the other regions.
            this.LeftPanel = ((System.Windows.Controls.WrapPanel)(target));
            global::Geometry.GradientSeries.AttachMouseEnter(this.LeftPanel, new System.Windows.Input.MouseEventHandler(this.OnRedSliderEnter), 968, 991);
            global::Geometry.MillToolpath.AttachMouseLeave(this.LeftPanel, new System.Windows.Input.MouseEventHandler(this.OnRedSliderLeave), 903, 937);
            return;
            case 8:
            // This Border is not stored in any field. The handler delegate is its only link to the
            // class, so code inside OnGreenToggleClick that needs the element must take it from
            // sender.
            global::Geometry.ClusterBuilder.AttachMouseDown(((System.Windows.Controls.Border)(target)), new System.Windows.Input.MouseButtonEventHandler(this.OnGreenToggleClick), 342, 375);
            return;
            case 9:
            // This is another unnamed Border with a MouseButtonEventHandler. The cast to Border is
            // still required, because the helper's first argument must be an element of that type.
            global::Geometry.ClusterBuilder.AttachMouseDown(((System.Windows.Controls.Border)(target)), new System.Windows.Input.MouseButtonEventHandler(this.OnSaturationToggleClick), 128, 161);
            return;
            case 10:
            // GreenPanel is only stored here; it receives no handlers in this method.
            this.GreenPanel = ((System.Windows.Controls.WrapPanel)(target));
            return;
            case 11:
            // ZoomInButton starts the common trio used by most buttons and toggle buttons below: a
            // Click handler, an enter handler and a leave handler. Button and ToggleButton both
            // derive from ButtonBase, which is why one Click helper and one handler serve both
            // kinds.
            this.ZoomInButton = ((System.Windows.Controls.Button)(target));
            // OnToggleButtonChecked is also bound to plain Buttons, which have no checked state.
            // It must work when sender is a Button rather than a ToggleButton.
            global::Geometry.PointList.AttachClick(this.ZoomInButton, new System.Windows.RoutedEventHandler(this.OnToggleButtonChecked), 253, 156);
            // HandleButtonMouseDown is bound as a MouseEventHandler and handed to the enter
            // helper, so it receives MouseEventArgs without button information.
            global::Geometry.GradientSeries.AttachMouseEnter(this.ZoomInButton, new System.Windows.Input.MouseEventHandler(this.HandleButtonMouseDown), 973, 986);
            // The leave handler, OnMouseLeave, is shared by every control that uses the trio. Any
            // state it resets applies to whichever control sender names.
            global::Geometry.MillToolpath.AttachMouseLeave(this.ZoomInButton, new System.Windows.Input.MouseEventHandler(this.OnMouseLeave), 702, 656);
            return;
            case 12:
            // GridToggle is a ToggleButton but receives exactly the same delegates as the Buttons
            // around it. Any difference between toggling and pressing has to be handled inside the
            // shared handlers.
            this.GridToggle = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            global::Geometry.PointList.AttachClick(this.GridToggle, new System.Windows.RoutedEventHandler(this.OnToggleButtonChecked), 796, 893);
            global::Geometry.GradientSeries.AttachMouseEnter(this.GridToggle, new System.Windows.Input.MouseEventHandler(this.HandleButtonMouseDown), 497, 486);
            global::Geometry.MillToolpath.AttachMouseLeave(this.GridToggle, new System.Windows.Input.MouseEventHandler(this.OnMouseLeave), 993, 975);
            return;
            case 13:
            // ZoomOutButton repeats the trio. Only the stored member and the trailing integers
            // differ from ZoomInButton.
            this.ZoomOutButton = ((System.Windows.Controls.Button)(target));
            global::Geometry.PointList.AttachClick(this.ZoomOutButton, new System.Windows.RoutedEventHandler(this.OnToggleButtonChecked), 126, 31);
            global::Geometry.GradientSeries.AttachMouseEnter(this.ZoomOutButton, new System.Windows.Input.MouseEventHandler(this.HandleButtonMouseDown), 489, 510);
            global::Geometry.MillToolpath.AttachMouseLeave(this.ZoomOutButton, new System.Windows.Input.MouseEventHandler(this.OnMouseLeave), 994, 972);
            return;
            case 14:
            // FitButton follows the same pattern. All of the view buttons in this run route their
            // clicks into the one OnToggleButtonChecked handler.
            this.FitButton = ((System.Windows.Controls.Button)(target));
            global::Geometry.PointList.AttachClick(this.FitButton, new System.Windows.RoutedEventHandler(this.OnToggleButtonChecked), 560, 593);
            global::Geometry.GradientSeries.AttachMouseEnter(this.FitButton, new System.Windows.Input.MouseEventHandler(this.HandleButtonMouseDown), 438, 417);
            global::Geometry.MillToolpath.AttachMouseLeave(this.FitButton, new System.Windows.Input.MouseEventHandler(this.OnMouseLeave), 5, 43);
            return;
            case 15:
            // LabelsToggle receives the same leave-helper integer pair as GridToggle. Every other
            // call in this run uses a pair that differs from its neighbours'.
            this.LabelsToggle = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            global::Geometry.PointList.AttachClick(this.LabelsToggle, new System.Windows.RoutedEventHandler(this.OnToggleButtonChecked), 854, 823);
            global::Geometry.GradientSeries.AttachMouseEnter(this.LabelsToggle, new System.Windows.Input.MouseEventHandler(this.HandleButtonMouseDown), 315, 300);
            global::Geometry.MillToolpath.AttachMouseLeave(this.LabelsToggle, new System.Windows.Input.MouseEventHandler(this.OnMouseLeave), 993, 975);
            return;
            case 16:
            // RulersToggle continues the trio; its member is assigned before use so the helpers
            // read it through the field.
            this.RulersToggle = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            global::Geometry.PointList.AttachClick(this.RulersToggle, new System.Windows.RoutedEventHandler(this.OnToggleButtonChecked), 942, 975);
            global::Geometry.GradientSeries.AttachMouseEnter(this.RulersToggle, new System.Windows.Input.MouseEventHandler(this.HandleButtonMouseDown), 1009, 998);
            global::Geometry.MillToolpath.AttachMouseLeave(this.RulersToggle, new System.Windows.Input.MouseEventHandler(this.OnMouseLeave), 641, 687);
            return;
            case 17:
            // The numbered option toggles and buttons from here through id 37 are wired the same
            // way. To add one, create a new case with a new id, the same three handlers and its
            // own integer pairs.
            this.OptionToggle01 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            global::Geometry.PointList.AttachClick(this.OptionToggle01, new System.Windows.RoutedEventHandler(this.OnToggleButtonChecked), 14, 111);
            global::Geometry.GradientSeries.AttachMouseEnter(this.OptionToggle01, new System.Windows.Input.MouseEventHandler(this.HandleButtonMouseDown), 996, 1011);
            global::Geometry.MillToolpath.AttachMouseLeave(this.OptionToggle01, new System.Windows.Input.MouseEventHandler(this.OnMouseLeave), 200, 230);
            return;
            case 18:
            // ObjectHelper is a ToggleButton despite its name and is wired exactly like the option
            // toggles around it.
            this.ObjectHelper = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            global::Geometry.PointList.AttachClick(this.ObjectHelper, new System.Windows.RoutedEventHandler(this.OnToggleButtonChecked), 129, 224);
            global::Geometry.GradientSeries.AttachMouseEnter(this.ObjectHelper, new System.Windows.Input.MouseEventHandler(this.HandleButtonMouseDown), 782, 793);
            global::Geometry.MillToolpath.AttachMouseLeave(this.ObjectHelper, new System.Windows.Input.MouseEventHandler(this.OnMouseLeave), 616, 582);
            return;
            case 19:
            // CopyButton is a plain Button and shares OnToggleButtonChecked with the toggles, so
            // its click goes through the same handler.
            this.CopyButton = ((System.Windows.Controls.Button)(target));
            global::Geometry.PointList.AttachClick(this.CopyButton, new System.Windows.RoutedEventHandler(this.OnToggleButtonChecked), 115, 18);
            global::Geometry.GradientSeries.AttachMouseEnter(this.CopyButton, new System.Windows.Input.MouseEventHandler(this.HandleButtonMouseDown), 307, 292);
            global::Geometry.MillToolpath.AttachMouseLeave(this.CopyButton, new System.Windows.Input.MouseEventHandler(this.OnMouseLeave), 754, 732);
            return;
            case 20:
            this.OptionToggle03 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            global::Geometry.PointList.AttachClick(this.OptionToggle03, new System.Windows.RoutedEventHandler(this.OnToggleButtonChecked), 111, 14);
            global::Geometry.GradientSeries.AttachMouseEnter(this.OptionToggle03, new System.Windows.Input.MouseEventHandler(this.HandleButtonMouseDown), 646, 657);
            global::Geometry.MillToolpath.AttachMouseLeave(this.OptionToggle03, new System.Windows.Input.MouseEventHandler(this.OnMouseLeave), 370, 348);
            return;
            case 21:
            // OnValueToggleClick is attached to two unnamed Borders, this one and the one at id
            // 31. The handler sees one event source per Border and can tell them apart only by
            // sender.
            global::Geometry.ClusterBuilder.AttachMouseDown(((System.Windows.Controls.Border)(target)), new System.Windows.Input.MouseButtonEventHandler(this.OnValueToggleClick), 868, 837);
            return;
            case 22:
            // BluePanel is only stored. Like the other WrapPanels here, it is left for other code
            // to fill or show.
            this.BluePanel = ((System.Windows.Controls.WrapPanel)(target));
            return;
            case 23:
            // OptionButton02 through OptionButton07 are Buttons wired with the same trio as the
            // option toggles, keeping one click path for every option control.
            this.OptionButton02 = ((System.Windows.Controls.Button)(target));
            global::Geometry.PointList.AttachClick(this.OptionButton02, new System.Windows.RoutedEventHandler(this.OnToggleButtonChecked), 682, 715);
            global::Geometry.GradientSeries.AttachMouseEnter(this.OptionButton02, new System.Windows.Input.MouseEventHandler(this.HandleButtonMouseDown), 819, 804);
            global::Geometry.MillToolpath.AttachMouseLeave(this.OptionButton02, new System.Windows.Input.MouseEventHandler(this.OnMouseLeave), 767, 721);
            return;
            case 24:
            this.OptionButton03 = ((System.Windows.Controls.Button)(target));
            global::Geometry.PointList.AttachClick(this.OptionButton03, new System.Windows.RoutedEventHandler(this.OnToggleButtonChecked), 1005, 908);
            global::Geometry.GradientSeries.AttachMouseEnter(this.OptionButton03, new System.Windows.Input.MouseEventHandler(this.HandleButtonMouseDown), 214, 193);
            global::Geometry.MillToolpath.AttachMouseLeave(this.OptionButton03, new System.Windows.Input.MouseEventHandler(this.OnMouseLeave), 412, 434);
            return;
            case 25:
            this.OptionButton04 = ((System.Windows.Controls.Button)(target));
            global::Geometry.PointList.AttachClick(this.OptionButton04, new System.Windows.RoutedEventHandler(this.OnToggleButtonChecked), 710, 679);
            global::Geometry.GradientSeries.AttachMouseEnter(this.OptionButton04, new System.Windows.Input.MouseEventHandler(this.HandleButtonMouseDown), 328, 351);
            global::Geometry.MillToolpath.AttachMouseLeave(this.OptionButton04, new System.Windows.Input.MouseEventHandler(this.OnMouseLeave), 64, 110);
            return;
            case 26:
            // OptionToggle04 through OptionToggle07 continue the shared trio; only the stored
            // member and the integer pairs change between cases.
            this.OptionToggle04 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            global::Geometry.PointList.AttachClick(this.OptionToggle04, new System.Windows.RoutedEventHandler(this.OnToggleButtonChecked), 850, 819);
            global::Geometry.GradientSeries.AttachMouseEnter(this.OptionToggle04, new System.Windows.Input.MouseEventHandler(this.HandleButtonMouseDown), 502, 481);
            global::Geometry.MillToolpath.AttachMouseLeave(this.OptionToggle04, new System.Windows.Input.MouseEventHandler(this.OnMouseLeave), 683, 645);
            return;
            case 27:
            this.OptionToggle05 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            global::Geometry.PointList.AttachClick(this.OptionToggle05, new System.Windows.RoutedEventHandler(this.OnToggleButtonChecked), 363, 266);
            global::Geometry.GradientSeries.AttachMouseEnter(this.OptionToggle05, new System.Windows.Input.MouseEventHandler(this.HandleButtonMouseDown), 749, 762);
            global::Geometry.MillToolpath.AttachMouseLeave(this.OptionToggle05, new System.Windows.Input.MouseEventHandler(this.OnMouseLeave), 434, 412);
            return;
            case 28:
            this.OptionToggle06 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            global::Geometry.PointList.AttachClick(this.OptionToggle06, new System.Windows.RoutedEventHandler(this.OnToggleButtonChecked), 514, 611);
            global::Geometry.GradientSeries.AttachMouseEnter(this.OptionToggle06, new System.Windows.Input.MouseEventHandler(this.HandleButtonMouseDown), 569, 558);
            global::Geometry.MillToolpath.AttachMouseLeave(this.OptionToggle06, new System.Windows.Input.MouseEventHandler(this.OnMouseLeave), 115, 93);
            return;
            case 29:
            this.OptionToggle07 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            global::Geometry.PointList.AttachClick(this.OptionToggle07, new System.Windows.RoutedEventHandler(this.OnToggleButtonChecked), 21, 116);
            global::Geometry.GradientSeries.AttachMouseEnter(this.OptionToggle07, new System.Windows.Input.MouseEventHandler(this.HandleButtonMouseDown), 76, 91);
            global::Geometry.MillToolpath.AttachMouseLeave(this.OptionToggle07, new System.Windows.Input.MouseEventHandler(this.OnMouseLeave), 326, 360);
            return;
            case 30:
            // AlphaPanel is stored without handlers.
            this.AlphaPanel = ((System.Windows.Controls.WrapPanel)(target));
            return;
            case 31:
            // This is the second Border that routes a mouse press into OnValueToggleClick; see id
            // 21.
            global::Geometry.ClusterBuilder.AttachMouseDown(((System.Windows.Controls.Border)(target)), new System.Windows.Input.MouseButtonEventHandler(this.OnValueToggleClick), 888, 857);
            return;
            case 32:
            // OptionPanel03 is only stored; no events are attached to it here.
            this.OptionPanel03 = ((System.Windows.Controls.WrapPanel)(target));
            return;
            case 33:
            // GreenToggle is assigned without this. The unqualified name resolves to the same
            // class member, and that member is then passed straight to the helpers.
            GreenToggle = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            global::Geometry.PointList.AttachClick(GreenToggle, new System.Windows.RoutedEventHandler(this.OnToggleButtonChecked), 370, 275);
            global::Geometry.GradientSeries.AttachMouseEnter(GreenToggle, new System.Windows.Input.MouseEventHandler(this.HandleButtonMouseDown), 952, 943);
            global::Geometry.MillToolpath.AttachMouseLeave(GreenToggle, new System.Windows.Input.MouseEventHandler(this.OnMouseLeave), 124, 82);
            return;
            case 34:
            // BlueToggle uses the shared trio like GreenToggle, so the two colour toggles cannot
            // be told apart inside the handlers except by sender.
            this.BlueToggle = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            global::Geometry.PointList.AttachClick(this.BlueToggle, new System.Windows.RoutedEventHandler(this.OnToggleButtonChecked), 191, 222);
            global::Geometry.GradientSeries.AttachMouseEnter(this.BlueToggle, new System.Windows.Input.MouseEventHandler(this.HandleButtonMouseDown), 85, 66);
            global::Geometry.MillToolpath.AttachMouseLeave(this.BlueToggle, new System.Windows.Input.MouseEventHandler(this.OnMouseLeave), 680, 646);
            return;
            case 35:
            // HueResetButton, also written without this., is a Button that goes through
            // OnToggleButtonChecked like the toggles.
            HueResetButton = ((System.Windows.Controls.Button)(target));
            global::Geometry.PointList.AttachClick(HueResetButton, new System.Windows.RoutedEventHandler(this.OnToggleButtonChecked), 190, 223);
            global::Geometry.GradientSeries.AttachMouseEnter(HueResetButton, new System.Windows.Input.MouseEventHandler(this.HandleButtonMouseDown), 239, 248);
            global::Geometry.MillToolpath.AttachMouseLeave(HueResetButton, new System.Windows.Input.MouseEventHandler(this.OnMouseLeave), 15, 33);
            return;
            case 36:
            // OptionButton06 and OptionButton07 end the option run with the same three handlers.
            this.OptionButton06 = ((System.Windows.Controls.Button)(target));
            global::Geometry.PointList.AttachClick(this.OptionButton06, new System.Windows.RoutedEventHandler(this.OnToggleButtonChecked), 867, 770);
            global::Geometry.GradientSeries.AttachMouseEnter(this.OptionButton06, new System.Windows.Input.MouseEventHandler(this.HandleButtonMouseDown), 623, 632);
            global::Geometry.MillToolpath.AttachMouseLeave(this.OptionButton06, new System.Windows.Input.MouseEventHandler(this.OnMouseLeave), 715, 741);
            return;
            case 37:
            this.OptionButton07 = ((System.Windows.Controls.Button)(target));
            global::Geometry.PointList.AttachClick(this.OptionButton07, new System.Windows.RoutedEventHandler(this.OnToggleButtonChecked), 780, 877);
            global::Geometry.GradientSeries.AttachMouseEnter(this.OptionButton07, new System.Windows.Input.MouseEventHandler(this.HandleButtonMouseDown), 210, 197);
            global::Geometry.MillToolpath.AttachMouseLeave(this.OptionButton07, new System.Windows.Input.MouseEventHandler(this.OnMouseLeave), 87, 121);
            return;
            case 38:
            // ToolbarGrid is only stored here; no events are attached.
            this.ToolbarGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 39:
            // ContentGrid gets the shared preview enter and leave pair, the same one used on
            // OverlayBorder.
            this.ContentGrid = ((System.Windows.Controls.Grid)(target));
            global::Geometry.GradientSeries.AttachMouseEnter(this.ContentGrid, new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseEnter), 333, 346);
            global::Geometry.MillToolpath.AttachMouseLeave(this.ContentGrid, new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseLeave), 778, 804);
            return;
            case 40:
            this.InfoBorder = ((System.Windows.Controls.Border)(target));
            return;
            case 41:
            this.InfoLabelText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 42:
            // InfoValueBox receives two KeyEventHandlers, OnTabKeyDown and OnTextKeyDown, through
            // two different helpers. How and in what order they run is decided inside those
            // helpers, not by the line order here.
            this.InfoValueBox = ((System.Windows.Controls.TextBox)(target));
            global::Geometry.PathHelper2.AttachKeyHandler(this.InfoValueBox, new System.Windows.Input.KeyEventHandler(this.OnTabKeyDown), 529, 536);
            DrillToolpath.HookKeyEvents(this.InfoValueBox, new System.Windows.Input.KeyEventHandler(this.OnTextKeyDown), 298, 353);
            return;
            case 43:
            // errorText is stored without handlers; other code writes to it through this member.
            this.errorText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 44:
            // InfoValueBox2 gets a single key handler, OnEditorKeyDown, through the same helper
            // that InfoValueBox uses for OnTextKeyDown.
            this.InfoValueBox2 = ((System.Windows.Controls.TextBox)(target));
            DrillToolpath.HookKeyEvents(this.InfoValueBox2, new System.Windows.Input.KeyEventHandler(this.OnEditorKeyDown), 313, 370);
            return;
            case 45:
            // InfoBorder2 joins the regions that share OnPreviewMouseEnter and
            // OnPreviewMouseLeave.
            this.InfoBorder2 = ((System.Windows.Controls.Border)(target));
            global::Geometry.GradientSeries.AttachMouseEnter(this.InfoBorder2, new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseEnter), 973, 986);
            global::Geometry.MillToolpath.AttachMouseLeave(this.InfoBorder2, new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseLeave), 145, 191);
            return;
            case 46:
            // Unlike the option controls, each action button gets only click wiring, usually with
            // its own handler. This one binds OnBrowseClick.
            this.ActionButton01 = ((System.Windows.Controls.Button)(target));
            global::Geometry.PointList.AttachClick(this.ActionButton01, new System.Windows.RoutedEventHandler(this.OnBrowseClick), 721, 688);
            return;
            case 47:
            // ActionButton02 and ActionButton03 both bind OnRefreshClick, so a click on either one
            // runs the same handler.
            this.ActionButton02 = ((System.Windows.Controls.Button)(target));
            global::Geometry.PointList.AttachClick(this.ActionButton02, new System.Windows.RoutedEventHandler(this.OnRefreshClick), 469, 436);
            return;
            case 48:
            // This is the second button on OnRefreshClick; it has no enter or leave handlers.
            this.ActionButton03 = ((System.Windows.Controls.Button)(target));
            global::Geometry.PointList.AttachClick(this.ActionButton03, new System.Windows.RoutedEventHandler(this.OnRefreshClick), 419, 450);
            return;
            case 49:
            // ActionButton04 carries two delegates: a RoutedEventHandler for the click,
            // OnSelectionChanged, and a MouseButtonEventHandler, OnMouseDown2, passed to
            // AttachPreviewMouseDown.
            this.ActionButton04 = ((System.Windows.Controls.Button)(target));
            global::Geometry.PointList.AttachClick(this.ActionButton04, new System.Windows.RoutedEventHandler(this.OnSelectionChanged), 890, 795);
            ViewportController.AttachPreviewMouseDown(this.ActionButton04, new System.Windows.Input.MouseButtonEventHandler(this.OnMouseDown2), 705, 712);
            return;
            case 50:
            // ActionButton05 binds OnExpandClick and nothing else.
            this.ActionButton05 = ((System.Windows.Controls.Button)(target));
            global::Geometry.PointList.AttachClick(this.ActionButton05, new System.Windows.RoutedEventHandler(this.OnExpandClick), 816, 849);
            return;
            case 51:
            // HoverBorder is another region on the shared preview enter and leave pair.
            this.HoverBorder = ((System.Windows.Controls.Border)(target));
            global::Geometry.GradientSeries.AttachMouseEnter(this.HoverBorder, new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseEnter), 185, 174);
            global::Geometry.MillToolpath.AttachMouseLeave(this.HoverBorder, new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseLeave), 1019, 981);
            return;
            case 52:
            // HuePanel gets OnGreenSliderEnter and OnGreenSliderLeave, a pair used nowhere else in
            // this method.
            this.HuePanel = ((System.Windows.Controls.WrapPanel)(target));
            global::Geometry.GradientSeries.AttachMouseEnter(this.HuePanel, new System.Windows.Input.MouseEventHandler(this.OnGreenSliderEnter), 624, 615);
            global::Geometry.MillToolpath.AttachMouseLeave(this.HuePanel, new System.Windows.Input.MouseEventHandler(this.OnGreenSliderLeave), 293, 267);
            return;
            case 53:
            // OnBlueToggleClick is attached to two unnamed Borders, ids 53 and 71.
            global::Geometry.ClusterBuilder.AttachMouseDown(((System.Windows.Controls.Border)(target)), new System.Windows.Input.MouseButtonEventHandler(this.OnBlueToggleClick), 541, 572);
            return;
            case 54:
            // OnRedToggleClick is attached only to this unnamed Border.
            global::Geometry.ClusterBuilder.AttachMouseDown(((System.Windows.Controls.Border)(target)), new System.Windows.Input.MouseButtonEventHandler(this.OnRedToggleClick), 817, 784);
            return;
            case 55:
            // AlphaToggle gets only a Click handler, with no enter or leave pair, so hovering it
            // does not reach HandleButtonMouseDown or OnMouseLeave.
            this.AlphaToggle = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            global::Geometry.PointList.AttachClick(this.AlphaToggle, new System.Windows.RoutedEventHandler(this.OnToggleButtonChecked), 449, 416);
            return;
            case 56:
            // LegendToggle02 through LegendToggle05 use the shared trio, with LegendPanel02 stored
            // between them.
            this.LegendToggle02 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            global::Geometry.PointList.AttachClick(this.LegendToggle02, new System.Windows.RoutedEventHandler(this.OnToggleButtonChecked), 838, 807);
            global::Geometry.GradientSeries.AttachMouseEnter(this.LegendToggle02, new System.Windows.Input.MouseEventHandler(this.HandleButtonMouseDown), 880, 871);
            global::Geometry.MillToolpath.AttachMouseLeave(this.LegendToggle02, new System.Windows.Input.MouseEventHandler(this.OnMouseLeave), 23, 57);
            return;
            case 57:
            this.LegendPanel02 = ((System.Windows.Controls.WrapPanel)(target));
            return;
            case 58:
            this.LegendToggle03 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            global::Geometry.PointList.AttachClick(this.LegendToggle03, new System.Windows.RoutedEventHandler(this.OnToggleButtonChecked), 327, 294);
            global::Geometry.GradientSeries.AttachMouseEnter(this.LegendToggle03, new System.Windows.Input.MouseEventHandler(this.HandleButtonMouseDown), 29, 10);
            global::Geometry.MillToolpath.AttachMouseLeave(this.LegendToggle03, new System.Windows.Input.MouseEventHandler(this.OnMouseLeave), 138, 164);
            return;
            case 59:
            this.LegendToggle04 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            global::Geometry.PointList.AttachClick(this.LegendToggle04, new System.Windows.RoutedEventHandler(this.OnToggleButtonChecked), 849, 816);
            global::Geometry.GradientSeries.AttachMouseEnter(this.LegendToggle04, new System.Windows.Input.MouseEventHandler(this.HandleButtonMouseDown), 835, 852);
            global::Geometry.MillToolpath.AttachMouseLeave(this.LegendToggle04, new System.Windows.Input.MouseEventHandler(this.OnMouseLeave), 659, 701);
            return;
            case 60:
            this.LegendToggle05 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            global::Geometry.PointList.AttachClick(this.LegendToggle05, new System.Windows.RoutedEventHandler(this.OnToggleButtonChecked), 59, 90);
            global::Geometry.GradientSeries.AttachMouseEnter(this.LegendToggle05, new System.Windows.Input.MouseEventHandler(this.HandleButtonMouseDown), 671, 648);
            global::Geometry.MillToolpath.AttachMouseLeave(this.LegendToggle05, new System.Windows.Input.MouseEventHandler(this.OnMouseLeave), 992, 974);
            return;
            case 61:
            // FilterToggle01 through FilterToggle09 all repeat the trio. With this many controls
            // on the same handlers, sender is the only way to tell them apart.
            this.FilterToggle01 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            global::Geometry.PointList.AttachClick(this.FilterToggle01, new System.Windows.RoutedEventHandler(this.OnToggleButtonChecked), 223, 190);
            global::Geometry.GradientSeries.AttachMouseEnter(this.FilterToggle01, new System.Windows.Input.MouseEventHandler(this.HandleButtonMouseDown), 427, 444);
            global::Geometry.MillToolpath.AttachMouseLeave(this.FilterToggle01, new System.Windows.Input.MouseEventHandler(this.OnMouseLeave), 235, 197);
            return;
            case 62:
            this.FilterToggle02 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            global::Geometry.PointList.AttachClick(this.FilterToggle02, new System.Windows.RoutedEventHandler(this.OnToggleButtonChecked), 360, 265);
            global::Geometry.GradientSeries.AttachMouseEnter(this.FilterToggle02, new System.Windows.Input.MouseEventHandler(this.HandleButtonMouseDown), 515, 532);
            global::Geometry.MillToolpath.AttachMouseLeave(this.FilterToggle02, new System.Windows.Input.MouseEventHandler(this.OnMouseLeave), 802, 780);
            return;
            case 63:
            this.FilterToggle03 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            global::Geometry.PointList.AttachClick(this.FilterToggle03, new System.Windows.RoutedEventHandler(this.OnToggleButtonChecked), 13, 108);
            global::Geometry.GradientSeries.AttachMouseEnter(this.FilterToggle03, new System.Windows.Input.MouseEventHandler(this.HandleButtonMouseDown), 938, 957);
            global::Geometry.MillToolpath.AttachMouseLeave(this.FilterToggle03, new System.Windows.Input.MouseEventHandler(this.OnMouseLeave), 224, 206);
            return;
            case 64:
            this.FilterToggle04 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            global::Geometry.PointList.AttachClick(this.FilterToggle04, new System.Windows.RoutedEventHandler(this.OnToggleButtonChecked), 230, 135);
            global::Geometry.GradientSeries.AttachMouseEnter(this.FilterToggle04, new System.Windows.Input.MouseEventHandler(this.HandleButtonMouseDown), 679, 688);
            global::Geometry.MillToolpath.AttachMouseLeave(this.FilterToggle04, new System.Windows.Input.MouseEventHandler(this.OnMouseLeave), 795, 821);
            return;
            case 65:
            this.FilterToggle05 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            global::Geometry.PointList.AttachClick(this.FilterToggle05, new System.Windows.RoutedEventHandler(this.OnToggleButtonChecked), 218, 187);
            global::Geometry.GradientSeries.AttachMouseEnter(this.FilterToggle05, new System.Windows.Input.MouseEventHandler(this.HandleButtonMouseDown), 999, 1008);
            global::Geometry.MillToolpath.AttachMouseLeave(this.FilterToggle05, new System.Windows.Input.MouseEventHandler(this.OnMouseLeave), 397, 419);
            return;
            case 66:
            this.FilterToggle06 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            global::Geometry.PointList.AttachClick(this.FilterToggle06, new System.Windows.RoutedEventHandler(this.OnToggleButtonChecked), 53, 84);
            global::Geometry.GradientSeries.AttachMouseEnter(this.FilterToggle06, new System.Windows.Input.MouseEventHandler(this.HandleButtonMouseDown), 19, 4);
            global::Geometry.MillToolpath.AttachMouseLeave(this.FilterToggle06, new System.Windows.Input.MouseEventHandler(this.OnMouseLeave), 242, 220);
            return;
            case 67:
            this.FilterToggle07 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            global::Geometry.PointList.AttachClick(this.FilterToggle07, new System.Windows.RoutedEventHandler(this.OnToggleButtonChecked), 330, 299);
            global::Geometry.GradientSeries.AttachMouseEnter(this.FilterToggle07, new System.Windows.Input.MouseEventHandler(this.HandleButtonMouseDown), 173, 186);
            global::Geometry.MillToolpath.AttachMouseLeave(this.FilterToggle07, new System.Windows.Input.MouseEventHandler(this.OnMouseLeave), 987, 1013);
            return;
            case 68:
            this.FilterToggle08 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            global::Geometry.PointList.AttachClick(this.FilterToggle08, new System.Windows.RoutedEventHandler(this.OnToggleButtonChecked), 785, 880);
            global::Geometry.GradientSeries.AttachMouseEnter(this.FilterToggle08, new System.Windows.Input.MouseEventHandler(this.HandleButtonMouseDown), 272, 263);
            global::Geometry.MillToolpath.AttachMouseLeave(this.FilterToggle08, new System.Windows.Input.MouseEventHandler(this.OnMouseLeave), 477, 499);
            return;
            case 69:
            this.FilterToggle09 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            global::Geometry.PointList.AttachClick(this.FilterToggle09, new System.Windows.RoutedEventHandler(this.OnToggleButtonChecked), 755, 658);
            global::Geometry.GradientSeries.AttachMouseEnter(this.FilterToggle09, new System.Windows.Input.MouseEventHandler(this.HandleButtonMouseDown), 202, 221);
            global::Geometry.MillToolpath.AttachMouseLeave(this.FilterToggle09, new System.Windows.Input.MouseEventHandler(this.OnMouseLeave), 268, 290);
            return;
            case 70:
            // FilterPanel01 is only stored.
            this.FilterPanel01 = ((System.Windows.Controls.WrapPanel)(target));
            return;
            case 71:
            global::Geometry.ClusterBuilder.AttachMouseDown(((System.Windows.Controls.Border)(target)), new System.Windows.Input.MouseButtonEventHandler(this.OnBlueToggleClick), 174, 143);
            return;
            case 72:
            // OnAlphaToggleClick is attached to this unnamed Border and, through += further down,
            // to the unnamed Border at id 84.
            global::Geometry.ClusterBuilder.AttachMouseDown(((System.Windows.Controls.Border)(target)), new System.Windows.Input.MouseButtonEventHandler(this.OnAlphaToggleClick), 124, 93);
            return;
            case 73:
            // DetailBorder01 is the named Border that also routes a mouse press into
            // OnAlphaToggleClick, so three Borders share that handler.
            this.DetailBorder01 = ((System.Windows.Controls.Border)(target));
            global::Geometry.ClusterBuilder.AttachMouseDown(this.DetailBorder01, new System.Windows.Input.MouseButtonEventHandler(this.OnAlphaToggleClick), 333, 364);
            return;
            case 74:
            this.DetailPanel01 = ((System.Windows.Controls.WrapPanel)(target));
            return;
            case 75:
            // DetailToggle01 through DetailToggle05 use the shared trio through the helpers.
            this.DetailToggle01 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            global::Geometry.PointList.AttachClick(this.DetailToggle01, new System.Windows.RoutedEventHandler(this.OnToggleButtonChecked), 62, 95);
            global::Geometry.GradientSeries.AttachMouseEnter(this.DetailToggle01, new System.Windows.Input.MouseEventHandler(this.HandleButtonMouseDown), 409, 398);
            global::Geometry.MillToolpath.AttachMouseLeave(this.DetailToggle01, new System.Windows.Input.MouseEventHandler(this.OnMouseLeave), 771, 813);
            return;
            case 76:
            this.DetailToggle02 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            global::Geometry.PointList.AttachClick(this.DetailToggle02, new System.Windows.RoutedEventHandler(this.OnToggleButtonChecked), 921, 1016);
            global::Geometry.GradientSeries.AttachMouseEnter(this.DetailToggle02, new System.Windows.Input.MouseEventHandler(this.HandleButtonMouseDown), 481, 502);
            global::Geometry.MillToolpath.AttachMouseLeave(this.DetailToggle02, new System.Windows.Input.MouseEventHandler(this.OnMouseLeave), 389, 427);
            return;
            case 77:
            this.DetailToggle03 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            global::Geometry.PointList.AttachClick(this.DetailToggle03, new System.Windows.RoutedEventHandler(this.OnToggleButtonChecked), 974, 943);
            global::Geometry.GradientSeries.AttachMouseEnter(this.DetailToggle03, new System.Windows.Input.MouseEventHandler(this.HandleButtonMouseDown), 658, 645);
            global::Geometry.MillToolpath.AttachMouseLeave(this.DetailToggle03, new System.Windows.Input.MouseEventHandler(this.OnMouseLeave), 109, 67);
            return;
            case 78:
            this.DetailToggle04 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            global::Geometry.PointList.AttachClick(this.DetailToggle04, new System.Windows.RoutedEventHandler(this.OnToggleButtonChecked), 515, 610);
            global::Geometry.GradientSeries.AttachMouseEnter(this.DetailToggle04, new System.Windows.Input.MouseEventHandler(this.HandleButtonMouseDown), 528, 519);
            global::Geometry.MillToolpath.AttachMouseLeave(this.DetailToggle04, new System.Windows.Input.MouseEventHandler(this.OnMouseLeave), 902, 936);
            return;
            case 79:
            this.DetailToggle05 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            global::Geometry.PointList.AttachClick(this.DetailToggle05, new System.Windows.RoutedEventHandler(this.OnToggleButtonChecked), 224, 129);
            global::Geometry.GradientSeries.AttachMouseEnter(this.DetailToggle05, new System.Windows.Input.MouseEventHandler(this.HandleButtonMouseDown), 608, 631);
            global::Geometry.MillToolpath.AttachMouseLeave(this.DetailToggle05, new System.Windows.Input.MouseEventHandler(this.OnMouseLeave), 201, 231);
            return;
            case 80:
            // From here on, the same trio is subscribed with += directly on the element's own
            // Click, MouseEnter and MouseLeave events, with no helper and no integers. += appends
            // to the event's invocation list, so connecting the same id twice would make each
            // handler run twice per event.
            this.DetailToggle06 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            this.DetailToggle06.Click += new System.Windows.RoutedEventHandler(this.OnToggleButtonChecked);
            this.DetailToggle06.MouseEnter += new System.Windows.Input.MouseEventHandler(this.HandleButtonMouseDown);
            this.DetailToggle06.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseLeave);
            return;
            case 81:
            this.DetailToggle07 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            this.DetailToggle07.Click += new System.Windows.RoutedEventHandler(this.OnToggleButtonChecked);
            this.DetailToggle07.MouseEnter += new System.Windows.Input.MouseEventHandler(this.HandleButtonMouseDown);
            this.DetailToggle07.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseLeave);
            return;
            case 82:
            this.DetailToggle08 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            this.DetailToggle08.Click += new System.Windows.RoutedEventHandler(this.OnToggleButtonChecked);
            this.DetailToggle08.MouseEnter += new System.Windows.Input.MouseEventHandler(this.HandleButtonMouseDown);
            this.DetailToggle08.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseLeave);
            return;
            case 83:
            this.DetailPanel02 = ((System.Windows.Controls.WrapPanel)(target));
            return;
            case 84:
            ((System.Windows.Controls.Border)(target)).MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.OnAlphaToggleClick);
            return;
            case 85:
            ((System.Windows.Controls.Border)(target)).MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.OnHueToggleClick);
            return;
            case 86:
            this.DetailBorder02 = ((System.Windows.Controls.Border)(target));
            // OnMouseToggleRedChanged is attached to DetailBorder02 and to the unnamed Border at
            // id 94.
            this.DetailBorder02.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.OnMouseToggleRedChanged);
            return;
            case 87:
            this.DetailPanel03 = ((System.Windows.Controls.WrapPanel)(target));
            return;
            case 88:
            // DetailToggle09 through DetailToggle12 follow the direct += form of the trio.
            this.DetailToggle09 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            this.DetailToggle09.Click += new System.Windows.RoutedEventHandler(this.OnToggleButtonChecked);
            this.DetailToggle09.MouseEnter += new System.Windows.Input.MouseEventHandler(this.HandleButtonMouseDown);
            this.DetailToggle09.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseLeave);
            return;
            case 89:
            this.DetailToggle10 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            this.DetailToggle10.Click += new System.Windows.RoutedEventHandler(this.OnToggleButtonChecked);
            this.DetailToggle10.MouseEnter += new System.Windows.Input.MouseEventHandler(this.HandleButtonMouseDown);
            this.DetailToggle10.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseLeave);
            return;
            case 90:
            this.DetailToggle11 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            this.DetailToggle11.Click += new System.Windows.RoutedEventHandler(this.OnToggleButtonChecked);
            this.DetailToggle11.MouseEnter += new System.Windows.Input.MouseEventHandler(this.HandleButtonMouseDown);
            this.DetailToggle11.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseLeave);
            return;
            case 91:
            this.DetailToggle12 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            this.DetailToggle12.Click += new System.Windows.RoutedEventHandler(this.OnToggleButtonChecked);
            this.DetailToggle12.MouseEnter += new System.Windows.Input.MouseEventHandler(this.HandleButtonMouseDown);
            this.DetailToggle12.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseLeave);
            return;
            case 92:
            this.DetailPanel04 = ((System.Windows.Controls.WrapPanel)(target));
            return;
            case 93:
            // AlphaSliderPanel is only stored.
            this.AlphaSliderPanel = ((System.Windows.Controls.WrapPanel)(target));
            return;
            case 94:
            ((System.Windows.Controls.Border)(target)).MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.OnMouseToggleRedChanged);
            return;
            case 95:
            ((System.Windows.Controls.Border)(target)).MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.OnHueToggleClick);
            return;
            case 96:
            // AlphaBorder is the named Border among the three on OnHueToggleClick; its MouseDown
            // event is subscribed directly.
            this.AlphaBorder = ((System.Windows.Controls.Border)(target));
            this.AlphaBorder.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.OnHueToggleClick);
            return;
            case 97:
            this.DetailPanel06 = ((System.Windows.Controls.WrapPanel)(target));
            return;
            case 98:
            // DetailToggle13 through DetailToggle21 close the list of toggles on the direct +=
            // trio.
            this.DetailToggle13 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            this.DetailToggle13.Click += new System.Windows.RoutedEventHandler(this.OnToggleButtonChecked);
            this.DetailToggle13.MouseEnter += new System.Windows.Input.MouseEventHandler(this.HandleButtonMouseDown);
            this.DetailToggle13.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseLeave);
            return;
            case 99:
            this.DetailToggle14 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            this.DetailToggle14.Click += new System.Windows.RoutedEventHandler(this.OnToggleButtonChecked);
            this.DetailToggle14.MouseEnter += new System.Windows.Input.MouseEventHandler(this.HandleButtonMouseDown);
            this.DetailToggle14.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseLeave);
            return;
            case 100:
            this.DetailToggle15 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            this.DetailToggle15.Click += new System.Windows.RoutedEventHandler(this.OnToggleButtonChecked);
            this.DetailToggle15.MouseEnter += new System.Windows.Input.MouseEventHandler(this.HandleButtonMouseDown);
            this.DetailToggle15.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseLeave);
            return;
            case 101:
            this.DetailToggle16 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            this.DetailToggle16.Click += new System.Windows.RoutedEventHandler(this.OnToggleButtonChecked);
            this.DetailToggle16.MouseEnter += new System.Windows.Input.MouseEventHandler(this.HandleButtonMouseDown);
            this.DetailToggle16.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseLeave);
            return;
            case 102:
            this.DetailToggle17 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            this.DetailToggle17.Click += new System.Windows.RoutedEventHandler(this.OnToggleButtonChecked);
            this.DetailToggle17.MouseEnter += new System.Windows.Input.MouseEventHandler(this.HandleButtonMouseDown);
            this.DetailToggle17.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseLeave);
            return;
            case 103:
            this.DetailToggle18 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            this.DetailToggle18.Click += new System.Windows.RoutedEventHandler(this.OnToggleButtonChecked);
            this.DetailToggle18.MouseEnter += new System.Windows.Input.MouseEventHandler(this.HandleButtonMouseDown);
            this.DetailToggle18.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseLeave);
            return;
            case 104:
            this.DetailToggle19 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            this.DetailToggle19.Click += new System.Windows.RoutedEventHandler(this.OnToggleButtonChecked);
            this.DetailToggle19.MouseEnter += new System.Windows.Input.MouseEventHandler(this.HandleButtonMouseDown);
            this.DetailToggle19.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseLeave);
            return;
            case 105:
            this.DetailToggle20 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            this.DetailToggle20.Click += new System.Windows.RoutedEventHandler(this.OnToggleButtonChecked);
            this.DetailToggle20.MouseEnter += new System.Windows.Input.MouseEventHandler(this.HandleButtonMouseDown);
            this.DetailToggle20.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseLeave);
            return;
            case 106:
            this.DetailToggle21 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            this.DetailToggle21.Click += new System.Windows.RoutedEventHandler(this.OnToggleButtonChecked);
            this.DetailToggle21.MouseEnter += new System.Windows.Input.MouseEventHandler(this.HandleButtonMouseDown);
            this.DetailToggle21.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseLeave);
            return;
            case 107:
            // DetailGrid subscribes the shared preview pair directly, so those handlers receive
            // events from regions wired both through helpers and through +=.
            this.DetailGrid = ((System.Windows.Controls.Grid)(target));
            this.DetailGrid.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseEnter);
            this.DetailGrid.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseLeave);
            return;
            case 108:
            // DetailGroupBox is only stored.
            this.DetailGroupBox = ((System.Windows.Controls.GroupBox)(target));
            return;
            case 109:
            // DetailLabelText, at id 109, is the last case; it is only stored.
            this.DetailLabelText = ((System.Windows.Controls.TextBlock)(target));
            return;
            }
            this.isInitialized = true;
        }
    }
}
