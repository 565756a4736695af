/*
 * Handles the main window's file-dialog menu commands, branching on which document dockingManager
 * reports as active. The save handler opens a chosen file through LoadDocument when the active
 * document is none, documentContent2 or previewDocument. For documentContent it writes
 * codeEditor's text as UTF-8, then refreshes commandRunner or commandRegistry depending on the
 * type stored in codeEditor.Tag. For TemplateHelper it writes secondaryEditor's text. The
 * recent-file and help-link handlers store a menu item's Tag in activeScript and hand it to
 * RefreshViews; page setup edits dialogService settings and then toggles measurementView.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace Geometry {
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window {

		private void OnSaveFileClick2(object sender, RoutedEventArgs e) {

			SaveFileDialog dialog = new SaveFileDialog();
			if(dockingManager.ActiveDocument == null || dockingManager.ActiveDocument == documentContent2 || dockingManager.ActiveDocument == previewDocument) {
				dialog.Filter = StringDecoder.DecodeString5(1434660658);
				string text = localizer.GetString(StringDecoder.DecryptString2(687115382));
				// Each extra filter entry is appended only when the localized text differs from
				// the string it is compared against; otherwise the base filter stays as set.
				if(text != StringDecoder.DecryptString(1890623939)) {
					dialog.Filter = dialog.Filter + StringDecoder.ResolveString(1017064857) + text + StringDecoder.DecryptString(1890623613) + StringDecoder.DecodeString6(224053917);
				}
				text = localizer.GetString(StringDecoder.Decrypt(957506399));
				if(text != StringDecoder.DecryptString2(687115337)) {
					dialog.Filter = dialog.Filter + StringDecoder.DecodeString4(1467999093) + text + StringDecoder.DecryptString2(687115723) + StringDecoder.DecodeString3(1540053241);
				}
				// Although this is a save dialog, the selected path is passed to LoadDocument, and
				// nothing is written here.
				if(dialog.ShowDialog() == true) {
					LoadDocument(dialog.FileName);
				}
				return;
			}

			if(dockingManager.ActiveDocument == documentContent) {
				isBusy2 = false;
				dialog.Filter = StringDecoder.DecodeString3(1540053242);
				// If Tag is neither type, InitialDirectory is left unset and the dialog picks its
				// own start folder.
				if(codeEditor.Tag is ScriptPage) dialog.InitialDirectory = commandRunner.GetRootPath();
				if(codeEditor.Tag is ScriptDocument2) dialog.InitialDirectory = commandRegistry.GetWatchPath();
				if(dialog.ShowDialog() != true) return;

				ScriptPage page = codeEditor.Tag as ScriptPage;
				if(page != null) {
					File.WriteAllText(dialog.FileName, codeEditor.Text, Encoding.UTF8);
					// Reloading the directory and rebuilding the menu lets the newly written file
					// appear as a ScriptPage before the title lookup below.
					commandRunner.LoadFromDirectory();
					BuildMenuTree();
					// The title changes only for a page whose Source equals the chosen path; with
					// no match it stays unchanged, and with several matches the last one wins.
					foreach(ScriptPage item in commandRunner) {
						if(item.Source() == dialog.FileName) {
							documentContent.Title = localizer.GetString(StringDecoder.DecodeString4(1467999092)) + StringDecoder.DecodeString4(1467999091) + item.GetFileExtension();
						}
					}
				}

				if(codeEditor.Tag is ScriptDocument2) {
					File.WriteAllText(dialog.FileName, codeEditor.Text, Encoding.UTF8);
					ThreadHelper.Wait(1000000);
					ScriptDocument2 script = commandRegistry.AddScript(dialog.FileName);
					// When AddScript returns null, the file stays written but Tag, title and
					// compileOutput keep their previous values.
					if(script != null) {
						codeEditor.Tag = script;
						documentContent.Title = localizer.GetString(StringDecoder.DecodeString5(1434660659)) + StringDecoder.DecodeString5(1434660652) + script.Name;
						compileOutput.FilePath = script.Path;
					}
				}
				return;
			}

			if(dockingManager.ActiveDocument == TemplateHelper) {
				isCompiling = false;
				if(secondaryEditor.Tag != null) {
					// Tag is cast to string, so this branch requires secondaryEditor.Tag to hold a
					// string path whenever it is non-null.
					dialog.Filter = StringDecoder.Decrypt(957506393) + PathHelper2.GetExtension((string)secondaryEditor.Tag) + StringDecoder.DecodeString5(1434660653) + PathHelper2.GetExtension((string)secondaryEditor.Tag);
				}
				if(dialog.ShowDialog() == true) {
					// Unlike the script branch, this uses the encoding from AppInfo.GetEncoding
					// instead of UTF-8.
					File.WriteAllText(dialog.FileName, secondaryEditor.Text, AppInfo.GetEncoding());
				}
			}
		}

		private void OnOpenFileClick2(object sender, RoutedEventArgs e) {
			SaveFileDialog dialog = new SaveFileDialog();
			// Acts only when no document is active or the active one is documentContent2 or
			// previewDocument; otherwise it returns without showing a dialog.
			if(dockingManager.ActiveDocument != null && dockingManager.ActiveDocument != documentContent2 && dockingManager.ActiveDocument != previewDocument) {
				return;
			}
			dialog.Filter = StringDecoder.DecodeString3(1540053243);
			dialog.InitialDirectory = AppInfo.GetDataDirectory() + StringDecoder.ResolveString(1017064859);
			string text = localizer.GetString(StringDecoder.DecryptString(1890623937));
			if(text != StringDecoder.DecodeString5(1434660654)) {
				dialog.Filter = dialog.Filter.Replace(StringDecoder.DecodeString2(1906432934), text).Replace(StringDecoder.DecodeString5(1434660485), StringDecoder.DecodeString4(1467999096));
			}
			if(dialog.ShowDialog() == true) {
				dialogService.Save(dialog.FileName);
			}
		}

		private void OnRecentFileClick(object sender, RoutedEventArgs e) {
			// The sender must be a MenuItem whose Tag is a string, or the casts throw.
			string name = (string)((MenuItem)sender).Tag;
			ListEditorWindow.ApplyTheme(name, 1001, 976);
			activeScript.SetValue(StringDecoder.DecodeString5(1434660675), name);
			RefreshViews(name);
		}

		private void OnHelpLinkClick(object sender, RoutedEventArgs e) {

			string name = (string)((MenuItem)sender).Tag;
			NavigationHelper.Navigate(new Uri(name, UriKind.RelativeOrAbsolute), 591, 548);
			activeScript.SetValue(StringDecoder.ResolveString(1017064858), name);
			RefreshViews(name);
		}

		/// <summary>
		/// Each view is updated only when it is non-null, so views that were never created are
		/// skipped.
		/// </summary>
		private void RefreshViews(string name) {
			if(documentModel2 != null)
				documentModel2.ApplyTheme(name);
			if(RoutedEventBinder != null)
				RoutedEventBinder.HighlightMatches(name);
			if(bookmarkPanel != null)
				bookmarkPanel.ApplyTheme(name);
		}

		private void OnPageSetupClick(object sender, RoutedEventArgs e) {
			ConfigWindow window = new ConfigWindow();
			window.SetModel(dialogService);
			window.ItemList.Height = 150;
			// Top is derived from the window's own Height plus 30, not from the owner's position.
			window.Top = window.Height + 30;
			window.SetAllowResize(false);
			window.ShowDialog();
			// Measurement input is enabled only while the configured unit is Millimeter.
			measurementView.Enabled(dialogService.GetUnit() == TORVITRO.GraphicsUnit.Millimeter);
		}

	}

}
