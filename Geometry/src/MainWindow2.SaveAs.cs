/*
 * Handles the window's save, export, open-recent, open-link and print-settings commands.
 * SaveDocument and ExportDocument branch on which docked document is active and act only after the
 * user confirms a SaveFileDialog. OpenRecentFile and OpenLink record the chosen name in
 * settingsStore, then OpenPath passes it to each of three components that currently exist.
 * ShowPrintSettings shows layerManager in a read-only property dialog and then updates the output
 * panel's unit flag.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace Geometry
{
	public partial class MainWindow2
	{
		/// <summary>
		/// The active docked document selects one of three branches, and each branch ends the
		/// method, so only one of them runs. A null active document is handled as a drawing
		/// document.
		/// </summary>
		private void SaveDocument(object pSender, RoutedEventArgs pArgs)
		{
			SaveFileDialog lDialog = new SaveFileDialog();

			// drawing documents
			if (dockingManager.ActiveDocument == null || dockingManager.ActiveDocument == documentPanel || dockingManager.ActiveDocument == documentContent)
			{
				BranchGenerator.ConfigureFileDialog(lDialog, StringDecoder.DecryptString4(1188681313), 680, 667);
				string lText = localizer.GetText(StringDecoder.DecodeString2(417595880));
				// The filter text is rewritten only when the localizer returns something other
				// than the compared value; otherwise the filter stays as first configured.
				if (lText != StringDecoder.DecodeString3(1596659549))
				{
					BranchGenerator.ConfigureFileDialog(lDialog, lDialog.Filter.Replace(StringDecoder.DecryptString3(871140072), lText).Replace(StringDecoder.DecodeString3(1596659404), StringDecoder.DecodeString(1390533436)), 155, 168);
				}
				lText = localizer.GetText(StringDecoder.DecodeString4(978986695));
				if (lText != StringDecoder.DecodeString2(417595883))
				{
					BranchGenerator.ConfigureFileDialog(lDialog, lDialog.Filter.Replace(StringDecoder.DecryptString2(920046719), lText).Replace(StringDecoder.DecodeString2(417595463), StringDecoder.DecodeText(1401823026)), 612, 599);
				}
				// Nothing is written in this branch; ChangeDocument receives the path only when
				// the dialog returns true.
				if (lDialog.ShowDialog() == true)
				{
					ChangeDocument(lDialog.FileName);
				}
				return;
			}

			// script editor
			if (dockingManager.ActiveDocument == documentPane)
			{
				// isBusy is cleared before the dialog opens, so it stays false even if the user
				// cancels.
				isBusy = false;
				BranchGenerator.ConfigureFileDialog(lDialog, StringDecoder.DecodeText(1401823027), 75, 120);
				if (codeEditor.Tag is ScriptHost)
				{
					BranchGenerator.ConfigureFileDialog(lDialog, editorHost.GetFolderPath(), 166, 146);
				}
				if (codeEditor.Tag is ScriptHost2)
				{
					BranchGenerator.ConfigureFileDialog(lDialog, drawingSettings.FolderPath(), 430, 410);
				}
				if (lDialog.ShowDialog() != true)
				{
					return;
				}

				ScriptHost lScript = codeEditor.Tag as ScriptHost;
				if (lScript != null)
				{
					// After the write, the folder is reloaded and the menus rebuilt, so the pane
					// title can be taken from the host whose ScriptPath matches the saved file
					// name.
					File.WriteAllText(lDialog.FileName, codeEditor.Text, Encoding.UTF8);
					editorHost.LoadFolder();
					BuildMenus();
					foreach (ScriptHost lHost in editorHost)
					{
						if (lHost.ScriptPath() == lDialog.FileName)
						{
							documentPane.Title = localizer.GetText(StringDecoder.DecryptString2(920046718)) + StringDecoder.DecryptString2(920046713) + lHost.GetDescription();
						}
					}
				}

				if (codeEditor.Tag is ScriptHost2)
				{
					File.WriteAllText(lDialog.FileName, codeEditor.Text, Encoding.UTF8);
					// The pause runs between the write and the GetOrAddScript lookup of the same
					// path.
					DispatcherPump.SleepFor(1000000);
					ScriptHost2 lModule = drawingSettings.GetOrAddScript(lDialog.FileName);
					// If no module comes back, the file stays written, but the editor tag, pane
					// title and editorSettings path keep their old values.
					if (lModule == null)
					{
						return;
					}
					codeEditor.Tag = lModule;
					documentPane.Title = localizer.GetText(StringDecoder.DecryptString4(1188681312)) + StringDecoder.DecryptString4(1188681632) + lModule.ModuleName();
					editorSettings.FilePath = lModule.FilePath();
				}
				return;
			}

			// text editor
			if (dockingManager.ActiveDocument == dockedPanel)
			{
				// isDirty4 is cleared before the dialog opens, so it stays false even if the save
				// is cancelled.
				isDirty4 = false;
				if (editor.Tag != null)
				{
					// The filter is built from editor.Tag only when Tag is set, and the cast
					// requires that value to be a string.
					lDialog.Filter = StringDecoder.DecodeString4(978986828) + StringExtensions2.SanitizeTail((string)editor.Tag) + StringDecoder.DecryptString4(1188681315) + StringExtensions2.SanitizeTail((string)editor.Tag);
				}
				if (lDialog.ShowDialog() == true)
				{
					// Uses the application's text encoding, unlike the script branch, which always
					// writes UTF-8.
					File.WriteAllText(lDialog.FileName, editor.Text, AppEnvironment.TextEncoding());
				}
			}
		}

		private void ExportDocument(object pSender, RoutedEventArgs pArgs)
		{
			SaveFileDialog lDialog = new SaveFileDialog();
			// Export is allowed only for the same three cases as the drawing branch of
			// SaveDocument; any other active document returns before a dialog is shown.
			if (dockingManager.ActiveDocument != null && dockingManager.ActiveDocument != documentPanel && dockingManager.ActiveDocument != documentContent)
			{
				return;
			}

			BranchGenerator.ConfigureFileDialog(lDialog, StringDecoder.DecodeText(1401823028), 6, 53);
			BranchGenerator.ConfigureFileDialog(lDialog, AppEnvironment.DataFolder() + StringDecoder.DecryptString3(871140061), 1005, 985);
			string lText = localizer.GetText(StringDecoder.DecodeString3(1596659551));
			if (lText != StringDecoder.DecryptString4(1188681314))
			{
				lDialog.Filter = lDialog.Filter.Replace(StringDecoder.DecryptString(428063191), lText).Replace(StringDecoder.DecryptString4(1188681630), StringDecoder.DecryptString2(920046706));
			}
			if (lDialog.ShowDialog() == true)
			{
				layerManager.ExportTo(lDialog.FileName);
			}
		}

		private void OpenRecentFile(object pSender, RoutedEventArgs pArgs)
		{
			// The sender must be a MenuItem whose Tag holds a string; any other sender or Tag type
			// makes the cast throw.
			string lName = (string)((MenuItem)pSender).Tag;
			RulerEntry.ApplyTheme(lName, 354, 293);
			settingsStore.SetValue(StringDecoder.DecryptString4(1188681328), lName);
			OpenPath(lName);
		}

		private void OpenLink(object pSender, RoutedEventArgs pArgs)
		{
			string lName = (string)((MenuItem)pSender).Tag;
			ToolpathGenerator.ApplyTheme(new Uri(lName, UriKind.RelativeOrAbsolute), 435, 439);
			settingsStore.SetValue(StringDecoder.DecryptString3(871140078), lName);
			OpenPath(lName);
		}

		private void OpenPath(string pName)
		{
			if (documentContext != null)
			{
				documentContext.ApplyColorScheme(pName);
			}
			if (scriptList != null)
			{
				scriptList.ApplyTextColor(pName);
			}
			if (contentHost != null)
			{
				// Each component is called only when it is non-null, so OpenPath can run before
				// some of them exist.
				contentHost.PopulateTree(pName);
			}
		}

		private void ShowPrintSettings(object pSender, RoutedEventArgs pArgs)
		{
			DialogWindow lDialog = new DialogWindow();
			lDialog.SetSource(layerManager);
			lDialog.propertyGrid.LabelWidth = 150d;
			RegistryMeshList.ApplyDimension(lDialog, lDialog.Width + 30d, 816, 893);
			// Editing is disabled, and ShowDialog blocks until the dialog closes, so the units
			// read below are the current ones.
			lDialog.SetAllowEdit(false);
			lDialog.ShowDialog();
			// Metric units are set exactly when the units are Millimeter; any other unit passes
			// false.
			outputPanel2.SetMetricUnits(layerManager.GetUnits() == TORVITRO.GraphicsUnit.Millimeter);
		}
	}
}
