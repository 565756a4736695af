/*
 * Keeps a trial period as an encrypted list of "key|date" lines in a file under the common
 * application data folder. CheckTrial wraps the check in AppPaths.EnterCheck and LeaveCheck and
 * calls VerifyLicense2. On first run VerifyLicense2 writes the list with today's date; otherwise
 * CalcLicences counts the days since the recorded date. File_Load and File_Save are the only
 * readers and writers of the list, going through LicenseStore, and DaysLeft holds the count for
 * callers. ReadStoredCount separately reads an integer from a copied file.
 */
namespace Geometry
{
    #region Using Directives


    using global::System;
    using global::System.Collections.Generic;
    using global::System.IO;

    #endregion

    public static class LicenseState
    {
        /// <summary>
        /// Set by the trial check: riaInt on first run, otherwise the days remaining, floored at
        /// zero; it keeps its previous value when a check fails or passes before counting.
        /// </summary>
        public static int DaysLeft = 0;
        /// <summary>
        /// Trial length in days: a record dated 15 or more days before today fails the check.
        /// </summary>
        private static int riaInt = 15;

        /// <summary>
        /// Copies the source file over the data-folder copy, waits, and parses that copy's whole
        /// text as an int. riaipint is the fallback when the source is missing or the text is not a
        /// valid int, such as empty text or a value above int.MaxValue.
        /// </summary>
        public static int ReadStoredCount(int riaipint)
        {
            int RegDays;

            string sourcePath = AppPaths.GetInstallFolder() + StringDecoder.DecodeString(1266591662);
            string filePath = AppPaths.GetDataFolder() + StringDecoder.ResolveString2(2082974038);

            if (!File.Exists(sourcePath))
            {
                return riaipint;
            }

            // File.Copy without the overwrite flag throws when the destination exists, so any old
            // copy is removed first.
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }

            File.Copy(sourcePath, filePath);
            Initializer.Delay(250);

            string fileData = File.ReadAllText(filePath);

            try
            {
                RegDays = int.Parse(fileData);
            }
            catch
            {
                return riaipint;
            }

            return RegDays;
        }

        /// <summary>
        /// The check runs between EnterCheck and LeaveCheck. Where the trial file can't be written
        /// or read, the error is logged and the check fails, as for an expired trial.
        /// </summary>
        public static bool CheckTrial(int riaipint)
        {
            AppPaths.EnterCheck(false);
            bool bRet = false;
            try
            {
                bRet = VerifyLicense2(riaipint);
            }
            catch (Exception ex)
            {
                Logger.Write(new object[]
                {
                    ex.Message
                });
            }
            AppPaths.LeaveCheck(false);
            return bRet;
        }

        private static bool VerifyLicense2(int riaipint)
        {
            string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Windows";

            if (!Directory.Exists(folderPath))
            {
                FileHelper.EnsureFolder(folderPath);
            }

            string filePath = folderPath + "\\system.dll";

            // First run: with no list yet, one is written for riaipint with today's date and the
            // full trial length is reported without reading it back.
            if (!File.Exists(filePath))
            {
                NightMare(filePath, riaipint, DateTime.Today);
                DaysLeft = riaInt;
                return true;
            }
            return CalcLicences(filePath, riaipint);
        }

        /// <summary>
        /// Upserts the entry for iAdd: drops the first line whose field before '|' equals iAdd,
        /// appends "iAdd|date" at the end and rewrites the file. For example "7|d1","9|d2" with
        /// iAdd 7 becomes "9|d2","7|date".
        /// </summary>
        private static void NightMare(string path, int iAdd, DateTime date)
        {
            List<string> wItems = new List<string>();
            if (File.Exists(path))
            {
                wItems = File_Load(path);
            }

            string addData = $"{iAdd.ToString()}|{date.ToString()}";
            int index = -1;

            int i = 0;
            foreach (string item in wItems)
            {
                var spltItem = item.Split('|');
                if (spltItem[0] == iAdd.ToString())       // already exists
                {
                    index = i;
                    break;
                }

                i++;
            }

            if (index != -1)
            {
                wItems.RemoveAt(index);
            }

            wItems.Add(addData);

            File_Save(path, wItems);
        }

        private static bool CalcLicences(string path, int riaipint)
        {
            // When ColorFactory.IsLater is true for the file's write time against the current
            // time, the check fails before the list is read.
            if (ColorFactory.IsLater(GridColumnHelper.GetWriteTime(new FileInfo(path), 594, 534), RectangleShape.CurrentTime(864, 827), 680, 751))
            {
                return false;
            }

            List<string> wItems = File_Load(path);

            int index = -1;

            int i = 0;
            foreach (string item in wItems)
            {
                var spltItem = item.Split('|');
                if (spltItem[0] == riaipint.ToString())       // already exists
                {
                    index = i;
                    break;
                }

                i++;
            }

            // An unknown key is not treated as expired: a line with today's date is added for it,
            // saved, and the check passes.
            if (index == -1)
            {
                wItems.Add($"{riaipint.ToString()}|{DialogResultReader.GetToday(879, 775).ToString()}");

                File_Save(path, wItems);

                return true;
            }

            DateTime today = DialogResultReader.GetToday(517, 621);
            string[] record = wItems[index].Split('|');
            // The date is written with DateTime.ToString and read with DateTime.Parse, both in the
            // current culture, so the stored format must parse under the culture in use.
            DateTime date = DateTime.Parse(record[1]);

            // A recorded date later than today fails the check.
            if (date > today)
            {
                return false;
            }

            // With riaInt 15, a record 10 days old gives DaysLeft 5 and passes; at 14.5 days the
            // cast truncates to 14, giving 1 and a pass; at 20 days DaysLeft is clamped from -5 to
            // 0 and the check fails.
            TimeSpan elapsed = today - date;
            DaysLeft = riaInt - (int)elapsed.TotalDays;

            if (DaysLeft < 0)
            {
                DaysLeft = 0;
            }

            return elapsed.TotalDays < riaInt;
        }

        /// <summary>
        /// A missing file gives an empty list; otherwise the whole text is decrypted and split into
        /// lines.
        /// </summary>
        private static List<string> File_Load(string path)
        {
            if (!File.Exists(path))
            {
                return new List<string>();
            }

            LicenseStore store = new LicenseStore(StringDecoder.ResolveString(1296867048), StringDecoder.DecodeString3(1419167300));
            string fileData = File.ReadAllText(path);
            fileData = store.DecryptText(ImageHelper.BuildImageBlockB(), TableHelper.BuildTableBlockA(), fileData);

            return PathHelper.SplitLines(fileData);
        }

        private static void File_Save(string path, List<string> wItems)
        {
            string ARG_1 = StringDecoder.DecodeString4(877434034);

            foreach (string item in wItems)
            {
                ARG_1 = $"{ARG_1}{item}\r\n";
            }

            // Strips two characters at a time from the end while Drill2.MatchesName holds for the
            // text, before it is encrypted.
            while (Drill2.MatchesName(ARG_1, StringDecoder.ResolveString(1296867313), 712, 736))
            {
                ARG_1 = ARG_1.Remove(ARG_1.Length - 2, 2);
            }

            LicenseStore store = new LicenseStore(StringDecoder.DecodeString(1266591437), StringDecoder.DecodeString2(673209530));
            ARG_1 = store.EncryptText(ImageHelper.BuildImageBlockB(), TableHelper.BuildTableBlockA(), ARG_1);

            if (File.Exists(path))
            {
                File.Delete(path);
            }

            File.WriteAllText(path, ARG_1);
        }
    }
}
