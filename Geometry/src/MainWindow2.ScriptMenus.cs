/*
 * Main-window handlers that clear a busy flag and a marker character from the document title, and
 * reload the output panel from a file or from the editor text. Menus are rebuilt from the script
 * list after entries with equal module names are removed, and a helper finds where the first
 * separator sits in a menu.
 */
namespace Geometry
{
    public partial class MainWindow2 : System.Windows.Window, System.Windows.Markup.IComponentConnector
    {
        void RemoveDirtyMark(object sender, System.EventArgs e)
        {
            this.isBusy = false;
            if (ShapeFileImporter.MatchesAffix(documentPane.Title, StringDecoder.DecryptString3(871139852), 110, 85))
            {
                // Only the last character is cut off, and only when the title passes the affix
                // check above.
                documentPane.Title = documentPane.Title.Substring(0, documentPane.Title.Length - 1);
            }
        }

        void ShowOptionsDialog(object sender, System.Windows.RoutedEventArgs e)
        {
            var dialog = new CountrySelectionWindow(outputPanel2);
            dialog.ShowDialog();
            // ShowDialog blocks until the dialog closes, so visibility states are reapplied after
            // any changes made in it.
            if (dockManager != null)
            {
                dockManager.ApplyVisibilityStates();
            }
        }

        void PrintOutput(object sender, System.Windows.RoutedEventArgs e)
        {
            {
                // The output is re-tokenized only if the file exists, but the layout is
                // reinitialized either way.
                if(ViewportController.FileExists(dockHost.GetFilePath(), 196, 150))
                {
                    outputPanel2.Tokenize(CameraController.ReadTextFile(dockHost.GetFilePath(), AppPaths.GetEncoding(), 576, 629));
                }
                InitializeLayout(true);
            }
        }

        void UpdateOutputFromEditor(object sender, System.EventArgs e)
		{
            outputPanel2.Tokenize(FontPopup.GetEditorText(editor, 302, 310));

            // The editor text goes through Tokenize and comes back from GetOutput before
            // OnFileOpened runs with null arguments.
            ImageBinder.SetEditorText(editor, outputPanel2.GetOutput(), 754, 716);
            OnFileOpened(null, null);
        }

        void RebuildEntryList()
        {
            // Only the leading MenuItem entries are removed; the items from the first non-MenuItem
            // onward stay.
            while (importMenuItem4.Items[0] is System.Windows.Controls.MenuItem)
            {
                importMenuItem4.Items.RemoveAt(0);
            }
            importMenuItem5.Items.Clear();
            importMenuItem7.Items.Clear();

            // After a match, both indices are reset and the scan restarts. For names A, B, A, the
            // match at i=0, j=2 removes the later A, leaving A, B.
            for (int i = 0; i < drawingSettings.Count; i++)
            {
                for (int j = 0; j < drawingSettings.Count; j++)
                {
                    if (i == j)
                    {
                        continue;
                    }
                    if (PolylineVisual3D.StringEquals(drawingSettings[i].ModuleName(), drawingSettings[j].ModuleName(), 408, 498))
                    {
                        drawingSettings.RemoveAt(j);
                        i = -1;
                        j = -1;
                        break;
                    }
                }
            }

            foreach (ScriptHost2 script in drawingSettings)
            {
                NotifyFileCreated(script);
            }


        }

        void OnFileChanged(object sender, System.IO.FileSystemEventArgs e)
        {

        }

        /// <summary>
        /// Counts the items before the first Separator, so items Item, Item, Separator give 2; a
        /// menu with no separator also gives 0.
        /// </summary>
        int GetSeparatorIndex(System.Windows.Controls.MenuItem menuItem)
        {
            int count = 0;
            for (int i = 0; i < menuItem.Items.Count; i++)
            {
                if (menuItem.Items[i] is System.Windows.Controls.Separator)
                {
                    return count;
                }
                count++;
            }
            return 0;
        }
    }
}
