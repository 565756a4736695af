/*
 * Restores the window's docking layout when the window loads and then brings up the rest of the
 * window's state in a fixed order. The layout is read from a file in the data directory if that
 * file exists and is not empty; otherwise `TryRestoreLayout` is used. After that come the content,
 * menus, folder and collections that fill `layerManager`, `moduleLoader`, `activeTab`,
 * `activePreview`, `exportService` and `importService`. Each step has its own try/catch, so a
 * failure is written to `FileLogger` and the later steps still run. A one-second `DispatcherTimer`
 * is started last.
 */
namespace Geometry
{
    using System;
    using System.IO;
    using System.Windows;
    using System.Windows.Threading;

    public partial class MainWindow2
    {
        /// <summary>
        /// Runs as the window's loaded handler and returns nothing; results show up only as
        /// assigned fields, the docking manager's layout and log entries.
        /// </summary>
        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            // The restoring flag is cleared before any layout work starts.
            AppPaths.SetRestoring(false);
            // Builds the full path of the layout file inside the data directory returned by
            // `AppPaths.GetDataDirectory`.
            string path = PageEnumerator.JoinText(AppPaths.GetDataDirectory(), StringDecoder.DecodeString2(417595789), 0x74, 0x7c);
            try
            {
                try
                {
                    // There are three outcomes: a file that exists with a length above zero is
                    // restored into `dockingManager`, while a missing file or one of length 0 goes
                    // to `TryRestoreLayout` instead.
                    if (ViewportController.FileExists(path, 0x12e, 380))
                    {
                        FileInfo info = new FileInfo(path);
                        if (ScrollingTextList.GetFileLength(info, 0x158, 0x148) > 0L)
                        {
                            PathBuilder3.RestoreDockLayout(this.dockingManager, path, 0x35e, 0x344);
                        }
                        else
                        {
                            this.TryRestoreLayout();
                        }
                    }
                    else
                    {
                        this.TryRestoreLayout();
                    }
                }
                catch
                {
                    // Any exception from the existence check, the length read or the restore also
                    // falls back to `TryRestoreLayout`, so a layout file that cannot be read does
                    // not stop loading.
                    this.TryRestoreLayout();
                }
            }
            finally
            {
                // The saving flag is cleared whether the restore succeeded, fell back or threw.
                AppPaths.SetSaving(false);
            }
            try
            {
                // Applied only after the restore attempt above, so it works on whichever layout
                // ended up in place.
                this.ApplyLayout();
            }
            catch (Exception exception)
            {
                // The log line joins a decoded prefix with the exception's message, and the same
                // pattern is used by the catches that follow.
                object[] args = new object[] { PageEnumerator.JoinText(StringDecoder.DecryptString4(1188681287), AxisBuffer.GetExceptionMessage(exception, 917, 0x3e9), 0x358, 0x350) };
                FileLogger.Write(args);
            }
            try
            {
                this.LoadLocalizedContent();
            }
            catch (Exception exception2)
            {
                object[] objArray2 = new object[] { PageEnumerator.JoinText(StringDecoder.DecodeString2(417595788), AxisBuffer.GetExceptionMessage(exception2, 965, 953), 0x10, 0x18) };
                FileLogger.Write(objArray2);
            }
            try
            {
                this.BuildWindowMenu();
            }
            catch (Exception exception3)
            {
                object[] objArray3 = new object[] { PageEnumerator.JoinText(StringDecoder.DecodeString(1390533395), AxisBuffer.GetExceptionMessage(exception3, 0x165, 0x119), 0x126, 0x12e) };
                FileLogger.Write(objArray3);
            }
            try
            {
                this.editorHost.LoadFolder();
            }
            catch (Exception exception4)
            {
                object[] objArray4 = new object[] { PageEnumerator.JoinText(StringDecoder.DecodeString2(417595791), AxisBuffer.GetExceptionMessage(exception4, 0x3ff, 899), 0x5e, 0x56) };
                FileLogger.Write(objArray4);
            }
            try
            {
                this.BuildMenus();
            }
            catch (Exception exception5)
            {
                object[] objArray5 = new object[] { PageEnumerator.JoinText(StringDecoder.DecodeString4(978986671), AxisBuffer.GetExceptionMessage(exception5, 0x389, 0x3f5), 0x20e, 0x206) };
                FileLogger.Write(objArray5);
            }
            try
            {
                // The field is assigned before `Load` runs, so if `Load` throws, the field still
                // holds the new collection.
                this.layerManager = new SettingsCollection();
                this.layerManager.Load();
            }
            catch (Exception exception6)
            {
                object[] objArray6 = new object[] { PageEnumerator.JoinText(StringDecoder.DecodeString3(1596659506), AxisBuffer.GetExceptionMessage(exception6, 0x5c, 0x20), 0x3f2, 0x3fa) };
                FileLogger.Write(objArray6);
            }
            try
            {
                // This entry is logged before the module entries are loaded, which marks the start
                // of that step in the log.
                object[] objArray9 = new object[] { StringDecoder.DecodeString2(417595790) };
                FileLogger.Write(objArray9);
                this.moduleLoader = new EntityList();
                this.moduleLoader.LoadEntries();
                // `activeTab` is only assigned after `LoadEntries` returns; if either earlier call
                // throws, it keeps its previous value.
                this.activeTab = this.moduleLoader.FindByName(StringDecoder.DecodeString3(1596659218));
            }
            catch (Exception exception7)
            {
                object[] objArray7 = new object[] { PageEnumerator.JoinText(StringDecoder.DecodeString3(1596659507), AxisBuffer.GetExceptionMessage(exception7, 0xbf, 0xc3), 0x234, 0x23c) };
                FileLogger.Write(objArray7);
            }
            try
            {
                // Like `layerManager`, the field is set before loading, so a failed `Load` leaves
                // a fresh instance in place.
                this.activePreview = new CacheStore();
                this.activePreview.Load();
            }
            catch (Exception exception8)
            {
                object[] objArray8 = new object[] { PageEnumerator.JoinText(StringDecoder.ResolveCachedString(1265196714), AxisBuffer.GetExceptionMessage(exception8, 779, 887), 42, 34) };
                FileLogger.Write(objArray8);
            }
            try
            {
                this.exportService = new SectionCollection();
                this.exportService.LoadSections();
            }
            catch (Exception exception9)
            {
                object[] objArray10 = new object[] { PageEnumerator.JoinText(StringDecoder.DecodeString2(417595777), AxisBuffer.GetExceptionMessage(exception9, 167, 219), 0x238, 560) };
                FileLogger.Write(objArray10);
            }
            try
            {
                this.importService = new ProfileCollection();
                this.importService.LoadProfiles();
            }
            catch (Exception exception10)
            {
                // These two catches build the message by plain string concatenation of the prefix
                // and `Message`, not through `JoinText`.
                object[] objArray11 = new object[] { StringDecoder.DecryptString4(1188681286) + exception10.Message };
                FileLogger.Write(objArray11);
            }
            try
            {
                this.LoadSyntaxHighlighting();
            }
            catch (Exception exception11)
            {
                object[] objArray12 = new object[] { StringDecoder.DecodeString3(1596659508) + exception11.Message };
                FileLogger.Write(objArray12);
            }
            // Created and started only after every initialization step above has run or been
            // logged, and it ticks once per second.
            this.refreshTimer = new DispatcherTimer();
            this.refreshTimer.Interval = new TimeSpan(0, 0, 1);
            this.refreshTimer.Tick += new EventHandler(this.OnWindowLoaded);
            this.refreshTimer.Start();
        }
    }
}
