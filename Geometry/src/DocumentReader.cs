using System.Collections.Generic;
using System.IO;

namespace Geometry
{
    /// <summary>
    /// Reads one table of the file: its layer-style entries as LineRecords and its pattern
    /// entries as MeasureRecords, up to the table's closing marker. It reads the table as
    /// RecordParser2 does for ReportDocument.
    /// </summary>
    public class DocumentReader : LayoutSection
    {
        private List<LineRecord> records;

        private List<MeasureRecord> measures;

        public DocumentReader(LayoutDocument document) : base(document)
        {
            this.records = new List<LineRecord>();
            this.measures = new List<MeasureRecord>();
        }

        /// <summary>
        /// The live list of entries, not a copy.
        /// </summary>
        public new List<LineRecord> Clone()
        {
            return this.records;
        }

        public List<MeasureRecord> GetContentItems()
        {
            return this.measures;
        }

        public override void ReadSection(StreamReader reader)
        {
            this.ReadValue(reader);
            while (this.rawValue != null && this.rawValue != StringDecoder.ResolveString3(1195819957))
            {
                switch (this.intValue)
                {
                    case 0:
                    {
                        string text = this.rawValue;
                        if (text == StringDecoder.ResolveString2(2082973889))
                        {
                            LineRecord record = new LineRecord();
                            this.rawValue = record.ReadRecord(reader);
                            this.records.Add(record);
                        }
                        else if (text == StringDecoder.ResolveString3(1195819706))
                        {
                            MeasureRecord measure = new MeasureRecord();
                            this.rawValue = measure.ReadRecord(reader);
                            this.measures.Add(measure);
                        }
                        else
                        {
                            // An entry of another kind is skipped up to the next code 0 pair.
                            this.ReadValue(reader);
                            while (this.intValue != 0)
                            {
                                this.ReadValue(reader);
                            }
                        }
                        break;
                    }
                    case 2:
                        this.values[StringDecoder.DecryptString(65597325)] = this.rawValue;
                        this.ReadValue(reader);
                        break;
                    case 5:
                        this.values[StringDecoder.DecodeString2(673209704)] = this.rawValue;
                        this.ReadValue(reader);
                        break;
                    default:
                        this.ReadValue(reader);
                        break;
                }
            }
        }
    }
}
