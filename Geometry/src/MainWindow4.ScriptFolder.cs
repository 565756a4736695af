/*
 * Responds to a file-system event for a script by refreshing the matching script and filing it,
 * under its category and label, into up to three menus: the export menu when it is loaded, the
 * import menu when it is ready, and the status menu always. Each menu is rebuilt the same way. Its
 * items are moved into a throwaway MenuItem used as a holder, the category and entry are found by
 * header text or created, and the holder's contents are sorted back into the menu. The export menu
 * is split first: its trailing group after the last non-MenuItem is set aside and restored behind
 * a separator at the end, so only the leading group is edited.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace Geometry
{
    public partial class MainWindow4 : Window
    {
        private void OnFolderChanged(object sender, FileSystemEventArgs e)
        {
            // Computed before any items are detached, and used only as the position at which a new
            // category is inserted into the detached leading group.
            int insertIndex = CountMenuItemsBeforeSeparator(attributeExportMenuItem);
            MenuItem trailingItems = new MenuItem();
            // Strips MenuItems off the end until a non-MenuItem is last. Inserting each at index 0
            // keeps their order, so [X, Sep, A, B] leaves [X, Sep] in the menu and [A, B] in
            // trailingItems.
            while (attributeExportMenuItem.Items[attributeExportMenuItem.Items.Count - 1] is MenuItem)
            {
                MenuItem last = (MenuItem)attributeExportMenuItem.Items[attributeExportMenuItem.Items.Count - 1];
                attributeExportMenuItem.Items.Remove(last);
                trailingItems.Items.Insert(0, last);
            }

            // Every Created event for a script carries its module name as the event's Name (ScriptFolder
            // and NotifyScriptCreated), and FindScript looks scripts up by it. When no script
            // matches, the menus are only split and rejoined, with no entries added.
            ScriptRunner script = documentStore.FindScript(e.Name);
            if (script != null)
            {
                script.Refresh();
                string category = script.UpdateTitle();
                string name = script.UpdateLabel();

                // Only a loaded script gets a run entry in the export menu, while the status entry
                // below is added for any found script.
                if (script.IsLoaded)
                {
                    MenuItem scriptItems = new MenuItem();
                    // Takes only the leading run of MenuItems and stops at the first non-MenuItem,
                    // so that item and everything after it stay in the menu.
                    while (attributeExportMenuItem.Items.Count > 0 && attributeExportMenuItem.Items[0] is MenuItem)
                    {
                        MenuItem item = (MenuItem)attributeExportMenuItem.Items[0];
                        attributeExportMenuItem.Items.Remove(item);
                        scriptItems.Items.Add(item);
                    }

                    MenuItem categoryItem = null;
                    foreach (object child in scriptItems.Items)
                    {
                        // The is-check skips non-MenuItem children, and headers are compared as
                        // exact strings, so a category differing only in case gets a second
                        // submenu.
                        if (child is MenuItem && (string)((MenuItem)child).Header == category)
                        {
                            categoryItem = (MenuItem)child;
                            break;
                        }
                    }
                    if (categoryItem == null)
                    {
                        categoryItem = new MenuItem();
                        categoryItem.Header = category;
                        // With insertIndex 2 and a holder of [A, B, C], the new category lands
                        // between B and C before the holder is sorted.
                        scriptItems.Items.Insert(insertIndex, categoryItem);
                    }

                    MenuItem runItem = null;
                    foreach (MenuItem child in categoryItem.Items)
                    {
                        if ((string)child.Header == name)
                        {
                            runItem = child;
                            break;
                        }
                    }
                    // An entry with the same label is reused as it is, so the Click handler is
                    // attached only when the entry is created, and repeated events for one script
                    // neither stack handlers nor duplicate items.
                    if (runItem == null)
                    {
                        runItem = new MenuItem();
                        runItem.Header = name;
                        runItem.Tag = script;
                        categoryItem.Items.Add(runItem);
                        runItem.Click += OnRunScript;
                    }

                    // Sorts the rebuilt group and hands it back to the export menu, then sorts the
                    // entries inside each category submenu the same way.
                    MoveFirstItem(CollectSortedItems(scriptItems), attributeExportMenuItem);
                    foreach (MenuItem child in attributeExportMenuItem.Items)
                    {
                        MoveFirstItemToEnd(CollectSortedItems(child), child);
                    }
                }

                // A ready script gets a close entry. Unlike the export menu, the import menu is
                // emptied completely, and new categories are appended rather than inserted.
                if (script.IsReady())
                {
                    MenuItem importItems = new MenuItem();
                    MoveFirstItemToEnd(attributeImportMenuItem, importItems);

                    MenuItem importCategory = null;
                    foreach (object child in importItems.Items)
                    {
                        if (child is MenuItem && (string)((MenuItem)child).Header == category)
                        {
                            importCategory = (MenuItem)child;
                            break;
                        }
                    }
                    if (importCategory == null)
                    {
                        importCategory = new MenuItem();
                        importCategory.Header = category;
                        importItems.Items.Add(importCategory);
                    }

                    MenuItem closeItem = null;
                    foreach (MenuItem child in importCategory.Items)
                    {
                        if ((string)child.Header == name)
                        {
                            closeItem = child;
                            break;
                        }
                    }
                    if (closeItem == null)
                    {
                        closeItem = new MenuItem();
                        closeItem.Header = name;
                        closeItem.Tag = script;
                        importCategory.Items.Add(closeItem);
                        closeItem.Click += OnCloseScriptClick;
                    }

                    // Only the top level is sorted here, so entries inside import categories keep
                    // the order they were added in.
                    MoveFirstItemToEnd(CollectSortedItems(importItems), attributeImportMenuItem);
                }

                // Runs for every found script, whatever its loaded or ready state, giving it an
                // entry wired to OnMenuItemClick2.
                MenuItem statusItems = new MenuItem();
                MoveFirstItemToEnd(StatusReporter, statusItems);

                MenuItem statusCategory = null;
                foreach (object child in statusItems.Items)
                {
                    if (child is MenuItem && (string)((MenuItem)child).Header == category)
                    {
                        statusCategory = (MenuItem)child;
                        break;
                    }
                }
                if (statusCategory == null)
                {
                    statusCategory = new MenuItem();
                    statusCategory.Header = category;
                    statusItems.Items.Add(statusCategory);
                }

                MenuItem statusItem = null;
                foreach (MenuItem child in statusCategory.Items)
                {
                    if ((string)child.Header == name)
                    {
                        statusItem = child;
                        break;
                    }
                }
                if (statusItem == null)
                {
                    statusItem = new MenuItem();
                    statusItem.Header = name;
                    statusItem.Tag = script;
                    statusCategory.Items.Add(statusItem);
                    statusItem.Click += OnMenuItemClick2;
                }

                MoveFirstItemToEnd(CollectSortedItems(statusItems), StatusReporter);
                foreach (MenuItem child in StatusReporter.Items)
                {
                    MoveFirstItemToEnd(CollectSortedItems(child), child);
                }
            }

            // A Separator is appended, unless one already ends the menu, before the detached
            // trailing items are restored after it in their original order.
            if (attributeExportMenuItem.Items.Count == 0 || !(attributeExportMenuItem.Items[attributeExportMenuItem.Items.Count - 1] is Separator))
            {
                attributeExportMenuItem.Items.Add(new Separator());
            }
            while (trailingItems.Items.Count > 0)
            {
                MenuItem item = (MenuItem)trailingItems.Items[0];
                trailingItems.Items.Remove(item);
                attributeExportMenuItem.Items.Add(item);
            }

            // The import menu stays collapsed until at least one ready script has added a category
            // to it.
            attributeImportMenuItem.Visibility = attributeImportMenuItem.Items.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
