/*
 * Holds a named array of doubles and two flags, and moves them between memory, a keyed binary
 * stream and a key=value text file. Read takes the name, then a run of string keys, each followed
 * by its value, until it reaches a terminating key. Write emits the name, both flags, the count,
 * each double and a final string, in that order. LoadFile splits each text line on '=' and matches
 * the left side against four keys, so a later line for the same key overrides an earlier one.
 * Several accessors return the same array or the same locked flag under different names.
 */
using System;
using System.Diagnostics;
using System.IO;
using SlimDX;

namespace Geometry {
    public class Profile {
        private string name;
        private bool locked;
        private bool hidden;

        /// <summary>
        /// Gets and replaces the stored array itself, not a copy, so it is shared with DashPattern,
        /// GetPattern and the serializers; it stays null until a constructor or loader assigns it.
        /// </summary>
        public double[] Values {
            get {
                return this.values;
            }
            set {
                this.values = value;
            }
        }

        public string Name {
            get {
                return name;
            }
        }

        public bool Locked {
            get {
                return locked;
            }
            set {
                locked = value;
            }
        }

        /// <summary>
        /// The dash pattern under the names the drawing items read it by.
        /// </summary>
        public double[] DashPattern() {
            return this.values;
        }

        /// <summary>
        /// Returns the same array instance as Values and DashPattern.
        /// </summary>
        public double[] GetPattern() {
            return this.values;
        }

        /// <summary>
        /// A locked pattern starts with a gap, so its dashes do not start drawn.
        /// </summary>
        public bool IsSolid() {
            return locked;
        }

        /// <summary>
        /// Reads the same locked field as IsSolid and Locked.
        /// </summary>
        public bool IsOpen() {
            return locked;
        }

        private bool modified;

        public bool Modified {
            set {
                this.modified = value;
            }
        }

        private double[] values;

        /// <summary>
        /// Returns Vector3.Normalize(vector) once check XOR key equals 82, for example with key 0
        /// and check 82.
        /// </summary>
        internal static Vector3 NormalizeVector(Vector3 vector, int key, int check) {
            for (;;) {
                switch (check ^ key) {
                    case 82:
                        return Vector3.Normalize(vector);
                }
            }
        }

        /// <summary>
        /// Leaves values null and both flags false; the name starts as a fixed default string,
        /// which LoadFile replaces if the file has a name line.
        /// </summary>
        public Profile() {
            this.modified = false;
            name = StringDecoder.DecodeString3(1540053451);
        }

        /// <summary>
        /// Keeps a reference to the caller's array rather than copying it.
        /// </summary>
        public Profile(string name, double[] values, bool locked = false) {
            this.values = values;
            this.name = name;

            this.locked = false;
            this.hidden = false;
        }

        public Profile(string name, double[] values, bool locked, bool hidden) {
            this.values = values;
            this.name = name;
            this.locked = locked;
            this.hidden = hidden;
        }

        /// <summary>
        /// Returns process.HasExited once check XOR key equals 35, for example with key 1 and check
        /// 34.
        /// </summary>
        internal static bool HasProcessExited(Process process, int key, int check) {
            for (;;) {
                switch (check ^ key) {
                    case 35:
                        return process.HasExited;
                }
            }
        }

        /// <summary>
        /// The name and first key are read through the helper, and each later key through
        /// reader.ReadString. Each recognised key is followed directly by its value in the stream.
        /// </summary>
        public void Read(BinaryReader reader) {
            name = LineRenderer.ReadText(reader, 641, 661);
            string key = LineRenderer.ReadText(reader, 449, 469);

            // The loop ends only when the terminating key is read. If the stream ends first,
            // BinaryReader.ReadString throws EndOfStreamException.
            while (key != StringDecoder.DecryptString2(687115537)) {
                if (key != null) {
                    if (ArcSegment.StringsEqual(key, StringDecoder.DecodeString5(1434660425), 315, 329)) {
                        locked = ElementList.ReadFlag(reader, 116, 92);
                    } else if (ArcSegment.StringsEqual(key, StringDecoder.DecodeString6(224054250), 163, 209)) {
                        this.hidden = ElementList.ReadFlag(reader, 917, 957);
                    } else if (ArcSegment.StringsEqual(key, StringDecoder.DecryptString2(687115550), 1005, 927)) {
                        // The count comes before the doubles and sets the length of a new array,
                        // which replaces any earlier one; a count of 0 gives an empty array.
                        this.values = new double[Polyline3D.ReadInteger(reader, 482, 502)];

                        for (int i = 0; i < this.values.Length; i++) {
                            this.values[i] = reader.ReadDouble();
                        }
                    }
                }

                key = reader.ReadString();
            }
        }

        /// <summary>
        /// The flags and the count are each written with a key string alongside the value. The
        /// doubles follow in array order, and a final string is written after them.
        /// </summary>
        public void Write(BinaryWriter writer) {
            RouteGenerator.WriteLabel(writer, this.name, 476, 464);
            BinaryHelper.WriteBool(writer, StringDecoder.Decrypt(957506057), this.locked);
            BinaryHelper.WriteBool(writer, StringDecoder.DecodeString3(1540053479), this.hidden);
            BinaryHelper.WriteInt(writer, StringDecoder.DecryptString(1890623655), this.values.Length);
            int i;

            for (i = 0; i < this.values.Length; i++) {
                SphereMeshBuilder.WriteDouble(writer, this.values[i], 424, 425);
            }

            writer.Write(StringDecoder.DecodeString5(1434660426));
        }

        /// <summary>
        /// Reads one line at a time until ReadLine returns null, cleaning each line before
        /// splitting it on '='. Only lines that split into exactly two parts are used.
        /// </summary>
        public void LoadFile(string path) {
            TextReader reader = null;

            try {
                reader = new StreamReader(path);
                string line = ReferenceHelper.ReadLine(reader);

                while (line != null) {
                    line = SplineShape.SelectString(line, StringDecoder.Decrypt(957506061), StringDecoder.DecodeString2(1906432652), 600, 548);
                    line = ViewportControl.ParseText(PathHelper2.Strip(line, StringDecoder.DecodeString3(1540053480)), 251, 165);
                    string[] parts = StringSplitter.Split(line, new char[] {'='}, 247, 178);

                    if (parts.Length == 2) {
                        parts[0] = ViewportControl.ParseText(parts[0], 356, 314);
                        parts[1] = ViewportControl.ParseText(parts[1], 561, 623);

                        string key = parts[0];

                        if (key != null) {
                            if (ArcSegment.StringsEqual(key, StringDecoder.Decrypt(957506095), 49, 67)) {
                                this.name = parts[1];
                            } else if (ArcSegment.StringsEqual(key, StringDecoder.DecryptString(1890623652), 922, 1000)) {
                                locked = ValueConverter2.ToBoolean(parts[1], false);
                            } else if (ArcSegment.StringsEqual(key, StringDecoder.DecodeString(540082116), 316, 334)) {
                                this.hidden = ValueConverter2.ToBoolean(parts[1], false);
                            } else if (ArcSegment.StringsEqual(key, StringDecoder.DecryptString2(687115536), 46, 92)) {
                                // The values line replaces the whole array, sized by the number of
                                // space-separated items; for example, "2 1 3" gives three entries.
                                string[] items = StringSplitter.Split(parts[1], new char[] {' '}, 625, 564);

                                values = new double[items.Length];

                                for (int i = 0; i < items.Length; i++) {
                                    values[i] = ValueConverter2.ToDouble(items[i], 1d);
                                }
                            }
                        }
                    }

                    line = ReferenceHelper.ReadLine(reader);
                }
            } catch (Exception ex) {
                object[] args = new object[1];
                string[] message = new string[7];
                message[0] = StringDecoder.DecodeString3(1540053472);
                message[1] = this.name;
                message[2] = StringDecoder.DecodeString5(1434660427);
                message[3] = ex.Message;
                message[4] = StringDecoder.DecodeString5(1434660420);
                message[5] = path;
                message[6] = StringDecoder.Decrypt(957506103);
                args[0] = string.Concat(message);
                Logger2.Log(args);
            } finally {
                // reader stays null if the StreamReader constructor threw, so Close runs only on a
                // reader that was opened.
                if (reader != null) {
                    reader.Close();
                }
            }
        }
    }
}
