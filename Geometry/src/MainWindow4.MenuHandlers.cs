/*
 * Menu click handlers for the main window. Saving depends on which docking pane is active, with
 * one branch for the main document, one for the script editor and one for the output pane's code
 * editor. Each branch sets up a SaveFileDialog, shows it modally and acts only when ShowDialog
 * returns true. The recent-file and help-link handlers store the clicked menu item's tag through
 * appController and hand it to RefreshPanels. The options handler shows an overlay window modally
 * and then updates a flag from the tracker's unit.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace Geometry
{
	public partial class MainWindow4 : Window, System.Windows.Markup.IComponentConnector
	{
		void OnSaveFileClicked(object sender, RoutedEventArgs e)
		{
			var dialog = new SaveFileDialog();

			// A null active document also takes this branch, so saving still works when nothing
			// has focus. The branch returns at its end, so the later branches never run for it.
			if (this.dockingManager.ActiveDocument == null
				|| this.dockingManager.ActiveDocument == this.documentPane
				|| this.dockingManager.ActiveDocument == this.documentContent)
			{
				Dialogs2.SetDialogString(dialog, StringDecoder.Decode(1825513740), 729, 700);
				string text = this.documentManager.GetString(StringDecoder.ResolveString(1296867245));
				// Each of the two lookups extends the dialog's current string only when
				// MatchesName accepts the looked-up text. Otherwise the dialog keeps its base
				// string.
				if (Drill2.MatchesName(text, StringDecoder.DecodeString(1266591622), 57, 30))
				{
					Dialogs2.SetDialogString(dialog, TextFormatter.Combine(TextFormatter.Combine(Document3.GetDialogString(dialog, 679, 764), StringDecoder.ResolveString3(1195819784), text, 186, 210), StringDecoder.DecodeString(1266591263), StringDecoder.DecodeString2(673209735), 716, 676), 1012, 913);
				}
				text = this.documentManager.GetString(StringDecoder.ResolveString2(2082974073));
				if (Drill2.MatchesName(text, StringDecoder.ResolveString(1296867244), 15, 40))
				{
					Dialogs2.SetDialogString(dialog, TextFormatter.Combine(TextFormatter.Combine(Document3.GetDialogString(dialog, 3, 88), StringDecoder.DecodeString5(1122166359), text, 488, 384), StringDecoder.ResolveString(1296866824), StringDecoder.DecodeString3(1419167592), 87, 63), 170, 207);
				}
				bool? result = dialog.ShowDialog();
				if (result == true)
				{
					// A result of false or null means the dialog was cancelled, so ApplyFileName
					// is skipped.
					ApplyFileName(Document3.GetDialogString(dialog, 570, 608));
				}
				return;
			}

			if (this.dockingManager.ActiveDocument == this.documentContent2)
			{
				// The flag is cleared before the dialog opens, so it stays cleared even if the
				// user cancels.
				this.isDirty2 = false;
				Dialogs2.SetDialogString(dialog, StringDecoder.DecodeString3(1419167595), 474, 447);
				// The editor's Tag picks the starting folder: the exporter's directory for a
				// ScriptHost, or the document store's path for a ScriptRunner. Any other tag
				// leaves the dialog's default.
				if (this.scriptEditor.Tag is ScriptHost)
				{
					dialog.InitialDirectory = this.exporter.GetDirectoryPath();
				}
				if (this.scriptEditor.Tag is global::Geometry.ScriptRunner)
				{
					dialog.InitialDirectory = this.documentStore.Path;
				}
				bool? result = dialog.ShowDialog();
				if (result != true)
				{
					return;
				}
				if (this.scriptEditor.Tag is ScriptHost)
				{
					ToolpathBuilder.SaveText(Document3.GetDialogString(dialog, 93, 7), EditorTextAccess.GetText(this.scriptEditor, 267, 344), ScriptHost.ResolveEncoding(969, 899), 708, 698);
					// After writing, the scripts are reloaded and the highlight menu is rebuilt.
					// The reloaded list is then searched for the script whose source path matches
					// the saved name, and the pane title is built from that script's title.
					this.exporter.LoadScripts();
					this.BuildHighlightMenu();
					foreach (ScriptHost script in this.exporter)
					{
						if (MeshBuilder.StringEquals(script.SourcePath(), Document3.GetDialogString(dialog, 278, 332), 672, 651))
						{
							this.documentContent2.Title = SyntaxColorizer.JoinThree(this.documentManager.GetString(StringDecoder.DecodeString5(1122166352)), StringDecoder.DecodeString5(1122166381), script.Title(), 539, 519);
						}
					}
				}
				if (this.scriptEditor.Tag is global::Geometry.ScriptRunner)
				{
					File.WriteAllText(dialog.FileName, this.scriptEditor.Text, Encoding.UTF8);
					Initializer.Wait(1000000);
					// When GetOrAddScript returns a runner, the editor's tag, the pane title and
					// the bookmarks path all move to it. Later saves of this editor then start
					// from the new runner's data.
					var runner = this.documentStore.GetOrAddScript(dialog.FileName);
					if (runner != null)
					{
						this.scriptEditor.Tag = runner;
						this.documentContent2.Title = this.documentManager.GetString(StringDecoder.Decode(1825513739)) + StringDecoder.Decode(1825513738) + runner.ModuleName;
						this.bookmarks.FilePath = runner.Path;
					}
				}
				return;
			}

			if (this.dockingManager.ActiveDocument == this.outputPanel)
			{
				// As in the script branch, the flag is cleared before the dialog can be cancelled.
				this.isDrawingLocked = false;
				if (this.codeEditor.Tag != null)
				{
					// The filter is only built when the tag is set, and the cast requires the tag
					// to be a string. The value PathHelper.GetExtension returns for it appears
					// twice in the filter.
					dialog.Filter = StringDecoder.ResolveString2(2082974079) + PathHelper.GetExtension((string)this.codeEditor.Tag) + StringDecoder.Decode(1825513737) + PathHelper.GetExtension((string)this.codeEditor.Tag);
				}
				bool? result = dialog.ShowDialog();
				if (result == true)
				{
					File.WriteAllText(dialog.FileName, this.codeEditor.Text, AppPaths.GetEncoding());
				}
			}
		}
		void OnOpenFileClicked(object sender, RoutedEventArgs e)
		{
			var dialog = new SaveFileDialog();

			// Any active pane other than the main document returns without opening a dialog. The
			// handler also runs when no document is active.
			if (this.dockingManager.ActiveDocument != null
				&& this.dockingManager.ActiveDocument != this.documentPane
				&& this.dockingManager.ActiveDocument != this.documentContent)
			{
				return;
			}
			Dialogs2.SetDialogString(dialog, StringDecoder.DecodeString3(1419167594), 620, 521);
			dialog.InitialDirectory = AppPaths.GetBaseDirectory() + StringDecoder.ResolveString3(1195819786);
			string text = this.documentManager.GetString(StringDecoder.DecodeString(1266591620));
			if (Drill2.MatchesName(text, StringDecoder.Decode(1825513736), 266, 301))
			{
				// Two replacements rewrite the dialog's current string. The first inserts the
				// looked-up text, and this only happens when MatchesName accepts it.
				dialog.Filter = Document3.GetDialogString(dialog, 630, 557).Replace(StringDecoder.DecodeString4(877434283), text).Replace(StringDecoder.Decode(1825513623), StringDecoder.DecodeString5(1122166356));
			}
			bool? result = dialog.ShowDialog();
			if (result == true)
			{
				// The chosen file name is passed to changeTracker.ExportTo.
				this.changeTracker.ExportTo(dialog.FileName);
			}
		}
		void OnRecentFileClicked(object sender, RoutedEventArgs e)
		{
			// The sender must be a MenuItem whose Tag holds a string, otherwise the casts throw.
			string value = (string)((MenuItem)sender).Tag;
			CameraState.ApplyTheme(value, 570, 638);
			this.appController.SetValue(StringDecoder.Decode(1825513735), value);
			RefreshPanels(value);
		}
		void OnHelpLinkClicked(object sender, RoutedEventArgs e)
		{
			string value = (string)((MenuItem)sender).Tag;
			ShapeExtensions.ApplyTheme(new Uri(value, UriKind.RelativeOrAbsolute), 667, 759);
			this.appController.SetValue(StringDecoder.ResolveString3(1195819789), value);
			RefreshPanels(value);
		}
		/// <summary>
		/// Each panel may be null and is then skipped. The ones that exist all receive the same
		/// value.
		/// </summary>
		void RefreshPanels(string value)
		{
			if (this.errorPanel != null)
			{
				this.errorPanel.ApplyTheme(value);
			}
			if (this.clipboard != null)
			{
				this.clipboard.ApplyHighlight(value);
			}
			if (this.treeHost != null)
			{
				this.treeHost.FilterTree(value);
			}
		}
		void OnOptionsClicked(object sender, RoutedEventArgs e)
		{
			var window = new OverlayWindow();

			window.LoadSource(this.changeTracker);
			window.PageView.Zoom = 150d;
			// The window is widened by 30 beyond its measured width. This happens after the zoom
			// is set to 150.
			BorderHelper.SetWidth(window, ModelView.GetWidth(window, 322, 321) + 30d, 563, 615);
			window.SetShowLabels(false);
			window.ShowDialog();
			// This runs after the modal window closes, so any unit change made there is picked up.
			// IsActive is true only for millimetres.
			this.LayoutExtensions.IsActive = this.changeTracker.GetUnit() == TORVITRO.GraphicsUnit.Millimeter;
		}
	}
}
