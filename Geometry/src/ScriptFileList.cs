/*
 * Keeps a list of script pages loaded from one folder under the application data directory, and
 * hosts a console control that passes each submitted entry to a script object. LoadFromDirectory
 * empties the list, creates the folder if it is absent, and adds a page for each matching file
 * that initializes; all pages share one PythonScript. ScriptEditorView builds its console in code,
 * and OnSubmit turns the script's result, missing expression or exception into the console's
 * banner and flags. SetScript has to run before the first submission, because OnSubmit reads
 * _script.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TORVITRO.Script;

namespace Geometry
{
	public partial class ScriptFileList : List<ScriptPage>
	{
		private PythonScript _pythonScript;

		/// <summary>
		/// Null until LoadFromDirectory runs, then set again on every load.
		/// </summary>
		private string _rootPath;

		public string GetRootPath()
		{
			return _rootPath;
		}

		public ScriptFileList()
		{
			_pythonScript = new PythonScript();
		}

		public ScriptPage FindByName(string name)
		{
			foreach (ScriptPage page in this)
			{
				// String equality here is exact and case-sensitive; the first match wins, and null
				// is returned when nothing matches.
				if (page.GetLanguageName() == name)
				{
					return page;
				}
			}
			return null;
		}

		public void LoadFromDirectory()
		{
			// Clearing first makes a reload replace the list rather than append duplicate pages.
			Clear();
			_rootPath = AppInfo.GetDataDirectory() + StringDecoder.DecryptString2(687116046);
			if (!Directory.Exists(_rootPath))
			{
				Directory.CreateDirectory(_rootPath);
			}
			DirectoryInfo directory = new DirectoryInfo(_rootPath);
			FileInfo[] files = directory.GetFiles(StringDecoder.DecodeString2(1906432131));
			foreach (FileInfo file in files)
			{
				ScriptPage page = new ScriptPage(file.FullName, _pythonScript);
				// Files whose page reports false from Initialize2 are left out without any error.
				if (page.Initialize2())
				{
					Add(page);
				}
			}
		}
	}

	public partial class ScriptEditorView : UserControl
	{
		private ReplTextBox _consoleText;

		private Script _script;

		public void SetScript(Script value)
		{
			_script = value;
		}

		public ScriptEditorView()
		{
			InitializeComponent();
			Localizer.Creator.AddLanguageChanged(new EventHandler(OnLanguageChanged));
			AttachHandlers();
			CreateConsole();
		}

		private void OnLanguageChanged(object sender, EventArgs e)
		{
			runButton.ToolTip = Localizer.Creator.Translate(StringDecoder.Decrypt(957506250));
			stopButton.ToolTip = Localizer.Creator.Translate(StringDecoder.DecodeString5(1434659925));
			wrapButton.ToolTip = Localizer.Creator.Translate(StringDecoder.DecryptString2(687115729));
		}

		private void AttachHandlers()
		{
			runButton.Click += OnRunButtonClick;
			stopButton.Click += OnStopButtonClick;
			wrapButton.Click += OnWrapButtonClick;
		}

		private void CreateConsole()
		{
			_consoleText = new ReplTextBox();
			_consoleText.TextWrapping = TextWrapping.NoWrap;
			// The console goes in row 1 of rootGrid, below whatever the markup places above it.
			Grid.SetRow(_consoleText, 1);
			rootGrid.Children.Add(_consoleText);
			_consoleText.SetPrompt(StringDecoder.DecodeString2(1906432130));
			_consoleText.HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;
			_consoleText.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
			// Starting the text with the prompt string makes the console open showing a ready
			// prompt.
			_consoleText.Text = StringDecoder.DecodeString2(1906432130);
			_consoleText.AddSubmitted(new SubmitEventHandler(OnSubmit));
			_consoleText.FontFamily = new FontFamily(StringDecoder.DecryptString(1890623709));
			_consoleText.FontSize = 10.5;
		}

		private void OnSubmit(object sender, SubmitEventArgs e)
		{
			object result = _script.Expression2(e.Code);
			// A non-null result takes priority; the fallback banner applies only when the script
			// reports no expression.
			if (result != null)
			{
				e.Banner = result.ToString();
			}
			else if (!_script.HasExpression)
			{
				e.Banner = StringDecoder.DecodeString4(1467998771);
			}
			// Checked last, so an exception replaces any banner set above with its line, column
			// and message.
			if (_script.HasException)
			{
				e.SyntaxError = _script.Exception;
				e.Banner = StringDecoder.DecodeString4(1467998226) + _script.Exception.Line + StringDecoder.ResolveString(1017064674) + _script.Exception.Column + StringDecoder.DecodeString2(1906432157) + _script.Exception.Message;
			}
			e.Accepted = _script.Processed;
			e.Continued = _script.Error;
		}

		private void OnWrapButtonClick(object sender, RoutedEventArgs e)
		{
			// Any wrapping value other than Wrap, such as WrapWithOverflow, switches to Wrap.
			if (_consoleText.TextWrapping == TextWrapping.Wrap)
			{
				_consoleText.TextWrapping = TextWrapping.NoWrap;
			}
			else
			{
				_consoleText.TextWrapping = TextWrapping.Wrap;
			}
		}

		private void OnStopButtonClick(object sender, RoutedEventArgs e)
		{
			_consoleText.ClearHistory();
		}

		private void OnRunButtonClick(object sender, RoutedEventArgs e)
		{
			_consoleText.ShowBanner();
		}

		internal static void SetWriteTimeout(System.IO.Ports.SerialPort port, int timeout, int key1, int key2)
		{
			// SerialPort reads this value in milliseconds.
			port.WriteTimeout = timeout;
		}

		internal static Assimp.ManagedAssimp.Mesh GetMesh(Assimp.ManagedAssimp.Scene scene, int index, int key1, int key2)
		{
			return scene.getMesh(index);
		}
	}
}
