/*
 * Reads records from a text stream laid out as alternating lines, an integer code line followed by
 * a value line, and stores each value in a dictionary under a key produced by StringDecoder.
 * ReadPair loads each pair into two shared fields. Each Parse method loops over pairs, using the
 * code to choose a key and a conversion, and returns the value paired with the final code 0 so the
 * caller can choose the next reader. Some readers also build PropertyBag4 children for repeated
 * points, or store points under keys built from an index. Setting Name fills type defaults that
 * later parsing can overwrite, Clone copies values and children into a new record, and a few
 * static helpers at the end read or set one property of a version, form or control.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace Geometry
{
    /// <summary>
    /// Holds one parsed record: a name, a dictionary of boxed values of mixed types (strings,
    /// doubles, int and uint defaults, and whatever the integer parser returns) and a list of child
    /// bags. The parse methods write into this instance's own dictionary and children, and they
    /// share the reader position through ReadPair.
    /// </summary>
    public class Record
    {
        /// <summary>
        /// Holds the code from the most recent ReadPair. Every loop in the parse methods tests it,
        /// so each pass must end with a ReadPair; without one, the loop would handle the same pair
        /// forever.
        /// </summary>
        protected int LeadCode;
        /// <summary>
        /// Holds the raw value line paired with LeadCode. Each case converts it for its own code,
        /// and its content once the code is 0 becomes the parse method's return value.
        /// </summary>
        protected string lineValue;
        /// <summary>
        /// Stays null until the Name setter runs, and ApplyDefaults compares it against each known
        /// name.
        /// </summary>
        private string name = null;
        /// <summary>
        /// Created by the constructor and never replaced, so the reference from NumberHelper stays
        /// valid for the record's life. Values are boxed, so readers must unbox with the exact
        /// stored type: a default stored as 0u must be read back as uint, not int.
        /// </summary>
        private Dictionary<string, object> values;
        /// <summary>
        /// The null initializer is replaced by a new list in the constructor, so Clone and the
        /// parse methods can add to it without a null check.
        /// </summary>
        private List<PropertyBag4> children = null;

        /// <summary>
        /// The static constructor initialises the string decoder before any key lookup in this
        /// class can run.
        /// </summary>
        [System.Security.SecuritySafeCritical]
        static Record()
        {
            StringDecoder.Initialize();
        }

        /// <summary>
        /// The getter returns null for a record whose Name was never set.
        /// </summary>
        public string Name
        {
            get
            {
                return this.name;
            }
            // Setting Name re-applies the type defaults. Defaults can overwrite values already
            // stored under the same keys, so set Name before reading data into the record.
            set
            {
                this.name = value;
                this.ApplyDefaults();
            }
        }

        /// <summary>
        /// Returns the record's own dictionary, not a copy, so entries a caller adds, changes or
        /// removes show up in Clone and in later parsing of this record.
        /// </summary>
        public Dictionary<string, object> NumberHelper()
        {
            return this.values;
        }

        /// <summary>
        /// Returns the live list, so children a caller adds or removes change what Clone copies.
        /// </summary>
        public List<PropertyBag4> Children
        {
            get
            {
                return this.children;
            }
        }

        /// <summary>
        /// Every new record starts with two default entries, which the parse methods may overwrite.
        /// </summary>
        public Record()
        {
            this.values = new Dictionary<string, object>();
            // The first default key is the key that code 8 writes in ParseBlockTwelve, and the
            // second is the key that code 5 writes in ParseBlockTwo and ParseBlockThree, so those
            // codes replace these defaults when they appear.
            this.values[StringDecoder.DecryptString3(871139712)] = StringDecoder.ResolveCachedString(1265196903);
            // Writing through NumberHelper reaches the same dictionary as writing to the field on
            // the line above.
            this.NumberHelper()[StringDecoder.DecodeString3(1596659681)] = StringDecoder.DecodeString(1390533207);
            this.children = new List<PropertyBag4>();
        }

        /// <summary>
        /// The clone gets the defaults for Name first, and the copied values then overwrite them.
        /// Values are copied as references, and the children are cloned one by one.
        /// </summary>
        public Record Clone()
        {
            // The new record already holds the two constructor defaults. They stay in the clone
            // only if the source no longer has those keys, because the copy loop overwrites every
            // key the source holds.
            Record clone = new Record();
            // Assigning Name here runs ApplyDefaults on the clone before the copy, so the clone
            // ends with the source's values plus any default keys the source lacks.
            clone.Name = this.name;
            foreach (string key in this.values.Keys)
            {
                // The loop enumerates this record's dictionary while writing only to the clone's
                // dictionary, so the collection being enumerated is never changed.
                clone.NumberHelper()[key] = this.values[key];
            }

            if (this.children.Count > 0)
            {
                foreach (PropertyBag4 child in this.children)
                {
                    // The clone's list holds whatever each child's Clone returns, in the same
                    // order as the source list.
                    clone.children.Add(child.Clone());
                }
            }

            return clone;
        }

        /// <summary>
        /// Fills type-specific default values for the known entity names. Names that match none of
        /// them leave the values unchanged.
        /// </summary>
        private void ApplyDefaults()
        {
            // The four checks are separate if statements, not else-if, so every call tests the
            // name against each of them. A name matching more than one would get each group's
            // defaults in order, with later groups writing last.
            if (PolylineVisual3D.StringEquals(this.name, StringDecoder.ResolveCachedString(1265196652), 711, 685)
                || PolylineVisual3D.StringEquals(this.name, StringDecoder.DecryptString4(1188681029), 893, 791))
            {
                // This default is boxed as uint, the two entries after the doubles are boxed as
                // int, and the rest are doubles. Code that unboxes these values must use the
                // matching type, because unboxing a boxed uint as int throws InvalidCastException.
                this.values[StringDecoder.DecodeString3(1596659682)] = 0u;
                this.values[StringDecoder.DecryptString4(1188681028)] = 1.0;
                this.values[StringDecoder.DecryptString4(1188681031)] = 0.0;
                this.values[StringDecoder.DecryptString4(1188681030)] = 0;
                this.values[StringDecoder.ResolveCachedString(1265196653)] = 0;
            }

            // The first key set here is the key that code 48 writes in ParseBlockFifteen, so a
            // parsed code 48 replaces the 1.0 default.
            if (PolylineVisual3D.StringEquals(this.name, StringDecoder.DecodeString4(978986604), 843, 801))
            {
                this.values[StringDecoder.ResolveCachedString(1265196642)] = 1.0;
                this.values[StringDecoder.ResolveCachedString(1265196643)] = 0.0;
            }

            if (PolylineVisual3D.StringEquals(this.name, StringDecoder.ResolveCachedString(1265196640), 186, 208))
            {
                this.values[StringDecoder.DecryptString4(1188681081)] = 1.0;
                this.values[StringDecoder.DecryptString4(1188681080)] = 1.0;
                this.values[StringDecoder.DecryptString4(1188681083)] = 1.0;
                // The first group also sets this key to 0.0, and code 50 writes it in
                // ParseBlockSix, so a parsed code 50 there replaces the default.
                this.values[StringDecoder.DecryptString4(1188681031)] = 0.0;
            }

            if (PolylineVisual3D.StringEquals(this.name, StringDecoder.DecryptString4(1188681082), 661, 767))
            {
                // The second entry in this group uses the key that code 42 writes in
                // ParseBlockFour, so a parsed code 42 replaces the full-turn default.
                this.values[StringDecoder.DecodeString3(1596659683)] = 0.0;
                // A full turn, 2 × 3.141592653589793 ≈ 6.2832, is the default for this key.
                this.values[StringDecoder.DecodeString3(1596659711)] = 2.0 * 3.141592653589793;
            }
        }

        /// <summary>
        /// Reads one code line and one value line. A code line that does not parse as an integer
        /// becomes 0, which ends every loop that checks for code 0. At end of stream the value
        /// becomes null.
        /// </summary>
        private void ReadPair(StreamReader reader)
        {
            // The code line is read through VectorExtensions.ReadNextLine and converted by
            // ConversionHelpers.ToIntOrDefault with 0 as the fallback, and one more line is then
            // taken as the value.
            this.LeadCode = ConversionHelpers.ToIntOrDefault(VectorExtensions.ReadNextLine(reader, 160, 177), 0);
            // The value line is kept exactly as ReadLine returns it, without trimming, so string
            // entries keep any surrounding spaces and the numeric conversions receive them too.
            this.lineValue = reader.ReadLine();
        }

        /// <summary>
        /// Stores text codes 5, 6 and 8 as strings, codes 10 to 48 as doubles, and code 62 through
        /// BranchGenerator.ParseInt. Codes with no case are read and dropped, and a code that
        /// appears twice keeps its last value. For example, the pairs 10/1.5, 10/2.5 and then
        /// 0/NEXT leave 2.5 under the code 10 key and return NEXT.
        /// </summary>
        public string ParseBlockOne(StreamReader reader)
        {
            // The first pair is read before the loop test so that the test sees a real code. A
            // block that starts directly with code 0 stores nothing and returns that pair's value.
            this.ReadPair(reader);
            // Each block reader runs until code 0 and returns the value paired with that 0, which
            // the caller can use to choose the next reader.
            while (this.LeadCode != 0)
            {
                // A code with no case leaves the switch untouched, and the ReadPair after it still
                // advances, so unknown codes are skipped one pair at a time.
                switch (this.LeadCode)
                {
                    case 5:
                        this.values[StringDecoder.DecryptString(428063078)] = this.lineValue;
                        break;

                    case 6:
                        this.values[StringDecoder.DecryptString4(1188681558)] = this.lineValue;
                        break;

                    case 8:
                        this.values[StringDecoder.DecodeString2(417595719)] = this.lineValue;
                        break;

                    case 10:
                        this.values[StringDecoder.DecodeText(1401823121)] = RotatableMeshNode.ParseDouble(this.lineValue, 686, 756);
                        break;

                    case 11:
                        this.values[StringDecoder.DecryptString(428063079)] = RotatableMeshNode.ParseDouble(this.lineValue, 897, 987);
                        break;

                    case 20:
                        this.values[StringDecoder.DecodeString3(1596659684)] = RotatableMeshNode.ParseDouble(this.lineValue, 1003, 945);
                        break;

                    case 21:
                        this.values[StringDecoder.DecodeString(1390532698)] = RotatableMeshNode.ParseDouble(this.lineValue, 529, 587);
                        break;

                    case 30:
                        this.values[StringDecoder.DecryptString2(920046792)] = RotatableMeshNode.ParseDouble(this.lineValue, 920, 962);
                        break;

                    case 31:
                        // Code 31 goes through double.Parse rather than
                        // RotatableMeshNode.ParseDouble. Text that is not a number in the current
                        // culture throws FormatException, and a null value throws
                        // ArgumentNullException.
                        this.values[StringDecoder.DecryptString3(871139718)] = double.Parse(this.lineValue);
                        break;

                    case 39:
                        this.values[StringDecoder.DecryptString3(871139719)] = RotatableMeshNode.ParseDouble(this.lineValue, 850, 776);
                        break;

                    case 48:
                        this.values[StringDecoder.DecodeString4(978986387)] = RotatableMeshNode.ParseDouble(this.lineValue, 1010, 936);
                        break;

                    case 62:
                        this.values[StringDecoder.DecodeString(1390532699)] = BranchGenerator.ParseInt(this.lineValue, 686, 755);
                        break;
                }

                this.ReadPair(reader);
            }

            // Returns the value on the code 0 line. The reader is left just after that pair, so
            // the next reader starts on the following code line.
            return this.lineValue;
        }

        /// <summary>
        /// Same loop shape as ParseBlockOne with fewer codes, and no cases for 11, 21 or 31. Its
        /// code 5 key is the second constructor default, so a code 5 here replaces that default,
        /// and its code 30 key is the same as ParseBlockOne's code 30 key.
        /// </summary>
        public string ParseBlockTwo(StreamReader reader)
        {
            this.ReadPair(reader);
            while (this.LeadCode != 0)
            {
                switch (this.LeadCode)
                {
                    case 5:
                        this.values[StringDecoder.DecodeString3(1596659681)] = this.lineValue;
                        break;

                    case 6:
                        this.values[StringDecoder.DecryptString(428062765)] = this.lineValue;
                        break;

                    case 8:
                        this.values[StringDecoder.DecryptString2(920046795)] = this.lineValue;
                        break;

                    case 10:
                        this.values[StringDecoder.DecryptString3(871139717)] = RotatableMeshNode.ParseDouble(this.lineValue, 1007, 949);
                        break;

                    case 20:
                        this.values[StringDecoder.DecodeText(1401823122)] = RotatableMeshNode.ParseDouble(this.lineValue, 69, 31);
                        break;

                    case 30:
                        // As with ParseBlockOne's code 31, double.Parse throws here on text it
                        // cannot read as a number, instead of passing it through the ParseDouble
                        // helper.
                        this.values[StringDecoder.DecryptString2(920046792)] = double.Parse(this.lineValue);
                        break;

                    case 39:
                        this.values[StringDecoder.DecodeString2(417595718)] = RotatableMeshNode.ParseDouble(this.lineValue, 530, 584);
                        break;

                    case 48:
                        this.values[StringDecoder.DecodeString(1390532693)] = RotatableMeshNode.ParseDouble(this.lineValue, 954, 992);
                        break;

                    case 62:
                        this.values[StringDecoder.ResolveCachedString(1265196720)] = BranchGenerator.ParseInt(this.lineValue, 129, 220);
                        break;
                }

                this.ReadPair(reader);
            }

            return this.lineValue;
        }

        /// <summary>
        /// Handles codes 5, 6, 8, 10, 20, 30, 39, 40, 48 and 62 and ends at code 0. Its keys for
        /// codes 5, 6, 8, 39, 48 and 62 are the same as ParseBlockTwo's, so either reader fills
        /// those entries, and code 5 again replaces the second constructor default.
        /// </summary>
        public string ParseBlockThree(StreamReader reader)
        {
            this.ReadPair(reader);
            while (this.LeadCode != 0)
            {
                switch (this.LeadCode)
                {
                    case 5:
                        this.values[StringDecoder.DecodeString3(1596659681)] = this.lineValue;
                        break;

                    case 6:
                        this.values[StringDecoder.DecryptString(428062765)] = this.lineValue;
                        break;

                    case 8:
                        this.values[StringDecoder.DecryptString2(920046795)] = this.lineValue;
                        break;

                    case 10:
                        this.values[StringDecoder.DecryptString4(1188681085)] = RotatableMeshNode.ParseDouble(this.lineValue, 574, 612);
                        break;

                    case 20:
                        this.values[StringDecoder.DecodeString4(978986386)] = RotatableMeshNode.ParseDouble(this.lineValue, 21, 79);
                        break;

                    case 30:
                        this.values[StringDecoder.DecodeString3(1596659685)] = RotatableMeshNode.ParseDouble(this.lineValue, 869, 831);
                        break;

                    case 39:
                        this.values[StringDecoder.DecodeString2(417595718)] = RotatableMeshNode.ParseDouble(this.lineValue, 284, 326);
                        break;

                    case 40:
                        // Code 40 is read with double.Parse, so a malformed or missing value line
                        // throws instead of going through the ParseDouble helper.
                        this.values[StringDecoder.ResolveCachedString(1265196641)] = double.Parse(this.lineValue);
                        break;

                    case 48:
                        this.values[StringDecoder.DecodeString(1390532693)] = RotatableMeshNode.ParseDouble(this.lineValue, 896, 986);
                        break;

                    case 62:
                        this.values[StringDecoder.ResolveCachedString(1265196720)] = BranchGenerator.ParseInt(this.lineValue, 372, 297);
                        break;
                }

                this.ReadPair(reader);
            }

            return this.lineValue;
        }

        /// <summary>
        /// Uses ParseBlockOne's keys for codes 5, 6, 8, 39, 48 and 62, adds doubles for codes 40,
        /// 41 and 42, and has its own keys for codes 10 to 31. Code 42 writes the key that
        /// ApplyDefaults fills with a full turn, so a value from the stream replaces 2π.
        /// </summary>
        public string ParseBlockFour(StreamReader reader)
        {
            this.ReadPair(reader);
            while (this.LeadCode != 0)
            {
                switch (this.LeadCode)
                {
                    case 5:
                        this.values[StringDecoder.DecryptString(428063078)] = this.lineValue;
                        break;

                    case 6:
                        this.values[StringDecoder.DecryptString4(1188681558)] = this.lineValue;
                        break;

                    case 8:
                        this.values[StringDecoder.DecodeString2(417595719)] = this.lineValue;
                        break;

                    case 10:
                        this.values[StringDecoder.DecodeText(1401823123)] = RotatableMeshNode.ParseDouble(this.lineValue, 227, 185);
                        break;

                    case 11:
                        this.values[StringDecoder.ResolveCachedString(1265196646)] = RotatableMeshNode.ParseDouble(this.lineValue, 727, 653);
                        break;

                    case 20:
                        this.values[StringDecoder.DecodeString3(1596659686)] = RotatableMeshNode.ParseDouble(this.lineValue, 270, 340);
                        break;

                    case 21:
                        this.values[StringDecoder.DecryptString(428063076)] = RotatableMeshNode.ParseDouble(this.lineValue, 442, 480);
                        break;

                    case 30:
                        this.values[StringDecoder.DecryptString2(920046794)] = RotatableMeshNode.ParseDouble(this.lineValue, 609, 571);
                        break;

                    case 31:
                        this.values[StringDecoder.DecodeString2(417595737)] = RotatableMeshNode.ParseDouble(this.lineValue, 932, 1022);
                        break;

                    case 39:
                        this.values[StringDecoder.DecryptString3(871139719)] = RotatableMeshNode.ParseDouble(this.lineValue, 27, 65);
                        break;

                    case 40:
                        this.values[StringDecoder.DecryptString4(1188681084)] = RotatableMeshNode.ParseDouble(this.lineValue, 186, 224);
                        break;

                    case 41:
                        // Codes 41 and 42 use double.Parse, so each throws on text that is not a
                        // number in the current culture.
                        this.values[StringDecoder.DecodeString4(978986385)] = double.Parse(this.lineValue);
                        break;

                    case 42:
                        this.values[StringDecoder.DecodeString3(1596659711)] = double.Parse(this.lineValue);
                        break;

                    case 48:
                        this.values[StringDecoder.DecodeString4(978986387)] = RotatableMeshNode.ParseDouble(this.lineValue, 302, 372);
                        break;

                    case 62:
                        this.values[StringDecoder.DecodeString(1390532699)] = BranchGenerator.ParseInt(this.lineValue, 816, 877);
                        break;
                }

                this.ReadPair(reader);
            }

            return this.lineValue;
        }

        /// <summary>
        /// Adds text codes 1 and 7 to codes 5, 6 and 8, reads doubles for codes 10 to 50, and reads
        /// codes 62, 72 and 73 as integers. The first pair is read before the default is stored.
        /// The order does not matter, because the default is a fixed value and the loop starts only
        /// afterwards.
        /// </summary>
        public string ParseBlockFive(StreamReader reader)
        {
            this.ReadPair(reader);
            // A default is stored before the loop, and code 7 overwrites it when present.
            this.values[StringDecoder.DecryptString2(920046805)] = StringDecoder.DecryptString4(1188681087);
            while (this.LeadCode != 0)
            {
                switch (this.LeadCode)
                {
                    case 1:
                        this.values[StringDecoder.DecryptString3(871139739)] = this.lineValue;
                        break;

                    case 5:
                        this.values[StringDecoder.DecodeString(1390533517)] = this.lineValue;
                        break;

                    case 6:
                        this.values[StringDecoder.DecodeString4(978986384)] = this.lineValue;
                        break;

                    case 7:
                        this.values[StringDecoder.DecryptString2(920046805)] = this.lineValue;
                        break;

                    case 8:
                        this.values[StringDecoder.DecryptString4(1188681086)] = this.lineValue;
                        break;

                    case 10:
                        this.values[StringDecoder.ResolveCachedString(1265196647)] = RotatableMeshNode.ParseDouble(this.lineValue, 796, 838);
                        break;

                    case 11:
                        this.values[StringDecoder.DecryptString3(871139716)] = RotatableMeshNode.ParseDouble(this.lineValue, 53, 111);
                        break;

                    case 20:
                        this.values[StringDecoder.DecryptString(428063077)] = RotatableMeshNode.ParseDouble(this.lineValue, 816, 874);
                        break;

                    case 21:
                        this.values[StringDecoder.DecodeString4(978986391)] = RotatableMeshNode.ParseDouble(this.lineValue, 454, 412);
                        break;

                    case 30:
                        this.values[StringDecoder.DecodeString2(417595736)] = RotatableMeshNode.ParseDouble(this.lineValue, 418, 504);
                        break;

                    case 31:
                        this.values[StringDecoder.DecodeText(1401823125)] = RotatableMeshNode.ParseDouble(this.lineValue, 215, 141);
                        break;

                    case 39:
                        this.values[StringDecoder.DecodeText(1401823124)] = RotatableMeshNode.ParseDouble(this.lineValue, 412, 454);
                        break;

                    case 40:
                        this.values[StringDecoder.DecryptString2(920046804)] = RotatableMeshNode.ParseDouble(this.lineValue, 934, 1020);
                        break;

                    case 41:
                        this.values[StringDecoder.DecryptString(428063386)] = double.Parse(this.lineValue);
                        break;

                    case 48:
                        this.values[StringDecoder.DecodeString3(1596659687)] = RotatableMeshNode.ParseDouble(this.lineValue, 153, 195);
                        break;

                    case 50:
                        // Code 50 goes through double.Parse, so a value line it cannot read as a
                        // number throws.
                        this.values[StringDecoder.DecodeString(1390532695)] = double.Parse(this.lineValue);
                        break;

                    case 62:
                        this.values[StringDecoder.DecryptString3(871140047)] = BranchGenerator.ParseInt(this.lineValue, 632, 549);
                        break;

                    case 72:
                        this.values[StringDecoder.DecodeString(1390532692)] = BranchGenerator.ParseInt(this.lineValue, 163, 254);
                        break;

                    case 73:
                        this.values[StringDecoder.DecryptString4(1188681073)] = BranchGenerator.ParseInt(this.lineValue, 462, 403);
                        break;
                }

                this.ReadPair(reader);
            }

            return this.lineValue;
        }

        /// <summary>
        /// Shares keys with ParseBlockFive for codes 6, 7, 8, 39, 40, 48 and 62. It has no case for
        /// code 5, so a code 5 pair is skipped. Codes 1 and 3 append text instead of replacing it,
        /// and codes 71, 72 and 73 are read as integers.
        /// </summary>
        public string ParseBlockSix(StreamReader reader)
        {
            this.ReadPair(reader);
            // The key read in the concatenation below must already hold a string, or the cast
            // fails. This line seeds a value for that purpose only if the two keys match.
            this.values[StringDecoder.DecodeString2(417595739)] = StringDecoder.DecodeText(1401822842);
            while (this.LeadCode != 0)
            {
                switch (this.LeadCode)
                {
                    case 1:
                    case 3:
                        // Codes 1 and 3 both append text onto a stored value, so repeated parts
                        // join in the order they are read.
                        this.values[StringDecoder.DecodeString4(978986639)] = ((string) this.values[StringDecoder.DecryptString2(920046598)]) + this.lineValue;
                        break;

                    case 6:
                        this.values[StringDecoder.DecodeString4(978986384)] = this.lineValue;
                        break;

                    case 7:
                        this.values[StringDecoder.DecryptString2(920046805)] = this.lineValue;
                        break;

                    case 8:
                        this.values[StringDecoder.DecryptString4(1188681086)] = this.lineValue;
                        break;

                    case 10:
                        this.values[StringDecoder.ResolveCachedString(1265196644)] = RotatableMeshNode.ParseDouble(this.lineValue, 75, 17);
                        break;

                    case 11:
                        this.values[StringDecoder.DecodeString4(978986390)] = RotatableMeshNode.ParseDouble(this.lineValue, 319, 357);
                        break;

                    case 20:
                        this.values[StringDecoder.DecryptString(428063387)] = RotatableMeshNode.ParseDouble(this.lineValue, 49, 107);
                        break;

                    case 21:
                        this.values[StringDecoder.DecodeText(1401823126)] = RotatableMeshNode.ParseDouble(this.lineValue, 822, 876);
                        break;

                    case 30:
                        this.values[StringDecoder.DecodeString2(417595738)] = RotatableMeshNode.ParseDouble(this.lineValue, 181, 239);
                        break;

                    case 31:
                        this.values[StringDecoder.DecodeString3(1596658712)] = RotatableMeshNode.ParseDouble(this.lineValue, 340, 270);
                        break;

                    case 39:
                        this.values[StringDecoder.DecodeText(1401823124)] = RotatableMeshNode.ParseDouble(this.lineValue, 776, 850);
                        break;

                    case 40:
                        this.values[StringDecoder.DecryptString2(920046804)] = RotatableMeshNode.ParseDouble(this.lineValue, 869, 831);
                        break;

                    case 41:
                        this.values[StringDecoder.ResolveCachedString(1265196645)] = RotatableMeshNode.ParseDouble(this.lineValue, 133, 223);
                        break;

                    case 44:
                        // Code 44 uses double.Parse, so it throws on text that is not a number in
                        // the current culture.
                        this.values[StringDecoder.DecodeString2(417595741)] = double.Parse(this.lineValue);
                        break;

                    case 48:
                        this.values[StringDecoder.DecodeString3(1596659687)] = RotatableMeshNode.ParseDouble(this.lineValue, 1002, 944);
                        break;

                    case 50:
                        // Code 50 writes the key that two of ApplyDefaults' groups set to 0.0, so
                        // a parsed value replaces that default when the name matched either group.
                        this.values[StringDecoder.DecryptString4(1188681031)] = double.Parse(this.lineValue);
                        break;

                    case 62:
                        this.values[StringDecoder.DecryptString3(871140047)] = BranchGenerator.ParseInt(this.lineValue, 1, 92);
                        break;

                    case 71:
                        this.values[StringDecoder.DecodeString(1390532694)] = BranchGenerator.ParseInt(this.lineValue, 222, 131);
                        break;

                    case 72:
                        this.values[StringDecoder.DecryptString4(1188681072)] = BranchGenerator.ParseInt(this.lineValue, 180, 233);
                        break;

                    case 73:
                        this.values[StringDecoder.DecryptString3(871139738)] = BranchGenerator.ParseInt(this.lineValue, 838, 795);
                        break;
                }

                this.ReadPair(reader);
            }

            return this.lineValue;
        }

        /// <summary>
        /// Uses the same keys as ParseBlockOne and ParseBlockFour for codes 5, 6, 8, 39, 48 and 62.
        /// It shares ParseBlockFour's keys for codes 10, 20 and 30, has its own key for code 40,
        /// and adds codes 50 and 51.
        /// </summary>
        public string ParseBlockSeven(StreamReader reader)
        {
            this.ReadPair(reader);
            while (this.LeadCode != 0)
            {
                switch (this.LeadCode)
                {
                    case 5:
                        this.values[StringDecoder.DecryptString(428063078)] = this.lineValue;
                        break;

                    case 6:
                        this.values[StringDecoder.DecryptString4(1188681558)] = this.lineValue;
                        break;

                    case 8:
                        this.values[StringDecoder.DecodeString2(417595719)] = this.lineValue;
                        break;

                    case 10:
                        this.values[StringDecoder.DecodeText(1401823123)] = RotatableMeshNode.ParseDouble(this.lineValue, 76, 22);
                        break;

                    case 20:
                        this.values[StringDecoder.DecodeString3(1596659686)] = RotatableMeshNode.ParseDouble(this.lineValue, 276, 334);
                        break;

                    case 30:
                        this.values[StringDecoder.DecryptString2(920046794)] = RotatableMeshNode.ParseDouble(this.lineValue, 477, 391);
                        break;

                    case 39:
                        this.values[StringDecoder.DecryptString3(871139719)] = RotatableMeshNode.ParseDouble(this.lineValue, 623, 565);
                        break;

                    case 40:
                        this.values[StringDecoder.DecryptString(428063384)] = RotatableMeshNode.ParseDouble(this.lineValue, 989, 903);
                        break;

                    case 48:
                        this.values[StringDecoder.DecodeString4(978986387)] = RotatableMeshNode.ParseDouble(this.lineValue, 739, 697);
                        break;

                    case 50:
                        this.values[StringDecoder.DecodeString(1390532689)] = RotatableMeshNode.ParseDouble(this.lineValue, 342, 268);
                        break;

                    case 51:
                        // Code 51 goes through double.Parse, so it throws on text it cannot read
                        // as a number.
                        this.values[StringDecoder.DecryptString3(871140327)] = double.Parse(this.lineValue);
                        break;

                    case 62:
                        this.values[StringDecoder.DecodeString(1390532699)] = BranchGenerator.ParseInt(this.lineValue, 383, 290);
                        break;
                }

                this.ReadPair(reader);
            }

            return this.lineValue;
        }

        /// <summary>
        /// Reads codes 10 to 13, 20 to 23 and 30 to 33 as doubles, each under its own key, with
        /// text codes 5, 6 and 8 sharing ParseBlockFive's keys. The last code of each run, 13, 23
        /// and 33, goes through double.Parse and throws on malformed text.
        /// </summary>
        public string ParseBlockEight(StreamReader reader)
        {
            this.ReadPair(reader);
            while (this.LeadCode != 0)
            {
                switch (this.LeadCode)
                {
                    case 5:
                        this.values[StringDecoder.DecodeString(1390533517)] = this.lineValue;
                        break;

                    case 6:
                        this.values[StringDecoder.DecodeString4(978986384)] = this.lineValue;
                        break;

                    case 8:
                        this.values[StringDecoder.DecryptString4(1188681086)] = this.lineValue;
                        break;

                    case 10:
                        this.values[StringDecoder.DecryptString2(920046807)] = RotatableMeshNode.ParseDouble(this.lineValue, 211, 137);
                        break;

                    case 11:
                        this.values[StringDecoder.DecodeString2(417595740)] = RotatableMeshNode.ParseDouble(this.lineValue, 121, 35);
                        break;

                    case 12:
                        this.values[StringDecoder.DecryptString3(871139737)] = RotatableMeshNode.ParseDouble(this.lineValue, 590, 532);
                        break;

                    case 13:
                        this.values[StringDecoder.DecryptString2(920046806)] = double.Parse(this.lineValue);
                        break;

                    case 20:
                        this.values[StringDecoder.ResolveCachedString(1265196442)] = RotatableMeshNode.ParseDouble(this.lineValue, 276, 334);
                        break;

                    case 21:
                        this.values[StringDecoder.DecodeString(1390532688)] = RotatableMeshNode.ParseDouble(this.lineValue, 434, 488);
                        break;

                    case 22:
                        this.values[StringDecoder.DecodeString4(978986389)] = RotatableMeshNode.ParseDouble(this.lineValue, 654, 724);
                        break;

                    case 23:
                        this.values[StringDecoder.DecryptString(428063390)] = double.Parse(this.lineValue);
                        break;

                    case 30:
                        this.values[StringDecoder.DecryptString(428063385)] = RotatableMeshNode.ParseDouble(this.lineValue, 977, 907);
                        break;

                    case 31:
                        this.values[StringDecoder.DecryptString4(1188681075)] = RotatableMeshNode.ParseDouble(this.lineValue, 520, 594);
                        break;

                    case 32:
                        this.values[StringDecoder.DecodeText(1401823127)] = RotatableMeshNode.ParseDouble(this.lineValue, 905, 979);
                        break;

                    case 33:
                        this.values[StringDecoder.DecodeString(1390532691)] = double.Parse(this.lineValue);
                        break;

                    case 39:
                        this.values[StringDecoder.DecodeText(1401823124)] = RotatableMeshNode.ParseDouble(this.lineValue, 118, 44);
                        break;

                    case 48:
                        this.values[StringDecoder.DecodeString3(1596659687)] = RotatableMeshNode.ParseDouble(this.lineValue, 801, 891);
                        break;

                    case 62:
                        this.values[StringDecoder.DecryptString3(871140047)] = BranchGenerator.ParseInt(this.lineValue, 520, 597);
                        break;
                }

                this.ReadPair(reader);
            }

            return this.lineValue;
        }

        /// <summary>
        /// Handles text codes 2, 5, 6 and 8, doubles for codes 10 to 50, and code 62 as an integer,
        /// and ends at code 0. Codes 43 and 50 use double.Parse, so malformed text there throws.
        /// </summary>
        public string ParseBlockNine(StreamReader reader)
        {
            this.ReadPair(reader);
            // Defaults are set before the loop so that codes present in the stream override them.
            this.values[StringDecoder.DecryptString(428063391)] = 0.0;
            this.values[StringDecoder.DecryptString(428063077)] = 0.0;
            this.values[StringDecoder.DecryptString(428063385)] = 0.0;
            this.values[StringDecoder.DecryptString(428063388)] = 1.0;
            this.values[StringDecoder.DecryptString(428063389)] = 1.0;
            // Code 43 in the loop writes this same key, so a stream with the pair 43/2.5 ends with
            // 2.5 here instead of 1.0.
            this.values[StringDecoder.DecryptString(428063378)] = 1.0;
            this.values[StringDecoder.DecryptString(428063379)] = 0.0;
            while (this.LeadCode != 0)
            {
                switch (this.LeadCode)
                {
                    case 2:
                        this.values[StringDecoder.DecryptString2(920046801)] = this.lineValue;
                        break;

                    case 5:
                        this.values[StringDecoder.DecodeText(1401822312)] = this.lineValue;
                        break;

                    case 6:
                        this.values[StringDecoder.DecryptString(428062765)] = this.lineValue;
                        break;

                    case 8:
                        this.values[StringDecoder.DecodeString3(1596659691)] = this.lineValue;
                        break;

                    case 10:
                        this.values[StringDecoder.DecryptString4(1188681074)] = RotatableMeshNode.ParseDouble(this.lineValue, 195, 153);
                        break;

                    case 20:
                        this.values[StringDecoder.DecryptString3(871139736)] = RotatableMeshNode.ParseDouble(this.lineValue, 560, 618);
                        break;

                    case 30:
                        this.values[StringDecoder.DecodeString4(978986388)] = RotatableMeshNode.ParseDouble(this.lineValue, 545, 635);
                        break;

                    case 39:
                        this.values[StringDecoder.DecodeString2(417595718)] = RotatableMeshNode.ParseDouble(this.lineValue, 550, 636);
                        break;

                    case 41:
                        this.values[StringDecoder.DecodeText(1401822313)] = RotatableMeshNode.ParseDouble(this.lineValue, 219, 129);
                        break;

                    case 42:
                        this.values[StringDecoder.DecryptString2(920046800)] = RotatableMeshNode.ParseDouble(this.lineValue, 751, 693);
                        break;

                    case 43:
                        this.values[StringDecoder.DecryptString(428063378)] = double.Parse(this.lineValue);
                        break;

                    case 48:
                        this.values[StringDecoder.DecodeString(1390532693)] = RotatableMeshNode.ParseDouble(this.lineValue, 249, 163);
                        break;

                    case 50:
                        this.values[StringDecoder.DecodeString(1390532695)] = double.Parse(this.lineValue);
                        break;

                    case 62:
                        this.values[StringDecoder.ResolveCachedString(1265196720)] = BranchGenerator.ParseInt(this.lineValue, 26, 71);
                        break;
                }

                this.ReadPair(reader);
            }

            return this.lineValue;
        }

        /// <summary>
        /// Reads a header up to code 0, then a run of vertices, each introduced by a code 0 pair
        /// whose value equals a fixed marker string. Each vertex becomes a PropertyBag4 in
        /// children. The method returns the value of the first code 0 pair that is not the marker,
        /// which belongs to whatever follows the vertices.
        /// </summary>
        public string ParseEntries(StreamReader reader)
        {
            // This default stays in place when code 70 is absent.
            this.values[StringDecoder.DecodeString(1390532690)] = 0;
            this.ReadPair(reader);
            while (this.LeadCode != 0)
            {
                switch (this.LeadCode)
                {
                    case 5:
                        this.values[StringDecoder.ResolveCachedString(1265196650)] = this.lineValue;
                        break;

                    case 6:
                        this.values[StringDecoder.DecryptString4(1188681558)] = this.lineValue;
                        break;

                    case 8:
                        this.values[StringDecoder.DecryptString(428063084)] = this.lineValue;
                        break;

                    case 39:
                        this.values[StringDecoder.DecodeString4(978986395)] = RotatableMeshNode.ParseDouble(this.lineValue, 313, 355);
                        break;

                    case 48:
                        this.values[StringDecoder.DecodeString3(1596659687)] = RotatableMeshNode.ParseDouble(this.lineValue, 614, 572);
                        break;

                    case 62:
                        this.values[StringDecoder.DecodeString2(417595743)] = BranchGenerator.ParseInt(this.lineValue, 371, 302);
                        break;

                    case 70:
                        this.values[StringDecoder.ResolveCachedString(1265196443)] = BranchGenerator.ParseInt(this.lineValue, 836, 793);
                        break;
                }

                this.ReadPair(reader);
            }

            // vertexCount starts at -1 and is incremented on each code 10 inside a vertex, so the
            // stored count is vertexCount + 1. For example, three vertices each carrying code 10
            // give 2 + 1 = 3, and a record with no vertices stores 0.
            int vertexCount = -1;
            // The test uses the value of the code 0 pair that ended the previous loop. For
            // example, the sequence header, marker, vertex codes, marker, vertex codes, then 0
            // with another value gives two children and returns that other value.
            while (this.lineValue == StringDecoder.ResolveCachedString(1265196441))
            {
                // This ReadPair moves past the marker pair, so the inner loop starts on the
                // vertex's first code.
                this.ReadPair(reader);
                // A vertex first takes a default value from the parent record, or a fixed one if
                // the parent has none, and a code 5 inside the vertex overwrites it.
                PropertyBag4 vertex = new PropertyBag4();
                if (this.values.ContainsKey(StringDecoder.ResolveCachedString(1265196650)))
                {
                    vertex.GetValues()[StringDecoder.DecryptString4(1188681036)] = this.values[StringDecoder.DecodeText(1401822312)];
                }
                else
                {
                    vertex.GetValues()[StringDecoder.DecodeString4(978986394)] = StringDecoder.DecryptString(428062858);
                }

                // The vertex is added to children before its codes are read, and the loop below
                // keeps writing through the same vertex object.
                this.children.Add(vertex);
                while (this.LeadCode != 0)
                {
                    switch (this.LeadCode)
                    {
                        case 5:
                            vertex.GetValues()[StringDecoder.DecryptString4(1188681036)] = this.lineValue;
                            break;

                        case 10:
                            // The counter is shared across all vertices, so a vertex with two code
                            // 10 pairs counts twice while keeping only the second value.
                            vertexCount++;
                            vertex.GetValues()[StringDecoder.DecodeString3(1596658713)] = RotatableMeshNode.ParseDouble(this.lineValue, 951, 1005);
                            break;

                        case 20:
                            vertex.GetValues()[StringDecoder.ResolveCachedString(1265196440)] = RotatableMeshNode.ParseDouble(this.lineValue, 683, 753);
                            break;

                        case 30:
                            vertex.GetValues()[StringDecoder.DecodeString2(417595742)] = RotatableMeshNode.ParseDouble(this.lineValue, 35, 121);
                            break;

                        case 42:
                            vertex.GetValues()[StringDecoder.DecodeString4(978986605)] = RotatableMeshNode.ParseDouble(this.lineValue, 563, 617);
                            break;
                    }

                    this.ReadPair(reader);
                }
            }

            // The count is taken from code 10 occurrences, not from the number of vertex records
            // added, so a vertex that has no code 10 is not counted.
            this.values[StringDecoder.DecodeString(1390533131)] = vertexCount + 1;
            return this.lineValue;
        }

        /// <summary>
        /// Reads a header up to the first code 10, then a run of points given by codes 10, 20 and
        /// 42, and stores each point as a PropertyBag4 child holding x, y, bulge and a value taken
        /// from the record. The point run ends at the first code other than 10, 20 or 42, and the
        /// pairs after it up to code 0 are dropped.
        /// </summary>
        public string ParseRecords(StreamReader reader)
        {
            this.values[StringDecoder.DecodeString4(978986393)] = 0;
            this.ReadPair(reader);
            // This header loop stops at the first code 10 rather than at code 0, because code 10
            // begins the coordinate pairs. A stream that never yields code 10 keeps this loop
            // reading.
            while (this.LeadCode != 10)
            {
                switch (this.LeadCode)
                {
                    case 5:
                        this.values[StringDecoder.DecryptString(428063078)] = this.lineValue;
                        break;

                    case 6:
                        this.values[StringDecoder.DecryptString4(1188681558)] = this.lineValue;
                        break;

                    case 8:
                        this.values[StringDecoder.DecodeString2(417595719)] = this.lineValue;
                        break;

                    case 39:
                        this.values[StringDecoder.DecryptString3(871139719)] = RotatableMeshNode.ParseDouble(this.lineValue, 1000, 946);
                        break;

                    case 48:
                        this.values[StringDecoder.DecodeText(1401822314)] = RotatableMeshNode.ParseDouble(this.lineValue, 177, 235);
                        break;

                    case 62:
                        this.values[StringDecoder.DecodeString(1390532699)] = BranchGenerator.ParseInt(this.lineValue, 746, 695);
                        break;

                    case 70:
                        this.values[StringDecoder.DecryptString2(920046796)] = BranchGenerator.ParseInt(this.lineValue, 761, 676);
                        break;

                    case 90:
                        this.values[StringDecoder.DecryptString(428063376)] = BranchGenerator.ParseInt(this.lineValue, 968, 917);
                        break;
                }

                this.ReadPair(reader);
            }

            // x, y and bulge carry the point being collected across iterations. y is never reset
            // after a flush, so a point without code 20 repeats the previous point's y.
            double x = 0.0;
            double y = 0.0;
            double bulge = 0.0;
            PropertyBag4 vertex = null;
            // Vertices are written one step late. The first code 10 only drops pending from 2 to
            // 1, and every later code 10 flushes the x, y and bulge collected for the previous
            // point before starting the next one. With three points, two are added inside the loop
            // and the third after it.
            int pending = 2;
            // The body runs before the first test. The header loop exits only on code 10, so the
            // first pass always handles a code 10.
            do
            {
                switch (this.LeadCode)
                {
                    // Trace for 10/1, 20/2, 42/0.5, 10/3, 20/4, 10/5, 20/6, 0: the first 10 sets x
                    // to 1, the second flushes (1, 2, 0.5) and sets x to 3, the third flushes (3,
                    // 4, 0) and sets x to 5, and after the loop (5, 6, 0) is added, giving three
                    // children.
                    case 10:
                        pending--;
                        if (pending == 0)
                        {
                            vertex = new PropertyBag4();
                            vertex.GetValues()[StringDecoder.ResolveCachedString(1265196446)] = x;
                            vertex.GetValues()[StringDecoder.DecodeString4(978986392)] = y;
                            vertex.GetValues()[StringDecoder.DecodeString2(417595729)] = bulge;
                            // The vertex takes the record's current value under the key that code
                            // 5 writes in the header. The Dictionary indexer throws
                            // KeyNotFoundException if that key was never stored.
                            vertex.GetValues()[StringDecoder.DecodeString3(1596659681)] = this.values[StringDecoder.DecryptString(428063078)];
                            this.children.Add(vertex);
                            pending = 1;
                            // Bulge is reset after each flush, so a point with no code 42 gets 0
                            // and does not inherit the previous point's bulge.
                            bulge = 0.0;
                        }

                        // The x value is parsed after any flush, so the flushed vertex keeps the
                        // previous point's x.
                        x = RotatableMeshNode.ParseDouble(this.lineValue, 682, 752);
                        break;

                    case 20:
                        y = RotatableMeshNode.ParseDouble(this.lineValue, 256, 346);
                        break;

                    case 42:
                        bulge = RotatableMeshNode.ParseDouble(this.lineValue, 883, 809);
                        break;
                }

                this.ReadPair(reader);
            }
            while (this.LeadCode == 10 || this.LeadCode == 20 || this.LeadCode == 42);

            // A run with only one code 10 never flushes inside the loop, so that single point is
            // added here and the record gets exactly one child.
            vertex = new PropertyBag4();
            vertex.GetValues()[StringDecoder.DecryptString3(871139743)] = x;
            vertex.GetValues()[StringDecoder.DecryptString(428063377)] = y;
            vertex.GetValues()[StringDecoder.DecodeText(1401822315)] = bulge;
            vertex.GetValues()[StringDecoder.DecodeString(1390533517)] = this.values[StringDecoder.DecodeString4(978986394)];
            this.children.Add(vertex);

            // Any codes left before the terminating 0 are skipped without being stored.
            while (this.LeadCode != 0)
            {
                this.ReadPair(reader);
            }

            return this.lineValue;
        }

        /// <summary>
        /// Reads a header up to code 93, whose value gives a point count. It then reads that many
        /// points of two pairs each, stored under indexed keys, and skips the remaining pairs up to
        /// code 0.
        /// </summary>
        public string ParseBlockTwelve(StreamReader reader)
        {
            this.ReadPair(reader);
            // This default uses the same key that code 70 writes in the header loop, so 0 remains
            // only when code 70 is absent.
            this.values[StringDecoder.ResolveCachedString(1265196443)] = 0;
            int count = 0;
            // The header loop stops at code 93, and the value on that line is the number of
            // coordinate pairs that follow. A stream without code 93 keeps this loop reading.
            while (this.LeadCode != 93)
            {
                switch (this.LeadCode)
                {
                    case 5:
                        this.values[StringDecoder.DecryptString4(1188681036)] = this.lineValue;
                        break;

                    case 6:
                        this.values[StringDecoder.DecodeText(1401822316)] = this.lineValue;
                        break;

                    case 8:
                        // Code 8 writes the first constructor default's key, so a parsed code 8
                        // replaces that default.
                        this.values[StringDecoder.DecryptString3(871139712)] = this.lineValue;
                        break;

                    case 10:
                        this.values[StringDecoder.DecodeText(1401822317)] = RotatableMeshNode.ParseDouble(this.lineValue, 987, 897);
                        break;

                    case 20:
                        this.values[StringDecoder.DecryptString2(920046803)] = RotatableMeshNode.ParseDouble(this.lineValue, 107, 49);
                        break;

                    case 30:
                        this.values[StringDecoder.DecryptString(428063383)] = RotatableMeshNode.ParseDouble(this.lineValue, 857, 771);
                        break;

                    case 39:
                        this.values[StringDecoder.DecodeString3(1596658715)] = RotatableMeshNode.ParseDouble(this.lineValue, 862, 772);
                        break;

                    case 41:
                        this.values[StringDecoder.DecryptString3(871139742)] = BranchGenerator.ParseInt(this.lineValue, 710, 667);
                        break;

                    case 48:
                        this.values[StringDecoder.DecryptString2(920046766)] = RotatableMeshNode.ParseDouble(this.lineValue, 928, 1018);
                        break;

                    case 52:
                        this.values[StringDecoder.DecryptString4(1188681076)] = BranchGenerator.ParseInt(this.lineValue, 231, 186);
                        break;

                    case 62:
                        this.values[StringDecoder.DecodeString4(978986884)] = BranchGenerator.ParseInt(this.lineValue, 298, 375);
                        break;

                    case 70:
                        this.values[StringDecoder.ResolveCachedString(1265196443)] = BranchGenerator.ParseInt(this.lineValue, 269, 336);
                        break;

                    case 71:
                        this.values[StringDecoder.DecryptString(428063382)] = BranchGenerator.ParseInt(this.lineValue, 59, 102);
                        break;

                    case 75:
                        this.values[StringDecoder.DecodeString2(417595731)] = BranchGenerator.ParseInt(this.lineValue, 404, 457);
                        break;

                    case 76:
                        this.values[StringDecoder.DecodeString(1390532685)] = BranchGenerator.ParseInt(this.lineValue, 822, 875);
                        break;
                }

                this.ReadPair(reader);
            }

            // The value on the code 93 line is stored and used as the point count.
            this.values[StringDecoder.DecodeText(1401822318)] = count = BranchGenerator.ParseInt(this.lineValue, 374, 299);
            // Each point uses exactly two code/value pairs. A pair whose code is neither 10 nor 20
            // still uses up one of the two slots, so the points after it shift out of step.
            for (int index = 0; index < count; index++)
            {
                // With a count of 2, this inner body runs four times and calls ReadPair once each
                // time. A count of 0 or less runs no iterations and leaves everything to the
                // closing skip loop.
                for (int remaining = 2; remaining > 0; remaining--)
                {
                    switch (this.LeadCode)
                    {
                        case 10:
                            // Keys are built per point from a prefix, the point index and a
                            // suffix, so point 0 and point 1 get separate entries.
                            this.values[ShapeBody.JoinThree(StringDecoder.DecodeString2(417595588), index.ToString(), StringDecoder.DecodeString3(1596658716), 543, 615)] = RotatableMeshNode.ParseDouble(this.lineValue, 540, 582);
                            break;

                        case 20:
                            // Code 20 builds its key by string concatenation and reads with
                            // double.Parse, while code 10 uses ShapeBody.JoinThree and
                            // ParseDouble. Both keys include the point index, so different points
                            // never overwrite each other.
                            this.values[StringDecoder.DecryptString3(871140276) + index.ToString() + StringDecoder.DecryptString(428063380)] = double.Parse(this.lineValue);
                            break;
                    }

                    this.ReadPair(reader);
                }
            }

            // Remaining codes up to the terminating 0 are skipped without being stored.
            while (this.LeadCode != 0)
            {
                this.ReadPair(reader);
            }

            return this.lineValue;
        }

        /// <summary>
        /// Reads a header up to the first code 10, in which code 76 gives a point count. It then
        /// reads that many points of three pairs each, for codes 10, 20 and 30, under indexed keys,
        /// and finally skips to code 0.
        /// </summary>
        public string ParseBlockThirteen(StreamReader reader)
        {
            this.ReadPair(reader);
            int count = 0;
            this.values[StringDecoder.DecryptString2(920046802)] = 0;
            // As in ParseRecords, this loop ends only on code 10. The pair that ends it is
            // therefore the first code 10 of point 0 and is handled by the first slot of the point
            // loop.
            while (this.LeadCode != 10)
            {
                switch (this.LeadCode)
                {
                    case 5:
                        this.values[StringDecoder.DecryptString2(920046822)] = this.lineValue;
                        break;

                    case 6:
                        this.values[StringDecoder.DecodeString2(417595730)] = this.lineValue;
                        break;

                    case 8:
                        this.values[StringDecoder.ResolveCachedString(1265196447)] = this.lineValue;
                        break;

                    case 39:
                        this.values[StringDecoder.DecodeString(1390532684)] = RotatableMeshNode.ParseDouble(this.lineValue, 258, 344);
                        break;

                    case 48:
                        this.values[StringDecoder.DecryptString3(871139741)] = RotatableMeshNode.ParseDouble(this.lineValue, 237, 183);
                        break;

                    case 62:
                        this.values[StringDecoder.DecryptString(428062720)] = BranchGenerator.ParseInt(this.lineValue, 755, 686);
                        break;

                    case 72:
                        this.values[StringDecoder.DecodeText(1401822319)] = BranchGenerator.ParseInt(this.lineValue, 994, 959);
                        break;

                    case 76:
                        // Code 76 sets how many points the loop below reads. When it is absent,
                        // count stays 0 and no points are stored.
                        this.values[StringDecoder.DecryptString2(920046813)] = count = BranchGenerator.ParseInt(this.lineValue, 207, 146);
                        break;
                }

                this.ReadPair(reader);
            }

            for (int index = 0; index < count; index++)
            {
                // With a count of 2 and the pairs 10, 20, 30, 10, 20, 30, the first three values
                // fill index 0's keys and the next three fill index 1's. A code in any slot other
                // than 10, 20 or 30 still uses that slot.
                for (int remaining = 3; remaining > 0; remaining--)
                {
                    switch (this.LeadCode)
                    {
                        case 10:
                            this.values[ShapeBody.JoinThree(StringDecoder.DecryptString(428062921), index.ToString(), StringDecoder.DecodeText(1401822304), 528, 616)] = RotatableMeshNode.ParseDouble(this.lineValue, 989, 903);
                            break;

                        case 20:
                            this.values[ShapeBody.JoinThree(StringDecoder.DecryptString4(1188681079), index.ToString(), StringDecoder.ResolveCachedString(1265196444), 284, 356)] = RotatableMeshNode.ParseDouble(this.lineValue, 617, 563);
                            break;

                        case 30:
                            this.values[ShapeBody.JoinThree(StringDecoder.DecodeText(1401823137), index.ToString(), StringDecoder.DecodeString(1390532687), 941, 981)] = double.Parse(this.lineValue);
                            break;
                    }

                    this.ReadPair(reader);
                }
            }

            // Pairs after the last point up to code 0 are read and dropped, including the code 10
            // left over from the header when the count is 0.
            while (this.LeadCode != 0)
            {
                this.ReadPair(reader);
            }

            return this.lineValue;
        }

        /// <summary>
        /// A single loop to code 0 reads text codes 1, 2, 3, 5, 6 and 8 and doubles for codes 10 to
        /// 53. Its keys for codes 5, 8 and 62 are the same as ParseEntries' keys for those codes.
        /// </summary>
        public string ParseBlockFourteen(StreamReader reader)
        {
            this.ReadPair(reader);
            while (this.LeadCode != 0)
            {
                switch (this.LeadCode)
                {
                    case 1:
                        this.values[StringDecoder.ResolveCachedString(1265196434)] = this.lineValue;
                        break;

                    case 2:
                        this.values[StringDecoder.DecodeString2(417595732)] = this.lineValue;
                        break;

                    case 3:
                        this.values[StringDecoder.DecodeString3(1596658718)] = this.lineValue;
                        break;

                    case 5:
                        this.values[StringDecoder.ResolveCachedString(1265196650)] = this.lineValue;
                        break;

                    case 6:
                        this.values[StringDecoder.DecodeString(1390532686)] = this.lineValue;
                        break;

                    case 8:
                        this.values[StringDecoder.DecryptString(428063084)] = this.lineValue;
                        break;

                    case 10:
                        this.values[StringDecoder.DecodeString4(978986399)] = RotatableMeshNode.ParseDouble(this.lineValue, 413, 455);
                        break;

                    case 13:
                        this.values[StringDecoder.DecryptString2(920046812)] = RotatableMeshNode.ParseDouble(this.lineValue, 367, 309);
                        break;

                    case 14:
                        this.values[StringDecoder.DecodeString2(417595733)] = RotatableMeshNode.ParseDouble(this.lineValue, 921, 963);
                        break;

                    case 20:
                        this.values[StringDecoder.DecodeText(1401823122)] = RotatableMeshNode.ParseDouble(this.lineValue, 916, 974);
                        break;

                    case 23:
                        this.values[StringDecoder.ResolveCachedString(1265196445)] = RotatableMeshNode.ParseDouble(this.lineValue, 294, 380);
                        break;

                    case 24:
                        this.values[StringDecoder.DecodeString(1390532681)] = RotatableMeshNode.ParseDouble(this.lineValue, 722, 648);
                        break;

                    case 30:
                        this.values[StringDecoder.DecodeString3(1596658717)] = RotatableMeshNode.ParseDouble(this.lineValue, 960, 922);
                        break;

                    case 33:
                        this.values[StringDecoder.DecryptString(428063381)] = RotatableMeshNode.ParseDouble(this.lineValue, 389, 479);
                        break;

                    case 34:
                        this.values[StringDecoder.DecryptString4(1188681065)] = RotatableMeshNode.ParseDouble(this.lineValue, 641, 731);
                        break;

                    case 39:
                        this.values[StringDecoder.DecryptString4(1188681078)] = RotatableMeshNode.ParseDouble(this.lineValue, 711, 669);
                        break;

                    case 48:
                        this.values[StringDecoder.DecryptString3(871139741)] = RotatableMeshNode.ParseDouble(this.lineValue, 543, 581);
                        break;

                    case 53:
                        // Code 53 uses double.Parse, so it throws on text that is not a number in
                        // the current culture.
                        this.values[StringDecoder.DecodeString4(978986918)] = double.Parse(this.lineValue);
                        break;

                    case 62:
                        this.values[StringDecoder.DecodeString2(417595743)] = BranchGenerator.ParseInt(this.lineValue, 581, 536);
                        break;
                }

                this.ReadPair(reader);
            }

            return this.lineValue;
        }

        /// <summary>
        /// One loop to code 0 in which codes 10, 20 and 30 build points under indexed keys and the
        /// other codes fill single entries. index counts the code 30 pairs seen so far, and no
        /// other code changes it.
        /// </summary>
        public string ParseBlockFifteen(StreamReader reader)
        {
            this.ReadPair(reader);
            int index = 0;
            while (this.LeadCode != 0)
            {
                switch (this.LeadCode)
                {
                    case 5:
                        this.values[StringDecoder.DecryptString3(871139740)] = this.lineValue;
                        break;

                    case 6:
                        this.values[StringDecoder.DecodeString3(1596659221)] = this.lineValue;
                        break;

                    case 8:
                        this.values[StringDecoder.DecodeString4(978986398)] = this.lineValue;
                        break;

                    // Code 30 closes one point and moves index on, so codes 10 and 20 must come
                    // before their code 30 to share the same index.
                    case 10:
                        this.values[ShapeBody.JoinThree(StringDecoder.DecryptString2(920046963), index.ToString(), StringDecoder.DecryptString3(871139730), 460, 436)] = RotatableMeshNode.ParseDouble(this.lineValue, 446, 484);
                        break;

                    case 20:
                        this.values[StringDecoder.DecodeString2(417595588) + index.ToString() + StringDecoder.DecodeString3(1596658704)] = double.Parse(this.lineValue);
                        break;

                    // For 10/1, 20/2, 30/3, 10/4, 20/5, 30/6, the first three values go under
                    // index 0 and the next three under index 1, leaving index at 2. A later code
                    // 10 with no code 30 after it is stored under index 2.
                    case 30:
                        this.values[StringDecoder.DecryptString3(871140276) + index.ToString() + StringDecoder.DecryptString(428063370)] = double.Parse(this.lineValue);
                        index++;
                        break;

                    case 39:
                        this.values[StringDecoder.DecryptString2(920046815)] = RotatableMeshNode.ParseDouble(this.lineValue, 692, 750);
                        break;

                    case 42:
                        this.values[StringDecoder.DecodeString4(978986397)] = RotatableMeshNode.ParseDouble(this.lineValue, 202, 144);
                        break;

                    case 43:
                        this.values[StringDecoder.DecodeText(1401822306)] = RotatableMeshNode.ParseDouble(this.lineValue, 188, 230);
                        break;

                    case 44:
                        this.values[StringDecoder.DecodeString3(1596658719)] = RotatableMeshNode.ParseDouble(this.lineValue, 203, 145);
                        break;

                    case 48:
                        // Code 48 writes the key that ApplyDefaults sets to 1.0 in its second
                        // group, so a parsed value replaces that default.
                        this.values[StringDecoder.ResolveCachedString(1265196642)] = RotatableMeshNode.ParseDouble(this.lineValue, 991, 901);
                        break;

                    case 62:
                        this.values[StringDecoder.DecodeText(1401822305)] = BranchGenerator.ParseInt(this.lineValue, 974, 915);
                        break;

                    case 70:
                        this.values[StringDecoder.DecryptString(428063074)] = BranchGenerator.ParseInt(this.lineValue, 514, 607);
                        break;

                    case 71:
                        this.values[StringDecoder.DecodeString2(417595735)] = BranchGenerator.ParseInt(this.lineValue, 382, 291);
                        break;

                    case 72:
                        this.values[StringDecoder.DecodeString(1390532680)] = BranchGenerator.ParseInt(this.lineValue, 125, 32);
                        break;

                    case 73:
                        this.values[StringDecoder.DecryptString4(1188681064)] = BranchGenerator.ParseInt(this.lineValue, 987, 902);
                        break;

                    case 74:
                        this.values[StringDecoder.DecryptString3(871139731)] = BranchGenerator.ParseInt(this.lineValue, 576, 541);
                        break;
                }

                this.ReadPair(reader);
            }

            return this.lineValue;
        }

        /// <summary>
        /// Returns version.Minor, so a null version throws NullReferenceException when Minor is
        /// read.
        /// </summary>
        internal static int GetMinorVersion(Version version, int key1, int key2)
        {
            return version.Minor;
        }

        /// <summary>
        /// Passes the value straight to the form's ShowInTaskbar property, so a null form throws
        /// NullReferenceException.
        /// </summary>
        internal static void SetShowInTaskbar(Form form, bool value, int key1, int key2)
        {
            form.ShowInTaskbar = value;
        }

        /// <summary>
        /// Assigns the Windows Forms cursor directly to the control's Cursor property.
        /// </summary>
        internal static void SetCursor(Control control, Cursor cursor, int key1, int key2)
        {
            control.Cursor = cursor;
        }

        /// <summary>
        /// Reads the WPF Control.Foreground, which can be a value inherited from an ancestor
        /// element rather than one set on this control.
        /// </summary>
        internal static System.Windows.Media.Brush GetForeground(System.Windows.Controls.Control control, int key1, int key2)
        {
            return control.Foreground;
        }

        /// <summary>
        /// Takes TextBoxBase, so it accepts both WPF TextBox and RichTextBox, and sets the
        /// horizontal scroll bar visibility on it.
        /// </summary>
        internal static void SetHorizontalScrollBarVisibility(System.Windows.Controls.Primitives.TextBoxBase textBox, System.Windows.Controls.ScrollBarVisibility visibility, int key1, int key2)
        {
            textBox.HorizontalScrollBarVisibility = visibility;
        }
    }
}
