/*
 * Keeps a list of ScriptCommand entries and stores it in a binary file in the user data folder.
 * The constructor registers the first list as the shared Instance and moves a file from the
 * application folder into the user data path. Load reads a count-prefixed run of records through
 * ReadItems and adds ten default commands when nothing was read. Save writes the same layout
 * through WriteItems. ViewItem is a View-kind sketch element whose label ends in a number from
 * PageManager, and it also reads one of three Rect values chosen by two keys.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;

namespace Geometry
{
    [DefaultMember("Item")]
    public partial class ItemList : List<ScriptCommand>
    {
        /// <summary>
        /// Set only by the first ItemList constructed; later lists, including those made by
        /// Duplicate, leave it as it is.
        /// </summary>
        public static ItemList Instance;
        /// <summary>
        /// Fixed in the constructor; Load reads this path and Save overwrites it.
        /// </summary>
        private string dataFile;

        public ItemList()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            string oldFile = string.Concat(AppPaths.GetApplicationFolder(), StringDecoder.ResolveString3(1195819551));
            dataFile = string.Concat(AppPaths.GetUserDataFolder(), StringDecoder.ResolveString2(2082973797));
            // If the old file exists and no user file does, the old file is copied to the user
            // path. An existing user file is kept as it is, and the old file is deleted in either
            // case.
            if (File.Exists(oldFile))
            {
                if (!File.Exists(dataFile))
                {
                    File.Copy(oldFile, dataFile);
                }
                File.Delete(oldFile);
            }
        }

        public ItemList Duplicate()
        {
            // The new list runs the constructor's file move again but does not load anything, so
            // it holds only the clones added below.
            ItemList itemList = new ItemList();
            foreach (ScriptCommand command in this)
            {
                // Each command is cloned, so edits to the copy's commands do not reach this list.
                itemList.Add(command.Clone());
            }
            return itemList;
        }

        public ScriptCommand FindByName(string name)
        {
            foreach (ScriptCommand command in this)
            {
                // Matches on Output rather than Name and returns the first match in list order, or
                // null.
                if (command.Output == name)
                {
                    return command;
                }
            }
            return null;
        }

        public ScriptCommand FindByPath(string name)
        {
            foreach (ScriptCommand command in this)
            {
                // Matches on Name and returns the first match in list order, or null.
                if (command.Name == name)
                {
                    return command;
                }
            }
            return null;
        }

        /// <summary>
        /// Appends ten commands in a fixed order; Load calls it only when the list is still empty
        /// after reading.
        /// </summary>
        private void AddDefaults()
        {
            ScriptCommand first = new ScriptCommand();
            first.Name = StringDecoder.ResolveString2(2082973796);
            first.Expression = StringDecoder.DecodeString5(1122166591);
            Add(first);

            ScriptCommand second = new ScriptCommand();
            second.Name = StringDecoder.DecodeString4(877434090);
            second.Expression = StringDecoder.Decode(1825513534);
            Add(second);

            ScriptCommand third = new ScriptCommand();
            third.Name = StringDecoder.ResolveString2(2082973787);
            third.Expression = StringDecoder.DecodeString5(1122166584);
            Add(third);

            ScriptCommand fourth = new ScriptCommand();
            fourth.Name = StringDecoder.DecodeString4(877434089);
            fourth.Expression = StringDecoder.Decode(1825513533);
            Add(fourth);

            ScriptCommand fifth = new ScriptCommand();
            fifth.Name = StringDecoder.ResolveString(1296866957);
            fifth.Expression = StringDecoder.DecodeString(1266591414);
            Add(fifth);

            ScriptCommand sixth = new ScriptCommand();
            sixth.Name = StringDecoder.DecodeString5(1122166585);
            sixth.Expression = StringDecoder.ResolveString3(1195819550);
            Add(sixth);

            ScriptCommand seventh = new ScriptCommand();
            seventh.Name = StringDecoder.ResolveString2(2082973786);
            seventh.Expression = StringDecoder.ResolveString(1296866956);
            Add(seventh);

            ScriptCommand eighth = new ScriptCommand();
            eighth.Name = StringDecoder.DecodeString2(673209567);
            eighth.Expression = StringDecoder.DecodeString5(1122166586);
            Add(eighth);

            ScriptCommand ninth = new ScriptCommand();
            ninth.Name = StringDecoder.DecryptString(65597256);
            ninth.Expression = StringDecoder.ResolveString2(2082973785);
            Add(ninth);

            ScriptCommand tenth = new ScriptCommand();
            tenth.Name = StringDecoder.DecodeString3(1419167256);
            tenth.Expression = StringDecoder.DecodeString2(673209566);
            Add(tenth);
        }

        /// <summary>
        /// Adds to whatever the list already holds, because nothing is cleared before ReadItems
        /// runs.
        /// </summary>
        public void Load()
        {
            if (File.Exists(dataFile))
            {
                try
                {
                    using (FileStream fileStream = new FileStream(dataFile, FileMode.Open))
                    using (BinaryReader reader = new BinaryReader(fileStream))
                    {
                        ReadItems(reader);
                    }
                }
                catch (Exception e)
                {
                    // If reading fails partway, the records added before the failure stay in the
                    // list.
                    Logger.Log(StringDecoder.DecryptString(65597257) + e.Message);
                }
            }
            // The list is empty here when the file is missing, when the read failed before any
            // record, or when the file stored a count of zero.
            if (Count == 0)
            {
                AddDefaults();
            }
        }

        public void ReadItems(BinaryReader reader)
        {
            // The layout is an Int32 count followed by that many ScriptCommand records, matching
            // WriteItems. A count of zero or less adds nothing.
            int count = reader.ReadInt32();
            for (int index = 0; index < count; index++)
            {
                ScriptCommand command = new ScriptCommand();
                command.Read(reader);
                Add(command);
            }
        }

        public void Save()
        {
            try
            {
                // FileMode.Create truncates an existing file or creates a new one.
                FileStream fileStream = new FileStream(dataFile, FileMode.Create);
                BinaryWriter writer = new BinaryWriter(fileStream);
                WriteItems(writer);
                writer.Close();
                fileStream.Close();
            }
            catch (Exception e)
            {
                Logger.Log(StringDecoder.DecodeString3(1419167259) + e.Message);
            }
        }

        public void WriteItems(BinaryWriter writer)
        {
            // Count is written first so that ReadItems knows how many records follow, in list
            // order.
            writer.Write(Count);
            foreach (ScriptCommand command in this)
            {
                command.Write(writer);
            }
        }
    }

    public class ViewItem : SketchElement
    {
        public ViewItem(GeometryManager manager) : base(manager)
        {
            Kind = OperationKind.View;
            // The label joins a localized resource string, a fixed separator and the id returned
            // by PageManager.NextId.
            Label = string.Concat(Localizer.ResourceLookup.GetString(StringDecoder.ResolveString2(2082973784)), StringDecoder.ResolveString2(2082973810), PageManager.NextId().ToString());
        }

        protected override SketchElement CreateInstance()
        {
            // The copy is built on the same manager, held in Material.
            ViewItem viewItem = new ViewItem(Material);
            return viewItem;
        }

        public override int[] GetIndices()
        {
            // The single entry is one plus the script value count. For example, three values give
            // {4}, and null or empty ScriptValues give {1}.
            int count = 1;
            if (ScriptValues != null && ScriptValues.Length > 0)
            {
                count += ScriptValues.Length;
            }
            return new int[] { count };
        }

        internal static void AddPreviewKeyUpHandler(System.Windows.UIElement element, System.Windows.Input.KeyEventHandler handler, int key1, int key2)
        {
            element.PreviewKeyUp += handler;
        }

        /// <summary>
        /// key1 XOR key2 of 120 reads Width, 121 Left, any other (122) Bottom.
        /// </summary>
        internal static double ReadRectEdge(ref System.Windows.Rect rect, int key1, int key2)
        {
            // Only the XOR of the two keys matters. For example, key1 5 and key2 125 give 120,
            // which selects Width.
            switch (key2 ^ key1)
            {
                case 120:
                    return rect.Width;
                case 121:
                    return rect.Left;
                default:
                    return rect.Bottom;
            }
        }
    }
}
