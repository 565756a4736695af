/*
 * Builds the application's folder layout at start-up and fills it with files shipped in the
 * install folder. InitializeFolders runs a fixed sequence of steps. It ensures the root and legacy
 * folders, switches logging to a file under the user folder, initialises AppSettings, moves one
 * file out of the legacy folder and sets askLanguageAndUnits. It then repeatedly ensures a
 * data-folder or user-folder subfolder and, when an install-folder subfolder exists, copies its
 * files to a data-folder or user-folder path. The whole sequence sits in one try block, so the
 * first exception skips every later step and only its message reaches Logger.Write.
 */
#pragma warning disable 1591

namespace Geometry
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;

    public partial class MainWindow4 : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        /// <summary>
        /// The method can run more than once: each create step is guarded by an existence check,
        /// but each copy loop runs again without checking whether its destination files already
        /// exist.
        /// </summary>
        private void InitializeFolders() {
            try {
                // The root and legacy folders are ensured before any later step reads or writes
                // under them; the legacy folder is probed for a file a few steps below.
                if ((ScriptListDialog.DirectoryExists(AppPaths.GetRootFolder(), 508, 481) == false)) {
                    DirectoryHelper.CreateDirectory(AppPaths.GetRootFolder(), 230, 182);
                }
                if ((ScriptListDialog.DirectoryExists(AppPaths.GetLegacyFolder(), 388, 409) == false)) {
                    DirectoryHelper.CreateDirectory(AppPaths.GetLegacyFolder(), 707, 659);
                }
                // Logging is configured only after those two folders exist. The log path is joined
                // from the user folder, two decoded pieces and the name from AppPaths.GetLogName,
                // in that order.
                Logger.SetEnabled(true);
                Logger.SetLogFile(SyntaxColorizer.JoinFour(AppPaths.GetUserFolder(), StringDecoder.ResolveString(1296867060), AppPaths.GetLogName(), StringDecoder.ResolveString(1296867067), 797, 873));
                // This runs after logging is set up, so anything it logs goes to the file chosen
                // just above. Its arguments are three fields of this window.
                AppSettings.Initialize(applicationTitle, labelKeySix, labelKeyNine);
                // This migrates a file out of the legacy folder. When the legacy file exists, it
                // is copied to the user folder only if the user-folder file is absent, so an
                // existing user copy is never replaced. The delete below runs whenever this outer
                // check passes, whether or not the copy ran.
                if ((ScriptEditorWindow.FileExists(CuboidModel.Concat(AppPaths.GetLegacyFolder(), StringDecoder.DecodeString4(877434303), 240, 155), 201, 230) != false)) {
                    if ((ScriptEditorWindow.FileExists(CuboidModel.Concat(AppPaths.GetUserFolder(), StringDecoder.DecodeString3(1419167583), 89, 50), 254, 209) == false)) {
                        ColorPickerBase.CopyFile(CuboidModel.Concat(AppPaths.GetLegacyFolder(), StringDecoder.DecodeString2(673209755), 1003, 896), CuboidModel.Concat(AppPaths.GetUserFolder(), StringDecoder.DecodeString(1266591731), 18, 121), 785, 831);
                    }
                    ByteMixer.DeleteFile(CuboidModel.Concat(AppPaths.GetLegacyFolder(), StringDecoder.DecodeString(1266591731), 681, 706), 167, 133);
                }
                // askLanguageAndUnits is reset on every call and ends up true exactly when the checked
                // file is absent from the user folder.
                askLanguageAndUnits = false;
                if ((ScriptEditorWindow.FileExists(CuboidModel.Concat(AppPaths.GetUserFolder(), StringDecoder.DecodeString5(1122166341), 49, 90), 967, 1000) == false)) {
                    askLanguageAndUnits = true;
                }
                // From here on each data-folder subfolder is created if missing before a block
                // that copies install-folder files to a data-folder path, following a
                // create-then-fill pattern.
                if ((ScriptListDialog.DirectoryExists(CuboidModel.Concat(AppPaths.GetDataFolder(), StringDecoder.ResolveString2(2082973974), 197, 174), 240, 237) == false)) {
                    DirectoryHelper.CreateDirectory(CuboidModel.Concat(AppPaths.GetDataFolder(), StringDecoder.ResolveString(1296867234), 591, 548), 326, 278);
                }
                if ((ScriptListDialog.DirectoryExists(CuboidModel.Concat(AppPaths.GetInstallFolder(), StringDecoder.ResolveString3(1195819892), 8, 99), 704, 733) != false)) {
                    // The copy runs only when the install-folder subfolder exists; an empty
                    // listing leaves the loop body unrun.
                    string[] blocknames = ViewerControl2.GetFiles(CuboidModel.Concat(AppPaths.GetInstallFolder(), StringDecoder.DecodeString4(877434302), 229, 142), 592, 565);
                    int iBlock = 0;
                    // The bool-driven for loop is an ordinary index loop, because loop is
                    // recomputed after each increment. With three files, indexes 0, 1 and 2 are
                    // copied and the check at 3 ends it.
                    for (bool loop = (iBlock < blocknames.Length); loop; loop = (iBlock < blocknames.Length)) {
                        string blockname = blocknames[iBlock];
                        // Only the file-name part of the source path is kept and appended to the
                        // data-folder destination, so each copy keeps its source file name.
                        string txtfilename = PathHelper.GetFileName(blockname);
                        FileHelper.Copy(blockname, SyntaxColorizer.JoinThree(AppPaths.GetDataFolder(), StringDecoder.DecryptString(65596929), txtfilename, 195, 223));
                        iBlock = (iBlock + 1);
                    }
                }
                // Same create-then-copy pattern for the next data-folder subfolder and its
                // install-folder source.
                if ((ScriptListDialog.DirectoryExists(CuboidModel.Concat(AppPaths.GetDataFolder(), StringDecoder.ResolveString3(1195819895), 807, 844), 593, 588) == false)) {
                    DirectoryHelper.CreateDirectory(CuboidModel.Concat(AppPaths.GetDataFolder(), StringDecoder.DecodeString4(877434301), 8, 99), 435, 483);
                }
                if ((ScriptListDialog.DirectoryExists(CuboidModel.Concat(AppPaths.GetInstallFolder(), StringDecoder.Decode(1825513854), 318, 341), 648, 661) != false)) {
                    string[] blockcodenames = ViewerControl2.GetFiles(CuboidModel.Concat(AppPaths.GetInstallFolder(), StringDecoder.DecryptString(65596942), 561, 602), 745, 652);
                    int iBlockCodeName = 0;
                    for (bool loop = (iBlockCodeName < blockcodenames.Length); loop; loop = (iBlockCodeName < blockcodenames.Length)) {
                        string blockname = blockcodenames[iBlockCodeName];
                        string txtfilename = PathHelper.GetFileName(blockname);
                        FileHelper.Copy(blockname, SyntaxColorizer.JoinThree(AppPaths.GetDataFolder(), StringDecoder.DecodeString4(877434300), txtfilename, 159, 131));
                        iBlockCodeName = (iBlockCodeName + 1);
                    }
                }
                // Two data-folder subfolders are ensured here, but only the second is followed by
                // a copy block.
                if ((ScriptListDialog.DirectoryExists(CuboidModel.Concat(AppPaths.GetDataFolder(), StringDecoder.DecodeString5(1122166342), 713, 674), 446, 419) == false)) {
                    DirectoryHelper.CreateDirectory(CuboidModel.Concat(AppPaths.GetDataFolder(), StringDecoder.ResolveString3(1195819894), 209, 186), 541, 589);
                }
                if ((ScriptListDialog.DirectoryExists(CuboidModel.Concat(AppPaths.GetDataFolder(), StringDecoder.DecodeString(1266591730), 178, 217), 27, 6) == false)) {
                    DirectoryHelper.CreateDirectory(CuboidModel.Concat(AppPaths.GetDataFolder(), StringDecoder.Decode(1825513853), 317, 342), 179, 227);
                }
                // Same copy loop, here over shader files, each keeping its file name under the
                // data-folder destination.
                if ((ScriptListDialog.DirectoryExists(CuboidModel.Concat(AppPaths.GetInstallFolder(), StringDecoder.DecodeString3(1419167582), 291, 328), 974, 979) != false)) {
                    string[] shadernames = ViewerControl2.GetFiles(CuboidModel.Concat(AppPaths.GetInstallFolder(), StringDecoder.DecodeString2(673209754), 56, 83), 547, 582);
                    int iShaderName = 0;
                    for (bool loop = (iShaderName < shadernames.Length); loop; loop = (iShaderName < shadernames.Length)) {
                        string shadername = shadernames[iShaderName];
                        string txtfilename = PathHelper.GetFileName(shadername);
                        FileHelper.Copy(shadername, SyntaxColorizer.JoinThree(AppPaths.GetDataFolder(), StringDecoder.DecryptString(65596943), txtfilename, 1018, 998));
                        iShaderName = (iShaderName + 1);
                    }
                }
                // Same pattern again for the project files loop below.
                if ((ScriptListDialog.DirectoryExists(CuboidModel.Concat(AppPaths.GetDataFolder(), StringDecoder.DecodeString(1266591729), 834, 809), 206, 211) == false)) {
                    DirectoryHelper.CreateDirectory(CuboidModel.Concat(AppPaths.GetDataFolder(), StringDecoder.Decode(1825513852), 307, 344), 741, 693);
                }
                if ((ScriptListDialog.DirectoryExists(CuboidModel.Concat(AppPaths.GetInstallFolder(), StringDecoder.DecodeString3(1419167577), 17, 122), 210, 207) != false)) {
                    string[] projectcodenames = ViewerControl2.GetFiles(CuboidModel.Concat(AppPaths.GetInstallFolder(), StringDecoder.DecodeString2(673209749), 538, 625), 893, 792);
                    int iProjectName = 0;
                    for (bool loop = (iProjectName < projectcodenames.Length); loop; loop = (iProjectName < projectcodenames.Length)) {
                        string projname = projectcodenames[iProjectName];
                        string txtfilename = PathHelper.GetFileName(projname);
                        FileHelper.Copy(projname, SyntaxColorizer.JoinThree(AppPaths.GetDataFolder(), StringDecoder.DecryptString(65596940), txtfilename, 828, 800));
                        iProjectName = (iProjectName + 1);
                    }
                }
                // Last data-folder pair in the sequence, filled from the install folder by the
                // editor-files loop.
                if ((ScriptListDialog.DirectoryExists(CuboidModel.Concat(AppPaths.GetDataFolder(), StringDecoder.DecodeString(1266591728), 1, 106), 820, 809) == false)) {
                    DirectoryHelper.CreateDirectory(CuboidModel.Concat(AppPaths.GetDataFolder(), StringDecoder.Decode(1825513851), 512, 619), 1014, 934);
                }
                if ((ScriptListDialog.DirectoryExists(CuboidModel.Concat(AppPaths.GetInstallFolder(), StringDecoder.DecodeString3(1419167576), 671, 756), 193, 220) != false)) {
                    string[] editorsnames = ViewerControl2.GetFiles(CuboidModel.Concat(AppPaths.GetInstallFolder(), StringDecoder.DecodeString2(673209748), 678, 717), 959, 986);
                    int iEditorName = 0;
                    for (bool loop = (iEditorName < editorsnames.Length); loop; loop = (iEditorName < editorsnames.Length)) {
                        string editorname = editorsnames[iEditorName];
                        string txtfilename = PathHelper.GetFileName(editorname);
                        FileHelper.Copy(editorname, SyntaxColorizer.JoinThree(AppPaths.GetDataFolder(), StringDecoder.DecryptString(65596941), txtfilename, 354, 382));
                        iEditorName = (iEditorName + 1);
                    }
                }
                // From here on the steps call System.IO.Directory directly.
                // Directory.CreateDirectory also creates any missing parent folders and does
                // nothing when the folder already exists.
                if ((System.IO.Directory.Exists(CuboidModel.Concat(AppPaths.GetUserFolder(), StringDecoder.DecodeString(1266591743), 481, 394)) == false)) {
                    System.IO.Directory.CreateDirectory((AppPaths.GetUserFolder() + StringDecoder.Decode(1825513850)));
                }
                if ((System.IO.Directory.Exists((AppPaths.GetInstallFolder() + StringDecoder.DecodeString3(1419167579))) == true)) {
                    // Directory.GetFiles returns full paths of the files directly inside the
                    // folder, not those in subfolders. It throws DirectoryNotFoundException for a
                    // missing folder, which the Exists check above prevents.
                    string[] filelist = System.IO.Directory.GetFiles((AppPaths.GetInstallFolder() + StringDecoder.DecodeString2(673209751)));
                    // The non-generic enumerator yields object, hence the cast to string on each
                    // element.
                    IEnumerator objenum = filelist.GetEnumerator();
                    while (objenum.MoveNext()) {
                        string ff = (string)(objenum.Current);
                        string content = PathHelper.GetFileName(ff);
                        // The destination is plain string concatenation of the user folder, a
                        // decoded piece and the file name, so any path separators must come from
                        // those pieces.
                        FileHelper.Copy(ff, (AppPaths.GetUserFolder() + (StringDecoder.DecryptString(65596938) + content)));
                    }
                }
                if ((System.IO.Directory.Exists((AppPaths.GetUserFolder() + StringDecoder.DecodeString(1266591742))) == false)) {
                    System.IO.Directory.CreateDirectory((AppPaths.GetUserFolder() + StringDecoder.Decode(1825513849)));
                }
                if ((System.IO.Directory.Exists((AppPaths.GetUserFolder() + StringDecoder.DecodeString3(1419167578))) == false)) {
                    System.IO.Directory.CreateDirectory((AppPaths.GetUserFolder() + StringDecoder.DecodeString2(673209750)));
                }
                // The same install-folder existence check guards two listings, this one and the
                // next. Each passes a different second argument to FileHelper.GetFiles and copies
                // its files to a different user-folder destination.
                if ((System.IO.Directory.Exists((AppPaths.GetInstallFolder() + StringDecoder.ResolveString2(2082973973))) == true)) {
                    List<string> filelist = FileHelper.GetFiles((AppPaths.GetInstallFolder() + StringDecoder.ResolveString(1296867233)), StringDecoder.ResolveString(1296867232));
                    IEnumerator objenum = filelist.GetEnumerator();
                    while (objenum.MoveNext()) {
                        string ff = ((string)(objenum.Current));
                        string content = PathHelper.GetFileName(ff);
                        FileHelper.Copy(ff, (AppPaths.GetUserFolder() + (StringDecoder.ResolveString2(2082973972) + content)));
                    }
                }
                if ((System.IO.Directory.Exists((AppPaths.GetUserFolder() + StringDecoder.DecodeString3(1419167573))) == false)) {
                    System.IO.Directory.CreateDirectory((AppPaths.GetUserFolder() + StringDecoder.DecodeString2(673209745)));
                }
                if ((System.IO.Directory.Exists((AppPaths.GetInstallFolder() + StringDecoder.ResolveString2(2082973973))) == true)) {
                    List<string> filelist = FileHelper.GetFiles((AppPaths.GetInstallFolder() + StringDecoder.ResolveString(1296867233)), StringDecoder.ResolveString(1296867239));
                    IEnumerator objenum = filelist.GetEnumerator();
                    while (objenum.MoveNext()) {
                        string ff = ((string)(objenum.Current));
                        string content = PathHelper.GetFileName(ff);
                        FileHelper.Copy(ff, (AppPaths.GetUserFolder() + (StringDecoder.ResolveString2(2082973963) + content)));
                    }
                }
                if ((System.IO.Directory.Exists((AppPaths.GetUserFolder() + StringDecoder.DecodeString3(1419167572))) == false)) {
                    System.IO.Directory.CreateDirectory((AppPaths.GetUserFolder() + StringDecoder.DecodeString2(673209744)));
                }
                // Unlike the folder steps, this single copy has no existence guard on its source
                // or destination. It runs last, only when every earlier step completed without
                // throwing.
                FileHelper.CopyFile((AppPaths.GetInstallFolder() + StringDecoder.ResolveString2(2082973942)), (AppPaths.GetUserFolder() + StringDecoder.DecodeString4(877434291)), true);
            }
            catch (System.Exception ex) {
                // Only ex.Message is logged, wrapped in a one-element object array for
                // Logger.Write. The exception type and stack trace are dropped, and the method
                // returns normally, so the caller is not told that setup stopped part way.
                object[] vaMsg = new object[] {
                        ex.Message};
                Logger.Write(vaMsg);
            }
        }
    }
}
