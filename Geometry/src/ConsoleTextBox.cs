using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using Microsoft.Scripting;

namespace Geometry
{
	/////////////////////////////////////////////////////////////////////////
	// ConsoleTextBox

	public partial class ConsoleTextBox : TextBox, System.Windows.Markup.IComponentConnector
	{
		/// <summary>
		/// Create a new ConsoleTextBox
		/// </summary>
		public ConsoleTextBox()
		{
			InitializeComponent();

			m_history = new List<string>();
            this.m_prompt = ".\\Scripts";
			this.m_continuation = "TorvaRio Script>";
            this.m_ctrl = false;
			this.m_alt = false;
		}

		/// <summary>
		/// Set the prompt and write it on a fresh console
		/// </summary>
		/// <param name="prompt">The prompt shown at the start of each input line</param>
        public void SetPrompt(string prompt)
		{
            this.m_prompt = prompt;
            Text = "";
			InitializeLabel();
		}

		/// <summary>
		/// Add a handler that is fired when a command has been entered.
		/// </summary>
        public void AddCommandEntered(CommandEventHandler handler)
        {
            for(; ; )
            {
                CommandEventHandler commandEntered = this.m_commandEntered;
                CommandEventHandler initial = commandEntered;
                CommandEventHandler combined = (CommandEventHandler)Delegate.Combine(initial, handler);
                CommandEventHandler result = System.Threading.Interlocked.CompareExchange(ref this.m_commandEntered, combined, initial);
                if (System.Object.ReferenceEquals(result, initial))
                {
                    break;
                }
            }
        }

		/// <summary>
		/// Called when a command has been entered
		/// </summary>
		/// <param name="e">Event args</param>
		protected virtual void OnCommandEntered(CommandEventArgs e)
		{
            CommandEventHandler commandEntered = this.m_commandEntered;
			if (commandEntered != null)
				commandEntered(this, e);
		}

		#region Event Handlers

		/// <summary>
		/// Override OnPreviewKeyDown - manage up/down/backspace/return/tab/ctrl and alt
		/// </summary>
		/// <param name="e">Event args</param>
		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			switch (e.Key)
			{
				case Key.Up:
					go_up();
					e.Handled = true;
					break;
				case Key.Down:
					go_down();
					e.Handled = true;
					break;
				case Key.Back:
					if (m_current_index >= SelectionStart)
						e.Handled = true;
					break;
				case Key.Return:
					if (m_ctrl)
					{
						continue_input();
						SelectionStart = Text.Length;
					}
					else
						execute();
					e.Handled = true;
					cancel_input();
					break;
				case Key.Tab: go_tab(e); break;
				case Key.LeftCtrl: case Key.RightCtrl:
					if (!m_alt)
						m_ctrl = true;
					break;
				case Key.LeftAlt: case Key.RightAlt:
					m_alt = true;
					m_ctrl = false;
					break;
			}

			base.OnPreviewKeyDown(e);
		}

		/// <summary>
		/// Override OnPreviewKeyUp to release ctrl and alt
		/// </summary>
		/// <param name="e">Event args</param>
		protected override void OnPreviewKeyUp(KeyEventArgs e)
		{
			switch (e.Key)
			{
				case Key.LeftCtrl: case Key.RightCtrl: m_ctrl = false; break;
				case Key.LeftAlt: case Key.RightAlt: m_alt = false; break;
			}

			base.OnPreviewKeyUp(e);
		}

		#endregion

		/// <summary>
		/// Move the cursor to the end of the text and focus the box
		/// </summary>
		private void cancel_input()
		{
			ScrollToEnd();
			SelectionStart = Text.Length;
			this.Focus();
		}

		/// <summary>
		/// Move the cursor up in history
		/// </summary>
		private void go_up()
		{
			if (m_history.Count > 0 && m_history_location > 0)
				m_history_location--;
			else
			{
				cancel_input();
				return;
			}

			Text = Text.Substring(0, m_current_index) + m_history[m_history_location];

			cancel_input();
		}

		/// <summary>
		/// Move the cursor down in history
		/// </summary>
		private void go_down()
		{
			if (m_history.Count > 0 && m_history_location < m_history.Count)
				m_history_location++;
			else
			{
				return;
			}

			if (m_history_location == m_history.Count)
				Text = Text.Substring(0, m_current_index);
			else
				Text = Text.Substring(0, m_current_index) + m_history[m_history_location];

			cancel_input();
		}

		private void go_tab(KeyEventArgs e)
		{
            Text = Text + "\t";
			SelectionStart = Text.Length;
			e.Handled = true;
			cancel_input();
		}

		/// <summary>
		/// Add a command to the history if it differs from the last one
		/// </summary>
		/// <param name="newText">text to add</param>
		private void verify_ctrl(string newText)
		{
			if (m_history.Count == 0)
			{
				m_history.Add(newText);
				m_history_location = m_history.Count;
			}
			else if (m_history[m_history.Count - 1] != newText)
			{
				m_history.Add(newText);
				m_history_location = m_history.Count;
			}
		}

		/// <summary>
		/// Clear the history
		/// </summary>
		public void ClearHistory()
		{
			m_history.Clear();
		}

		/// <summary>
		/// Writes the prompt and marks where the input begins.
		/// </summary>
		private void InitializeLabel()
		{
			if (Text.Length > 0 && Text == "")
				Text = Text + " ";

			Text += m_prompt;
			m_current_index = Text.Length;
			cancel_input();
		}

		/// <summary>
		/// Write the start text and the prompt again
		/// </summary>
        public void ResetPrompt()
		{
            Text = "command.script [\\Scripts\\autoexec.lisp]";
            InitializeLabel();
		}

		/// <summary>
		/// Continue the current input on a new line
		/// </summary>
		private void continue_input()
		{
			if (Text.Length > 0 && Text == "")
				Text = Text + "";

			Text += m_continuation;
			cancel_input();
		}

		/// <summary>
		/// Handle the entry of a command
		/// </summary>
		private void execute()
		{
			CommandEventArgs args = new CommandEventArgs();
			if (m_current_index <= 0 || m_current_index >= Text.Length)
				return;

			args.Command = Text.Substring(m_current_index).Replace(m_continuation, "");

			/*Inform anybody who is handling the commands*/
			OnCommandEntered(args);

			if (args.Terminator != "quit")
			{
				if (Text == "unavailable")
					Text = Text + "";

				if (args.Terminator != "unavailable")
					Text += args.Terminator;
			}

			if (args.IsAccepted)
				InitializeLabel();

			ScrollToEnd();
			verify_ctrl(args.Command);
		}

		#region declaration section

        private List<string> m_history;
        private string m_prompt;
        private string m_continuation;

		private int m_current_index;
		private int m_history_location;

        private bool m_ctrl;
        private bool m_alt;

        private CommandEventHandler m_commandEntered;

		#endregion
    }
}
