/*
 * Loads a text file built from pairs of lines, a numeric code line followed by a value line. Each
 * recognised marker value is dispatched to a section object that reads its own part from one
 * shared StreamReader. Sections are kept in a list, and the page and index sections are also kept
 * in typed fields. Parsing runs with the application culture switched to en-US, and the previous
 * culture is restored before a normal return. Refresh counts index entries and raises the loaded
 * event.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace Geometry
{
    public class ReportDocument
    {
        protected List<Section> Sections;
        protected SectionParser Index;
        protected PageSection Pages;
        /// <summary>
        /// Number of lines in the file, taken from a full read before parsing.
        /// </summary>
        private int lineCount;
        private int entryCount;
        /// <summary>
        /// Invoked by RaiseLoaded only when it is not null.
        /// </summary>
        private EventHandler loaded;
        protected void RaiseLoaded(EventArgs e)
        {
            if (loaded != null)
            {
                loaded(this, e);
            }
        }

        /// <summary>
        /// Does nothing until a load has met a $WIN section; after that it stores the index entry
        /// count and raises the loaded event.
        /// </summary>
        public void Refresh()
        {
            if (Index != null)
            {
                entryCount = Index.BuildNode().Count;
                RaiseLoaded(EventArgs.Empty);
            }
        }

        public ReportDocument()
        {
            Sections = new List<Section>();
        }
        
        public virtual void Load(string path)
        {
            // A missing file returns quietly, leaving the section list empty and Pages null.
            if (!File.Exists(path))
            {
                return;
            }

            // The current culture is saved so it can be restored, because culture-sensitive number
            // parsing in the sections should use en-US formats.
            System.Globalization.CultureInfo LocalCult = System.Globalization.CultureInfo.CurrentCulture;
            System.Globalization.CultureInfo usCulture = new System.Globalization.CultureInfo("en-US");
            System.Windows.Forms.Application.CurrentCulture = usCulture;
            // The whole file is read once only to count its lines, and the array is dropped before
            // streaming.
            string[] lines = File.ReadAllLines(path);
            lineCount = lines.Length;
            lines = null;

            StreamReader reader = null;
            try
            {
                // The file is decoded as ASCII, so bytes outside that range become '?'.
                reader = new StreamReader(path, Encoding.ASCII);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
                Logger.Log(new object[] { Properties.Resources.FileOpenError + ex.Message });
                System.Windows.Forms.Application.CurrentCulture = LocalCult;
                return;
            }

            Section section;
            // Starts empty, so the first pass matches no marker and only reads the first
            // code/value pair at the bottom of the loop.
            string line = "";
            try
            {
                do
                {
                    section = null;
                    // Each marker value selects a section that reads onward from the shared
                    // reader; any other value is skipped.
                    switch (line)
                    {
                        case "$TEST":
                            section = new UnitSection(this);
                            break;
                        case "$HEADER":
                            section = new ItemSection(this);
                            break;
                        case "$INFO":
                            section = new PageSection(this);
                            Pages = (PageSection)section;
                            break;
                        case "$VNM":
                            section = new TableParser(this);
                            break;
                        case "$WIN":
                            section = new SectionParser(this);
                            Index = (SectionParser)section;
                            break;
                        case "$UNIT":
                            section = new WindowHelper(this);
                            break;
                        default:
                            break;
                    }
                    if (section != null)
                    {
                        section.Read(reader);
                        Sections.Add(section);
                    }

                    // Consumes the code line of the next pair and discards its number.
                    AppUtility.ToInt32(reader.ReadLine(), 0);
                    // The loop ends on null, on $$$$, or when the stream is exhausted after this
                    // read, so a marker on the final line is never dispatched.
                    line = reader.ReadLine();
                }
                while (line != null && line != "$$$$" && !reader.EndOfStream);
            }
            catch (Exception ex)
            {                
                // A failure inside any section stops loading, but the sections already added are
                // kept.
                AppUtility.HandleException(ex);
            }
            finally
            {
                reader.Dispose();
            }

            // After a load that opened the file, Pages is set even when no $INFO section appeared.
            if (Pages == null)
            {
                Pages = new PageSection(this);
            }
            System.Windows.Forms.Application.CurrentCulture = LocalCult;
            return;
        }

    }
}
