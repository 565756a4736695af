/*
 * Turns a WPF TextBox into a read-eval-print console: text before a remembered start index holds
 * prompts and past output, and only the text after it is the command being typed. Key previews
 * catch Return, Tab, the arrows and Backspace before the TextBox handles them. On Return the
 * command goes into a SubmitEventArgs and is raised to the registered handlers, then any banner
 * they set and a fresh prompt are appended. Up and Down swap the command area for entries from an
 * in-memory history list that each submit adds to. Ctrl and Alt state is tracked by hand across
 * key down and key up, so that Ctrl+Return can add a continuation line instead of submitting.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;

namespace Geometry
{
    /// <summary>
    /// Command line interface
    /// </summary>
    public partial class ReplTextBox : TextBox
    {
        #region Command history
        // 历史命令的记录，记录类型为String
        private List<string> CommandHistory;
        // 命令提示符
        private string promt;
        // 续行提示符
        private string continuePromt;
        // 当前命令开始的位置
        private int CommandStart;
        // 历史命令中的当前位置
        private int CacheIndex;
        // 当前Ctrl键是否被按下
        private bool CtrlDown;
        // 当前Alt键是否被按下
        private bool AltDown;
        // 提交命令时通知的处理函数
        private SubmitEventHandler submitted;

        public ReplTextBox()
        {
            InitializeComponent();
            this.CommandHistory = new List<string>();
            // SetPrompt can later replace only the main prompt, so the continuation prompt set
            // here stays fixed for the life of the control.
            this.promt = StringDecoder.ResolveString(1017065136);
            this.continuePromt = StringDecoder.DecryptString(1890624133);
            // CommandStart and CacheIndex keep their default 0 until a prompt is appended or a
            // command recorded, so NewCommand refuses to submit before the first prompt exists.
            this.CtrlDown = false;
            this.AltDown = false;
        }

        public void SetPrompt(string prompt)
        {
            this.promt = prompt;
            // Replaces all displayed text before writing the new prompt; the history list itself
            // is kept.
            this.Text = StringDecoder.DecodeString2(1906432652);
            this.AppendText();
        }

        public void AddSubmitted(SubmitEventHandler handler)
        {
            // Handlers are combined into one multicast delegate and run in the order added, all
            // sharing the same SubmitEventArgs, so a later handler sees and can overwrite what an
            // earlier one set.
            this.submitted += handler;
        }

        protected virtual void OnSubmit(SubmitEventArgs e)
        {
            // With no handlers the arguments keep their constructor defaults.
            if ((this.submitted != null))
            {
                this.submitted(this, e);
            }
        }

        /// <summary>
        /// 当窗口接受到按键消息的时候，在触发事件处理函数前
        /// </summary>
        /// <param name="e">按键信息</param>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            switch (e.Key)
            {
                //输入回车
                case Key.Return:
                    // CtrlDown is kept by this method and OnPreviewKeyUp rather than read from the
                    // keyboard, so it reflects only Ctrl presses seen by this box.
                    if (this.CtrlDown)
                    {
                        // Ctrl+回车：续行
                        this.AppendContinuePromt();
                        this.SelectionStart = this.Text.Length;
                    }
                    else
                    {
                        // 提交当前命令
                        this.NewCommand();
                    }
                    // Marking Return handled keeps the TextBox from processing the key itself, and
                    // MoveEnd then puts the caret after whatever was appended.
                    e.Handled = true;
                    this.MoveEnd();
                    break;
                //tab的按下
                case Key.Tab:
                    // The tab always goes at the end of the text, not at the caret.
                    this.Text = Text + "\t";          // 缩进
                    this.SelectionStart = this.Text.Length;  // 光标后移
                    e.Handled = true;           // 本次按键不用传输到下面了
                    this.MoveEnd();
                    break;
                //(向上)
                case Key.Up:
                    // Example with history [a, b] and index 2: Up shows b (1), Up shows a (0), and
                    // a further Up stays on a; Down then shows b (1), Down clears to the bare
                    // prompt (2), and a further Down does nothing.
                    this.DoUp();
                    e.Handled = true;
                    break;
                //(向下)
                case Key.Down:
                    this.DoDown();
                    e.Handled = true;
                    break;
                //BackSpace  退格
                case Key.Back:
                    // With CommandStart 4 and the caret at 4, the key would eat the prompt's last
                    // character, so it is swallowed; with the caret at 5 it proceeds normally.
                    if (this.SelectionStart <= this.CommandStart)
                    {
                        // 不允许退格超出限定输入区域
                        e.Handled = true;
                    }
                    break;
                //左Ctrl
                case Key.LeftCtrl:
                    // Ctrl is flagged only while Alt isn't down, and an Alt press clears it, so a
                    // Ctrl+Alt combination never turns Return into a continuation.
                    if (!(this.AltDown))
                    {
                        this.CtrlDown = true;
                    }
                    break;
                //右Ctrl
                case Key.RightCtrl:
                    if (!(this.AltDown))
                    {
                        this.CtrlDown = true;
                    }
                    break;
                //左Alt
                case Key.LeftAlt:
                    this.AltDown = true;
                    this.CtrlDown = false;
                    break;
                //右Alt
                case Key.RightAlt:
                    this.AltDown = true;
                    this.CtrlDown = false;
                    break;
            }
            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// 当接收到按键释放指令时调用事件处理函数
        /// </summary>
        /// <param name="e">按键信息</param>
        protected override void OnPreviewKeyUp(KeyEventArgs e)
        {
            switch (e.Key)
            {
                //左ctrl(取消Ctrl标记)
                case Key.LeftCtrl:
                    // Releasing either Ctrl clears the flag even if the other Ctrl key is still
                    // held.
                    this.CtrlDown = false;
                    break;
                //右ctrl
                case Key.RightCtrl:
                    this.CtrlDown = false;
                    break;
                //左alt
                case Key.LeftAlt:
                    this.AltDown = false;
                    break;
                //右alt
                case Key.RightAlt:
                    this.AltDown = false;
                    break;
            }
            base.OnPreviewKeyUp(e);
        }

        // 光标移到最后
        private void MoveEnd()
        {
            this.ScrollToEnd();
            this.SelectionStart = Text.Length;
            this.Focus();
        }

        // 后退一个命令
        private void DoUp()
        {
            // CacheIndex runs from 0 to Count, where Count means the blank line past the newest
            // entry.
            if (this.CommandHistory.Count > 0 && this.CacheIndex > 0)
            {
                this.CacheIndex -= 1;
                // Everything from CommandStart on is replaced, which also drops any continuation
                // lines typed for the current command.
                this.Text = Text.Substring(0, this.CommandStart) + this.CommandHistory[this.CacheIndex];
                this.MoveEnd();
            }
        }

        // 前进一个命令
        private void DoDown()
        {
            if (this.CommandHistory.Count > 0 && this.CacheIndex < this.CommandHistory.Count)
            {
                this.CacheIndex += 1;
                if ((this.CacheIndex == this.CommandHistory.Count))
                {
                    this.Text = Text.Substring(0, this.CommandStart);
                }
                else
                {
                    this.Text = Text.Substring(0, this.CommandStart) + this.CommandHistory[this.CacheIndex];
                }
                this.MoveEnd();
            }
        }

        // 把新的指令加入历史
        private void AcceptEdit(string s)
        {
            // Only the newest entry is compared, so a repeat of an older command is still added;
            // when the newest is repeated, CacheIndex isn't moved and stays where browsing left
            // it.
            if (this.CommandHistory.Count == 0 || this.CommandHistory[this.CommandHistory.Count - 1] != s)
            {
                // 不重复上条指令
                this.CommandHistory.Add(s);
                // 让位置位于列表最后
                this.CacheIndex = this.CommandHistory.Count;
            }
        }

        public void ShowBanner()
        {
            this.Text = StringDecoder.DecodeString(540082149);
            this.AppendText();
        }

        // 清空历史命令
        public void ClearHistory()
        {
            // CacheIndex isn't reset; with an empty list DoUp and DoDown do nothing until
            // AcceptEdit adds an entry and sets the index to the new count.
            this.CommandHistory.Clear();
        }

        // 添加命令行提示符，并记录命令开始的位置
        private void AppendText()
        {
            // The separator is skipped for empty text or for text already ending with the checked
            // suffix.
            if (this.Text.Length > 0 && !this.Text.EndsWith(StringDecoder.DecodeString6(224054230)))
            {
                this.Text = this.Text + StringDecoder.DecodeString(540082150);
            }
            this.Text += this.promt;
            // Set after the prompt is written, so the prompt sits in the area that Backspace and
            // history swaps leave alone.
            this.CommandStart = Text.Length;
            this.MoveEnd();
        }

        // 添加续行提示符
        private void AppendContinuePromt()
        {
            if (this.Text.Length > 0 && !this.Text.EndsWith(StringDecoder.Decrypt(957506329)))
            {
                this.Text = this.Text + StringDecoder.DecodeString6(224054230);
            }
            // CommandStart isn't moved, so the continuation prompt lands inside the command text
            // and NewCommand strips it out again when building Code.
            this.Text += this.continuePromt;
            this.MoveEnd();
        }

        // 提交当前命令
        private void NewCommand()
        {
            SubmitEventArgs a = new SubmitEventArgs();
            // Nothing is submitted or recorded when no prompt has been placed (start 0) or nothing
            // follows the prompt, e.g. text of length 5 with CommandStart 5.
            if (this.CommandStart <= 0 || this.CommandStart >= this.Text.Length)
            {
                return;
            }
            a.Code = this.Text.Substring(this.CommandStart).Replace(this.continuePromt, StringDecoder.DecodeString2(1906432652));
            // Handlers run synchronously here and may set Banner and Accepted, which the next
            // steps read back.
            this.OnSubmit(a);
            if (a.Banner != StringDecoder.ResolveString(1017064632))
            {
                if (!this.Text.EndsWith(StringDecoder.DecodeString4(1467998771)))
                {
                    this.Text = this.Text + StringDecoder.Decrypt(957506329);
                }
                if (a.Banner != StringDecoder.DecodeString4(1467998771))
                {
                    this.Text += a.Banner;
                }
            }
            // When a handler clears Accepted, no prompt is added and CommandStart stays put, so
            // the next submit sends everything from that position again, including any banner
            // appended above.
            if (a.Accepted)
            {
                this.AppendText();
            }
            this.ScrollToEnd();
            // History is recorded after the handlers, whether or not they accepted the command.
            this.AcceptEdit(a.Code);
        }
        #endregion

        internal static void ForceCollect(int key1, int key2)
        {
            // Forces an immediate full collection of all generations.
            System.GC.Collect();
        }
    }
}
