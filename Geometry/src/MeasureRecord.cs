/*
 * Reads one record of alternating code and value lines in the same way as LineRecord, and also
 * gathers repeated code-49 values into an ordered float list. ReadRecord calls readCoord for each
 * pair, sends each code into the attribute map or the sample list, and ends on code 0. GetSamples
 * then exposes the collected numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Geometry
{
    public partial class MeasureRecord
    {
        protected int LineNumber;
        protected string line;
        private Dictionary<string, Object> attributes;
        private string layer;
        /// <summary>
        /// Filled in file order by code 49, one entry per occurrence, so three code-49 pairs give
        /// three samples.
        /// </summary>
        private List<float> coordinates;

        public Dictionary<string, Object> GetValues()
        {
            return attributes;
        }

        public string GetLabel()
        {
            return this.layer;
        }

        public float[] GetSamples()
        {
            // ToArray returns a new array, so changing it leaves the stored list as it is.
            return coordinates.ToArray();
        }

        public MeasureRecord()
        {
            attributes = new Dictionary<string, Object>();
            // Defaults present before any line is read; codes read later may overwrite entries
            // that share a key with them.
            this.GetValues()["LayerName"] = "OCU";
            this.GetValues()["Color"] = System.Drawing.Color.Black;

            coordinates = new List<float>();
        }

        /// <summary>
        /// Returns the value line paired with the closing code 0; values for code 4 and for
        /// unlisted codes are skipped.
        /// </summary>
        public string ReadRecord(StreamReader stream)
        {
            this.readCoord(stream);
            while (this.LineNumber != 0)
            {
                switch (this.LineNumber)
                {
                    case 2:
                        attributes[StringDecoder.DecryptString(428062767)] = line;
                        this.layer = line;
                        break;
                    case 3:
                        attributes[StringDecoder.DecodeString3(1596658705)] = line;
                        break;
                    case 4:
                        break;
                    case 5:
                        attributes[StringDecoder.ResolveCachedString(1265196650)] = line;
                        break;
                    case 6:
                        attributes[StringDecoder.DecryptString2(920046814)] = line;
                        break;
                    case 40:
                        attributes[StringDecoder.ResolveCachedString(1265196435)] = ConversionHelpers.ToSingleSafe(line);
                        break;
                    case 49:
                        // Unlike the other codes, this appends rather than overwrites, so repeated
                        // codes accumulate.
                        this.coordinates.Add(ConversionHelpers.ToSingleSafe(line));
                        break;
                    case 62:
                        attributes[StringDecoder.DecryptString4(1188681038)] = int.Parse(line);
                        break;
                    case 70:
                        attributes[StringDecoder.DecodeString4(978986393)] = ConversionHelpers.ToInt32Safe(line);
                        break;
                    case 73:
                        attributes[StringDecoder.DecodeString3(1596658706)] = ConversionHelpers.ToInt32Safe(line);
                        break;
                }
                this.readCoord(stream);
            }
            return this.line;
        }

        private void readCoord(StreamReader stream)
        {
            // Each pair is two ReadLine calls: the code line, then its value.
            this.LineNumber = ConversionHelpers.ToIntOrDefault(stream.ReadLine(), 0);
            this.line = stream.ReadLine();
        }
    }
}
