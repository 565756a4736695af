/*
 * Keeps a list of cooling profiles and moves them between disk and memory. Load first reads a
 * binary store file from the settings directory through ReadEntries. It then merges per-profile
 * files from a data folder, found both by name in a list file and by a folder scan, and adds a
 * locked default profile when nothing was loaded. Save deletes the binary store and writes each
 * visible, named profile to its own file plus a list of their names. WriteEntries writes the
 * tagged layout that ReadEntries reads back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using TORVITRO.Cam;

namespace Geometry
{
    [DefaultMember("Item")]
    public class CacheStore : List<CoolingProfile>
    {
        // Fields
        public static CacheStore Instance;
        private string storePath;
        /// <summary>
        /// Limit passed to ReadFrom for tagged entries and to Deserialize for per-profile files;
        /// starts at 0x7d0 (2000) and is replaced by a stored value when the binary store holds
        /// one.
        /// </summary>
        public int DefaultLimit;

        static CacheStore()
        {
            StringDecoder.Initialize();
        }

        // Methods
        public CacheStore()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            // Binary store path under the settings directory: Load reads it and Save deletes it.
            this.storePath = PageEnumerator.JoinText(AppPaths.GetSettingsDirectory(), StringDecoder.DecodeString2(417595397), '\u016D', '\u0165');
            this.DefaultLimit = 0x7d0;
        }

        /// <summary>
        /// Deep copy through each profile's Clone; the copy is built by the constructor, so its
        /// DefaultLimit is 2000 rather than this list's current value.
        /// </summary>
        public CacheStore CloneAll()
        {
            CacheStore clone = new CacheStore();
            using (List<CoolingProfile>.Enumerator enumerator = this.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    CoolingProfile profile = enumerator.Current;
                    clone.Add(profile.Clone());
                }
            }
            return clone;
        }

        /// <summary>
        /// Linear search that returns the first profile whose Name matches key, or null when none
        /// matches.
        /// </summary>
        public CoolingProfile FindByKey(string key)
        {
            foreach (CoolingProfile profile in this)
            {
                if (PolylineVisual3D.StringEquals(profile.Name, key, 957, 983))
                {
                    return profile;
                }
            }
            return null;
        }

        /// <summary>
        /// Replaces only the first match; when no name matches, nothing is added and the list is
        /// unchanged.
        /// </summary>
        public void SetByKey(string key, CoolingProfile profile)
        {
            for (int i = 0; i < this.Count; i++)
            {
                if (PolylineVisual3D.StringEquals(this[i].Name, key, 141, 231))
                {
                    this[i] = profile;
                    return;
                }
            }
        }

        /// <summary>
        /// Fallback profile used only when Load ends with an empty list; it is marked locked, with
        /// flow rate and droplet size both 2000.
        /// </summary>
        private void AddDefaultEntry()
        {
            CoolingProfile profile = new CoolingProfile();
            profile.Name = StringDecoder.DecodeText(1401822938);
            profile.Title = StringDecoder.ResolveCachedString(1265196841);
            profile.Index = 0;
            profile.FlowRate = 0x7d0;
            profile.Pressure = -10.0;
            profile.DropletSize = 0x7d0;
            profile.CoolingTime = 10.0;
            profile.PauseTime = 0.0;
            profile.MaxAngle = CurveGeometry.UnitScale;
            profile.Delay = 0.0;
            profile.Enabled = true;
            profile.CoolingType = CoolingType.None;
            profile.SpreadAngle = 0.0;
            profile.IsLocked = true;
            this.Add(profile);
        }

        public void Load()
        {
            if (ViewportController.FileExists(this.storePath, 452, 406))
            {
                try
                {
                    FileStream stream = new FileStream(this.storePath, FileMode.Open);
                    BinaryReader reader = new BinaryReader(stream);
                    this.ReadEntries(reader);
                    reader.Close();
                    stream.Close();
                }
                catch (Exception ex)
                {
                    // A read failure is logged and loading goes on; profiles added before the
                    // failure stay in the list.
                    FileLogger.Write(new object[] { PageEnumerator.JoinText(StringDecoder.DecodeText(1401822939), AxisBuffer.GetExceptionMessage(ex, 196, 184), 325, 333) });
                }
            }
            try
            {
                try
                {
                    // Suspended before the data folder is read and resumed in the finally block,
                    // so it is resumed even when loading throws.
                    AppPaths.SuspendWatcher(false);
                    // Neither the listed files nor the folder scan are used unless this data
                    // subdirectory exists.
                    if (ScriptCollection.DirectoryExists(PageEnumerator.JoinText(AppPaths.GetDataDirectory(), StringDecoder.DecodeString3(1596659379), 739, 747), 2, 124))
                    {
                        if (ViewportController.FileExists(PageEnumerator.JoinText(AppPaths.GetDataDirectory(), StringDecoder.DecodeString(1390533360), 557, 549), 171, 249))
                        {
                            // Each line of the list file is a profile name; the file path is built
                            // from the data directory, a prefix, the name and a suffix, and names
                            // whose file is missing are skipped.
                            foreach (string name in SpiralPlotter.ReadLines(PageEnumerator.JoinText(AppPaths.GetDataDirectory(), StringDecoder.DecodeString3(1596659380), 510, 502), 150, 142))
                            {
                                string fileName = SlideGroup.Concatenate(AppPaths.GetDataDirectory(), StringDecoder.DecodeString4(978986788), name, StringDecoder.DecodeText(1401822940), 479, 464);
                                if (ViewportController.FileExists(fileName, 194, 144))
                                {
                                    CoolingProfile profile = new CoolingProfile();
                                    profile.Deserialize(fileName, this.DefaultLimit);
                                    // A profile whose name already exists is copied into the
                                    // existing object instead of being added, so no duplicate
                                    // names appear and references to that object stay valid.
                                    if (this.FindByKey(profile.Name) != null)
                                    {
                                        this.FindByKey(profile.Name).CopyFrom(profile);
                                    }
                                    else
                                    {
                                        this.Add(profile);
                                    }
                                }
                            }
                        }
                        // The folder scan runs after the name list, so a file reached both ways is
                        // applied twice and the scan's copy wins.
                        foreach (string fileName in MeshGroup.FindFiles(PageEnumerator.JoinText(AppPaths.GetDataDirectory(), StringDecoder.DecodeString3(1596659379), 447, 439), StringDecoder.DecodeString3(1596659381), 519, 582))
                        {
                            CoolingProfile profile = new CoolingProfile();
                            profile.Deserialize(fileName, this.DefaultLimit);
                            if (this.FindByKey(profile.Name) != null)
                            {
                                this.FindByKey(profile.Name).CopyFrom(profile);
                            }
                            else
                            {
                                this.Add(profile);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    FileLogger.Write(new object[] { StringDecoder.ResolveCachedString(1265196846) + ex.Message });
                }
            }
            finally
            {
                AppPaths.ResumeWatcher(false);
            }
            // Checked after all three sources, so the default is added only when none of them
            // produced a profile.
            if (this.Count == 0)
            {
                this.AddDefaultEntry();
            }
        }

        /// <summary>
        /// Leading int chooses the layout: a count of zero or more reads that many profiles with a
        /// fixed limit of 0x3e8 (1000); a negative value, such as the -1 from WriteEntries,
        /// switches to tag-driven reading. For example, 3 reads exactly three profiles.
        /// </summary>
        public void ReadEntries(BinaryReader reader)
        {
            int count = MainWindow2.ReadInt(reader, 260, 302);
            if (count >= 0)
            {
                for (int i = 0; i < count; i++)
                {
                    CoolingProfile profile = new CoolingProfile();
                    profile.ReadFrom(reader, 0x3e8);
                    // Profiles from the binary store start hidden, and Save writes only visible
                    // profiles, so these are not saved to their own files unless Visible is set
                    // later.
                    profile.Visible = false;
                    this.Add(profile);
                }
                return;
            }
            string tag = OperationList.ReadString(reader, 440, 475);
            // Reads tags until the end marker; a null tag or one matching neither known tag is
            // passed over and the next string is read.
            while (CrossShape.IsDifferent(tag, StringDecoder.DecryptString3(871140171), 540, 634))
            {
                if (tag != null)
                {
                    if (PolylineVisual3D.StringEquals(tag, StringDecoder.DecodeString4(978986795), 768, 874))
                    {
                        // WriteEntries writes this value before any profile, so every profile that
                        // follows is read with the stored limit.
                        this.DefaultLimit = MainWindow2.ReadInt(reader, 419, 393);
                    }
                    else if (PolylineVisual3D.StringEquals(tag, StringDecoder.DecodeString3(1596659382), 966, 940))
                    {
                        CoolingProfile profile = new CoolingProfile();
                        profile.ReadFrom(reader, this.DefaultLimit);
                        profile.Visible = false;
                        this.Add(profile);
                    }
                }
                tag = OperationList.ReadString(reader, 437, 470);
            }
        }

        public void Save()
        {
            try
            {
                // The binary store is removed first, so the next Load takes its profiles only from
                // the per-profile files and the name list.
                FileUtilities.DeleteQuietly(this.storePath);
                FileUtilities.TryRunCommandLine(PageEnumerator.JoinText(AppPaths.GetDataDirectory(), StringDecoder.DecodeString(1390533363), 153, 145));
                AppPaths.SuspendWatcher(false);
                List<string> names = new List<string>();
                foreach (CoolingProfile profile in this)
                {
                    if (profile.Visible)
                    {
                        string name = profile.Name;
                        // Profiles with a null name are skipped, as are hidden ones, so they
                        // appear neither as files nor in the name list.
                        if (name != null)
                        {
                            profile.Serialize(SlideGroup.Concatenate(AppPaths.GetDataDirectory(), StringDecoder.DecodeString(1390533362), name, StringDecoder.DecryptString(428062766), 793, 790));
                            names.Add(name);
                        }
                    }
                }
                // Written after all profile files and holding only the names actually written;
                // Load reads this list back as its first source of per-profile files.
                FileUtilities.TryWriteLines(PageEnumerator.JoinText(AppPaths.GetDataDirectory(), StringDecoder.DecodeText(1401822941), 816, 824), names.ToArray());
            }
            catch (Exception ex)
            {
                FileLogger.Write(new object[] { StringDecoder.DecryptString3(871140170) + ex.Message });
            }
        }

        public void WriteEntries(BinaryWriter writer)
        {
            // The -1 makes ReadEntries take its tagged branch instead of reading a count.
            IntWriter.WriteInt(writer, -1, 247, 205);
            BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecodeString2(417595396), this.DefaultLimit);
            foreach (CoolingProfile profile in this)
            {
                // Each profile is preceded by the tag that ReadEntries matches before calling
                // ReadFrom.
                ResourceDisposer.WriteString(writer, StringDecoder.DecryptString4(1188681725), 1000, 989);
                profile.WriteTo(writer);
            }
            // End marker that stops the tag loop in ReadEntries.
            writer.Write(StringDecoder.DecodeString(1390533357));
        }
    }
}
