/*
 * Tracks a per-product trial period and the days left in it. CheckTrial wraps CheckTrialFile
 * between AppPaths.BeginAccess and EndAccess. CheckTrialFile picks the record file and trial
 * length, and either starts a new trial or hands off to CheckStart. Records are "productId|date"
 * lines, encrypted by LicenseCodec through ReadEntries and WriteEntries. DaysRemaining is shared
 * static state written by CheckTrialFile and CheckStart, while LoadDaysRemaining separately copies
 * a user-data file to common data and parses an integer from the copy.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Geometry {
    public static class TrialManager {
        /// <summary>
        /// Runs before first use of the class; trialDays is set again on every CheckTrialFile call.
        /// </summary>
        static TrialManager() {
            DaysRemaining = 0;
            trialDays = 15;
        }
        
        public static int DaysRemaining;
        
        private static int trialDays;
        
        /// <summary>
        /// When source_file exists, any old key_file is deleted and replaced by a fresh copy, and
        /// copy failures are swallowed.
        /// </summary>
        public static int LoadDaysRemaining(int defaultDays) {
            string demolength;
            string source_file = PageEnumerator.JoinText(
                    AppPaths.UserDataFolder(), 
                    StringDecoder.DecryptString2(920046752), 456, 448);
            string hwkey = PageEnumerator.JoinText(
                    AppPaths.CommonDataFolder(), 
                    StringDecoder.DecodeText(1401823214), 815, 807);
            string key_file = PageEnumerator.JoinText(
                    AppPaths.CommonDataFolder(), 
                    StringDecoder.DecryptString3(871139856), 357, 365);
            FileUtilities.TryRunCommandLine(hwkey);
            
            // Read attempts left; 20 attempts with 250 ms pauses wait about five seconds before
            // falling back.
            int n = 20;
            
            if (ViewportController.PathExists(source_file, 72, 26)) {
                try {
                    
                    if (ViewportController.PathExists(key_file, 469, 391)) {
                        
                        ScriptPanel.DeleteFile(key_file, 574, 577);
                    }
                    
                    PathBuilder.CopyFile(source_file, key_file, 72, 127);
                }
                catch {
                }
            }
            
            // Without the source file, defaultDays is returned even if an older key_file still
            // exists.
            if (!ViewportController.PathExists(source_file, 644, 726)) {
                return defaultDays;
            }
            
            while (n > 0) {
                try {
                    demolength = global::System.IO.File.ReadAllText(key_file);
                    // A file holding "7" returns 7; unreadable or non-numeric text uses up one
                    // attempt.
                    return int.Parse(demolength);
                }
                catch {
                    n = n - 1;
                    TimerHelper.Delay(250);
                }
            }
            
            return defaultDays;
        }
        
        public static bool CheckTrial(int productId) {
            AppPaths.BeginAccess(false);
            bool result = CheckTrialFile(productId);
            AppPaths.EndAccess(false);
            return result;
        }
        
        private static bool CheckTrialFile(int productId) {
            string folder = YPointComparer.ConcatObjects(new object[] {
                    MillTool.GetFolderPathOf(Environment.SpecialFolder.CommonApplicationData, 972, 988),
                    "\\Windows" }, 990, 961);
            if (!ScriptCollection.DirectoryExists(folder, 979, 941)) {
                FileUtilities.TryRunCommandLine(folder);
            }
            
            // Resetting here keeps a 90-day choice from an earlier call from carrying over.
            trialDays = 15;
            string file = YPointComparer.ConcatObjects(new object[] { folder, "\\system.dll" }, 53, 42);
            // Code 13 selects a 90-day trial kept in a separate file, so the two trial lengths
            // keep independent records.
            if (CodeChecker.Instance.GetCode() == 13) {
                trialDays = 90;
                file = YPointComparer.ConcatObjects(new object[] { folder, "\\kernel.dll" }, 28, 3);
            }
            
            // On first run today's date is recorded and the full trial length is granted.
            if (!File.Exists(file)) {
                RecordStart(file, productId, DateTime.Today);
                DaysRemaining = trialDays;
                return true;
            }
            return CheckStart(file, productId);
        }
        
        /// <summary>
        /// Any existing line for the product is removed and the new one appended, so each product
        /// keeps one entry, now at the end of the list.
        /// </summary>
        private static void RecordStart(string path, int productId, DateTime date) {
            List<string> entries = ReadEntries(path);
            string entry = ArcSegment.JoinParts(productId.ToString(), '|', date.ToString(), 992, 937);
            int index = -1;
            int i = 0;
            foreach (string line in entries) {
                string[] fields = HatchPattern.SplitText(line, new char[] { '|' }, StringSplitOptions.None, 627, 526);
                if (PolylineVisual3D.StringEquals(fields[0], productId.ToString(), 1021, 919)) {
                    index = i;
                    break;
                }
                i++;
            }
            
            if (index != -1) {
                entries.RemoveAt(index);
            }
            entries.Add(entry);
            WriteEntries(path, entries);
        }
        
        private static bool CheckStart(string path, int productId) {
            // Fails when the file's creation time is later than the current time, as happens after
            // the clock is set back.
            if (SortKeyComparer.IsDateGreater(TimelineView.GetCreationTime(new FileInfo(path), 691, 655), LabeledItem.GetNow(996, 989), 212, 202)) {
                return false;
            }
            
            List<string> entries = ReadEntries(path);
            int index = -1;
            int i = 0;
            foreach (string line in entries) {
                string[] fields = HatchPattern.SplitText(line, new char[] { '|' }, StringSplitOptions.None, 663, 746);
                if (PolylineVisual3D.StringEquals(fields[0], productId.ToString(), 74, 32)) {
                    index = i;
                    break;
                }
                i++;
            }
            
            // A product missing from an existing file starts its trial today and passes.
            if (index == -1) {
                entries.Add(ArcSegment.JoinParts(productId.ToString(), '|', ControlExtensions.GetToday(969, 978).ToString(), 282, 339));
                WriteEntries(path, entries);
                return true;
            }
            
            DateTime today = ControlExtensions.GetToday(321, 346);
            string[] parts = HatchPattern.SplitText(entries[index], new char[] { '|' }, StringSplitOptions.None, 588, 561);
            DateTime started = GeneralOptions.ParseDate(parts[1], 317, 356);
            // A start date after today also means the clock moved back, so the check fails.
            if (started > today) {
                return false;
            }
            
            TimeSpan elapsed = today - started;
            // With 15 trial days and a start 10 days ago this gives 5 and returns true; at 15 days
            // it gives 0 and returns false, and at 20 days -5 is clamped to 0.
            DaysRemaining = trialDays - (int)elapsed.TotalDays;
            if (DaysRemaining < 0) {
                DaysRemaining = 0;
            }
            return elapsed.TotalDays < trialDays;
        }
        
        private static List<string> ReadEntries(string path) {
            // An empty list lets RecordStart build a new file from nothing.
            if (!ViewportController.PathExists(path, 689, 739)) {
                return new List<string>();
            }
            
            LicenseCodec codec = new LicenseCodec(StringDecoder.DecodeString(1390533207), StringDecoder.DecodeString3(1596659218));
            string text = ArcGeometry.ReadTextFile(path, 470, 435);
            // Uses the same key tables as the encryption in WriteEntries, so both must change
            // together.
            text = codec.DecryptString(PrimaryKeyTables.BuildSecondBlock(), SecondaryKeyTables.BuildFirstSecondaryBlock(), text);
            return StringExtensions2.ReadLines(text);
        }
        
        private static void WriteEntries(string path, List<string> entries) {
            string text = StringDecoder.DecodeString2(417595552);
            foreach (string line in entries) {
                text = YPointComparer.ConcatObjects(new object[] { text, line, '\r', '\n' }, 697, 678);
            }
            
            // Each pass removes the final two characters, the length of one CRLF pair, for as long
            // as MatchesAffix reports a match.
            while (ShapeFileImporter.MatchesAffix(text, StringDecoder.DecodeString(1390533497), 245, 206)) {
                text = ColorTextBox.SubstringOrRemove(text, ViewportController.GetTextLength(text, 974, 924) - 2, 2, 782, 855);
            }
            
            LicenseCodec codec = new LicenseCodec(StringDecoder.DecryptString2(920046895), StringDecoder.DecryptString4(1188681552));
            text = codec.EncryptString(PrimaryKeyTables.BuildSecondBlock(), SecondaryKeyTables.BuildFirstSecondaryBlock(), text);
            if (File.Exists(path)) {
                File.Delete(path);
            }
            File.WriteAllText(path, text);
        }

        /// <summary>The trial days left, as LoadDaysRemaining stored them.</summary>
        public static int RemainingDays {
            // Returns the field that CheckTrialFile and CheckStart assign; it stays 0 until one of
            // them sets it.
            get { return DaysRemaining; }
        }
    }
}
