/*
 * Holds a list of PrintSettings that can be looked up by paper name, deep-copied, and stored in a
 * binary stream as a count followed by each entry. Read, Write, Copy and getInstanceNamed only
 * forward to ReadFrom, WriteTo, Clone and the string indexer.
 */
using System.Collections.Generic;
using System.IO;

namespace Geometry
{
    public partial class ItemOwner : List<PrintSettings>
    {
        public static ItemOwner Instance;

        public ItemOwner()
        {
            // The first ItemOwner constructed becomes Instance, and later ones, including those
            // made by Clone, leave it unchanged.
            if (Instance == null)
            {
                Instance = this;
            }
        }

        public ItemOwner Clone()
        {
            ItemOwner copy = new ItemOwner();
            foreach (var settings in this)
            {
                // Entries are added through Duplicate rather than shared by reference.
                copy.Add(settings.Duplicate());
            }
            return copy;
        }

        public PrintSettings this[string name]
        {
            get
            {
                PrintSettings found = null;
                foreach (PrintSettings settings in this)
                {
                    // The first entry whose PaperName equals name is returned, or null when none
                    // matches.
                    if (settings.PaperName == name)
                    {
                        found = settings;
                        break;
                    }
                }
                return found;
            }
        }

        public void ReadFrom(BinaryReader reader)
        {
            // Entries read here are appended to any already in the list, in the count-then-entries
            // layout that WriteTo produces.
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                PrintSettings settings = new PrintSettings();
                settings.ReadFrom(reader);
                Add(settings);
            }
        }

        public void WriteTo(BinaryWriter writer)
        {
            writer.Write(Count);
            foreach (PrintSettings settings in this)
            {
                settings.WriteTo(writer);
            }
        }

        public PrintSettings getInstanceNamed(string name)
        {
            return this[name];
        }

        public void Read(BinaryReader reader)
        {
            this.ReadFrom(reader);
        }

        public void Write(BinaryWriter writer)
        {
            this.WriteTo(writer);
        }

        public ItemOwner Copy()
        {
            return this.Clone();
        }
    }
}
