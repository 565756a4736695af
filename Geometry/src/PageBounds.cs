using System.IO;

namespace Geometry
{
    /// <summary>
    /// One line family of a hatch pattern: its dash profile, pen width, angle, the spacing
    /// between the lines and the step each line is shifted along. The file forms are those of
    /// the same definition in the other document version (Waypoint): a 2000 marker and tagged
    /// values in the binary file, key=value lines up to ENDLOOP in a pattern text file.
    /// </summary>
    public class PageBounds
    {
        private Profile pattern;

        private double width;

        private double angle;

        private double spacing;

        private double step;

        public PageBounds()
        {
        }

        public PageBounds(Profile pattern, double width, double angle, double spacing, double step)
        {
            this.pattern = pattern;
            this.width = width;
            this.angle = angle;
            this.spacing = spacing;
            this.step = step;
        }

        public Profile GetPattern()
        {
            return this.pattern;
        }

        public double GetWidth()
        {
            return this.width;
        }

        public double GetAngle()
        {
            return this.angle;
        }

        public double GetSpacing()
        {
            return this.spacing;
        }

        public double GetStep()
        {
            return this.step;
        }

        public void ReadFrom(BinaryReader reader)
        {
            // A first value below 2000 is the older untagged layout: width, angle, step, then the
            // profile; the spacing is not stored there.
            double value = reader.ReadDouble();
            if (value < 2000)
            {
                this.width = value;
                this.angle = reader.ReadDouble();
                this.step = reader.ReadDouble();
                this.pattern = new Profile();
                this.pattern.Read(reader);
                return;
            }
            string key = reader.ReadString();
            while (key != "ENDLOOP")
            {
                if (key == "INITIALTHICKNESS")
                {
                    this.width = reader.ReadDouble();
                }
                else if (key == "HEIGHT")
                {
                    this.angle = reader.ReadDouble();
                }
                else if (key == "WIDTH")
                {
                    this.step = reader.ReadDouble();
                }
                else if (key == "LENGTH")
                {
                    this.spacing = reader.ReadDouble();
                }
                else if (key == "CENTER")
                {
                    this.pattern = new Profile();
                    this.pattern.Read(reader);
                }
                key = reader.ReadString();
            }
        }

        public void WriteTo(BinaryWriter writer)
        {
            writer.Write(2000.0);
            writer.WriteNamedDouble("INITIALTHICKNESS", this.width);
            writer.WriteNamedDouble("HEIGHT", this.angle);
            writer.WriteNamedDouble("WIDTH", this.step);
            writer.WriteNamedDouble("LENGTH", this.spacing);
            writer.Write("CENTER");
            this.pattern.Write(writer);
            writer.Write("ENDLOOP");
        }

        /// <summary>
        /// Reads key=value lines up to ENDLOOP (any case) or the end of the text and returns the
        /// line that stopped it, null at the end, so the caller can go on from there. #SPECIAL
        /// gives the dash lengths, space-separated.
        /// </summary>
        public string ParseFrom(TextReader reader)
        {
            string line = reader.ReadLine();
            this.pattern = new Profile();
            while (line != null && line.Trim().ToUpper() != "ENDLOOP")
            {
                string[] parts = line.Split('=');
                if (parts.Length == 2)
                {
                    string key = parts[0].Trim().ToUpper();
                    string text = parts[1].Trim();
                    if (key == "INITIALTHICKNESS")
                    {
                        this.width = ValueConverter.ToDouble(text, 0.0);
                    }
                    else if (key == "HEIGHT")
                    {
                        this.angle = ValueConverter.ToDouble(text, 0.0);
                    }
                    else if (key == "WIDTH")
                    {
                        this.step = ValueConverter.ToDouble(text, 0.0);
                    }
                    else if (key == "LENGTH")
                    {
                        this.spacing = ValueConverter.ToDouble(text, 0.0);
                    }
                    else if (key == "#SPECIAL")
                    {
                        string[] values = text.Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
                        this.pattern.Values = new double[values.Length];
                        for (int i = 0; i < values.Length; i++)
                        {
                            this.pattern.Values[i] = ValueConverter.ToDouble(values[i], 1.0);
                        }
                    }
                }
                line = reader.ReadLine();
            }
            return line;
        }
    }
}
