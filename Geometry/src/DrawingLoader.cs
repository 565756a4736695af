/*
 * Loads a line-based drawing file in which each item is a pair of lines: an integer code followed
 * by a value. DrawingLoader.LoadFile reads section names and hands one shared StreamReader to a
 * DrawingEntry subclass chosen by that name. Most subclasses read lines up to their own end marker
 * and store what they find in the inherited values dictionary or in child lists. SheetEntry builds
 * ShapeEntry children, which in turn collect ConfigRecord and ImageRecord items. Every reader
 * advances the same stream, so each must stop exactly at its end marker for the loader's next read
 * to land on the following section.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using PririTra.Script;

namespace Geometry
{
    /// <summary>
    /// Owns the list of loaded sections and keeps direct references to the sheet and totals
    /// sections for later lookups.
    /// </summary>
    public class DrawingLoader
    {
        /// <summary>
        /// Every section entry that was read, in file order, including the objects also held in
        /// sheet and totals.
        /// </summary>
        protected List<DrawingEntry> entries;

        /// <summary>
        /// The last ScriptBlock section read; it stays null until such a section appears, and
        /// UpdateCount does nothing while it is null.
        /// </summary>
        protected ScriptBlock totals;

        /// <summary>
        /// Set when a sheet section is read, or created empty in LoadFile's finally block, so it is
        /// non-null after any load that got as far as opening the reader.
        /// </summary>
        protected SheetEntry sheet;

        /// <summary>
        /// Total line count of the file, taken from a separate full read before parsing starts.
        /// </summary>
        private int lineCount;

        private int totalCount;

        /// <summary>
        /// Invoked by RaiseChanged with this loader as sender, and only when a handler is attached.
        /// </summary>
        private EventHandler countChanged;

        protected void RaiseChanged(EventArgs e)
        {
            if (null != countChanged)
            {
                countChanged(this, e);
            }
        }

        public void UpdateCount()
        {
            if (null != totals)
            {
                // Stores the Count of whatever totals.CreateCopy returns, then notifies listeners.
                totalCount = totals.CreateCopy().Count;
                this.RaiseChanged(EventArgs.Empty);
            }
        }

        public DrawingLoader()
        {
            entries = new List<DrawingEntry>();
        }

        public virtual void LoadFile(string fileName)
        {
            CultureInfo oldCul;
            // A missing file returns silently, leaving entries, sheet and totals unchanged.
            if (!File.Exists(fileName))
            {
                return;
            }
            // The culture is swapped for the whole parse because double.Parse in the section
            // readers is culture-sensitive; every exit path after this point restores oldCul.
            oldCul = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo(StringDecoder.DecodeString3(1540053014));

            // The whole file is read once only to count its lines, then the array is dropped
            // before parsing with a reader.
            string[] lines = File.ReadAllLines(fileName);
            lineCount = lines.Length;
            lines = null;

            StreamReader sr = null;
            try
            {
                sr = new StreamReader(fileName, Encoding.Default);
            }
            catch (Exception errinfo)
            {
                MessageBox.Show(errinfo.Message);
                object[] logArgs = new object[] { StringDecoder.Decrypt(957505581) + errinfo.Message };
                Logger2.AddLogNoDate(logArgs);
                Thread.CurrentThread.CurrentCulture = oldCul;
                return;
            }

            // The first section name is a fixed constant, so the file is expected to open with
            // that section's body rather than with its name.
            string str = StringDecoder.DecodeString6(224054228);
            try
            {
                while (true)
                {
                    DrawingEntry tmpEntry = null;
                    // The section name selects the entry type; sheet and totals are also
                    // remembered in fields, and an unknown name creates nothing, so no lines are
                    // consumed for it.
                    if (str == StringDecoder.DecodeString2(1906432853))
                    {
                        tmpEntry = new PageSettingsEntry(this);
                    }
                    else if (str == StringDecoder.DecodeString3(1540053015))
                    {
                        tmpEntry = new ViewEntry(this);
                    }
                    else if (str == StringDecoder.DecodeString6(224053821))
                    {
                        sheet = new SheetEntry(this);
                        tmpEntry = sheet;
                    }
                    else if (str == StringDecoder.DecodeString4(1467999174))
                    {
                        tmpEntry = new ScriptDocument(this);
                    }
                    else if (str == StringDecoder.ResolveString(1017064805))
                    {
                        totals = new ScriptBlock(this);
                        tmpEntry = totals;
                    }
                    else if (str == StringDecoder.DecodeString2(1906432852))
                    {
                        tmpEntry = new ConfigLoader(this);
                    }

                    if (null != tmpEntry)
                    {
                        // Read consumes lines from the shared reader; ViewEntry's Read consumes
                        // none, so the next two reads come straight after its name.
                        tmpEntry.Read(sr);
                        entries.Add(tmpEntry);
                    }

                    // Reads and discards the code line that precedes the next section name.
                    Converter.ToInt32(sr.ReadLine(), 0);
                    str = sr.ReadLine();
                    // Stops on end of input, on the terminating name, or when the stream is
                    // exhausted right after reading a name.
                    if (null == str)
                    {
                        break;
                    }
                    if (str == StringDecoder.Decrypt(957505580))
                    {
                        break;
                    }
                    if (sr.EndOfStream)
                    {
                        break;
                    }
                }
            }
            catch (System.Exception err)
            {
                // Any parse error ends the load and is logged; entries read before the failure
                // stay in the list.
                Converter.AddLog(err);
            }
            finally
            {
                sr.Close();
                if (null == sheet)
                {
                    // Guarantees a sheet object exists even when the file had no sheet section or
                    // parsing failed.
                    sheet = new SheetEntry(this);
                }
            }
            Thread.CurrentThread.CurrentCulture = oldCul;
        }
    }


    public class DrawingEntry
    {
        /// <summary>
        /// Integer code from the most recent ReadHeader call.
        /// </summary>
        protected int kindCode;
        /// <summary>
        /// Value line that followed that code; section readers compare it against their tags and
        /// end markers.
        /// </summary>
        protected string currentLine;
        /// <summary>
        /// Named settings collected while reading; subclasses write into it with keys of their own.
        /// </summary>
        protected Dictionary<string, object> values;
        protected DrawingLoader owner;

        public DrawingEntry(DrawingLoader loader)
        {
            this.owner = loader;
            this.values = new Dictionary<string, object>();
        }

        public virtual void ApplyLines(string[] lines)
        {

        }

        protected void ReadHeader(StreamReader sr)
        {
            // Consumes exactly two lines: the code line, converted by Converter.ToInt32, and the
            // value line after it.
            kindCode = Converter.ToInt32(sr.ReadLine(), 0);
            currentLine = sr.ReadLine();
        }

        /// <summary>
        /// The base reader consumes nothing, so a subclass that does not override it leaves the
        /// stream where the loader found it.
        /// </summary>
        public virtual void Read(StreamReader sr)
        {

        }

        protected ProfileRecord CreateCopy()
        {
            ProfileRecord record = new ProfileRecord();
            // The record is named after the last value line read, and a fixed entry is written
            // into values as a side effect.
            record.SetName(currentLine);

            values[StringDecoder.DecodeString2(1906432855)] = StringDecoder.Decrypt(957505594);

            return record;
        }

        /// <summary>
        /// Rounds to the nearest whole number; the callers cast the result to int.
        /// </summary>
        internal static double Transform(double value, int key1, int key2)
        {
            // key1 and key2 are ignored; Math.Round rounds midpoints to even, so 2.5 gives 2 and
            // 3.5 gives 4.
            return Math.Round(value);
        }
    }

    public class PageSettingsEntry : DrawingEntry
    {
        public PageSettingsEntry(DrawingLoader loader)
            : base(loader)
        {
            // Millimeter is stored before reading, so the entry has a unit even if the file never
            // sets one.
            values[StringDecoder.Decrypt(957506402)] = TORVITRO.GraphicsUnit.Millimeter;
        }

        public override void ApplyLines(string[] lines)
        {
        }

        public override void Read(StreamReader sr)
        {
            ReadHeader(sr);
            // Each pass starts on a tag line; a branch reads the pairs belonging to its tag, and
            // the ReadHeader at the bottom moves on to the next tag.
            while (currentLine != StringDecoder.DecodeString5(1434660746))
            {
                ThreadHelper.Yield();
                string tag = currentLine;
                if (tag == StringDecoder.Decrypt(957505583))
                {
                    ReadHeader(sr);
                    // Only code 70 sets the unit: a non-zero value stores Millimeter and zero
                    // stores Inch; any other code stores nothing.
                    if (kindCode == 70)
                    {
                        if (Converter.ToInt32(currentLine, 1) != 0)
                        {
                            values[StringDecoder.DecodeString(540081798)] = TORVITRO.GraphicsUnit.Millimeter;
                        }
                        else
                        {
                            values[StringDecoder.DecodeString4(1467998973)] = TORVITRO.GraphicsUnit.Inch;
                        }
                    }
                }
                else if (tag == StringDecoder.ResolveString(1017064804))
                {
                    ReadHeader(sr);
                    // Each of these tags carries two value pairs, parsed by Numeric.Parse with
                    // their own pair of integer arguments.
                    values[StringDecoder.DecryptString2(687115481)] = Numeric.Parse(currentLine, 516, 585);
                    ReadHeader(sr);
                    values[StringDecoder.DecodeString4(1467999172)] = Numeric.Parse(currentLine, 483, 430);
                }
                else if (tag == StringDecoder.DecodeString6(224053820))
                {
                    ReadHeader(sr);
                    values[StringDecoder.DecodeString2(1906432849)] = Numeric.Parse(currentLine, 942, 995);
                    ReadHeader(sr);
                    values[StringDecoder.DecryptString(1890623852)] = Numeric.Parse(currentLine, 199, 138);
                }
                else if (tag == StringDecoder.DecodeString2(1906432854))
                {
                    ReadHeader(sr);
                    values[StringDecoder.DecodeString(540081623)] = Numeric.Parse(currentLine, 614, 555);
                    ReadHeader(sr);
                    values[StringDecoder.DecodeString3(1540053008)] = Numeric.Parse(currentLine, 899, 974);
                }
                else if (tag == StringDecoder.DecodeString4(1467999173))
                {
                    ReadHeader(sr);
                    // Parsed with the culture LoadFile set, so the decimal separator follows that
                    // culture.
                    values[StringDecoder.DecodeString(540081622)] = double.Parse(currentLine);
                    ReadHeader(sr);
                    values[StringDecoder.DecodeString3(1540053009)] = double.Parse(currentLine);
                }
                ReadHeader(sr);
            }
        }
    }

    public class ViewEntry : DrawingEntry
    {
        public override void ApplyLines(string[] lines)
        {
        }

        public override void Read(StreamReader sr)
        {
        }

        public ViewEntry(DrawingLoader loader)
            : base(loader)
        {
        }
    }

    public class SheetEntry : DrawingEntry
    {
        private List<ShapeEntry> shapes;

        /// <summary>
        /// Hides the base CreateCopy and returns the live shape list, so callers that change it
        /// change the sheet.
        /// </summary>
        public new List<ShapeEntry> CreateCopy()
        {
            return this.shapes;
        }

        public SheetEntry(DrawingLoader loader)
            : base(loader)
        {
            this.shapes = new List<ShapeEntry>();
        }

        public override void Read(StreamReader sr)
        {
            ReadHeader(sr);
            // Only the shape tag starts a child; every other pair is skipped one at a time until
            // the sheet's end marker.
            while (currentLine != StringDecoder.DecodeString6(224053819))
            {
                ThreadHelper.Yield();
                if (currentLine == StringDecoder.DecryptString(1890623853))
                {
                    // The child gets the loader as its owner, not this sheet.
                    ShapeEntry shape = new ShapeEntry(owner);
                    shape.Read(sr);
                    this.shapes.Add(shape);
                }
                ReadHeader(sr);
            }
        }

        public ConfigRecord FindVertex(string name)
        {
            // Linear search over every shape's records in list order; returns the first record
            // whose name matches, or null when none does.
            foreach (ShapeEntry shape in this.shapes)
            {
                foreach (ConfigRecord record in shape.CreateCopy())
                {
                    if (record.GetName() == name)
                    {
                        return record;
                    }
                }
            }
            return null;
        }

        /// <summary>The sheet's tables (see CreateCopy).</summary>
        public List<ShapeEntry> GetTables()
        {
            return CreateCopy();
        }

        /// <summary>The layer record of that name (see FindVertex).</summary>
        public ConfigRecord FindLayer(string name)
        {
            return FindVertex(name);
        }

        internal static bool IsElementFocused(System.Windows.UIElement element, int key1, int key2)
        {
            // key1 and key2 are ignored; a null element throws NullReferenceException.
            return element.IsFocused;
        }
    }

    public class ShapeEntry : DrawingEntry
    {
        private List<ConfigRecord> records;
        private List<ImageRecord> images;

        /// <summary>
        /// Returns the live record list rather than a copy.
        /// </summary>
        public new List<ConfigRecord> CreateCopy()
        {
            return this.records;
        }

        public List<ImageRecord> Segments()
        {
            return images;
        }

        public ShapeEntry(DrawingLoader loader)
            : base(loader)
        {
            this.records = new List<ConfigRecord>();
            images = new List<ImageRecord>();
        }

        public override void Read(StreamReader sr)
        {
            ReadHeader(sr);
            while (currentLine != StringDecoder.DecodeString4(1467999171))
            {
                // Dispatches on the code of the current pair until the shape's end marker appears
                // as a value.
                int code = kindCode;
                switch (code)
                {
                    case 0:
                        if (currentLine == StringDecoder.DecodeString(540081917))
                        {
                            ConfigRecord record = new ConfigRecord();
                            // ReadRecord returns the line it stopped on; kindCode is left at 0, so
                            // that line is handled on the next pass as a code-0 value.
                            currentLine = record.ReadRecord(sr);
                            this.records.Add(record);
                        }
                        else if (currentLine == StringDecoder.DecodeString4(1467998912))
                        {
                            ImageRecord image = new ImageRecord();
                            currentLine = image.ReadRecord(sr);
                            images.Add(image);
                        }
                        else
                        {
                            // An unknown code-0 item is skipped by reading pairs until the next
                            // code 0, whose value is then tested on the next pass.
                            ReadHeader(sr);
                            while (kindCode != 0)
                            {
                                ReadHeader(sr);
                            }
                        }
                        break;
                    case 2:
                        values[StringDecoder.DecodeString5(1434660556)] = currentLine;
                        ReadHeader(sr);
                        break;
                    case 5:
                        values[StringDecoder.DecodeString3(1540053010)] = currentLine;
                        ReadHeader(sr);
                        break;
                    case 70:
                        // int.Parse throws FormatException on a non-numeric value, and the
                        // exception propagates to LoadFile's catch, which ends the load.
                        kindCode = int.Parse(currentLine);
                        ReadHeader(sr);
                        break;
                    default:
                        // Any other code is ignored by moving to the next pair.
                        ReadHeader(sr);
                        break;
                }
            }
        }
    }
}
