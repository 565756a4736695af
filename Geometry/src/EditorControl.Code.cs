namespace Geometry
{
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Security;
    using System.Security.AccessControl;
    using System.Security.Permissions;
    using ICSharpCode.AvalonEdit;
    using ICSharpCode.AvalonEdit.Document;
    using System.IO;
    using Microsoft.Win32;
    using Geometry;
    using System.Text;
    using Control = System.Windows.Controls.Control;
    using System.Windows.Controls;
    using TextBox = System.Windows.Controls.TextBox;
    using ICSharpCode.AvalonEdit.Highlighting;


    /// <summary>The hand-written members of EditorControl; its markup is MyOptions.xaml.</summary>
    public partial class EditorControl : System.Windows.Controls.UserControl
    {
        private string filePath;

        private TextEditor editor;

        private Encoding fileEncoding;

        private string filter;

        public TextEditor Editor
        {
            set
            {
                this.editor = value;
                this.editorBorder.Child = value;
            }
        }

        public string FilePath
        {
            get
            {
                return this.filePath;
            }
            set
            {
                this.filePath = value;
            }
        }

        public string Filter
        {
            set
            {
                this.filter = value;
            }
        }

        public Encoding FileEncoding
        {
            set
            {
                this.fileEncoding = value;
            }
        }

        public event EventHandler Saved;

        public event EventHandler SavedAs;

        public event EventHandler Opened;

        public EditorControl()
        {
            this.InitializeComponent();
            Localizer.Creator.AddLanguageChangedHandler(new EventHandler(this.OnLanguageChanged));
            this.fileEncoding = AppInfo.GetDefaultEncoding();
            this.filePath = StringDecoder.DecodeString4(1467998781);
        }

        private void OnLanguageChanged(object sender, EventArgs e)
        {
            this.findButton.ToolTip = Localizer.Creator.Translate(StringDecoder.DecodeString3(1540053277));
            this.openButton.ToolTip = Localizer.Creator.Translate(StringDecoder.ResolveString(1017064573));
            this.saveButton.ToolTip = Localizer.Creator.Translate(StringDecoder.DecodeString6(224054018));
            this.saveAsButton.ToolTip = Localizer.Creator.Translate(StringDecoder.DecodeString2(1906432579));
        }

        private void OnSaveClick(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.filePath != StringDecoder.ResolveString(1017064632))
            {
                try
                {
                    File.WriteAllText(this.filePath, this.editor.Text, this.fileEncoding);
                    object[] logArgs = new object[1];
                    logArgs[0] = StringDecoder.DecryptString2(687115716) + this.filePath + StringDecoder.ResolveString(1017064652);
                    Logger2.Log(logArgs);
                    if (this.Saved != null)
                    {
                        this.Saved(this, EventArgs.Empty);
                    }
                }
                catch
                {
                }
            }
        }

        private void OnSaveAsClick(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.Filter = this.filter;
                if (this.filePath != StringDecoder.DecryptString2(687115555))
                {
                    saveFileDialog.FileName = PathHelper2.GetFileName(this.filePath);
                    string[] filterParts = this.filter.Split(new char[]
				    {
					    '|'
				    });
                    List<string> list = new List<string>();
                    for (int i = 1; i < filterParts.Length; i += 2)
                    {
                        list.Add(filterParts[i]);
                    }
                    saveFileDialog.FilterIndex = list.Count;
                    for (int j = 0; j < list.Count; j++)
                    {
                        if (VertexBufferManager2.ReadSource(list[j], 122, 36) == StringDecoder.DecodeString4(1467998948) + PathHelper2.GetExtension(this.filePath))
                        {
                            saveFileDialog.FilterIndex = j + 1;
                            break;
                        }
                    }
                }
                bool? flag = saveFileDialog.ShowDialog();
                if ((flag.GetValueOrDefault() && flag.HasValue))
                {
                    this.filePath = saveFileDialog.FileName;
                    File.WriteAllText(this.filePath, this.editor.Text, this.fileEncoding);
                    object[] logArgs = new object[1];
                    logArgs[0] = StringDecoder.DecodeString3(1540053278) + this.filePath + StringDecoder.DecodeString(540082148);
                    Logger2.Log(logArgs);
                    if (this.SavedAs != null)
                    {
                        this.SavedAs(this, EventArgs.Empty);
                    }
                }
            }
            catch (Exception ex)
            {
                object[] errorLogArgs = new object[1];
                errorLogArgs[0] = StringDecoder.DecodeString5(1434660511) + ex.Message;
                Logger2.Log(errorLogArgs);
            }
        }

        private void OnOpenClick(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.Filter = this.filter;
                if (this.filePath != StringDecoder.ResolveString(1017064632))
                {
                    openFileDialog.InitialDirectory = PathHelper2.GetDirectoryName(this.filePath);
                    string[] filterParts = this.filter.Split(new char[]
				    {
					    '|'
				    });
                    List<string> list = new List<string>();
                    for (int i = 1; i < filterParts.Length; i += 2)
                    {
                        list.Add(filterParts[i]);
                    }
                    openFileDialog.FilterIndex = list.Count;
                    for (int j = 0; j < list.Count; j++)
                    {
                        if (VertexBufferManager2.ReadSource(list[j], 728, 646) == StringDecoder.DecryptString2(687115719) + PathHelper2.GetExtension(this.filePath))
                        {
                            openFileDialog.FilterIndex = j + 1;
                            break;
                        }
                    }
                }
                bool? flag = openFileDialog.ShowDialog();
                if ((flag.GetValueOrDefault() && flag.HasValue))
                {
                    this.editor.Text = File.ReadAllText(openFileDialog.FileName, this.fileEncoding);
                    this.filePath = openFileDialog.FileName;
                    object[] logArgs = new object[1];
                    logArgs[0] = StringDecoder.DecodeString(540081951) + this.filePath + StringDecoder.DecodeString6(224054087);
                    Logger2.Log(logArgs);
                    if (this.Opened != null)
                    {
                        this.Opened(this, EventArgs.Empty);
                    }
                }
            }
            catch (Exception ex)
            {
                object[] errorLogArgs = new object[1];
                errorLogArgs[0] = StringDecoder.DecodeString5(1434660511) + ex.Message;
                Logger2.Log(errorLogArgs);
            }
        }

        private void OnFindClick(object sender, System.Windows.RoutedEventArgs e)
        {
            SelectionDialog.SetEditorText(this.editor, StringDecoder.DecodeString5(1434660460), 147, 180);
        }

        [System.Security.SecuritySafeCritical]
        static EditorControl()
        {
            StringDecoder.Initialize();
        }

        internal static Color CreateColor(float alpha, float red, float green, float blue, int key1, int key2)
        {
            return Color.FromScRgb(alpha, red, green, blue);
        }

        internal static ICSharpCode.AvalonEdit.Rendering.TextView GetTextView(ICSharpCode.AvalonEdit.Editing.TextArea textArea, int key1, int key2)
        {
            return textArea.TextView;
        }
    }
}
