/*
 * Rebuilds the script menus when a watched script file changes. OnWatchedFolderChanged detaches
 * the items after the scripts menu's separator and looks up the changed script by its full path.
 * It then reloads the script and files a label submenu with a description entry into up to three
 * menus: the scripts menu when the script is loaded, the dynamic menu when it is valid, and the
 * group menu whenever the script is found. Each touched menu is reordered by header text through
 * BuildDeduplicatedMenu, and the separator and detached items are put back at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace Geometry
{
    public partial class MainWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector
    {
        private void OnWatchedFolderChanged(Object sender, System.IO.FileSystemEventArgs e)
        {
            int insertIndex = CountMenuItemsBeforeSeparator(scriptsMenu);
            MenuItem trailingItems = new MenuItem();
            // Peels MenuItems off the end until a non-MenuItem entry is reached. Insert(0) keeps
            // their order, so [A, B, separator, X, Y] leaves [A, B, separator] and trailingItems
            // holds [X, Y].
            while (scriptsMenu.Items[scriptsMenu.Items.Count - 1] is MenuItem)
            {
                MenuItem lastItem = (MenuItem)scriptsMenu.Items[scriptsMenu.Items.Count - 1];
                scriptsMenu.Items.Remove(lastItem);
                trailingItems.Items.Insert(0, lastItem);
            }
            scriptsMenu.Items.RemoveAt(scriptsMenu.Items.Count - 1);
            ScriptDocument2 script = commandRegistry.FindScriptByPath(e.FullPath);
            // An unknown path skips every menu update, and only the separator and trailing items
            // are restored.
            if (script != null)
            {
                script.Reload();
                string label = script.ReadLabel();
                string description = script.ReadDescription();
                if (script.IsLoaded)
                {
                    MenuItem scriptItems = new MenuItem();
                    for (int i = 0; i < scriptsMenu.Items.Count; i++)
                    {
                        if (!(scriptsMenu.Items[i] is MenuItem))
                        {
                            break;
                        }
                        // The i-- and the loop's i++ cancel out, so each pass reads the slot that
                        // Remove has just shifted into. In effect the leading MenuItems move to
                        // scriptItems in order until a non-MenuItem or the end is reached.
                        MenuItem movedItem = (MenuItem)scriptsMenu.Items[i--];
                        scriptsMenu.Items.Remove(movedItem);
                        scriptItems.Items.Add(movedItem);
                    }
                    MenuItem labelMenu = null;
                    foreach (object item in scriptItems.Items)
                    {
                        // The label submenu is matched by exact, case-sensitive equality of the
                        // header string.
                        if (item is MenuItem && (string)((MenuItem)item).Header == label)
                        {
                            labelMenu = (MenuItem)item;
                            break;
                        }
                    }
                    if ((object)labelMenu == null)
                    {
                        labelMenu = new MenuItem();
                        labelMenu.Header = label;
                        // Insert throws if insertIndex, counted before the menu was taken apart,
                        // is above scriptItems' current count.
                        scriptItems.Items.Insert(insertIndex, labelMenu);
                    }
                    MenuItem scriptMenuItem = null;
                    // A new entry is added only when no child's header equals the description. New
                    // entries use the description as their header.
                    foreach (MenuItem item in labelMenu.Items)
                    {
                        if ((string)item.Header == description)
                        {
                            scriptMenuItem = item;
                            break;
                        }
                    }
                    if ((object)scriptMenuItem == null)
                    {
                        scriptMenuItem = new MenuItem();
                        scriptMenuItem.Header = description;
                        // Tag carries the script object along with the new entry.
                        scriptMenuItem.Tag = script;
                        labelMenu.Items.Add(scriptMenuItem);
                        scriptMenuItem.Click += new RoutedEventHandler(this.OnCloseTabClick);
                    }
                    // The sorted copy of the collected items goes back through MoveFirstItemToTop.
                    // Then each top-level submenu has its own children sorted and handed back
                    // through AppendFirstItemBack.
                    MoveFirstItemToTop(BuildDeduplicatedMenu(scriptItems), scriptsMenu);
                    foreach (MenuItem item in scriptsMenu.Items)
                    {
                        AppendFirstItemBack(BuildDeduplicatedMenu(item), item);
                    }
                }
                if (script.IsValid())
                {
                    MenuItem dynamicItems = new MenuItem();
                    // These are the same search-or-create steps as above, applied to the dynamic
                    // menu through a scratch container.
                    AppendFirstItemBack(dynamicMenu, dynamicItems);
                    MenuItem labelMenu = null;
                    foreach (object item in dynamicItems.Items)
                    {
                        if (item is MenuItem && (string)((MenuItem)item).Header == label)
                        {
                            labelMenu = (MenuItem)item;
                            break;
                        }
                    }
                    if ((object)labelMenu == null)
                    {
                        labelMenu = new MenuItem();
                        labelMenu.Header = label;
                        dynamicItems.Items.Add(labelMenu);
                    }
                    MenuItem runMenuItem = null;
                    foreach (MenuItem item in labelMenu.Items)
                    {
                        if ((string)item.Header == description)
                        {
                            runMenuItem = item;
                            break;
                        }
                    }
                    if ((object)runMenuItem == null)
                    {
                        runMenuItem = new MenuItem();
                        runMenuItem.Header = description;
                        runMenuItem.Tag = script;
                        labelMenu.Items.Add(runMenuItem);
                        // Entries here are wired to OnRunScriptClick, while the scripts-menu
                        // entries above use OnCloseTabClick.
                        runMenuItem.Click += new RoutedEventHandler(this.OnRunScriptClick);
                    }
                    AppendFirstItemBack(BuildDeduplicatedMenu(dynamicItems), dynamicMenu);
                }
                // Runs for every found script, whatever IsLoaded and IsValid report, so each found
                // script gets a group-menu entry.
                MenuItem groupItems = new MenuItem();
                AppendFirstItemBack(groupMenu, groupItems);
                MenuItem groupLabelMenu = null;
                foreach (object item in groupItems.Items)
                {
                    if (item is MenuItem && (string)((MenuItem)item).Header == label)
                    {
                        groupLabelMenu = (MenuItem)item;
                        break;
                    }
                }
                if ((object)groupLabelMenu == null)
                {
                    groupLabelMenu = new MenuItem();
                    groupLabelMenu.Header = label;
                    groupItems.Items.Add(groupLabelMenu);
                }
                MenuItem groupMenuItem = null;
                foreach (MenuItem item in groupLabelMenu.Items)
                {
                    if ((string)item.Header == description)
                    {
                        groupMenuItem = item;
                        break;
                    }
                }
                if ((object)groupMenuItem == null)
                {
                    groupMenuItem = new MenuItem();
                    groupMenuItem.Header = description;
                    groupMenuItem.Tag = script;
                    groupLabelMenu.Items.Add(groupMenuItem);
                    // Group entries are wired to OnScriptMenuClick.
                    groupMenuItem.Click += new RoutedEventHandler(this.OnScriptMenuClick);
                }
                AppendFirstItemBack(BuildDeduplicatedMenu(groupItems), groupMenu);
                foreach (MenuItem item in groupMenu.Items)
                {
                    AppendFirstItemBack(BuildDeduplicatedMenu(item), item);
                }
            }
            scriptsMenu.Items.Add(new Separator());
            // Re-adds the detached items after the fresh separator, taking index 0 each time so
            // their original order is kept.
            while (trailingItems.Items.Count > 0)
            {
                MenuItem firstItem = (MenuItem)trailingItems.Items[0];
                trailingItems.Items.Remove(firstItem);
                scriptsMenu.Items.Add(firstItem);
            }
            // Collapses the dynamic menu whenever it ends up with no entries.
            dynamicMenu.Visibility = dynamicMenu.Items.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        }
        /// <summary>
        /// Moves every child of menu into a new MenuItem ordered by header text, returns it, and
        /// leaves menu empty. Each header in the sorted list moves the first remaining child with
        /// that text, so children with equal headers each move once and keep their relative order:
        /// headers b, a, b give a, b, b. Every child must be a MenuItem with a non-null Header.
        /// </summary>
        private MenuItem BuildDeduplicatedMenu(MenuItem menu)
        {
            List<string> headers = new List<string>();
            int index;
            foreach (MenuItem item in menu.Items)
            {
                headers.Add(item.Header.ToString());
            }
            // List.Sort uses the default culture-aware string comparison, not ordinal order.
            headers.Sort();
            MenuItem sortedMenu = new MenuItem();
            foreach (string header in headers)
            {
                for (index = 0; index < menu.Items.Count; index++)
                {
                    MenuItem candidate = (MenuItem)menu.Items[index];
                    if (candidate.Header.ToString() == header)
                    {
                        // Removing the child before adding it keeps each item under one parent at
                        // a time, which WPF requires of elements in an items collection.
                        menu.Items.RemoveAt(index);
                        sortedMenu.Items.Add(candidate);
                        break;
                    }
                }
            }
            return sortedMenu;
        }
    }
}
