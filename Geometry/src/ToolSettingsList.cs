/*
 * Holds the tool presets as a list and loads them from two sources. Load first reads a binary
 * settings file in the user data folder through ReadEntries. It then merges in presets from
 * separate files in the data folder: when a label already exists, that preset is updated in place,
 * and otherwise the new one is appended. If nothing was loaded, a single default preset is added.
 * ExportNames writes each preset to its own file along with a list of their names, and
 * WriteEntries writes the tagged binary layout that ReadEntries reads.
 */
namespace Geometry
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    public class ToolSettingsList : List<ToolSettings>
    {
        /// <summary>
        /// Points to the first list ever constructed; later lists, including Snapshot copies, leave
        /// it unchanged.
        /// </summary>
        public static ToolSettingsList Instance;
        private string settingsFile;
        /// <summary>
        /// Passed to ToolSettings when reading per-preset files and tagged binary entries.
        /// ReadEntries can overwrite it from the file, and because Load calls ReadEntries before
        /// the merge, a stored value also applies to the merged files.
        /// </summary>
        public int maxEntries = 0x7d0;

        public ToolSettingsList()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            // Each instance builds this path once, from the user data folder.
            this.settingsFile = SyntaxColorizer.ConcatStrings(AppInfo.GetUserDataFolder(), StringDecoder.ResolveString(1017064491), 0x165, 0x17d);
        }

        /// <summary>
        /// Makes a deep copy, so editing a cloned preset never changes this list's presets.
        /// </summary>
        public ToolSettingsList Snapshot()
        {
            ToolSettingsList item = new ToolSettingsList();
            foreach (ToolSettings current in this)
            {
                item.Add(current.Clone());
            }
            return item;
        }

        /// <summary>
        /// The getter returns the first preset whose label matches, or null. The setter replaces
        /// only the first match and does nothing when no label matches, so it never adds a preset.
        /// </summary>
        public ToolSettings this[string name]
        {
            get
            {
                foreach (ToolSettings current in this)
                {
                    if (ArcSegment.StringsEqual(current.GetLabel(), name, 714, 696))
                    {
                        return current;
                    }
                }
                return null;
            }
            set
            {
                for (int index = 0; index < base.Count; index++)
                {
                    if (ArcSegment.StringsEqual(base[index].GetLabel(), name, 514, 624))
                    {
                        base[index] = value;
                        return;
                    }
                }
            }
        }

        // The preset with a label, as the toolpath pages look it up.
        public ToolSettings FindByName(string name)
        {
            return this[name];
        }

        /// <summary>
        /// Load adds this fallback preset only when the list is still empty after loading.
        /// </summary>
        private void AddDefault()
        {
            ToolSettings item = new ToolSettings();
            item.SetLabel(StringDecoder.DecodeString(540082015));
            item.SetDescription(StringDecoder.DecodeString6(224054140));
            item.SetIndex(0);
            item.SetFlow(2000.0);
            item.SetPressure(-10.0);
            item.SetTemperature(2000.0);
            item.SetMass(10.0);
            item.SetDensity(0.0);
            item.SetHumidity(Tolerances.DefaultHumidity);
            item.SetSpeed(0.0);
            item.SetIsActive(true);
            item.SetCooling(TORVITRO.Cam.CoolingType.None);
            item.SetVolume(0.0);
            item.SetIsEnabled(true);
            this.Add(item);
        }

        /// <summary>
        /// Load never clears the list, so calling it twice appends the binary file's presets again.
        /// An exception while reading the binary file is logged, and any presets read before the
        /// failure are kept.
        /// </summary>
        public void Load()
        {
            if (FileChecker.FileExists(this.settingsFile, 574, 540))
            {
                try
                {
                    FileStream stream = new FileStream(this.settingsFile, FileMode.Open);
                    BinaryReader reader = new BinaryReader(stream);
                    this.ReadEntries(reader);
                    SurfacePlot2.CloseReader(reader, 108, 92);
                    PririTra.Script.Dot.CloseStream(stream, 538, 568);
                }
                catch (Exception ex)
                {
                    object[] args = new object[] { SyntaxColorizer.ConcatStrings(StringDecoder.DecodeString(540082014), MotionDevice.DescribeException(ex, 198, 229), 826, 802) };
                    Logger2.Log(args);
                }
            }
            try
            {
                try
                {
                    // The modified flag is cleared before merging, so presets merged from files do
                    // not count as unsaved edits.
                    AppInfo.SetModified(false);
                    if (Vector3Extensions.DirectoryExists(SyntaxColorizer.ConcatStrings(AppInfo.GetDataFolder(), StringDecoder.DecodeString2(1906432535), 934, 958), 593, 543))
                    {
                        if (FileChecker.FileExists(SyntaxColorizer.ConcatStrings(AppInfo.GetDataFolder(), StringDecoder.Decrypt(957506199), 952, 928), 823, 789))
                        {
                            // Each name in the list file is turned into a path, and names whose
                            // file is missing are skipped.
                            string[] names = SceneLayer2.LoadLines(SyntaxColorizer.ConcatStrings(AppInfo.GetDataFolder(), StringDecoder.DecodeString2(1906432534), 758, 750), 496, 497);
                            for (int index = 0; index < names.Length; index++)
                            {
                                string path = PathBuilder.Concat(AppInfo.GetDataFolder(), StringDecoder.DecodeString4(1467998868), names[index], StringDecoder.DecodeString(540082013), 282, 324);
                                if (FileChecker.FileExists(path, 578, 608))
                                {
                                    ToolSettings item = new ToolSettings();
                                    item.LoadFromElement(path, this.maxEntries);
                                    // Merging a preset with an existing label uses CopyFrom, so
                                    // code already holding that ToolSettings object sees the new
                                    // values.
                                    if (this[item.GetLabel()] != null)
                                    {
                                        this[item.GetLabel()].CopyFrom(item);
                                    }
                                    else
                                    {
                                        this.Add(item);
                                    }
                                }
                            }
                        }
                        // This folder search runs even when the list file is absent. A preset
                        // found here that was also named in the list is merged twice but still
                        // ends up as a single entry.
                        string[] strArray = MarqueeControl.FindFiles(SyntaxColorizer.ConcatStrings(AppInfo.GetDataFolder(), StringDecoder.DecodeString2(1906432535), 927, 903), StringDecoder.DecodeString2(1906432529), 191, 225);
                        for (int index = 0; index < strArray.Length; index++)
                        {
                            ToolSettings item = new ToolSettings();
                            item.LoadFromElement(strArray[index], this.maxEntries);
                            if (this[item.GetLabel()] != null)
                            {
                                this[item.GetLabel()].CopyFrom(item);
                            }
                            else
                            {
                                this.Add(item);
                            }
                        }
                    }
                }
                catch (Exception exception3)
                {
                    object[] objArray4 = new object[] { StringDecoder.DecodeString6(224054139) + exception3.Message };
                    Logger2.Log(objArray4);
                }
            }
            finally
            {
                // Runs in a finally block, so the loading flag is cleared even when the merge
                // throws.
                AppInfo.SetLoading(false);
            }
            // For example, if there is no settings file and no data folder, Count is 0 here and
            // exactly one default preset is added.
            if (base.Count == 0)
            {
                this.AddDefault();
            }
        }

        /// <summary>
        /// A non-negative first integer is a plain count of presets, each read with a fixed limit
        /// of 1000. A negative value, such as the -1 that WriteEntries writes, starts the tagged
        /// format instead.
        /// </summary>
        public void ReadEntries(BinaryReader reader)
        {
            int toolCount = Polyline3D.ReadInteger(reader, 0x2e5, 0x2f1);
            if (toolCount >= 0)
            {
                for (int index = 0; index < toolCount; index++)
                {
                    ToolSettings item = new ToolSettings();
                    item.ReadFrom(reader, 1000);
                    this.Add(item);
                }
                return;
            }
            string key = LineRenderer.ReadText(reader, 0x11a, 0x10e);
            // Keys are read until the end marker appears. One key sets maxEntries for the entries
            // after it, and another key introduces a preset. Null or unknown keys are skipped
            // without reading further data. For example, -1, a limit key with 500, two entry keys
            // and then the marker produce two presets read with a limit of 500.
            while (Gauge.NotEquals(key, StringDecoder.DecodeString3(1540053330), 163, 203))
            {
                if (key != null)
                {
                    if (ArcSegment.StringsEqual(key, StringDecoder.DecodeString4(1467998867), 847, 829))
                    {
                        this.maxEntries = Polyline3D.ReadInteger(reader, 0x2e7, 0x2f3);
                    }
                    else if (ArcSegment.StringsEqual(key, StringDecoder.DecodeString2(1906432528), 0x196, 484))
                    {
                        ToolSettings item = new ToolSettings();
                        item.ReadFrom(reader, this.maxEntries);
                        this.Add(item);
                    }
                }
                key = LineRenderer.ReadText(reader, 0x2ba, 0x2ae);
            }
        }

        public void ExportNames()
        {
            try
            {
                // Deleting the binary file means the next Load gets its presets only from the
                // per-preset files.
                FileHelper.DeleteFile(this.settingsFile);
                FileHelper.PrepareFolder(SyntaxColorizer.ConcatStrings(AppInfo.GetDataFolder(), StringDecoder.Decrypt(957506198), 546, 570));
                AppInfo.SetModified(false);
                List<string> list = new List<string>();
                foreach (ToolSettings tool in this)
                {
                    string name = tool.GetLabel();
                    // Presets without a label are neither saved nor listed.
                    if (name == null)
                    {
                        continue;
                    }
                    char[] chArray = AppSettings2.GetInvalidNameChars(0x287, 0x2a4);
                    for (int charIndex = 0; charIndex < chArray.Length; charIndex++)
                    {
                        // Every invalid name character, and every space, becomes an underscore, so
                        // "Rough cut" is saved as "Rough_cut". Two labels that clean to the same
                        // name share one file, and the later preset overwrites the earlier one.
                        name = OffsetPathBuilder.ReplaceChar(name, chArray[charIndex], '_', 756, 703);
                    }
                    name = OffsetPathBuilder.ReplaceChar(name, ' ', '_', 350, 277);
                    tool.SaveToElement(PathBuilder.Concat(AppInfo.GetDataFolder(), StringDecoder.DecodeString2(1906432531), name, StringDecoder.DecodeString4(1467998866), 845, 787));
                    list.Add(name);
                }
                // The name list is written only after every preset has been saved. If any save
                // throws, the catch skips this step and the old list file stays as it was.
                FileHelper.WriteLines(SyntaxColorizer.ConcatStrings(AppInfo.GetDataFolder(), StringDecoder.ResolveString(1017064490), 109, 117), list.ToArray());
            }
            catch (Exception exception2)
            {
                object[] args = new object[] { StringDecoder.Decrypt(957506193) + exception2.Message };
                Logger2.Log(args);
            }
        }

        public void WriteEntries(BinaryWriter writer)
        {
            // The -1 makes ReadEntries take the tagged branch. It is followed by the maxEntries
            // property and then one tag before each preset.
            PrioritizedPlacement.WriteInt(writer, -1, 449, 398);
            BinaryHelper.WriteProperty(writer, StringDecoder.ResolveString(1017064493), this.maxEntries);
            foreach (ToolSettings current in this)
            {
                RouteGenerator.WriteLabel(writer, StringDecoder.DecodeString3(1540053331), 1018, 1014);
                current.WriteTo(writer);
            }
            // The closing marker string ends the key loop in ReadEntries.
            writer.Write(StringDecoder.Decrypt(957506192));
        }
    }
}
