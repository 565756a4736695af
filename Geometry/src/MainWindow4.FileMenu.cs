/*
 * Runs the main window's file and window menus: one menu item per dockable pane to show or hide
 * it, creating a new drawing or resetting the page layout, opening drawings or script files, and
 * saving whichever document is active. ShowLayoutDialog does the shared reset for New and Layout:
 * it offers to save unsaved work, rebuilds the drawing's settings, layers and page, and optionally
 * loads a template. Opening a script stores its path in the code editor's Tag, and saving the
 * output panel writes back to that same path.
 */
namespace Geometry
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media.Media3D;
	using AvalonDock;

	public partial class MainWindow4 : System.Windows.Window, System.Windows.Markup.IComponentConnector
	{
		private void BuildWindowMenu()
		{
			MenuItem menuItem;
			// Each item is tagged with its pane, so the click handler and UpdateWindowMenuChecks
			// can find the pane from the item and the item from the pane.
			foreach ( DockableContent content in this.dockingManager.DockableContents )
			{
				menuItem = new MenuItem { Header = content.Title, IsChecked = content.State != DockableContentState.Hidden, Tag = content };
				menuItem.Click += this.OnWindowMenuItemClick;
				this.deleteMenu.Items.Add(menuItem);
			}
		}

		private void OnWindowMenuItemClick(object sender, System.Windows.RoutedEventArgs e)
		{
			MenuItem menuItem = ( MenuItem ) sender;
			DockableContent content = ( DockableContent ) menuItem.Tag;
			if ( content.State == DockableContentState.Hidden )
			{
				content.Show(this.dockingManager);
			}
			else
			{
				content.Hide();
			}

			// The check is read back from the pane's state after the toggle, not flipped, so the
			// menu follows the pane's actual state.
			menuItem.IsChecked = ( content.State != DockableContentState.Hidden );
		}

		private void UpdateWindowMenuChecks(object sender, System.Windows.RoutedEventArgs e)
		{
			// Only the item whose Tag is the sender pane is updated; items for other panes are
			// skipped.
			foreach ( MenuItem menuItem in this.deleteMenu.Items )
			{
				if ( menuItem.Tag != sender )
				{
					continue;
				}

				if ( sender is DockableContent )
				{
					menuItem.IsChecked = ( ( ( DockableContent ) sender ).State != DockableContentState.Hidden );
				}
				else
				{
					if ( sender is DocumentContent )
					{
						menuItem.IsChecked = ( ( ( DocumentContent ) sender ).Visibility != System.Windows.Visibility.Visible );
					}
				}
			}
		}

		private void OnExitClick(object sender, System.Windows.RoutedEventArgs e)
		{
			this.Close();
		}

		private void OnNewClick(object sender, System.Windows.RoutedEventArgs e)
		{
			this.ShowLayoutDialog(true);
		}

		private void OnLayoutClick(object sender, System.Windows.RoutedEventArgs e)
		{
			this.ShowLayoutDialog(false, true);
			// The layout dialog can change page settings, so the model is redrawn afterwards.
			this.model.Refresh();
		}

		/// <summary>
		/// Undo is switched off for the whole reset and switched on again only once the new drawing
		/// is built, so none of these steps run while it is enabled.
		/// </summary>
		private void ShowLayoutDialog(bool offerTemplates, bool layoutOnly = false)
		{
			List<string> templates;
			ListDialogWindow dialog;
			ResetView2();
			this.undoManager.SetEnabled(false);
			if ( this.changeTracker.IsModified() )
			{
				if ( MessageBox.Show(
					this.documentManager.GetText(StringDecoder.DecodeString2(673209732)).Replace(
						StringDecoder.DecodeString2(673209455), 
						PathHelper.GetFileName(this.changeTracker.GetFilePath())), 
					this.Title, 
					MessageBoxButton.YesNo, 
					MessageBoxImage.Question) == MessageBoxResult.Yes )
				{
					// The save runs before the drawing is reset, so a Yes answer keeps the current
					// work. A No answer drops the unsaved changes. The drawing is activated first, as
					// the save handler saves the active document, which may be a script.
					this.documentPane.Activate();
					this.OnSaveFileClick(this.runMenuItem, new System.Windows.RoutedEventArgs());
				}
			}

			// A layout-only reset switches the active drawing, while New binds one; SetKeepLayout
			// below gets the opposite of this same flag.
			if ( layoutOnly )
			{
				SwitchActiveDrawing();
			}
			else
			{
				BindActiveDrawing();
			}

			this.changeTracker.SetNew(true);
			// Each setting comes from a stored preference, with the second argument used as the
			// fallback value.
			this.changeTracker.SetUnit(( TORVITRO.GraphicsUnit ) this.appController.GetInt(StringDecoder.ResolveString2(2082973956), 1));
			this.changeTracker.SetDefaultSize(FontFactory.Api.GetDouble(StringDecoder.DecodeString3(1419167593), 0.0));
			this.changeTracker.SetDefaultFont(FontFactory.Api.GetString(StringDecoder.ResolveString(1296867246), StringDecoder.DecodeString3(1419167300)));
			this.changeTracker.SetDefaultPath(FontFactory.Api.GetString(StringDecoder.ResolveString3(1195819783), AppPaths.GetAppDirectory() + StringDecoder.ResolveString3(1195819782)));
			this.changeTracker.SetKeepLayout(!layoutOnly);
			LayoutBase.ResetDefaults();
			this.changeTracker.SetFileName(StringDecoder.DecodeString2(673209530));
			this.changeTracker.SetIsNew(true);
			UpdateTitle(StringDecoder.ResolveString(1296867048));
			this.activeDocument.ResetLayers();
			// After ResetLayers the first layer becomes current, which needs the reset to leave at
			// least one layer; the same holds for the node's items below.
			this.activeDocument.SetCurrentLayer(this.activeDocument.GetLayers()[0]);
			this.activeNode.Reset();
			this.activeNode.SetCurrentItem(this.activeNode.GetItems()[0]);
			this.activeDocument.GetLayout().GetPage().SetOrigin(new System.Windows.Media.Media3D.Point3D(0.0, 0.0, 0.0));
			// Page width and height fall back to 297 and 210 scaled by CurveMath.UnitScale when no
			// stored values exist.
			this.activeDocument.GetLayout().GetPage().SetBounds(
				0.0, 
				0.0, 
				this.appController.GetDouble(StringDecoder.ResolveString3(1195819785), 297.0 * CurveMath.UnitScale), 
				this.appController.GetDouble(StringDecoder.DecodeString(1266591623), 210.0 * CurveMath.UnitScale));
			this.activeDocument.Invalidate();
			this.undoManager.SetEnabled(true);
			if ( this.documentPanel != null )
			{
				this.documentPanel.SetPlaying(true);
			}

			this.drawingPages.Refresh();
			if ( this.modelPages != null )
			{
				this.modelPages.Refresh();
			}

			// Cleared after the rebuild and refresh, so the reset itself does not count as an
			// unsaved change.
			this.changeTracker.SetModified(false);
			this.documentPane.Activate();
			if ( offerTemplates )
			{
				templates = FileHelper.GetFiles(AppPaths.GetAppDirectory() + StringDecoder.DecodeString5(1122166347), StringDecoder.DecodeString5(1122166356));
				if ( templates.Count > 0 )
				{
					dialog = new ListDialogWindow();
					// The first list entry is an extra choice ahead of the templates, so list
					// index i maps to templates[i - 1]; for example, selecting index 2 loads
					// templates[1], and index 0 loads nothing.
					dialog.itemList.Items.Add(new ListBoxItem { Content = this.documentManager.GetText(StringDecoder.Decode(1825513742)) });
					foreach ( string template in templates )
					{
						dialog.itemList.Items.Add(new ListBoxItem { Content = PathHelper.GetDisplayName(template) });
					}

					dialog.messageText.Text = this.documentManager.GetText(StringDecoder.ResolveString2(2082974075));
					dialog.itemList.SelectedIndex = 0;
					bool? result = dialog.ShowDialog();
					if ( result == true )
					{
						if ( dialog.itemList.SelectedIndex > 0 )
						{
							string selected = templates[dialog.itemList.SelectedIndex - 1];
							this.changeTracker.LoadTemplate(selected, this.pageIndex);
						}

						// Set again after any template load, so the drawing is again marked new
						// with the default file name whatever the load left behind.
						this.changeTracker.SetIsNew(true);
						this.changeTracker.SetFileName(StringDecoder.DecodeString2(673209530));
						UpdateTitle(StringDecoder.ResolveString2(2082973737));
					}
				}
			}

			// Runs last, so the script interface gets the draft as it stands after any template
			// load.
			this.cadScriptInterface.Draft = this.changeTracker.GetDraft();
		}

		private void OnOpenFileClick(object sender, System.Windows.RoutedEventArgs e)
		{
			var dialog = new Microsoft.Win32.OpenFileDialog();
			dialog.Filter = string.Concat(
				StringDecoder.ResolveString2(2082974074), 
				this.documentManager.GetText(StringDecoder.DecodeString5(1122166357)), 
				StringDecoder.DecodeString5(1122166358));
			string text = this.documentManager.GetText(StringDecoder.ResolveString(1296867245));
			// A localized label replaces its fixed placeholder in the filter only when the lookup
			// returns something other than the compared value.
			if ( text != StringDecoder.DecodeString(1266591622) ) 
			{
				dialog.Filter = dialog.Filter.Replace(StringDecoder.ResolveString3(1195819784), text).Replace(StringDecoder.DecodeString(1266591263), StringDecoder.DecodeString2(673209735));
			}

			text = this.documentManager.GetText(StringDecoder.ResolveString2(2082974073));
			if ( text != StringDecoder.ResolveString(1296867244) )
			{
				dialog.Filter = dialog.Filter.Replace(StringDecoder.DecodeString5(1122166359), text).Replace(StringDecoder.ResolveString(1296866824), StringDecoder.DecodeString3(1419167592));
			}

			if ( dialog.ShowDialog() == true )
			{
				// One extension opens as a drawing, three others load into the code editor, and
				// any other file is ignored.
				if ( PathHelper.GetExtension(dialog.FileName) == StringDecoder.DecodeString(1266591621) ) 
				{
					this.OpenDocument(dialog.FileName);
					return;
				}

				if ( PathHelper.GetExtension(dialog.FileName) == StringDecoder.ResolveString2(2082974072) 
					|| PathHelper.GetExtension(dialog.FileName) == StringDecoder.ResolveString3(1195819787) 
					|| PathHelper.GetExtension(dialog.FileName) == StringDecoder.Decode(1825513741) ) 
				{
					this.consoleView.SetSourcePath(dialog.FileName);
					// The TextChanged handler is detached while the file text is loaded, so
					// OnFileChanged does not run for the load itself.
					this.codeEditor.TextChanged -= this.OnFileChanged;
					this.codeEditor.Text = File.ReadAllText(dialog.FileName, AppPaths.GetEncoding());
					this.codeEditor.TextChanged += this.OnFileChanged;
					// The path kept here is where OnSaveFileClick writes the editor text when the
					// output panel is active.
					this.codeEditor.Tag = dialog.FileName;
					this.codeEditor.ShowLineNumbers = true;
					this.outputPanel.Show(this.dockingManager);
					this.outputPanel.Title = PathHelper.GetTitle(dialog.FileName);
					this.outputPanel.Activate();
					this.LayoutExtensions.Analyze(this.codeEditor.Text);
				}
			}
		}

		private void OnSaveFileClick(object sender, System.Windows.RoutedEventArgs e)
		{
			string path;
			// No active document, the document pane or the drawing content all count as the
			// drawing being active.
			if ( this.dockingManager.ActiveDocument == null 
				|| this.dockingManager.ActiveDocument == this.documentPane 
				|| this.dockingManager.ActiveDocument == this.documentContent )
			{
				// An untitled drawing goes to OnSaveFileClicked; a drawing that already has a path
				// is written there through ApplyFileName.
				if ( this.changeTracker.IsUntitled() )
				{
					this.OnSaveFileClicked(sender, e);
				}
				else
				{
					this.ApplyFileName(this.changeTracker.GetFilePath());
				}

				return;
			}
			else
			{
				if ( this.dockingManager.ActiveDocument == this.documentContent2 )
				{
					this.isDirty2 = false;
					// The script text is written only when the editor's Tag holds a DocumentPane2,
					// whose path is the target.
					if ( this.scriptEditor.Tag is DocumentPane2 )
					{
						File.WriteAllText(( ( DocumentPane2 ) this.scriptEditor.Tag ).GetFilePath(), this.scriptEditor.Text);
					}
				}
				else
				{
					if ( this.dockingManager.ActiveDocument == this.outputPanel )
					{
						this.isDrawingLocked = false;
						// This is the path OnOpenFileClick stored in the code editor's Tag.
						path = ( string ) this.codeEditor.Tag;
						File.WriteAllText(path, this.codeEditor.Text);
					}
				}
			}
		}
	}
}
