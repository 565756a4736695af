/*
 * A script console control that builds its toolbar handlers and a code editor in the constructor.
 * When code is executed in the editor, OnExecute runs it against the script supplied through
 * SetScript and writes the output, syntax error and status flags back into the execution
 * arguments. The button tooltips are refreshed by a handler registered with
 * DocumentManager.Instance.AddSaved.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using ICSharpCode.AvalonEdit.Rendering;
using TORVITRO;
using TORVITRO.Script;

namespace Geometry
{
	public partial class ScriptWindow:System.Windows.Controls.UserControl
	{
		private LockHelper editor;
		private TORVITRO.Script.Script script;
		/// <summary>
		/// Call this before any code is executed, because OnExecute reads the script's Exception,
		/// Processed and Error members without a null check.
		/// </summary>
		public void SetScript(TORVITRO.Script.Script value)
		{
			script=value;
			
		}
		public ScriptWindow ()
		{
			InitializeComponent();
			DocumentManager.Instance.AddSaved(new EventHandler(UpdateToolTips));
			BindButtons();
			CreateEditor();
		}
		
		void UpdateToolTips(object sender,EventArgs e)
		{
		   RunButton.ToolTip=DocumentManager.Instance.GetResource(StringDecoder.DecodeString(1390533295));
		   StopButton.ToolTip=DocumentManager.Instance.GetResource(StringDecoder.DecryptString(428063423));
		   WrapButton.ToolTip=DocumentManager.Instance.GetResource(StringDecoder.DecryptString2(920047062));
		}
		
		void BindButtons()
		{
		    RunButton.Click+=new RoutedEventHandler(OnRunClick);
		     StopButton.Click+=new RoutedEventHandler(OnStopClick); 
		    WrapButton.Click+=new RoutedEventHandler(OnWrapClick);
		}
		
		void CreateEditor()
		{
			editor=new LockHelper();
			editor.TextWrapping = System.Windows.TextWrapping.NoWrap;
			// The editor is created in code and placed in row 1 of MainGrid.
			Grid.SetRow(editor, 1);
			MainGrid.Children.Add(editor);
			this.editor.SetDefaultText(StringDecoder.DecodeString3(1596658738));
			editor.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
			this.editor.HorizontalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Visible;
			
			
			// The editor starts out showing the same text it was given as its default.
			editor.Text =StringDecoder.DecodeString3(1596658738);
			   editor.AddExecuteHandler(new ExecutionHandler(this.OnExecute)); 
			this.editor.FontFamily=new System.Windows.Media.FontFamily(StringDecoder.DecryptString3(871139967));
		       this.editor.FontSize = 10.5;
		}
		
		void OnExecute(object sender ,IntWriter e)
		{
			object result=SvgImporter.ExecuteScript(this.script,e.Code, 303, 305);
			// A non-null result becomes the output text. A null result from a script that is not
			// marked processed gets a fixed message instead, and otherwise the output is left
			// untouched.
			if (result!=null)
			{
				e.Output=ChangeNotifyingCollection.ItemToString(result, 65, 59);
			}
			else
			{
				 if (!ApplicationHelpers.IsProcessed(this.script, 291, 268))
				 {
					e.Output = StringDecoder.DecodeString4(978986911);
				 }
			}

			// On a script error, this output replaces any set above. It is built from the
			// exception's two syntax-error coordinates and its message.
			if (RenderBridge.HasScriptError(this.script, 110, 104))
			{
			    e.SyntaxError = StrokeGeometry.GetScriptException(this.script, 786, 854);

			    e.Output = StringDecoder.DecodeString4(978986427) + ChartModel.GetSyntaxErrorCoordinate(StrokeGeometry.GetScriptException(this.script, 801, 869), 309, 304) + StringDecoder.DecodeString2(417595644) + ChartModel.GetSyntaxErrorCoordinate(StrokeGeometry.GetScriptException(this.script, 217, 157), 290, 292) + StringDecoder.DecodeString3(1596658739) + this.script.Exception.Message;
			}

			// These are copied last so they reflect the script's state after execution, whichever
			// branch ran.
			e.Processed=this.script.Processed;
			e.Error=this.script.Error;
		}
		 
		void OnWrapClick(object sender,RoutedEventArgs e)
		{
		     // Any value other than Wrap, including WrapWithOverflow, switches the editor to Wrap.
		     if (this.editor.TextWrapping==System.Windows.TextWrapping.Wrap)
		     {
			 	this.editor.TextWrapping = System.Windows.TextWrapping.NoWrap;
			 }
			 else
			 {
			    this.editor.TextWrapping = System.Windows.TextWrapping.Wrap;
			 }
		}
		void OnStopClick(object sender, RoutedEventArgs e)
		{
		    editor.Stop();
		}
		
		void OnRunClick(object sender, RoutedEventArgs e)
		{
		    editor.Run();
		}

		[System.Security.SecuritySafeCritical]
		static ScriptWindow()
		{
			StringDecoder.Initialize();
		}

		internal static double GetSizeY(ref System.Windows.Media.Media3D.Rect3D rect, int key1, int key2)
		{
			return rect.SizeY;
		}

		internal static int GetLength(string text, int key1, int key2)
		{
			return text.Length;
		}
	}
}
