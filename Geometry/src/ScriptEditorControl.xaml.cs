/*
 * A WPF control holds a console text box whose commands run against a script object. The
 * constructor builds the XAML, then subscribes to language changes, wires the buttons and creates
 * the console. Each entered command runs through the script. The console then gets its terminator
 * text and flags from the result and from the script's state. SetScript must be called before the
 * first command, because the command handler reads the script's properties directly.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;

namespace Geometry
{
    /// <summary>
    /// Interaction logic for ScriptEditorControl.xaml
    /// </summary>
    public partial class ScriptEditorControl : System.Windows.Controls.UserControl
    {
        #region Fields
        ConsoleTextBox consoleBox;
        /// <summary>
        /// Null until SetScript assigns it.
        /// </summary>
        TORVITRO.Script.Script script;
        #endregion

        #region Members
        public void SetScript(TORVITRO.Script.Script script) { this.script = script; }
        #endregion

        #region Constructor
        public ScriptEditorControl()
        {
            InitializeComponent();

            // OnLanguageChanged runs only when this event fires, not during construction.
            Localizer.ResourceLookup.Subscribe(new EventHandler(this.OnLanguageChanged));
            this.HookButtons();
            this.CreateConsole();
        }
        #endregion

        #region Callback Methods
        /// <summary>
        /// Re-reads the localized text for the run and stop buttons and for the wrap button's
        /// tooltip.
        /// </summary>
        private void OnLanguageChanged(object sender, EventArgs e)
        {
            AssimpModel.ApplyElementMetadata(this.runButton, Localizer.ResourceLookup.GetString(StringDecoder.ResolveString(1296866839)), 225, 187);
            AssimpModel.ApplyElementMetadata(this.stopButton, Localizer.ResourceLookup.GetString(StringDecoder.DecryptString(65596707)), 752, 682);
            this.wrapButton.ToolTip = Localizer.ResourceLookup.GetString(StringDecoder.DecodeString(1266591273));
        }

        private void HookButtons()
        {
            ClickBinder2.AddClick(this.runButton, new RoutedEventHandler(this.OnRunClick), 506, 429);
            ClickBinder2.AddClick(this.stopButton, new RoutedEventHandler(this.OnStopClick), 643, 724);
            this.wrapButton.Click += new RoutedEventHandler(this.OnWrapClick);
        }

        /// <summary>
        /// Builds the console in code and adds it to row 1 of rootGrid, with wrapping off and both
        /// scroll bars visible. The prompt and the starting text are set to the same string.
        /// </summary>
        private void CreateConsole()
        {
            this.consoleBox = new ConsoleTextBox();
            ScriptCommand.SetTextWrapping(this.consoleBox, TextWrapping.NoWrap, 957, 983);
            PririTra.Script.Block.SetRow(this.consoleBox, 1, 753, 704);
            ValueConverter2.AddChild(CameraList.GetChildren(this.rootGrid, 80, 98), this.consoleBox, 688, 664);
            this.consoleBox.SetPrompt(StringDecoder.DecodeString3(1419166809));
            SheetPart.SetScrollBarVisibility(this.consoleBox, ScrollBarVisibility.Visible, 228, 198);
            BorderHelper.SetHorizontalScrollBarVisibility(this.consoleBox, ScrollBarVisibility.Visible, 58, 23);
            this.consoleBox.Text = StringDecoder.DecodeString3(1419166809);
            this.consoleBox.AddCommandEntered(new CommandEventHandler(this.OnCommandEntered));
            this.consoleBox.FontFamily = new System.Windows.Media.FontFamily(StringDecoder.Decode(1825513481));
            this.consoleBox.FontSize = 10.5;
        }

        /// <summary>
        /// A non-null result becomes the terminator's display text. A null result on a script that
        /// is not marked processed gets a fixed terminator instead. A script error then overrides
        /// both.
        /// </summary>
        private void OnCommandEntered(object sender, CommandEventArgs e)
        {
            object result = Document2.RunScript(this.script, e.Command, 228, 215);
            if (result != null)
            {
                e.Terminator = ValueConverter.ToDisplayString(result, 643, 735);
            }
            else if (!VertexComparer.IsScriptProcessed(this.script, 516, 536))
            {
                e.Terminator = StringDecoder.ResolveString3(1195819597);
            }

            // This runs after the result handling, so on error the concatenated message replaces
            // any terminator set above.
            if (LineRenderer2.HasScriptError(this.script, 815, 791))
            {
                e.Error = ValueConverter2.GetScriptValue(this.script, 404, 446);
                // Joins three script values and the exception message, with fixed strings between
                // them.
                e.Terminator = string.Concat(new object[]
                {
                    StringDecoder.ResolveString3(1195819106),
                    ConvertHelper.ToText(ValueConverter2.GetScriptValue(this.script, 536, 562), 957, 950),
                    StringDecoder.DecodeString4(877434108),
                    ConvertHelper.ToText(ValueConverter2.GetScriptValue(this.script, 500, 478), 726, 730),
                    StringDecoder.DecodeString3(1419166808),
                    this.script.Exception.Message
                });
            }

            // Accepted and handled come straight from the script's Processed and Error flags.
            e.IsAccepted = this.script.Processed;
            e.IsHandled = this.script.Error;
        }

        /// <summary>
        /// Any mode other than Wrap, including the starting NoWrap, switches to Wrap. Wrap switches
        /// back to NoWrap.
        /// </summary>
        private void OnWrapClick(object sender, RoutedEventArgs e)
        {
            if (TextWrappingHelper.GetTextWrapping(this.consoleBox, 716, 748) != TextWrapping.Wrap)
            {
                this.consoleBox.TextWrapping = TextWrapping.Wrap;
            }
            else
            {
                ScriptCommand.SetTextWrapping(this.consoleBox, TextWrapping.NoWrap, 422, 460);
            }
        }

        /// <summary>
        /// Only the console history is cleared here. Nothing is done to the script itself.
        /// </summary>
        private void OnStopClick(object sender, RoutedEventArgs e) { this.consoleBox.ClearHistory(); }

        private void OnRunClick(object sender, RoutedEventArgs e) { this.consoleBox.ResetPrompt(); }
        #endregion

        #region Helpers
        /// <summary>
        /// The XOR of the two keys picks the comparison: 108 gives equality and 109 gives
        /// inequality. For example, key1 225 and key2 141 give 108, so the points are compared with
        /// ==. Only these two values return.
        /// </summary>
        internal static bool ArePointsEqual(Point3D first, Point3D second, int key1, int key2)
        {
            switch (key2 ^ key1)
            {
                case 108:
                    return first == second;
                case 109:
                    return first != second;
                default:
                    while (true) { }
            }
        }

        /// <summary>
        /// The XOR of the two keys picks the property: 16 sets Focusable and 15 sets IsEnabled. For
        /// example, 58 ^ 42 = 16, so Focusable is set. Only these two values return.
        /// </summary>
        internal static void SetInteractive(UIElement element, bool value, int key1, int key2)
        {
            switch (key2 ^ key1)
            {
                case 16:
                    element.Focusable = value;
                    return;
                case 15:
                    element.IsEnabled = value;
                    return;
                default:
                    while (true) { }
            }
        }
        #endregion

        #region Static Constructor
        /// <summary>
        /// Runs Bootstrap.Initialize once, before the first instance or static member is used.
        /// </summary>
        static ScriptEditorControl() { Bootstrap.Initialize(); }
        #endregion
    }
}
