/*
 * Turns a WPF TextBox into a command console that shows a header prompt, takes typed input after
 * it and passes that input to handlers through the CommandEntered event. m_cursor_pos marks where
 * input begins; it protects earlier text from Backspace and tells ExecuteCommand what to extract.
 * Handler results return in an IntWriter and decide whether output is appended and the header
 * shown again. Up and Down browse a history list whose cursor runs from 0 to Count. Header must be
 * set or Reset called before anything runs, because only ShowHeader moves m_cursor_pos off 0.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Geometry
{
    /// <summary>
    /// Interaction logic for GeoEdScriptingTextBox.xaml
    /// </summary>
    public partial class LockHelper : TextBox
    {
        public LockHelper()
        {
            // m_cursor_pos and m_history_cursor are left at 0 here, so ExecuteCommand returns
            // early until ShowHeader has run.
            InitializeComponent();
            m_history = new List<String>();
            m_header = StringDecoder.DecodeString2(417596094);
            m_command_prompt = StringDecoder.DecryptString3(871139749);
            m_ctrl = false;
            m_alt = false;
        }

        public string Header
        {
            set
            {
                m_header = value;
                // Replaces all existing text before writing the new header, so earlier output is
                // dropped.
                Text = StringDecoder.DecodeString3(1596659218);
                ShowHeader();
            }
        }

        /// <summary>
        /// Clear the command history
        /// </summary>
        public void ClearHistory()
        {
            m_history.Clear();
        }

        #region eves

        public event ExecutionHandler CommandEntered;

        /// <summary>
        /// Handlers receive this control as sender and write their results into args, which
        /// ExecuteCommand reads after the call returns.
        /// </summary>
        protected virtual void OnCommandEntered(IntWriter args)
        {
            if ((CommandEntered != null))
            {
                CommandEntered(this, args);
            }
        }
        #endregion

        #region module

        protected override void OnPreviewKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.RightAlt:
                case Key.LeftAlt:
                    {
                        // Pressing Alt clears any Ctrl state, and Ctrl is ignored while Alt is
                        // down, so Ctrl+Enter is only recognised without Alt.
                        m_alt = true;
                        m_ctrl = false;
                    }
                    break;
                case Key.RightCtrl:
                case Key.LeftCtrl:
                    {
                        if (!m_alt)
                            m_ctrl = true;
                    }
                    break;
                case Key.Up:
                    {
                        ShowPreviousCommand();
                        e.Handled = true;
                    }
                    break;
                case Key.Down:
                    {
                        ShowNextCommand();
                        e.Handled = true;
                    }
                    break;
                case Key.Back:
                    {
                        // Blocks deletion once the caret is at or before the start of input,
                        // keeping the prompt and earlier output intact.
                        if (m_cursor_pos >= SelectionStart)
                        {
                            e.Handled = true;
                        }
                    }
                    break;
                case Key.Tab:
                    {
                        // The tab always goes at the end of the text, whatever the caret position.
                        Text = Text + '\t';
                        SelectionStart = Text.Length;
                        e.Handled = true;
                        MoveCaretToEnd();
                    }
                    break;
                case Key.Enter:
                    {
                        if (m_ctrl)
                        {
                            // Ctrl+Enter appends the continuation prompt without executing and
                            // without moving m_cursor_pos, so the next execution takes every line
                            // typed since the header.
                            ShowCommandPrompt();
                            CaretIndex = Text.Length;
                            e.Handled = true;
                        }
                        else
                        {
                            ExecuteCommand();
                            e.Handled = true;
                        }
                        MoveCaretToEnd();
                    }
                    break;
                default:
                    break;
            }
            // The base handler runs even when e.Handled was set above.
            base.OnPreviewKeyDown(e);
        }

        protected override void OnPreviewKeyUp(System.Windows.Input.KeyEventArgs e)
        {

            switch (e.Key)
            {
                case Key.RightAlt:
                case Key.LeftAlt:
                    m_alt = false;
                    break;
                case Key.RightCtrl:
                case Key.LeftCtrl:
                    m_ctrl = false;
                    break;
                default:
                    break;
            }
            base.OnPreviewKeyUp(e);
        }
        #endregion

        #region Internal members
        /// <summary>
        /// Moving SelectionStart to Text.Length places the caret after all text, where new input is
        /// typed.
        /// </summary>
        private void MoveCaretToEnd()
        {
            ScrollToEnd();
            SelectionStart = Text.Length;
            Focus();
        }

        /* Show the command from the command history previous to the current */
        void ShowPreviousCommand()
        {
            if (m_history.Count <= 0)
                return;

            if (m_history_cursor <= 0)
                return;

            // m_history_cursor equals Count when no entry is shown. With history [a, b], Up moves
            // it from 2 to 1 and shows b, then to 0 and shows a, and further Up presses stop
            // there.
            --m_history_cursor;

            // Everything after m_cursor_pos is replaced, so any partly typed input is lost.
            Text = Text.Substring(0, m_cursor_pos) + m_history[m_history_cursor];

            MoveCaretToEnd();
        }

        /* Show the command from the command history following the current */
        void ShowNextCommand()
        {
            if (m_history.Count <= 0)
                return;

            if (m_history_cursor >= m_history.Count)
                return;

            ++m_history_cursor;

            // Moving past the last entry (cursor reaches Count) clears the input back to an empty
            // line after the prompt.
            if (m_history_cursor == m_history.Count)
                Text = Text.Substring(0, m_cursor_pos);
            else
                Text = Text.Substring(0, m_cursor_pos) + m_history[m_history_cursor];

            MoveCaretToEnd();
        }

        /* Add a command to the history. */
        void AddToHistory(string command)
        {

            // A command equal to the last entry is not stored again, and in that case the cursor
            // is left where it is.
            if ((m_history.Count > 0) &&
                (m_history[m_history.Count - 1] == command))
                return;

            m_history.Add(command);
            // Resetting the cursor to Count means the next Up shows the command just added.
            m_history_cursor = m_history.Count;
        }
        #endregion

        #region External members

        public void Reset()
        {
            Text = StringDecoder.DecodeText(1401822842);
            ShowHeader();
        }

        /* Set the displayed prompt to the header. */
        void ShowHeader()
        {
            // A separator is appended only when the text is non-empty and does not already end
            // with the marker string.
            if (Text.Length > 0 && !Text.EndsWith(StringDecoder.ResolveCachedString(1265196946)))
            {
                Text = Text + StringDecoder.DecodeText(1401822841);
            }
            Text += m_header;
            // Input now starts after the header; this is the only place m_cursor_pos is updated.
            m_cursor_pos = Text.Length;
            MoveCaretToEnd();
        }

        /* Set the displayed prompt to the command prompt. */
        void ShowCommandPrompt()
        {
            if (Text.Length > 0 && !Text.EndsWith(StringDecoder.DecodeString(1390533497)))
            {
                Text = Text + StringDecoder.ResolveCachedString(1265196946);
            }
            Text += m_command_prompt;
            MoveCaretToEnd();
        }

        void ExecuteCommand()
        {
            IntWriter args = new IntWriter();

            // Returns when no header has been shown or nothing was typed after it; for example,
            // with a 4-character header and Text length 4, nothing runs.
            if (m_cursor_pos <= 0 || m_cursor_pos >= Text.Length)
                return;

            // The continuation prompts added by Ctrl+Enter are stripped from the extracted text
            // before it reaches handlers.
            args.mytext = Text.Substring(m_cursor_pos).Replace(m_command_prompt, StringDecoder.DecodeString3(1596659218));

            OnCommandEntered(args);

            // Output is written only when a handler changed it from the value compared here; a
            // separator is added first unless the text already ends with the marker.
            if (args.output != StringDecoder.DecodeString2(417595552))
            {
                if (!Text.EndsWith(StringDecoder.DecodeString4(978986911)))
                    Text = Text + StringDecoder.DecodeString(1390533497);

                if (args.output != StringDecoder.DecodeString4(978986911))
                    Text += args.output;
            }

            // handled defaults to true, so the header comes back unless a handler sets it false.
            if (args.handled)
                ShowHeader();

            ScrollToEnd();
            // Input is added to history even when no handler is attached.
            AddToHistory(args.mytext);
        }
        #endregion

        #region Variables

        private List<String> m_history;
        private String m_header;
        private String m_command_prompt;
        private int m_cursor_pos;
        private int m_history_cursor;
        private bool m_ctrl;
        private bool m_alt;
        #endregion
    }

    /// <summary>
    /// Carries one command to CommandEntered handlers and their results back; each property below
    /// reads and writes the public field it returns.
    /// </summary>
    public class IntWriter : EventArgs
    {
        public bool handled = true;
        public string mytext = StringDecoder.DecodeString4(978986909);
        public string output = StringDecoder.DecryptString2(920046895);
        public bool quit = false;
        public Microsoft.Scripting.SyntaxErrorException error;

        internal static char ReadChar(System.IO.BinaryReader reader, int key1, int key2)
        {
            return reader.ReadChar();
        }

        /// <summary>
        /// BinaryWriter.Write(int) writes the value as four little-endian bytes; WriteInt and
        /// WriteInt32 below make the same call.
        /// </summary>
        internal static void Write(System.IO.BinaryWriter writer, int value, int key1, int key2)
        {
            writer.Write(value);
        }

        internal static void WriteInt(System.IO.BinaryWriter writer, int value, int key1, int key2)
        {
            writer.Write(value);
        }

        internal static void WriteInt32(System.IO.BinaryWriter writer, int value, int key1, int key2)
        {
            writer.Write(value);
        }

        public string Code
        {
            get { return this.mytext; }
            set { this.mytext = value; }
        }

        public string Output
        {
            get { return this.output; }
            set { this.output = value; }
        }

        public Microsoft.Scripting.SyntaxErrorException SyntaxError
        {
            get { return this.error; }
            set { this.error = value; }
        }

        public bool Processed
        {
            get { return this.handled; }
            set { this.handled = value; }
        }

        /// <summary>
        /// Error reads and writes the quit field.
        /// </summary>
        public bool Error
        {
            get { return this.quit; }
            set { this.quit = value; }
        }
    }
}
