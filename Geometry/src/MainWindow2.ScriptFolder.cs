/*
 * Rebuilds the script entries in three menus when a watched script file changes: importMenuItem4
 * (selection), importMenuItem5 (open, only for enabled scripts) and importMenuItem7 (edit). Each
 * menu is taken apart into detached holder MenuItems, the script's group (header = display name)
 * and entry (header = description) are found or created, and the result is sorted with
 * SortMenuItems and handed back to the menu. In importMenuItem4 the items after the last separator
 * are set aside first and appended again at the end.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace Geometry
{
    public partial class MainWindow2
    {
        /// <summary>
        /// Runs for each file event; if the path does not match a known script, the menus are
        /// rebuilt exactly as they were.
        /// </summary>
        private void OnScriptFileChanged(object sender, FileSystemEventArgs e)
        {

            int mnu;
            MenuItem mni;

            // Taken before anything is moved, so it is the separator's original position; it is
            // used later as the insert index inside mniler.
            mnu = GetSeparatorIndex(importMenuItem4);

            MenuItem mnisabit = new MenuItem();
            // Pulls the trailing items below the separator into mnisabit, inserting at 0 to keep
            // their order: trailing [A, B] removes B, then A, leaving mnisabit as [A, B].
            while (importMenuItem4.Items[importMenuItem4.Items.Count - 1] is MenuItem)
            {
                mni = (MenuItem)importMenuItem4.Items[importMenuItem4.Items.Count - 1];
                importMenuItem4.Items.Remove(mni);
                mnisabit.Items.Insert(0, mni);
            }
            // Removes the separator that stopped the loop; the later foreach casts every remaining
            // child to MenuItem and would throw on a Separator.
            importMenuItem4.Items.RemoveAt(importMenuItem4.Items.Count - 1);

            // Reload and the two Refresh calls run before the lookups, so the headers matched
            // below are the script's current name and description.
            ScriptHost2 script = drawingSettings.FindScript(e.FullPath);
            if (script != null)
            {
                script.Reload();
                string name = script.RefreshDisplayName();
                string description = script.RefreshDescription();

                if (script.IsLoaded())
                {
                    MenuItem mniler = new MenuItem();
                    // This moves the script groups above the separator into a detached holder. The
                    // separator was taken out above, so the loop takes every remaining item.
                    while (importMenuItem4.Items.Count > 0 && importMenuItem4.Items[0] is MenuItem)
                    {
                        mni = (MenuItem)importMenuItem4.Items[0];
                        importMenuItem4.Items.Remove(mni);
                        mniler.Items.Add(mni);
                    }

                    MenuItem mnigrup = null;
                    foreach (object item in mniler.Items)
                    {
                        if (item is MenuItem && (string)((MenuItem)item).Header == name)
                        {
                            mnigrup = (MenuItem)item;
                            break;
                        }
                    }
                    if (mnigrup == null)
                    {
                        mnigrup = new MenuItem();
                        mnigrup.Header = name;
                        // mniler holds only the groups that stood above the separator, so index
                        // mnu places a new group after them.
                        mniler.Items.Insert(mnu, mnigrup);
                    }

                    mni = null;
                    foreach (MenuItem item in mnigrup.Items)
                    {
                        if ((string)item.Header == description)
                        {
                            mni = item;
                            break;
                        }
                    }
                    // An existing entry with the same description is kept as is, so its Tag and
                    // Click handler stay from when it was first added and repeated events add no
                    // duplicates.
                    if (mni == null)
                    {
                        // Tag ve Header atamalari
                        mni = new MenuItem();
                        mni.Header = description;
                        mni.Tag = script;
                        mnigrup.Items.Add(mni);
                        mni.Click += OnItemSelected;
                    }

                    // sıralama
                    MoveLastItemToFront(SortMenuItems(mniler), importMenuItem4);
                    // Sorts the entries inside every group, not just the group list.
                    foreach (MenuItem item in importMenuItem4.Items)
                    {
                        MoveFirstItemToEnd(SortMenuItems(item), item);
                    }
                }

                // Enabled scripts get an open entry; unlike the selection menu, groups here are
                // appended and only the group level is sorted.
                if (script.ReadEnabledFlag())
                {
                    MenuItem mniac = new MenuItem();
                    MoveFirstItemToEnd(importMenuItem5, mniac);

                    MenuItem mnigrup = null;
                    foreach (object item in mniac.Items)
                    {
                        if (item is MenuItem && (string)((MenuItem)item).Header == name)
                        {
                            mnigrup = (MenuItem)item;
                            break;
                        }
                    }
                    if (mnigrup == null)
                    {
                        mnigrup = new MenuItem();
                        mnigrup.Header = name;
                        mniac.Items.Add(mnigrup);
                    }

                    mni = null;
                    foreach (MenuItem item in mnigrup.Items)
                    {
                        if ((string)item.Header == description)
                        {
                            mni = item;
                            break;
                        }
                    }
                    if (mni == null)
                    {
                        // Tag ve Header atamalari
                        mni = new MenuItem();
                        mni.Header = description;
                        mni.Tag = script;
                        mnigrup.Items.Add(mni);
                        mni.Click += OnOpenItemClick;
                    }

                    // sıralama
                    MoveFirstItemToEnd(SortMenuItems(mniac), importMenuItem5);
                }

                // The edit entry is added for every found script, whatever its loaded or enabled
                // state.
                MenuItem mnie = new MenuItem();
                MoveFirstItemToEnd(importMenuItem7, mnie);

                MenuItem mnir = null, mnio = null;

                foreach (object item in mnie.Items)
                {
                    if (item is MenuItem && (string)((MenuItem)item).Header == name)
                    {
                        mnir = (MenuItem)item;
                        break;
                    }
                }
                if (mnir == null)
                {
                    mnir = new MenuItem();
                    mnir.Header = name;
                    mnie.Items.Add(mnir);
                }

                foreach (MenuItem item in mnir.Items)
                {
                    if ((string)item.Header == description)
                    {
                        mnio = item;
                        break;
                    }
                }
                if (mnio == null)
                {
                    // Tag ve Header atamalari
                    mnio = new MenuItem();
                    mnio.Header = description;
                    mnio.Tag = script;
                    mnir.Items.Add(mnio);
                    mnio.Click += OnEditItemClick;
                }

                // sıralama
                MoveFirstItemToEnd(SortMenuItems(mnie), importMenuItem7);
                foreach (MenuItem item in importMenuItem7.Items)
                {
                    MoveFirstItemToEnd(SortMenuItems(item), item);
                }
            }

            // Restores the separator below the groups, then appends the set-aside items in their
            // original order.
            importMenuItem4.Items.Add(new Separator());
            while (mnisabit.Items.Count > 0)
            {
                mni = (MenuItem)mnisabit.Items[0];
                mnisabit.Items.Remove(mni);
                importMenuItem4.Items.Add(mni);
            }

            // Hides the open menu while it has no entries.
            importMenuItem5.Visibility = importMenuItem5.Items.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Returns a new holder with menu's children in ascending Header order, using the default
        /// string comparer: headers "b", "a" come back as "a", "b". Every child is cast to
        /// MenuItem, so a Separator in menu throws.
        /// </summary>
        private MenuItem SortMenuItems(MenuItem menu)
        {
            List<string> headers = new List<string>();

            foreach (MenuItem mni in menu.Items)
            {
                headers.Add(mni.Header.ToString());
            }

            // sıralama
            headers.Sort();

            MenuItem sorted = new MenuItem();

            foreach (string header in headers)
            {
                // Each sorted header takes the first remaining child with that text, so duplicate
                // headers move one child apiece and menu ends up with none of its children.
                for (int mn = 0; mn < menu.Items.Count; mn++)
                {
                    MenuItem mni = (MenuItem)menu.Items[mn];

                    if (mni.Header.ToString() == header)
                    {
                        // bulundu ve menu ekleme
                        menu.Items.RemoveAt(mn);
                        sorted.Items.Add(mni);
                        break;
                    }
                }
            }

            return sorted;
        }
    }
}
