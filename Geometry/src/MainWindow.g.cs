namespace Geometry {

    public partial class MainWindow2 : System.Windows.Window, System.Windows.Markup.IComponentConnector {

        private void PrepareWorkspace() {
            try {
                if (!ScriptCollection.DirectoryExists(AppPaths.RootDirectory(), 944, 974)) {
                    GeometryBuffer2.EnsureDirectory(AppPaths.RootDirectory(), 854, 781);
                }
                if (!ScriptCollection.DirectoryExists(AppPaths.ConfigDirectory(), 729, 679)) {
                    GeometryBuffer2.EnsureDirectory(AppPaths.ConfigDirectory(), 877, 822);
                }
                FileLogger.IsEnabled = true;
                FileLogger.LogPath = SlideGroup.Concatenate(AppPaths.UserDirectory(), StringDecoder.DecodeString4(978986904), this.appTitle, StringDecoder.DecryptString2(920046701), 994, 1005);
                Metrics.Register(appTitle2, this.caption, backupPath);

                this.isReady = false;
                if (!ViewportController.FileExists(AppPaths.MarkerFile(), 540, 590)) {
                    if (!ViewportController.FileExists(AppPaths.AlternateMarkerFile(), 302, 380)) {
                        this.isReady = true;
                        SpiralPlotter.StartProcess(StringDecoder.DecodeText(1401823009), 434, 431);
                        App.ShouldExit = true;
                    }
                }

                if (!ScriptCollection.DirectoryExists(PageEnumerator.JoinText(AppPaths.DataDirectory(), StringDecoder.DecodeString(1390533391), 1012, 1020), 482, 412)) {
                    GeometryBuffer2.EnsureDirectory(PageEnumerator.JoinText(AppPaths.DataDirectory(), StringDecoder.DecryptString2(920046700), 987, 979), 824, 867);
                }
                if (ScriptCollection.DirectoryExists(PageEnumerator.JoinText(AppPaths.InstallDirectory(), StringDecoder.DecodeString2(417595781), 107, 99), 811, 853)) {
                    string[] files = TickerControl.GetFilesInDirectory(PageEnumerator.JoinText(AppPaths.InstallDirectory(), StringDecoder.DecodeString3(1596659498), 428, 420), 776, 773);
                    foreach (string file in files) {
                        string fileName = StringExtensions2.SkipLeadingPart(file);
                        FileUtilities.CopyFileQuietly(file, ShapeBody.JoinThree(AppPaths.DataDirectory(), StringDecoder.DecodeText(1401823010), fileName, 376, 256));
                    }
                }

                if (!ScriptCollection.DirectoryExists(PageEnumerator.JoinText(AppPaths.DataDirectory(), StringDecoder.DecodeString2(417595780), 744, 736), 66, 60)) {
                    GeometryBuffer2.EnsureDirectory(PageEnumerator.JoinText(AppPaths.DataDirectory(), StringDecoder.DecodeString3(1596659499), 0, 8), 830, 869);
                }
                if (ScriptCollection.DirectoryExists(PageEnumerator.JoinText(AppPaths.InstallDirectory(), StringDecoder.DecryptString(428063142), 391, 399), 226, 156)) {
                    string[] files = TickerControl.GetFilesInDirectory(PageEnumerator.JoinText(AppPaths.InstallDirectory(), StringDecoder.DecodeText(1401823011), 446, 438), 547, 558);
                    foreach (string file in files) {
                        string fileName = StringExtensions2.SkipLeadingPart(file);
                        FileUtilities.CopyFileQuietly(file, ShapeBody.JoinThree(AppPaths.DataDirectory(), StringDecoder.DecodeString3(1596659500), fileName, 174, 214));
                    }
                }

                if (!ScriptCollection.DirectoryExists(PageEnumerator.JoinText(AppPaths.DataDirectory(), StringDecoder.DecodeString4(978986704), 902, 910), 930, 988)) {
                    GeometryBuffer2.EnsureDirectory(PageEnumerator.JoinText(AppPaths.DataDirectory(), StringDecoder.DecodeString2(417595783), 876, 868), 324, 287);
                }
                if (!ScriptCollection.DirectoryExists(PageEnumerator.JoinText(AppPaths.DataDirectory(), StringDecoder.DecryptString3(871140057), 193, 201), 187, 197)) {
                    GeometryBuffer2.EnsureDirectory(PageEnumerator.JoinText(AppPaths.DataDirectory(), StringDecoder.DecryptString(428063143), 233, 225), 961, 922);
                }
                if (ScriptCollection.DirectoryExists(PageEnumerator.JoinText(AppPaths.InstallDirectory(), StringDecoder.DecryptString4(1188681339), 599, 607), 530, 620)) {
                    string[] files = TickerControl.GetFilesInDirectory(PageEnumerator.JoinText(AppPaths.InstallDirectory(), StringDecoder.ResolveCachedString(1265196715), 555, 547), 322, 335);
                    foreach (string file in files) {
                        string fileName = StringExtensions2.SkipLeadingPart(file);
                        FileUtilities.CopyFileQuietly(file, ShapeBody.JoinThree(AppPaths.DataDirectory(), StringDecoder.DecodeText(1401823012), fileName, 354, 282));
                    }
                }

                if (!ScriptCollection.DirectoryExists(PageEnumerator.JoinText(AppPaths.DataDirectory(), StringDecoder.DecryptString3(871140056), 609, 617), 491, 405)) {
                    GeometryBuffer2.EnsureDirectory(PageEnumerator.JoinText(AppPaths.DataDirectory(), StringDecoder.DecryptString(428063140), 59, 51), 264, 339);
                }
                if (ScriptCollection.DirectoryExists(PageEnumerator.JoinText(AppPaths.InstallDirectory(), StringDecoder.DecryptString4(1188681338), 240, 248), 951, 969)) {
                    string[] files = TickerControl.GetFilesInDirectory(PageEnumerator.JoinText(AppPaths.InstallDirectory(), StringDecoder.ResolveCachedString(1265196712), 990, 982), 314, 311);
                    foreach (string file in files) {
                        string fileName = StringExtensions2.SkipLeadingPart(file);
                        FileUtilities.CopyFileQuietly(file, ShapeBody.JoinThree(AppPaths.DataDirectory(), StringDecoder.DecodeText(1401823013), fileName, 200, 176));
                    }
                }

                if (!ScriptCollection.DirectoryExists(PageEnumerator.JoinText(AppPaths.DataDirectory(), StringDecoder.DecryptString3(871140063), 829, 821), 329, 311)) {
                    GeometryBuffer2.EnsureDirectory(PageEnumerator.JoinText(AppPaths.DataDirectory(), StringDecoder.DecryptString(428063141), 999, 1007), 761, 674);
                }
                if (ScriptCollection.DirectoryExists(PageEnumerator.JoinText(AppPaths.InstallDirectory(), StringDecoder.DecryptString4(1188681341), 857, 849), 216, 166)) {
                    string[] files = TickerControl.GetFilesInDirectory(PageEnumerator.JoinText(AppPaths.InstallDirectory(), StringDecoder.ResolveCachedString(1265196713), 84, 92), 552, 549);
                    foreach (string file in files) {
                        string fileName = StringExtensions2.SkipLeadingPart(file);
                        FileUtilities.CopyFileQuietly(file, ShapeBody.JoinThree(AppPaths.DataDirectory(), StringDecoder.DecodeText(1401823014), fileName, 627, 523));
                    }
                }

                if (!ScriptCollection.DirectoryExists(PageEnumerator.JoinText(AppPaths.UserDirectory(), StringDecoder.DecryptString3(871140062), 282, 274), 330, 308)) {
                    GeometryBuffer2.EnsureDirectory(PageEnumerator.JoinText(AppPaths.UserDirectory(), StringDecoder.DecryptString(428063194), 819, 827), 662, 717);
                }
                if (System.IO.Directory.Exists(PageEnumerator.JoinText(AppPaths.InstallDirectory(), StringDecoder.DecryptString4(1188681340), 396, 388))) {
                    string[] files = System.IO.Directory.GetFiles(AppPaths.InstallDirectory() + StringDecoder.ResolveCachedString(1265196718));
                    foreach (string file in files) {
                        string fileName = StringExtensions2.SkipLeadingPart(file);
                        FileUtilities.CopyFileQuietly(file, AppPaths.UserDirectory() + StringDecoder.DecodeText(1401823015) + fileName);
                    }
                }

                if (!System.IO.Directory.Exists(AppPaths.UserDirectory() + StringDecoder.DecryptString3(871140061))) {
                    System.IO.Directory.CreateDirectory(AppPaths.UserDirectory() + StringDecoder.DecryptString(428063195));
                }
                if (!System.IO.Directory.Exists(AppPaths.UserDirectory() + StringDecoder.DecryptString4(1188681343))) {
                    System.IO.Directory.CreateDirectory(AppPaths.UserDirectory() + StringDecoder.ResolveCachedString(1265196719));
                }
                if (System.IO.Directory.Exists(AppPaths.InstallDirectory() + StringDecoder.DecodeString(1390533390))) {
                    System.Collections.Generic.List<string> sourceFiles = FileUtilities.ListFiles(AppPaths.InstallDirectory() + StringDecoder.DecryptString2(920046703), StringDecoder.DecryptString2(920046702));
                    foreach (string sourceFile in sourceFiles) {
                        string fileName = StringExtensions2.SkipLeadingPart(sourceFile);
                        FileUtilities.CopyFileQuietly(sourceFile, AppPaths.UserDirectory() + StringDecoder.DecodeString(1390533385) + fileName);
                    }
                }

                if (!System.IO.Directory.Exists(AppPaths.UserDirectory() + StringDecoder.DecryptString4(1188681342))) {
                    System.IO.Directory.CreateDirectory(AppPaths.UserDirectory() + StringDecoder.ResolveCachedString(1265196716));
                }
                if (System.IO.Directory.Exists(AppPaths.InstallDirectory() + StringDecoder.DecodeString(1390533390))) {
                    System.Collections.Generic.List<string> sourceFiles = FileUtilities.ListFiles(AppPaths.InstallDirectory() + StringDecoder.DecryptString2(920046703), StringDecoder.DecryptString2(920046697));
                    foreach (string sourceFile in sourceFiles) {
                        string fileName = StringExtensions2.SkipLeadingPart(sourceFile);
                        FileUtilities.CopyFileQuietly(sourceFile, AppPaths.UserDirectory() + StringDecoder.DecodeString(1390533384) + fileName);
                    }
                }

                if (!System.IO.Directory.Exists(AppPaths.UserDirectory() + StringDecoder.DecryptString4(1188681329))) {
                    System.IO.Directory.CreateDirectory(AppPaths.UserDirectory() + StringDecoder.ResolveCachedString(1265196717));
                }
                FileUtilities.CopyDirectory(AppPaths.InstallDirectory() + StringDecoder.DecodeString(1390533387), AppPaths.UserDirectory() + StringDecoder.DecodeString3(1596659501), true);
            }
            catch (System.Exception ex) {
                FileLogger.Write(new object[] { ex.Message });
            }
        }

        private void RewriteScripts() {
            if (!ScriptCollection.DirectoryExists(PageEnumerator.JoinText(AppPaths.UserDirectory(), StringDecoder.DecodeString(1390533386), 581, 589), 687, 721)) {
                GeometryBuffer2.EnsureDirectory(PageEnumerator.JoinText(AppPaths.UserDirectory(), StringDecoder.DecryptString2(920046696), 289, 297), 800, 891);
            }
            if (ScriptCollection.DirectoryExists(PageEnumerator.JoinText(AppPaths.InstallDirectory(), StringDecoder.DecodeString2(417595782), 590, 582), 170, 212)) {
                string[] files = TickerControl.GetFilesInDirectory(PageEnumerator.JoinText(AppPaths.InstallDirectory(), StringDecoder.DecodeString3(1596659502), 211, 219), 921, 916);
                foreach (string file in files) {
                    string fileName = StringExtensions2.SkipLeadingPart(file);
                    FileUtilities.CopyFileQuietly(file, AppPaths.UserDirectory() + StringDecoder.DecryptString(428063192) + fileName);
                }
            }
        }
    }
}
