/*
 * Stores one waypoint as a Section2 and four doubles, and reads and writes them in a binary layout
 * and a text layout. The binary Read accepts two layouts, told apart by the first double. Below
 * 2000 it is a fixed sequence; otherwise it is a run of named values ended by ENDLOOP, and that is
 * the form Write produces. ReadText parses key=value lines for Route.LoadFile and returns the line
 * it stopped on, so the caller can carry on from it. In the text keys, WIDTH fills end and LENGTH
 * fills duration.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public class Waypoint
    {
        /// <summary>
        /// Null after the parameterless constructor until Read, ReadText or the five-argument
        /// constructor sets it; Write calls section.Write, so it must be set first.
        /// </summary>
        private Section2 section;

        private double start;

        private double height;

        private double end;

        /// <summary>
        /// The fixed binary layout in Read never sets this, so there it keeps its previous value,
        /// which is 0 for a new instance.
        /// </summary>
        private double duration;

        public Section2 Section
        {
            get { return this.section; }
        }

        public double Start
        {
            get { return this.start; }
        }

        public double Height
        {
            get { return this.height; }
        }

        public double End
        {
            get { return this.end; }
        }

        public double Duration
        {
            get { return this.duration; }
        }

        // The hatch reads the waypoint as a stroke: start is the line thickness (0.35 for the
        // default routes), height the angle, duration the spacing, end the offset, and the
        // section the dash style.
        public double Thickness()
        {
            return this.start;
        }

        public double Angle()
        {
            return this.height;
        }

        public double Spacing()
        {
            return this.duration;
        }

        public double Offset()
        {
            return this.end;
        }

        public Section2 LineStyle()
        {
            return this.section;
        }

        public Waypoint()
        {
        }

        /// <summary>
        /// The arguments come in the order section, start, height, duration, end, which is not the
        /// field order: f3 goes to duration and W goes to end.
        /// </summary>
        public Waypoint(Section2 loop, double f1, double f2, double f3, double W)
        {
            this.section = loop;
            this.start = f1;
            this.height = f2;
            this.end = W;
            this.duration = f3;
        }

        public void Read(BinaryReader reader)
        {
            double value = ValueChangedArgs.ReadDoubleValue(reader, 1010, 904);
            // Example: a first double of 1.5 is taken as start itself and is followed by height,
            // end and a section. The 2000.0 that Write emits fails this test and selects the keyed
            // loop below.
            if (value < 2000)
            {
                this.start = value;
                this.height = ValueChangedArgs.ReadDoubleValue(reader, 474, 416);
                this.end = ValueChangedArgs.ReadDoubleValue(reader, 302, 340);
                this.section = new Section2();
                this.section.Read(reader);
                return;
            }

            // Each key is followed by its value. The loop stops only at the exact text ENDLOOP,
            // compared with ordinary string equality rather than StringEquals. A key that matches
            // no branch reads nothing more, and the next string is taken as the next key.
            string key = OperationList.ReadString(reader, 658, 753);
            while (key != "ENDLOOP")
            {
                if (key != null)
                {
                    if (PolylineVisual3D.StringEquals(key, "INITIALTHICKNESS", 679, 717))
                    {
                        this.start = ValueChangedArgs.ReadDoubleValue(reader, 858, 800);
                    }
                    else if (PolylineVisual3D.StringEquals(key, "HEIGHT", 367, 261))
                    {
                        this.height = reader.ReadDouble();
                    }
                    else if (PolylineVisual3D.StringEquals(key, StringDecoder.DecodeString3(1596659249), 665, 755))
                    {
                        this.end = reader.ReadDouble();
                    }
                    else if (PolylineVisual3D.StringEquals(key, StringDecoder.DecodeText(1401822791), 61, 87))
                    {
                        this.duration = reader.ReadDouble();
                    }
                    else if (PolylineVisual3D.StringEquals(key, StringDecoder.DecodeString4(978986912), 465, 443))
                    {
                        this.section = new Section2();
                        this.section.Read(reader);
                    }
                }
                key = reader.ReadString();
            }
        }

        public void Write(BinaryWriter writer)
        {
            // This 2000.0 marker is what makes Read take its keyed branch instead of the fixed
            // sequence.
            MeshSlicer.WriteDouble(writer, 2000.0, 724, 680);
            BinaryExtensions.WriteNamedDouble(writer, "INITIALTHICKNESS", this.start);
            BinaryExtensions.WriteNamedDouble(writer, "HEIGHT", this.height);
            BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeString3(1596659249), this.end);
            BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecryptString2(920046856), this.duration);
            // CENTER is written just before the section's own data, and ENDLOOP closes the record
            // so that Read's loop stops.
            ResourceDisposer.WriteString(writer, "CENTER", 272, 293);
            this.section.Write(writer);
            writer.Write("ENDLOOP");
        }

        /// <summary>
        /// Starts with a fresh Section2, so even a block with no usable lines leaves section set.
        /// Reading stops at end of input or at a line whose upper-cased text is ENDLOOP. That line
        /// is returned instead of dropped, and Route.LoadFile uses it as its next line.
        /// </summary>
        public string ReadText(TextReader reader)
        {
            string line = TextExtensions.ReadTrimmedLine(reader);
            this.section = new Section2();
            while (line != null && line.ToUpper() != "ENDLOOP")
            {
                line = TextRendererBase.ReplaceText(line, StringDecoder.DecodeString(1390533233), StringDecoder.DecodeString3(1596659218), 991, 940);
                line = BranchGenerator.TrimText(StringExtensions2.TakeBefore(line, StringDecoder.DecryptString4(1188681596)), 996, 953);
                // Only lines that split into exactly two non-empty pieces are used; any other line
                // is passed over.
                string[] parts = StringExtensions2.SplitNonEmpty(line, StringDecoder.DecryptString3(871140252));
                if (parts.Length == 2)
                {
                    string key = parts[0];
                    if (key != null)
                    {
                        if (PolylineVisual3D.StringEquals(key, "INITIALTHICKNESS", 739, 649))
                        {
                            this.start = ValueConverter.ToDouble(parts[1], 0.0);
                        }
                        else if (PolylineVisual3D.StringEquals(key, "HEIGHT", 375, 285))
                        {
                            this.height = ValueConverter.ToDouble(parts[1], 0.0);
                        }
                        else if (PolylineVisual3D.StringEquals(key, "WIDTH", 473, 435))
                        {
                            this.end = ValueConverter.ToDouble(parts[1], 0.0);
                        }
                        else if (PolylineVisual3D.StringEquals(key, "LENGTH", 439, 477))
                        {
                            this.duration = ValueConverter.ToDouble(parts[1], 0.0);
                        }
                        else if (PolylineVisual3D.StringEquals(key, StringDecoder.DecodeString2(417595521), 921, 1011))
                        {
                            this.section.SetLocked(ValueConverter.ToBoolean(parts[1], false));
                        }
                        else if (PolylineVisual3D.StringEquals(key, "#SPECIAL", 589, 551))
                        {
                            // The value holds several numbers separated by spaces. For example, "1
                            // 0.5 2" gives a three-slot array filled in order, and each conversion
                            // passes 1.0 instead of the 0.0 used above.
                            string[] values = ContourSet.SplitText(parts[1], new char[]
                            {
                                ' '
                            }, 797, 795);
                            this.section.SetValues(new double[values.Length]);
                            for (int i = 0; i < values.Length; i++)
                            {
                                this.section.Values()[i] = ValueConverter.ToDouble(values[i], 1.0);
                            }
                        }
                    }
                }
                line = TextExtensions.ReadTrimmedLine(reader);
            }
            return line;
        }

        internal static Vector3D AddVectors(Vector3D a, Vector3D b, int key1, int key2)
        {
            return a + b;
        }

        /// <summary>
        /// Reads the Right side of a Thickness passed by ref without changing it.
        /// </summary>
        internal static double GetRight(ref Thickness thickness, int key1, int key2)
        {
            return thickness.Right;
        }

        internal static double RoundValue(double value, int key1, int key2)
        {
            // Math.Round with no mode rounds halves to the even neighbour: 2.5 gives 2, 3.5 gives
            // 4.
            return Math.Round(value);
        }

        /// <summary>
        /// Forwards every argument to PropertyInfo.SetValue; index supplies the arguments for an
        /// indexed property and culture is passed to the binder.
        /// </summary>
        internal static void SetPropertyValue(PropertyInfo property, object target, object value, BindingFlags flags, Binder binder, object[] index, CultureInfo culture, int key1, int key2)
        {
            property.SetValue(target, value, flags, binder, index, culture);
        }
    }
}
