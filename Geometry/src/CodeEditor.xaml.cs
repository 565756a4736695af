/*
 * A WPF user control that places an AvalonEdit text editor in its EditorHost and adds buttons to
 * save, save under a new name, open and search a script. The current path, dialog filter and
 * encoding live in fields set through write-only properties. The Editor setter must run before the
 * save, open or search handlers, because each of them uses the editor. Save and open move the
 * whole text in the chosen encoding, log the outcome, and raise RunRequested, Saved or Opened only
 * when they succeed.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using Microsoft.Win32;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Highlighting;

namespace Geometry
{
	/// <summary>
	/// Interaction logic for CodeEditor.xaml
	/// </summary>
	public partial class ScriptEditorWindow2 : UserControl
	{
		/// <summary>
		/// An empty string means no file is chosen yet, and plain Save does nothing until Open or
		/// Save As sets a path.
		/// </summary>
		private string fileName;
		private ICSharpCode.AvalonEdit.TextEditor AvalonTextEditor;
		private Encoding localEncoding;
		/// <summary>
		/// Holds a dialog filter of description and pattern pairs separated by '|'; the handlers
		/// read the pattern of each pair from its odd index.
		/// </summary>
		private string language;

		public event EventHandler RunRequested;
		public event EventHandler Saved;
		public event EventHandler Opened;

		public ICSharpCode.AvalonEdit.TextEditor Editor
		{
			set
			{
				this.AvalonTextEditor = value;
				// The given editor replaces whatever the host showed before.
				this.EditorHost.Child = value;
			}
		}

		public string FilePath
		{
			get { return this.fileName; }
			set { this.fileName = value; }
		}

		public string FileFilter
		{
			set { this.language = value; }
		}

		public Encoding FileEncoding
		{
			set { this.localEncoding = value; }
		}


		public ScriptEditorWindow2()
		{
            InitializeComponent();
            // Tooltips are set only when this event fires, because the constructor does not set
            // them itself.
            Localizer.ResourceLookup.AddLanguageChanged(new EventHandler(OnLanguageChanged));

            this.localEncoding = AppPaths.GetDefaultEncoding();

            this.fileName = "";
        }
      
        void OnLanguageChanged(object sender, EventArgs e)
        {
			HelpButton.ToolTip = Localizer.ResourceLookup.Tooltip("Search");
			LoadButton.ToolTip = Localizer.ResourceLookup.Tooltip("Edit");
			RunButton.ToolTip = Localizer.ResourceLookup.Tooltip("Slim");
			SaveButton.ToolTip = Localizer.ResourceLookup.Tooltip("Save_as");
        }

		private void ButtonSave_Click(object sender, RoutedEventArgs e)
		{
			// With no path, plain Save writes nothing and raises no event, so Save As must run
			// first.
			if (this.fileName != "")
			{
				try
				{
					File.WriteAllText(this.fileName, AvalonTextEditor.Text, this.localEncoding);
					
					Logger.Write("Script saved ("+this.fileName+")");
					// RunRequested fires only after the write succeeded; any failure is logged,
					// and no run follows.
					if (RunRequested != null) RunRequested(this, EventArgs.Empty);
				}
				catch (Exception ex)
				{
					Logger.Write("Script save error! "+ex.Message);
				}
			}
		}

		private void ButtonSaveAs_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				SaveFileDialog dlg = new SaveFileDialog();
				dlg.Filter = this.language;

				if (this.fileName != "")
				{
					dlg.FileName = PathHelper.GetFileName(this.fileName);

					// For "Text|*.txt|All|*.*" the split yields four parts, and indices 1 and 3
					// give "*.txt" and "*.*". FilterIndex starts at 1, so it defaults to the last
					// pattern (2). A match with the current extension moves it to i + 1.
					string[] windowsFilterList = this.language.Split(new char[] { '|' });
					List<string> fileNameExtensions = new List<string>();

					for (int i = 1; i < windowsFilterList.Length; i = i + 2)
					{
						fileNameExtensions.Add(windowsFilterList[i]);
					}

					dlg.FilterIndex = fileNameExtensions.Count;

					for (int i = 0; i < fileNameExtensions.Count; i++)
					{
						if (Encoder.Normalize(fileNameExtensions[i]) == "" + PathHelper.GetExtension(this.fileName))
						{
							dlg.FilterIndex = (i + 1);
							break;
						}
					}
				}

				if (dlg.ShowDialog() == true)
				{
					// The new path is kept even if the write below fails.
					this.fileName = dlg.FileName;
					File.WriteAllText(this.fileName, AvalonTextEditor.Text, this.localEncoding);

					Logger.Write("Script saved ("+this.fileName+")");
					// Unlike plain Save, Save As raises Saved instead of RunRequested.
					if (Saved != null) Saved(this, EventArgs.Empty);
				}
			}
			catch (Exception ex)
			{
				Logger.Write("Script save error! "+ex.Message);
			}
		}

		private void ButtonOpen_Click(object sender, RoutedEventArgs e)
		{
			OpenFileDialog dlg = new OpenFileDialog();

			dlg.Filter = this.language;

			if (this.fileName != "")
			{
				// The filter index is chosen as in Save As; the dialog also starts in the current
				// file's folder.
				dlg.InitialDirectory = PathHelper.GetDirectoryName(this.fileName);

				string[] windowsFilterList = this.language.Split(new char[] { '|' });
				List<string> fileNameExtensions = new List<string>();

				for (int i = 1; i < windowsFilterList.Length; i = i + 2)
				{
					fileNameExtensions.Add(windowsFilterList[i]);
				}

				dlg.FilterIndex = fileNameExtensions.Count;

				for (int i = 0; i < fileNameExtensions.Count; i++)
				{
					if (Encoder.Normalize(fileNameExtensions[i]) == "" + PathHelper.GetExtension(this.fileName))
					{
						dlg.FilterIndex = (i + 1);
						break;
					}
				}
			}

			if (dlg.ShowDialog() == true)
			{
				string contents;
				// A failed read returns before the editor text or the path changes.
				try
				{
					contents = File.ReadAllText(dlg.FileName, this.localEncoding);
				}
				catch (Exception ex)
				{
					Logger.Write("Script open error! "+ex.Message);
					return;
				}
				AvalonTextEditor.Text = contents;
				this.fileName = dlg.FileName;

				Logger.Write("Script opened ("+this.fileName+")");
				if (Opened != null) Opened(this, EventArgs.Empty);
			}
		}
		private void buttonSearch_Click(object sender, RoutedEventArgs e)
		{
		    GeometrySerializer.StartSearch(this.AvalonTextEditor, "Search");
		}

		/// <summary>The edited text as a value of the property's type.</summary>
		internal static object ConvertValue(string text, System.Type type, int key1, int key2)
		{
			// Convert.ChangeType throws if the text cannot become the given type.
			return System.Convert.ChangeType(text, type);
		}

		internal static float ReadRed(ref System.Windows.Media.Color color, int key1, int key2)
		{
			// ScR gives red as a float in scRGB, where 1.0 is full intensity, rather than the byte
			// R.
			return color.ScR;
		}

		/// <summary>The file the editor saves to (see FilePath).</summary>
		public void SetSourcePath(string path)
		{
			this.FilePath = path;
		}

		/// <summary>The file the editor saves to (see FilePath).</summary>
		public void SetSource(string path)
		{
			// Does the same as SetSourcePath.
			this.FilePath = path;
		}
	}
}
