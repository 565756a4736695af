/*
 * Keeps a list of CamOperation tools and fills it from mill tool text files in the data folder or
 * from a binary stream. It writes the tools back out as one file per tool plus a list of names, or
 * to a binary stream. Every load path merges by name: a loaded tool whose Offset matches an entry
 * already in the list is copied into that entry with AssignFrom, otherwise it is appended.
 * LoadTools and SaveTools wrap their file work in AppPaths.BeginAccess/EndAccess, releasing it in
 * a finally block, and log failures instead of throwing. The first library constructed becomes the
 * static Instance.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Geometry
{
    [System.Reflection.DefaultMember("Item")]
    public partial class ToolLibrary : List<CamOperation>
    {
        /// <summary>
        /// File under the legacy folder, built in the constructor; SaveTools deletes it before
        /// writing the current files.
        /// </summary>
        private string legacyPath;

        // The folder a group of tools is kept in (its name) and the group's description, as the
        // tool groups (EntityList) read and set them.
        private string vCodeName;

        private string vPath;

        /// <summary>
        /// Set only by the first constructor call; later libraries, including those built by
        /// Duplicate and Clone, leave it unchanged.
        /// </summary>
        public static ToolLibrary Instance;

        [System.Runtime.CompilerServices.SpecialName]
        public bool HasTools()
        {
            return base.Count > 0;
        }

        public ToolLibrary()
        {
            // The trailing integer arguments are passed through as given, here and in the other
            // path helpers.
            this.legacyPath = CuboidModel.Concat(AppPaths.GetLegacyFolder(), StringDecoder.ResolveString(1296866862), 779, 864);
            if (ToolLibrary.Instance == null)
            {
                ToolLibrary.Instance = this;
            }
        }

        // The names the operations read the library by: HasItems, the tool at a catalog index
        // (FindById, Find(int), ToolAt(int)) and the tool with a name (FindTool(string)).
        public bool HasItems()
        {
            return this.HasTools();
        }

        public CamOperation FindById(int index)
        {
            // FindById, ToolAt and Find all end at the same indexer, so they return the same
            // element for the same index.
            return this[index];
        }

        public CamOperation ToolAt(int index)
        {
            return this[index];
        }

        public CamOperation Find(int index)
        {
            return this.FindById(index);
        }

        public CamOperation FindTool(string name)
        {
            return this.FindByName(name);
        }

        public string Name()
        {
            return vCodeName;
        }

        public void SetName(string value)
        {
            vCodeName = value;
        }

        public string Description()
        {
            return vPath;
        }

        public void SetDescription(string value)
        {
            vPath = value;
        }

        /// <summary>
        /// A copy (Duplicate) that keeps the group's folder and description.
        /// </summary>
        public ToolLibrary Clone()
        {
            // Duplicate goes through the constructor, so the copy gets its own legacyPath but
            // empty group fields; Clone restores those two fields afterwards.
            ToolLibrary library = this.Duplicate();
            library.vPath = vPath;
            library.vCodeName = vCodeName;
            return library;
        }

        public ToolLibrary Duplicate()
        {
            ToolLibrary copy = new ToolLibrary();
            foreach (CamOperation tool in this)
            {
                // The copy holds whatever get_Feed returns for each tool, in the same order.
                copy.Add(tool.get_Feed());
            }
            return copy;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public CamOperation FindByName(string name)
        {
            // Linear scan that returns the first tool whose Offset equals name by string ==, so
            // comparison is case-sensitive; returns null if none match.
            foreach (CamOperation tool in this)
            {
                if (tool.Offset == name)
                {
                    return tool;
                }
            }
            return null;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetByName(string name, CamOperation tool)
        {
            // Only the first entry with a matching Offset is replaced; if none match, the list is
            // left unchanged and the tool is not added.
            for (int index = 0; index < base.Count; index++)
            {
                if (this[index].Offset == name)
                {
                    this[index] = tool;
                    return;
                }
            }
        }

        /// <summary>
        /// Fallback used by LoadTools so the library is never left empty after loading.
        /// </summary>
        private void AddDefaultTool()
        {
            MillTool tool = new MillTool();
            tool.Offset = StringDecoder.DecodeString5(1122166746);
            tool.set_Style(TORVITRO.Cam.MillType.Flat);
            // The integer setting picks one of two value sets: when it is not 1, the values are
            // 0.25, 80, 80 and 0.125; when it is 1, they are 6, 2000, 2000 and 3.
            if (FontFactory.Api.GetInt(StringDecoder.ResolveString3(1195819652)) != 1)
            {
                tool.Diameter = 0.25;
                ((CamOperation)tool).Diameter = 80.0;
                tool.Width = 80.0;
                ((CamOperation)tool).Overlap = 0.125;
            }
            else
            {
                tool.Diameter = 6.0;
                ((CamOperation)tool).Diameter = 2000.0;
                tool.Width = 2000.0;
                ((CamOperation)tool).Overlap = 3.0;
            }
            ((CamOperation)tool).Width = 0;
            base.Add(tool);
        }

        public void LoadTools()
        {
            try
            {
                // Access is opened before any directory check and is closed in the finally block,
                // even when loading throws.
                AppPaths.BeginAccess(false);
                // If this folder is missing, both passes are skipped and only the empty-list
                // fallback below can add a tool.
                if (ScriptListDialog.DirectoryExists(CuboidModel.Concat(AppPaths.GetDataFolder(), StringDecoder.Decode(1825513606), 205, 166), 144, 141))
                {
                    if (ScriptEditorWindow.FileExists(CuboidModel.Concat(AppPaths.GetDataFolder(), StringDecoder.DecodeString5(1122166747), 547, 584), 672, 655))
                    {
                        // Each line is taken as a tool name and joined into a per-tool file path.
                        string[] lines = SheetPart.ReadLines(CuboidModel.Concat(AppPaths.GetDataFolder(), StringDecoder.Decode(1825513605), 105, 2), 203, 163);
                        string[] toolNames = lines;
                        for (int i = 0; i < toolNames.Length; i++)
                        {
                            string text = toolNames[i];
                            string path = SyntaxColorizer.JoinFour(AppPaths.GetDataFolder(), StringDecoder.DecodeString5(1122166692), text, StringDecoder.DecodeString3(1419167473), 118, 2);
                            // A listed name whose file is missing or fails IsToolFile is skipped
                            // silently.
                            if (ScriptEditorWindow.FileExists(path, 20, 59) && this.IsToolFile(path, StringDecoder.DecryptString(65597409)))
                            {
                                MillTool tool = new MillTool();
                                tool.LoadFromText(path);
                                if (this.FindByName(tool.Offset) != null)
                                {
                                    this.FindByName(tool.Offset).AssignFrom(tool);
                                }
                                else
                                {
                                    base.Add(tool);
                                }
                            }
                        }
                    }
                    // Second pass over files found by pattern; a tool also read in the first pass
                    // has these values assigned into its existing entry.
                    string[] files = AlternateItemSet.FindFiles(CuboidModel.Concat(AppPaths.GetDataFolder(), StringDecoder.ResolveString3(1195819655), 447, 468), StringDecoder.ResolveString3(1195819654), 284, 303);
                    string[] toolFiles = files;
                    for (int i = 0; i < toolFiles.Length; i++)
                    {
                        string toolFile = toolFiles[i];
                        if (this.IsToolFile(toolFile, StringDecoder.DecodeString(1266591237)))
                        {
                            MillTool tool2 = new MillTool();
                            tool2.LoadFromText(toolFile);
                            if (this.FindByName(tool2.Offset) != null)
                            {
                                this.FindByName(tool2.Offset).AssignFrom(tool2);
                            }
                            else
                            {
                                base.Add(tool2);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception ends the remaining loading, but tools already added stay in the
                // list.
                Logger.Log(new object[1] { StringDecoder.Decode(1825513604) + ex.Message });
            }
            finally
            {
                AppPaths.EndAccess(false);
            }
            // The default is added only when the list is still empty at this point, including
            // after a failure; a library that already held tools gets none.
            if (base.Count == 0)
            {
                this.AddDefaultTool();
            }
        }

        private bool IsToolFile(string path, string expected)
        {
            // Reads one value from the named section and accepts the file when that value equals
            // expected; expected is also passed as GetValue's second argument.
            ControlFocusHelper reader = new ControlFocusHelper(path);
            reader.SetSection(StringDecoder.DecodeString(1266591234));
            return reader.GetValue(StringDecoder.DecodeString4(877433867), expected) == expected;
        }

        public void ReadTools(BinaryReader reader)
        {
            // Layout: an int count, then for each entry an int read as a ToolType, followed by
            // that tool's own data.
            int count = SmoothingFilter.ReadInt(reader, 479, 445);
            for (int index = 0; index < count; index++)
            {
                TORVITRO.Cam.ToolType toolType = (TORVITRO.Cam.ToolType)SmoothingFilter.ReadInt(reader, 435, 465);
                // Only entries of the default ToolType are loaded into MillTools; for any other
                // type the loop moves straight to the next entry.
                if (toolType != default(TORVITRO.Cam.ToolType))
                {
                    continue;
                }
                MillTool tool = new MillTool();
                tool.Load(reader);
                if (this.FindByName(tool.Offset) != null)
                {
                    this.FindByName(tool.Offset).AssignFrom(tool);
                }
                else
                {
                    base.Add(tool);
                }
            }
        }

        public void SaveTools()
        {
            try
            {
                // The legacy file is removed first, and the target folder is created before any
                // tool is written.
                FileHelper.DeleteFile(this.legacyPath);
                FileHelper.CreateDirectory(CuboidModel.Concat(AppPaths.GetDataFolder(), StringDecoder.DecodeString(1266591233), 842, 801));
                AppPaths.BeginAccess(false);
                List<string> list = new List<string>();
                foreach (CamOperation item in this)
                {
                    string text = item.Offset;
                    // Tools whose Offset is null are neither written nor listed.
                    if (text != null)
                    {
                        char invalidChar;
                        // Every invalid character and then each space becomes '_', so "Flat end
                        // mill" is saved as "Flat_end_mill".
                        char[] invalidChars = GeometryBuffer2.GetInvalidChars(645, 667);
                        char[] charsToReplace = invalidChars;
                        for (int i = 0; i < charsToReplace.Length; i++)
                        {
                            invalidChar = charsToReplace[i];
                            text = Connector.ReplaceChar(text, invalidChar, '_', 493, 451);
                        }
                        text = Connector.ReplaceChar(text, ' ', '_', 585, 615);
                        item.SaveToFile(SyntaxColorizer.JoinFour(AppPaths.GetDataFolder(), StringDecoder.DecodeString2(673209467), text, StringDecoder.DecodeString4(877433866), 31, 107));
                        // The list holds the sanitized names, not the original Offset values.
                        list.Add(text);
                    }
                }
                // The name list is written only after every tool file; if a tool save throws, the
                // list is not written.
                FileHelper.WriteAllLines(CuboidModel.Concat(AppPaths.GetDataFolder(), StringDecoder.DecodeString3(1419167472), 708, 687), list.ToArray());
            }
            catch (Exception ex)
            {
                Logger.Log(new object[1] { StringDecoder.DecodeString(1266591232) + ex.Message });
            }
            finally
            {
                AppPaths.EndAccess(false);
            }
        }

        public void WriteTools(BinaryWriter writer)
        {
            // Writes a count, then for each tool its Tolerance as an int followed by the tool's
            // own data, the layout ReadTools walks.
            ItemListView.WriteValue(writer, base.Count, 693, 708);
            foreach (CamOperation item in this)
            {
                ItemListView.WriteValue(writer, (int)item.Tolerance, 968, 953);
                item.Save(writer);
            }
        }

        [System.Security.SecuritySafeCritical]
        static ToolLibrary()
        {
            // Runs once, before the type is first used.
            Bootstrap.Initialize();
        }

        public void Save()
        {
            // Save simply delegates to SaveTools.
            this.SaveTools();
        }
    }
}
