/*
 * Wires the XAML-declared elements of the ColorPickerControl to its fields and event handlers as
 * the markup loader reaches each connected element. For every connection id the loader hands over,
 * Connect casts the target to its declared element type, optionally stores it in a named field,
 * and subscribes the class's handler methods to that element's routed events. Many toggle buttons
 * and plain buttons share one trio of handlers for click, hover and un-hover, so those handlers
 * must tell elements apart by the sender they receive. Several borders and grids also share
 * handlers, and some borders are never stored in a field, leaving the event sender as the only
 * reference to them. Fields set here stay null until the loader has passed their id, so handlers
 * and other members that read them depend on loading having finished.
 */
namespace Geometry
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Markup;

    public partial class ColorPickerControl : System.Windows.Controls.ContentControl, System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// Hidden from editor completion lists because only the markup loader is meant to call it;
        /// the explicit interface implementation also means it is reachable only through an
        /// IComponentConnector reference, not as a public member of the control. The loader calls
        /// it once per connected element, passing that element's connection id and the live object
        /// built from the markup.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            // Each id stands for one particular element in the markup, so every case assumes a
            // fixed element type and field; if the markup is reordered or elements are added, the
            // ids and these cases must change together or the casts below will throw
            // InvalidCastException. For example, id 2 arrives with the Grid built for the root
            // layout, which the code stores in rootGrid before attaching its drag handlers.
            switch (connectionId)
            {
                // Id 1 is the control itself, so the cast is to ColorPickerControl rather than to
                // a child element. Because KeyUp and GotFocus are bubbling routed events, handlers
                // attached at this level also receive key releases and focus changes raised inside
                // child elements, unless a child marks the event handled first.
                case 1:
                    ((ColorPickerControl)(target)).MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnSwatchMouseMove);
                    ((ColorPickerControl)(target)).KeyUp += new System.Windows.Input.KeyEventHandler(this.OnNumPadKeyDown);
                    ((ColorPickerControl)(target)).GotFocus += new System.Windows.RoutedEventHandler(this.OnControlGotFocus);
                    // Nothing from id 1 is stored in a field, since the control already reaches
                    // itself through this.
                    break;
                
                // Id 2 supplies the layout Grid; storing it in rootGrid lets other members reach
                // it by name after loading.
                case 2:
                    this.rootGrid = ((System.Windows.Controls.Grid)(target));
                    // DragOver fires repeatedly while a drag hovers over the grid or its children,
                    // which gives the handler a chance to set the allowed drop effects before Drop
                    // fires.
                    this.rootGrid.DragOver += new System.Windows.DragEventHandler(this.OnDragOver);
                    // Drop fires once when the user releases the dragged data over the grid; it
                    // follows the DragOver calls for that same drag.
                    this.rootGrid.Drop += new System.Windows.DragEventHandler(this.OnDrop);
                    break;
                
                // A ColumnDefinition is not a UIElement and raises no input events, so this case
                // only keeps the reference, letting code adjust the column's width at run time.
                case 3:
                    this.sideColumn = ((System.Windows.Controls.ColumnDefinition)(target));
                    break;
                
                // The target is cast to TickerControl; if the markup places any other element type
                // at this id, the cast throws and loading stops.
                case 4:
                    this.TitleBar = ((TickerControl)(target));
                    break;
                
                // The TextBlock is only stored; no events are attached to it here, so any text it
                // shows must be set by other members through StatusLabel.
                case 5:
                    this.StatusLabel = ((System.Windows.Controls.TextBlock)(target));
                    break;
                
                // ControlsBorder is stored and gets a hover pair: MouseEnter calls
                // OnEyedropperMouseDown and MouseLeave calls OnEyedropperMouseUp. The same pair is
                // attached to LoadingGrid, SeekBorder, HeaderBorder and PlaylistGrid further down,
                // so these two handlers are called from several elements and must not assume a
                // single sender.
                case 6:
                    this.ControlsBorder = ((System.Windows.Controls.Border)(target));
                    this.ControlsBorder.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnEyedropperMouseDown);
                    this.ControlsBorder.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnEyedropperMouseUp);
                    break;
                
                // ControlsPanel is a WrapPanel, so its children flow onto new lines when space
                // runs out; the panel also gets its own MouseEnter and MouseLeave handlers.
                case 7:
                    this.ControlsPanel = ((System.Windows.Controls.WrapPanel)(target));
                    this.ControlsPanel.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnRedPanelMouseLeave);
                    this.ControlsPanel.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnRedPanelMouseEnter);
                    break;
                
                // This Border is not kept in a field; the MouseDown subscription is the only link
                // to it, so OnOverlayMouseDown can identify it only through the sender argument.
                // MouseDown fires for any mouse button, not just the left one.
                case 8:
                    ((System.Windows.Controls.Border)(target)).MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.OnOverlayMouseDown);
                    break;
                
                // As with id 8, the border is only subscribed, not stored; its MouseDown goes to
                // OnSaturationToggleClick.
                case 9:
                    ((System.Windows.Controls.Border)(target)).MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.OnSaturationToggleClick);
                    break;
                
                // greenChannelPanel is stored with no events, so the panel is driven only from
                // code, for example by changing its visibility or children.
                case 10:
                    this.greenChannelPanel = ((System.Windows.Controls.WrapPanel)(target));
                    break;
                
                // First of the buttons that share the trio OnToggleGroupClick, OnControlMouseEnter
                // and ClearStatusText. Because one Click handler serves every button and toggle in
                // this trio, OnToggleGroupClick receives the clicked element as sender and must
                // branch on it; adding a new button to the trio means teaching that handler about
                // it as well.
                case 11:
                    this.openButton = ((System.Windows.Controls.Button)(target));
                    this.openButton.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupClick);
                    this.openButton.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnControlMouseEnter);
                    // MouseLeave is routed to ClearStatusText in every case using this trio, so
                    // leaving any of these buttons runs the same method regardless of which one
                    // was hovered.
                    this.openButton.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ClearStatusText);
                    break;
                
                // A ToggleButton raises Click after it has flipped IsChecked, so by the time
                // OnToggleGroupClick runs, the sender already shows its new checked state.
                case 12:
                    this.PlayToggle2 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    this.PlayToggle2.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupClick);
                    this.PlayToggle2.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnControlMouseEnter);
                    this.PlayToggle2.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ClearStatusText);
                    break;
                
                // saveButton is a plain Button, not a ToggleButton, so it has no checked state;
                // OnToggleGroupClick must handle both kinds of sender in this trio.
                case 13:
                    this.saveButton = ((System.Windows.Controls.Button)(target));
                    this.saveButton.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupClick);
                    this.saveButton.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnControlMouseEnter);
                    this.saveButton.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ClearStatusText);
                    break;
                
                // StopButton joins the same shared trio; its Click has no handler of its own.
                case 14:
                    this.StopButton = ((System.Windows.Controls.Button)(target));
                    this.StopButton.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupClick);
                    this.StopButton.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnControlMouseEnter);
                    this.StopButton.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ClearStatusText);
                    break;
                
                // MuteToggle is another ToggleButton on the shared trio; its checked state flips
                // before OnToggleGroupClick sees it.
                case 15:
                    this.MuteToggle = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    this.MuteToggle.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupClick);
                    this.MuteToggle.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnControlMouseEnter);
                    this.MuteToggle.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ClearStatusText);
                    break;
                
                // LoopToggle follows the same pattern as MuteToggle and gets no extra events.
                case 16:
                    this.LoopToggle = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    this.LoopToggle.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupClick);
                    this.LoopToggle.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnControlMouseEnter);
                    this.LoopToggle.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ClearStatusText);
                    break;
                
                // FirstToggle uses the shared trio, so its hover and click behavior can change
                // only inside those three shared handlers.
                case 17:
                    this.FirstToggle = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    this.FirstToggle.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupClick);
                    this.FirstToggle.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnControlMouseEnter);
                    this.FirstToggle.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ClearStatusText);
                    break;
                
                // PlayToggle is a distinct field from PlayToggle2 at id 12, though both are
                // ToggleButtons wired to the same three handlers, so code must tell them apart by
                // reference.
                case 18:
                    this.PlayToggle = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    this.PlayToggle.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupClick);
                    this.PlayToggle.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnControlMouseEnter);
                    this.PlayToggle.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ClearStatusText);
                    break;
                
                // NextButton is a Button on the shared trio; NextButton2 at id 46 is a separate
                // element with its own Click handler.
                case 19:
                    this.NextButton = ((System.Windows.Controls.Button)(target));
                    this.NextButton.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupClick);
                    this.NextButton.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnControlMouseEnter);
                    this.NextButton.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ClearStatusText);
                    break;
                
                // AutoPlayToggle ends this run of trio-wired controls; the next id is a border
                // with a single MouseDown handler.
                case 20:
                    this.AutoPlayToggle = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    this.AutoPlayToggle.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupClick);
                    this.AutoPlayToggle.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnControlMouseEnter);
                    this.AutoPlayToggle.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ClearStatusText);
                    break;
                
                // This border is not stored; its MouseDown goes to OnPreviewToggleClick, which the
                // border at id 31 also uses, so that handler is reached from two elements and can
                // tell them apart only by sender.
                case 21:
                    ((System.Windows.Controls.Border)(target)).MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.OnPreviewToggleClick);
                    break;
                
                // LayoutPanel is a WrapPanel kept only as a reference; no events are attached to
                // it.
                case 22:
                    this.LayoutPanel = ((System.Windows.Controls.WrapPanel)(target));
                    break;
                
                // buttonEight, zoomOutButton and buttonNine are Buttons sharing the common trio,
                // so their clicks all arrive at OnToggleGroupClick.
                case 23:
                    this.buttonEight = ((System.Windows.Controls.Button)(target));
                    this.buttonEight.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupClick);
                    this.buttonEight.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnControlMouseEnter);
                    this.buttonEight.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ClearStatusText);
                    break;
                
                case 24:
                    this.zoomOutButton = ((System.Windows.Controls.Button)(target));
                    this.zoomOutButton.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupClick);
                    this.zoomOutButton.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnControlMouseEnter);
                    this.zoomOutButton.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ClearStatusText);
                    break;
                
                case 25:
                    this.buttonNine = ((System.Windows.Controls.Button)(target));
                    this.buttonNine.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupClick);
                    this.buttonNine.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnControlMouseEnter);
                    this.buttonNine.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ClearStatusText);
                    break;
                
                // panToggle, rotateToggle, selectToggle and moveToggle are ToggleButtons on the
                // common trio. Their IsChecked values are independent unless OnToggleGroupClick or
                // the markup enforces a relationship between them.
                case 26:
                    this.panToggle = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    this.panToggle.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupClick);
                    this.panToggle.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnControlMouseEnter);
                    this.panToggle.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ClearStatusText);
                    break;
                
                case 27:
                    this.rotateToggle = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    this.rotateToggle.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupClick);
                    this.rotateToggle.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnControlMouseEnter);
                    this.rotateToggle.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ClearStatusText);
                    break;
                
                case 28:
                    this.selectToggle = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    this.selectToggle.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupClick);
                    this.selectToggle.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnControlMouseEnter);
                    this.selectToggle.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ClearStatusText);
                    break;
                
                case 29:
                    this.moveToggle = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    this.moveToggle.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupClick);
                    this.moveToggle.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnControlMouseEnter);
                    this.moveToggle.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ClearStatusText);
                    break;
                
                // historyPanel is stored without events, so changes to its contents come from
                // other code through this field.
                case 30:
                    this.historyPanel = ((System.Windows.Controls.WrapPanel)(target));
                    break;
                
                // Second border routed to OnPreviewToggleClick; like the one at id 21 it is not
                // stored.
                case 31:
                    ((System.Windows.Controls.Border)(target)).MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.OnPreviewToggleClick);
                    break;
                
                case 32:
                    this.quinaryPanel = ((System.Windows.Controls.WrapPanel)(target));
                    break;
                
                // Despite its name, DetailsPanel is cast to ToggleButton, so code reading it gets
                // a ToggleButton with IsChecked, not a panel; it is wired to the common trio.
                case 33:
                    this.DetailsPanel = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    this.DetailsPanel.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupClick);
                    this.DetailsPanel.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnControlMouseEnter);
                    this.DetailsPanel.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ClearStatusText);
                    break;
                
                // DetailsBorder is also a ToggleButton, not a Border, and uses the same trio.
                case 34:
                    this.DetailsBorder = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    this.DetailsBorder.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupClick);
                    this.DetailsBorder.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnControlMouseEnter);
                    this.DetailsBorder.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ClearStatusText);
                    break;
                
                case 35:
                    this.PrevButton = ((System.Windows.Controls.Button)(target));
                    this.PrevButton.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupClick);
                    this.PrevButton.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnControlMouseEnter);
                    this.PrevButton.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ClearStatusText);
                    break;
                
                // SettingsPanel is a Button, not a panel; it joins the common trio.
                case 36:
                    this.SettingsPanel = ((System.Windows.Controls.Button)(target));
                    this.SettingsPanel.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupClick);
                    this.SettingsPanel.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnControlMouseEnter);
                    this.SettingsPanel.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ClearStatusText);
                    break;
                
                // SettingsBorder is likewise a Button wired to the common trio.
                case 37:
                    this.SettingsBorder = ((System.Windows.Controls.Button)(target));
                    this.SettingsBorder.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupClick);
                    this.SettingsBorder.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnControlMouseEnter);
                    this.SettingsBorder.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ClearStatusText);
                    break;
                
                // toolGrid is only stored; no events are attached here.
                case 38:
                    this.toolGrid = ((System.Windows.Controls.Grid)(target));
                    break;
                
                // LoadingGrid gets the OnEyedropperMouseDown and OnEyedropperMouseUp hover pair
                // shared with ControlsBorder and the other hover-tracked containers.
                case 39:
                    this.LoadingGrid = ((System.Windows.Controls.Grid)(target));
                    this.LoadingGrid.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnEyedropperMouseDown);
                    this.LoadingGrid.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnEyedropperMouseUp);
                    break;
                
                // ErrorBorder and ErrorText below are stored without events, so any error display
                // is shown or filled in by other code through these fields.
                case 40:
                    this.ErrorBorder = ((System.Windows.Controls.Border)(target));
                    break;
                
                case 41:
                    this.ErrorText = ((System.Windows.Controls.TextBlock)(target));
                    break;
                
                // The TextBox gets both key events: KeyDown runs as a key goes down and repeats
                // while it is held, KeyUp runs once on release. Because both are bubbling events,
                // the root control's KeyUp handler from id 1 also sees these releases afterwards
                // unless one of them marks the event handled.
                case 42:
                    this.UserNameBox = ((System.Windows.Controls.TextBox)(target));
                    this.UserNameBox.KeyDown += new System.Windows.Input.KeyEventHandler(this.OnValueKeyDown);
                    this.UserNameBox.KeyUp += new System.Windows.Input.KeyEventHandler(this.OnValueKeyUp);
                    break;
                
                case 43:
                    this.LabelText = ((System.Windows.Controls.TextBlock)(target));
                    break;
                
                // EmailBox listens only for the key-release event, routed to OnInputKeyDown.
                case 44:
                    this.EmailBox = ((System.Windows.Controls.TextBox)(target));
                    this.EmailBox.KeyUp += new System.Windows.Input.KeyEventHandler(this.OnInputKeyDown);
                    break;
                
                // SeekBorder shares the eyedropper hover pair with the other tracked containers.
                case 45:
                    this.SeekBorder = ((System.Windows.Controls.Border)(target));
                    this.SeekBorder.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnEyedropperMouseDown);
                    this.SeekBorder.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnEyedropperMouseUp);
                    break;
                
                // Unlike the trio buttons, NextButton2 has a dedicated Click handler,
                // OnPlayClicked, and no hover handlers.
                case 46:
                    this.NextButton2 = ((System.Windows.Controls.Button)(target));
                    this.NextButton2.Click += new System.Windows.RoutedEventHandler(this.OnPlayClicked);
                    break;
                
                // PrevButton2 and RepeatButton below both send Click to OnRefreshRequested, so
                // that handler runs for either button and can tell them apart only through sender.
                case 47:
                    this.PrevButton2 = ((System.Windows.Controls.Button)(target));
                    this.PrevButton2.Click += new System.Windows.RoutedEventHandler(this.OnRefreshRequested);
                    break;
                
                case 48:
                    this.RepeatButton = ((System.Windows.Controls.Button)(target));
                    this.RepeatButton.Click += new System.Windows.RoutedEventHandler(this.OnRefreshRequested);
                    break;
                
                // Besides Click, ShuffleButton gets PreviewMouseDown. The preview event tunnels
                // down before the button processes the press, and a Button marks its left
                // mouse-down as handled, so a bubbling MouseDown handler would not normally see
                // that press; the preview event runs first.
                case 49:
                    this.ShuffleButton = ((System.Windows.Controls.Button)(target));
                    this.ShuffleButton.Click += new System.Windows.RoutedEventHandler(this.RefreshPlaylist);
                    this.ShuffleButton.PreviewMouseDown += new System.Windows.Input.MouseButtonEventHandler(this.OnMouseDown2);
                    break;
                
                // MuteButton is a separate Button from MuteToggle at id 15; its Click goes to
                // OnStopClicked.
                case 50:
                    this.MuteButton = ((System.Windows.Controls.Button)(target));
                    this.MuteButton.Click += new System.Windows.RoutedEventHandler(this.OnStopClicked);
                    break;
                
                // HeaderBorder receives the same eyedropper hover pair as the other tracked
                // containers.
                case 51:
                    this.HeaderBorder = ((System.Windows.Controls.Border)(target));
                    this.HeaderBorder.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnEyedropperMouseDown);
                    this.HeaderBorder.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnEyedropperMouseUp);
                    break;
                
                // alphaPanel is stored and gets its own MouseEnter and MouseLeave handlers,
                // separate from the eyedropper pair.
                case 52:
                    this.alphaPanel = ((System.Windows.Controls.WrapPanel)(target));
                    this.alphaPanel.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnGreenPanelMouseLeave);
                    this.alphaPanel.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnGreenPanelMouseEnter);
                    break;
                
                // This border is not stored; its MouseDown goes to OnRgbToggleClick, which the
                // border at id 70 also uses.
                case 53:
                    ((System.Windows.Controls.Border)(target)).MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.OnRgbToggleClick);
                    break;
                
                // legendFirstToggle gets only Click, so hovering it does not run
                // OnControlMouseEnter or ClearStatusText as the trio controls do.
                case 54:
                    this.legendFirstToggle = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    this.legendFirstToggle.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupClick);
                    break;
                
                // FullscreenToggle and FullscreenToggle2 at id 58 are separate ToggleButtons that
                // both use the common trio.
                case 55:
                    this.FullscreenToggle = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    this.FullscreenToggle.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupClick);
                    this.FullscreenToggle.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnControlMouseEnter);
                    this.FullscreenToggle.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ClearStatusText);
                    break;
                
                // ThumbnailPanel is only stored.
                case 56:
                    this.ThumbnailPanel = ((System.Windows.Controls.WrapPanel)(target));
                    break;
                
                // alphaToggle is a ToggleButton on the common trio, separate from alphaPanel at id
                // 52.
                case 57:
                    this.alphaToggle = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    this.alphaToggle.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupClick);
                    this.alphaToggle.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnControlMouseEnter);
                    this.alphaToggle.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ClearStatusText);
                    break;
                
                case 58:
                    this.FullscreenToggle2 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    this.FullscreenToggle2.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupClick);
                    this.FullscreenToggle2.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnControlMouseEnter);
                    this.FullscreenToggle2.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ClearStatusText);
                    break;
                
                // legendFifthToggle has the full trio, unlike legendFirstToggle at id 54, which
                // has Click only.
                case 59:
                    this.legendFifthToggle = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    this.legendFifthToggle.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupClick);
                    this.legendFifthToggle.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnControlMouseEnter);
                    this.legendFifthToggle.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ClearStatusText);
                    break;
                
                // CaptionToggle and QualityToggle both join the common trio.
                case 60:
                    this.CaptionToggle = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    this.CaptionToggle.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupClick);
                    this.CaptionToggle.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnControlMouseEnter);
                    this.CaptionToggle.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ClearStatusText);
                    break;
                
                case 61:
                    this.QualityToggle = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    this.QualityToggle.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupClick);
                    this.QualityToggle.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnControlMouseEnter);
                    this.QualityToggle.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ClearStatusText);
                    break;
                
                // group1Toggle3 through group1Toggle9, along with LoopToggle2, are wired the same
                // way, so their behavior is fixed inside the shared trio handlers; group1Panel
                // after them is stored without events.
                case 62:
                    this.group1Toggle3 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    this.group1Toggle3.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupClick);
                    this.group1Toggle3.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnControlMouseEnter);
                    this.group1Toggle3.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ClearStatusText);
                    break;
                
                case 63:
                    this.LoopToggle2 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    this.LoopToggle2.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupClick);
                    this.LoopToggle2.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnControlMouseEnter);
                    this.LoopToggle2.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ClearStatusText);
                    break;
                
                case 64:
                    this.group1Toggle5 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    this.group1Toggle5.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupClick);
                    this.group1Toggle5.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnControlMouseEnter);
                    this.group1Toggle5.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ClearStatusText);
                    break;
                
                case 65:
                    this.group1Toggle6 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    this.group1Toggle6.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupClick);
                    this.group1Toggle6.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnControlMouseEnter);
                    this.group1Toggle6.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ClearStatusText);
                    break;
                
                case 66:
                    this.group1Toggle7 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    this.group1Toggle7.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupClick);
                    this.group1Toggle7.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnControlMouseEnter);
                    this.group1Toggle7.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ClearStatusText);
                    break;
                
                case 67:
                    this.group1Toggle8 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    this.group1Toggle8.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupClick);
                    this.group1Toggle8.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnControlMouseEnter);
                    this.group1Toggle8.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ClearStatusText);
                    break;
                
                case 68:
                    this.group1Toggle9 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    this.group1Toggle9.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupClick);
                    this.group1Toggle9.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnControlMouseEnter);
                    this.group1Toggle9.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ClearStatusText);
                    break;
                
                case 69:
                    this.group1Panel = ((System.Windows.Controls.WrapPanel)(target));
                    break;
                
                // Second border routed to OnRgbToggleClick; it is not stored.
                case 70:
                    ((System.Windows.Controls.Border)(target)).MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.OnRgbToggleClick);
                    break;
                
                // This border and the ones at ids 72 and 83 all send MouseDown to
                // OnHsvToggleClick; only the one at id 72 is kept, as OverlayBorder.
                case 71:
                    ((System.Windows.Controls.Border)(target)).MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.OnHsvToggleClick);
                    break;
                
                // OverlayBorder is stored and also subscribed, so code can reach it by field and
                // the handler can receive it as sender.
                case 72:
                    this.OverlayBorder = ((System.Windows.Controls.Border)(target));
                    this.OverlayBorder.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.OnHsvToggleClick);
                    break;
                
                // hsvPanel is only stored, with no events.
                case 73:
                    this.hsvPanel = ((System.Windows.Controls.WrapPanel)(target));
                    break;
                
                // SpeedToggle, SubtitleToggle and the overlayToggleA series down to
                // overlayToggleA8 all use the common trio.
                case 74:
                    this.SpeedToggle = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    this.SpeedToggle.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupClick);
                    this.SpeedToggle.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnControlMouseEnter);
                    this.SpeedToggle.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ClearStatusText);
                    break;
                
                case 75:
                    this.SubtitleToggle = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    this.SubtitleToggle.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupClick);
                    this.SubtitleToggle.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnControlMouseEnter);
                    this.SubtitleToggle.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ClearStatusText);
                    break;
                
                case 76:
                    this.overlayToggleA3 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    this.overlayToggleA3.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupClick);
                    this.overlayToggleA3.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnControlMouseEnter);
                    this.overlayToggleA3.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ClearStatusText);
                    break;
                
                case 77:
                    this.overlayToggleA4 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    this.overlayToggleA4.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupClick);
                    this.overlayToggleA4.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnControlMouseEnter);
                    this.overlayToggleA4.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ClearStatusText);
                    break;
                
                case 78:
                    this.overlayToggleA5 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    this.overlayToggleA5.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupClick);
                    this.overlayToggleA5.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnControlMouseEnter);
                    this.overlayToggleA5.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ClearStatusText);
                    break;
                
                case 79:
                    this.AudioToggle = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    this.AudioToggle.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupClick);
                    this.AudioToggle.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnControlMouseEnter);
                    this.AudioToggle.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ClearStatusText);
                    break;
                
                case 80:
                    this.overlayToggleA7 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    this.overlayToggleA7.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupClick);
                    this.overlayToggleA7.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnControlMouseEnter);
                    this.overlayToggleA7.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ClearStatusText);
                    break;
                
                case 81:
                    this.overlayToggleA8 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    this.overlayToggleA8.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupClick);
                    this.overlayToggleA8.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnControlMouseEnter);
                    this.overlayToggleA8.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ClearStatusText);
                    break;
                
                // hslPanel is only stored.
                case 82:
                    this.hslPanel = ((System.Windows.Controls.WrapPanel)(target));
                    break;
                
                // Third border on OnHsvToggleClick, not stored.
                case 83:
                    ((System.Windows.Controls.Border)(target)).MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.OnHsvToggleClick);
                    break;
                
                // Hue-strip border, not stored; OnHueStripToggleClick also serves the borders at
                // ids 94 and 95.
                case 84:
                    ((System.Windows.Controls.Border)(target)).MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.OnHueStripToggleClick);
                    break;
                
                // hslBorder is stored and sends MouseDown to OnHslToggleClick; the border at id 93
                // sends its MouseDown to the same handler.
                case 85:
                    this.hslBorder = ((System.Windows.Controls.Border)(target));
                    this.hslBorder.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.OnHslToggleClick);
                    break;
                
                // hueStripPanel is only stored.
                case 86:
                    this.hueStripPanel = ((System.Windows.Controls.WrapPanel)(target));
                    break;
                
                // overlayToggleB1 through overlayToggleB3 and ThirdToggle use the common trio.
                case 87:
                    this.overlayToggleB1 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    this.overlayToggleB1.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupClick);
                    this.overlayToggleB1.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnControlMouseEnter);
                    this.overlayToggleB1.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ClearStatusText);
                    break;
                
                case 88:
                    this.overlayToggleB2 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    this.overlayToggleB2.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupClick);
                    this.overlayToggleB2.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnControlMouseEnter);
                    this.overlayToggleB2.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ClearStatusText);
                    break;
                
                case 89:
                    this.overlayToggleB3 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    this.overlayToggleB3.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupClick);
                    this.overlayToggleB3.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnControlMouseEnter);
                    this.overlayToggleB3.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ClearStatusText);
                    break;
                
                case 90:
                    this.ThirdToggle = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    this.ThirdToggle.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupClick);
                    this.ThirdToggle.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnControlMouseEnter);
                    this.ThirdToggle.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ClearStatusText);
                    break;
                
                // ControlPanel and memoryPanel below are stored without events.
                case 91:
                    this.ControlPanel = ((System.Windows.Controls.WrapPanel)(target));
                    break;
                
                case 92:
                    this.memoryPanel = ((System.Windows.Controls.WrapPanel)(target));
                    break;
                
                // Border routed to OnHslToggleClick and not stored.
                case 93:
                    ((System.Windows.Controls.Border)(target)).MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.OnHslToggleClick);
                    break;
                
                // Border routed to OnHueStripToggleClick and not stored.
                case 94:
                    ((System.Windows.Controls.Border)(target)).MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.OnHueStripToggleClick);
                    break;
                
                // overlayBorderC is the only one of the three hue-strip borders kept in a field.
                case 95:
                    this.overlayBorderC = ((System.Windows.Controls.Border)(target));
                    this.overlayBorderC.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.OnHueStripToggleClick);
                    break;
                
                // overlayPanelF is only stored.
                case 96:
                    this.overlayPanelF = ((System.Windows.Controls.WrapPanel)(target));
                    break;
                
                // overlayToggleC1, hueToggle, the other overlayToggleC fields, hsvToggle,
                // hslToggle and hexToggle all use the common trio, so switching between them goes
                // through OnToggleGroupClick.
                case 97:
                    this.overlayToggleC1 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    this.overlayToggleC1.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupClick);
                    this.overlayToggleC1.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnControlMouseEnter);
                    this.overlayToggleC1.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ClearStatusText);
                    break;
                
                case 98:
                    this.hueToggle = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    this.hueToggle.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupClick);
                    this.hueToggle.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnControlMouseEnter);
                    this.hueToggle.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ClearStatusText);
                    break;
                
                case 99:
                    this.overlayToggleC3 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    this.overlayToggleC3.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupClick);
                    this.overlayToggleC3.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnControlMouseEnter);
                    this.overlayToggleC3.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ClearStatusText);
                    break;
                
                case 100:
                    this.overlayToggleC4 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    this.overlayToggleC4.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupClick);
                    this.overlayToggleC4.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnControlMouseEnter);
                    this.overlayToggleC4.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ClearStatusText);
                    break;
                
                case 101:
                    this.overlayToggleC5 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    this.overlayToggleC5.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupClick);
                    this.overlayToggleC5.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnControlMouseEnter);
                    this.overlayToggleC5.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ClearStatusText);
                    break;
                
                case 102:
                    this.hsvToggle = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    this.hsvToggle.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupClick);
                    this.hsvToggle.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnControlMouseEnter);
                    this.hsvToggle.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ClearStatusText);
                    break;
                
                case 103:
                    this.overlayToggleC7 = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    this.overlayToggleC7.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupClick);
                    this.overlayToggleC7.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnControlMouseEnter);
                    this.overlayToggleC7.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ClearStatusText);
                    break;
                
                case 104:
                    this.hslToggle = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    this.hslToggle.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupClick);
                    this.hslToggle.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnControlMouseEnter);
                    this.hslToggle.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ClearStatusText);
                    break;
                
                case 105:
                    this.hexToggle = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    this.hexToggle.Click += new System.Windows.RoutedEventHandler(this.OnToggleGroupClick);
                    this.hexToggle.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnControlMouseEnter);
                    this.hexToggle.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ClearStatusText);
                    break;
                
                // PlaylistGrid is the last element with the eyedropper hover pair.
                case 106:
                    this.PlaylistGrid = ((System.Windows.Controls.Grid)(target));
                    this.PlaylistGrid.MouseEnter += new System.Windows.Input.MouseEventHandler(this.OnEyedropperMouseDown);
                    this.PlaylistGrid.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnEyedropperMouseUp);
                    break;
                
                // PlaylistGroup and PlaylistTitle are stored without events.
                case 107:
                    this.PlaylistGroup = ((System.Windows.Controls.GroupBox)(target));
                    break;
                
                case 108:
                    this.PlaylistTitle = ((System.Windows.Controls.TextBlock)(target));
                    break;
                
                // Any id without a case above sets contentLoaded to true instead of wiring
                // anything; the target argument is ignored in that path.
                default:
                    this.contentLoaded = true;
                    break;
            }
        }
    }
}
