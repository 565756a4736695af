using System;
using System.IO;

namespace Geometry {
    public partial class MainWindow {
        
        private void InitializeWorkspace() {
            try {
                if (!Vector3Extensions.DirectoryExists(AppInfo.GetBaseFolder(), 318, 368))
                    DrillToolpath2.CreateDirectory(AppInfo.GetBaseFolder(), 944, 905);
                if (!Vector3Extensions.DirectoryExists(AppInfo.GetLegacyFolder(), 847, 769))
                    DrillToolpath2.CreateDirectory(AppInfo.GetLegacyFolder(), 367, 342);
                
                Logger2.SetEnabled(true);
                Logger2.SetLogFile(PathBuilder.Concat(AppInfo.GetUserFolder(), StringDecoder.Decrypt(957506090), AppInfo.GetSessionName(), StringDecoder.Decrypt(957506085), 999, 953));
                AppSettings.Initialize(this.captionText, this.templatePath, this.documentName);
                
                if (FileChecker.FileExists(SyntaxColorizer.ConcatStrings(AppInfo.GetLegacyFolder(), StringDecoder.ResolveString(1017064866), 196, 220), 488, 458)) {
                    if (!FileChecker.FileExists(SyntaxColorizer.ConcatStrings(AppInfo.GetUserFolder(), StringDecoder.DecodeString2(1906432918), 748, 756), 606, 636))
                        SpatialItem.CopyFile(SyntaxColorizer.ConcatStrings(AppInfo.GetLegacyFolder(), StringDecoder.DecodeString3(1540053226), 963, 987), SyntaxColorizer.ConcatStrings(AppInfo.GetUserFolder(), StringDecoder.DecryptString2(687115363), 70, 94), 43, 66);
                    Logger.DeleteFile(SyntaxColorizer.ConcatStrings(AppInfo.GetLegacyFolder(), StringDecoder.DecryptString2(687115363), 433, 425), 1023, 925);
                }
                
                this.hasChanges = false;
                if (!FileChecker.FileExists(SyntaxColorizer.ConcatStrings(AppInfo.GetUserFolder(), StringDecoder.DecodeString6(224053996), 484, 508), 733, 767))
                    this.hasChanges = true;
                
                if (!Vector3Extensions.DirectoryExists(SyntaxColorizer.ConcatStrings(AppInfo.GetLibraryFolder(), StringDecoder.DecodeString(540081845), 931, 955), 730, 660))
                    DrillToolpath2.CreateDirectory(SyntaxColorizer.ConcatStrings(AppInfo.GetLibraryFolder(), StringDecoder.Decrypt(957506418), 217, 193), 437, 396);
                if (Vector3Extensions.DirectoryExists(SyntaxColorizer.ConcatStrings(AppInfo.GetInstallFolder(), StringDecoder.DecodeString4(1467998979), 5, 29), 458, 388)) {
                    foreach (string file in SplineShape.GetFileNames(SyntaxColorizer.ConcatStrings(AppInfo.GetInstallFolder(), StringDecoder.ResolveString(1017064869), 50, 42), 765, 751)) {
                        string name = PathHelper2.GetFileName(file);
                        FileHelper.CopyFile(file, SplineShape.SelectString(AppInfo.GetLibraryFolder(), StringDecoder.DecodeString5(1434660676), name, 50, 73));
                    }
                }
                
                if (!Vector3Extensions.DirectoryExists(SyntaxColorizer.ConcatStrings(AppInfo.GetLibraryFolder(), StringDecoder.DecodeString4(1467998978), 743, 767), 260, 330))
                    DrillToolpath2.CreateDirectory(SyntaxColorizer.ConcatStrings(AppInfo.GetLibraryFolder(), StringDecoder.ResolveString(1017064868), 915, 907), 470, 495);
                if (Vector3Extensions.DirectoryExists(SyntaxColorizer.ConcatStrings(AppInfo.GetInstallFolder(), StringDecoder.DecryptString(1890623961), 960, 984), 196, 138)) {
                    foreach (string file in SplineShape.GetFileNames(SyntaxColorizer.ConcatStrings(AppInfo.GetInstallFolder(), StringDecoder.DecodeString5(1434660677), 561, 553), 50, 32)) {
                        string name = PathHelper2.GetFileName(file);
                        FileHelper.CopyFile(file, SplineShape.SelectString(AppInfo.GetLibraryFolder(), StringDecoder.ResolveString(1017064871), name, 237, 150));
                    }
                }
                
                if (!Vector3Extensions.DirectoryExists(SyntaxColorizer.ConcatStrings(AppInfo.GetLibraryFolder(), StringDecoder.DecodeString6(224053995), 216, 192), 447, 497))
                    DrillToolpath2.CreateDirectory(SyntaxColorizer.ConcatStrings(AppInfo.GetLibraryFolder(), StringDecoder.DecodeString4(1467998977), 690, 682), 837, 892);
                if (!Vector3Extensions.DirectoryExists(SyntaxColorizer.ConcatStrings(AppInfo.GetLibraryFolder(), StringDecoder.DecryptString2(687115362), 868, 892), 43, 101))
                    DrillToolpath2.CreateDirectory(SyntaxColorizer.ConcatStrings(AppInfo.GetLibraryFolder(), StringDecoder.DecryptString(1890623958), 92, 68), 408, 417);
                if (Vector3Extensions.DirectoryExists(SyntaxColorizer.ConcatStrings(AppInfo.GetInstallFolder(), StringDecoder.DecodeString2(1906432913), 741, 765), 588, 514)) {
                    foreach (string file in SplineShape.GetFileNames(SyntaxColorizer.ConcatStrings(AppInfo.GetInstallFolder(), StringDecoder.DecodeString3(1540053227), 121, 97), 530, 512)) {
                        string name = PathHelper2.GetFileName(file);
                        FileHelper.CopyFile(file, SplineShape.SelectString(AppInfo.GetLibraryFolder(), StringDecoder.DecodeString5(1434660678), name, 922, 993));
                    }
                }
                
                if (!Vector3Extensions.DirectoryExists(SyntaxColorizer.ConcatStrings(AppInfo.GetLibraryFolder(), StringDecoder.DecryptString2(687115365), 728, 704), 919, 985))
                    DrillToolpath2.CreateDirectory(SyntaxColorizer.ConcatStrings(AppInfo.GetLibraryFolder(), StringDecoder.DecryptString(1890623959), 101, 125), 441, 384);
                if (Vector3Extensions.DirectoryExists(SyntaxColorizer.ConcatStrings(AppInfo.GetInstallFolder(), StringDecoder.DecodeString2(1906432912), 137, 145), 164, 234)) {
                    foreach (string file in SplineShape.GetFileNames(SyntaxColorizer.ConcatStrings(AppInfo.GetInstallFolder(), StringDecoder.DecodeString3(1540053220), 921, 897), 722, 704)) {
                        string name = PathHelper2.GetFileName(file);
                        FileHelper.CopyFile(file, SplineShape.SelectString(AppInfo.GetLibraryFolder(), StringDecoder.DecodeString5(1434660679), name, 884, 783));
                    }
                }
                
                if (!Vector3Extensions.DirectoryExists(SyntaxColorizer.ConcatStrings(AppInfo.GetLibraryFolder(), StringDecoder.DecryptString2(687115364), 894, 870), 82, 28))
                    DrillToolpath2.CreateDirectory(SyntaxColorizer.ConcatStrings(AppInfo.GetLibraryFolder(), StringDecoder.DecryptString(1890623956), 316, 292), 255, 198);
                if (Vector3Extensions.DirectoryExists(SyntaxColorizer.ConcatStrings(AppInfo.GetInstallFolder(), StringDecoder.DecodeString2(1906432915), 959, 935), 597, 539)) {
                    foreach (string file in SplineShape.GetFileNames(SyntaxColorizer.ConcatStrings(AppInfo.GetInstallFolder(), StringDecoder.DecodeString3(1540053221), 277, 269), 670, 652)) {
                        string name = PathHelper2.GetFileName(file);
                        FileHelper.CopyFile(file, SplineShape.SelectString(AppInfo.GetLibraryFolder(), StringDecoder.DecodeString5(1434660672), name, 767, 644));
                    }
                }
                
                if (!Directory.Exists(SyntaxColorizer.ConcatStrings(AppInfo.GetUserFolder(), StringDecoder.DecryptString2(687115367), 532, 524)))
                    Directory.CreateDirectory(AppInfo.GetUserFolder() + StringDecoder.DecryptString(1890623957));
                if (Directory.Exists(AppInfo.GetInstallFolder() + StringDecoder.DecodeString2(1906432914))) {
                    foreach (string file in Directory.GetFiles(AppInfo.GetInstallFolder() + StringDecoder.DecodeString3(1540053222))) {
                        string name = PathHelper2.GetFileName(file);
                        FileHelper.CopyFile(file, AppInfo.GetUserFolder() + StringDecoder.DecodeString5(1434660673) + name);
                    }
                }
                
                if (!Directory.Exists(AppInfo.GetUserFolder() + StringDecoder.DecryptString2(687115366)))
                    Directory.CreateDirectory(AppInfo.GetUserFolder() + StringDecoder.DecryptString(1890623954));
                if (!Directory.Exists(AppInfo.GetUserFolder() + StringDecoder.DecodeString2(1906432941)))
                    Directory.CreateDirectory(AppInfo.GetUserFolder() + StringDecoder.DecodeString3(1540053223));
                if (Directory.Exists(AppInfo.GetInstallFolder() + StringDecoder.DecodeString(540081844))) {
                    foreach (string file in FileHelper.GetFiles(AppInfo.GetInstallFolder() + StringDecoder.Decrypt(957506413), StringDecoder.Decrypt(957506412))) {
                        string name = PathHelper2.GetFileName(file);
                        FileHelper.CopyFile(file, AppInfo.GetUserFolder() + StringDecoder.DecodeString(540081843) + name);
                    }
                }
                
                if (!Directory.Exists(AppInfo.GetUserFolder() + StringDecoder.DecodeString2(1906432940)))
                    Directory.CreateDirectory(AppInfo.GetUserFolder() + StringDecoder.DecodeString3(1540053216));
                if (Directory.Exists(AppInfo.GetInstallFolder() + StringDecoder.DecodeString(540081844))) {
                    foreach (string file in FileHelper.GetFiles(AppInfo.GetInstallFolder() + StringDecoder.Decrypt(957506413), StringDecoder.Decrypt(957506415))) {
                        string name = PathHelper2.GetFileName(file);
                        FileHelper.CopyFile(file, AppInfo.GetUserFolder() + StringDecoder.DecodeString(540081842) + name);
                    }
                }
                
                if (!Directory.Exists(AppInfo.GetUserFolder() + StringDecoder.DecodeString2(1906432943)))
                    Directory.CreateDirectory(AppInfo.GetUserFolder() + StringDecoder.DecodeString3(1540053217));
                FileHelper.CopyFile(AppInfo.GetInstallFolder() + StringDecoder.DecodeString(540081954), AppInfo.GetUserFolder() + StringDecoder.ResolveString(1017064870), true);
            }
            catch (Exception ex) {
                object[] args = new object[1];
                args[0] = ex.Message;
                Logger2.Write(args);
            }
        }
    }
}
