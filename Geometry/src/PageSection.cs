/*
 * Collects the record blocks of one section. Read walks code/value line pairs until the $SKZ
 * marker or end of stream and hands each $SKB block to a RecordParser2 that reads from the same
 * reader. The records are kept in reading order. BuildNode exposes that list, and FindEntry
 * searches the entries of every record by title.
 */
using System.Collections.Generic;
using System.IO;

namespace Geometry
{
    public class PageSection : Section
    {
        private List<RecordParser2> records;
        public List<RecordParser2> BuildNode()
        {
            // The list itself is returned, so changes made by callers alter this section's
            // records.
            return records;
        }
        public PageSection(ReportDocument document)
            : base(document)
        {
            records = new List<RecordParser2>();
        }

        public override void Read(StreamReader reader)
        {

            base.ReadCurrentLine(reader);
            // End of stream also stops the loop, so a missing $SKZ simply ends the section.
            while (CurrentLine != null && CurrentLine != "$SKZ")
            {
                switch (CurrentLine)
                {
                    case "$SKB":
                        RecordParser2 record = new RecordParser2(Document);
                        record.Read(reader);
                        this.records.Add(record);
                        base.ReadCurrentLine(reader);
                        break;
                    default:
                        base.ReadCurrentLine(reader);
                        break;
                }
            }
        }

        /// <summary>
        /// Returns the first entry whose title matches exactly, scanning records in reading order,
        /// or null when none matches.
        /// </summary>
        public RecordParser FindEntry(string title)
        {
            foreach (RecordParser2 record in this.records)
            {
                foreach (RecordParser entry in record.BuildNode())
                {
                    if (entry.Title() == title)
                    {
                        return entry;
                    }
                }
            }
            return null;
        }
    }
}
