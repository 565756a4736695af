/*
 * Hosts a text editor inside a user control with reset, open, save and save-as buttons that move
 * its text to and from files. The editor comes from outside through Editor. The file path, dialog
 * filter and encoding are fields that the button handlers share. Successful save, save-as and open
 * each raise their own event for handlers added through the Add methods. Save-as and open update
 * the path, so later plain saves write to the chosen file.
 */
using System;
using System.Text;

using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;

using ICSharpCode.AvalonEdit;

using Microsoft.Win32;

namespace Geometry
{
    public partial class TextEditorControl : UserControl
    {
        string                  fName;
        TextEditor              textEditor;

        Encoding                encoding;
        string                  filter;

        EventHandler            saved;
        EventHandler            savedAs;
        EventHandler            opened;

        /// <summary>
        /// Must be set before any button is used, because the handlers read and write textEditor
        /// without checking it.
        /// </summary>
        public TextEditor Editor
        {
            set
            {
                this.textEditor = value;
                this.editorBorder.Child = value;
            }
        }

        public string FilePath
        {
            get { return this.fName; }
            set { this.fName = value; }
        }

        public string Filter
        {
            set { this.filter = value; }
        }

        /// <summary>
        /// Used for both reading and writing, so a file opened here is saved back in the same
        /// encoding unless this is changed in between.
        /// </summary>
        public Encoding FileEncoding
        {
            set { this.encoding = value; }
        }

        public void AddSaved(EventHandler handler)
        {
            this.saved += handler;
        }

        public void AddSavedAs(EventHandler handler)
        {
            this.savedAs += handler;
        }

        public void AddOpened(EventHandler handler)
        {
            this.opened += handler;
        }

        public TextEditorControl()
        {
            this.InitializeComponent();

            // Tooltips are refreshed only when the document manager raises its saved event, not
            // here at construction.
            DocumentManager.Instance.AddSaved(new EventHandler(this.UpdateToolTips));
            encoding = AppPaths.GetTextFileEncoding();
            fName = StringDecoder.DecodeString4(978986909);
        }

        void UpdateToolTips(object sender, EventArgs e)
        {
            this.resetButton.ToolTip = DocumentManager.Instance.Translate(StringDecoder.DecryptString4(1188681611));
            this.openButton.ToolTip = DocumentManager.Instance.Translate(StringDecoder.DecodeString2(417595504));
            this.saveButton.ToolTip = DocumentManager.Instance.Translate(StringDecoder.ResolveCachedString(1265196869));
            this.saveAsButton.ToolTip = DocumentManager.Instance.Translate(StringDecoder.DecodeString3(1596659398));
        }

        void BtnSaveClicked(object sender, RoutedEventArgs e)
        {
            // Plain save writes only when the path differs from this decoded value; otherwise
            // nothing happens and no event is raised.
            if (this.fName != StringDecoder.DecodeString2(417595552))
            {
                try
                {
                    File.WriteAllText(this.fName, textEditor.Text, encoding);
                    FileLogger.Write(new object[] { StringDecoder.DecryptString2(920047043) + this.fName + StringDecoder.DecodeString2(417595602) });

                    // Raised only after the write succeeded, since an exception jumps past it to
                    // the catch.
                    if (saved != null) saved(this, EventArgs.Empty);
                }
                catch { }
            }
        }

        void BtnSaveAsClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                SaveFileDialog saveDialog = new SaveFileDialog();

                saveDialog.Filter = this.filter;
                if (this.fName != StringDecoder.DecryptString2(920046895))
                {
                    saveDialog.FileName = StringExtensions2.SkipLeadingPart(this.fName);

                    // Dialog filters alternate description and pattern, so the odd indices hold
                    // the patterns; for example Text|*.txt|All|*.* gives [*.txt, *.*].
                    string[] tokens = this.filter.Split('|');
                    List<string> filters = new List<string>();

                    for (int i = 1; i < tokens.Length; i += 2)
                        filters.Add(tokens[i]);

                    // FilterIndex is one-based, so this preselects the last pattern by default (2
                    // in the example), and the loop replaces it with i + 1 for the first pattern
                    // that matches the current file's tail.
                    saveDialog.FilterIndex = filters.Count;
                    for (int i = 0; i < filters.Count; i++)
                    {
                        if (filters[i].ToLower().Contains(StringDecoder.DecodeString4(978986828) + StringExtensions2.SanitizeTail(this.fName)))
                        {
                            saveDialog.FilterIndex = i + 1;
                            break;
                        }
                    }
                }

                if (saveDialog.ShowDialog() == true)
                {
                    // The path is taken from the dialog before writing, so a failed write still
                    // leaves fName pointing at the new file.
                    this.fName = saveDialog.FileName;
                    File.WriteAllText(this.fName, textEditor.Text, encoding);
                    FileLogger.Write(new object[] { StringDecoder.DecryptString4(1188681610) + this.fName + StringDecoder.DecodeText(1401822843) });

                    if (savedAs != null) savedAs(this, EventArgs.Empty);
                }
            }
            catch (Exception Ex)
            {
                FileLogger.Write(new object[] { StringDecoder.DecryptString(428062843) + Ex.Message });
            }
        }

        void BtnLoadClicked(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openDialog = new OpenFileDialog();
            openDialog.Filter = this.filter;

            // Uses the same filter preselection as save-as, and also starts the dialog in the
            // leading part of the current path.
            if (this.fName != StringDecoder.DecodeString2(417595552))
            {
                openDialog.InitialDirectory = StringExtensions2.TakeLeadingPart(this.fName);

                string[] tokens = this.filter.Split('|');
                List<string> filters = new List<string>();

                for (int i = 1; i < tokens.Length; i += 2)
                    filters.Add(tokens[i]);

                openDialog.FilterIndex = filters.Count;
                for (int i = 0; i < filters.Count; i++)
                {
                    if (filters[i].ToLower().Contains(StringDecoder.DecryptString2(920047042) + StringExtensions2.SanitizeTail(this.fName)))
                    {
                        openDialog.FilterIndex = i + 1;
                        break;
                    }
                }
            }

            if (openDialog.ShowDialog() == true)
            {
                // The text is replaced before fName, so if reading throws, the path keeps its old
                // value.
                this.textEditor.Text = File.ReadAllText(openDialog.FileName, this.encoding);
                this.fName = openDialog.FileName;
                FileLogger.Write(new object[] { StringDecoder.DecodeText(1401822850) + this.fName + StringDecoder.ResolveCachedString(1265196802) });

                if (opened != null) opened(this, EventArgs.Empty);
            }
        }

        void BtnResetClicked(object sender, RoutedEventArgs e)
        {
            // Reset only replaces the editor text and leaves the path unchanged.
            this.textEditor.Text = StringDecoder.DecryptString(428062858);
        }
    }
}
