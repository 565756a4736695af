using System;
using System.Collections.Generic;

namespace Geometry
{
    // A tool group kept in a folder of its own (EntityList): LoadTools(folder) reads the group from
    // the folder, ResetAndImport(folder) writes its active tools back there.
    public partial class ToolLibrary
    {
        // The tool at a catalog index, as the operations read it.
        public CamOperation FindOperation(int index)
        {
            return this[index];
        }

        public void LoadTools(string folder)
        {
            try
            {
                try
                {
                    AppPaths.BeginFileUpdate(false);
                    if (ScriptCollection.DirectoryExists(folder, 581, 571))
                    {
                        if (ViewportController.FileExists(PageEnumerator.JoinText(folder, StringDecoder.DecryptString3(871140164), 83, 91), 891, 809))
                        {
                            // The index file, when present, fixes the order in which named tool
                            // files are merged; the folder scan afterwards catches tool files the
                            // index does not list.
                            string[] lines = SpiralPlotter.ReadLines(PageEnumerator.JoinText(folder, StringDecoder.DecodeString3(1596659362), 571, 563), 444, 420);
                            foreach (string line in lines)
                            {
                                string file = SlideGroup.Concatenate(folder, StringDecoder.DecryptString(428062868), line, StringDecoder.DecryptString2(920047076), 392, 391);
                                if (!ViewportController.FileExists(file, 378, 296))
                                {
                                    continue;
                                }
                                // Files whose entry value does not match are skipped, so unrelated
                                // files with the same extension are never loaded as cutters.
                                if (!MatchesEntry(file, StringDecoder.DecodeString2(417595410)))
                                {
                                    continue;
                                }
                                MillTool tool = new MillTool();
                                tool.LoadFromFile(file);
                                // Loading merges by name: a cutter already in the list is
                                // overwritten in place with CopyFrom, so list order and object
                                // identity are kept and duplicates in the folder resolve to the
                                // last file read.
                                if (FindByName(tool.GetProgramName()) != null)
                                {
                                    FindByName(tool.GetProgramName()).CopyFrom(tool);
                                }
                                else
                                {
                                    Add(tool);
                                }
                            }
                        }
                        string[] files = MeshGroup.FindFiles(folder, StringDecoder.DecryptString3(871140187), 829, 892);
                        foreach (string file in files)
                        {
                            if (!MatchesEntry(file, StringDecoder.DecodeString3(1596659364)))
                            {
                                continue;
                            }
                            MillTool tool = new MillTool();
                            tool.LoadFromFile(file);
                            if (FindByName(tool.GetProgramName()) != null)
                            {
                                FindByName(tool.GetProgramName()).CopyFrom(tool);
                            }
                            else
                            {
                                Add(tool);
                            }
                            // This sets notes on the freshly read object, not the merged one; the
                            // loop after the scan sets notes on every tool in the list anyway.
                            tool.SetNotes(vPath);
                        }
                    }
                }
                catch (Exception ex)
                {
                    FileLogger.Write(new object[1]
                    {
                        PageEnumerator.JoinText(StringDecoder.DecodeString(1390533277), AxisBuffer.GetExceptionMessage(ex, 281, 357), 171, 163)
                    });
                }
            }
            finally
            {
                // EndFileUpdate runs even when loading throws, so every BeginFileUpdate is paired;
                // errors are only logged and the partly loaded list is kept.
                AppPaths.EndFileUpdate(false);
            }
            // The default cutter is added only after the folder scan finds nothing and the
            // description still equals its expected value, so a library with another description
            // stays empty.
            if (Count == 0 && vPath == StringDecoder.DecodeString(1390533207))
            {
                AddDefaultTool();
            }
            foreach (CamOperation item in this)
            {
                item.SetNotes(vPath);
            }
        }

        private bool MatchesEntry(string text, string value)
        {
            EntryStore store = new EntryStore(text);
            store.SelectGroup(StringDecoder.DecodeString3(1596659365));
            return PolylineVisual3D.StringEquals(store.GetValueOrDefault(StringDecoder.DecryptString(428062814), value), value, 563, 601);
        }

        public void ResetAndImport(string folder)
        {
            foreach (CamOperation item in this)
            {
                item.SetNotes(vPath);
            }
            try
            {
                try
                {
                    FileUtilities.DeleteQuietly(folder);
                    FileUtilities.TryRunCommandLine(folder);
                    AppPaths.BeginFileUpdate(false);
                    List<string> names = new List<string>();
                    foreach (CamOperation item in this)
                    {
                        string name = item.GetProgramName();
                        if (name == null)
                        {
                            continue;
                        }
                        // Only active tools are written to the folder and listed in the index.
                        if (item.GetIsActive())
                        {
                            item.SaveToFile(SlideGroup.Concatenate(folder, StringDecoder.DecodeText(1401822823), name, StringDecoder.DecryptString3(871140184), 664, 663));
                            names.Add(name);
                        }
                    }
                    FileUtilities.TryWriteLines(PageEnumerator.JoinText(folder, StringDecoder.DecryptString2(920047073), 262, 270), names.ToArray());
                    string[] files = MeshGroup.FindFiles(folder, StringDecoder.DecodeString3(1596659366), 580, 517);
                    for (int i = 0; i < files.Length; i++)
                    {
                        string file = files[i];
                        // A tool file whose parent name matches no tool in the list is deleted, so
                        // the folder ends up holding only current tools.
                        string toolName = StringExtensions2.GetParent(file);
                        if (FindByName(toolName) == null)
                        {
                            ScriptPanel.DeleteFile(file, 91, 36);
                        }
                    }
                }
                catch (Exception ex)
                {
                    FileLogger.Write(new object[1]
                    {
                        StringDecoder.DecodeText(1401822880) + ex.Message
                    });
                }
            }
            finally
            {
                AppPaths.EndFileUpdate(false);
            }
        }
    }
}
