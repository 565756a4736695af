/*
 * Runs when the main window finishes loading. It clears the suspended flag and restores the
 * docking layout from a file in the settings folder, falling back to RestoreLayoutSafely when that
 * file is missing, empty or fails to restore. It then clears the layout-loading flag and runs a
 * chain of setup steps, each in its own try/catch so that one failure is logged and the rest still
 * run. It ends by starting a one-second refresh timer.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Threading;

namespace Geometry
{
    public partial class MainWindow
    {
        private void OnWindowLoaded2(object sender, RoutedEventArgs e)
        {
            AppInfo.SetSuspended(false);
            // The path is a plain concatenation of the settings folder and the decoded name, with
            // no separator added here.
            string layoutPath = AppInfo.GetSettingsFolder() + StringDecoder.DecryptString2(687115371);

            try
            {
                try
                {
                    if (File.Exists(layoutPath))
                    {
                        FileInfo layoutFile = new FileInfo(layoutPath);
                        // A zero-length layout file takes the same fallback as a missing one.
                        if (layoutFile.Length > 0L)
                        {
                            dockingManager.RestoreLayout(layoutPath);
                        }
                        else
                        {
                            RestoreLayoutSafely();
                        }
                    }
                    else
                    {
                        RestoreLayoutSafely();
                    }
                }
                catch
                {
                    // Any exception from the existence check, the file length or RestoreLayout
                    // lands here, but an exception thrown by RestoreLayoutSafely itself leaves the
                    // method.
                    RestoreLayoutSafely();
                }
            }
            finally
            {
                // The finally block clears the layout-loading flag even when that fallback throws,
                // so the flag is not left set.
                AppInfo.SetLayoutLoading(false);
            }

            try
            {
                ApplyLayout();
            }
            catch (Exception ex)
            {
                Logger2.Log(new object[] { StringDecoder.DecodeString5(1434660680) + ex.ToString() });
            }

            try
            {
                ApplyLocalizedText();
            }
            catch (Exception ex)
            {
                Logger2.Log(new object[] { StringDecoder.DecryptString2(687115370) + ex.ToString() });
            }

            try
            {
                BuildWindowMenu();
            }
            catch (Exception ex)
            {
                Logger2.Log(new object[] { StringDecoder.DecodeString6(224054000) + ex.ToString() });
            }

            try
            {
                commandRunner.LoadFromDirectory();
            }
            catch (Exception ex)
            {
                Logger2.Log(new object[] { StringDecoder.DecryptString2(687115373) + ex.ToString() });
            }

            try
            {
                BuildMenuTree();
            }
            catch (Exception ex)
            {
                Logger2.Log(new object[] { StringDecoder.Decrypt(957506427) + ex.ToString() });
            }

            try
            {
                // The field is assigned before Load runs, so if Load throws, the field still holds
                // the new instance in whatever state Load reached.
                activeLogin = new ThemeList();
                activeLogin.Load();
            }
            catch (Exception ex)
            {
                Logger2.Log(new object[] { StringDecoder.DecryptString(1890623967) + ex.ToString() });
            }

            try
            {
                // This entry is logged before the reload starts, so it appears even when the
                // reload then fails.
                Logger2.Log(new object[] { StringDecoder.DecryptString2(687115372) });
                debugSession = new ItemCollection2();
                debugSession.Reload();
            }
            catch (Exception ex)
            {
                Logger2.Log(new object[] { StringDecoder.DecryptString2(687115375) + ex.ToString() });
            }

            try
            {
                documentState = new PageCache();
                documentState.Load();
            }
            catch (Exception ex)
            {
                Logger2.Log(new object[] { StringDecoder.DecodeString5(1434660681) + ex.ToString() });
            }

            try
            {
                activeDebugger = new ProfileList();
                activeDebugger.LoadAll();
            }
            catch (Exception ex)
            {
                Logger2.Log(new object[] { StringDecoder.Decrypt(957506426) + ex.ToString() });
            }

            try
            {
                fileState = new Catalog();
                fileState.Load();
            }
            catch (Exception ex)
            {
                // This handler and the next log only ex.Message, so their entries carry no stack
                // trace.
                Logger2.Log(new object[] { StringDecoder.DecryptString(1890623964) + ex.Message });
            }

            try
            {
                RegisterHighlightings();
            }
            catch (Exception ex)
            {
                Logger2.Log(new object[] { StringDecoder.DecryptString2(687115374) + ex.Message });
            }

            // The timer is set up last and outside any try, so OnRefreshTick first fires about one
            // second after all the loads above. Being a DispatcherTimer, it ticks on the window's
            // dispatcher thread.
            refreshTimer = new DispatcherTimer();
            refreshTimer.Interval = new TimeSpan(0, 0, 1);
            refreshTimer.Tick += new EventHandler(OnRefreshTick);
            refreshTimer.Start();
        }
    }
}
