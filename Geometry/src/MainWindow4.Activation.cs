using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace Geometry
{
    public partial class MainWindow4
    {
        private void UpdateRecentFiles(string path)
        {
            if (!Drill2.MatchesName(path, StringDecoder.ResolveString2(2082974034), 934, 910))
                return;

            if (recentFiles2.Contains(path))
                recentFiles2.Remove(path);
            recentFiles2.Insert(0, path);
            while (recentFiles2.Count > 10)
                recentFiles2.RemoveAt(recentFiles2.Count - 1);
            PopulateMenu();
        }

        private void OnLoaded2(object sender, EventArgs e)
        {
            ReloadDocument();
        }

        private void ReloadDocument()
        {
            LicenseDevice device = new LicenseDevice();
            if (device.HasLicenseFile() && device.IsValid())
            {
                DocumentController.SetIndices(device.GetResultCodes().ToArray());
                autoSaveEnabled = true;
                isDirty = false;
                if (DocumentController.ContainsIndex(15))
                {
                    pageIndex = 15;
                    DocumentController.AcquireLock();
                }
                else if (DocumentController.ContainsIndex(16))
                {
                    pageIndex = 16;
                    DocumentController.AcquireLock();
                }
                CodeChecker.Instance.SetCode(pageIndex);
                if (helpFeedbackMenuItem != null)
                    SaveFile();
            }
            else if (autoSaveEnabled && helpFeedbackMenuItem != null)
            {
                autoSaveEnabled = false;
                SaveFile();
            }
        }

        private void SaveFile()
        {
            if (isRecovering)
                return;
            isRecovering = true;

            if (!autoSaveEnabled && pageIndex != 14)
            {
                DocumentController.ReleaseLock();
                if (DocumentController.IsReady() || !DocumentController.IsActive())
                {
                    if (File.Exists(DocumentController.GetLicensePath()))
                    {
                        HardwareInventory inventory = new HardwareInventory();
                        LicenseStore store = new LicenseStore(inventory.GetEntries()[0], StringDecoder.ResolveString2(2082973737));
                        store.Deserialize(File.ReadAllText(DocumentController.GetLicensePath(), Encoding.ASCII));
                        AddPage(store);
                    }

                    if (DocumentController.IsReady() || !DocumentController.IsActive())
                    {
                        MainWindow dialog = new MainWindow();
                        dialog.Title = Convert.ToString(helpFeedbackMenuItem.Header) + StringDecoder.DecodeString3(1419167358) + dialog.Title;
                        dialog.SetPathText(appController.GetString(StringDecoder.DecodeString4(877434248), (object)StringDecoder.ResolveString2(2082973737)));
                        dialog.ShowDialog();
                        appController.SetValue(StringDecoder.DecryptString(65597417), dialog.GetPathText());

                        if (dialog.GetResultCode() == 1)
                        {
                            if (dialog.GetPathText().Length > 0)
                            {
                                HardwareInventory inventory = new HardwareInventory();
                                LicenseStore request = new LicenseStore(inventory.GetEntries()[0], appController.GetString(StringDecoder.DecodeString3(1419167515)));
                                SaveFileDialog saveDialog = new SaveFileDialog();
                                saveDialog.FileName = Environment.GetFolderPath(Environment.SpecialFolder.Desktop)
                                    + StringDecoder.DecodeString2(673209825)
                                    + appController.GetString(StringDecoder.ResolveString2(2082974033))
                                    + StringDecoder.ResolveString2(2082974032);
                                if (saveDialog.ShowDialog() == true)
                                {
                                    try
                                    {
                                        FileHelper.WriteAllText(saveDialog.FileName, request.Serialize());
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Write(new object[] { ex.Message });
                                    }
                                }
                            }
                        }
                        else if (dialog.GetResultCode() == 2 && File.Exists(dialog.GetFilePathText()))
                        {
                            if (File.Exists(DocumentController.GetLicensePath()))
                                File.Delete(DocumentController.GetLicensePath());
                            File.Copy(dialog.GetFilePathText(), DocumentController.GetLicensePath());
                            HardwareInventory inventory = new HardwareInventory();
                            LicenseStore store = new LicenseStore(inventory.GetEntries()[0], StringDecoder.DecodeString(1266591437));
                            store.Deserialize(File.ReadAllText(DocumentController.GetLicensePath(), Encoding.ASCII));
                            AddPage(store);
                        }
                        else if (dialog.GetResultCode() == 4)
                        {
                            pageIndex = 14;
                            CodeChecker.Instance.SetCode(pageIndex);
                        }
                    }
                }
            }

            if (!DocumentController.IsActive())
            {
                switch (pageIndex)
                {
                    case 14:
                        SetMenuState(false);
                        break;
                    case 15:
                        SetEditMode(false);
                        break;
                    case 16:
                        SetViewMode(false);
                        break;
                }
                LockEditor();
            }
            else
            {
                if (!DocumentController.IsReady())
                    helpFeedbackMenuItem.Visibility = Visibility.Collapsed;
                switch (pageIndex)
                {
                    case 14:
                        SetMenuState(true);
                        break;
                    case 15:
                        SetEditMode(true);
                        break;
                    case 16:
                        SetViewMode(true);
                        break;
                }
                if (isBusy)
                    applicationTitle = applicationTitle + StringDecoder.Decode(1825513791) + currentTitle;
            }

            if (changeTracker != null)
            {
                if (changeTracker.GetIsClean())
                    UpdateTitle(StringDecoder.DecodeString2(673209530));
                else
                    UpdateTitle(PathHelper.GetFileName(changeTracker.GetFilePath()));
                changeTracker.SetMaxItems(pageIndex);
            }

            isRecovering = false;
        }

        private void AddPage(LicenseStore store)
        {
            DocumentController.BuildIndices(store.GetNegativeFlags());
            if (appController.GetString(StringDecoder.Decode(1825513480), (object)StringDecoder.DecodeString5(1122166639)) == store.GetLicenseOwner()
                && DocumentController.ContainsIndex(pageIndex))
            {
                DocumentController.AcquireLock();
                DocumentController.ResetReady();
                isDirty = true;
            }
        }

        private void OnSaveMenuClick(object sender, RoutedEventArgs e)
        {
            SaveFile();
        }

        private void SetPreviewVisibility(bool visible)
        {
            Visibility visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            ProgressIndicator.Visibility = visibility;
            plotMenuItem.Visibility = visibility;
            if (pageIndex == 14)
                cameraService.SetPanelExpanded(false);
            else
                cameraService.SetPanelExpanded(visible);
        }

        private void SetMenuState(bool enabled)
        {
            appController.SetValue(StringDecoder.ResolveString(1296867215), (object)16);
            applicationTitle = StringDecoder.ResolveString2(2082974039);
            currentTitle = currentFilter;

            editDeleteMenuItem.Visibility = Visibility.Collapsed;
            undoMenuItem.Visibility = Visibility.Collapsed;
            cutMenuItem2.Visibility = Visibility.Collapsed;
            redoMenuItem2.Visibility = Visibility.Collapsed;
            SettingsSnapshot.Visibility = Visibility.Collapsed;
            pasteMenuItem2.Visibility = Visibility.Collapsed;
            firstSeparator.Visibility = Visibility.Collapsed;
            ProgressIndicator.Visibility = Visibility.Collapsed;
            helpFeedbackMenuItem.Visibility = Visibility.Collapsed;
            plotMenuItem.Visibility = Visibility.Collapsed;
            secondSeparator.Visibility = Visibility.Collapsed;
            viewMenu.Visibility = Visibility.Collapsed;

            if (DialogProvider.Visibility == Visibility.Visible)
                DialogProvider.Close();
            foreach (MenuItem item in deleteMenu.Items)
            {
                if (item.Tag == DialogProvider)
                    item.Visibility = Visibility.Collapsed;
            }

            if (outputPanel.Visibility == Visibility.Visible)
                outputPanel.Close();
            foreach (MenuItem item in deleteMenu.Items)
            {
                if (item.Tag == outputPanel)
                    item.Visibility = Visibility.Collapsed;
            }

            cameraService.HidePanel();
            DocumentController.AcquireLock();
            pageSetupMenuItem.Visibility = Visibility.Collapsed;
            dataLinkMenuItem.Visibility = Visibility.Collapsed;
            attributeMenuItem.Visibility = Visibility.Collapsed;
        }
    }
}
