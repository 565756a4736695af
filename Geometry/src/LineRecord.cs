/*
 * Parses one record from a text stream of alternating code and value lines into a keyed attribute
 * map. ReadRecord pulls each pair through readFillType, files selected codes under fixed keys, and
 * stops at code 0. The constructor's defaults stay in place unless a matching code overwrites
 * them.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Geometry
{
    public class LineRecord
    {               
        /// <summary>
        /// Code from the most recent pair; 0 ends ReadRecord's loop.
        /// </summary>
        protected int LineNumber;
        protected string Line;
        private Dictionary<string, Object> attributes;
        private string layer;

        public Dictionary<string, Object> GetValues()
        {
            return attributes;
        }

        public string GetLabel()
        {
            return this.layer;
        }


        public LineRecord()
        {
            attributes = new Dictionary<string, object>();
            // Default reflective value, replaced by the value line of code 5 if the record has
            // one.
            this.GetValues()["ObjReflective"] = StringDecoder.DecryptString4(1188681552);
            this.GetValues()["ObjColor"] = System.Drawing.Color.Black;
        }

        /// <summary>
        /// Values for codes 3, 4 and any unlisted code are read and dropped. The pair with code 0
        /// is also consumed, and its value line is returned so the caller sees what follows the
        /// record.
        /// </summary>
        public string ReadRecord(StreamReader stream)
        {
            this.readFillType(stream);
            while (this.LineNumber != 0)
            {
                switch (this.LineNumber)
                {
                    case 2:
                        attributes[StringDecoder.ResolveCachedString(1265196945)] = Line;
                        this.layer = Line;
                        break;
                    case 3:
                    case 4:
                        break;
                    case 5:
                        attributes["ObjReflective"] = Line;
                        break;
                    case 6:
                        attributes[StringDecoder.DecodeString3(1596658714)] = Line;
                        break;
                    case 62:
                        // int.Parse throws FormatException if the value line is not an integer,
                        // which ends the read.
                        attributes[StringDecoder.ResolveCachedString(1265196720)] = int.Parse(Line);
                        break;
                    case 70:
                        attributes[StringDecoder.DecodeString2(417595728)] = ConversionHelpers.ToInt32Safe(Line);
                        break;
                    case 370:
                        attributes[StringDecoder.DecryptString4(1188681077)] = Line;
                        break;
                }
                this.readFillType(stream);
            }
            return this.Line;
        }

        private void readFillType(StreamReader stream)
        {
            this.LineNumber = ConversionHelpers.ToIntOrDefault(stream.ReadLine(), 0);
            this.Line = stream.ReadLine();
        }
    }
}
